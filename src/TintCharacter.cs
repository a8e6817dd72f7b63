using UnityEngine;

/// <summary>
/// The colour that stands for one heroine, read by HUD parts drawn in her colour.
/// </summary>
public class TintCharacter : MonoBehaviour
{
    public Color tintColor;
}
