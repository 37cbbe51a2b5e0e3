/*
 * In play mode only, Awake sets the UILabel's text to the localized value of nameInCSV from
 * UTF8String.Lan, then appends the localized value of extension when one is set.
 */
using UnityEngine;

/// <summary>
/// Label内容获得实相表的对应字段；
/// 比如编辑器给unitext设置了unitext1，则本脚本自动将unitext1在实相表里的值应用到unitext上（工程目录下SRC/XX.xls）
/// </summary>
[AddComponentMenu("I18n/LabelLocalizeMgr")]
[ExecuteInEditMode]
public class LabelLocalizeMgr : MonoBehaviour
{
    public string nameInCSV;
    public string extension;

 
    void Awake()
    {
        if (Application.isPlaying)
        {
            UILabel label = GetComponent<UILabel>();
            if (!string.IsNullOrEmpty(nameInCSV))
            {
                label.text = UTF8String.Lan(nameInCSV);
            }
            else
            {
                // Without a key the text becomes "missing" and extension is not applied.
                GetComponent<UILabel>().text = "missing";
                Debug.LogError("[Label Localization] Forgot to set the name in csv for " + gameObject.name + ", please fix it in editor");
                return;
            }

            if (!string.IsNullOrEmpty(extension))
            {
                label.text = label.text + UTF8String.Lan(extension);
            }
        }
    }

}
