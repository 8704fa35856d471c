/*
 * Keeps a list of multiple-choice answer keys ("exams"), stores them as one JSON string in
 * PlayerPrefs, and shows them as a pooled list of buttons. Users step through a key one letter at
 * a time with a running timer. Exams can be moved in and out as JSON through the clipboard.
 * allExams is the single in-memory list: SaveData serializes it, and LoadData reads it back and
 * rebinds cachedButtons[i] to allExams[i] through SetupExamButton. A checking session runs from a
 * button click to StartChecking, then to AskToResume or StartActualChecking, then to
 * UpdateCheckingUI, with currentExam and currentQuestionIndex as the shared state. Edit mode lives
 * in the static DragController.isDragEnabled, which button visibility and the start guards read;
 * panel switching is handed to UIManager.Instance.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.EventSystems;
using System.Linq;

/// <summary>
/// 應用程式管理器 (AppManager)
/// 職責：作為遊戲的中央大腦，負責「資料儲存」、「流程控制」以及「全域系統功能」(如計時器、離開)。
/// UI 的實際顯示與開關則委派給 UIManager。
/// </summary>
public class AppManager : MonoBehaviour
{
    // --- 單例模式 ---
    public static AppManager Instance { get; private set; }

    // ==========================================
    // 1. 變數宣告
    // ==========================================

    // --- 常數 ---
    private const int MAX_INACTIVE_BUTTONS = 5; // 物件池中最多保留的隱藏按鈕數
    /// <summary>
    /// SaveData writes under this key and LoadData reads under it. LoadData reads only when the key
    /// exists, so renaming it would start the app with an empty list and leave earlier saves
    /// unread.
    /// </summary>
    private const string SAVE_KEY = "MyExamData"; // PlayerPrefs 存檔鍵值
    /// <summary>
    /// SetupExamButton shortens any name longer than this to its first NAME_LIMIT - 3 characters
    /// plus "…". For example, a 20-character name shows as 11 characters followed by the ellipsis.
    /// </summary>
    private const int NAME_LIMIT = 14; // 列表中試卷名稱的顯示長度上限
    
    // --- 核心資料 ---
    private List<ExamData> allExams = new List<ExamData>(); // 所有試卷的總資料池
    /// <summary>
    /// LoadData binds entry i to allExams[i]. Entries past allExams.Count are hidden spares kept
    /// for reuse, and TrimButtonPool destroys spares beyond MAX_INACTIVE_BUTTONS.
    /// </summary>
    private List<ExamButton> cachedButtons = new List<ExamButton>(); // 按鈕物件池

    // 編輯模式：拖入你希望調整的物件並在 Inspector 填編輯頁面座標（不再需使用元件）
    [Header("編輯模式座標參照 (拖入要直接設定座標的物件)")]
    public List<RectTransform> coordinateTargets = new List<RectTransform>();
    /// <summary>
    /// Matched to coordinateTargets by index. A target whose index has no entry here stays where it
    /// is in edit mode.
    /// </summary>
    public List<Vector2> coordinateTargetsEditPos = new List<Vector2>();
    /// <summary>
    /// Filled by ApplyCoordinateTargetsForEdit the first time it runs, and emptied by
    /// RestoreCoordinateTargets. Null targets store Vector2.zero so that indices stay aligned with
    /// coordinateTargets.
    /// </summary>
    private List<Vector2> coordinateTargetsOriginalPos = new List<Vector2>();
    
    [Header("輸入元件 (Creation Panel)")]
    public InputField nameInput; // 試卷名稱輸入框
    public InputField answerInput; // 答案輸入框

    [Header("核對元件 (Checking Panel)")]
    public Text answerDisplay;   // 顯示題目答案
    public Text questionIndexText; // 顯示題號 (如 1 / 30)
    public Button nextButton;    // 下一題按鈕
    public Button prevButton;    // 上一題按鈕
    
    [Header("列表生成設定")]
    public Transform listContent; // 試卷列表的父物件 (Content)
    public GameObject examButtonPrefab; // 試卷按鈕的預製體
    
    // --- 運作時變數 ---
    private ExamData currentExam; // 當前正在查看的試卷物件
    /// <summary>
    /// Index into currentExam.answerKey, which runs from 0 to Length - 1. It is shown to the user
    /// as index + 1.
    /// </summary>
    private int currentQuestionIndex = 0; // 當前查看的題目索引 (0-based)

    [Header("跳轉題目設定")]
    public GameObject jumpPopup;    // 跳轉視窗整體
    public InputField jumpInput;    // 輸入題號的欄位
    /// <summary>
    /// Shows ConfirmJump's validation messages. CloseJumpWindow clears it.
    /// </summary>
    public Text textoutput;      // 拖入你的 Text (Legacy) 用來顯示錯誤 

    [Header("刪除確認視窗")]
    public GameObject deletePopup;       // 視窗整體物件
    public Text deleteMessageText;     // 顯示提示文字 (如: 確定要刪除...)
    
    // 暫存目前準備刪除的資料
    private ExamData pendingExamData; 
    /// <summary>
    /// AskToDelete sets this together with pendingExamData. ConfirmDelete acts only when both are
    /// non-null, and CloseDeletePopup always clears both.
    /// </summary>
    private GameObject pendingButtonObj;

    [Header("續看功能視窗")]
    public GameObject resumePopup;     // 視窗
    public Text resumeMessageText;   // 顯示 "偵測到上次做到第 X 題..."
    
    // 暫存變數
    private ExamData currentEditingExam = null;

    [Header("錯誤提示文字")]
    public Text nameHintText;
    [Header("簡易計時器")]
    public Text simpleTimerText;  // 拖入顯示時間的 Text
    /// <summary>
    /// Grows by Time.deltaTime in Update. OnApplicationPause adds the wall-clock time spent in the
    /// background, because Update does not run while the app is paused.
    /// </summary>
    private float timeElapsed = 0f; // 已經過的時間 (秒)
    private bool isTimerRunning = false; // 目前是否正在計時
    /// <summary>
    /// Set when the app goes to the background while the timer runs, and read back when the app
    /// returns.
    /// </summary>
    private System.DateTime timeAtPause; // 紀錄暫停的時間點    
    public Text textchange; // 參照到修改中的標題文字
    public Text textedit;
    
    [Header("計時器按鈕 (圖片版)")]
    public Image stopButtonImage; // 拖入你的 StopButton 身上的 Image 元件
    public Sprite iconPlay;       // 拖入 "播放圖片" (三角形)
    public Sprite iconPause;      // 拖入 "暫停圖片" (兩條線)

    [Header("打勾按鈕圖片")]
    public Sprite iconChecked;       // 打勾
    public Sprite iconUnchecked;     // 未打勾

    /// <summary>
    /// Holds the last whole second written to simpleTimerText, so the text is rebuilt only when
    /// that second changes and not on every frame. It starts at -1 so the first running frame
    /// always writes.
    /// </summary>
    private int lastTimerSeconds = -1;

    // 這個鎖可以防止在 OnValueChanged 觸發時遞迴呼叫，導致無限迴圈甚至當機
    private bool isUpdating = false;

    // --- 批次匯出變數 ---
    [Header("批次匯出設定")]
    public List<ExamData> selectedExamsForExport = new List<ExamData>();
    [Header("匯入功能")]
    public InputField importInputField;

    [Header("Finish Button UI")]
    public Image finishButtonImage;     // 按鈕的背景圖
    public Text finishButtonText;       // 按鈕的文字
    /// <summary>
    /// When true, OnClick_FinalImport takes the JSON import path instead of the manual save.
    /// jsontrue sets it; opening, editing, cancelling and a finished import all set it back to
    /// false.
    /// </summary>
    private bool json = false;
    
    [Header("輸入模式切換按鈕")]
    public GameObject keyboardModeButton; // 拖入原本 shape 2 下的那個按鍵
    public GameObject jsonModeButton;
    
    public GameObject panel1;
    public GameObject panel2;
    /// <summary>
    /// This manager's own copy of edit mode. editchange flips it and copies it into
    /// DragController.isDragEnabled.
    /// </summary>
    private bool isedit = false;


    [Header("動態按鈕切換")]
    public GameObject addButton;       // 上面的「+ 新增」按鈕
    public GameObject exportButtonGroup; // 下面裝「編輯」與「批次選取」的容器
    private Vector2 creationPanelOriginalAnchoredPos = Vector2.zero;

    // --- 新增提示視窗的變數 ---
    [Header("提示視窗設定")]
    public GameObject tipPanel;  // 提示視窗物件
    public Text tipText;      // 提示視窗內的文字物件
    
    // 記住提示文字原本的顏色，出錯時變紅，修正後變回來
    private Color defaultNameHintColor; 
    /// <summary>
    /// Reused by FormatAnswerString on every keystroke. It is cleared at the start of each call, so
    /// no text carries over from one call to the next.
    /// </summary>
    private StringBuilder answerBuilder = new StringBuilder(200);

    [Header("自動跳轉設定 (自訂按鈕版)")]
    public GameObject completeConfirmPopup; // 拖入你剛剛做好的視窗
    [Header("優化組件")]
    public AutoDisableScroll scrollOptimizer;
    
    // 編輯模式下要縮小的物件及其原始尺寸備份（頂端位置保持）
    [Header("頂端保持並縮減高度 (拖入要在編輯時縮高的 Image/Rect)")]
    public List<RectTransform> topShrinkTargets = new List<RectTransform>();
    /// <summary>
    /// Height reductions matched to topShrinkTargets by index. A missing entry counts as 0, which
    /// leaves that target's size and position unchanged.
    /// </summary>
    public List<float> topShrinkAmounts = new List<float>();
    private List<Vector2> topShrinkOriginalSize = new List<Vector2>();
    private List<Vector2> topShrinkOriginalAnchored = new List<Vector2>();
    /// <summary>
    /// True from the first edit-mode apply until the restore. It stops a second
    /// ApplyCoordinateTargetsForEdit from saving edit positions as if they were the originals.
    /// </summary>
    private bool coordinateTargetsSaved = false;
    /// <summary>
    /// Plays the same role for topShrinkOriginalSize and topShrinkOriginalAnchored.
    /// </summary>
    private bool topShrinkSaved = false;
    /// <summary>
    /// Gate for RequestSaveOrderWithDebounce: while it is true, further requests are dropped.
    /// </summary>
    private bool isSavePending = false;

    

    /// <summary>
    /// A second AppManager destroys its own GameObject. Its OnDestroy then leaves Instance alone,
    /// because Instance does not point to it.
    /// </summary>
    private void Awake()
    {
        // --- 單例模式初始化 ---
        // 如果系統中已經存在一個 Instance，但那不是我 (代表這是多餘的副本)
        if (Instance != null )
        {
            // 銷毀自己，確保全場只有一個管理器，避免資料分裂
            Destroy(gameObject);
        }
        else
        {
            // 成為唯一的單例實例
            Instance = this;
        }
    }

    /// <summary>
    /// The order matters: the home panel is shown first, then LoadData fills allExams from
    /// PlayerPrefs and builds the button list. The answer listener is removed before it is added so
    /// that OnAnswerValueChanged is subscribed exactly once.
    /// </summary>
    void Start()
    {
        // 強制設定解析度為手機直式 1080x1920
        Screen.SetResolution(1080, 1920, false);

        // 確保開始時清空選取狀態
        selectedExamsForExport.Clear();
        UpdateActionButtons();

        ShowHome(); // 遊戲開始時，顯示主畫面
        LoadData();
        // 先移除，確保不會加入兩次事件監聽
        answerInput.onValueChanged.RemoveAllListeners(); 
        // 加入新的事件監聽
        answerInput.onValueChanged.AddListener(OnAnswerValueChanged);
        
        // 記錄原始顏色 (通常是白色)
        if (nameHintText != null)
        {
            // Captured here so that ResetErrorUI can give the hint text its starting color back
            // after it has been changed.
            defaultNameHintColor = nameHintText.color;
        }
        
        // [重要] 移除任何舊的 UI 監聽器，避免間接觸發到 AppManager 裡的舊方法
        if (nameInput != null)
        {
            nameInput.onValueChanged.RemoveAllListeners();
        }
    }
    
    /// <summary>
    /// Runs when DragController raises OnDragModeChanged. It walks every child of listContent,
    /// including hidden pooled buttons, so recycled buttons already have the right visibility when
    /// LoadData shows them again.
    /// </summary>
    private void HandleDragModeChanged(bool isEditMode)
    {
        // 編輯模式時，隱藏大部分按鈕 (除了 Mark 要顯示)
        bool showDeleteAndExport = !isEditMode;
        
        // 1. 換文字
        if (textedit != null) textedit.text = isEditMode ? "管理" : "MCcheck卷王";

        // 2. 遍歷所有目前顯示中的試卷按鈕
        foreach (Transform child in listContent)
        {
            // Children without an ExamButton component are skipped by the null check.
            ExamButton btnScript = child.GetComponent<ExamButton>();
            if (btnScript != null)
            {
                // 刪除和編輯鉛筆按鈕：只在非編輯模式下顯示
                if (btnScript.deleteButton != null) 
                    btnScript.deleteButton.gameObject.SetActive(showDeleteAndExport);
                    
                // Delete and pencil buttons are hidden in edit mode, and the selection mark is
                // shown only in edit mode. The two sets are never visible together.
                if (btnScript.exportButton != null) 
                    btnScript.exportButton.gameObject.SetActive(showDeleteAndExport); // 編輯時隱藏鉛筆
                
                // Mark 按鈕：只有在編輯模式下 (isEditMode = true) 才顯示
                if (btnScript.markButton != null) 
                    btnScript.markButton.gameObject.SetActive(isEditMode); 
            }
        }

        // 3. 交換按鈕 (底下那排)
        UpdateActionButtons();
    }
    
    // --- 監聽事件的生命週期管理 ---
    void OnEnable()
    {
        // This subscription is paired with the unsubscribe in OnDisable. Without that pairing, the
        // static event would keep calling a disabled or destroyed manager.
        DragController.OnDragModeChanged += HandleDragModeChanged;
    }

    void OnDisable()
    {
        // [重要] 防止記憶體洩漏，物件不活躍時取消訂閱
        DragController.OnDragModeChanged -= HandleDragModeChanged;
    }
    

    void OnDestroy()
    {
        // 如果這個實例是當前的單例實例，將其設為 null
        if (Instance == this)
        {
            Instance = null;
        }
    }
    // 每一幀呼叫
    void Update()
    {
        // 1. 處理簡易計時器
        if (isTimerRunning && simpleTimerText != null)
            {
                // Time is added only while the timer runs. OnClick_ToggleTimer therefore pauses
                // without losing the total, and OnClick_ResetTimer and StartActualChecking set it
                // back to 0.
                timeElapsed += Time.deltaTime;
                // The fraction is dropped. For example, 3725.8 seconds becomes 3725.
                int s = Mathf.FloorToInt(timeElapsed);
                if (s != lastTimerSeconds)
                {
                    lastTimerSeconds = s;
                    System.TimeSpan t = System.TimeSpan.FromSeconds(s);
                    // The "hh" specifier is the hours component of the TimeSpan. For example, 3725
                    // seconds shows as "01:02:05", and a full day rolls over into an unshown days
                    // part.
                    simpleTimerText.text = t.ToString(@"hh\:mm\:ss");
                }
            }

        // 2. 監聽電腦鍵盤與手把 Enter 鍵
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            // 狀況 A: 如果「續看視窗」現在是開著的 -> 代表要按「繼續」
            if (resumePopup.activeSelf)
            {
                // Enter goes to the first open target in this order: the resume popup, then the
                // jump popup, then the creation panel. resumePopup and jumpPopup are read without
                // null checks, so both must be assigned.
                ConfirmResume();
            }
            // 狀況 B: 如果「跳轉視窗」現在是開著的
            else if (jumpPopup.activeSelf)
            {
                // With the jump popup open, Enter confirms the typed question number.
                ConfirmJump();
            }
            // 狀況 C: 如果是在「新增試卷」介面
            else if (nameInput != null && nameInput.gameObject.activeInHierarchy)
            {
                // 執行分流後的最終匯入/儲存
                OnClick_FinalImport();
            }
        }
    }

    // 返回主畫面
    void ShowHome()
    {
        // All panel visibility goes through UIManager. This class only asks for the home view.
        UIManager.Instance.ReturnToHome(); // 直接喚叫UImanager的副本
    }

    /// <summary>
    /// [功能] 切換至「新增試卷」頁面
    /// </summary>
    public void OnClick_OpenCreate()
    {
        // OnClick_ConfirmSave reads a null currentEditingExam as "add a new exam" and a non-null
        // one as "overwrite that exam".
        currentEditingExam = null;  // 確保這裡是 null (代表新增)
        UIManager.Instance.ShowPanel(PanelType.Creation);
        // New exams start in manual keyboard mode; jsontrue switches to JSON import.
        json = false;
        // --- 設定標題文字 ---
        if (textchange != null)
        {
            textchange.text = "新增試卷";
        }

        // 切換面板後，清空輸入框
        nameInput.text = "";
        answerInput.text = "";

        // --- 確保按鍵在新增模式下是顯示的 ---
        if (keyboardModeButton != null)
        {
            // Both input-mode buttons are shown when adding, and OpenEditExamWindow hides them.
            keyboardModeButton.SetActive(true);
        }
        if (jsonModeButton != null)
        {
            jsonModeButton.SetActive(true);
        }

        // 還原編輯模式的面板調整（使 CreationPanel 恢復原狀）
        RestoreCoordinateTargets();
        // Undoes any edit-mode layout left from an earlier OpenEditExamWindow. Both restore calls
        // do nothing if nothing was saved.
        RestoreTopShrinkTargets();

        // 確保 UI 是乾淨的
        ResetErrorUI();

        // 先讓 Unity 刷新 Layout（把按鈕放正確）
        AdjustCreationPanelLayout();
        
    }
    
    // 開啟 編輯試卷 視窗的函式
    public void OpenEditExamWindow(ExamData data)
    {
        // 1. 紀錄編輯目標
        currentEditingExam = data; 
        
        // 2. 切換應該到新增/編輯視窗
        UIManager.Instance.ShowPanel(PanelType.Creation);
        // Editing always uses the manual save path, never JSON import.
        json = false;

        // --- 2. 設定標題文字 ---
        if (textchange != null)
        {
            // The same panel serves both adding and editing, and the title is the only visible
            // difference.
            textchange.text = "編輯試卷";
        }

        // 3. 載入資料
        nameInput.text = data.examName;
        // Setting answerInput.text raises onValueChanged, so OnAnswerValueChanged regroups the
        // stored key into blocks of five letters. OnClick_ConfirmSave removes those spaces again
        // when saving.
        answerInput.text = data.answerKey;

        // --- 編輯模式隱藏按鍵 ---
        if (keyboardModeButton != null)
        {
            // Hiding these buttons means an edit cannot switch to JSON import.
            keyboardModeButton.SetActive(false);
        }
        if (jsonModeButton != null)
        {
            jsonModeButton.SetActive(false);
        }
        
        // 4. 清空狀態
        ResetErrorUI();        
        // 5. [編輯模式]：單一方法把編輯頁面需要的元件反應到編輯頁面上
        ApplyCoordinateTargetsForEdit();
        // Apply runs after the panel is shown. OnClick_Cancel, FinishActionAndSwitchPanel and
        // OnClick_OpenCreate undo it through the restore methods.
        ApplyTopShrinkForEdit();
    }
    
    /// <summary>
    /// [功能] 在開啟「創建/編輯」介面時，强制重建佈局以保證子項目正確排列與平衡。
    /// 注意：為避免破壞既有 prefab 的座標，這裡不修改子按鈕的 anchoredPosition。
    /// </summary>
    void AdjustCreationPanelLayout()
    {
        // Without the name input there is no reference point for finding the panel, so nothing is
        // rebuilt.
        if (nameInput == null) return;

        // The search starts at the input's parent, since GetComponentInParent checks its own
        // GameObject first and would resolve to the input field's own RectTransform.
        RectTransform panelRect = nameInput.transform.parent.GetComponentInParent<RectTransform>();
        // ForceRebuildLayoutImmediate recalculates the layout now instead of at the end of the
        // frame, so child positions are correct when the panel first appears.
        if (panelRect != null)
        {
            // 先把動態的 Content 重建，這個動作不會變更子按鍵的自訂 anchoredPosition
            LayoutRebuilder.ForceRebuildLayoutImmediate(panelRect);
        }
    }

    /// <summary>
    /// [編輯模式]：只負責把 coordinateTargets 佈置到編輯模式的目標座標
    /// </summary>
    void ApplyCoordinateTargetsForEdit()
    {
        // An empty target list is a no-op. Nothing is saved, so the later restore returns early
        // too.
        if (coordinateTargets == null || coordinateTargets.Count == 0) return;

        // Originals are captured only once per apply/restore cycle, so calling this twice in a row
        // still restores the pre-edit positions.
        if (!coordinateTargetsSaved)
        {
            coordinateTargetsOriginalPos.Clear();
            foreach (var rt in coordinateTargets)
            {
                // A null target keeps a placeholder, so original i still belongs to
                // coordinateTargets[i].
                if (rt == null) coordinateTargetsOriginalPos.Add(Vector2.zero);
                else coordinateTargetsOriginalPos.Add(rt.anchoredPosition);
            }
            coordinateTargetsSaved = true;
        }

        for (int i = 0; i < coordinateTargets.Count; i++)
        {
            var rt = coordinateTargets[i];
            // Null targets are skipped on apply, the same way they were given placeholders on
            // save.
            if (rt == null) continue;
            // Targets without a matching edit position are left where they are.
            if (coordinateTargetsEditPos != null && i < coordinateTargetsEditPos.Count)
                rt.anchoredPosition = coordinateTargetsEditPos[i];
        }
    }

    /// <summary>
    /// 還原目標物件至原始位置（離開編輯模式時使用）
    /// </summary>
    void RestoreCoordinateTargets()
    {
        // Without saved originals there is nothing to go back to. This happens on the first open
        // or after a restore has already run.
        if (!coordinateTargetsSaved) return;
        if (coordinateTargets == null || coordinateTargetsOriginalPos == null) return;

        // The shorter list sets the count, so a list length changed between apply and restore
        // cannot index past either list.
        int count = Mathf.Min(coordinateTargets.Count, coordinateTargetsOriginalPos.Count);
        for (int i = 0; i < count; i++)
        {
            var rt = coordinateTargets[i];
            if (rt == null) continue;
            rt.anchoredPosition = coordinateTargetsOriginalPos[i];
        }

        // Clearing the list and the flag lets the next edit open capture fresh originals.
        coordinateTargetsOriginalPos.Clear();
        coordinateTargetsSaved = false;
    }

    /// <summary>
    /// 編輯模式時把 `topShrinkTargets` 的高度縮減 `topShrinkAmounts` 並使頂端保持不變
    /// </summary>
    void ApplyTopShrinkForEdit()
    {
        if (topShrinkTargets == null || topShrinkTargets.Count == 0) return;

        // The same save-once rule as the coordinate targets: sizes and positions are captured only
        // before the first shrink.
        if (!topShrinkSaved)
        {
            topShrinkOriginalSize.Clear();
            topShrinkOriginalAnchored.Clear();
            foreach (var rt in topShrinkTargets)
            {
                if (rt == null)
                {
                    // Placeholders for null targets keep indices aligned with topShrinkTargets.
                    topShrinkOriginalSize.Add(Vector2.zero);
                    topShrinkOriginalAnchored.Add(Vector2.zero);
                }
                else
                {
                    topShrinkOriginalSize.Add(rt.sizeDelta);
                    topShrinkOriginalAnchored.Add(rt.anchoredPosition);
                }
            }
            topShrinkSaved = true;
        }

        for (int i = 0; i < topShrinkTargets.Count; i++)
        {
            var rt = topShrinkTargets[i];
            if (rt == null) continue;
            float delta = 0f;
            // Targets without an amount get delta 0, which leaves both size and position
            // unchanged.
            if (topShrinkAmounts != null && i < topShrinkAmounts.Count) delta = topShrinkAmounts[i];

            // These fallbacks use the current values if the saved lists are shorter than the
            // targets.
            Vector2 origSize = i < topShrinkOriginalSize.Count ? topShrinkOriginalSize[i] : rt.sizeDelta;
            Vector2 origAnch = i < topShrinkOriginalAnchored.Count ? topShrinkOriginalAnchored[i] : rt.anchoredPosition;

            // The shrink always starts from the saved size, so repeated calls do not shrink
            // further. Height never goes below 1: for example, 100 minus 30 gives 70, and 100
            // minus 150 gives 1.
            float newHeight = Mathf.Max(1f, origSize.y - delta);
            rt.sizeDelta = new Vector2(origSize.x, newHeight);

            // 保持頂端位置：根據 rect 的 pivot 把縮減量反映到 anchoredPosition
            float deltaY = (1f - rt.pivot.y) * delta;
            // The top edge sits at anchoredPosition.y + (1 - pivot.y) * height, so shifting by (1
            // - pivot.y) * delta keeps it still. For example, with pivot 0.5 and delta 30, the
            // rect moves up 15 while losing 30 in height.
            rt.anchoredPosition = origAnch + new Vector2(0f, deltaY);
        }
    }

    /// <summary>
    /// 還原被調整的目標至編輯模式原始尺寸與位置
    /// </summary>
    void RestoreTopShrinkTargets()
    {
        // Does nothing unless ApplyTopShrinkForEdit has saved originals since the last restore.
        if (!topShrinkSaved) return;
        if (topShrinkTargets == null) return;

        // The count is the smallest of the three list lengths, so every index used exists in all
        // of them.
        int count = Mathf.Min(topShrinkTargets.Count, topShrinkOriginalSize.Count);
        count = Mathf.Min(count, topShrinkOriginalAnchored.Count);
        for (int i = 0; i < count; i++)
        {
            var rt = topShrinkTargets[i];
            if (rt == null) continue;
            // Size and position are both restored, because the shrink changed both.
            rt.sizeDelta = topShrinkOriginalSize[i];
            rt.anchoredPosition = topShrinkOriginalAnchored[i];
        }

        // Resetting here lets the next edit session save fresh originals.
        topShrinkOriginalSize.Clear();
        topShrinkOriginalAnchored.Clear();
        topShrinkSaved = false;
    }

    /// <summary>
    /// 使用防抖動機制來更新試卷順序。
    /// 這可以避免在短時間內頻繁存檔，從而提升效能。
    /// </summary>
    public async void RequestSaveOrderWithDebounce()
    {
        // Calls that arrive during the pending window are dropped. The one save that follows uses
        // the UI order as it stands when the wait ends, so it includes those later moves.
        if (isSavePending) return;
        
        isSavePending = true;

        // The wait is tied to destroyCancellationToken. If the manager is destroyed during the
        // half second, the await is cancelled and the save below does not run.
        await Awaitable.WaitForSecondsAsync(0.5f, destroyCancellationToken);

        // The gate opens again only after the save has finished.
        SaveOrderFromUI();
        isSavePending = false;
    }

    /// <summary>
    /// 管理按鈕物件池，當試卷數量減少時，釋放多餘的按鈕。
    /// </summary>
    /// <param name="activeDataCount">當前活躍的試卷數量</param>
    void TrimButtonPool(int activeDataCount)
    {
        // Spare buttons are cachedButtons.Count minus activeDataCount. For example, 20 cached with
        // 10 exams gives 10 spares, which is more than 5, so trimming starts.
        if (cachedButtons.Count - activeDataCount > MAX_INACTIVE_BUTTONS)
        {
            // The loop runs from the end down to activeDataCount + MAX_INACTIVE_BUTTONS. In the
            // 20/10 example it removes indices 19 to 15 and leaves 15 buttons. Going backwards
            // keeps RemoveAt from shifting entries the loop has not reached yet.
            for (int i = cachedButtons.Count - 1; i >= activeDataCount + MAX_INACTIVE_BUTTONS; i--)
            {
                // A null entry is removed from the list without a Destroy call.
                if (cachedButtons[i] != null) Destroy(cachedButtons[i].gameObject);
                cachedButtons.RemoveAt(i);
            }
        }
    }
    
    
    

    
    /// <summary>
    /// [核心功能] 儲存試卷
    /// 1. 檢查空值
    /// 2. 清理答案格式 (轉大寫、移除空白與換行)
    /// 3. 關閉視窗
    /// </summary>
    public void OnClick_ConfirmSave()
    {
        // --- 1. 預備資料 (在驗證前先把髒東西洗掉) ---
        string rawName = nameInput.text.Trim();
        
        // 這個字串是「通過驗證後」真正要存進去的資料 (乾淨的)
        string cleanAnswerKey = answerInput.text.ToUpper().Replace(" ", "").Replace("\n", "");

        // --- 2. 收集所有錯誤 ---
        List<string> errorMessages = new List<string>();

        // 檢查名稱
        if (string.IsNullOrEmpty(rawName)) 
        {
            // The name is checked after Trim, so a name made only of spaces counts as empty. The
            // answer is checked after spaces and newlines are removed, so the grouping spaces from
            // FormatAnswerString never reach storage: "ABCDE FG" is stored as "ABCDEFG".
            errorMessages.Add("• 未輸入試卷名稱");
        }
        
        // 檢查答案 (檢查清洗過後的變數即可)
        if (string.IsNullOrEmpty(cleanAnswerKey)) 
        {
            errorMessages.Add("• 未輸入答案內容");
        }

        
        // --- 3. 最終判斷 ---
        if (errorMessages.Count > 0)
        {
            // 把所有錯誤用換行符號接起來
            string fullMessage = "儲存失敗：\n" + string.Join("\n", errorMessages);
            // All errors show together in one tip. With both fields empty, the user sees both
            // bullet lines at once and not just the first.
            ShowTip(fullMessage);
            return;
        }

        // --- 4. 驗證通過，開始寫入資料 ---
        if (currentEditingExam == null) 
        {
            // 新增模式： new 一個新物件，並使用「乾淨的答案」
            ExamData newExam = new ExamData(rawName, cleanAnswerKey);
            // New exams go to the end of the list and so appear last.
            allExams.Add(newExam);
        }
        else 
        {
            // 編輯模式：直接修改物件的內容，同樣使用「乾淨的答案」
            currentEditingExam.examName = rawName;
            // The exam object is changed in place, so the button bound to it shows the new values
            // after the LoadData below. The saved question index is then capped at the new last
            // index: a key shortened to 10 letters turns a saved index of 14 into 9.
            currentEditingExam.answerKey = cleanAnswerKey;
            // 答案變短時，把上次的題號收回到最後一題
            currentEditingExam.lastQuestionIndex = Mathf.Min(currentEditingExam.lastQuestionIndex, cleanAnswerKey.Length - 1);
            // Clearing the reference returns the panel to add mode for the next open.
            currentEditingExam = null;
        }

        // SaveData writes allExams first, and LoadData then reads those same bytes back and
        // rebinds every button.
        SaveData();
        LoadData();
        ShowTip("試卷儲存成功！"); 
        
        // Restores the edit-mode layout, switches back to the home panels and refreshes the list.
        FinishActionAndSwitchPanel();
    }


    /// <summary>
    /// 取消並關閉輸入視窗
    /// </summary>
    public void OnClick_Cancel()
    {
        // Resets the shared panel so the next open starts as a new, manual-entry panel.
        textchange.text = "新增試卷";
        importInputField.text = "";
        json = false;
        // 還原編輯模式下對目標物件的變動
        RestoreCoordinateTargets();
        // The layout is restored before leaving, so the next OpenEditExamWindow saves the true
        // originals.
        RestoreTopShrinkTargets();
        ShowHome();
    }

    /// <summary>
    /// [核心功能] 核對模式下的換題按鈕
    /// 1. 當非最後一題時，增加題號並記錄位置。
    /// 2. 當到達最後一題時：
    ///    - 如果未完成，跳出確認再次打開一個视窗詢問是否標記完成。
    /// </summary>
    public void OnClick_NextQuestion()
    {
        // The last valid index is Length - 1. With a 30-letter key, indices 0 to 28 move forward
        // and index 29 takes the else branch.
        if (currentQuestionIndex < currentExam.answerKey.Length - 1)
        {
            currentQuestionIndex++;
            // Progress is updated only in memory here. OnClick_BackFromChecking,
            // ToggleFinishedStatus and other SaveData calls write it to disk.
            currentExam.lastQuestionIndex = currentQuestionIndex;
            UpdateCheckingUI();
        }
        else
        {
            // --- 到達最後一題時 ---
            if (!currentExam.isFinished)
            {
                // 未完成，跳出確認視窗
                completeConfirmPopup.SetActive(true); 
            }
        }
    }

    /// <summary>
    /// Going back does not change lastQuestionIndex. OnClick_BackFromChecking copies
    /// currentQuestionIndex into it when the user leaves.
    /// </summary>
    public void OnClick_PrevQuestion()
    {
        if (currentQuestionIndex > 0)
        {
            currentQuestionIndex--;
            UpdateCheckingUI();
        }
    }
    // 顯示提示視窗的工具函式
    public void ShowTip(string message)
    {
        // If either reference is missing, the message is silently dropped.
        if (tipPanel != null && tipText != null)
        {
            tipText.text = message;    // 把文字塞進去
            tipPanel.SetActive(true);  // 開啟視窗
        }
    }

    // 關閉按鈕
    public void OnClick_CloseTip()
    {
        tipPanel.SetActive(false);
    }
    
    public void ToggleFinishedStatus()
    {
        // A null currentExam means no checking session is running, so there is nothing to toggle.
        if (currentExam == null) return;
    
        // 修改資料
        currentExam.isFinished = !currentExam.isFinished;
        // The flag is saved at once. The list button's green bar and faded look update on the next
        // LoadData, which OnClick_BackFromChecking runs.
        SaveData(); // 立即存檔
    
        // 更新 UI
        UpdateFinishButtonUI();
    }

    /// <summary>
    /// Reads only the static flag. Any caller can refresh the bottom buttons without passing edit
    /// state along.
    /// </summary>
    private void UpdateActionButtons()
    {
        // 完全依賴全局 DragController.isDragEnabled
        bool isEditMode = DragController.isDragEnabled;

        // 1. 編輯模式時藏「+新增」
        if (this.addButton != null)
        {
            // Add is available only outside edit mode.
            this.addButton.SetActive(!isEditMode); 
        }
        
        // 2. 編輯模式時顯示「批次操作組」
        if (this.exportButtonGroup != null)
        {
            // Batch export and select are available only in edit mode.
            this.exportButtonGroup.SetActive(isEditMode); 
        }

        // 3. 把顯示中的那組按鈕排到最後面
         if (isEditMode && exportButtonGroup != null)
         {
             // SetAsLastSibling moves the visible group to the end of its parent's child order.
             exportButtonGroup.transform.SetAsLastSibling();
         }
         else if (!isEditMode && addButton != null)
         {
             addButton.transform.SetAsLastSibling();
         }
    }
    
    // 更新按鈕外觀的函式
    public void UpdateFinishButtonUI()
    {
        // Runs only while an exam is open and both finish-button parts are assigned.
        if (currentExam == null || finishButtonImage == null || finishButtonText == null) return;

        // 定義標準綠色
        Color standardGreen;
        // If the hex string fails to parse, the built-in green is used.
        if (!ColorUtility.TryParseHtmlString("#34C759", out standardGreen))
        {
            standardGreen = Color.green; // 轉換失敗時的備援顏色
        }

        // Finished exams get a filled green button with white text. Unfinished ones swap these to
        // a white button with green text.
        if (currentExam.isFinished)
        {
            // 狀態：已完成
            finishButtonImage.color = standardGreen; // 改成標準綠
            finishButtonText.color = Color.white;
            finishButtonText.text = "✓ 已完成 (點擊取消)";
        }
        else
        {
            // 狀態：未完成
            finishButtonImage.color = Color.white;   // 維持白底
            finishButtonText.color = standardGreen;  // 文字也改成標準綠，風格統一
            finishButtonText.text = "標記為已完成";
        }
    }
    
    /// <summary>
/// 離開核對模式按鈕
/// 1. 儲存當前進度
/// 2. 強制刷新資料 (為了抓到 lastQuestionIndex)
/// 3. 返回首頁
/// </summary>

    public void OnClick_BackFromChecking()
    {
        // Leaving stops the timer but keeps the displayed time. StartActualChecking sets the time
        // back to zero on the next session.
        isTimerRunning = false;
        // 1. 立即記錄現在的頁碼
        if (currentExam != null)
        {
            // Saves the page the user is actually on. OnClick_NextQuestion records forward moves
            // only, while Prev and jumps are not recorded until this point.
            currentExam.lastQuestionIndex = currentQuestionIndex;
            // Saved before LoadData so that reloading from PlayerPrefs keeps this progress.
            SaveData(); // 存入硬碟防丟失
        }

        // 2. 重要：強制刷新列表，讓這次的進度帶回首頁
        LoadData();

        // 3. 返回主畫面
        ShowHome();
    }

    /// <summary>
    /// 重設錯誤視窗 UI
    /// 當開啟「新增/編輯」視窗時呼叫此函式
    /// </summary>
    void ResetErrorUI()
    {
        // Puts back the color captured in Start, in case the hint was tinted for an error.
        if (nameHintText != null)
        {
            nameHintText.text = "";             // 1. 清空錯誤文字
            nameHintText.color = defaultNameHintColor; // 2. 顏色變回正常
        }

        // 3. 關閉並清空提示視窗
        if (tipPanel != null)
        {
            // Hides any tip left from a previous save or import when the panel opens.
            tipPanel.SetActive(false);
        }
        if (tipText != null)
        {
            tipText.text = "";
        }
    }
    
    // --- [UI 方法] 生成或初始化按鈕 ---
    
    /// <summary>
    /// 將試卷資料綁定到按鈕上，並設定點擊事件。
    /// </summary>
    void SetupExamButton(ExamButton script, ExamData data)
    {
        // Rebinds a pooled button. Every visual state is set in both directions, because the
        // button may still show a previous exam's look.
        string displayText = data.examName;
        // For example, with NAME_LIMIT 14, a 16-character name keeps 11 characters and adds "…".
        if (displayText.Length > NAME_LIMIT) displayText = displayText.Substring(0, NAME_LIMIT - 3) + "…";
        script.SetTitle(displayText);
        // SaveOrderFromUI reads myData back to rebuild allExams in the order shown on screen.
        script.myData = data;
        
        // 更新 1/30 格式的進度文字
        if (script.progressText != null)
        {
            // 將 0-based 的索引 +1 轉換為使用者看得懂的 1-based 題號
            int currentQ = data.lastQuestionIndex + 1;
            // The stored index is 0-based. An index of 4 on a 30-letter key shows "(5/30)".
            int totalQ = data.answerKey.Length;
            script.progressText.text = string.Format("({0}/{1})", currentQ, totalQ);
        }
        // ------------------------------------------
        
        // --- 處理「已完成」視覺狀態 ---
        if (data.isFinished)
        {
            // 顯示綠條
            if (script.greenBlock != null) script.greenBlock.SetActive(true); 
            
            // 視覺降透明度
            Image bgImg = script.mainButton.GetComponent<Image>();
            // A finished exam's background and title fade to 60% alpha, and only the alpha channel
            // changes.
            if (bgImg != null)
            {
                Color c = bgImg.color;
                c.a = 0.6f; //背景降到 60%
                bgImg.color = c;
            }

            if (script.titleText != null)
            {
                Color c = script.titleText.color;
                c.a = 0.6f; //標題降到 60%
                script.titleText.color = c;
            }
        }
        else
        {
            // 隱藏綠條
            if (script.greenBlock != null) script.greenBlock.SetActive(false);
            
            // 恢復 100% 不透明度 (確保回收物件時不會殘留半透明)
            Image bgImg = script.mainButton.GetComponent<Image>();
            // Full opacity is set back explicitly, because a recycled button may have been faded
            // for a finished exam.
            if (bgImg != null)
            {
                Color c = bgImg.color;
                c.a = 1f;
                bgImg.color = c;
            }

            if (script.titleText != null)
            {
                Color c = script.titleText.color;
                c.a = 1f;
                script.titleText.color = c;
            }
        }
        
        // --- 綁定事件 ---
        script.mainButton.onClick.RemoveAllListeners();
        // Pooled buttons are rebound on every LoadData. Without removing listeners first, one
        // click would also run the handlers for every exam the button showed before.
        if (script.deleteButton != null) script.deleteButton.onClick.RemoveAllListeners();
        if (script.exportButton != null) script.exportButton.onClick.RemoveAllListeners();
        if (script.markButton != null) script.markButton.onClick.RemoveAllListeners();

        // The lambda captures this data object, so a click opens the exam bound in this call.
        script.mainButton.onClick.AddListener(() => StartChecking(data));
        
        if (script.deleteButton != null)
        {
            // Hands over the exam and its button. The popup later confirms before anything is
            // removed.
            script.deleteButton.onClick.AddListener(() => AskToDelete(data, script.gameObject));
            // 編輯模式時隱藏刪除
            script.deleteButton.gameObject.SetActive(!DragController.isDragEnabled);
        }

        if (script.markButton != null)
        {
            // 只在編輯模式時顯示
            script.markButton.gameObject.SetActive(DragController.isDragEnabled);

            // 根據「是否在清單中」來換圖，而不是 bool
            if (selectedExamsForExport.Contains(data))
            {
                // The icon follows whether the exam is in selectedExamsForExport, so it stays
                // correct after each rebind.
                script.markImage.sprite = iconChecked;
            }
            else
            {
                script.markImage.sprite = iconUnchecked;
            }

            // The button's script is passed along so the toggle can swap this button's icon
            // directly.
            script.markButton.onClick.AddListener(() => ToggleExamSelection(data, script));
        }

        // [功能區] 鉛筆按鈕的點擊邏輯
        if (script.exportButton != null)
        {
            // 編輯模式時隱藏
            script.exportButton.gameObject.SetActive(!DragController.isDragEnabled); 

            // Opens the shared creation panel in edit mode for this exam.
            script.exportButton.onClick.AddListener(() => {
                // 打開編輯介面，把目前的 data 傳進去
                OpenEditExamWindow(data);
            });
        }
    }
    
    
    
    // --- [開始考試] 啟動核對功能 ---
    /// <summary>
    /// 開始核對流程，切換到核對模式並初始化狀態。
    /// </summary>
    void StartChecking(ExamData data)
    {
        // 如果正在拖曳項目或在編輯模式中，禁止進入考場
        if (DragController.isDraggingItem || DragController.isDragEnabled) return;
        
        // Set before branching, because both AskToResume and StartActualChecking read currentExam.
        currentExam = data;
        
        // 輕量化邏輯分流
        if (data.lastQuestionIndex > 0)
        {
            // Any saved index above 0 offers to resume. An index of 0 means the exam is at its
            // first question, so there is nothing to ask.
            AskToResume(); // 出現續看的確認窗
        }
        else
        {
            // Starts at the first question with no popup.
            StartActualChecking(0); // 直接開始
        }
    }
    
    /// <summary>
    /// [UI 更新] 核對模式下的畫面刷新
    /// 1. 題號文字刷新 (格式：第 / 題)
    /// 2. 按鈕控制 (最後一題 -> 完成確認)
    /// </summary>
    void UpdateCheckingUI()
    {
        // 取得當前答案字串
        string fullKey = currentExam.answerKey;
        // An empty key has no letter to show. Imported keys are not checked for emptiness, so this
        // guard matters.
        if (fullKey.Length == 0) return;

        // 讀取當前答案字母 (char 轉 string)
        char currentChar = fullKey[currentQuestionIndex];
        // Needs currentQuestionIndex between 0 and Length - 1. OnClick_NextQuestion,
        // OnClick_PrevQuestion and ConfirmJump all keep it inside that range.
        answerDisplay.text = currentChar.ToString();

        // 更新題號 UI 文字
        if (questionIndexText != null)
        {
            // 顯示格式：第 X / Y 題
            questionIndexText.text = $"第 {currentQuestionIndex + 1} / {fullKey.Length} 題";
        }

        // 更新按鈕互動狀態
        // [A] 上一題按鈕：第 0 題時禁用
        if (prevButton != null) 
            prevButton.interactable = (currentQuestionIndex > 0);
            
        // [B] 下一題按鈕：最後一題且已完成時，禁用
        if (nextButton != null)
        {
            // The same last-index test as in OnClick_NextQuestion, so the button's state matches
            // what a click would do.
            bool isLastQuestion = (currentQuestionIndex >= currentExam.answerKey.Length - 1);
            if (isLastQuestion)
            {
                // 若未完成，允許點擊以跳出完成確認；已完成則禁止
                nextButton.interactable = !currentExam.isFinished;
            }
            else
            {
                // Every question before the last can always move forward.
                nextButton.interactable = true;
            }
        }
    }
    
    

    // 立即存檔函式
    public void SaveData()
    {
        // JsonUtility cannot serialize a bare List at the top level, so the list goes inside
        // SaveWrapper's exams field.
        string json = JsonUtility.ToJson(new SaveWrapper { exams = allExams });
        
        // The whole list is stored as one string under one key, so every save rewrites all exams.
        PlayerPrefs.SetString(SAVE_KEY, json);
        // PlayerPrefs.Save writes to disk now, not only when the app quits normally.
        PlayerPrefs.Save(); // 強制寫入硬碟
    }
    
    /// <summary>
    /// 當試卷拖動結束後，根據當前 UI 順序更新 allExams 列表。
    /// </summary>
    public void SaveOrderFromUI()
    {
        // A new list is built rather than reordering in place, so the new order is exactly the
        // on-screen order.
        List<ExamData> newOrderList = new List<ExamData>();
        
        // Children are visited in sibling order, which is the order the user sees after dragging.
        foreach (Transform child in listContent)
        {
            // 只存取顯示中的按鈕，隱藏的是物件池中備用的。
            if (child.gameObject.activeSelf) 
            {
                ExamButton script = child.GetComponent<ExamButton>();
                // Children without an ExamButton, such as other UI placed under the list, are left
                // out.
                if (script != null) newOrderList.Add(script.myData);
            }
        }

        // allExams now holds the same objects in the order shown on screen.
        allExams = newOrderList;
        // 物件池也跟著 UI 順序排，LoadData 才會讓 cachedButtons[i] 對上 allExams[i]
        cachedButtons.Sort((a, b) => a.transform.GetSiblingIndex().CompareTo(b.transform.GetSiblingIndex()));

        // The new order is written at once, so it is kept even if the app closes.
        SaveData(); // 呼叫新的獨立存檔函式
    }
    
    // 玩家確認「是的！已經做完」
    public void OnClick_ConfirmComplete()
    {
        // With no current exam, only the popup closes and the app goes home.
        if (currentExam != null)
        {
            // Unlike ToggleFinishedStatus, this only ever sets the flag to true.
            currentExam.isFinished = true; 
            SaveData(); 
            // LoadData refreshes the list so the exam's button shows its finished look when the
            // home screen appears.
            LoadData();
        }
        
        // 關閉視窗並回首頁
        if (completeConfirmPopup != null) completeConfirmPopup.SetActive(false);
    
        ShowTip("試卷已標記為完成");
        // Goes home directly, without storing currentQuestionIndex the way
        // OnClick_BackFromChecking does.
        ShowHome();
    }

    // 玩家選擇「再等等」(留在最後一題)
    public void OnClick_CancelComplete()
    {
        // Closing the popup leaves the user on the last question, and Next can reopen it.
        if (completeConfirmPopup != null) completeConfirmPopup.SetActive(false);
    }

    // 讀取 JSON 字串並刷新列表
    void LoadData()
    {
        // Without a saved key, the current in-memory list is kept (empty on first launch) and only
        // the buttons are rebuilt.
        if (PlayerPrefs.HasKey(SAVE_KEY))
        {
            string json = PlayerPrefs.GetString(SAVE_KEY);
            // Needs the same SaveWrapper shape that SaveData writes.
            SaveWrapper data = JsonUtility.FromJson<SaveWrapper>(json);
            // If parsing gives no wrapper or no list, allExams stays as it was, so a bad save does
            // not wipe the list in memory.
            if (data != null && data.exams != null)
            {
                // allExams becomes the newly deserialized objects, and every visible button below
                // is rebound to them.
                allExams = data.exams;
            }
        }

        // The loop runs to the larger of the two counts, so it both fills exams and hides spares.
        // For example, 3 exams and 6 buttons binds indices 0 to 2 and hides 3 to 5.
        for (int i = 0; i < Mathf.Max(allExams.Count, cachedButtons.Count); i++)
        {
            if (i < allExams.Count)
            {
                // 如果池不夠大，才創建新物件 (例如第 20 份試卷第一次顯示)
                if (i >= cachedButtons.Count)
                {
                    // New buttons are created only when the pool is shorter than the exam list.
                    // They are placed under listContent at the end.
                    GameObject newObj = Instantiate(examButtonPrefab, listContent);
                    // The prefab must carry an ExamButton, because the entry is used right away
                    // through cachedButtons[i].
                    cachedButtons.Add(newObj.GetComponent<ExamButton>());
                }

                // 重複使用舊按鈕
                cachedButtons[i].gameObject.SetActive(true);
                // Rebinding refreshes the title, progress, finished look, mark icon and click
                // handlers for the exam at this index.
                SetupExamButton(cachedButtons[i], allExams[i]);
            }
            else
            {
                // 多餘的按鈕隱藏但不銷毀
                cachedButtons[i].gameObject.SetActive(false);
            }
        }

        // 實施池管理清理
        TrimButtonPool(allExams.Count);
        
        // 更新按鈕狀態
        UpdateActionButtons();
        
        // 如果 Add 按鈕是上下堆疊的，我們需要確保它是排在最後面的
        if (addButton != null && addButton.activeSelf)
        {
            // Newly instantiated buttons are placed after the add button, so it is moved back to
            // the end.
            addButton.transform.SetAsLastSibling();
        }
        
        if (exportButtonGroup != null && exportButtonGroup.activeSelf)
        {
            // The same applies to the batch group when it is the one showing.
            exportButtonGroup.transform.SetAsLastSibling();
        }
        
        // Started without waiting. The scroll check runs at the end of this frame.
        CheckScrollOptimizedAsync();
        
    }
    
    // --- [刪除功能]：真正執行刪除的邏輯 ---
    private void DeleteExam(ExamData examToDelete, GameObject buttonObj)
    {
        // 1. 從記憶體名單中移除
        allExams.Remove(examToDelete);

        // 2. 刪除介面上的物件 (讓列表縮短)
        Destroy(buttonObj);

        // 3. ★立刻存檔★
        SaveData();

        // The list just got shorter, so whether it still needs scrolling is checked again.
        CheckScrollOptimizedAsync();
    }
    // --- [離開功能] ---
    public void QuitApp()
    {
        // Application.Quit does nothing inside the Unity editor.
        Application.Quit();
    }
    
    private async void CheckScrollOptimizedAsync() 
    {
        if (scrollOptimizer == null) return;

        // Waiting until the end of the frame lets the layout apply the list changes before scroll
        // size is measured.
        await Awaitable.EndOfFrameAsync();

        // The optimizer decides from the updated content size.
        scrollOptimizer.CheckScrollable();
    }
    
    // 跳轉題目設定
    // 1. 打開跳轉視窗
    public void OpenJumpWindow()
    {
        // Opened on the checking screen. ConfirmJump relies on currentExam being set.
        jumpPopup.SetActive(true);
        // Each open starts with an empty field rather than the last number typed.
        jumpInput.text = ""; // 每次打開先清空
    }

    // 2. 確認跳轉按鈕
    public void ConfirmJump()
    {
        // 沒有輸入內容時不處理
        if (string.IsNullOrEmpty(jumpInput.text)) return;

        // 1. 創建一個柔軟的容器
        // tryHere 是「試作變數」，它現在是空的
        int tryHere; 

        // 2. 呼叫 TryParse 去挑戰
        // 它會幫你做兩件事：
        //   (1) 問一句：「這是不是數字？」
        //   (2) 如果是，順便把數字塞進 tryHere
        if (int.TryParse(jumpInput.text, out tryHere))
        {
            // --- 這裡就是「是數字」的分支 (True) ---
            // 你現在可以直接使用 tryHere 這個變數了
            
            int targetIndex = tryHere - 1; 

            // --- [核心邏輯] 判斷是否在範圍內 ---
            // 範圍規則：0 <= 輸入值 < 總題數
            if (targetIndex >= 0 && targetIndex < currentExam.answerKey.Length)
            {
                // The input is 1-based. "12" becomes index 11 and is accepted only if the key has
                // at least 12 letters; "0" gives -1 and is rejected. The default int.TryParse also
                // accepts surrounding spaces and a leading sign, such as " +5".
                currentQuestionIndex = targetIndex;
                UpdateCheckingUI();
                // The window closes only on success. On an error it stays open with a message.
                CloseJumpWindow();
            }
            else
            {
                // The window stays open so the user can correct the number.
                textoutput.text = "題號超出範圍，請重新輸入";
            }
        }
        
        else
        {
            // --- 這裡就是「不是數字」的分支 (False) ---
            // 比如玩家輸入了 "abc"
            textoutput.text = "格式錯誤！請輸入數字";
        }
    }

    // 3. 關閉跳轉視窗
    public void CloseJumpWindow()
    {
        // The error text is cleared as well, so the next open shows no stale message.
        jumpPopup.SetActive(false);
        textoutput.text="";
    }

    // 選取或取消選取試卷
    public void ToggleExamSelection(ExamData data, ExamButton script)
    {
        // Membership decides which way the toggle goes, so the same button adds and removes.
        if (selectedExamsForExport.Contains(data))
        {
            selectedExamsForExport.Remove(data);
            // Only this button's icon changes, so no full LoadData is needed.
            script.markImage.sprite = iconUnchecked;
        }
        else
        {
            selectedExamsForExport.Add(data);
            script.markImage.sprite = iconChecked;
        }

        // Refreshes the bottom button group after the selection changes.
        UpdateActionButtons();
    }

    public void OnClick_CancelSelection()
    {
        // Clears the selection and refreshes, in that order.
        selectedExamsForExport.Clear();
        UpdateActionButtons();
        // Rebinding redraws every mark icon from the now-empty selection, so all show unchecked.
        LoadData();
    }

    // 執行 JSON 檔打包匯出
    public void OnClick_BatchExport()
    {
        // Stops here with an empty selection, so no empty array reaches the clipboard.
        if (selectedExamsForExport.Count == 0)
        {
            ShowTip("尚未選取任何試卷");
            return;
        }
        
        // 準備塞入 JSON 檔案的對照表容器
        List<ExternalExamFormat> exportList = new List<ExternalExamFormat>();

        // 走訪所有被勾選的試卷 (selectedExamsForExport)
        // 在對照表上，我們最好只放最單純的「資料」就好：(試卷名稱, 答案)
        foreach (var exam in selectedExamsForExport)
        {
            // Only the name and key are shared. Progress always goes out as 0.
            ExternalExamFormat expData = new ExternalExamFormat
            {
                name = exam.examName,
                answers = exam.answerKey,
                lastIndex = 0 // 把進度清為 0，不帶進度出去
            };
            // Items keep the order in which they were ticked, not the list order.
            exportList.Add(expData);
        }

        // 轉成 JSON (Unity 解析陣列仍需要一個外層包裝器)
        string rawJson = JsonUtility.ToJson(new ExternalExamWrapper { Items = exportList.ToArray() }, true);

        // 對應一樣的截斷邏輯
        GUIUtility.systemCopyBuffer = ExtractJsonArrayString(rawJson);
        
        // 提示視窗
        ShowTip($"匯出成功！\n已複製 {selectedExamsForExport.Count} 份試卷到剪貼簿。");

        // 匯出完成後，清空選取狀態
        selectedExamsForExport.Clear();
        
        // Also refreshes the list, so the cleared selection shows as unchecked icons.
        OnClick_CancelSelection(); // 可以沿用清空選取並刷新列表的邏輯
    }

    /// <summary>
    /// Same effect as OnClick_CancelSelection, except the bottom buttons are refreshed only through
    /// LoadData.
    /// </summary>
    public void ClearSelectionsAndRefresh()
    {
        // 取消所有打勾
        selectedExamsForExport.Clear();

        // 刷新列表
        LoadData();
    }

    // --- [按鈕功能 1] 詢問刪除 ---
    public void AskToDelete(ExamData data, GameObject btnObj)
    {
        // 1. 暫存資料 (告訴電腦待會要刪誰)
        pendingExamData = data;
        // Both references are kept until ConfirmDelete or CloseDeletePopup runs.
        pendingButtonObj = btnObj;

        // 2. 顯示視窗
        deletePopup.SetActive(true);

        // 3. 更新文字，讓視窗文字變成「確定要刪除：考卷名稱嗎？」
        if(deleteMessageText != null)
            deleteMessageText.text = $"確定要刪除「{data.examName}」這份試卷嗎？";
    }

    // --- [按鈕功能 2] 確認刪除 (紅色鈕 Check) ---
    public void ConfirmDelete()
    {
        // 如果有暫存資料，才執行刪除
        if (pendingExamData != null && pendingButtonObj != null)
        {
            // 執行你的刪除邏輯
            allExams.Remove(pendingExamData);
            // The button is hidden rather than destroyed, so it stays in cachedButtons as a spare.
            pendingButtonObj.SetActive(false);
            // The shortened list is written first, and LoadData then rebinds the remaining exams
            // to buttons by index.
            SaveData();
            // Without the reload, pooled buttons after the removed one would still show the wrong
            // exam for their index.
            LoadData();
        }

        // 刪除完畢，關閉視窗
        CloseDeletePopup();
    }

    /// <summary>
    /// Called both after a confirmed deletion and when the user cancels.
    /// </summary>
    public void CloseDeletePopup()
    {
        // 1. 隱藏物件 (這樣它底下的遊戲按鈕才會被解鎖，恢復能點的狀態)
        deletePopup.SetActive(false);

        // 2. 清空暫存 (這是好習慣，避免不小心按到確認時抓到舊資料)
        pendingExamData = null;
        // Clearing both references keeps a later ConfirmDelete from acting on an exam the user
        // already dismissed.
        pendingButtonObj = null;
        
    }
    
    // 這是真正執行開始的內部程式碼
    void StartActualChecking(int targetIndex)
    {
        // 如果當前正在編輯模式 (isDragEnabled == true)，
        // 這時候不允許開始測驗，直接中斷。
        if (DragController.isDragEnabled) return;
        
        // This guard is checked again here because ConfirmResume and CancelResume come here
        // without going through StartChecking.
        UIManager.Instance.ShowPanel(PanelType.Checking);
        // The caller picks the start: 0 for a fresh start, or the saved index when resuming.
        currentQuestionIndex = targetIndex;
        
        // Each session starts timing from zero.
        timeElapsed = 0f;   // 歸零時間
        isTimerRunning = true; // 啟動計時
        
        // 讓時間 Text 顯示出來 (如果原本是隱藏的)
        if (simpleTimerText != null) 
        {
            simpleTimerText.gameObject.SetActive(true); 
            // Set directly, because Update writes the text only once a whole second has passed.
            simpleTimerText.text = "00:00:00";
        }
        if (stopButtonImage != null)
        {
            // The timer is running, so the button shows the pause icon.
            stopButtonImage.sprite= iconPause;
        }  
        // UpdateCheckingUI and UpdateFinishButtonUI both run after currentQuestionIndex is set.
        UpdateCheckingUI();
        UpdateFinishButtonUI();
    }

    // --- 功能 A：詢問是否續看 (跳窗) ---
    void AskToResume()
    {
        // 在編輯模式下不允許續考
        if (DragController.isDragEnabled) return;
            
        // Waits for ConfirmResume or CancelResume. Enter in Update also confirms.
        resumePopup.SetActive(true);

        // The stored index is 0-based, so an index of 9 is shown as question 10.
        if (resumeMessageText != null)
        {
            // 格式：偵測到上次做到第 (index+1) 題，是否跳轉？
            resumeMessageText.text = $"偵測到上次做到第 {currentExam.lastQuestionIndex + 1} 題，\n是否跳轉？";
        }
    }

    // --- 按鈕 A：確認跳轉 還是繼續做題 目前直接跳轉---
    public void ConfirmResume()
    {
        // Jumps straight to the saved question.
        resumePopup.SetActive(false);
        // Starts where the exam left off, at its saved lastQuestionIndex.
        StartActualChecking(currentExam.lastQuestionIndex);
    }

    // --- 按鈕 B：放棄 重置---
    public void CancelResume()
    {
        resumePopup.SetActive(false);
        // Progress is reset in memory only. It is saved with the next SaveData, such as on
        // leaving.
        currentExam.lastQuestionIndex = 0;
        StartActualChecking(0);
    }
    
    // 當 App 被切換到背景或鎖定時，這會被 Unity系統 自動呼叫
    void OnApplicationPause(bool pauseStatus)
    {
        // 如果沒在計時，就不需要停止時間換算
        if (!isTimerRunning) return;

        // When the app returns, the time spent away is added. For example, leaving at 60 seconds
        // and coming back 90 seconds later makes the next Update show 150. A paused timer returns
        // early above, so time away is not counted for it.
        if (pauseStatus) 
        {
            // pauseStatus = true: 代表 App 被隱藏或鎖定
            timeAtPause = System.DateTime.Now;
        }
        else 
        {
            // pauseStatus = false: 代表玩家重新解鎖進來
            // 計算休眠了幾秒
            TimeSpan timeSpentAway = System.DateTime.Now - timeAtPause;
            
            // 將這幾秒補加到目前的計時器上
            // 這樣畫面一打開，秒數就會直接跳過去，不需要倒跑
            timeElapsed += (float)timeSpentAway.TotalSeconds;
        }
    }
/// <summary>
/// Only the running flag flips. timeElapsed is kept, so resuming continues from the same time.
/// </summary>
public void OnClick_ToggleTimer()
    {
        isTimerRunning = !isTimerRunning; // 切換狀態 (開變關，關變開)

        // 換圖邏輯：如果是在跑(true)，按鈕顯示「暫停圖示」讓他按暫停；反之亦然
        if (stopButtonImage != null)
        {
            // The icon shows the action the next tap will take.
            stopButtonImage.sprite = isTimerRunning ? iconPause : iconPlay;
        }
    }
    // 2. 重置計時器
    public void OnClick_ResetTimer()
    {
        // Stops the timer and sets it back to zero. The next run needs a tap on the toggle.
        timeElapsed = 0f;
        isTimerRunning = false;
        if (simpleTimerText != null) simpleTimerText.text = "00:00:00";
        
        // 重置時，把按鈕圖換回「播放圖示」，等待玩家點開始
        if (stopButtonImage != null)
        {
            stopButtonImage.sprite = iconPlay;
        }
    }
    /// <summary>
    /// Runs on every change to the answer field, whether typed, from the on-screen keyboard or set
    /// by code. It turns the text into spaced groups of five uppercase letters.
    /// </summary>
    public void OnAnswerValueChanged(string currentText)
    {
        // 如果現在是程式在自動改字，就不處理，直接跳過
        if (isUpdating) return; 

        // 1. 格式化出一個「目標字串」
        string formattedString = FormatAnswerString(currentText);

        // 2. 只有當「目前的字」跟「目標格式」不一樣時，才執行修改
        if (answerInput.text != formattedString)
        {
            // Setting answerInput.text below raises onValueChanged again. This flag makes that
            // nested call return at once instead of repeating.
            isUpdating = true; // 上鎖

            // A. 記下目前的游標位置 (舊位置)
            int originalCaretPos = answerInput.caretPosition;

            // B. 記下修改前的長度
            int originalLength = answerInput.text.Length;

            // C. 真的去修改文字框 (這會讓空格瞬間出現)
            answerInput.text = formattedString;

            // D. 計算差異並移動游標
            int newLength = formattedString.Length; // 計算修改後的長度
            // The caret moves by the change in length. Typing "ABCDEF" gives "ABCDE F", which is 6
            // to 7 characters, a diff of 1, so the caret stays after the F.
            int diff = newLength - originalLength;  // 算出差了幾個字

            // 把游標移到「原本位置 + 差異」的地方
            answerInput.caretPosition = originalCaretPos + diff;

            // Cleared only after the text and caret are both set, so later user edits are
            // formatted again.
            isUpdating = false; // 解鎖
        }
    }
    /// <summary>
    /// [OnClick_KeyboardInput] 處理虛擬鍵盤的普通按鈕 (A, B, C, D, E, F) 輸入
    /// </summary>
    public void OnClick_KeyboardInput(string charToAdd)
    {
        // 獲取當前游標位置 (插入點)
        int currentCaretPos = answerInput.caretPosition;
        
        // 核心步驟：使用 Insert() 在指定位置插入文字
        // 範例: "ABCD".Insert(1, "E") -> "AEBCD"
        answerInput.text = answerInput.text.Insert(currentCaretPos, charToAdd);
        
        // 提示：因為我們操作了 InputField.text，它會觸發 OnAnswerValueChanged，
        // 接下來的格式整理會處理掉所有多餘的空格，並把游標移過格式差異；這裡再移過插入的字母。
        answerInput.caretPosition += 1;
    }

    // 執行退格鍵刪除功能
    /// <summary>
    /// [OnClick_KeyboardBackspace] 處理虛擬鍵盤的 ← (退格) 按鈕
    /// </summary>
    public void OnClick_KeyboardBackspace()
    {
        // Removes the last character of the field regardless of where the caret is. The formatter
        // then cleans up: "ABCDE F" becomes "ABCDE " and then "ABCDE", so one press removes the F
        // and the separator after it.
        if (answerInput.text.Length > 0)
        {
            // 利用 Substring 移除最後一個字符
            answerInput.text = answerInput.text.Substring(0, answerInput.text.Length - 1);
            
            // 確保按鈕按下後，游標落在字串的最後面
            answerInput.caretPosition = answerInput.text.Length;
        }
    }

    // 點擊「清除 (C)」按鈕，把所有字符清空。
    /// <summary>
    /// [OnClick_KeyboardClear] 處理虛擬鍵盤的 C (清除) 按鈕
    /// </summary>
    public void OnClick_KeyboardClear()
    {
        // Setting empty text also raises OnAnswerValueChanged, which leaves "" unchanged.
        answerInput.text = "";
    }
    // 格式化字串函式
    private string FormatAnswerString(string rawText)
    {
        // 1. A. 深度清理
        string cleanText = rawText.Replace(" ", "").Replace("\n", "").ToUpper();
        
        // 2. 使用清空功能，避免每次開闢物件。
        answerBuilder.Clear();
        
        // 3. 走訪清理後的字符，以 5 個為一組插入空格
        for (int i = 0; i < cleanText.Length; i++)
        {
            // Characters are uppercased and stripped of spaces and newlines before being appended,
            // so only meaningful characters are counted into groups.
            answerBuilder.Append(cleanText[i]);
            
            // 每 5 個字元，且不是最後一個字元時，插入空格
            if ((i + 1) % 5 == 0 && i != cleanText.Length - 1)
            {
                // A space follows each fifth character unless it is the last. "abcdefghijk"
                // becomes "ABCDE FGHIJ K", and exactly ten letters give "ABCDE FGHIJ" with no
                // trailing space.
                answerBuilder.Append(" ");
            }
        }
        
        // 4. 回傳新的、已格式化的字串
        return answerBuilder.ToString();
    }
    
    // 全部匯出
    public void ExportDataToClipboard()
    {
        // 把目前的 ExamData 包裝成外部格式
        List<ExternalExamFormat> exportList = new List<ExternalExamFormat>();

        // Every exam is exported in list order, including finished ones.
        foreach (var exam in allExams)
        {
            // Unlike the batch and single exports, this keeps each exam's progress index.
            ExternalExamFormat expData = new ExternalExamFormat
            {
                name = exam.examName,
                answers = exam.answerKey,
                lastIndex = exam.lastQuestionIndex
            };
            // Exams are collected into a list first and turned into an array for JsonUtility.
            exportList.Add(expData);
        }

        // The second argument makes the JSON indented for reading. ExtractJsonArrayString then
        // keeps only the array.
        string rawJson = JsonUtility.ToJson(new ExternalExamWrapper { Items = exportList.ToArray() }, true);

        // 使用公用方法直接在複製前把外層包覆的 wrapper 切掉
        GUIUtility.systemCopyBuffer = ExtractJsonArrayString(rawJson);

        // The tip assumes the copy succeeded. The extractor shows its own tip if the array cannot
        // be found.
        ShowTip("全部試卷已複製到剪貼簿！");
    }
    
    public void ImportDataFromJson(string jsonString)
    {
        // 如果傳入的是空字串，就不要浪費效能去解析了
        if (string.IsNullOrEmpty(jsonString)) return; 

        // Parse errors become a tip instead of escaping to the caller.
        try
        {
            // 1. 把剪貼簿自動轉換的中文雙引號換回標準雙引號
            string cleanJson = SanitizeJsonString(jsonString);

            // 2. 包上外層包裝器將他解析回來
            string wrappedJson = "{\"Items\":" + cleanJson + "}";
            // This reverses ExtractJsonArrayString. The pasted text must be a bare JSON array, and
            // it is wrapped back into the Items object that JsonUtility can read.
            ExternalExamWrapper wrapper = JsonUtility.FromJson<ExternalExamWrapper>(wrappedJson);

            // 3. Unity 如果在陣列格式有誤時，會把 wrapper 留空 null
            if (wrapper != null && wrapper.Items != null)
            {
                foreach (var importedExam in wrapper.Items)
                {
                    // Each item's name and answers fields are read. Any lastIndex in the input is
                    // ignored, and the key is not cleaned or validated.
                    ExamData newExam = new ExamData(importedExam.name, importedExam.answers);
                    
                    // 匯入的資料將題號歸零
                    newExam.lastQuestionIndex = 0; 

                    // Imported exams are added to the end without checking for duplicates, so
                    // importing the same text twice gives two copies.
                    allExams.Add(newExam);
                }
                // Saves only. The caller's FinishActionAndSwitchPanel runs LoadData to show the
                // new buttons.
                SaveData();
                // If parsing gives no items, there is no success tip and nothing is saved.
                ShowTip("匯入成功！");
            }
        }
        catch (Exception e)
        {
            // The exception message is shown so the user can find the fault in the pasted JSON.
            ShowTip("匯入失敗，請檢查 JSON 格式：" + e.Message);
        }
    }

    // 個別匯出
    public void ExportSingleDataToClipboard(ExamData specificExam)
    {
        // Uses the same single-item array format, so ImportDataFromJson can read it directly.
        List<ExternalExamFormat> exportList = new List<ExternalExamFormat>();

        // Shared copies always start at question 1.
        ExternalExamFormat expData = new ExternalExamFormat
        {
            name = specificExam.examName,
            answers = specificExam.answerKey,
            lastIndex = 0 // 個別分享時進度歸零
        };
        exportList.Add(expData);

        // Wrapping and then extracting gives a one-element JSON array.
        string rawJson = JsonUtility.ToJson(new ExternalExamWrapper { Items = exportList.ToArray() }, true);

        // 一樣使用共用方法裁切
        GUIUtility.systemCopyBuffer = ExtractJsonArrayString(rawJson);

        // 在彈窗顯示具體的試卷名稱
        ShowTip($"已複製試卷「{specificExam.examName}」到剪貼簿！");
    }
    
    /// <summary>
    /// The json flag alone picks the path. Enter in Update also comes here while the name field is
    /// visible.
    /// </summary>
    public void OnClick_FinalImport()
    {
        // Stays false outside JSON mode, so only the JSON branch reads it.
        bool hasJson = false;

        // 檢查目前是否為 JSON 模式，且輸入框是否有字
        if (json)
        {
            // Any non-empty text counts, including spaces only. ImportDataFromJson reports a parse
            // failure for that.
            hasJson = !string.IsNullOrEmpty(importInputField.text);
        }   
        
        // 邏輯判斷結構
        if (json == true)
        {   
            // An empty JSON field shows a tip and stays on the panel.
            if (hasJson)
            {
                // --------------------
                // 模式 1：執行 JSON 匯入
                // --------------------
            
                ImportDataFromJson(importInputField.text);
                // The field is cleared whether or not the import worked.
                importInputField.text = ""; // 匯入完清空輸入框
                FinishActionAndSwitchPanel();
                // Switches the next open back to manual mode. OnClick_Cancel inside
                // FinishActionAndSwitchPanel has already done this as well.
                jsonfalse();
            }
            else
            {
                // 在 JSON 模式下但都沒有填內容，給個溫馨的提示
                ShowTip("請輸入 JSON 內容");
            }
        }
        else
        {
            // --------------------
            // 模式 2：執行原本的手動建案邏輯
            // --------------------
            OnClick_ConfirmSave(); // 執行儲存並使用合法化清單進行檢查
        }
    }
    // 確認操作完成後： 
    // -轉跳回去首頁
    // -切換畫面到主頁
    // -刷新首頁
    private void FinishActionAndSwitchPanel()
    {
        // OnClick_Cancel resets the title, the import field and the json flag, restores any edit
        // layout and goes home.
        OnClick_Cancel();
        // These two panels are then forced to the home arrangement.
        if (panel1 != null) panel1.SetActive(true);
        if (panel2 != null) panel2.SetActive(false); 
        // The reload shows any exams just saved or imported.
        LoadData();
    }

    // 開啟JSON的開關聯動到按鈕去方便放進手機裡可視化查看
    public void jsontrue()
    {
        // Called by the JSON-mode button. The next OnClick_FinalImport imports instead of saving
        // by hand.
        json = true;
    }
    public void jsonfalse()
    {
        // Called by the keyboard-mode button and after a JSON import.
        json = false;
    }

    // 編輯模式 開啟按鈕
    public void editchange()
    {
        // Each call flips this manager's own copy and writes it into the shared flag, without
        // reading the flag's current value.
        isedit = !isedit;
        // Everything that checks edit mode reads this static flag.
        DragController.isDragEnabled = isedit; //直接連動
        
    }

    // 截斷匯出時多餘的字串，只剩下核心 json 的方法
    private string ExtractJsonArrayString(string unityJson)
    {
        // 找到 `[` 的位置與最尾端 `]` 的位置，進行字串截取
        int startIndex = unityJson.IndexOf("[");
        // Searching from the end finds the closing bracket of the outer Items array, not a bracket
        // inside a string earlier on.
        int endIndex = unityJson.LastIndexOf("]");
        
        // JsonUtility's output looks like {"Items": [ ... ]}. This returns the text from the first
        // "[" through the last "]". An empty export gives "[]".
        if (startIndex >= 0 && endIndex > startIndex)
        {
            // 擷取出從陣列到 `]` 的內容
            return unityJson.Substring(startIndex, endIndex - startIndex + 1);
        }

        // If no bracket pair is found, a tip is shown instead of copying broken text.
        ShowTip("匯出發生異常，請確認資料是否正確");    
        // An empty array is returned so the clipboard always receives valid JSON.
        return "[]";
    }

    /// <summary>
    /// Prepares pasted text for JsonUtility, which needs plain ASCII double quotes around keys and
    /// strings.
    /// </summary>
    private string SanitizeJsonString(string dirtyJson)
    {
        // Null or empty input is returned as it is. ImportDataFromJson has already stopped on
        // those cases.
        if (string.IsNullOrEmpty(dirtyJson)) return dirtyJson;
        
        // 把各種剪貼簿自動轉換的花俏符號換成單純安全的硬體引號
        return dirtyJson
            .Replace("“", "\"")
            .Replace("”", "\"")
            .Replace("＂", "\"")
            .Replace("‘", "'")
            .Replace("’", "'")
            .Replace("\u200B", ""); // 把不可見的空白也順便切除
    }

}
