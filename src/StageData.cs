/// <summary>
/// Stage names and the saved progress per chapter. A stage is named by its Stage value,
/// ID_{chapter}_{stage}; its best grade is saved under "STAGE_GRADE_" + that name.
/// </summary>
public static class StageData
{
    public const int STAGES_PER_CHAPTER = 13;
    private const int BOSS_STAGE = 10;
    private const string GRADE_KEY = "STAGE_GRADE_";

    /// <summary>
    /// "1-2" for ID_01_02; a value not named that way reads as its name.
    /// </summary>
    public static string GetNameForStageID(Stage stageID)
    {
        string[] parts = stageID.ToString().Split('_');
        int chapter;
        int stage;
        if (parts.Length == 3 && parts[0] == "ID" && int.TryParse(parts[1], out chapter) && int.TryParse(parts[2], out stage))
        {
            return chapter + "-" + stage;
        }
        return stageID.ToString();
    }

    public static string StageNameForChapter(int chapter)
    {
        return Language.Get("CHAPTER_NAME_" + chapter, "MENUS,GUI");
    }

    /// <summary>
    /// Chapter 1 is always open; every later chapter opens once the boss stage of the chapter
    /// before it has a grade.
    /// </summary>
    public static bool ChapterUnlocked(int chapter)
    {
        if (chapter <= 1)
        {
            return true;
        }
        return !string.IsNullOrEmpty(SaveUtility.GetString(GRADE_KEY + StageKey(chapter - 1, BOSS_STAGE)));
    }

    public static int GetTotalAPlusForChapter(int chapter)
    {
        int total = 0;
        for (int stage = 1; stage <= STAGES_PER_CHAPTER; stage++)
        {
            if (SaveUtility.GetString(GRADE_KEY + StageKey(chapter, stage)) == "A+")
            {
                total++;
            }
        }
        return total;
    }

    private static string StageKey(int chapter, int stage)
    {
        return "ID_" + chapter.ToString("00") + "_" + stage.ToString("00");
    }
}
