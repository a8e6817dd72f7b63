// The pause menu and the game-over buttons, tapped where README.md says they are drawn in landscape.
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class PauseTests
    {
        static Color MusicButtonColour() { return GameUI.instance.musicGroup.GetComponentInChildren<tk2dSprite>(true).color; }

        static Vector3[] Positions() { return SpawnerManager.instance.enemies.Concat(GameController.instance.ppGirls.Select(g => g.gameObject)).Select(e => e.transform.position).ToArray(); }

        [Fact]
        public void PauseStopsTheStageItsMenuTogglesMusicAndResumesAndAfterALossRetryReplaysTheStageWhoseExitLeavesIt()
        {
            Play.Script("scene Game Test_StageLost", "wait 0.5");
            // The heroines are still flying in: a frame after the tap, everything stands still.
            string log = Play.More("touch 247 724", "release", "wait 0.1");
            Vector3[] paused = Positions();
            float time = Time.time;
            log += Play.More("wait 2", "show", "touch 452 244", "release");
            Assert.Equal(paused, Positions());
            Assert.Equal(time, Time.time);
            Assert.Contains("PausedScreen: MusicButton, SfxButton, ResumeButton", log);
            Assert.Equal(1, PlayerPrefs.GetInt("Game_Music_Off"));
            Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1), MusicButtonColour());

            // Resumed, the turtles' mortars go on until every heroine is down.
            Play.More("touch 512 484", "release");
            for (int i = 0; i < 120 && !GameController.instance.gameOver; i++) Play.More("wait 0.5");
            Assert.True(GameController.instance.gameOver);
            Play.More("touch 247 724", "release");
            Assert.False(Pause.instance.isPaused);
            Play.More("touch 392 364", "release", "wait 1");
            Assert.False(GameController.instance.gameOver);
            Assert.Equal("Test_StageLost", SpawnerManager.instance.spawner.name);
            Assert.All(GameController.instance.ppGirls, g => Assert.False(g.isDead));
            // The music stays off, as saved.
            Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1), MusicButtonColour());

            Play.More("touch 247 724", "release", "touch 632 364", "release", "wait 0.5");
            Assert.Equal("ChapterSelect", Application.loadedLevelName);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
