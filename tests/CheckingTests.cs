/*
 * Exercises the answer-checking screen end to end. Each test creates exams through the shared
 * scene helpers, feeds text commands such as click, type, wait and key to Do, and matches lines of
 * the text it returns or of screen, while Saved exposes the stored JSON. The tests cover
 * navigation, the resume and restart prompts, jump validation, completion marking, the timer and
 * the Return key. List/0 is the first exam a test creates.
 */
using System.Threading;
using Xunit;

public class CheckingTests : SceneTest
{
    [Fact]
    public void NextAndPrevStepAndNextOnTheLastQuestionAsksToComplete()
    {
        // Three questions, so the index runs 1 to 3 and the answers show uppercased as A, B, C.
        Create("英文", "abc");
        Assert.Contains("Checking/Prev: button (not interactable)", Do("click List/0/Main"));
        Do("click Next", "click Next");
        Assert.Contains("Checking/Answer: \"C\"", screen);
        Assert.Contains("Checking/Index: \"第 3 / 3 題\"", screen);
        Assert.DoesNotContain("CompletePopup", screen);
        // Next on the last question leaves the index at 3 and opens CompletePopup instead of
        // advancing.
        Assert.Contains("CompletePopup/OK: button", Do("click Next"));
        Assert.Contains("Checking/Index: \"第 3 / 3 題\"", screen);

        Assert.DoesNotContain("CompletePopup", Do("click CompletePopup/Later"));
        Assert.Contains("Checking/Index: \"第 2 / 3 題\"", Do("click Prev"));
        Assert.Contains("Checking/Answer: \"B\"", screen);
        // Home shows where checking was left: after Later and Prev the exam stands at question 2
        // of 3.
        Assert.Contains("Progress: \"(2/3)\"", Do("click Back"));
    }

    [Fact]
    public void OpeningWithProgressAsksToResumeOrRestart()
    {
        Create("英文", "abcd");
        // Leaving at question 3 of 4 sets up the resume prompt that the next open shows.
        Do("click List/0/Main", "click Next", "click Next", "click Back");
        Assert.Contains("ResumePopup/Message: \"偵測到上次做到第 3 題，\\n是否跳轉？\"", Do("click List/0/Main"));
        Assert.Contains("Checking/Index: \"第 3 / 4 題\"", Do("click ResumePopup/OK"));
        // Restart drops the saved position, so checking begins again at question 1.
        Do("click Back", "click List/0/Main", "click ResumePopup/Restart");
        Assert.Contains("Checking/Index: \"第 1 / 4 題\"", screen);
        Assert.Contains("Checking/Answer: \"A\"", screen);
    }

    [Fact]
    public void JumpChecksFormatAndRangeThenGoes()
    {
        Create("英文", "abcde");
        Assert.Contains("JumpPopup/Input: input \"\"", Do("click List/0/Main", "click Jump"));
        // Letters fail the number check, while 6 passes it but exceeds the five questions.
        Assert.Contains("JumpPopup/Error: \"格式錯誤！請輸入數字\"", Do("type JumpPopup/Input abc", "click JumpPopup/OK"));
        Assert.Contains("JumpPopup/Error: \"題號超出範圍，請重新輸入\"", Do("type JumpPopup/Input 6", "click JumpPopup/OK"));
        Do("type JumpPopup/Input 1", "click JumpPopup/OK", "click Jump");
        Assert.Contains("JumpPopup/Error: \"題號超出範圍，請重新輸入\"", Do("type JumpPopup/Input 0", "click JumpPopup/OK"));
        // Empty input is reported as out of range, not as a format error.
        Assert.Contains("JumpPopup/Error: \"題號超出範圍，請重新輸入\"", Do("type JumpPopup/Input", "click JumpPopup/OK"));
        // Closing and reopening the popup clears the last error.
        Assert.Contains("JumpPopup/Error: \"\"", Do("click JumpPopup/Close", "click Jump"));

        Do("type JumpPopup/Input 5", "click JumpPopup/OK");
        Assert.DoesNotContain("JumpPopup", screen);
        Assert.Contains("Checking/Index: \"第 5 / 5 題\"", screen);
        Assert.Contains("Checking/Answer: \"E\"", screen);
    }

