// Stand-in for the TextMeshPro plugin: TextMeshPro, a world-space text holding its text, colours, font size and font material.
using UnityEngine;

namespace TMPro
{
    public class TextMeshPro : MonoBehaviour
    {
        public string text = "";
        public Color color = Color.white;
        public Color32 faceColor = new Color32(255, 255, 255, 255);
        public Color32 outlineColor = new Color32(0, 0, 0, 255);
        public float fontSize = 36f;
        /// <summary>The font's UnityEngine.Material, kept as an Object.</summary>
        public Object fontMaterial;

        /// <summary>The TextContainer on the same object, added when missing.</summary>
        public TextContainer textContainer
        {
            get { return GetComponent<TextContainer>() ?? gameObject.AddComponent<TextContainer>(); }
        }

        /// <summary>Rebuilds the text's mesh; there is no mesh here.</summary>
        public void ForceMeshUpdate() { }
    }
}
