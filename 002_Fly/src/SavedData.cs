/*
 * Keeps the game's single save record and its settings in memory, and persists each as XML in a
 * storage container the user picks. Every Load, Save, LoadSettings and SaveSettings call opens its
 * own container through GetContainer, which blocks until the device selector closes, and disposes
 * it afterwards. Most progress setters change the in-memory SaveGameData and then call Save, so
 * each such change is written at once. Load rejects a file whose stored hash no longer matches its
 * contents. UnlockBasics and IsMultiplayerUnlocked index the Levels lists, so
 * Levels.RefreshLevelInfo must fill them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using System.IO;
using System.Xml.Serialization;

namespace Fly
{
    public static class SavedData
    {
        /// <summary>
        /// Blocks until the user picks a storage device and the container opens; callers must
        /// dispose the returned container. Returns null if the selector is cancelled.
        /// </summary>
        public static StorageContainer GetContainer()
        {
            // The selector is shown for the first player, and WaitOne parks the calling thread
            // until it returns.
            IAsyncResult result = StorageDevice.BeginShowSelector(PlayerIndex.One, null, null);
            result.AsyncWaitHandle.WaitOne();

            StorageDevice device = StorageDevice.EndShowSelector(result);
            if (device == null)
            {
                // The wait handle is closed on this early return, as well as after the container
                // opens.
                result.AsyncWaitHandle.Close();
                return null;
            }
            
            result = device.BeginOpenContainer("StorageCannonBrawl", null, null);
            result.AsyncWaitHandle.WaitOne();

            StorageContainer container = device.EndOpenContainer(result);
            result.AsyncWaitHandle.Close();

            return container;
        }

        /// <summary>
        /// Private and replaced wholesale by Load, so other code reaches progress only through the
        /// methods below.
        /// </summary>
        private static SaveGameData data = new SaveGameData();
        public static SettingsData settings = new SettingsData();

        /// <summary>
        /// Both files live in the one container that GetContainer opens.
        /// </summary>
        private static string filename = "savegame.sav";
        private static string settingsFilename = "settings.sav";

        /// <summary>
        /// If no device is chosen or no save file exists, the in-memory data is left as it was.
        /// </summary>
        public static void Load()
        {
            StorageContainer container = GetContainer();
            if (container == null) return;

            if (!container.FileExists(filename))
            {
                container.Dispose();
                return;
            }

            Stream stream = container.OpenFile(filename, FileMode.Open);
            XmlSerializer serializer = new XmlSerializer(typeof(SaveGameData));

            try
            {
                data = (SaveGameData)serializer.Deserialize(stream);
            }
            catch
            {
                // An unreadable file is treated as an empty save rather than as an error.
                data = new SaveGameData();
            }

            // close and dispose of the stream
            stream.Close();

            // close dispose of the device container
            // requesting the save device
            container.Dispose();

            // A fresh SaveGameData passes this check, since its stored hash and computed sum are
            // both 0. A file holding one unlocked, completed level without stars but a hash of 0
            // computes 7 and is replaced. The replacement exists only in memory until the next
            // Save.
            int oldHash = data.hash;
            int testerHash = SaveGameData.CalculateHash(data);

            if (oldHash != testerHash)
            {
                data = new SaveGameData(); // cheater!
            }
        }
        public static void Save()
        {
            // The hash is updated before the container opens, so it changes in memory even when
            // the selector is cancelled and nothing is written.
            data.hash = SaveGameData.CalculateHash(data);

            StorageContainer container = GetContainer();
            if (container == null) return;

            // open or create the file
            Stream stream = container.OpenFile(filename, FileMode.Create);

            // convert the object to XML data and put
            // it in the stream
            XmlSerializer serializer = new XmlSerializer(
                typeof(SaveGameData));
            serializer.Serialize(stream, data);

            // close and dispose of the stream
            stream.Close();

            // close dispose of the device container
            // requesting the save device
            container.Dispose();
        }


        /// <summary>
        /// Settings carry no hash, so they are written as they are.
        /// </summary>
        public static void SaveSettings()
        {
            StorageContainer container = GetContainer();
            if (container == null) return;

            // open or create the file
            Stream stream = container.OpenFile(settingsFilename, FileMode.Create);

            // convert the object to XML data and put
            // it in the stream
            XmlSerializer serializer = new XmlSerializer(
                typeof(SettingsData));
            serializer.Serialize(stream, settings);

            // close and dispose of the stream
            stream.Close();

            // close dispose of the device container
            // requesting the save device
            container.Dispose();
        }
        /// <summary>
        /// Same flow as Load without the hash check; a missing device or file keeps the current
        /// settings.
        /// </summary>
        public static void LoadSettings()
        {
            StorageContainer container = GetContainer();
            if (container == null) return;

            if (!container.FileExists(settingsFilename))
            {
                container.Dispose();
                return;
            }

            Stream stream = container.OpenFile(settingsFilename, FileMode.Open);
            XmlSerializer serializer = new XmlSerializer(typeof(SettingsData));

            try
            {
                settings = (SettingsData)serializer.Deserialize(stream);
            }
            catch
            {
                settings = new SettingsData();
            }

            // close and dispose of the stream
            stream.Close();

            // close dispose of the device container
            // requesting the save device
            container.Dispose();
        }

        /// <summary>
        /// A level with no save entry counts as locked.
        /// </summary>
        public static bool IsLevelLocked(string p)
        {
            int index = GetLevelEntryIndexFor(p);
            return (index == -1 || data.levelData[index].locked);
        }

        public static bool IsLevelComplete(string p)
        {
            int index = GetLevelEntryIndexFor(p);
            return (index != -1 && data.levelData[index].complete);
        }

        /// <summary>
        /// Adds an entry under the name as given, with locked and complete both false. An existing
        /// entry is left unchanged, yet Save still runs.
        /// </summary>
        public static void SetLevelUnlocked(string n)
        {
            int index = GetLevelEntryIndexFor(n);
            if (index == -1)
            {
                SaveGameData.LevelEntry entry = new SaveGameData.LevelEntry();
                entry.name = n;
                data.levelData.Add(entry);
            }

            Save();
        }

        /// <summary>
        /// Unknown levels are ignored, and nothing is saved for them.
        /// </summary>
        public static void SetLevelComplete(string n)
        {
            int index = GetLevelEntryIndexFor(n);
            if (index != -1)
            {
                data.levelData[index].complete = true;
                Save();
            }
        }

        /// <summary>
        /// Callers name a level by its bare file name or by its path, so both names are reduced to
        /// the file name without folder or extension, then matched exactly.
        /// </summary>
        internal static int GetLevelEntryIndexFor(string p)
        {
            // For example, Content/Levels/forest1.xml and forest1 both become forest1.
            p = Path.GetFileNameWithoutExtension(p);
            for(int i=0; i<data.levelData.Count; ++i)
            {
                if (Path.GetFileNameWithoutExtension(data.levelData[i].name).CompareTo(p) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Returns the stored list itself, so changes a caller makes alter the save data and its
        /// hash sum.
        /// </summary>
        internal static List<string> GetSlotKeysUnlockedForMultiplayer()
        {
            return data.slotsUnlockedForMultiplayer;
        }

        /// <summary>
        /// Returns true only when the name was newly added, which is also the only case that saves.
        /// </summary>
        internal static bool SetSlotUnlockedForMultiplayer(string name)
        {
            if (!data.slotsUnlockedForMultiplayer.Contains(name))
            {
                data.slotsUnlockedForMultiplayer.Add(name);
                Save();
                return true;
            }
            return false;
        }

        internal static void IncrementMultiplayerPlaythroughCount()
        {
            data.multiplayerPlaythroughCount++;
            Save();
        }

        internal static int GetMulitplayerPlaythoughCount()
        {
            return data.multiplayerPlaythroughCount;
        }

        /// <summary>
        /// New stars replace the old ones only if there are at least as many. For example, old
        /// {true, false, true} and new {false, true, true} tie at 2 and replace, while new {true,
        /// false, false} keeps the old. The caller's array is stored as is, and Save runs even when
        /// the level has no entry.
        /// </summary>
        internal static void SetStarsFor(string n, bool[] stars)
        {
            int numStars = 0;
            for(int i=0; i<stars.Length; ++i)
            {
                numStars += (stars[i]) ? 1 : 0;
            }

            int index = GetLevelEntryIndexFor(n);
            if(index != -1)
            {
                bool[] oldStars = data.levelData[index].stars;
                int num = 0;
                for(int i=0; i<oldStars.Length; ++i)
                {
                    num += (oldStars[i]) ? 1 : 0;
                }

                if (numStars >= num)
                {
                    data.levelData[index].stars = stars;
                }
            }

            Save();
        }

        /// <summary>
        /// Returns the stored array itself, or a fresh all-false array of three for an unknown
        /// level.
        /// </summary>
        internal static bool[] GetNumStarsFor(string p)
        {
            int index = GetLevelEntryIndexFor(p);
            if (index != -1)
            {
                return data.levelData[index].stars;
            }

            return new bool[3];
        }

        /// <summary>
        /// Unlocked characters and skill entries survive, and nothing is written until the next
        /// Save call.
        /// </summary>
        internal static void ClearAll()
        {
            data.levelData.Clear();
            data.multiplayerPlaythroughCount = 0;
            data.slotsUnlockedForMultiplayer.Clear();
        }

        internal static int GetNumCharactersUnlocked()
        {
            return data.unlockedCharacters.Count;
        }

        /// <summary>
        /// Requires an exact, case-sensitive match.
        /// </summary>
        internal static bool IsCharacterUnlocked(string name)
        {
            for(int i=0; i<data.unlockedCharacters.Count; ++i)
            {
                if (name == data.unlockedCharacters[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Save runs even when the character was already unlocked.
        /// </summary>
        internal static void SetCharacterUnlocked(string p)
        {
            if(!IsCharacterUnlocked(p))
            {
                data.unlockedCharacters.Add(p);
            }
            Save();
        }

        /// <summary>
        /// An entry matches only on both character name and player index, and if several match, the
        /// last one is used. A missing entry is added in memory without saving, so the next Save
        /// writes it.
        /// </summary>
        internal static Skilltree GetSkilltreeFor(int playerIndex, string characterName)
        {
            SaveGameData.SkillEntry found = null;

            for (int i = 0; i < data.characterSkills.Count; ++i)
            {
                if (data.characterSkills[i].characterName == characterName 
                    && playerIndex == data.characterSkills[i].index)
                {
                    found = data.characterSkills[i];
                }
            }

            if (found == null)
            {
                found = new SaveGameData.SkillEntry();
                found.index = playerIndex;
                found.characterName = characterName;
                data.characterSkills.Add(found);
            }

            Skilltree tree = new Skilltree(found, Structure.PlayerMap[playerIndex]);

            return tree;
        }

        /// <summary>
        /// Counts only the first three flags of each level.
        /// </summary>
        internal static int GetStarCount()
        {
            int total = 0;

            for (int i = 0; i < data.levelData.Count; ++i)
            {
                for (int k = 0; k < 3; ++k)
                {
                    if (data.levelData[i].stars[k])
                    {
                        total++;
                    }
                }
            }

            return total;
        }

        /// <summary>
        /// Needs at least one single-player and two multiplayer level infos. Each setter saves on
        /// its own, so this can write the file up to 15 times: three level unlocks, four characters
        /// and eight slots.
        /// </summary>
        internal static void UnlockBasics()
        {
            SetLevelUnlocked(Levels.levelInfos[0].filename);

            SetCharacterUnlocked("Princess");
            SetCharacterUnlocked("Prince");
            SetCharacterUnlocked("Minion");
            SetCharacterUnlocked("King");

            SetLevelUnlocked(Levels.multiplayerLevelInfos[0].filename);
            SetLevelUnlocked(Levels.multiplayerLevelInfos[1].filename);

            SetSlotUnlockedForMultiplayer("Mining Camp");
            SetSlotUnlockedForMultiplayer("Cannon Tower");
            SetSlotUnlockedForMultiplayer("Shield Tower");
            SetSlotUnlockedForMultiplayer("Demolisher Camp");
            SetSlotUnlockedForMultiplayer("Missile Tower");
            SetSlotUnlockedForMultiplayer("Laser Tower");
            SetSlotUnlockedForMultiplayer("Bank");
            SetSlotUnlockedForMultiplayer("Reload Balloon");
        }

        /// <summary>
        /// True once the level at index 6 of levelInfos has a save entry that is not locked.
        /// </summary>
        internal static bool IsMultiplayerUnlocked()
        {
            return !IsLevelLocked(Levels.levelInfos[6].filename);
        }
    }
}
