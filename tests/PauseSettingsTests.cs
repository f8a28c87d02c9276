using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The pause menu of a battle, losing focus, the settings panel and the saved progress.</summary>
    [Collection("Game")]
    public class PauseSettingsTests
    {
        static readonly List<Keys> HeldKeys = (List<Keys>)typeof(Keyboard)
            .GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        static readonly FieldInfo Script = typeof(PlayingState).GetField("campaignScript", BindingFlags.NonPublic | BindingFlags.Instance);

        static OptionsUI Menu { get { return (OptionsUI)typeof(PlayingState).GetField("options", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameState.Active); } }
        static bool SettingsOpen
        {
            get { return ((SettingsUI)typeof(Game1).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Visible; }
        }

        static void StartLevel()
        {
            LevelTests.LoadLevel(Levels.levelInfos[0].filename);
            LevelTests.SwitchTo(GameStateType.Campaign);
            GameHost.Step(5);
        }

        /// <summary>Escape opens the pause menu; Down moves to the entry, Enter chooses it.</summary>
        static void Pick(string entry)
        {
            GameHost.Press(Keys.Escape);
            Assert.True(Menu.Visible);
            GameHost.StepUntil(() =>
            {
                if (Menu.SelectedOption() != entry)
                    GameHost.Press(Keys.Down);
                return Menu.SelectedOption() == entry;
            }, 20);
            GameHost.Press(Keys.Enter);
        }

        static void Hold(Keys key, int frames)
        {
            HeldKeys.Add(key);
            try { GameHost.Step(frames); }
            finally { HeldKeys.Remove(key); }
            GameHost.Step();
        }

        static float MusicPlaying
        {
            get
            {
                object track = ((IDictionary)typeof(BattleMusic).GetField("musicMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))["mp_level_1"];
                return ((SoundEffectInstance[])track.GetType().GetField("track").GetValue(track))[0].Volume;
            }
        }

        [Fact]
        public void EscapeInABattleOpensThePauseMenuWhoseEntriesDoWhatTheySay()
        {
            float music = SavedData.settings.musicVolume;
            try
            {
                StartLevel();
                GameHost.Press(Keys.Escape);
                Assert.True(Menu.Visible);
                Assert.True(GOUpdater.Paused);
                GameHost.Press(Keys.Enter);
                Assert.False(Menu.Visible);
                Assert.False(GOUpdater.Paused);

                // Losing focus pauses the campaign and mutes sound and music until it comes back.
                MethodInfo focus = typeof(Game1).GetMethod("OnDeactivated", BindingFlags.NonPublic | BindingFlags.Instance);
                focus.Invoke(GameHost.Game, new object[] { null, EventArgs.Empty });
                GameHost.Step();
                Assert.True(Menu.Visible);
                Assert.True(GOUpdater.Paused);
                Assert.True(SoundMgr.Mute && BattleMusic.Mute);
                typeof(Game1).GetMethod("OnActivated", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameHost.Game, new object[] { null, EventArgs.Empty });
                Assert.False(SoundMgr.Mute || BattleMusic.Mute);
                GameHost.Press(Keys.Escape);
                Assert.False(Menu.Visible);

                // Settings: the music row turned down is what the battle music then plays at.
                Pick("Settings");
                Assert.True(SettingsOpen);
                for (int i = 0; i < 3; i++)
                    GameHost.Press(Keys.Up);
                Hold(Keys.Left, 60);
                GameHost.Press(Keys.LeftShift);
                Assert.False(SettingsOpen);
                Assert.InRange(SavedData.settings.musicVolume, 0.1f, music - 0.2f);
                GameHost.Press(Keys.Escape);
                GameHost.Step(90);
                Assert.Equal(SavedData.settings.musicVolume, MusicPlaying, 2);

                object script = Script.GetValue(GameState.Active);
                Pick("Restart");
                GameHost.StepUntil(() => GameState.Active is CampaignState && Script.GetValue(GameState.Active) != script, 10);
                Assert.False(Menu.Visible);

                Pick("Quit to Level Select");
                GameHost.StepUntil(() => GameState.Active is LevelSelectState, 10);
                GameHost.StepUntil(() => { GameHost.Press(Keys.LeftShift); return GameState.Active is TitleState; }, 100);

                StartLevel();
                Pick("Quit to Main Menu");
                GameHost.StepUntil(() => GameState.Active is TitleState, 10);
            }
            finally
            {
                SavedData.settings.musicVolume = music;
                SavedData.SaveSettings();
                if (!(GameState.Active is TitleState))
                    LevelTests.SwitchTo(GameStateType.MainMenu);
            }
        }
    }
}
