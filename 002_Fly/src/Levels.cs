/*
 * Loads level metadata from two comma-separated tuning files into static lists, one for
 * single-player and one for multiplayer, and lets callers find a level by path. RefreshLevelInfo
 * fills both lists through Refresh, which builds one LevelInfo per data line and loads that
 * level's XML from Content/Levels. LevelInfo.Parse then pulls the background layer images, their
 * offsets and the terrain name out of that XML. The three lookup methods reduce a path to a bare
 * level name the same way and compare it with each LevelInfo's filename, so the lists must be
 * filled before any lookup.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using System.Xml.Linq;
using System.Linq;
using System.IO;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    public class Levels
    {
        /// <summary>
        /// One row of a tuning file plus what Parse reads from the matching level XML; levelXml
        /// must be set before Parse runs.
        /// </summary>
        public class LevelInfo
        {
            public Vector2 posOnMap;
            public string filename;
            public string uncompletedName;
            public string completedName;
            public int region;

            /// <summary>
            /// Kept in step with backgroundOffsets: entry i of each list belongs to the same
            /// background layer.
            /// </summary>
            public List<string> layerImageNames = new List<string>();
            public List<Vector2> backgroundOffsets = new List<Vector2>();
            public XDocument levelXml;
            /// <summary>
            /// Stays null when the level XML has no terrain element.
            /// </summary>
            public string terrainName = null;

            /// <summary>
            /// Scans the root element's direct children. The lists are appended to rather than
            /// cleared, and if several terrain elements appear, the last one's name is kept.
            /// </summary>
            public void Parse()
            {
                XElement master = levelXml.FirstNode as XElement;
                XElement element = master.Elements().FirstOrDefault();
                while (element != null)
                {
                    if (element.Name == "backgroundlayers")
                    {
                        // Walks only direct element children, passing over comments.
                        XElement bg = element.Elements().FirstOrDefault();
                        while (bg != null)
                        {
                            if (bg.Name == "name")
                            {
                                string fileName = (bg.FirstNode as XText).Value;
                                layerImageNames.Add(fileName);
                                TextureMgr.GetTexture(fileName);

                                // XMLHelper.ParseVector turns the offset attribute into a float
                                // array, and its first two values become the layer's Vector2
                                // offset.
                                float[] pos = XMLHelper.ParseVector(bg.Attribute("offset").Value);
                                backgroundOffsets.Add(new Vector2(pos[0], pos[1]));
                            }

                            bg = bg.ElementsAfterSelf().FirstOrDefault();
                        }
                    }
                    else if (element.Name == "terrain")
                    {
                        terrainName = element.Attribute("name").Value;
                        TextureMgr.GetTexture(terrainName);
                    }


                    element = element.ElementsAfterSelf().FirstOrDefault();
                }
            }
        }
        /// <summary>
        /// Filled by RefreshLevelInfo in the line order of each tuning file, which is the order the
        /// index lookups report.
        /// </summary>
        public static List<LevelInfo> levelInfos = new List<LevelInfo>();
        public static List<LevelInfo> multiplayerLevelInfos = new List<LevelInfo>();

        /// <summary>
        /// The first line is skipped as a header. Every later line needs at least six
        /// comma-separated fields, and the level XML it names must exist. The list is cleared
        /// first, so a missing tuning file leaves it empty, while other errors propagate to the
        /// caller.
        /// </summary>
        private static void Refresh(string filename, ref List<LevelInfo> list)
        {
            list.Clear();
            try
            {
                Stream stream = Microsoft.Xna.Framework.TitleContainer.OpenStream(filename);
                StreamReader reader = new StreamReader(stream);
                string linOrig;
                bool first = true;
                while ((linOrig = reader.ReadLine()) != null)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        // Tabs are removed before splitting but spaces are not, so only the two
                        // name fields are trimmed. For example, forest1,120.5,80,2,Forest,Forest
                        // Done gives filename forest1, posOnMap (120.5, 80) and region 2.
                        string line = linOrig.Replace("\t", "");
                        string[] args = line.Split(',');

                        LevelInfo info = new LevelInfo();
                        info.filename = args[0];

                        info.posOnMap = new Vector2(
                            Utility.ParseFloat(args[1]),
                            Utility.ParseFloat(args[2]));

                        info.region = int.Parse(args[3]);
                        info.uncompletedName = args[4].Trim();
                        info.completedName = args[5].Trim();
                        info.levelXml = XDocument.Load("Content/Levels/" + info.filename + ".xml");
                        info.Parse();
                        list.Add(info);
                    }
                }
                reader.Close();
                reader.Dispose();

                stream.Close();
                stream.Dispose();
            }
            catch (FileNotFoundException)
            {
            }
        }

        public static void RefreshLevelInfo()
        {
            string file = @"Content/tuning/levelInfo.txt";
            string multiplayerfile = @"Content/tuning/multiplayerLevelInfo.txt";

            Refresh(file, ref levelInfos);
            Refresh(multiplayerfile, ref multiplayerLevelInfos);
        }

        /// <summary>
        /// Searches single-player levels first, then multiplayer, and returns null if neither has
        /// the name. For example, Content/Levels/forest1.xml is cut to Levels/forest1.xml, then
        /// loses .xml and Levels/ to give forest1. Matching uses string.CompareTo, a
        /// culture-sensitive comparison.
        /// </summary>
        internal static LevelInfo GetLevelInfoFor(string p)
        {
            string n = p;
            if(p.IndexOf("Levels/") != -1)
            {
                n = n.Substring(p.IndexOf("Levels/"));
            }
            n = n.Replace(".xml", "");
            n = n.Replace("Levels/", "");

            for(int i=0; i<levelInfos.Count; ++i)
            {
                if(n.CompareTo(levelInfos[i].filename) == 0)
                {
                    return levelInfos[i];
                }
            }

            for(int i=0; i<multiplayerLevelInfos.Count; ++i)
            {
                if(n.CompareTo(multiplayerLevelInfos[i].filename) == 0)
                {
                    return multiplayerLevelInfos[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Gives an index into levelInfos only; a multiplayer level gives -1 here.
        /// </summary>
        internal static int GetLevelIndexFor(string p)
        {
            string n = p;
            if(p.IndexOf("Levels/") != -1)
            {
                n = n.Substring(p.IndexOf("Levels/"));
            }
            n = n.Replace(".xml", "");
            n = n.Replace("Levels/", "");

            for(int i=0; i<levelInfos.Count; ++i)
            {
                if(n.CompareTo(levelInfos[i].filename) == 0)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Gives an index into multiplayerLevelInfos, or -1; names are reduced as in
        /// GetLevelInfoFor.
        /// </summary>
        internal static int GetMultiplayerLevelIndexFor(string p)
        {
            string n = p;
            if(p.IndexOf("Levels/") != -1)
            {
                n = n.Substring(p.IndexOf("Levels/"));
            }
            n = n.Replace(".xml", "");
            n = n.Replace("Levels/", "");

            for(int i=0; i<multiplayerLevelInfos.Count; ++i)
            {
                if(n.CompareTo(multiplayerLevelInfos[i].filename) == 0)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
