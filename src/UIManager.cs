/*
 * Keeps one panel active from a registered set keyed by PanelType, with a history stack for back
 * navigation. Awake builds the lookup from the Inspector list and hides every panel. ShowPanel
 * hides the panel on top of the stack and pushes the new one, GoBack pops back to the previous
 * panel, and ReturnToHome hides everything, clears the history and starts again from Home.
 */
using UnityEngine;
using System.Collections.Generic;

// 所有面板類型
public enum PanelType { None, Home, Creation , Checking }

public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }

    // 在這裡註冊所有面板
    [Header("在此註冊所有面板")]
    public List<PanelMapping> registeredPanels = new List<PanelMapping>();

    // 執行時期查詢的字典
    private Dictionary<PanelType, GameObject> panelDict = new Dictionary<PanelType, GameObject>();
    private Stack<PanelType> panelHistory = new Stack<PanelType>();

    [System.Serializable]
    public class PanelMapping
    {
        public PanelType panelType;
        public GameObject panelObject;
    }

    private void Awake()
    {
        // The first instance wins; any later copy destroys its whole GameObject.
        if (Instance == null) { Instance = this; InitializePanels(); }
        else Destroy(gameObject);
    }

    private void InitializePanels()
    {
        foreach (var mapping in registeredPanels)
        {
            if (mapping.panelObject != null)
            {
                // Dictionary.Add throws on a repeated PanelType, so each type may be registered
                // only once; entries with no object are skipped.
                panelDict.Add(mapping.panelType, mapping.panelObject);
                mapping.panelObject.SetActive(false); // 初始全部關閉
            }
        }
    }

    // 永遠用 PanelType 呼叫，不用管底層叫什麼名字
    public void ShowPanel(PanelType type)
    {
        // An unregistered type is ignored, and the current panel stays visible.
        if (!panelDict.ContainsKey(type)) return;

        // 關閉目前畫面
        if (panelHistory.Count > 0)
        {
            PanelType current = panelHistory.Peek();
            panelDict[current].SetActive(false);
        }

        // 開啟新畫面並存入歷史
        panelDict[type].SetActive(true);
        panelHistory.Push(type);
    }

    public void GoBack()
    {
        // Keeps at least one panel in the history, so going back from the first panel does
        // nothing.
        if (panelHistory.Count <= 1) return;

        // 關閉當前並退回前一個
        PanelType current = panelHistory.Pop();
        panelDict[current].SetActive(false);

        PanelType prev = panelHistory.Peek();
        panelDict[prev].SetActive(true);
    }

    public void ReturnToHome()
    {
        // 將所有面板關閉
        foreach (var panel in panelDict.Values)
        {
            panel.SetActive(false);
        }

        // 清除所有歷史紀錄
        panelHistory.Clear();

        // 呼叫 ShowPanel，這會開啟 Home 並將其存入全新的歷史堆疊
        ShowPanel(PanelType.Home);
    }
}
