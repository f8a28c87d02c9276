/*
 * Drives a battle's pause menu, the window focus handlers, the settings panel and the save file
 * through simulated key presses, and checks the results by reading private fields through
 * reflection. Menu, Settings, Selected and MusicPlaying look their state up again on each read, so
 * they follow whichever state is active. Row and Pick step frames, pressing a key each time, until
 * the wanted entry is selected. Each test first stores the settings or save bytes it will change
 * and puts them back in a finally block.
 */
using System;
using System.Collections;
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

        /// <summary>
        /// Only valid while GameState.Active is a PlayingState, since reflection's GetValue throws
        /// when the target object is of another type.
        /// </summary>
        static OptionsUI Menu { get { return (OptionsUI)typeof(PlayingState).GetField("options", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameState.Active); } }
        static SettingsUI Settings { get { return (SettingsUI)typeof(Game1).GetField("settings", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); } }
        static bool SettingsOpen { get { return Settings.Visible; } }

        /// <summary>Up steps through the settings panel's rows until the named one is selected.</summary>
        static void Row(string name)
        {
            // Checks before pressing, so an already selected row costs no key press; 20 is the
            // bound handed to StepUntil.
            GameHost.StepUntil(() =>
            {
                if (Selected != name)
                    GameHost.Press(Keys.Up);
                return Selected == name;
            }, 20);
        }

        static string Selected
        {
            get
            {
                // The selected row is the container's child at index selectedSetting, and that
                // element's Name is what Row compares against.
                return ((UIElement)typeof(SettingsUI).GetField("container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Settings))
                    .GetChild((int)typeof(SettingsUI).GetField("selectedSetting", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Settings)).Name;
            }
        }

        static void StartLevel()
        {
            // Every battle here starts in the first entry of Levels.levelInfos; five frames let
            // the campaign state settle before keys are sent.
            LevelTests.LoadLevel(Levels.levelInfos[0].filename);
            LevelTests.SwitchTo(GameStateType.Campaign);
            GameHost.Step(5);
        }

        /// <summary>Escape opens the pause menu; Down moves to the entry, Enter chooses it.</summary>
        internal static void Pick(string entry)
        {
            GameHost.Press(Keys.Escape);
            // Fails at once if Escape opened no menu, rather than pressing Down in a state without
            // one.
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
            // The key counts as down for every one of the given frames; the finally removes it
            // even if a step throws, so later tests never start with it held.
            GameHost.HeldKeys.Add(key);
            try { GameHost.Step(frames); }
            finally { GameHost.HeldKeys.Remove(key); }
            // One more frame after the release lets the game see the key go up.
            GameHost.Step();
        }

        static void Focus(string handler)
        {
            // Calls the private focus handler as the window event would, with a null sender and
            // EventArgs.Empty.
            typeof(Game1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(GameHost.Game, new object[] { null, EventArgs.Empty });
        }

        static float MusicPlaying
        {
            get
            {
                // Takes the "mp_level_1" entry of the private static map, then the first
                // SoundEffectInstance in its public track array, whose Volume is what actually
                // plays.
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
                // Enter on the menu's default entry resumes: the menu closes and the updater runs
                // again.
                GameHost.Press(Keys.Enter);
                Assert.False(Menu.Visible);
                Assert.False(GOUpdater.Paused);

                // Losing focus pauses the campaign and mutes sound and music until it comes back.
                Focus("OnDeactivated");
                GameHost.Step(2);
                // Both results are captured before OnActivated and asserted only after it, so a
                // failing assert still leaves the game focused and unmuted.
                bool paused = Menu.Visible && GOUpdater.Paused, muted = SoundMgr.Mute && BattleMusic.Mute;
                Focus("OnActivated");
                Assert.True(paused);
                Assert.True(muted);
                Assert.False(SoundMgr.Mute || BattleMusic.Mute);
                // Losing focus left the pause menu open; Escape closes it.
                GameHost.Press(Keys.Escape);
                Assert.False(Menu.Visible);

                // Settings: the music row turned down is what the battle music then plays at.
                Pick("Settings");
                Assert.True(SettingsOpen);
                Row("Music Volume");
                // Sixty frames of Left lower the volume; the range below needs a drop of at least
                // 0.2 that stays at or above 0.1, so a start of 0.8 must end between 0.1 and 0.6.
                Hold(Keys.Left, 60);
                GameHost.Press(Keys.LeftShift);
                Assert.False(SettingsOpen);
                Assert.InRange(SavedData.settings.musicVolume, 0.1f, music - 0.2f);
                GameHost.Press(Keys.Escape);
                // Ninety frames let the battle music reach the new volume, which is then compared
                // to two decimal places.
                GameHost.Step(90);
                Assert.Equal(SavedData.settings.musicVolume, MusicPlaying, 2);

                // After Restart a new script object replaces this one, which is how the wait below
                // tells that the restart has happened.
                object script = LevelTests.Script.GetValue(GameState.Active);
                Pick("Restart");
                GameHost.StepUntil(() => GameState.Active is CampaignState && LevelTests.Script.GetValue(GameState.Active) != script, 10);
                Assert.False(Menu.Visible);

                Pick("Quit to Level Select");
                GameHost.StepUntil(() => GameState.Active is LevelSelectState, 10);
                TitleTests.LeaveMap();

                StartLevel();
                Pick("Quit to Main Menu");
                GameHost.StepUntil(() => GameState.Active is TitleState, 10);
            }
            finally
            {
                SavedData.settings.musicVolume = music;
                SavedData.SaveSettings();
                // A failed assert can leave a battle or the map active; switching to the main menu
                // gives later tests their usual starting point.
                if (!(GameState.Active is TitleState))
                    LevelTests.SwitchTo(GameStateType.MainMenu);
            }
        }
            [Fact]
        public void SettingsChangedInThePanelAreSavedAndReadBack()
        {
            SettingsData s = SavedData.settings;
            // fullscreen is forced false, so the restore in the finally never puts the shared
            // window into fullscreen.
            SettingsData before = new SettingsData { compatibilityMode = s.compatibilityMode, fullscreen = false, sfxVolume = s.sfxVolume, musicVolume = s.musicVolume };
            try
            {
                TitleTests.OpenTitleMenu();
                TitleTests.Choose("Settings");
                Assert.True(SettingsOpen);
                // The rows run downward from Fullscreen: Down selects the next, Up the one before.
                Row("Old Graphics Card Mode");
                GameHost.Press(Keys.Up);
                Assert.Equal("Fullscreen", Selected);
                GameHost.Press(Keys.Down);
                Assert.Equal("Old Graphics Card Mode", Selected);
                // Right on this row is what makes compatibilityMode read back true after the
                // reload below.
                GameHost.Press(Keys.Right);
                Row("Sound Effects Volume");
                Hold(Keys.Right, 30);
                GameHost.Press(Keys.LeftShift);
                Assert.False(SettingsOpen);
                float sfx = SavedData.settings.sfxVolume;
                // Thirty frames of Right must raise the saved volume by at least 0.1, and it
                // cannot go past 1.
                Assert.InRange(sfx, before.sfxVolume + 0.1f, 1f);
                Assert.Equal(sfx, SoundMgr.MasterSfxVolume);

                // Opened and closed again untouched, the panel keeps the values as they are.
                TitleTests.Choose("Settings");
                GameHost.Press(Keys.LeftShift);
                Assert.Equal(sfx, SavedData.settings.sfxVolume, 3);

                // Emptied in memory first, so the values checked next can only have come from the
                // file.
                SavedData.settings = new SettingsData();
                SavedData.LoadSettings();
                Assert.True(SavedData.settings.compatibilityMode);
                Assert.False(SavedData.settings.fullscreen);
                Assert.Equal(sfx, SavedData.settings.sfxVolume, 3);
            }
            finally
            {
                SavedData.settings = before;
                SavedData.SaveSettings();
            }
        }

        /// <summary>
        /// Builds save file text with one level entry whose first star follows star, King unlocked,
        /// and the given hash.
        /// </summary>
        static string Save(bool star, int hash)
        {
            return "<?xml version=\"1.0\"?><SaveGameData><levelData><LevelEntry><name>introairship</name><locked>false</locked>"
                + "<complete>false</complete><stars><boolean>" + (star ? "true" : "false") + "</boolean><boolean>false</boolean><boolean>false</boolean></stars>"
                + "</LevelEntry></levelData><unlockedCharacters><string>King</string></unlockedCharacters><hash>" + hash + "</hash></SaveGameData>";
        }

        [Fact]
        public void ASaveFromAnEarlierStartIsReadBackAndATamperedOneIsReset()
        {
            string file = Path.Combine(GameHost.SaveFolder, "savegame.sav");
            byte[] kept = File.ReadAllBytes(file);
            try
            {
                // The hash an earlier start wrote: the star, and the character's name halved.
                File.WriteAllText(file, Save(true, 1 + 2338743 / 2));
                SavedData.Load();
                Assert.True(SavedData.IsCharacterUnlocked("King"));
                Assert.Equal(1, SavedData.GetStarCount());

                // Same hash, but the stars no longer match it: the first is false while the second
                // and third are set true.
                File.WriteAllText(file, Save(false, 1 + 2338743 / 2).Replace("<boolean>false</boolean><boolean>false</boolean></stars>", "<boolean>true</boolean><boolean>true</boolean></stars>"));
                SavedData.Load();
                // The rejected save leaves nothing behind: the character is locked, no stars
                // count, and the level is locked again.
                Assert.False(SavedData.IsCharacterUnlocked("King"));
                Assert.Equal(0, SavedData.GetStarCount());
                Assert.True(SavedData.IsLevelLocked("introairship"));
            }
            finally
            {
                // The player's own save bytes are written back and reloaded, so later tests see
                // them unchanged.
                File.WriteAllBytes(file, kept);
                SavedData.Load();
            }
        }
    }
}
