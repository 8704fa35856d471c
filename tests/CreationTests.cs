/*
 * Drives the exam creation and edit screen: typing answers, the on-screen keyboard, saving with
 * validation, editing in place, cancelling and JSON import. Layout assertions read RectTransforms
 * exposed by AppManager.Instance. They check that editing moves the save button and shortens the
 * background while its top edge stays fixed, and that leaving restores both. Saved and PlayerPrefs
 * show what reached storage.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CreationTests : SceneTest
{
    [Fact]
    public void CreateFormatsAnswersAsTypedAndSavesTrimmedNameAndKey()
    {
        Create("英文", "ab");
        Do("click Add");
        Assert.Contains("Creation/Title: \"新增試卷\"", screen);
        Assert.Contains("Creation/Name: input \"\"", screen);
        Assert.Contains("Creation/Keyboard/Answers: input \"\"", screen);
        // Typed answers show uppercased with a space after each fifth letter, so abcdefg reads
        // ABCDE FG, while the key saved later is ABCDEFG with no space.
        Assert.Contains("Answers: input \"ABCDE FG\"", Do("type Answers abcdefg"));

        // The name is typed with leading spaces, which the saved examName drops.
        Do("type Name   期末考", "click Save");
        Assert.Contains("== Home ==", screen);
        Assert.Contains("TipPopup/Text: \"試卷儲存成功！\"", screen);
        // A new exam is appended after the existing one, as List/1.
        Assert.Contains("List/1/Title: \"期末考\"", screen);
        Assert.Contains("\"examName\":\"期末考\",\"answerKey\":\"ABCDEFG\"", Saved);
        Assert.DoesNotContain("TipPopup", Do("click TipPopup/Close"));
    }

    [Fact]
    public void SaveWithoutNameOrKeyTipsWhatIsMissingAndSavesNothing()
    {
        // Each missing field adds its own bullet line to the failure tip.
        Assert.Contains("TipPopup/Text: \"儲存失敗：\\n• 未輸入試卷名稱\\n• 未輸入答案內容\"", Do("click Add", "click Save"));
        Assert.Contains("TipPopup/Text: \"儲存失敗：\\n• 未輸入答案內容\"", Do("type Name 英文", "click Save"));
        // Typing an empty name clears that field again, so only the name is missing now.
        Assert.Contains("TipPopup/Text: \"儲存失敗：\\n• 未輸入試卷名稱\"", Do("type Name ", "type Answers ab", "click Save"));
        Assert.Contains("== Creation ==", screen);
        // Failed saves write nothing under the MyExamData key.
        Assert.False(PlayerPrefs.HasKey("MyExamData"));
    }

    [Fact]
    public void KeyboardInsertsAtTheCaretDropsTheLastAndClears()
    {
        Assert.Contains("Answers: input \"ABCDE F\"", Do("click Add", "click A", "click B", "click C", "click D", "click E", "click F"));
        // With the caret after A, keyboard letters insert there: the raw key becomes AFBCDEF after
        // F, then AFEBCDEF after E, shown as AFEBC DEF.
        Find("Answers").GetComponent<InputField>().caretPosition = 1;
        Assert.Contains("Answers: input \"AFEBC DEF\"", Do("click F", "click E"));
        // Backspace removes the last letter, not the one before the caret, so AFEBCDEF becomes
        // AFEBCDE.
        Assert.Contains("Answers: input \"AFEBC DE\"", Do("click Backspace"));
        Assert.Contains("Answers: input \"\"", Do("click Clear"));
    }

    [Fact]
    public void EditChangesTheExamInPlaceUnderTheEditLayoutAndRestoresIt()
    {
        Create("英文", "abcdef");
        Create("數學", "ab");
        // Leaves the first exam at question 2 so the edit can be checked for keeping progress.
        Do("click List/0/Main", "click Next", "click Back");
        var app = AppManager.Instance;
        RectTransform save = app.coordinateTargets[0], background = app.topShrinkTargets[0];
        Vector2 savePosition = save.anchoredPosition;
        // The background's top edge in its parent's space, compared after each layout change.
        float top = background.localPosition.y + background.rect.yMax;

        Do("click List/0/Edit");
        Assert.Contains("Creation/Title: \"編輯試卷\"", screen);
        Assert.Contains("Creation/Name: input \"英文\"", screen);
        Assert.Contains("Answers: input \"ABCDE F\"", screen);
        Assert.DoesNotContain("Mode", screen);
        // The edit layout moves the save button to y -300 and shortens the background to 1400
        // while its top edge stays put, so it shrinks from the bottom.
        Assert.Equal(-300, save.anchoredPosition.y);
        Assert.Equal(1400, background.sizeDelta.y);
        Assert.Equal(top, background.localPosition.y + background.rect.yMax);

        Do("type Name 英文二", "click Save");
        Assert.Contains("List/0/Title: \"英文二\"", screen);
        // Renaming keeps the progress and the exam's place in the list; nothing is appended.
        Assert.Contains("List/0/Progress: \"(2/6)\"", screen);
        Assert.Contains("List/1/Title: \"數學\"", screen);
        // Saving restores the save button's position and the background height of 1600.
        Assert.Equal(savePosition.y, save.anchoredPosition.y);
        Assert.Equal(1600, background.sizeDelta.y);
        Assert.Equal(top, background.localPosition.y + background.rect.yMax);

        // A key cut below the saved question keeps the progress on its last question.
        Assert.Contains("List/0/Progress: \"(1/1)\"", Do("click List/0/Edit", "type Answers a", "click Save"));
        // The exam now has one question and opens at question 1 of 1.
        Assert.Contains("Checking/Index: \"第 1 / 1 題\"", Do("click List/0/Main"));
    }

    [Fact]
    public void CancelSavesNothingAndResetsTitleImportAndLayout()
    {
        Create("英文", "ab");
        string saved = Saved;
        // Cancel after renaming leaves the stored JSON unchanged and restores the full background
        // height.
        Do("click List/0/Edit", "type Name 改名", "click Cancel");
        Assert.Contains("== Home ==", screen);
        Assert.Contains("Title: \"英文\"", screen);
        Assert.Equal(saved, Saved);
        Assert.Equal(1600, AppManager.Instance.topShrinkTargets[0].sizeDelta.y);

        // Cancel in JSON mode also empties the import field, and the next Add opens as a new exam
        // in keyboard mode.
        Do("click Add", "click JsonMode", "type Import [{\"name\":\"數學\",\"answers\":\"AB\"}]", "click Cancel");
        Assert.Equal(saved, Saved);
        Assert.Equal("", AppManager.Instance.importInputField.text);
        Do("click Add");
        Assert.Contains("Creation/Title: \"新增試卷\"", screen);
        Assert.Contains("Creation/KeyboardMode: button", screen);
    }

    [Fact]
    public void ImportAddsEachExamWithNoProgressAcceptingPhoneQuotes()
    {
        Do("click Add", "click JsonMode");
        Assert.DoesNotContain("Keyboard/Answers", screen);
        // The input starts with a zero-width space and the first object uses curly quotes; both
        // still import.
        Do("type Import \u200B[{“name”:“英文”,“answers”:“ABCD”,“lastIndex”:3},{\"name\":\"數學\",\"answers\":\"AB\"}]", "click Save");
        Assert.Contains("TipPopup/Text: \"匯入成功！\"", screen);
        Assert.Contains("List/0/Title: \"英文\"", screen);
        // The imported lastIndex of 3 is dropped, so progress starts at question 1 of 4.
        Assert.Contains("List/0/Progress: \"(1/4)\"", screen);
        Assert.Contains("List/1/Title: \"數學\"", screen);
        // The next Add returns to keyboard mode.
        Assert.Contains("Creation/Keyboard/Answers", Do("click Add"));
        Assert.DoesNotContain("Json/Import", screen);
    }

    [Fact]
    public void ImportTipsOnEmptyOrMalformedJsonAndAddsNothing()
    {
        Do("click Add", "click JsonMode");
        // An empty import shows a tip and stays on the creation screen.
        Assert.Contains("TipPopup/Text: \"請輸入 JSON 內容\"", Do("click Save"));
        Assert.Contains("== Creation ==", screen);
        Do("type Import [{\"name\":\"英文\",", "click Save");
        // The expected text has no closing quote, so whatever the tip adds after this prefix still
        // matches; the truncated exam is not saved.
        Assert.Contains("TipPopup/Text: \"匯入失敗，請檢查 JSON 格式：", screen);
        Assert.DoesNotContain("英文", Saved);
    }
}
