/*
 * Round-trips the settings file and the progress file through SavedData and the save folder. Each
 * write is checked to have created its file, and the in-memory copy is emptied before loading, so
 * the values checked must have come back from disk.
 */
using System.IO;
using Xunit;

namespace Fly.Tests
{
    /// <summary>SavedData's files, through the Storage replacement (stubs/Storage.cs).</summary>
    [Collection("Game")]
    public class SavedDataTests
    {
        [Fact]
        public void SettingsAndProgressAreWrittenToTheContainerAndReadBack()
        {
            SettingsData before = SavedData.settings;
            try
            {
                SavedData.settings = new SettingsData { sfxVolume = 0.3f, musicVolume = 0.2f, compatibilityMode = true, fullscreen = false };
                SavedData.SaveSettings();
                Assert.True(File.Exists(Path.Combine(GameHost.SaveFolder, "settings.sav")));
                SavedData.settings = new SettingsData();
                SavedData.LoadSettings();
                Assert.Equal(0.3f, SavedData.settings.sfxVolume);
                Assert.Equal(0.2f, SavedData.settings.musicVolume);
                Assert.True(SavedData.settings.compatibilityMode);
            }
            finally
            {
                SavedData.settings = before;
                SavedData.SaveSettings();
            }

            SavedData.SetLevelUnlocked("storagecheck");
            SavedData.SetStarsFor("storagecheck", new bool[] { true, false, true });
            Assert.True(File.Exists(Path.Combine(GameHost.SaveFolder, "savegame.sav")));
            // ClearAll drops the progress in memory; the level reading locked here shows that it
            // is the Load below that restores it.
            SavedData.ClearAll();
            Assert.True(SavedData.IsLevelLocked("storagecheck"));
            SavedData.Load();
            Assert.False(SavedData.IsLevelLocked("storagecheck"));
            Assert.Equal(new bool[] { true, false, true }, SavedData.GetNumStarsFor("storagecheck"));
        }
    }
}
