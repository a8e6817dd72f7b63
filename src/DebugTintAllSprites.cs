/*
 * Every frame, including in edit mode, re-collects all tk2dSprite children, inactive ones too, and
 * sets each one's color to tintColor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DebugTintAllSprites : MonoBehaviour {
    public Color tintColor = Color.white;
    tk2dSprite[] sprites;
    
    void Update() {
        sprites = GetComponentsInChildren<tk2dSprite>(true);
        
        for(int i = 0; i < sprites.Length; i++) {
            sprites[i].color = tintColor;
        }
    }
}
