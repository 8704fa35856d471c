/*
 * Covers the home list. The tests check titles and progress after a restart, manage mode, drag
 * reordering, marking and clipboard export, scrolling, deleting with its spare buttons, quitting,
 * and public AppManager, DragController and UIManager calls. Clipboard wraps
 * GUIUtility.systemCopyBuffer in an Items object so that JsonUtility, which cannot read a bare
 * array, can load the copied exams. Import(count) adds many two-question exams at once through
 * JSON mode.
 */
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HomeTests : SceneTest
{
    static ExternalExamFormat[] Clipboard => JsonUtility.FromJson<ExternalExamWrapper>("{\"Items\":" + GUIUtility.systemCopyBuffer + "}").Items;

    void Import(int count)
    {
        // For count 2 this builds {"name":"卷0","answers":"AB"},{"name":"卷1","answers":"AB"}; the
        // doubled braces are literal braces in the interpolated string.
        string exams = string.Join(",", System.Linq.Enumerable.Range(0, count).Select(i => $"{{\"name\":\"卷{i}\",\"answers\":\"AB\"}}"));
        Do("click Add", "click JsonMode", $"type Import [{exams}]", "click Save");
    }

    [Fact]
    public void StartListsSavedExamsWithTitlesProgressAndLabels()
    {
        // Names of 16 and 14 letters test where the list title gets cut.
        Create("ABCDEFGHIJKLMNOP", "abcd");
        Create("ABCDEFGHIJKLMN", "ab");
        Do("click List/1/Main", "click Next", "click Back");
        Restart();
        Assert.Contains("Home/Title: \"MCcheck卷王\"", screen);
        // The 16-letter name shows as its first 11 letters plus an ellipsis, while the TMP Name
        // keeps it whole; the 14-letter one is not cut.
        Assert.Contains("List/0/Title: \"ABCDEFGHIJK…\"", screen);
        Assert.Contains("List/0/Progress: \"(1/4)\"", screen);
        Assert.Contains("List/0/Name: TMP \"ABCDEFGHIJKLMNOP\"", screen);
        Assert.Contains("List/0/Count: TMP \"1/4\"", screen);
        Assert.Contains("List/1/Title: \"ABCDEFGHIJKLMN\"", screen);
        // The second exam was left at question 2 of 2 before Restart, and the progress survives
        // it.
        Assert.Contains("List/1/Progress: \"(2/2)\"", screen);
        // The Add button comes after the last exam in the dump.
        Assert.True(screen.IndexOf("List/Add: button") > screen.IndexOf("List/1/"));
    }

    [Fact]
    public void ManageModeSwapsTheButtonsAndBlocksOpeningAnExam()
    {
        Create("英文", "ab");
        Do("click Manage");
        Assert.Contains("Home/Title: \"管理\"", screen);
        Assert.Contains("/Mark: button, image Unchecked", screen);
        Assert.Contains("List/Actions/Export: button", screen);
        Assert.DoesNotContain("/Delete", screen);
        Assert.DoesNotContain("/Edit", screen);
        Assert.DoesNotContain("List/Add", screen);
        // In manage mode a click on an exam stays on Home instead of opening it.
        Assert.Contains("== Home ==", Do("click List/0/Main"));

        Do("click Manage");
        Assert.Contains("Home/Title: \"MCcheck卷王\"", screen);
        Assert.Contains("/Delete: button", screen);
        Assert.Contains("List/Add: button", screen);
        Assert.DoesNotContain("/Mark", screen);
        Assert.DoesNotContain("Actions", screen);
    }

    [Fact]
    public void DraggingInManageModeReordersAndSavesHalfASecondLater()
    {
        Create("英文", "ab");
        Create("數學", "ab");
        Create("國文", "ab");
        // Dragging the first exam by -150 puts it below the second; the screen changes at once,
        // but storage keeps the old order until half a second passes.
        Do("click Manage", "drag List/0 -150");
        Assert.Contains("List/0/Title: \"數學\"", screen);
        Assert.Contains("List/1/Title: \"英文\"", screen);
        Assert.Contains("List/2/Title: \"國文\"", screen);
        Assert.True(Saved.IndexOf("英文") < Saved.IndexOf("數學"));

        Do("wait 0.5");
        Assert.True(Saved.IndexOf("數學") < Saved.IndexOf("英文"));
        // The new order persists through opening an exam and through Restart.
        Do("click Manage", "click List/0/Main", "click Back");
        Assert.Contains("List/0/Title: \"數學\"", screen);
        Assert.Contains("List/1/Title: \"英文\"", screen);
        Restart();
        Assert.Contains("List/0/Title: \"數學\"", screen);
        Assert.Contains("List/1/Title: \"英文\"", screen);
    }

    [Fact]
    public void BatchExportCopiesTheMarkedExamsAndClearsTheMarks()
    {
        Create("英文", "ab");
        Create("數學", "abc");
        Do("click List/0/Main", "click Next", "click Back", "click Manage");
        Assert.Contains("TipPopup/Text: \"尚未選取任何試卷\"", Do("click Export"));
        Assert.Contains("List/0/Mark: button, image Checked", Do("click List/0/Mark"));
        // A second click on Mark unchecks it.
        Assert.Contains("List/1/Mark: button, image Unchecked", Do("click List/1/Mark", "click List/1/Mark"));

        Do("click Export");
        Assert.Contains("TipPopup/Text: \"匯出成功！\\n已複製 1 份試卷到剪貼簿。\"", screen);
        var exported = Assert.Single(Clipboard);
        // Batch export writes lastIndex 0 although this exam was left at question 2.
        Assert.Equal(("英文", "AB", 0), (exported.name, exported.answers, exported.lastIndex));
        // The exported exam's mark is cleared.
        Assert.Contains("List/0/Mark: button, image Unchecked", screen);

        // CancelSelection unchecks the marks without exporting.
        Assert.Contains("List/1/Mark: button, image Unchecked", Do("click List/1/Mark", "click CancelSelection"));
        Assert.Contains("TipPopup/Text: \"尚未選取任何試卷\"", Do("click Export"));
    }

    [Fact]
    public void ExportAllCopiesEveryExamWithItsProgress()
    {
        Create("英文", "ab");
        Create("數學", "abc");
        Do("click List/1/Main", "click Next", "click Back");
        Assert.Contains("TipPopup/Text: \"全部試卷已複製到剪貼簿！\"", Do("click ExportAll"));
        // ExportAll keeps each exam's progress, counted from zero: the untouched exam gives 0, and
        // the one left at question 2 gives 1.
        Assert.Equal(new[] { ("英文", "AB", 0), ("數學", "ABC", 1) },
            Clipboard.Select(e => (e.name, e.answers, e.lastIndex)));
    }

    [Fact]
    public void TheListScrollsOnlyWhenTallerThanItsViewport()
    {
        var scroll = Find("Scroll").GetComponent<ScrollRect>();
        Import(8);
        // Eight imported exams fit the viewport; a ninth turns vertical scrolling on, and deleting
        // one turns it off again.
        Assert.False(scroll.vertical);
        Import(1);
        Assert.True(scroll.vertical);
        Do("click List/0/Delete", "click DeletePopup/OK");
        Assert.False(scroll.vertical);
    }

    [Fact]
    public void DeletingKeepsAtMostFiveSpareButtons()
    {
        Import(7);
        for (int i = 0; i < 6; i++) Do("click List/0/Delete", "click DeletePopup/OK");
        Assert.Contains("List/ExamButton(Clone)/Title: \"卷6\"", screen);
        // Six deletions leave one exam, shown under its clone name; List then holds that button,
        // five spare buttons and two other children.
        Assert.Equal(1 + 5 + 2, Find("List").transform.childCount);
    }

    [Fact]
    public void DeleteAsksThenRemovesTheExamFromListAndStorage()
    {
        Create("英文", "ab");
        Create("數學", "abc");
        // The confirmation names the exam; Cancel closes it and keeps the exam.
        Assert.Contains("DeletePopup/Message: \"確定要刪除「英文」這份試卷嗎？\"", Do("click List/0/Delete"));
        Do("click DeletePopup/Cancel");
        Assert.DoesNotContain("DeletePopup", screen);
        Assert.Contains("List/0/Title: \"英文\"", screen);

        Do("click List/0/Delete", "click DeletePopup/OK");
        Assert.DoesNotContain("Title: \"英文\"", screen);
        Assert.DoesNotContain("英文", Saved);
        Assert.Contains("Title: \"數學\"", screen);
    }

    [Fact]
    public void QuitEndsTheProgram()
    {
        var input = new StringReader("click Quit\nclick Add\n");
        var output = new StringWriter();
        // Run reads commands line by line; after click Quit it stops, so click Add is still unread
        // and the creation screen never appears.
        Commands.Run(scene, input, output);
        Assert.Equal("click Add", input.ReadLine());
        Assert.DoesNotContain("== Creation ==", output.ToString());
    }

    [Fact]
    public void PublicCallsThatNoButtonReaches()
    {
        Create("英文", "abc");
        Do("click List/0/Main", "click Next", "click Back");
        var app = AppManager.Instance;
        // Single export of an exam left at question 2 also writes lastIndex 0, and the tip names
        // the exam.
        app.ExportSingleDataToClipboard(Find("List/0").GetComponent<ExamButton>().myData);
        var exported = Assert.Single(Clipboard);
        Assert.Equal(("英文", "ABC", 0), (exported.name, exported.answers, exported.lastIndex));
        Assert.Equal("已複製試卷「英文」到剪貼簿！", app.tipText.text);

        Do("click Manage", "click List/0/Mark");
        app.ClearSelectionsAndRefresh();
        // wait 0 gets a fresh dump after the direct calls.
        Assert.Contains("/Mark: button, image Unchecked", Do("wait 0"));
        Assert.Contains("TipPopup/Text: \"尚未選取任何試卷\"", Do("click Export"));

        // Each ToggleGlobalDrag flips manage mode: the first leaves the mode entered above, the
        // second re-enters it, and the third leaves it for the rest of the test.
        DragController.ToggleGlobalDrag();
        Assert.Contains("Home/Title: \"MCcheck卷王\"", Do("wait 0"));
        DragController.ToggleGlobalDrag();
        Assert.Contains("Home/Title: \"管理\"", Do("wait 0"));
        DragController.ToggleGlobalDrag();

        // Restart opens checking at question 1; GoBack from there returns Home, and a second
        // GoBack on Home stays there.
        Do("click List/0/Main", "click ResumePopup/Restart");
        UIManager.Instance.GoBack();
        Assert.Contains("== Home ==", Do("wait 0"));
        UIManager.Instance.GoBack();
        Assert.Contains("== Home ==", Do("wait 0"));
    }
}
