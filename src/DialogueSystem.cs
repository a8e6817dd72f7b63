using UnityEngine;
using System.Collections;
using TMPro;

/// <summary>
/// Plays conversations in the dialogue box (Prefabs/DialogueSystem): each line shows its speaker,
/// body sprite and text and plays its voice clip, and waits for a tap or its own delay. The box is
/// made on the first Play and kept, hidden, between conversations, so EndConversation listeners stay
/// subscribed. Timing runs on unscaled time, so a conversation also plays while the game is frozen.
/// </summary>
public class DialogueSystem : MonoBehaviour
{
	public static DialogueSystem Instance;

	/// <summary>
	/// Name of the conversation playing, or of the last one played.
	/// </summary>
	public static string currentConversationName = string.Empty;

	/// <summary>
	/// Raised when a conversation ends, finished or skipped, with the last item shown.
	/// </summary>
	public event System.Action<ConversationItem> EndConversation;

	public TextMeshPro dialogueText;
	public TextMeshPro nameText;
	public tk2dSprite leftBodySprite;
	public tk2dSprite rightBodySprite;

	/// <summary>
	/// The item on screen; null between conversations.
	/// </summary>
	[HideInInspector]
	public ConversationItem nextItem;

	private bool skipPressed;

	void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}

	/// <summary>
	/// Shows the box under parent and plays the named conversation after delay seconds. The box
	/// exists as soon as the routine is started, so a caller can subscribe to EndConversation on the
	/// next line.
	/// </summary>
	public static IEnumerator Play(string conversationName, GameUI gameUI, Transform parent, float delay = 0f)
	{
		// Only the box made here is Instance, so a copy made to preload the prefab never is.
		if (Instance == null)
		{
			GameObject box = Instantiate(Resources.Load("Prefabs/DialogueSystem")) as GameObject;
			Instance = box.GetComponent<DialogueSystem>();
		}

		DialogueSystem dialogue = Instance;
		dialogue.transform.parent = parent;
		dialogue.transform.localPosition = Vector3.zero;
		dialogue.gameObject.SetActive(false);

		currentConversationName = conversationName;
		Conversation conversation = Resources.Load<Conversation>("Conversations/" + conversationName);

		float waited = 0f;
		while (waited < delay)
		{
			waited += Time.unscaledDeltaTime;
			yield return null;
		}

		yield return dialogue.PlayConversation(conversation, gameUI);
	}

	/// <summary>
	/// Ends the conversation now, as the skip button does.
	/// </summary>
	public void SkipPressed()
	{
		skipPressed = true;
	}

	IEnumerator PlayConversation(Conversation conversation, GameUI gameUI)
	{
		skipPressed = false;
		gameObject.SetActive(true);
		// The pause button is hidden while the box is up, so a tap on the box never pauses.
		gameUI.ShowPauseButton(false);

		ConversationItem lastItem = null;
		for (int i = 0; i < conversation.items.Count && !skipPressed; i++)
		{
			nextItem = conversation.items[i];
			lastItem = nextItem;
			ShowItem(nextItem);

			float shownTime = 0f;
			bool tapped = false;
			// Taps are read from the next frame on, so the tap that moved on to this item cannot
			// end it too.
			yield return null;
			while (!tapped && !skipPressed && (nextItem.nextItemDelay <= 0f || shownTime < nextItem.nextItemDelay))
			{
				shownTime += Time.unscaledDeltaTime;
				tapped = InputHelper.GetButtonDown(0);
				yield return null;
			}

			if (nextItem.isEnd)
			{
				break;
			}
		}

		GFAudioManager.instance.StopById("dialogue");
		nextItem = null;
		gameObject.SetActive(false);
		gameUI.ShowPauseButton(true);

		if (EndConversation != null)
		{
			EndConversation(lastItem);
		}
	}

	void ShowItem(ConversationItem item)
	{
		if (!string.IsNullOrEmpty(item.key))
		{
			dialogueText.text = Language.Get(item.key, "DIALOGUE TEXT");
		}
		else
		{
			dialogueText.text = item.message;
		}
		nameText.text = item.character.ToString();

		// The speaker stands on her own side; the other side is empty.
		tk2dSprite bodySprite = item.avatarPosition == AvatarPosition.Left ? leftBodySprite : rightBodySprite;
		leftBodySprite.gameObject.SetActive(item.avatarPosition == AvatarPosition.Left);
		rightBodySprite.gameObject.SetActive(item.avatarPosition == AvatarPosition.Right);
		bodySprite.SetSprite(item.bodySpriteName);

		GFAudioManager.instance.StopById("dialogue");
		if (item.clip != null)
		{
			GFAudioManager.instance.PlayClip(item.clip, "dialogue", 1f, false, 0f, 128, GFAudioManager.SFX_GROUP);
		}
	}
}
