/*
 * Holds all persistent progress that SavedData serialises as XML, plus a stored sum used to detect
 * edited files. CalculateHash folds level flags, unlocked slot and character names, enabled skills
 * and the playthrough count into one int. SavedData stores that sum in hash before saving and
 * compares it again on load.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Fly
{
    public class SaveGameData
    {
        public class LevelEntry
        {
            public string name = "";
            public bool locked = false;
            public bool complete = false;

            /// <summary>
            /// Three star flags per level by default.
            /// </summary>
            public bool[] stars = new bool[3];
        }

        public class SkillEntry
        {
            public string characterName;
            public int index;   // player index
            public bool[] skillEnabled = new bool[Skilltree.SkillsPerCategory * 3];
        }

        public List<LevelEntry> levelData = new List<LevelEntry>();
        public List<string> slotsUnlockedForMultiplayer = new List<string>();
        public int multiplayerPlaythroughCount;
        public List<string> unlockedCharacters = new List<string>();

        public List<SkillEntry> characterSkills = new List<SkillEntry>();

        /// <summary>
        /// Set from CalculateHash just before each save; a loaded file whose value differs from a
        /// fresh calculation is discarded.
        /// </summary>
        public int hash;

        /// <summary>
        /// For example, a locked, completed level with two stars adds 13 + 7 + 2 = 22, and each
        /// enabled skill adds 2. Level names, skill entry names and player indices do not enter the
        /// sum.
        /// </summary>
        public static int CalculateHash(SaveGameData data)
        {
            int sum = 0;
            for (int i = 0; i < data.levelData.Count; ++i)
            {
                if (data.levelData[i].locked)
                {
                    sum += 13;
                }
                if (data.levelData[i].complete)
                {
                    sum += 7;
                }

                sum += (data.levelData[i].stars[0]) ? 1 : 0;
                sum += (data.levelData[i].stars[1]) ? 1 : 0;
                sum += (data.levelData[i].stars[2]) ? 1 : 0;
            }

            for (int i = 0; i < data.slotsUnlockedForMultiplayer.Count; ++i)
            {
                // String.GetHashCode differs from one run of the program to the next, so names
                // are hashed here. Halving reduces overflow; any wrap is unchecked.
                sum += StringHash(data.slotsUnlockedForMultiplayer[i]) / 2;
            }

            for (int i = 0; i < data.unlockedCharacters.Count; ++i)
            {
                sum += StringHash(data.unlockedCharacters[i]) / 2;
            }

            for (int j = 0; j < data.characterSkills.Count; ++j)
            {
                for (int i = 0; i < data.characterSkills[j].skillEnabled.Length; ++i)
                {
                    sum += (data.characterSkills[j].skillEnabled[i]) ? 2 : 0;
                }
            }

            sum += data.multiplayerPlaythroughCount;

            return sum;
        }

        /// <summary>
        /// Multiplies by 31 and adds each character code, so the result is stable across runs. For
        /// example, ab gives 97 * 31 + 98 = 3105, which the caller halves to 1552.
        /// </summary>
        static int StringHash(string s)
        {
            int h = 0;
            foreach (char c in s)
                h = h * 31 + c;
            return h;
        }
    }
}
