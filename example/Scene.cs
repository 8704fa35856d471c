// The host's part of the scene in shared/SCENE.md: builds its objects, sets every Inspector field
// and wires each Button's On Click, as a Unity scene would hold them. No scene file is written.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class Scene
{
    public GameObject canvas;
    public GameObject prefab;

    /// <summary>Built inactive so that Awake sees the fields, then activated.</summary>
    public static Scene Build()
    {
        // Every object below is built under this inactive root. The stub's AddComponent enables a
        // behaviour only while its object is active in the hierarchy, so nothing is enabled until
        // the canvas is switched on at the end of Build.
        var canvas = new GameObject("Canvas");
        canvas.SetActive(false);
        var root = (RectTransform)canvas.transform;
        // With the canvas 1080 by 1920 and centred at (540, 960), a child at local (0, 850) sits
        // at world (540, 1810). That is the point a drag in Commands presses.
        root.sizeDelta = new Vector2(1080, 1920);
        root.localPosition = new Vector3(540, 960, 0); // screen pixels are world units

        // Node's default size is the full 1080 by 1920. UIManager and AppManager share this first
        // child, and Enable walks children in order, so these two are enabled before any other
        // behaviour in the canvas.
        var managers = Node(root, "Managers", 0, 0);
        var ui = managers.gameObject.AddComponent<UIManager>();
        var app = managers.gameObject.AddComponent<AppManager>();
        // The sprites are named because Screen prints an Image's sprite name after the word image.
        app.iconPlay = new Sprite { name = "Play" };
        app.iconPause = new Sprite { name = "Pause" };
        app.iconChecked = new Sprite { name = "Checked" };
        app.iconUnchecked = new Sprite { name = "Unchecked" };

        // Home
        var home = Node(root, "Home", 0, 0);
        app.textedit = Add<Text>(home, "Title", 0, 850);
        app.textedit.text = "MCcheck卷王";
        Btn(home, "Manage", -450, 850, app.editchange);
        Btn(home, "ExportAll", 300, 850, app.ExportDataToClipboard);
        Btn(home, "Quit", 450, 850, app.QuitApp);
        var scroll = Node(home, "Scroll", 0, -50, 1000, 1400);
        var viewport = Node(scroll, "Viewport", 0, 0, 1000, 1400);
        // The list is 0 high with both anchors at the top. Its rect height is sizeDelta.y plus the
        // viewport's height times (anchorMax.y - anchorMin.y), which is 0 + 1400 * 0 = 0.
        var list = Node(viewport, "List", 0, 0, 1000, 0);
        list.anchorMin = list.anchorMax = list.pivot = new Vector2(0.5f, 1); // top of the viewport
        // This is set after the anchors because the setter adds the value to the anchor point of
        // the current anchors. The viewport's rect starts at (-500, -700) and is 1000 by 1400, so
        // anchor and pivot (0.5, 1) give (0, 700), and localPosition becomes (0, 700); set before
        // the anchors, it would have stayed (0, 0).
        list.anchoredPosition = Vector2.zero;
        list.gameObject.AddComponent<VerticalLayoutGroup>();
        var scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
        scrollRect.viewport = viewport;
        scrollRect.content = list;
        // AutoDisableScroll gets the same ScrollRect, list and viewport that AppManager holds as
        // listContent, so both act on one list.
        app.scrollOptimizer = scroll.gameObject.AddComponent<AutoDisableScroll>();
        app.scrollOptimizer.scrollRect = scrollRect;
        app.scrollOptimizer.content = list;
        app.scrollOptimizer.viewport = viewport;
        app.listContent = list;
        // The Add button is the list's first child; its 200 by 100 button size is widened to the
        // full 1000 by 150 row.
        var add = Btn(list, "Add", 0, 0, app.OnClick_OpenCreate);
        ((RectTransform)add.transform).sizeDelta = new Vector2(1000, 150);
        app.addButton = add.gameObject;
        var actions = Node(list, "Actions", 0, 0, 1000, 150);
        Btn(actions, "Export", -250, 0, app.OnClick_BatchExport);
        Btn(actions, "CancelSelection", 250, 0, app.OnClick_CancelSelection);
        app.exportButtonGroup = actions.gameObject;

        // Creation
        var creation = Node(root, "Creation", 0, 0);
        var background = Add<Image>(creation, "Background", 0, 0, 1000, 1600);
        app.topShrinkTargets = new List<RectTransform> { (RectTransform)background.transform };
        app.topShrinkAmounts = new List<float> { 200 };
        app.textchange = Add<Text>(creation, "Title", 0, 750);
        app.nameInput = Add<InputField>(creation, "Name", 0, 600, 800, 100);
        app.nameHintText = Add<Text>(creation, "NameHint", 0, 520);
        // Keyboard and Json take the same place. Json starts inactive, so Visible skips it and its
        // Import field until JsonMode's listener activates it.
        var keyboard = Node(creation, "Keyboard", 0, 0, 1000, 900).gameObject;
        var json = Node(creation, "Json", 0, 0, 1000, 900).gameObject;
        json.SetActive(false);
        app.panel1 = keyboard;
        app.panel2 = json;
        // A click runs the listeners in the order they were added: app.jsonfalse first, then the
        // scene shows the keyboard panel and hides Json. JsonMode does the reverse after
        // app.jsontrue.
        app.keyboardModeButton = Btn(creation, "KeyboardMode", -250, 450, app.jsonfalse, () => keyboard.SetActive(true), () => json.SetActive(false)).gameObject;
        app.jsonModeButton = Btn(creation, "JsonMode", 250, 450, app.jsontrue, () => keyboard.SetActive(false), () => json.SetActive(true)).gameObject;
        app.answerInput = Add<InputField>(keyboard.transform, "Answers", 0, 300, 900, 100);
        for (int i = 0; i < 6; i++)
        {
            // The letter is declared inside the loop, so each lambda captures its own. i from 0 to
            // 5 gives A to F at x = -375 + 150i, from -375 to 375.
            string letter = ((char)('A' + i)).ToString();
            Btn(keyboard.transform, letter, -375 + 150 * i, 100, () => app.OnClick_KeyboardInput(letter));
        }
        Btn(keyboard.transform, "Backspace", -150, -50, app.OnClick_KeyboardBackspace);
        Btn(keyboard.transform, "Clear", 150, -50, app.OnClick_KeyboardClear);
        app.importInputField = Add<InputField>(json.transform, "Import", 0, 0, 900, 600);
        var save = Btn(creation, "Save", 0, -600, app.OnClick_FinalImport);
        // Save is the only coordinate target, and its edit position (0, -300) sits at the same
        // index 0 of the other list.
        app.coordinateTargets = new List<RectTransform> { (RectTransform)save.transform };
        app.coordinateTargetsEditPos = new List<Vector2> { new Vector2(0, -300) };
        Btn(creation, "Cancel", 0, -720, app.OnClick_Cancel);

        // Checking
        var checking = Node(root, "Checking", 0, 0);
        app.answerDisplay = Add<Text>(checking, "Answer", 0, 300);
        app.questionIndexText = Add<Text>(checking, "Index", 0, 600);
        app.prevButton = Btn(checking, "Prev", -300, 0, app.OnClick_PrevQuestion);
        app.nextButton = Btn(checking, "Next", 300, 0, app.OnClick_NextQuestion);
        app.simpleTimerText = Add<Text>(checking, "Timer", 0, 800);
        // Btn adds no Image, so the Stop button gets one here, and that Image goes to AppManager;
        // Finish below is built the same way with a Label text as its child.
        app.stopButtonImage = Btn(checking, "Stop", -200, -300, app.OnClick_ToggleTimer).gameObject.AddComponent<Image>();
        Btn(checking, "Reset", 200, -300, app.OnClick_ResetTimer);
        var finish = Btn(checking, "Finish", 0, -500, app.ToggleFinishedStatus);
        app.finishButtonImage = finish.gameObject.AddComponent<Image>();
        app.finishButtonText = Add<Text>(finish.transform, "Label", 0, 0);
        Btn(checking, "Jump", -300, -700, app.OpenJumpWindow);
        Btn(checking, "Back", 300, -700, app.OnClick_BackFromChecking);

        // Popups
        var jump = Popup(root, "JumpPopup");
        app.jumpPopup = jump.gameObject;
        app.jumpInput = Add<InputField>(jump, "Input", 0, 100);
        app.textoutput = Add<Text>(jump, "Error", 0, 0);
        Btn(jump, "OK", -150, -150, app.ConfirmJump);
        Btn(jump, "Close", 150, -150, app.CloseJumpWindow);
        var delete = Popup(root, "DeletePopup");
        app.deletePopup = delete.gameObject;
        app.deleteMessageText = Add<Text>(delete, "Message", 0, 100);
        Btn(delete, "OK", -150, -150, app.ConfirmDelete);
        Btn(delete, "Cancel", 150, -150, app.CloseDeletePopup);
        var resume = Popup(root, "ResumePopup");
        app.resumePopup = resume.gameObject;
        app.resumeMessageText = Add<Text>(resume, "Message", 0, 100);
        Btn(resume, "OK", -150, -150, app.ConfirmResume);
        Btn(resume, "Restart", 150, -150, app.CancelResume);
        var complete = Popup(root, "CompletePopup");
        app.completeConfirmPopup = complete.gameObject;
        Btn(complete, "OK", -150, -150, app.OnClick_ConfirmComplete);
        Btn(complete, "Later", 150, -150, app.OnClick_CancelComplete);
        var tip = Popup(root, "TipPopup");
        app.tipPanel = tip.gameObject;
        app.tipText = Add<Text>(tip, "Text", 0, 100);
        Btn(tip, "Close", 0, -150, app.OnClick_CloseTip);

        // Only these three panels are registered. Screen's header names each registered panel that
        // is active in the hierarchy, so popups never appear there.
        ui.registeredPanels = new List<UIManager.PanelMapping>
        {
            new UIManager.PanelMapping { panelType = PanelType.Home, panelObject = home.gameObject },
            new UIManager.PanelMapping { panelType = PanelType.Creation, panelObject = creation.gameObject },
            new UIManager.PanelMapping { panelType = PanelType.Checking, panelObject = checking.gameObject },
        };

        // The exam button prefab: an inactive object outside the canvas.
        var prefab = new GameObject("ExamButton");
        prefab.SetActive(false);
        var item = (RectTransform)prefab.transform;
        item.sizeDelta = new Vector2(1000, 150);
        var exam = prefab.AddComponent<ExamButton>();
        prefab.AddComponent<DragController>();
        exam.mainButton = Btn(item, "Main", 0, 0);
        ((RectTransform)exam.mainButton.transform).sizeDelta = new Vector2(1000, 150);
        exam.mainButton.gameObject.AddComponent<Image>();
        exam.titleText = Add<Text>(item, "Title", -200, 30);
        exam.progressText = Add<Text>(item, "Progress", -200, -30);
        exam.nameText = Add<TMP_Text>(item, "Name", 100, 30);
        exam.Count_text = Add<TMP_Text>(item, "Count", 100, -30);
        exam.deleteButton = Btn(item, "Delete", 400, 0);
        exam.markButton = Btn(item, "Mark", 400, 0);
        exam.markImage = exam.markButton.gameObject.AddComponent<Image>();
        exam.exportButton = Btn(item, "Edit", 280, 0);
        // At 20 wide and x = -490, the strip spans -500 to -480, the left edge of the 1000-wide
        // item.
        exam.greenBlock = Add<Image>(item, "GreenBlock", -490, 0, 20, 150).gameObject;
        app.examButtonPrefab = prefab;

        // Activation sends Awake and then OnEnable to each behaviour on an active object, parents
        // before children and components in the order added. Start waits for the first
        // Engine.Frame, which Commands.Run calls.
        canvas.SetActive(true);
        return new Scene { canvas = canvas, prefab = prefab };
    }

    /// <summary>
    /// SetParent with worldPositionStays false leaves localPosition alone, so the position set next
    /// is relative to the parent.
    /// </summary>
    static RectTransform Node(Transform parent, string name, float x, float y, float width = 1080, float height = 1920)
    {
        var rect = (RectTransform)new GameObject(name).transform;
        rect.SetParent(parent, false);
        rect.sizeDelta = new Vector2(width, height);
        rect.localPosition = new Vector3(x, y, 0);
        return rect;
    }

    static T Add<T>(Transform parent, string name, float x, float y, float width = 600, float height = 100) where T : Component, new()
        => Node(parent, name, x, y, width, height).gameObject.AddComponent<T>();

    /// <summary>
    /// Each button is 200 by 100. Listeners are added in argument order, which is the order a click
    /// runs them; with none given, On Click starts empty.
    /// </summary>
    static Button Btn(Transform parent, string name, float x, float y, params UnityAction[] onClick)
    {
        var button = Add<Button>(parent, name, x, y, 200, 100);
        foreach (var call in onClick) button.onClick.AddListener(call);
        return button;
    }

    static Transform Popup(Transform parent, string name)
    {
        var popup = Node(parent, name, 0, 0, 800, 600);
        popup.gameObject.SetActive(false);
        return popup;
    }
}
