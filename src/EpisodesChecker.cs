/*
 * Fetches a comma-separated locale table over the network and publishes whether episodes are on,
 * and the product ID, through static fields on TitleScreenController. A locale reported through
 * CurrentLocale starts the CheckEpisodesAvailable coroutine, which parses the response and then
 * destroys this object.
 */
using System;
using UnityEngine;
using System.Collections;

public class EpisodesChecker : MonoBehaviour
{

		public static string EPISODES_URL = "http://cdn.example/mobile/game/store_id.txt";

		WWW www;

		string userLocale = "US";

		void Awake()
		{
				// game isnt being used.
				Destroy(gameObject);
		}

		IEnumerator CheckEpisodesAvailable()
		{
				// The cache is cleared first, then the loop yields each frame until Caching
				// reports ready.
				Caching.CleanCache();
				// Wait until cache is ready (if already ready it will return at once).
				while (!Caching.ready)
						yield return null;

				www = new WWW(EPISODES_URL);

				yield return www;

				if (www.error != null)
				{
						// incase theres an internet connection error.
						TitleScreenController.productID = "0";
						// This path exits before the Destroy at the end, so the object stays alive
						// after a network error.
						TitleScreenController.episodesPreviouslyOn = false;
						yield break;
				}

				// A body of exactly "0" or an empty body turns episodes off without parsing.
				if (!www.text.Equals("0") && !string.IsNullOrEmpty(www.text))
				{

						// Each line is split on commas; field 0 is a locale and field 1 a product
						// ID.
						string[] dataLines = www.text.Split('\n');
						string[][] dataPairs = new string[dataLines.Length][];
						int lineNum = 0;
						foreach (string line in dataLines)
						{
								dataPairs[lineNum++] = line.Split(',');
						}

						bool foundLocale = false;

						for (int i = 0; i < dataPairs.Length; i++)
						{
								// Matching ignores case and every line is checked, so the last
								// matching line wins; for example "us,abc123" matches "US" and
								// sets productID to "abc123".
								if (dataPairs[i][0].ToLower().Equals(userLocale.ToLower()))
								{
										foundLocale = true;

										TitleScreenController.userLocale = userLocale;
										TitleScreenController.productID = dataPairs[i][1];

										// A product ID shorter than three characters, such as
										// "12", counts as no match, even though productID has
										// already been overwritten.
										if (TitleScreenController.productID.Length < 3)
										{
												foundLocale = false;
										}

										Debug.Log(dataPairs[i][0]);
										Debug.Log(dataPairs[i][1]);
								}
						}

						if (foundLocale)
						{
								TitleScreenController.episodesPreviouslyOn = true;
						}
						else
						{
								TitleScreenController.episodesPreviouslyOn = false;
						}
				}
				else
				{
						TitleScreenController.episodesPreviouslyOn = false;
				}

				Destroy(gameObject);
		}

		void CheckEpisodes()
		{
				SocialSystem.GetLocale();
		}

		public void CurrentLocale(string locale = "US")
		{
				Debug.Log("RecievedLocale: " + locale);
				// The check only starts for a non-empty locale while
				// TitleScreenController.instance is null.
				if (!string.IsNullOrEmpty(locale)
						&& TitleScreenController.instance == null)
				{
						userLocale = locale;
						StartCoroutine("CheckEpisodesAvailable");
				}
		}
}
