/*
 * Applies per-language local position, rotation and scale to a UI component on the same
 * GameObject. In the editor it fills mTransformDataList with one entry per supported language and
 * enables the first. In play mode Start finds a supported component and applies the entry for the
 * configured language, falling back to the first entry when that language has none or it is not
 * enabled.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TransformData
{
    /// <summary>
    /// Only enabled entries are applied, apart from entry 0, which is the fallback whether enabled
    /// or not.
    /// </summary>
    public bool isEnabled;
    public string language;
    public Vector3 position;
    public Vector3 rotation;
    public Vector3 scale;
}

[AddComponentMenu("I18n/TransformLocalizeMgr")]
[ExecuteInEditMode]
public class TransformLocalizeMgr : MonoBehaviour
{
    public const int SUPPORT_LANGUAGE_COUNT = 7;

    private const char _CONFIG_LANGUAGE_SEPARATOR = '|';
    private const char _CONFIG_VALUE_SEPARATOR = ',';
    private const int _DEFAULT_LANGUAGE_INDEX = 0;

    /// <summary>
    /// Index i is the language for configured language value i, and index 0 is the default;
    /// SUPPORT_LANGUAGE_COUNT has to match its length.
    /// </summary>
    public static string[] SUPPORT_LANGUAGES = { "Simple Chinese", "Traditional Chinese", "Japanese", "Korean", "Thailand", "English", "Vietnam" };

    public List<TransformData> mTransformDataList;
    /// <summary>
    /// Key is a component type name; a non-empty value names a second component that must also be
    /// present.
    /// </summary>
    public static Dictionary<string, string> SUPPORT_COMPONENTS_AND_DEPENDENCES = new Dictionary<string, string>
    {
        { "UITexture", string.Empty },
        { "UILabel", string.Empty },
        { "UISprite", string.Empty },
        { "BoxCollider", string.Empty },
    };

    public Component mRelatedComp;

    void Awake()
    {
        if (Application.isEditor)
        {
            if (mTransformDataList == null)
            {
                mTransformDataList = new List<TransformData>();
            }
        }
    }

    void Start()
    {
        // Check if support component or support component's dependence
        bool support = false;
        // mRelatedComp keeps the component found for a supported key; when none is found it ends
        // up null and Start stops before applying.
        foreach (string comp in SUPPORT_COMPONENTS_AND_DEPENDENCES.Keys)
        {
            mRelatedComp = gameObject.GetComponent(comp);
            if (mRelatedComp != null)
            {
                if (SUPPORT_COMPONENTS_AND_DEPENDENCES[comp] == string.Empty ||
                    gameObject.GetComponent(SUPPORT_COMPONENTS_AND_DEPENDENCES[comp]) != null)
                {
                    support = true;
                    break;
                }
            }
        }
        if (!support)
        {
            Debug.LogError(string.Format("[Transform Localization] The binded game object {0} has no supported component, or the component's dependence component does not exist, MUST fix it!", gameObject.name));
            return;
        }

        if (Application.isEditor)
        {
            // Runs on every Start in the editor; a language gets an entry only when the list has
            // none for it yet.
            foreach (string language in SUPPORT_LANGUAGES)
            {
                if (mTransformDataList.Exists(t => t.language == language))
                {
                    continue;
                }
                TransformData data = new TransformData();
                data.language = language;
                mTransformDataList.Add(data);
            }
            if (mTransformDataList.Count > 0)
            {
                mTransformDataList[_DEFAULT_LANGUAGE_INDEX].isEnabled = true;
            }
        }

        if (Application.isPlaying)
        {
            ApplyTransformInfoToTexture();
        }
    }

    public void ApplyTransformInfoToTexture()
    {
        if (mRelatedComp == null)
        {
            Debug.LogError("[Transform Localization] Cannot find related component when try to set transform infos! gameObject is " + gameObject.name);
            return;
        }
        string language = SUPPORT_LANGUAGES[_DEFAULT_LANGUAGE_INDEX];
        SdkInterface instance = Singleton<SdkInterface>.Instance();
        if (instance != null)
        {
            // Read only when the SdkInterface instance exists. Example: a language value of 5
            // selects "English", and a value outside 0 to 6 keeps the default.
            int sdkLanguage = (int)Singleton<GameCfgManager>.Instance().Language;
            if (sdkLanguage < 0 || sdkLanguage >= SUPPORT_LANGUAGE_COUNT)
            {
                Debug.LogError(@"[Transform Localization] SDK language is not support, 
                    check SUPPORT_LANGUAGES and SdkDefinitions::RegionLanguage definition! Now just use default language to workaround");
            }
            else
            {
                language = SUPPORT_LANGUAGES[sdkLanguage];
            }
        }
        // Entry 0 is read unconditionally, so the list needs at least one entry; Awake creates the
        // list only in the editor.
        TransformData td = mTransformDataList[_DEFAULT_LANGUAGE_INDEX];
        bool langFound = false;
        foreach (TransformData t in mTransformDataList)
        {
            if (t.language == language)
            {
                langFound = true;
                if (t.isEnabled)
                {
                    td = t;
                }
                else
                {
                    Debug.Log(string.Format("[Transform Localization] component {0} has {1} settings, but has not been enabled, now use the simple chinese settings instead", mRelatedComp.name, language));
                }
                break;
            }
        }
        if (!langFound)
        {
            Debug.Log(string.Format("[Transform Localization] component {0} has no {1} settings, now use the simple chinese settings instead", mRelatedComp.name, language));
        }
        // Rotation is applied as local Euler angles in degrees.
        mRelatedComp.transform.localPosition = td.position;
        mRelatedComp.transform.localEulerAngles = td.rotation;
        mRelatedComp.transform.localScale = td.scale;
    }

}
