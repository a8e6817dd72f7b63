// Runs input scripts through the host's own code, in-process, on a fresh engine.
using System.IO;
using DG.Tweening;
using GameHost;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public static class Play
    {
        /// <summary>Empties the engine and the saved data, then runs the script's lines; returns the log.</summary>
        public static string Script(params string[] lines)
        {
            Engine.Reset();
            DOTween.Clear();
            SpawnerManager.stageID = Stage.None;
            // A new launch reads the player's data afresh.
            typeof(Player).GetField("_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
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
