/// <summary>
/// The saved pickle progress: the pickle level reached, the presents still unopened and the
/// pickles collected over all stages.
/// </summary>
public static class PickleMeter
{
    private const string PICKLE_LEVEL_KEY = "GAME_PICKLE_LEVEL";
    private const string UNOPENED_PRESENTS_KEY = "GAME_UNOPENED_PRESENTS";
    private const string TOTAL_PICKLES_KEY = "GAME_TOTAL_PICKLES";

    public static int GetPickleLevel()
    {
        return SaveUtility.GetInt(PICKLE_LEVEL_KEY);
    }

    public static void SetPickleLevel(int level)
    {
        SaveUtility.SetInt(PICKLE_LEVEL_KEY, level, true);
    }

    /// <summary>
    /// One present fewer waits to be opened; the count never goes below 0.
    /// </summary>
    public static void RemoveUnOpenedPresent()
    {
        int presents = SaveUtility.GetInt(UNOPENED_PRESENTS_KEY);
        SaveUtility.SetInt(UNOPENED_PRESENTS_KEY, presents > 0 ? presents - 1 : 0, true);
    }

    public static void IncrementTotalPicklesCollected(int amount)
    {
        SaveUtility.SetInt(TOTAL_PICKLES_KEY, SaveUtility.GetInt(TOTAL_PICKLES_KEY) + amount, false);
    }
}
