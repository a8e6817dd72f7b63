using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Which stickers a present may hold at each pickle level, as ranges of levels.
/// </summary>
public class PickleLevel : ScriptableObject
{
    public List<PickleLevelData> levels = new List<PickleLevelData>();
}

/// <summary>
/// One range of pickle levels, low to high inclusive: the chance in percent of a thank-you note
/// instead of a sticker, and the stickers allowed (every sticker when allStickersAllowed).
/// </summary>
[System.Serializable]
public class PickleLevelData
{
    public int low;
    public int high;
    public int thankYouNoteChance;
    public bool allStickersAllowed;
    public List<int> stickerUIDS = new List<int>();
}
