/*
 * Holds the inspector-assigned UI pieces of one exam entry and the exam data it shows; SetTitle
 * puts the given text unchanged into the title label.
 */
using UnityEngine;
using UnityEngine.UI;

public partial class ExamButton : MonoBehaviour
{
    [Header("UI 參照")]
    public Text titleText;
    public Text progressText;
    public Button mainButton;
    public Button deleteButton;

    [Header("新增：打勾按鈕元件")]
    public Button markButton;
    public Image markImage;

    [HideInInspector]
    public ExamData myData;

    [Header("編輯按鈕 (原匯出按鈕)")]
    public Button exportButton;
    public GameObject greenBlock;

    public void SetTitle(string fullText)
    {
        titleText.text = fullText;
    }
}
