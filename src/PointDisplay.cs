using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// Points popup: shows an amount where something was scored, rises toward the top of the screen
/// while it fades, then destroys itself.
/// </summary>
public class PointDisplay : MonoBehaviour
{
    public TextMeshPro textMesh;
    public float riseDistance;
    public float duration;

    public void PointDisplayAmountAndWorldPos(int amount, Vector3 worldPosition)
    {
        textMesh.text = amount.ToString();
        transform.position = worldPosition;

        // The game camera is turned with the screen, so its up is the screen's up.
        Vector3 screenUp = GameCamera.instance.cameraUnity.transform.up;
        transform.DOMove(worldPosition + screenUp * riseDistance, duration).SetEase(Ease.OutQuad);
        DOTween.ToAlpha(() => textMesh.color, x => textMesh.color = x, 0f, duration).SetEase(Ease.InQuad).OnComplete(() => {
            Destroy(gameObject);
        });
    }
}
