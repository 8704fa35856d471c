/*
 * Drives one session through the commands: it saves a seven-answer exam, opens it, steps forward
 * one question, goes home and rebuilds the scene, checking that title and progress survive.
 */
using Xunit;

public class SessionTests : SceneTest
{
    [Fact]
    public void ReadmeSessionCreatesChecksAndKeepsProgressAcrossRestart()
    {
        string saved = Do("click Add", "type Name 期中考", "type Answers abcdeab", "click Save");
        Assert.Contains("== Home ==", saved);
        Assert.Contains("List/ExamButton(Clone)/Title: \"期中考\"", saved);
        // "abcdeab" has seven letters, so the count is 7, and a new exam starts at question 1.
        Assert.Contains("Progress: \"(1/7)\"", saved);
        Assert.Contains("TipPopup/Text: \"試卷儲存成功！\"", saved);

        string opened = Do("click List/0/Main");
        Assert.Contains("== Checking ==", opened);
        Assert.Contains("Checking/Answer: \"A\"", opened);
        Assert.Contains("Checking/Index: \"第 1 / 7 題\"", opened);

        string next = Do("click Next");
        Assert.Contains("Checking/Answer: \"B\"", next);
        Assert.Contains("Checking/Index: \"第 2 / 7 題\"", next);

        Assert.Contains("Progress: \"(2/7)\"", Do("click Back"));
        // Restart rebuilds the scene in the same folder, so only stored state carries over.
        Restart();
        Assert.Contains("Progress: \"(2/7)\"", screen);
        Assert.Contains("Title: \"期中考\"", screen);
    }
}
