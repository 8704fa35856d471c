using System;

// 試卷資料 (存檔時由 SaveWrapper 包起來交給 JsonUtility)
[Serializable]
public class ExamData
{
    public string examName;       // 試卷名稱
    public string answerKey;      // 答案字串 (如 "ABCDA")
    public int lastQuestionIndex; // 上次看到的題目索引 (0-based)
    public bool isFinished;       // 是否已標記完成

    public ExamData(string examName, string answerKey)
    {
        this.examName = examName;
        this.answerKey = answerKey;
    }
}
