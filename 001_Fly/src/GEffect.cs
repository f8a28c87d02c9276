/*
 * Pools particle effects. An effect file names particle-system definitions, each backed by a
 * PSEntry pool of ParticleSystem instances, and a static array of 1000 GEffect objects keeps its
 * live effects in slots [0, numUsed). LoadEffectDef parses and caches a definition, and
 * LoadEffectFromFile claims the next slot and borrows one system per definition from the pools.
 * UpdateAll advances the live effects each frame, honoring per-system start delays and the time
 * scale. Callers position, start and style an effect through setters that fan out to its systems
 * and then call Release or Dispose. Once no particles remain, UpdateAll returns the systems to
 * their pools and swaps the effect out of the live range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    public class GEffect
    {
        /// <summary>
        /// The parsed form of one effect file: the psCache keys of its particle systems in file
        /// order, and the pool size from cacheHint, which is 10 when absent.
        /// </summary>
        public class EffectDef
        {
            public List<string> particleSystems = new List<string>();
            public int cacheCapacity = 10;
            public EffectDef()
            {
            }
        }
        /// <summary>
        /// A fixed pool of ParticleSystem instances built from one PSSettings. Each instance's ID
        /// is its slot index, and inUseArray marks which slots are lent out.
        /// </summary>
        private class PSEntry
        {
            private string definitionName;
            private ParticleSystem[] systemCache;
            private bool[] inUseArray;
            private PSSettings settings;

            public PSEntry(string defname, PSSettings s)
            {
                definitionName = defname;
                settings = s;
            }

            /// <summary>
            /// Allocates fresh arrays of cacheCapacity slots and builds every system up front, all
            /// marked free, so later requests only hand them out.
            /// </summary>
            public void PreLoad(int cacheCapacity)
            {
                systemCache = new ParticleSystem[cacheCapacity];
                inUseArray = new bool[cacheCapacity];

                for (int i = 0; i < systemCache.Length; ++i)
                {
                    if (systemCache[i] == null)
                    {
                        systemCache[i] = new ParticleSystem(settings);
                        systemCache[i].ID = i;
                    }

                    inUseArray[i] = false;
                }
            }
            /// <summary>
            /// Hands out the first free slot and builds its system on first use; without PreLoad
            /// the pool defaults to 10 slots. Returns null once every slot is lent out, so callers
            /// must accept a null system.
            /// </summary>
            public ParticleSystem RequestParticleSystem()
            {
                if (systemCache == null)
                {
                    systemCache = new ParticleSystem[10];
                    inUseArray = new bool[10];
                }

                for (int i = 0; i < systemCache.Length; ++i)
                {
                    if (inUseArray[i] == false)
                    {
                        // Construct a new particle system for this entry in the cache if ones not there.
                        if (systemCache[i] == null)
                        {
                            systemCache[i] = new ParticleSystem(settings);
                            systemCache[i].ID = i;
                        }

                        // Set some extra variables.
                        systemCache[i].emitRateMod = 1.0f;
                        systemCache[i].Color = Color.White;
                        systemCache[i].Scale = Vector2.One;

                        // The slot is marked taken before returning, so the next request cannot
                        // hand out the same instance.
                        inUseArray[i] = true;
                        return systemCache[i];
                    }
                }

                return null;
            }

            /// <summary>
            /// Finds the slot by ps.ID, so ps must come from this entry's pool. It is hidden and
            /// stopped here so the next borrower gets a stopped system.
            /// </summary>
            public void ReleaseParticleSystem(ParticleSystem ps)
            {
                ps.Hide();
                ps.Stop();
                inUseArray[ps.ID] = false;
            }

            public void HotUpdate(ContentManager c)
            {

            }
            
        }

        /// <summary>
        /// Slots at or past numUsed keep recycled GEffect objects, which LoadEffectFromFile reuses
        /// instead of allocating. More than 1000 live effects would run past the array.
        /// </summary>
        static GEffect[] effects = new GEffect[1000];   // static array that holds all of our effects.
        static int numUsed = 0;     // How many effects are currently being used.

        private int numSystems;     // Number of particle system pointers in our array.

        /// <summary>
        /// offsets, systems and delays share one index per particle system and hold 10 entries
        /// each, which caps an effect at 10 systems.
        /// </summary>
        Vector2[] offsets = new Vector2[10];    // Offsets of our particle systems from our position.
        ParticleSystem[] systems = new ParticleSystem[10];  // Array that holds our particle systems.
        /// <summary>
        /// The time left before each system starts updating, counted down by the unscaled delta
        /// passed to UpdateAll.
        /// </summary>
        float[] delays = new float[10];

        /// <summary>
        /// Cleared by Release. UpdateAll only recycles effects whose flag is false.
        /// </summary>
        bool inUse;                             // Whether or not we're in use.

        Vector2 position;                       // Our position in the world.

        /// <summary>
        /// Multiplies delta for particle updates only; start delays ignore it.
        /// </summary>
        float timeMod = 1.0f;

        /// <summary>
        /// Set by Start and cleared by Stop; it is read through IsStarted.
        /// </summary>
        bool started = false;

        /// <summary>
        /// Pools keyed by particle-system name followed directly by the effect file path. Every
        /// effect that uses that definition shares the pool.
        /// </summary>
        static Dictionary<string, PSEntry> psCache = new Dictionary<string, PSEntry>();


        // Static lookup that is used for quick lookup of all the particle systems needed for a particular effect.
        static Dictionary<string, EffectDef> effectMap = new Dictionary<string, EffectDef>();

        /// <summary>
        /// Supplies the tiny depth jitter used by the Z setter.
        /// </summary>
        static Random rand = new Random();

        public static void HotUpdate(ContentManager content)
        {
            foreach (var entry in psCache)
            {
                entry.Value.HotUpdate(content);
            }
        }

        /// <summary>
        /// Scales delta by timeMod, so with timeMod 0.5 a step of 0.016 advances the system by
        /// 0.008. Empty slots are skipped.
        /// </summary>
        public void UpdateParticleSystem(int j, float delta)
        {
            if (systems[j] != null)
            {
                systems[j].Update(delta * timeMod);
            }
        }

        /// <summary>
        /// Runs once per frame over the live range. For each effect it counts down every start
        /// delay, updates the systems whose delay has expired and totals their Active counts. A
        /// released effect is then recycled if that total is zero and no delay is still pending.
        /// </summary>
        public static void UpdateAll(float delta)
        {
            for (int i = 0; i < numUsed; ++i)
            {
                int totalSystems = 0;
                bool allGood = true;
                // Update all the particle systems for our current effect
                for (int j = 0; j < effects[i].numSystems; ++j)
                {
                    // Delays keep counting down past zero. A system starts on the first call where
                    // its delay reaches zero or less.
                    effects[i].delays[j] -= delta;
                    if (effects[i].systems[j] != null && effects[i].delays[j] <= 0.0f)
                    {
                        effects[i].UpdateParticleSystem(j, delta);
                        // Count the number of active systems.
                        totalSystems += effects[i].systems[j].Active;
                    }

                    if (effects[i].delays[j] > 0.0f)
                    {
                        allGood = false;
                    }
                }

                // If we don't have any systems that are active, release our effect.
                if (!effects[i].inUse)
                {
                    // Both conditions are required, so a released effect whose delayed systems
                    // have not yet begun stays alive until they run and die out.
                    if (totalSystems == 0 && allGood)
                    {
                        GEffect removedEffect = effects[i];
                        for (int j = 0; j < removedEffect.numSystems; ++j)
                        {
                            if (removedEffect.systems[j] != null)
                            {
                                var entryCacheID = removedEffect.systems[j].entryCacheID;
                                // entryCacheID, set when the system was borrowed, names the pool
                                // that owns it.
                                psCache[entryCacheID].ReleaseParticleSystem(removedEffect.systems[j]);
                            }
                        }

                        // Do a swap and replace the effect we released with one that's still in use.
                        effects[i] = effects[numUsed - 1];
                        // The released object is parked just past the live range so
                        // LoadEffectFromFile can reuse it. The loop then moves to i + 1, so the
                        // effect swapped into slot i is not updated until the next call.
                        effects[numUsed - 1] = removedEffect;

                        // Lower the number of used effects.
                        --numUsed;
                    }                    
                }
            }
        }

        /// <summary>
        /// Returns the cached definition for path p, or parses the file. Each line is a command
        /// followed by a space-separated argument, and each new line registers a pool in psCache
        /// the first time its key appears, with PSSettings read from the reader after that line. A
        /// new or cacheHint line needs an argument after its space.
        /// </summary>
        public static EffectDef LoadEffectDef(string p)
        {
            EffectDef effDef = null;

            if (effectMap.TryGetValue(p, out effDef) == false)
            {
                effDef = new EffectDef();
                FileStream fs = new FileStream(p, FileMode.Open);
                StreamReader sr = new StreamReader(fs);
                string line;

                while ((line = sr.ReadLine()) != null)
                {
                    // Tabs are removed so indented lines still split into command and argument on
                    // single spaces. A blank line gives one empty token and matches nothing.
                    line = line.Replace("\t", "");
                    string[] sections = line.Split(' ');
                    if (sections[0] == "cacheHint")
                    {
                        // This value is later used by PreLoadEffectDefs as the pool size.
                        effDef.cacheCapacity = int.Parse(sections[1]);
                    }
                    else if(sections[0] == "new")
                    {
                        // The key joins the system name directly to the effect path, so new smoke
                        // in fx/fire.fx becomes smokefx/fire.fx, and equal names in different
                        // files get separate pools.
                        var psFilename = sections[1] + p;
                        effDef.particleSystems.Add(psFilename);

                        // Store off the definition of the particle system for later spawning.
                        PSEntry psCacheEntry = null;
                        if (psCache.TryGetValue(psFilename, out psCacheEntry) == false)
                        {
                            PSSettings settings = new PSSettings();
                            // ReadFrom consumes from the same reader, so whatever it reads is gone
                            // before the loop resumes. It runs only for a key not yet in psCache.
                            settings.ReadFrom(sr);
                            psCacheEntry = new PSEntry(psFilename, settings);
                            psCache.Add(psFilename, psCacheEntry);
                        }
                        else
                        {
                            psCacheEntry = psCache[psFilename];
                        }
                    }
                }
                // Once stored, later calls with the same path string return this definition
                // without reopening the file.
                effectMap.Add(p, effDef);

                sr.Close();
                sr.Dispose();
                fs.Close();
                fs.Dispose();
            }

            return effDef;
        }

        /// <summary>
        /// Claims slot numUsed of the static array, reusing any object parked there, resets it, and
        /// borrows one system per entry of the definition from its pool. Start is not called here.
        /// </summary>
        public static GEffect LoadEffectFromFile(string p, ContentManager content)
        {
            // If we have no memory allocated at the current index,
            if (effects[numUsed] == null)
            {
                // Create a new GEffect
                effects[numUsed] = new GEffect();
            }

            // Obtain the effect at our current index.
            GEffect eff = effects[numUsed];

            // A reused object carries values from its previous use, so the in-use flag, system
            // count, offsets, delays and time scale are reset here.
            eff.inUse = true;

            // No particle systems currently.
            eff.numSystems = 0;

            for (int i = 0; i < eff.offsets.Length; ++i)
            {
                eff.offsets[i] = Vector2.Zero;
            }

            // Set all our delays to zero.
            eff.SetAllDelays(0.0f);   
            eff.timeMod = 1.0f;

            // Get a reference to our description object.
            EffectDef effDef = LoadEffectDef(p);
            for (int i = 0; i < effDef.particleSystems.Count; ++i)
            {
                var psName = effDef.particleSystems[i];
                // The key is present because LoadEffectDef added it while parsing, and psCache
                // entries are never removed.
                PSEntry entry = psCache[psName];

                ParticleSystem ps = entry.RequestParticleSystem();
                if (ps != null)
                {
                    ps.entryCacheID = psName;   // Use the name of the definition because it's unique.
                }
                // A null system from an exhausted pool is still added, so it counts toward
                // NumSystems, and the per-system loops skip it.
                eff.AddParticleSystem(ps);                
            }

            // With a null ContentManager, textures stay unset; the GraphicsDevice overload of
            // RefreshTextures can load them from files instead.
            if (content != null)
            {
                eff.RefreshTextures(content);
            }
            
            // Incremented last, so the slot joins the live range only once it is fully set up.
            numUsed++;

            return eff;
        }


        // Strips the extension and everything up to the content folder from a file name.
        public static string CleanFilenameForGameUse(string name)
        {
            // Names without any dot are returned unchanged. The cut happens at the first dot, so
            // C:\Game\Content\fx\spark.png becomes fx\spark; only the backslash form Content\ is
            // recognized.
            if (name.IndexOf('.') != -1)
            {
                name = name.Substring(0, name.IndexOf('.'));
                int index = name.IndexOf("Content\\");
                if (index != -1)
                {
                    int startIndex = index + "Content\\".Length;
                    name = name.Substring(startIndex, name.Length - startIndex);
                }
            }

            return name;
        }

        // Referesh the textures of our particle systems so we have the correct references.
        private void RefreshTextures(ContentManager content)
        {
            for (int i = 0; i < NumSystems; ++i)
            {
                // Only systems with no texture are loaded. The Sprite constructor resolves the
                // cleaned name through the sprite-sheet lookup first and TextureMgr second.
                if (systems[i] != null && systems[i].Settings.textureReference == null)
                {
                    // Look for the name in the name lookup.
                    string name = CleanFilenameForGameUse(systems[i].Settings.textureName);
                    systems[i].Settings.textureReference = new Sprite(name, content);                    
                }
            }
        }

        /// <summary>
        /// With a contentDir, drops everything through Content\ and rebuilds the path under
        /// contentDir: D:\a\Content\fx\s.png with E:\p\ gives E:\p\Content\fx\s.png. No separator
        /// is inserted, so contentDir must end with one. A null contentDir returns name unchanged.
        /// </summary>
        public static string GetFullPathForFile(string name, string contentDir)
        {
            if (contentDir != null)
            {
                int index = name.IndexOf("Content\\");
                if (index != -1)
                {
                    int startIndex = index + "Content\\".Length;
                    name = name.Substring(startIndex, name.Length - startIndex);
                }
                name = contentDir + "Content\\" + name;
            }
            return name;
        }

        /// <summary>
        /// Loads missing textures straight from disk at the rebuilt path rather than through a
        /// ContentManager. A missing file makes the FileStream constructor throw.
        /// </summary>
        public void RefreshTextures(GraphicsDevice graphicsDevice, string contentDir)
        {
            for (int i = 0; i < NumSystems; ++i)
            {
                if (systems[i] != null && systems[i].Settings.textureReference == null)
                {
                    string name = GetFullPathForFile(systems[i].Settings.textureName, contentDir);
                    FileStream fs = new FileStream(name, FileMode.Open, FileAccess.Read);
                    systems[i].Settings.textureReference = new Sprite(Texture2D.FromStream(graphicsDevice, fs));
                    fs.Close();
                    fs.Dispose();
                }
            }
        }

        public int NumSystems
        {
            get
            {
                return numSystems;
            }
        }

        /// <summary>
        /// Appends after the last live slot; an eleventh system throws IndexOutOfRangeException.
        /// </summary>
        public void AddParticleSystem(ParticleSystem ps)
        {
            systems[numSystems++] = ps;
        }

        /// <summary>
        /// Covers all 10 slots, not just the live ones.
        /// </summary>
        public void SetAllDelays(float d)
        {
            for (int i = 0; i < delays.Length; ++i)
            {
                delays[i] = d;
            }
        }
        /// <summary>
        /// A delay d makes system i wait until UpdateAll has counted d of unscaled delta before its
        /// first update.
        /// </summary>
        public void SetDelayFor(int i, float delay)
        {
            delays[i] = delay;
        }

        /// <summary>
        /// Setting pushes value plus each offset to the systems, so an offset stored by SetOffset
        /// only applies at the next Position assignment.
        /// </summary>
        public Vector2 Position
        {
            get
            {
                return position;
            }
            set
            {
                position = value;

                for (int i = 0; i < numSystems; ++i)
                {
                    if (systems[i] != null)
                    {
                        systems[i].Position = value + offsets[i];
                    }
                }
            }
        }

        /// <summary>
        /// Each system gets value plus ZMod/1000 plus jitter below 0.00001, clamped to [0, 1];
        /// value 0.5 with ZMod 20 yields about 0.52. The jitter gives systems with equal inputs
        /// slightly different depths.
        /// </summary>
        public float Z
        {
            set
            {
                for (int i = 0; i < numSystems; ++i)
                {
                    if (systems[i] != null)
                    {
                        systems[i].Z = value + (systems[i].Settings.ZMod / 1000.0f) + (float)rand.NextDouble() * 0.00001f;
                        systems[i].Z = MoreMath.Clamp(systems[i].Z, 0.0f, 1.0f);
                    }
                }
            }
        }

        public float Rotation
        {
            set
            {
                for (int i = 0; i < numSystems; ++i)
                {
                    if (systems[i] != null)
                    {
                        systems[i].Rotation = value;
                    }
                }
            }
        }

        /// <summary>
        /// Only flags the effect; its systems keep running until UpdateAll recycles it. After that,
        /// LoadEffectFromFile can hand the same object out again, so callers should drop their
        /// reference.
        /// </summary>
        public void Release()
        {
            inUse = false;  // Toggle the switch so we won't be removed until we fade out.
        }

        /// <summary>
        /// Also records started for IsStarted.
        /// </summary>
        public void Start()
        {
            started = true;
            for (int i = 0; i < numSystems; ++i)
            {
                if (systems[i] != null)
                {
                    systems[i].Start();
                }
            }
        }

        public void Stop()
        {
            started = false;
            for (int i = 0; i < numSystems; ++i)
            {
                if (systems[i] != null)
                {
                    systems[i].Stop();
                }
            }
        }

        /// <summary>
        /// Stopped, hidden and released in one call. UpdateAll recycles the effect once its systems
        /// report no active particles and its delays have run out.
        /// </summary>
        public void Dispose()
        {
            Stop();
            Hide();
            Release();
        }

        public void SetOffset(Vector2 offset, int i)
        {
            offsets[i] = offset;
        }

        public void Show()
        {
            for (int i = 0; i < numSystems; ++i)
            {
                // Don't show particle systems that are "Continue" drops.  Their light lives on but their particles don't.
                if (systems[i] != null && systems[i].Settings.lightDropOff == -1.0f)
                {
                    systems[i].Show();
                }
            }
        }

        public void Hide()
        {
            for (int i = 0; i < numSystems; ++i)
            {
                if (systems[i] != null)
                {
                    systems[i].Hide();
                }
            }
        }

        /// <summary>
        /// The getter reports the first system's scale, or Vector2.One when slot 0 is empty. The
        /// setter applies to every live system.
        /// </summary>
        public Vector2 Scale
        {
            get
            {
                if (systems[0] != null)
                {
                    return systems[0].Scale;
                }

                return Vector2.One;
            }
            set
            {
                for (int i = 0; i < numSystems; ++i)
                {
                    if (systems[i] != null)
                    {
                        systems[i].Scale = value;
                    }
                }
            }
        }

        public float TimeMod
        {
            get
            {
                return timeMod;
            }
            set
            {
                timeMod = value;
            }
        }

        public bool IsStarted()
        {
            return started;
        }


        /// <summary>
        /// Follows the same pattern as Scale: read from slot 0 and written to every live system.
        /// </summary>
        public Color Color
        {
            get
            {
                if (systems[0] != null)
                {
                    return systems[0].Color;
                }

                return Color.White;
            }
            set
            {
                for (int i = 0; i < numSystems; ++i)
                {
                    if (systems[i] != null)
                    {
                        systems[i].Color = value;
                    }
                }
            }
        }

        /// <summary>
        /// Raw slot access; a slot whose pool was exhausted returns null.
        /// </summary>
        public ParticleSystem GetSystem(int i)
        {
            return systems[i];
        }

        /// <summary>
        /// Hides the system and shifts the later slots down by one across the full array. offsets
        /// and delays are not shifted, so each moved system now uses the offset and delay stored at
        /// its new index.
        /// </summary>
        public void RemoveSystem(int index)
        {
            systems[index].Hide();
            systems[index] = null;
            for (int i = index; i < systems.Length - 1; ++i)
            {
                systems[i] = systems[i + 1];
            }

            --numSystems;
        }

        /// <summary>
        /// Overwrites a slot without changing NumSystems, so the loops only see indices below
        /// NumSystems.
        /// </summary>
        public void SetParticleSystem(int i, ParticleSystem particleSystem)
        {
            systems[i] = particleSystem;
        }

        /// <summary>
        /// Reads each file directly inside directoryName, not in subfolders, and keys it by its
        /// path from Content onward with forward slashes, such as Content/fx/fire.fx. It then fills
        /// every listed pool to the definition's cacheCapacity. LoadEffectFromFile must later pass
        /// that same path string to hit these caches, since effectMap keys and psCache keys both
        /// contain it. A path without Content plus a separator makes Remove throw.
        /// </summary>
        public static void PreLoadEffectDefs(string directoryName)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(directoryName);
            if (!directoryInfo.Exists)
            {
                throw new DirectoryNotFoundException();
            }

            FileInfo[] files = directoryInfo.GetFiles("*.*");
            for (int i = 0; i < files.Length; i++)
            {
                int index = files[i].FullName.IndexOf("Content" + Path.DirectorySeparatorChar);
                var fileName = files[i].FullName;
                fileName = fileName.Remove(0, index);
                fileName = fileName.Replace("\\", "/");

                EffectDef def = LoadEffectDef(fileName);

                for (int j = 0; j < def.particleSystems.Count; ++j)
                {
                    var psName = def.particleSystems[j];
                    PSEntry entry = psCache[psName];
                    entry.PreLoad(def.cacheCapacity);
                }
            }
        }

        public bool ParticleTransform
        {
            set
            {
                // Goes over numSystems only, so slots past the live count are not touched.
                for (int i = 0; i < numSystems; ++i)
                {
                    if (systems[i] != null)
                    {
                        systems[i].particleTransform = value;
                    }
                }
            }
        }
    }
}
