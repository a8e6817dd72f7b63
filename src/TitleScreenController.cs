using UnityEngine;

/// <summary>
/// The title screen. The episodes and more-games buttons open the age gate first; a right answer
/// brings the asked-for screen through ShowEpisodes or ShowMoreGames. The episode store data comes
/// from EpisodesChecker before the title screen exists.
/// </summary>
public class TitleScreenController : MonoBehaviour
{
	public static TitleScreenController instance;

	public static string productID;
	public static string userLocale;
	/// <summary>
	/// Whether the episodes offer was found for the user's locale; the episodes button shows only
	/// then.
	/// </summary>
	public static bool episodesPreviouslyOn;

	public AgeGate ageGate;
	public GameObject episodesButton;
	public GameObject episodesScreen;
	public GameObject moreGamesScreen;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	void Start()
	{
		episodesButton.SetActive(episodesPreviouslyOn);
	}

	void OnClickEpisodes()
	{
		ageGate.episodesCheck = true;
		ageGate.gameObject.SetActive(true);
	}

	void OnClickMoreGames()
	{
		ageGate.episodesCheck = false;
		ageGate.gameObject.SetActive(true);
	}

	public void ShowEpisodes()
	{
		episodesScreen.SetActive(true);
	}

	public void ShowMoreGames()
	{
		moreGamesScreen.SetActive(true);
	}
}
