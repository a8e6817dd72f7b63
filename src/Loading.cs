using UnityEngine;

/// <summary>
/// Scene changes. stage names the stage the Game scene plays; it outlives the load, so a retry
/// reloads the same stage and leaving for the chapter select clears it.
/// </summary>
public static class Loading
{
    public static string stage = string.Empty;

    public static void LoadLevel(string levelName)
    {
        Application.LoadLevel(levelName);
    }
}
