using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A conversation asset, loaded by name from Resources/Conversations. Its items play in order
/// until one marked isEnd or the last one.
/// </summary>
public class Conversation : ScriptableObject
{
	public List<ConversationItem> items = new List<ConversationItem>();
}
