using UnityEngine;

/// <summary>
/// Art with words in it, drawn from one sprite set per language: the sprites of this object and
/// its children take the current language's set, named "{sprite}_{language}".
/// </summary>
public class LocalizedAnimator : MonoBehaviour
{
    private tk2dBaseSprite[] sprites;
    private string[] baseSpriteNames;

    /// <summary>
    /// The names seen on the first call are kept as the base names, so repeated calls on a pooled
    /// object never stack suffixes.
    /// </summary>
    public void UpdateSpriteCollection()
    {
        if (sprites == null)
        {
            sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
            baseSpriteNames = new string[sprites.Length];
            for (int i = 0; i < sprites.Length; i++)
            {
                baseSpriteNames[i] = sprites[i].spriteName;
            }
        }

        string language = Language.CurrentLanguage().ToString();
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].SetSprite(baseSpriteNames[i] + "_" + language);
        }
    }
}
