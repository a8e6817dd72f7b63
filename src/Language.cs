using System.Collections.Generic;
using UnityEngine;

public enum LanguageCode
{
    EN,
}

/// <summary>
/// Localized text by key. Each sheet ("MENUS", "GUI", "TUTORIALS" ...) is a LanguageSheet asset at
/// Resources/Languages/{language}/{sheet}; a key found in none of the asked sheets reads as the key
/// itself.
/// </summary>
public static class Language
{
    public const string DEFAULT_SHEETS = "MENUS,GUI";

    private static LanguageCode currentLanguage = LanguageCode.EN;
    private static Dictionary<string, Dictionary<string, string>> loadedSheets = new Dictionary<string, Dictionary<string, string>>();

    public static LanguageCode CurrentLanguage()
    {
        return currentLanguage;
    }

    public static string Get(string key)
    {
        return Get(key, DEFAULT_SHEETS);
    }

    /// <summary>
    /// sheetTitles lists the sheets to search, separated by commas, in order.
    /// </summary>
    public static string Get(string key, string sheetTitles)
    {
        string[] sheets = sheetTitles.Split(',');
        for (int i = 0; i < sheets.Length; i++)
        {
            string text;
            if (GetSheet(sheets[i].Trim()).TryGetValue(key, out text))
            {
                return text;
            }
        }
        return key;
    }

    private static Dictionary<string, string> GetSheet(string sheetTitle)
    {
        Dictionary<string, string> entries;
        if (!loadedSheets.TryGetValue(sheetTitle, out entries))
        {
            entries = new Dictionary<string, string>();
            LanguageSheet sheet = Resources.Load<LanguageSheet>("Languages/" + currentLanguage + "/" + sheetTitle);
            if (sheet != null)
            {
                for (int i = 0; i < sheet.keys.Count && i < sheet.texts.Count; i++)
                {
                    entries[sheet.keys[i]] = sheet.texts[i];
                }
            }
            loadedSheets[sheetTitle] = entries;
        }
        return entries;
    }
}
