using System.Collections.Generic;
using System.Text;

/// <summary>
/// Texts of the language table (CSV/Language: one "key,text" row a line), read once.
/// </summary>
public static class UTF8String
{
    private const string LANGUAGE_TABLE = "Language";
    private static Dictionary<string, string> _texts;

    /// <summary>
    /// The text of the key's row, or the key itself where the table has no such row.
    /// </summary>
    public static string Lan(string key)
    {
        if (_texts == null)
        {
            _texts = new Dictionary<string, string>();
            byte[] data = ResourceMgr.LoadCsv(LANGUAGE_TABLE);
            if (data != null)
            {
                foreach (string line in Encoding.UTF8.GetString(data).Split('\n'))
                {
                    int comma = line.IndexOf(',');
                    if (comma > 0)
                    {
                        _texts[line.Substring(0, comma)] = line.Substring(comma + 1).TrimEnd('\r');
                    }
                }
            }
        }
        string text;
        return _texts.TryGetValue(key, out text) ? text : key;
    }
}
