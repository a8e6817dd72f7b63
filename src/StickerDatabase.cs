using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every sticker the game has, by uid.
/// </summary>
public class StickerDatabase : ScriptableObject
{
    public List<StickerData> stickers = new List<StickerData>();

    public List<int> GetAllStickerUIDs()
    {
        List<int> uids = new List<int>();
        for (int i = 0; i < stickers.Count; i++)
        {
            uids.Add(stickers[i].uid);
        }
        return uids;
    }

    /// <summary>
    /// Null for a uid no sticker has.
    /// </summary>
    public StickerData GetSticker(int uid)
    {
        for (int i = 0; i < stickers.Count; i++)
        {
            if (stickers[i].uid == uid)
            {
                return stickers[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The ability sticker that grants the ability; null when none does.
    /// </summary>
    public StickerData GetStickerAbility(SpecialAbilityType abilityType)
    {
        for (int i = 0; i < stickers.Count; i++)
        {
            if (stickers[i].type == StickerType.Ability && stickers[i].abilityType == abilityType)
            {
                return stickers[i];
            }
        }
        return null;
    }
}
