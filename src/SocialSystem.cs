using UnityEngine;

/// <summary>
/// The platform's social services (leaderboards, locale). There is no platform account here:
/// scores are only logged, and the locale request gets the checker's default locale.
/// </summary>
public static class SocialSystem
{
    public static void ReportScore(string leaderboardId, int score)
    {
        Debug.Log("ReportScore " + leaderboardId + ": " + score);
    }

    /// <summary>
    /// The platform answers through EpisodesChecker.CurrentLocale, as it would after its request.
    /// </summary>
    public static void GetLocale()
    {
        EpisodesChecker checker = Object.FindObjectOfType<EpisodesChecker>();
        if (checker != null)
        {
            checker.CurrentLocale();
        }
    }
}
