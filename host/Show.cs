// The host's `show`: prints in text what the screen shows now, read from the game's own objects.
using System.IO;
using System.Linq;
using UnityEngine;

namespace GameHost
{
    public static class Show
    {
        public static void Print(TextWriter o)
        {
            o.WriteLine("scene " + Application.loadedLevelName + "  time " + Time.time.ToString("0.00") + "  objects " + Engine.SceneObjects().Count(g => g.activeInHierarchy));
        }
    }
}
