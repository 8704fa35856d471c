/*
 * Rebuilds the content layout at once, then compares the content's height with the viewport's. If
 * the content is shorter, vertical scrolling is turned off and the content's vertical anchored
 * position is zeroed; otherwise vertical scrolling is turned back on.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoDisableScroll : MonoBehaviour
{
    public ScrollRect scrollRect;
    public RectTransform content;
    public RectTransform viewport;

    public void CheckScrollable()
    {
        // 強制計算當前內容的即時高度
        LayoutRebuilder.ForceRebuildLayoutImmediate(content);

        if (content.rect.height < viewport.rect.height)
        {
            scrollRect.vertical = false;
            content.anchoredPosition = new Vector2(content.anchoredPosition.x, 0);
        }
        else
        {
            scrollRect.vertical = true;
        }
    }
}
