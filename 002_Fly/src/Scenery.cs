using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace Fly
{
    /// <summary>
    /// Draws the level backdrop: parallax layers, sun with rotating rays, and a pooled set of
    /// drifting clouds.
    /// </summary>
    public class Scenery
    {
        public List<Sprite> backgroundLayers;
        public List<int> backgroundLayerIDs;
        public Sprite sun;
        public int numBursts;
        private Sprite[] starburst = new Sprite[16];
        private bool autoFog;
        private Levels.LevelInfo levelInfo;
        public Sprite oldSky;
        public Vector2 sunOffset;
        public List<string> cloudNames = new List<string>();
        private List<string> names;
        private Vector2 sunPos = new Vector2(500f, 100f);
        private float cloudSpawnTime;
        private float currCloudSpawnTime;
        private List<Scenery.Cloud> clouds = new List<Scenery.Cloud>();

        public void SetSunMoonPos(Vector2 p)
        {
            ((Renderable)this.sun).Position = p;
        }

        public Vector2 GetSunMoonPos()
        {
            return ((Renderable)this.sun).Position;
        }

        public static Vector2 GetParallaxFactor(float parallax)
        {
            Vector2 center1 = WorldManager.world.Renderable.Center;
            Vector2 vector2 = center1 - new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);
            // Layer 0 moves 0.8 of the camera offset and layer 4 does not move. Vertical motion is
            // damped to a quarter.
            float num = 1f - ((float)parallax + 1f) / 5f;
            return new Vector2(-vector2.X * num, vector2.Y * num * 0.25f);
        }

        public Scenery(ContentManager cm)
        {
            this.sun = new Sprite("Scenery/Meadow/sunmoon", cm);
            ((Renderable)this.sun).Z = 0.03f;
            ((Renderable)this.sun).Scale = new Vector2(1.6f, 1.6f);
            ((Renderable)this.sun).Color = new Color(210, 190, 200, 220);
            // 16 rays are spread evenly around the sun. numBursts decides how many are shown.
            for (int index = 0; index < this.starburst.Length; ++index)
            {
                this.starburst[index] = new Sprite("Levels/FreeAirship/sun_ray", cm);
                ((Renderable)this.starburst[index]).Z = 0.02f;
                this.starburst[index].Origin = new Vector2(0.0f, 0.5f);
                ((Renderable)this.starburst[index]).Rotation = (float)index * (6.28318548f / (float)this.starburst.Length);
            }
        }

        public void RefreshForWorld(string filename, ContentManager content)
        {
            // The previous world's layers and sun are hidden first, so reloading does not leave
            // stale sprites visible.
            this.Shutdown();
            this.cloudNames.Clear();
            ((Renderable)this.sun).Position = new Vector2(500f, 0.0f);
            ((Renderable)this.sun).Show();
            this.levelInfo = Levels.GetLevelInfoFor(filename);
            XDocument levelXml = this.levelInfo.levelXml;
            for (XElement xelement1 = (levelXml.FirstNode as XElement).Elements().FirstOrDefault(); xelement1 != null; xelement1 = xelement1.ElementsAfterSelf().FirstOrDefault())
            {
                if (xelement1.Name == (XName)"clouds")
                {
                    for (XElement xelement2 = xelement1.Elements().FirstOrDefault(); xelement2 != null; xelement2 = xelement2.ElementsAfterSelf().FirstOrDefault())
                    {
                        if (xelement2.Name == (XName)"name")
                        {
                            string str = (xelement2.FirstNode as XText).Value;
                            this.cloudNames.Add(str);
                        }
                    }
                }
                if (xelement1.Name == (XName)"backgroundlayers")
                {
                    XElement xelement2 = xelement1.Elements().FirstOrDefault();
                    this.autoFog = false;
                    int index = 0;
                    this.backgroundLayers = new List<Sprite>();
                    this.backgroundLayerIDs = new List<int>();
                    for (; xelement2 != null; xelement2 = xelement2.ElementsAfterSelf().FirstOrDefault())
                    {
                        if (xelement2.Name == (XName)"name")
                        {
                            this.backgroundLayerIDs.Add(int.Parse(xelement2.Attribute((XName)"layer").Value));
                            // Layer images are matched to "name" elements by order, so the count
                            // and order must match layerImageNames.
                            this.backgroundLayers.Add(new Sprite(this.levelInfo.layerImageNames[index]));
                            ((Renderable)this.backgroundLayers[index]).Z = (float)this.backgroundLayerIDs[index] * 0.05f + 0.05f;
                            if (xelement2.Attribute((XName)"size") != null)
                                ((Renderable)this.backgroundLayers[index]).Size = XMLHelper.ParseVector2(xelement2.Attribute((XName)"size").Value)[0];
                            if (xelement2.Attribute((XName)"color") != null)
                            {
                                float[] values = XMLHelper.ParseVector(xelement2.Attribute((XName)"color").Value);
                                ((Renderable)this.backgroundLayers[index]).Color = new Color((int)(byte)values[0], (int)(byte)values[1], (int)(byte)values[2], (int)(byte)values[3]);
                            }
                            this.backgroundLayers[index].Origin = Vector2.Zero;
                            ((Renderable)this.backgroundLayers[index]).Show();
                            ++index;
                        }
                    }
                }
                else if (xelement1.Name == (XName)"sunoffset")
                {
                    this.sunOffset = XMLHelper.ParseVector2(xelement1.Attribute((XName)"value").Value)[0];
                    if (xelement1.Attribute((XName)"numbursts") != null)
                        this.numBursts = int.Parse(xelement1.Attribute((XName)"numbursts").Value);
                }
            }
            // All rays are shown here. UpdateForView then hides those past numBursts.
            for (int index = 0; index < this.starburst.Length; ++index)
                ((Renderable)this.starburst[index]).Show();
            this.InitClouds(this.cloudNames);
        }

        public void Update(float delta)
        {
            if (WorldManager.world.Renderable == null)
                return;
            this.sunPos = this.sunOffset;
            if (this.oldSky != null)
            {
                ((Renderable)this.oldSky).Show();
                ((Renderable)this.oldSky).Alpha = (byte)MoreMath.Lerp((float)((Renderable)this.oldSky).Alpha, 0.0f, delta * 2f);
                ((Renderable)this.oldSky).Z = ((Renderable)this.backgroundLayers[0]).Z + 0.001f;
            }
            this.UpdateClouds(delta);
        }

        public void UpdateForView(Camera cam, float delta)
        {
            if (WorldManager.world.Renderable == null)
                return;
            Vector2 center = WorldManager.world.Renderable.Center;
            Vector2 vector2 = center - new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);
            // The sun moves as the farthest layer would. With 3 layers it moves 0.75 of the camera
            // offset horizontally and half that vertically.
            float num1 = (float)(1.0 - 1.0 / ((double)this.backgroundLayers.Count + 1.0));
            ((Renderable)this.sun).Position = this.sunPos + new Vector2(-vector2.X * num1, vector2.Y * num1 * 0.5f);
            ((Renderable)this.sun).Alpha = (byte)byte.MaxValue;
            ((Renderable)this.sun).Z = ((Renderable)this.backgroundLayers[0]).Z + 0.001f;
            for (int index = 0; index < this.starburst.Length; ++index)
            {
                if (this.numBursts > index)
                {
                    ((Renderable)this.starburst[index]).Show();
                    ((Renderable)this.starburst[index]).Position = ((Renderable)this.sun).Position;
                    ((Renderable)this.starburst[index]).Rotation += delta * 0.0325f;
                    ((Renderable)this.starburst[index]).Z = ((Renderable)this.sun).Z - 0.0001f;
                }
                else
                    ((Renderable)this.starburst[index]).Hide();
            }
            for (int index2 = 0; index2 < this.backgroundLayers.Count; ++index2)
            {
                // With 3 layers, IDs 0, 1 and 2 move 0.75, 0.5 and 0.25 of the camera offset. The
                // Y term is multiplied by zero, so layers pan only sideways.
                float num2 = (float)(1.0 - ((double)this.backgroundLayerIDs[index2] + 1.0) / ((double)this.backgroundLayers.Count + 1.0));
                ((Renderable)this.backgroundLayers[index2]).Position = this.levelInfo.backgroundOffsets[index2] + new Vector2(-vector2.X * num2, vector2.Y * num2 * 0f);
            }
        }

        public void Shutdown()
        {
            if (this.backgroundLayers != null)
            {
                for (int index = 0; index < this.backgroundLayers.Count; ++index)
                    ((Renderable)this.backgroundLayers[index]).Hide();
                this.backgroundLayers.Clear();
                this.backgroundLayers = (List<Sprite>)null;
                this.backgroundLayerIDs.Clear();
                this.backgroundLayerIDs = (List<int>)null;
            }
            if (this.sun != null)
                ((Renderable)this.sun).Hide();
            if (this.starburst != null)
            {
                for (int index = 0; index < this.starburst.Length; ++index)
                    ((Renderable)this.starburst[index]).Hide();
            }
        }

        private void InitClouds(List<string> cNames)
        {
            this.names = cNames;
            bool flag = false;
            // The pool of 30 clouds is created once and reused across worlds. A quarter of it (7
            // clouds) starts already spread over the screen.
            int num = 30;
            if (this.clouds.Count < num)
                flag = true;
            for (int index = 0; index < num; ++index)
            {
                if (flag)
                {
                    Scenery.Cloud cloud = new Scenery.Cloud();
                    cloud.image = new Sprite();
                    this.clouds.Add(cloud);
                }
                ((Renderable)this.clouds[index].image).Hide();
                if (index < num / 4)
                {
                    this.SpawnCloud(index);
                    this.clouds[index].position = new Vector2((float)Game1.RandMinMax(0, 2048), (float)Game1.RandMinMax(0, 350));
                }
            }
        }

        private void SpawnCloud(int i)
        {
            // With no cloud names the cloud stays hidden.
            if (this.cloudNames.Count <= 0)
                return;
            int index = Game1.Rand.Next() % this.names.Count;
            this.clouds[i].image.SetTexture(this.names[index], Game1.content);
            this.clouds[i].layerID = Game1.Rand.Next() % this.backgroundLayers.Count;
            this.clouds[i].velocity = new Vector2((float)Game1.RandMinMax(-3, 3), (float)Game1.RandMinMax(-0.5f, 0.5f));
            // Speed scales with layer count plus one. With 3 layers, X speed falls between -12 and
            // 12.
            this.clouds[i].velocity *= (float)(this.backgroundLayers.Count + 1);
            // Clouds enter from the side opposite their drift. A cloud with zero X speed starts on
            // the right and is never respawned.
            if ((double)this.clouds[i].velocity.X > 0.0)
                this.clouds[i].position = new Vector2((float)Game1.RandMinMax(-100, 0), (float)Game1.RandMinMax(0, 350));
            else
                this.clouds[i].position = new Vector2((float)Game1.RandMinMax(2048, 2148), (float)Game1.RandMinMax(0, 350));
            ((Renderable)this.clouds[i].image).Scale = new Vector2(1f, 1f);
            ((Renderable)this.clouds[i].image).Z = ((Renderable)this.backgroundLayers[this.clouds[i].layerID]).Z + 0.001f;
            ((Renderable)this.clouds[i].image).Scale = new Vector2(1f, 1f);
            ((Renderable)this.clouds[i].image).Show();
        }

        public void UpdateClouds(float delta)
        {
            this.currCloudSpawnTime += delta;
            // Off-screen clouds are only recycled when the 5 to 10 second timer expires, not every
            // frame.
            if ((double)this.cloudSpawnTime < (double)this.currCloudSpawnTime)
            {
                this.currCloudSpawnTime = 0.0f;
                this.cloudSpawnTime = (float)Game1.RandMinMax(5, 10);
                for (int i = 0; i < this.clouds.Count; ++i)
                {
                    if ((double)this.clouds[i].velocity.X > 0.0 && (double)this.clouds[i].position.X > 2200.0 || (double)this.clouds[i].velocity.X < 0.0 && (double)this.clouds[i].position.X < -200.0)
                        this.SpawnCloud(i);
                }
            }
            Vector2 center = WorldManager.world.Renderable.Center;
            Vector2 vector2 = center - new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);
            for (int index = 0; index < this.clouds.Count; ++index)
            {
                Scenery.Cloud cloud = this.clouds[index];
                ((Renderable)cloud.image).BlendMode = BlendMode.AlphaBlend;
                cloud.position += cloud.velocity * delta;
                // A layer ID of -1 means the cloud ignores parallax.
                if (cloud.layerID != -1)
                {
                    float num = (float)(1.0 - ((double)cloud.layerID + 1.0) / ((double)this.backgroundLayers.Count + 1.0));
                    ((Renderable)cloud.image).Position = cloud.position + new Vector2(-vector2.X * num, vector2.Y * num * 0.5f);
                }
                else
                    ((Renderable)cloud.image).Position = cloud.position;
            }
        }

        private class Cloud
        {
            public Sprite image;
            public int layerID;
            public float life;
            public float maxLife;
            public Vector2 velocity = Vector2.Zero;
            public Vector2 position = Vector2.Zero;
        }
    }
}
