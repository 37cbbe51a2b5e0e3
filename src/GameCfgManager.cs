/// <summary>
/// In the order of TransformLocalizeMgr.SUPPORT_LANGUAGES.
/// </summary>
public enum RegionLanguage
{
    SimpleChinese,
    TraditionalChinese,
    Japanese,
    Korean,
    Thailand,
    English,
    Vietnam,
}

public class GameCfgManager
{
    public RegionLanguage Language { get; set; }
}
