using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Puts the object and every child below it, active or not, on the layer.
    /// </summary>
    public static void SetLayerRecursively(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        foreach (Transform child in gameObject.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
}