    [Fact]
    public void CompletingMarksTheExamFinishedAndTheFinishButtonToggles()
    {
        Create("英文", "ab");
        // Next on question 2 of 2 opens CompletePopup, and OK there marks the exam finished and
        // returns Home.
        Do("click List/0/Main", "click Next", "click Next", "click CompletePopup/OK");
        Assert.Contains("== Home ==", screen);
        Assert.Contains("TipPopup/Text: \"試卷已標記為完成\"", screen);
        Assert.Contains("/GreenBlock: image", screen);
        // A finished exam's Main button is drawn at image alpha 0.6 beside the green block.
        Assert.Contains("/Main: button, image alpha 0.6", screen);
        Assert.Contains("\"isFinished\":true", Saved);

        Do("click List/0/Main", "click ResumePopup/OK");
        Assert.Contains("Checking/Finish/Label: \"✓ 已完成 (點擊取消)\"", screen);
        // On a finished exam Next is disabled at the last question, unlike the first test, where
        // Next there opened CompletePopup.
        Assert.Contains("Checking/Next: button (not interactable)", screen);
        // Finish toggles the mark off and saves isFinished false at once.
        Assert.Contains("Checking/Finish/Label: \"標記為已完成\"", Do("click Finish"));
        Assert.Contains("\"isFinished\":false", Saved);
        Assert.DoesNotContain("GreenBlock", Do("click Back"));
        // The newline right after image shows that the alpha suffix is gone.
        Assert.Contains("/Main: button, image\n", screen);
    }

    [Fact]
    public void TimerCountsStopsResetsAndAddsTheTimeAway()
    {
        Create("英文", "ab");
        // The timer starts at zero and running; the Pause image marks a running timer and Play a
        // stopped one.
        Assert.Contains("Checking/Timer: \"00:00:00\"", Do("click List/0/Main"));
        Assert.Contains("Checking/Stop: button, image Pause", screen);
        Assert.Contains("Checking/Timer: \"00:00:02\"", Do("wait 2"));
        Assert.Contains("Checking/Stop: button, image Play", Do("click Stop"));
        // While stopped, three seconds of waiting leave it at 2; resuming and waiting 1 gives 3.
        Assert.Contains("Checking/Timer: \"00:00:02\"", Do("wait 3"));
        Assert.Contains("Checking/Timer: \"00:00:03\"", Do("click Stop", "wait 1"));

        // The pause and resume commands wrap 1.1 real seconds of sleep, and the timer gains that
        // time away, so 3 becomes 4.
        Do("pause");
        Thread.Sleep(1100);
        Assert.Contains("Checking/Timer: \"00:00:04\"", Do("resume"));

        // Reset zeroes the timer and leaves it stopped, so a further second adds nothing.
        Assert.Contains("Checking/Timer: \"00:00:00\"", Do("click Reset"));
        Assert.Contains("Checking/Stop: button, image Play", screen);
        Assert.Contains("Checking/Timer: \"00:00:00\"", Do("wait 1"));
    }

    [Fact]
    public void ReturnConfirmsResumeElseJumpElseSaves()
    {
        // Return on the creation screen saves the exam as the Save button would.
        Do("click Add", "type Name 英文", "type Answers abcd", "key Return");
        Assert.Contains("Title: \"英文\"", screen);
        Do("click List/0/Main", "click Next", "click Back", "click List/0/Main");
        // With ResumePopup open, Return acts as OK and resumes at question 2.
        Assert.Contains("Checking/Index: \"第 2 / 4 題\"", Do("key Return"));
        Assert.DoesNotContain("ResumePopup", screen);
        // With JumpPopup open, Return confirms the typed number and closes the popup.
        Assert.Contains("Checking/Index: \"第 4 / 4 題\"", Do("click Jump", "type JumpPopup/Input 4", "key Return"));
        Assert.DoesNotContain("JumpPopup", screen);
    }
}
