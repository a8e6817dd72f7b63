using UnityEngine;
using DG.Tweening;

/// <summary>
/// One letterbox bar for cutscenes: it slides from its hidden spot at the screen edge to its shown
/// spot and back. The top and bottom bars are separate objects with their own positions.
/// </summary>
public class CinemaBars : MonoBehaviour
{
    public Vector3 hiddenLocalPosition;
    public Vector3 shownLocalPosition;

    private Tweener moveTween;

    public void ShowCinemaBars(float t)
    {
        gameObject.SetActive(true);
        moveTween.Kill(false);
        moveTween = transform.DOLocalMove(shownLocalPosition, t).SetEase(Ease.OutQuad);
    }

    /// <summary>
    /// The bar is switched off once it is back at its hidden spot.
    /// </summary>
    public void HideCinemaBars(float t, float delay = 0)
    {
        moveTween.Kill(false);
        moveTween = transform.DOLocalMove(hiddenLocalPosition, t).SetDelay(delay).SetEase(Ease.InQuad).OnComplete(() => { gameObject.SetActive(false); });
    }
}
