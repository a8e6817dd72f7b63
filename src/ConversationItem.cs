using UnityEngine;

/// <summary>
/// One line of a conversation. key is the Language key of the line in the "DIALOGUE TEXT" sheet;
/// message is shown as written when there is no key. A nextItemDelay above 0 moves on by itself
/// after that many seconds, otherwise the player taps to go on.
/// </summary>
[System.Serializable]
public class ConversationItem
{
	/// <summary>
	/// Name of the item inside its conversation, such as "item_22".
	/// </summary>
	public string id;
	public ConversationCharacter character;
	public AvatarPosition avatarPosition;
	public string bodySpriteName;
	public string key;
	public string message;
	public AudioClip clip;
	public float nextItemDelay;
	public bool isEnd;
}
