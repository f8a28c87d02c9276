/*
 * Holds one level. Load reads the level XML for terrain pieces, grass areas, the liquid surface,
 * start positions, AI slots, unlock cards, starting buildings, bloom settings and a campaign
 * script name. It can then load a companion "_objs.xml" file of environment objects built through
 * GOFactory. Save writes environmentObjs back to that same companion file in the gameObj/prop
 * layout Load reads. Shutdown deletes environment objects and destroys terrain. The path thread is
 * stopped around every terrain change.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
    class World : GameObj
    {
        /// <summary>
        /// One entry per terrain element parsed by Load; the entries are destroyed and cleared only
        /// in Shutdown.
        /// </summary>
        private List<Terrain> terrain = new List<Terrain>();
        /// <summary>
        /// Objects loaded from the companion file or added through CommitObj; Save writes exactly
        /// this list.
        /// </summary>
        public List<GameObj> environmentObjs = new List<GameObj>();

        private List<string> terrainName = new List<string>();

        /// <summary>
        /// Level file name given to Load; it stays empty until the first Load, which WorldManager
        /// uses to tell whether a level is loaded. Save and Load both derive the companion path
        /// from it.
        /// </summary>
        private string name = "";

        public Treasure[] treasures = new Treasure[10];

        public int[] worldSectionOwnership;

        /// <summary>
        /// Two entries read from the startpositions element, indexed by player.
        /// </summary>
        public Vector2[] startPositions;

        /// <summary>
        /// One Slot per ai element that names a useslot; these are returned by GetAvailableAISlots.
        /// </summary>
        private List<Slot> aiSlots = new List<Slot>();

        public BloomPostprocess.BloomSettings bloomSettings = new BloomPostprocess.BloomSettings();

        /// <summary>
        /// One unlock card per newunlock element; the type defaults to Building when no type
        /// attribute is given.
        /// </summary>
        public struct UnlockDef
        {
            public enum UnlockType
            {
                Note,
                Building,
                Pilot,
                Misc,
            };

            public string title;
            public string caption;
            public string texture;

            public UnlockType unlockType;
        };

        public List<UnlockDef> unlocks = new List<UnlockDef>();
        private List<BoundingBox> grassBoxes = new List<BoundingBox>();
        public List<InitBuildingPos> initPositions = new List<InitBuildingPos>();

        /// <summary>
        /// Starting building from a build element: owner, structure key and x position, with level
        /// 0 and full life unless the life and level lists override them.
        /// </summary>
        public class InitBuildingPos
        {
            public int playerID;
            public Structure.Key k;
            public Vector2 pos;
            public int level;
            public float lifePercent = 1;
        }

        /// <summary>
        /// Slot names from the newslots comma list, compared case-sensitively by IsSlotNewForLevel.
        /// </summary>
        List<string> newSlots = new List<string>();

        bool refreshGrass = false;

        /// <summary>
        /// Created on the first Load and reused afterwards; later loads change only its state and
        /// position.
        /// </summary>
        LiquidSurface lava;

        SoundEffect ambience;

        public World()
        {

        }

        public void Init(string worldname, bool skipObjects)
        {
            Load(worldname, Game1.content, skipObjects);
            Game1.scenery.RefreshForWorld(worldname, Game1.content);
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }

        /// <summary>
        /// Objects are flagged for deletion before the list is cleared. The path thread is stopped
        /// before any terrain is destroyed and is not restarted here.
        /// </summary>
        public override void Shutdown()
        {
            for (int i = 0; i < environmentObjs.Count; i++)
                environmentObjs[i].Delete = true;
            environmentObjs.Clear();

            Game1.StopPathThread();

            for (int i = 0; i < terrain.Count; i++)
            {
                Terrain.DestroyTerrain(terrain[i]);
            }
            terrain.Clear();

            base.Shutdown();

        }

        public Vector2 getStartPosition(int i)
        {
            return startPositions[i];
        }

        /// <summary>
        /// Adding the same object twice has no effect.
        /// </summary>
        public void CommitObj(GameObj newObj)
        {
            if (!environmentObjs.Contains(newObj))
                environmentObjs.Add(newObj);
        }

        public void RemoveObj(GameObj obj)
        {
            environmentObjs.Remove(obj);
        }

        /// <summary>
        /// Builds a root "level" element with one "gameObj" per environment object, carrying its
        /// class name and one "prop" child per property.
        /// </summary>
        public void Save()
        {
            XmlDocument doc = new XmlDocument();
            XmlNode objs = doc.CreateElement("", "level", doc.NamespaceURI);
            doc.AppendChild(objs);

            for (int i = 0; i < (int)environmentObjs.Count; i++)
            {
                XmlNode node = doc.CreateElement("", "gameObj", doc.NamespaceURI);
                objs.AppendChild(node);

                XmlAttribute classAttr = doc.CreateAttribute("class");
                classAttr.Value = environmentObjs[i].ClassName;

                node.Attributes.Append(classAttr);

                GameObj g = environmentObjs[i];

                Dictionary<string, string> props = new Dictionary<string, string>();

                g.GatherProperties(ref props);

                // Keys and Values of a Dictionary enumerate in the same order, so the same index j
                // pairs each key with its value.
                for (int j = 0; j < props.Count; j++)
                {
                    XmlNode prop = doc.CreateElement("", "prop", doc.NamespaceURI);

                    XmlAttribute key = doc.CreateAttribute("key");
                    key.Value = props.Keys.ElementAt(j);

                    XmlAttribute val = doc.CreateAttribute("value");
                    val.Value = props.Values.ElementAt(j);

                    prop.Attributes.Append(key);
                    prop.Attributes.Append(val);

                    node.AppendChild(prop);
                }
            }

            // Cuts the name at ".xml", so "levels/a.xml" saves to "levels/a_objs.xml"; a name
            // without ".xml" makes Substring throw ArgumentOutOfRangeException.
            string objname = name.Substring(0, name.IndexOf(".xml"));
            doc.Save(objname + "_objs.xml");
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public List<Slot> GetAvailableAISlots()
        {
            return aiSlots;
        }

        public string campaignScript;

        public void Load(string filename, ContentManager Content, bool skipObjects)
        {
            // Only grass, slots, unlocks and starting buildings are reset here; terrain and
            // environment objects are removed by Shutdown instead.
            Grass.Clear();
            campaignScript = null;
            grassBoxes.Clear();
            newSlots.Clear();
            aiSlots.Clear();
            initPositions.Clear();
            unlocks.Clear();

            name = filename;
            LiquidSurface.State lavaState = LiquidSurface.State.Lava;

            // The level XML comes from the Levels lookup for this name, not from reading the file
            // path directly.
            XDocument doc = Levels.GetLevelInfoFor(name).levelXml;
            Vector2 liquidOffset = Vector2.Zero;


            XElement node = doc.FirstNode as XElement;
            // Walks the root's child elements in order, moving to the next sibling at the bottom
            // of the loop.
            node = node.Elements().FirstOrDefault();
            while (node != null)
            {
                if (node.Name == "ambience")
                {
                }
                else if (node.Name == "grass")
                {
                    // boundingbox holds min x, min y, max x, max y; the grass texture falls back
                    // to the meadow grass when none is given.
                    float[] v = XMLHelper.ParseVector(node.Attribute("boundingbox").Value);
                    if (node.Attribute("texture") != null)
                        Grass.SetTexture(node.Attribute("texture").Value);
                    else
                        Grass.SetTexture("Scenery/Meadow/grass01");

                    BoundingBox box = new BoundingBox(
                        new Vector3(v[0], v[1], 0.0f),
                        new Vector3(v[2], v[3], 0.0f));

                    grassBoxes.Add(box);

                    refreshGrass = true;
                }
                else if (node.Name == "liquid")
                {
                    string v = node.Attribute("value").Value;
                    // Matches case-insensitively; any other value leaves the liquid as lava.
                    if (String.Compare(v, "water", true) == 0)
                        lavaState = LiquidSurface.State.Water;
                    if (String.Compare(v, "lava", true) == 0)
                        lavaState = LiquidSurface.State.Lava;

                    if (node.Attribute("offset") != null)
                    {
                        float[] o = XMLHelper.ParseVector(node.Attribute("offset").Value);
                        liquidOffset = new Vector2(o[0], o[1]);
                    }
                }
                else if (node.Name == "newslots")
                {
                    string slotStr = node.Attribute("value").Value;
                    // Names are split on commas without trimming, so spaces stay part of a name.
                    string[] split = slotStr.Split(',');
                    for (int i = 0; i < split.Length; i++)
                        newSlots.Add(split[i]);
                }
                else if (node.Name == "campaignscript")
                {
                    campaignScript = node.Attribute("value").Value;
                }
                else if (node.Name == "newunlock")
                {

                    UnlockDef un = new UnlockDef();
                    un.unlockType = UnlockDef.UnlockType.Building;
                    if (node.Attribute("type") != null)
                        Enum.TryParse<UnlockDef.UnlockType>(node.Attribute("type").Value, out un.unlockType);

                    // title, caption and texture are required; a missing attribute throws a
                    // NullReferenceException.
                    un.title = XMLHelper.Unescape(node.Attribute("title").Value);
                    un.caption = XMLHelper.Unescape(node.Attribute("caption").Value);
                    un.texture = node.Attribute("texture").Value;

                    unlocks.Add(un);
                }
                else if (node.Name == "ai")       // For computer player
                {
                    if (node.Attribute("useslot") != null)
                    {
                        string slotName = node.Attribute("useslot").Value;

                        SlotDef def = Slot.GetSlotDefByName(slotName);
                        aiSlots.Add(new Slot(def));
                    }
                }
                else if (node.Name == "build")
                {
                    if (node.Attribute("value") != null)
                    {
                        string[] positions = node.Attribute("value").Value.Split(',');

                        // Values come in triples of player ID, Structure.Key name
                        // (case-insensitive) and x position, so six values make two buildings. y
                        // is 0 until TryGetInitialPosFor casts down to the ground.
                        for (int i = 0; i < positions.Length; i += 3)
                        {
                            InitBuildingPos p = new InitBuildingPos();
                            p.playerID = Int32.Parse(positions[i]);
                            p.k = (Structure.Key)Enum.Parse(typeof(Structure.Key), positions[i + 1], true);
                            p.pos = new Vector2((float)Utility.ParseFloat(positions[i + 2]), 0);
                            initPositions.Add(p);
                        }
                    }
                    if (node.Attribute("life") != null)
                    {
                        string[] life = node.Attribute("life").Value.Split(',');
                        // life and level values apply by index to every building collected so far
                        // in this Load; a list longer than that throws
                        // ArgumentOutOfRangeException.
                        for (int i = 0; i < life.Length; i++)
                            initPositions[i].lifePercent = (float)Utility.ParseFloat(life[i]);
                    }
                    if (node.Attribute("level") != null)
                    {
                        string[] lvl = node.Attribute("level").Value.Split(',');
                        for (int i = 0; i < lvl.Length; i++)
                            initPositions[i].level = Int32.Parse(lvl[i]);
                    }
                }
                else if (node.Name == "startpositions")
                {
                    XElement positions = node;

                    // Always exactly two players, read from the player0 and player1 attributes.
                    startPositions = new Vector2[2];

                    for (int i = 0; i < startPositions.Length; i++)
                    {
                        float[] v = XMLHelper.ParseVector(
                            positions.Attribute("player" + i.ToString()).Value);
                        startPositions[i] = new Vector2(v[0], v[1]);
                    }
                }
                else if (node.Name == "bloom")
                {
                    XMLHelper.TryParseFloatAttr(node.Attribute("saturation"), ref bloomSettings.BaseSaturation);
                    XMLHelper.TryParseFloatAttr(node.Attribute("intensity"), ref bloomSettings.BloomIntensity);
                    XMLHelper.TryParseFloatAttr(node.Attribute("threshold"), ref bloomSettings.BloomThreshold);
                }
                else if (node.Name == "terrain")
                {
                    terrainName.Add(node.Attribute("name").Value);

                    float[] p = XMLHelper.ParseVector(
                        node.Attribute("pos").Value);

                    // The path thread is paused while each terrain piece is added and resumed
                    // right after.
                    Game1.StopPathThread();
                    Terrain s = Terrain.AddTerrain(
                        node.Attribute("name").Value, new Vector2(p[0], p[1]), 8);

                    Game1.StartPathThread();

                    terrain.Add(s);
                }
                node = node.ElementsAfterSelf().FirstOrDefault();
            }

            // An invisible sprite scaled by 2048 by 1024 from a zero origin; its bounds become the
            // world's BBox.
            renderable = new Sprite();
            (renderable as Sprite).SetTexture("whitepixel");
            (renderable as Sprite).Origin = Vector2.Zero;
            (renderable as Sprite).Scale = new Vector2(2048, 1024);
            (renderable as Sprite).Alpha = 0;

            BBox = renderable.BoundingBox;

            if (lava == null)
            {
                lava = new LiquidSurface(this);
                GOUpdater.Add(lava);
            }
            lava.SetState(lavaState);
            // The liquid sits at the bottom edge of the world box, moved by the optional offset.
            lava.Position = new Vector2(0, BBox.Max.Y) + liquidOffset;

            if (!skipObjects)
            {
                string objname = name.Substring(0, name.IndexOf(".xml"));
                objname = objname + "_objs.xml";
                // With no companion file the level simply has no environment objects; skipObjects
                // skips the file entirely.
                if (File.Exists(objname))
                {
                    doc = XDocument.Load(objname);

                    node = doc.FirstNode as XElement;
                    // Iteration uses NextNode as XElement, so any non-element node, such as an XML
                    // comment, ends the loop early.
                    node = node.FirstNode as XElement;
                    while (node != null)
                    {
                        if (node.Name == "gameObj")
                        {
                            GameObj g = null;

                            string c = node.Attribute("class").Value;
                            g = GOFactory.Build(c);

                            Dictionary<string, string> props = new Dictionary<string, string>();
                            XElement prop = node.FirstNode as XElement;

                            while (prop != null)
                            {
                                if (prop.Name == "prop")
                                {
                                    // A key repeated within one object throws ArgumentException
                                    // from Dictionary.Add.
                                    props.Add(prop.Attribute("key").Value,
                                        prop.Attribute("value").Value);
                                }
                                prop = prop.NextNode as XElement;
                            }

                            // A class that GOFactory.Build cannot turn into an object is skipped
                            // after its properties are read.
                            if (g != null)
                            {
                                g.SetProperties(props);
                                environmentObjs.Add(g);
                                GOUpdater.Add(g);
                                if (g is Structure)
                                    (g as Structure).Renderable.Scale = Vector2.One;
                            }
                        }
                        node = node.NextNode as XElement;
                    }
                }
            }

            // Grass is placed in a single pass after all grass boxes have been collected.
            Grass.StartPlace();
            for (int i = 0; i < grassBoxes.Count; i++)
                Grass.Place(grassBoxes[i]);
            Grass.EndPlace();

            GC.Collect();
        }

        internal bool TryGetInitialPosFor(Structure.Key k, ref Vector2 p)
        {
            for (int i = 0; i < initPositions.Count; i++)
            {
                if (initPositions[i].k == k)
                {
                    Vector2 end;
                    // Casts straight down 1024 units from the stored position, and p takes the
                    // cast end point. Only the first entry with a matching key is used.
                    Terrain.LinearCastAccurate(initPositions[i].pos, initPositions[i].pos + new Vector2(0, 1024), out end);
                    p = end;

                    return true;
                }
            }
            return false;
        }

        internal bool IsSlotNewForLevel(string name)
        {
            for (int i = 0; i < newSlots.Count; i++)
            {
                if (String.Compare(newSlots[i], name) == 0)
                    return true;
            }

            return false;
        }

        internal void setStartPosition(int i, Vector2 vector2)
        {
            startPositions[i] = vector2;
        }
    }
}
