using UnityEngine;
using TMPro;

/// <summary>
/// The sticker screen's stat bar: the parts StickerScreenManager fills in for the heroine shown
/// (hearts, pow, ability buttons, recharge fills and perk icons).
/// </summary>
public class StatBar : MonoBehaviour
{
    public TextMeshPro heartCount;
    public TextMeshPro powCount;
    public GameObject powFill;

    public GameObject spiceAbilityButton;
    public tk2dSprite spiceAbilitySprite;
    public GameObject spiceRechargeFill1;
    public GameObject spiceRechargeFill2;

    public GameObject sugarAbilityButton;
    public tk2dSprite sugarAbilitySprite;
    public GameObject sugarRechargeFill1;
    public GameObject sugarRechargeFill2;

    public tk2dSprite skillzIcon1;
    public tk2dSprite skillzIcon2;
}
