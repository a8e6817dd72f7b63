using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// The banner that slides in with an achievement's name, stays showTime seconds, and slides back.
/// Its timing runs on unscaled time, so pausing or slow motion does not hold it on screen.
/// </summary>
public class AchievementBanner : MonoBehaviour
{
    public static AchievementBanner instance;

    public TextMeshPro achievementText;
    public Vector3 hiddenLocalPosition;
    public Vector3 shownLocalPosition;
    public float slideTime;
    public float showTime;

    private bool showing;
    private float hideAt;

    public static bool InstanceAvailable()
    {
        return instance != null;
    }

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

    public void Show(string achievementId)
    {
        achievementText.text = Language.Get(achievementId, "ACHIEVS");
        showing = true;
        hideAt = Time.unscaledTime + showTime;
        transform.DOLocalMove(shownLocalPosition, slideTime);
    }

    void Update()
    {
        if (showing && Time.unscaledTime >= hideAt)
        {
            showing = false;
            transform.DOLocalMove(hiddenLocalPosition, slideTime);
        }
    }

    /// <summary>
    /// Clearing every tween stops the banner mid-slide; it is put where its slide was heading.
    /// </summary>
    public void CheckAfterTweensCleared()
    {
        transform.localPosition = showing ? shownLocalPosition : hiddenLocalPosition;
    }
}
