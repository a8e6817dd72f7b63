using UnityEngine;

/// <summary>
/// One collected copy of a sticker: uid is the sticker in the database, collectedUID tells copies
/// apart, ppGirlOwner names the heroine whose phone it is on (empty while it is in the scroller) and
/// position is where it sits on that phone.
/// </summary>
[System.Serializable]
public class StickerDataObj
{
	public int uid;
	public int collectedUID;
	public string ppGirlOwner = string.Empty;
	public Vector3 position;
}
