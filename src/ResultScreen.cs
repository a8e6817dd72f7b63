using UnityEngine;

/// <summary>
/// The stage results screen. Its continue button stays hidden until the present has been opened.
/// </summary>
public class ResultScreen : MonoBehaviour
{
    public static ResultScreen instance;

    public GameObject continueButton;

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

    public void ShowContinueButton()
    {
        continueButton.SetActive(true);
    }
}
