// The host's scenes: each builds a scene's root objects with their components, as the scene file
// would hold them; the game's own managers then create the rest from Resources/.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameHost
{
    public static class Scenes
    {
        /// <summary>The words of the script's last `scene` command (scene name, then its arguments).</summary>
        public static string[] Arguments = new string[0];

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>
        {
        };

        public static void Build(string name)
        {
            if (builders.TryGetValue(name, out Action build)) build();
            else UnityEngine.Debug.LogError("The host has no scene named '" + name + "'");
        }

        public static Vector2 CellOnScreen(float column, float row)
        {
            throw new InvalidOperationException("no grid in this scene");
        }
    }
}
