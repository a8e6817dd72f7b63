using UnityEngine;

/// <summary>
/// The game's save data, kept in PlayerPrefs. A value never set reads as 0 or an empty string.
/// </summary>
public static class SaveUtility
{
    public static int GetInt(string key)
    {
        return PlayerPrefs.GetInt(key, 0);
    }

    public static string GetString(string key)
    {
        return PlayerPrefs.GetString(key, string.Empty);
    }

    /// <summary>
    /// With save false the value is only written to the prefs, to be saved with the next save.
    /// </summary>
    public static void SetInt(string key, int value, bool save = true)
    {
        PlayerPrefs.SetInt(key, value);
        if (save)
        {
            PlayerPrefs.Save();
        }
    }

    public static void SetString(string key, string value, bool save = true)
    {
        PlayerPrefs.SetString(key, value);
        if (save)
        {
            PlayerPrefs.Save();
        }
    }
}
