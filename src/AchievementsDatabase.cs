/// <summary>
/// Achievement progress, kept in the save. The platform decides when an achievement is complete;
/// here each one counts its progress, and the first progress an achievement ever gets shows its
/// banner.
/// </summary>
public static class AchievementsDatabase
{
    public static void UnlockAchievementId(string achievementId, int progress = 1)
    {
        string key = "ACHIEVEMENT_" + achievementId;
        int previous = SaveUtility.GetInt(key);

        SaveUtility.SetInt(key, previous + progress, true);

        if (previous == 0 && AchievementBanner.InstanceAvailable())
        {
            AchievementBanner.instance.Show(achievementId);
        }
    }
}
