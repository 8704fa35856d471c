/*
 * Lets a list item be reordered by dragging it vertically inside a ScrollRect's content while a
 * global drag mode is on. A press creates a same-sized placeholder in the item's slot, takes the
 * item out of layout and raises it to last sibling. Each frame, Update eases scale and alpha,
 * auto-scrolls near the viewport edges, keeps the item under the pointer, and moves the
 * placeholder to any overlapping ExamButton sibling. Release puts the item at the placeholder's
 * index, destroys the placeholder and asks AppManager for a debounced save. Drag mode and the
 * dragging flag are static, so every instance shares them.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DragController : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    // 拖曳模式開關與事件
    private static bool _isDragEnabled = false;
    /// <summary>
    /// Raised only when the mode actually changes, and passes the new value; assigning the value it
    /// already has does nothing.
    /// </summary>
    public static event Action<bool> OnDragModeChanged;

    public static bool isDragEnabled
    {
        get => _isDragEnabled;
        set
        {
            if (_isDragEnabled != value)
            {
                _isDragEnabled = value;
                OnDragModeChanged?.Invoke(_isDragEnabled);
            }
        }
    }
    public static void ToggleGlobalDrag() => isDragEnabled = !isDragEnabled;

    /// <summary>
    /// Shared by all instances. OnDrag sets it once the pointer moves, and it is cleared 0.1
    /// seconds after release. A press without movement never sets it, so Update's drag logic does
    /// not run for a plain click.
    /// </summary>
    public static bool isDraggingItem = false;

    [Header("物件參照")]
    public RectTransform currentTransform;

    [Header("自動滾動設定")]
    public ScrollRect scrollRect;
    public float maxScrollSpeed = 400f; // 滾動速度
    public float scrollZoneHeight = 120f; // 滑鼠在 Viewport 多上下 120 像素時開始滾動

    [Header("視覺回饋")]
    [Range(1.0f, 1.5f)] public float dragScaleMultiplier = 1.08f; // 被拖曳時放大的倍率
    [Range(0.0f, 1.0f)] public float dragAlpha = 0.6f;           // 被拖曳時半透明 (0.6f = 60% 不透明度)
    public float visualLerpSpeed = 15f;                             // 動畫移動的平滑速度
    /// <summary>
    /// Target of the alpha easing in Update: 1 at rest and dragAlpha while pressed.
    /// </summary>
    private float targetAlpha = 1.0f;                               // 目標透明度 (正常為 1.0)

    private Transform mainContent;
    private Camera dragCamera;
    /// <summary>
    /// Vertical gap between the pointer and the item's pivot at press time, in content-local units,
    /// so the item keeps the point that was grabbed instead of snapping its pivot to the pointer.
    /// </summary>
    private float pointerYOffset;
    /// <summary>
    /// X position saved at press; Update reuses it every frame so the item moves only vertically.
    /// </summary>
    private float lockedXPos;

    /// <summary>
    /// Exists only between press and release; Update and OnPointerUp treat it as the sign that a
    /// press is in progress.
    /// </summary>
    private GameObject placeholder;
    private LayoutElement myLayoutElement;
    private Vector3 targetScale;
    private Vector3 originalScale;
    private CanvasGroup canvasGroup;                               // 用來控制透明度與射線偵測

    private RectTransform mainContentRect; // 取得 content 的 RectTransform 來算本地座標

    /// <summary>
    /// Caches the parent as the list container, so the item must already sit under its content when
    /// Start runs; a LayoutElement and a CanvasGroup are added if they are missing.
    /// </summary>
    void Start()
    {
        if (currentTransform == null) currentTransform = GetComponent<RectTransform>();

        // 如果已經在 Inspector 拉好 ScrollRect，這裡就不會再去搜尋了
        if (scrollRect == null)
        {
            scrollRect = GetComponentInParent<ScrollRect>();
        }

        mainContent = currentTransform.parent;
        mainContentRect = mainContent.GetComponent<RectTransform>(); // 快取父物件的矩形
        myLayoutElement = GetComponent<LayoutElement>();

        if (myLayoutElement == null) myLayoutElement = gameObject.AddComponent<LayoutElement>();

        // 確保有 CanvasGroup 用來做透明效果
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null) canvasGroup = gameObject.AddComponent<CanvasGroup>();

        // 記錄原本的視覺狀態，並設定目標為原狀
        originalScale = currentTransform.localScale;
        targetScale = originalScale;
        targetAlpha = 1.0f;
    }

    void Update()
    {
        // --- 持續執行視覺人性化 (放大與透明) ---
        // 不論是否在拖曳，永遠讓當前視覺平滑靠近目標視覺
        currentTransform.localScale = Vector3.Lerp(currentTransform.localScale, targetScale, visualLerpSpeed * Time.deltaTime);
        if (canvasGroup != null)
        {
            canvasGroup.alpha = Mathf.Lerp(canvasGroup.alpha, targetAlpha, visualLerpSpeed * Time.deltaTime);
        }

        // --- 以下為拖曳與滾動邏輯 ---
        if (!isDragEnabled || !isDraggingItem || scrollRect == null || placeholder == null)
            return;

        // 1. 判定是否在邊界進行自動滾動
        Vector2 localPointerPosition;
        // Pointer in viewport-local space, where rect.yMin and rect.yMax are the viewport's bottom
        // and top edges.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(scrollRect.viewport, Input.mousePosition, dragCamera, out localPointerPosition);

        float viewportMaxY = scrollRect.viewport.rect.yMax;
        float viewportMinY = scrollRect.viewport.rect.yMin;
        float scrollValue = 0f;

        // Speed grows linearly across the edge band: with yMax 300 and a 120 band, a pointer at y
        // 270 gives (270 - 180) / 120 = 0.75, so 0.75 × 400 = 300 upward.
        if (localPointerPosition.y > viewportMaxY - scrollZoneHeight)
        {
            float distanceIn = Mathf.Clamp01((localPointerPosition.y - (viewportMaxY - scrollZoneHeight)) / scrollZoneHeight);
            scrollValue = maxScrollSpeed * distanceIn;
        }
        else if (localPointerPosition.y < viewportMinY + scrollZoneHeight)
        {
            float distanceIn = Mathf.Clamp01((viewportMinY + scrollZoneHeight - localPointerPosition.y) / scrollZoneHeight);
            scrollValue = -maxScrollSpeed * distanceIn;
        }

        if (scrollValue != 0f)
        {
            float totalScrollSpace = scrollRect.content.rect.height - scrollRect.viewport.rect.height;
            if (totalScrollSpace > 0)
            {
                // Converts pixel speed into normalized units: with content 1300 and viewport 300
                // tall, 300 / 1000 = 0.3 per second, scaled by frame time. A positive value moves
                // toward the top, since 1 is the top of ScrollRect's vertical position. No
                // scrolling happens when the content fits.
                float scrollDelta = scrollValue / totalScrollSpace;
                scrollRect.verticalNormalizedPosition += scrollDelta * Time.deltaTime;
                scrollRect.verticalNormalizedPosition = Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
            }
        }

        // --- 滾動座標偏移平衡 ---
        // 以 mainContentRect 作為參考系，這會自動計算出「在滾動後的座標局域坐標」，不會因為視口對齊而產生相對位移。
        Vector2 localY;
        // Measured against the content rect after scrolling, so the item stays under the pointer
        // even while the content moves beneath it.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            mainContentRect, Input.mousePosition, dragCamera, out localY))
        {
            currentTransform.localPosition = new Vector3(
                lockedXPos,
                localY.y + pointerYOffset,
                currentTransform.localPosition.z
            );
        }

        CheckAndSwapPlaceholder();
    }

    /// <summary>
    /// Runs on press before any movement, so a plain click also gets the visual feedback and the
    /// placeholder; OnPointerUp undoes both.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!isDragEnabled) return;

        // --- 觸發視覺人性化效果 ---
        targetScale = originalScale * dragScaleMultiplier;
        targetAlpha = dragAlpha;

        // 關閉射線偵測，確保按著拖曳時，透過滑鼠依然能辨識到底下的 Placeholder (占位方塊)
        if (canvasGroup != null)
        {
            canvasGroup.blocksRaycasts = false;
        }

        dragCamera = eventData.pressEventCamera;
        lockedXPos = currentTransform.localPosition.x;

        Vector2 localPointerPosition;
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
            mainContentRect, eventData.position, dragCamera, out localPointerPosition))
        {
            // Example: an item at y -250 pressed at local y -230 gives an offset of -20, which
            // Update adds to the pointer's y.
            pointerYOffset = currentTransform.localPosition.y - localPointerPosition.y;
        }
        else
        {
            pointerYOffset = 0;
        }

        int initialIndex = currentTransform.GetSiblingIndex();

        placeholder = new GameObject("DragPlaceholder");
        RectTransform phRT = placeholder.AddComponent<RectTransform>();
        phRT.SetParent(mainContent, false);

        LayoutElement phLE = placeholder.AddComponent<LayoutElement>();
        // Copies the item's size so the layout group keeps the gap open while the item floats.
        phLE.preferredHeight = currentTransform.rect.height;
        phLE.preferredWidth = currentTransform.rect.width;
        placeholder.transform.SetSiblingIndex(initialIndex);

        // Ignoring layout lets Update place the item freely, and moving it last draws it above the
        // other children; the placeholder keeps the item's original index.
        myLayoutElement.ignoreLayout = true;
        currentTransform.SetAsLastSibling();
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragEnabled) return;

        isDraggingItem = true;
    }

    void CheckAndSwapPlaceholder()
    {
        for (int i = 0; i < mainContent.childCount; i++)
        {
            Transform child = mainContent.GetChild(i);
            if (child == currentTransform || child == placeholder.transform) continue;

            // 檢查物件是否具備 ExamButton 元件
            // 這能確保 Placeholder 與「新專案項」純物件碰到時絕對不會執行交換
            if (child.gameObject.activeSelf && child.TryGetComponent<ExamButton>(out ExamButton targetButton))
            {
                // Compares world-space pivot positions. A swap happens when they are closer than
                // half the dragged item's scaled height, and only the first matching sibling in
                // index order is used each frame.
                float distanceY = Mathf.Abs(currentTransform.position.y - child.position.y);
                float threshold = currentTransform.rect.height * currentTransform.lossyScale.y * 0.5f;

                if (distanceY < threshold)
                {
                    placeholder.transform.SetSiblingIndex(child.GetSiblingIndex());
                    break;
                }
            }
        }
    }

    public async void OnPointerUp(PointerEventData eventData)
    {
        // Keyed to the press's placeholder, not the mode, which may have changed while held.
        if (placeholder == null) return;

        // 復原狀態
        targetScale = originalScale;
        targetAlpha = 1.0f; // 完全顯示
        if (canvasGroup != null)
        {
            canvasGroup.blocksRaycasts = true;
        }

        myLayoutElement.ignoreLayout = false;
        // Inserting the item at the placeholder's index pushes the placeholder one slot later,
        // just before it is removed.
        currentTransform.SetSiblingIndex(placeholder.transform.GetSiblingIndex());
        // Detaching first takes the placeholder out of the layout at once, because Destroy only
        // takes effect later in the frame.
        placeholder.transform.SetParent(null);
        Destroy(placeholder);

        if (AppManager.Instance != null)
            // 以防抖動合併連續拖曳後的存檔請求
            AppManager.Instance.RequestSaveOrderWithDebounce();

        try
        {
            // isDraggingItem stays true for 0.1 seconds after release; if this object is destroyed
            // during the wait, the cancellation is caught and the reset is skipped.
            await Awaitable.WaitForSecondsAsync(0.1f, destroyCancellationToken);
            isDraggingItem = false;
        }
        catch (System.OperationCanceledException) { }
    }
}
