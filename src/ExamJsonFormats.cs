using System; // 引入 System 以使用 Serializable 屬性
using System.Collections; // 引入集合功能 (雖然新版 Awaitable 較少用，但通常會保留)
using System.Collections.Generic; // 引入泛型集合 (List, Dictionary)
using System.IO; // 引入檔案 I/O 操作 (讀寫檔案)
using System.Text; // 引入 StringBuilder 等文字處理類別
using System.Threading; // 引入多執行緒控制
using TMPro; // 引入 TextMeshPro (Unity 文字介面元件)
using UnityEngine; // 引入 Unity 核心功能
using UnityEngine.UI; // 引入 Unity UI 系統 (Button, Toggle, Image 等)

// 1. 專門用來存檔的格式
[Serializable]
public class SaveWrapper
{
    /// <summary>
    /// JsonUtility cannot write a bare list, so the saved list sits inside this object.
    /// </summary>
    public List<ExamData> exams;
}

// 2. 專門用來對應外部資料檔的格式
[Serializable]
public class ExternalExamFormat
{
    public string name;
    public string answers;
    public int lastIndex;
}

// 3. 用來讀取外部檔案的包裝 (這也是為什麼 JsonUtility 需要 Wrapper)
[Serializable]
public class ExternalExamWrapper
{
    /// <summary>
    /// JsonUtility cannot parse a top-level JSON array, so external files must wrap it in an object
    /// whose key is exactly "Items".
    /// </summary>
    public ExternalExamFormat[] Items;
}
