// Stand-in for the Unity engine: LayerMask and the project's fixed table of layer names.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// The project's layers: Unity's built-ins, then the game's own from 8 up, as its code names them.
        /// Unnamed slots are empty strings.
        /// </summary>
        static readonly string[] table =
        {
            "Default",          // 0
            "TransparentFX",    // 1
            "Ignore Raycast",   // 2
            "",                 // 3
            "Water",            // 4
            "UI",               // 5
            "",                 // 6
            "",                 // 7
            "Player",           // 8
            "Enemy",            // 9
            "Attackable",       // 10
            "StageCollider",    // 11
            "Ranges",           // 12
            "AlwaysBelow",      // 13
            "PlayerIgnore",     // 14
            "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "",
        };

        int m_Mask;

        public int value
        {
            get { return m_Mask; }
            set { m_Mask = value; }
        }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }

        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        /// <summary>The layer's index, or -1 when no layer has that name.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            for (int i = 0; i < table.Length; i++)
                if (table[i] == layerName) return i;
            return -1;
        }

        /// <summary>A mask of the named layers; unknown names add nothing.</summary>
        public static int GetMask(params string[] layerNames)
        {
            if (layerNames == null) return 0;
            int mask = 0;
            foreach (string name in layerNames)
            {
                int layer = NameToLayer(name);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
