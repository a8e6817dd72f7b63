using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The player's lasting data: the stickers collected and where each heroine wears hers on her
/// phone. A heroine's equipped abilities and their cooldowns follow from the stickers on her
/// phone. Loaded from the save on first use; Save writes it back.
/// </summary>
public class Player
{
    private const string SAVE_KEY = "PLAYER_COLLECTED_STICKERS";

    private static Player _instance;

    public PlayerData data = new PlayerData();

    public static Player instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new Player();
                _instance.Load();
            }
            return _instance;
        }
    }

    #region Stickers

    /// <summary>
    /// Adds a new copy of the sticker to the collection, not yet on any phone, and saves.
    /// </summary>
    public void CollectSticker(StickerData stickerData)
    {
        int collectedUID = 0;
        for (int i = 0; i < data.collectedStickers.Count; i++)
        {
            collectedUID = Mathf.Max(collectedUID, data.collectedStickers[i].collectedUID + 1);
        }

        StickerDataObj dataObj = new StickerDataObj();
        dataObj.uid = stickerData.uid;
        dataObj.collectedUID = collectedUID;
        dataObj.ppGirlOwner = string.Empty;
        dataObj.position = Vector3.zero;
        data.collectedStickers.Add(dataObj);

        Save();
    }

    public bool HasCollectedSticker(StickerData stickerData)
    {
        return data.GetCountForStickerUID(stickerData.uid) > 0;
    }

    /// <summary>
    /// Puts the collected sticker on the heroine's phone at the position.
    /// </summary>
    public void AddStickerForPPGirl(CharacterName ppGirl, StickerDataObj dataObj, Vector3 position)
    {
        dataObj.ppGirlOwner = ppGirl.ToString();
        dataObj.position = position;
    }

    /// <summary>
    /// Takes the sticker off the heroine's phone; it stays collected.
    /// </summary>
    public void RemoveStickerForPPGirl(CharacterName ppGirl, StickerDataObj dataObj)
    {
        if (dataObj.ppGirlOwner == ppGirl.ToString())
        {
            dataObj.ppGirlOwner = string.Empty;
            dataObj.position = Vector3.zero;
        }
    }

    public List<StickerDataObj> GetStickersForPPGirl(CharacterName ppGirl)
    {
        List<StickerDataObj> stickers = new List<StickerDataObj>();
        for (int i = 0; i < data.collectedStickers.Count; i++)
        {
            if (data.collectedStickers[i].ppGirlOwner == ppGirl.ToString())
            {
                stickers.Add(data.collectedStickers[i]);
            }
        }
        return stickers;
    }

    #endregion

    #region Abilities

    /// <summary>
    /// The Action mode ability of the spice ability sticker on her phone; None without one.
    /// </summary>
    public SpecialAbilityType GetSpiceAbilityForPPGirl(CharacterName ppGirl)
    {
        return GetAbilityForPPGirl(ppGirl, StickerGameMode.Spice);
    }

    /// <summary>
    /// The Puzzle mode ability of the sugar ability sticker on her phone; None without one.
    /// </summary>
    public SpecialAbilityType GetSugarAbilityForPPGirl(CharacterName ppGirl)
    {
        return GetAbilityForPPGirl(ppGirl, StickerGameMode.Sugar);
    }

    /// <summary>
    /// Seconds: the ability sticker's value less the values of the spice recharge stickers on her
    /// phone.
    /// </summary>
    public float GetAdjustedCooldownTimeForPPGirlAbility(CharacterName ppGirl, SpecialAbilityType abilityType)
    {
        StickerData abilitySticker = DataManager.instance.stickerDatabase.GetStickerAbility(abilityType);
        return abilitySticker.value - GetRechargeForPPGirl(ppGirl, StickerGameMode.Spice);
    }

    /// <summary>
    /// Turns: the ability sticker's value less the values of the sugar recharge stickers on her
    /// phone.
    /// </summary>
    public int GetAdjustedCooldownTurnsForPPGirlAbility(CharacterName ppGirl, SpecialAbilityType abilityType)
    {
        StickerData abilitySticker = DataManager.instance.stickerDatabase.GetStickerAbility(abilityType);
        return abilitySticker.value - GetRechargeForPPGirl(ppGirl, StickerGameMode.Sugar);
    }

    private SpecialAbilityType GetAbilityForPPGirl(CharacterName ppGirl, StickerGameMode mode)
    {
        List<StickerDataObj> stickers = GetStickersForPPGirl(ppGirl);
        for (int i = 0; i < stickers.Count; i++)
        {
            StickerData stickerData = DataManager.instance.stickerDatabase.GetSticker(stickers[i].uid);
            if (stickerData.type == StickerType.Ability && stickerData.mode == mode)
            {
                return stickerData.abilityType;
            }
        }
        return SpecialAbilityType.None;
    }

    private int GetRechargeForPPGirl(CharacterName ppGirl, StickerGameMode mode)
    {
        int recharge = 0;
        List<StickerDataObj> stickers = GetStickersForPPGirl(ppGirl);
        for (int i = 0; i < stickers.Count; i++)
        {
            StickerData stickerData = DataManager.instance.stickerDatabase.GetSticker(stickers[i].uid);
            if (stickerData.type == StickerType.AbilityRecharge && stickerData.mode == mode)
            {
                recharge += stickerData.value;
            }
        }
        return recharge;
    }

    #endregion

    #region Saving

    /// <summary>
    /// Each collected sticker is written as "uid,collectedUID,owner,x,y,z"; stickers are separated
    /// by ';'.
    /// </summary>
    public static void Save()
    {
        List<string> entries = new List<string>();
        foreach (StickerDataObj dataObj in instance.data.collectedStickers)
        {
            entries.Add(string.Join(",", new string[] {
                dataObj.uid.ToString(CultureInfo.InvariantCulture),
                dataObj.collectedUID.ToString(CultureInfo.InvariantCulture),
                dataObj.ppGirlOwner,
                dataObj.position.x.ToString("R", CultureInfo.InvariantCulture),
                dataObj.position.y.ToString("R", CultureInfo.InvariantCulture),
                dataObj.position.z.ToString("R", CultureInfo.InvariantCulture) }));
        }
        SaveUtility.SetString(SAVE_KEY, string.Join(";", entries.ToArray()), true);
    }

    private void Load()
    {
        string saved = SaveUtility.GetString(SAVE_KEY);
        if (string.IsNullOrEmpty(saved))
        {
            return;
        }

        foreach (string entry in saved.Split(';'))
        {
            string[] fields = entry.Split(',');
            StickerDataObj dataObj = new StickerDataObj();
            dataObj.uid = int.Parse(fields[0], CultureInfo.InvariantCulture);
            dataObj.collectedUID = int.Parse(fields[1], CultureInfo.InvariantCulture);
            dataObj.ppGirlOwner = fields[2];
            dataObj.position = new Vector3(
                float.Parse(fields[3], CultureInfo.InvariantCulture),
                float.Parse(fields[4], CultureInfo.InvariantCulture),
                float.Parse(fields[5], CultureInfo.InvariantCulture));
            data.collectedStickers.Add(dataObj);
        }
    }

    #endregion
}

/// <summary>
/// The saved part of the player: every sticker collected, one entry per copy.
/// </summary>
[System.Serializable]
public class PlayerData
{
    public List<StickerDataObj> collectedStickers = new List<StickerDataObj>();

    public int GetCountForStickerUID(int uid)
    {
        int count = 0;
        for (int i = 0; i < collectedStickers.Count; i++)
        {
            if (collectedStickers[i].uid == uid)
            {
                count++;
            }
        }
        return count;
    }
}
