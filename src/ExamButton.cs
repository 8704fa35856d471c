using UnityEngine;
using TMPro;
using UnityEngine.UI;

public partial class ExamButton : MonoBehaviour
{
    public ExamData data;
    public TMP_Text nameText;
    public TMP_Text Count_text;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        nameText.SetText(myData.examName);
        // Shows a one-based position: lastQuestionIndex 4 with 20 answers displays "5/20".
        Count_text.SetText(myData.lastQuestionIndex + 1 + "/" + myData.answerKey.Length);
    }
}
