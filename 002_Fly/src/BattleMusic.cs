/*
 * Builds layered battle music whose layers fade in and out with the state of both players' bases.
 * LoadAllMusic must run first: it scans the Music content folder, loads every compiled sound and
 * groups files into MusicTrack entries keyed by name with any "_red"/"_blue" suffix removed, so a
 * shared layer has one looping instance and a per-player layer has one per side. Start plays every
 * instance at volume zero, and each Update turns layer flags on or off from the players'
 * structures and levels and then fades every instance toward full or silent. StopWithFade clears
 * all flags and halts the structure checks while Update keeps fading, whereas Stop halts playback
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Audio;

namespace Fly
{
    class BattleMusic
    {

        public static void LoadAllMusic()
        {
			DirectoryInfo d = new DirectoryInfo(TSContentMgr.content.RootDirectory + "/Music");
			if (!d.Exists)
				throw new DirectoryNotFoundException();
			// The pattern matches any extension beginning with ".xnb", searched through all
			// subfolders of Music.
			FileInfo[] Files = d.GetFiles("*.xnb*", SearchOption.AllDirectories);
			for (int i = 0; i < Files.Length; i++)
			{


                // "category/soundname", no .xnb
				string category = Files[i].Directory.Name;
				// Assumes the full path contains the Content folder; if it does not, idx is -1 and only
				// the first eight characters are removed, giving a wrong asset name.
				int idx = Files[i].FullName.IndexOf("Content" + Path.DirectorySeparatorChar);
				StringBuilder sb = new StringBuilder(512);
				sb.Append(Files[i].FullName);
				// Turns the full path into a content-relative asset name, e.g.
				// ".../Content/Music/battle/mp_cannon_red.xnb" becomes
				// "Music/battle/mp_cannon_red.xnb", and the next line drops the extension.
				sb.Remove(0, idx + ("Content" + Path.DirectorySeparatorChar).Length);
				sb.Replace(".xnb", "");
                SoundEffect s = TSContentMgr.LoadSoundEffect(sb.ToString());
                // A sound that fails to load gets no entry at all, so SetFade on its name later
                // does nothing.
                if (s == null)
                    continue;

                MusicTrack entry = null;
                string a = Files[i].Name.Replace(".xnb", "");
                // Strips the side suffix so both sides share a key, e.g. "mp_cannon_red" and
                // "mp_cannon_blue" both become "mp_cannon".
                string b = a.Replace("_red", "").Replace("_blue", "");
                // Whichever side's file is found first creates the entry with the default two-slot
                // arrays; the second file fills the other slot.
                if (!musicMap.TryGetValue(b, out entry))
                {
                    entry = new MusicTrack();
                    musicMap.Add(b, entry);
                }

                entry.keyName = b;

                // A name with neither "red" nor "blue" replaces the two-slot arrays with one-slot
                // arrays, so the layer exists only at index 0 and must be driven with id 0.
                if (!a.Contains("red") && !a.Contains("blue"))
                {
                    entry.actualName = new string[1];
                    entry.actualName[0] = b;
                    entry.enabled = new bool[1];
                    entry.track = new SoundEffectInstance[1];
                    entry.track[0] = s.CreateInstance();
                    entry.track[0].IsLooped = true;
                }
                else
                {
                    // Red or blue player version.
                    int idx2 = 0;
                    // Slot 1 is red and slot 0 blue; because SetFade passes the player ID as the
                    // slot, player 0 drives the blue file and player 1 the red one.
                    if (a.Contains("_red"))
                        idx2 = 1;

                    entry.actualName[idx2] = a;
                    entry.track[idx2] = s.CreateInstance();
                    entry.track[idx2].IsLooped = true;
                }
            }
        }

        /// <summary>
        /// Keyed by the suffix-free name used in every SetFade call.
        /// </summary>
        static Dictionary<string, MusicTrack> musicMap = new Dictionary<string, MusicTrack>();

        /// <summary>
        /// Only gates the structure-driven flag changes in Update; fading runs whether or not this
        /// is set.
        /// </summary>
        static bool started = false;

        /// <summary>
        /// Read by MusicTrack.Update: Mute forces volume zero, and masterVolume scales every faded
        /// volume.
        /// </summary>
        public static bool Mute = false;
        public static float masterVolume = 1.0f;

        /// <summary>
        /// Instances restart silent, so a layer is heard only once Update fades it in for a set
        /// flag.
        /// </summary>
        public static void Start()
        {
            started = true;
            foreach (KeyValuePair<string, MusicTrack> kvp in musicMap)
            {
                kvp.Value.Start();
            }
        }

        public static void Stop()
        {
            started = false;
            foreach (KeyValuePair<string, MusicTrack> kvp in musicMap)
            {
                kvp.Value.Stop();
            }
        }

        /// <summary>
        /// Unknown names are ignored; id must be 0 for a one-slot layer and 0 or 1 for a per-player
        /// one.
        /// </summary>
        public static void SetFade(string name, int id, bool value)
        {
            MusicTrack track = null;
            if (musicMap.TryGetValue(name, out track))
            {
                track.enabled[id] = value;
            }
        }

        /// <summary>
        /// Each of the five structure layers plays for this player only while that structure exists
        /// and is fully built. The level layers are only switched on here and are cleared only by
        /// StopWithFade. Returns the highest Structure.Level among the player's structures, or 0
        /// with none.
        /// </summary>
        private static int UpdatePlayerSpecific(Player p)
        {
            if (p.GetStructure(Structure.Key.Outpost) != null && p.GetStructure(Structure.Key.Outpost).FullyBuilt)
            {
                SetFade("mp_balloon", p.ID, true);
            }
            else
            {
                SetFade("mp_balloon", p.ID, false);
            }

            if (p.GetStructure(Structure.Key.CannonTower) != null && p.GetStructure(Structure.Key.CannonTower).FullyBuilt)
            {
                SetFade("mp_cannon", p.ID, true);
            }
            else
            {
                SetFade("mp_cannon", p.ID, false);
            }

            if (p.GetStructure(Structure.Key.ShieldTower) != null && p.GetStructure(Structure.Key.ShieldTower).FullyBuilt)
            {
                SetFade("mp_shield", p.ID, true);
            }
            else
            {
                SetFade("mp_shield", p.ID, false);
            }

            if (p.GetStructure(Structure.Key.LaserTower) != null && p.GetStructure(Structure.Key.LaserTower).FullyBuilt)
            {
                SetFade("mp_laser", p.ID, true);
            }
            else
            {
                SetFade("mp_laser", p.ID, false);
            }

            if (p.GetStructure(Structure.Key.MineCamp) != null && p.GetStructure(Structure.Key.MineCamp).FullyBuilt)
            {
                SetFade("mp_gold", p.ID, true);
            }
            else
            {
                SetFade("mp_gold", p.ID, false);
            }

            // For structures at levels 0, 2 and 1 the loop ends with topLevel 2, enabling both
            // mp_level_2 and mp_level_3.
            int topLevel = 0;
            for (int i = 0; i < p.Structures.Count; i++)
            {
                if (((p.Structures[i]) as Structure).Level > topLevel)
                    topLevel = ((p.Structures[i]) as Structure).Level;
            }

            if (topLevel >= 1)
            {
                SetFade("mp_level_2", p.ID, true);
            }

            if (topLevel >= 2)
            {
                SetFade("mp_level_3", p.ID, true);
            }

            return topLevel;
        }

        public static void Update(float delta)
        {
            if (started)
            {
                // Assumes exactly two players at PlayerMap indices 0 and 1.
                int topLevelP1 = UpdatePlayerSpecific(Structure.PlayerMap[0]);
                int topLevelP2 = UpdatePlayerSpecific(Structure.PlayerMap[1]);

                // The base level layer stays on for the whole battle.
                SetFade("mp_level_1", 0, true);

                /*
                 * "any": either player has reached the level
                 * "both": both players have reached the level
                 */

                bool noTier2 = (topLevelP1 >= 1 || (topLevelP2 >= 1));
                // With top levels 1 and 0, the "_any" level-2 layer plays while the "_both" one
                // below stays off until the second player also reaches level 1.
                SetFade("mp_level_2_any", 0, noTier2);

                bool noTier3 = (topLevelP1 >= 2 || (topLevelP2 >= 2));
                SetFade("mp_level_3_any", 0, noTier3);

                bool tier2 = ((topLevelP1 >= 1) && (topLevelP2 >= 1));
                SetFade("mp_level_2_both", 0, tier2);

                bool tier3 = ((topLevelP1 >= 2) && (topLevelP2 >= 2));
                SetFade("mp_level_3_both", 0, tier3);
            }


            // Runs every call, even after StopWithFade, so cleared layers still fade out instead
            // of cutting off.
            foreach (KeyValuePair<string, MusicTrack> kvp in musicMap)
            {
                kvp.Value.Update(delta, masterVolume);
            }
        }

        /// <summary>
        /// Holds the one or two looping instances of a layer; actualName, track and enabled are
        /// parallel arrays indexed by slot.
        /// </summary>
        class MusicTrack
        {
            public string[] actualName = new string[2];
            public string keyName;

            public SoundEffectInstance[] track = new SoundEffectInstance[2];
            public bool[] enabled = new bool[2];

            /// <summary>
            /// Moves each slot's volume one full unit per second toward on or off. With
            /// masterVolume 0.5, current volume 0.25 and delta 0.1, an enabled slot goes from 0.5
            /// to 0.6 and its volume becomes 0.3.
            /// </summary>
            public void Update(float delta, float masterVolume)
            {
                for (int i = 0; i < track.Length; i++)
                {
                    // The fade starts from the current volume, which already includes
                    // masterVolume, so it is taken back out first.
                    float fadeRate = masterVolume > 0 ? track[i].Volume / masterVolume : 0;
                    if (enabled[i])
                    {
                        fadeRate += delta;
                        // Writes a debug line each frame for every slot that is switched on.
                        DebugDraw.DrawText("TRACK ON: " + actualName[i], Color.White);
                    }
                    else
                    {
                        fadeRate -= delta;
                    }

                    // Clamping to 0..1 means a layer goes from silent to full in at most one
                    // second.
                    fadeRate = MoreMath.Clamp(fadeRate, 0.0f, 1.0f);
                    // Since the next fade is derived from the current volume, muting also resets
                    // fade progress, and after unmuting enabled layers fade back in from zero.
                    if(!Mute)
                        track[i].Volume = fadeRate * masterVolume;
                    else
                        track[i].Volume = 0.0f;
                }
            }

            public void Start()
            {
                for (int i = 0; i < track.Length; i++)
                {
                    // Starting silent lets Update fade each layer in smoothly instead of starting
                    // it at full volume.
                    track[i].Volume = 0.0f;
                    track[i].Play();
                }
            }

            public void Stop() 
            {
                for (int i = 0; i < track.Length; i++)
                {
                    track[i].Stop();
                }
            }
        }

        /// <summary>
        /// Instances keep playing; Update lowers them to silence within a second but does not stop
        /// them.
        /// </summary>
        internal static void StopWithFade()
        {
            started = false;
            foreach (KeyValuePair<string, MusicTrack> kvp in musicMap)
            {
                for (int i = 0; i < kvp.Value.enabled.Length; i++)
                {
                    kvp.Value.enabled[i] = false;
                }
            }
        }
    }
}
