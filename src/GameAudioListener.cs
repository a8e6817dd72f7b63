/*
 * Keeps a single scene-persistent object carrying an AudioListener, destroying any later duplicate
 * when it wakes.
 */
using UnityEngine;

public class GameAudioListener : MonoBehaviour
{
	void Awake()
	{
		DontDestroyOnLoad(this.transform.gameObject);
		if(FindObjectsOfType(GetType()).Length > 1)
			Destroy(this.gameObject);
		
		if(GetComponent<AudioListener>() == null)
			gameObject.AddComponent<AudioListener>();
	}
}
