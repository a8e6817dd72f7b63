// Runs input scripts through the host's own code, in-process, on a fresh engine.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DG.Tweening;
using GameHost;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class Play
    {
        /// <summary>The game's static fields as a new launch finds them, read before the first run.</summary>
        static readonly Dictionary<FieldInfo, object> launch = typeof(PPGirl).Assembly.GetTypes()
            .Where(t => !t.IsGenericTypeDefinition)
            .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly)
            .ToDictionary(f => f, f => f.GetValue(null));

        /// <summary>Empties the engine and the saved data, then runs the script's lines; returns the log.</summary>
        public static string Script(params string[] lines)
        {
            Engine.Reset();
            DOTween.Clear();
            // A new launch starts the game's statics afresh, and reads the player's data anew.
            foreach (var field in launch) field.Key.SetValue(null, field.Value);
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "game-tests-prefs.txt");
            PlayerPrefs.DeleteAll();
            return More(lines);
        }

        /// <summary>Runs more lines on the engine as it stands; returns their log.</summary>
        public static string More(params string[] lines)
        {
            var log = new StringWriter();
            var runner = new ScriptRunner(log);
            foreach (string line in lines) runner.Run(line);
            return log.ToString();
        }
    }
}
