using UnityEngine;

/// <summary>
/// The game's fixed data: the sticker database and the pickle levels, loaded from Resources/Data
/// on first use.
/// </summary>
public class DataManager
{
    private static DataManager _instance;

    public StickerDatabase stickerDatabase;
    public PickleLevel pickleLevel;

    public static DataManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new DataManager();
            }
            return _instance;
        }
    }

    private DataManager()
    {
        stickerDatabase = Resources.Load<StickerDatabase>("Data/StickerDatabase");
        pickleLevel = Resources.Load<PickleLevel>("Data/PickleLevel");
    }
}
