/*
 * Manages the sky behind a level: a sun sprite with rotating ray sprites, a stack of background
 * layers and a pool of drifting clouds. All of them shift with the camera for parallax.
 * RefreshForWorld must run before the update methods, because it creates the layer lists they
 * index. It reads the level XML for cloud textures, layer settings and the sun offset, then seeds
 * the cloud pool. Each frame, Update fades any old sky and moves the clouds, while UpdateForView
 * places the sun, rays and layers from the camera's offset to the world center.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;

namespace Fly
{
    public class Scenery
    {
        public List<Sprite> backgroundLayers;
        /// <summary>
        /// Parallel to backgroundLayers: entry i holds the layer attribute of sprite i and drives
        /// both its depth and its parallax.
        /// </summary>
        public List<int> backgroundLayerIDs;
        public Sprite sun;
        public int numBursts;
        /// <summary>
        /// Sixteen ray sprites spread evenly around the sun; UpdateForView shows only the first
        /// numBursts.
        /// </summary>
        private Sprite[] starburst = new Sprite[16];
        private bool autoFog;
        private Levels.LevelInfo levelInfo;
        public Sprite oldSky;
        public Vector2 sunOffset;
        public List<string> cloudNames = new List<string>();
        private List<string> names;
        /// <summary>
        /// Overwritten with sunOffset on every Update, so this starting value lasts only until the
        /// first Update.
        /// </summary>
        private Vector2 sunPos = new Vector2(500f, 100f);
        /// <summary>
        /// Seconds between cloud respawn checks, rerolled between 5 and 10 after each check.
        /// currCloudSpawnTime counts the time since the last check.
        /// </summary>
        private float cloudSpawnTime;
        private float currCloudSpawnTime;
        private List<Scenery.Cloud> clouds = new List<Scenery.Cloud>();

        public void SetSunMoonPos(Vector2 p)
        {
            this.sun.Position = p;
        }

        public Vector2 GetSunMoonPos()
        {
            return this.sun.Position;
        }

        /// <summary>
        /// Computes the offset for a layer from its parallax index, using a factor of 1 - (parallax
        /// + 1) / 5. Index 0 moves 0.8 of the horizontal camera offset and index 3 moves 0.2, while
        /// vertical motion is a quarter of that.
        /// </summary>
        public static Vector2 GetParallaxFactor(float parallax)
        {
            Vector2 center = WorldManager.world.Renderable.Center;
            Vector2 cameraOffset = center - new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);
            float factor = 1f - (parallax + 1f) / 5f;
            return new Vector2(-cameraOffset.X * factor, cameraOffset.Y * factor * 0.25f);
        }

        public Scenery(ContentManager cm)
        {
            this.sun = new Sprite("Scenery/Meadow/sunmoon", cm);
            this.sun.Z = 0.03f;
            this.sun.Scale = new Vector2(1.6f, 1.6f);
            this.sun.Color = new Color(210, 190, 200, 220);
            for (int index = 0; index < this.starburst.Length; ++index)
            {
                this.starburst[index] = new Sprite("Levels/FreeAirship/sun_ray", cm);
                this.starburst[index].Z = 0.02f;
                this.starburst[index].Origin = new Vector2(0.0f, 0.5f);
                // The rays start 2*pi/16 radians apart, and UpdateForView spins them all at the
                // same rate, so the spacing holds.
                this.starburst[index].Rotation = index * (MathHelper.TwoPi / this.starburst.Length);
            }
        }

        public void RefreshForWorld(string filename, ContentManager content)
        {
            // Hides and drops the previous level's layers, sun and rays before loading the new
            // one.
            this.Shutdown();
            this.cloudNames.Clear();
            this.sun.Position = new Vector2(500f, 0.0f);
            this.sun.Show();
            this.levelInfo = Levels.GetLevelInfoFor(filename);
            XDocument levelXml = this.levelInfo.levelXml;
            // Walks the direct children of the XML root element in document order.
            for (XElement element = (levelXml.FirstNode as XElement).Elements().FirstOrDefault(); element != null; element = element.ElementsAfterSelf().FirstOrDefault())
            {
                if (element.Name == "clouds")
                {
                    for (XElement child = element.Elements().FirstOrDefault(); child != null; child = child.ElementsAfterSelf().FirstOrDefault())
                    {
                        if (child.Name == "name")
                        {
                            // The text of each name child is one cloud texture name.
                            this.cloudNames.Add((child.FirstNode as XText).Value);
                        }
                    }
                }
                if (element.Name == "backgroundlayers")
                {
                    XElement child = element.Elements().FirstOrDefault();
                    this.autoFog = false;
                    int index = 0;
                    this.backgroundLayers = new List<Sprite>();
                    this.backgroundLayerIDs = new List<int>();
                    for (; child != null; child = child.ElementsAfterSelf().FirstOrDefault())
                    {
                        if (child.Name == "name")
                        {
                            // The layer attribute sets depth as layer * 0.05 + 0.05, so layer 2
                            // sits at 0.15. Image names come from levelInfo in order of
                            // appearance, not by layer.
                            this.backgroundLayerIDs.Add(int.Parse(child.Attribute("layer").Value));
                            this.backgroundLayers.Add(new Sprite(this.levelInfo.layerImageNames[index]));
                            this.backgroundLayers[index].Z = this.backgroundLayerIDs[index] * 0.05f + 0.05f;
                            if (child.Attribute("size") != null)
                                this.backgroundLayers[index].Size = XMLHelper.ParseVector2(child.Attribute("size").Value)[0];
                            if (child.Attribute("color") != null)
                            {
                                float[] values = XMLHelper.ParseVector(child.Attribute("color").Value);
                                // Color is given as four components, cast to bytes in R, G, B, A
                                // order.
                                this.backgroundLayers[index].Color = new Color((int)(byte)values[0], (int)(byte)values[1], (int)(byte)values[2], (int)(byte)values[3]);
                            }
                            this.backgroundLayers[index].Origin = Vector2.Zero;
                            this.backgroundLayers[index].Show();
                            ++index;
                        }
                    }
                }
                else if (element.Name == "sunoffset")
                {
                    this.sunOffset = XMLHelper.ParseVector2(element.Attribute("value").Value)[0];
                    if (element.Attribute("numbursts") != null)
                        this.numBursts = int.Parse(element.Attribute("numbursts").Value);
                }
            }
            // All rays are shown here; UpdateForView hides those beyond numBursts on its next
            // call.
            for (int index = 0; index < this.starburst.Length; ++index)
                this.starburst[index].Show();
            this.InitClouds(this.cloudNames);
        }

        public void Update(float delta)
        {
            if (WorldManager.world.Renderable == null)
                return;
            this.sunPos = this.sunOffset;
            if (this.oldSky != null)
            {
                this.oldSky.Show();
                // The old sky fades toward transparent at delta * 2 per update and is pinned just
                // above the first layer. This requires the layer list to exist.
                this.oldSky.Alpha = (byte)MoreMath.Lerp(this.oldSky.Alpha, 0.0f, delta * 2f);
                this.oldSky.Z = this.backgroundLayers[0].Z + 0.001f;
            }
            this.UpdateClouds(delta);
        }

        public void UpdateForView(Camera cam, float delta)
        {
            if (WorldManager.world.Renderable == null)
                return;
            Vector2 center = WorldManager.world.Renderable.Center;
            Vector2 cameraOffset = center - new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);
            // The sun gets the strongest parallax: with 3 layers its factor is 0.75, and its
            // vertical shift uses half that factor.
            float sunFactor = 1f - 1f / (this.backgroundLayers.Count + 1f);
            this.sun.Position = this.sunPos + new Vector2(-cameraOffset.X * sunFactor, cameraOffset.Y * sunFactor * 0.5f);
            this.sun.Alpha = byte.MaxValue;
            this.sun.Z = this.backgroundLayers[0].Z + 0.001f;
            for (int index = 0; index < this.starburst.Length; ++index)
            {
                if (this.numBursts > index)
                {
                    this.starburst[index].Show();
                    this.starburst[index].Position = this.sun.Position;
                    // Rays spin at 0.0325 radians per second.
                    this.starburst[index].Rotation += delta * 0.0325f;
                    this.starburst[index].Z = this.sun.Z - 0.0001f;
                }
                else
                    this.starburst[index].Hide();
            }
            for (int index2 = 0; index2 < this.backgroundLayers.Count; ++index2)
            {
                // With 3 layers, IDs 0, 1 and 2 move 0.75, 0.5 and 0.25 of the horizontal camera
                // offset. The vertical term is scaled by 0, so layers follow the camera only
                // horizontally.
                float layerFactor = 1f - (this.backgroundLayerIDs[index2] + 1f) / (this.backgroundLayers.Count + 1f);
                this.backgroundLayers[index2].Position = this.levelInfo.backgroundOffsets[index2] + new Vector2(-cameraOffset.X * layerFactor, cameraOffset.Y * layerFactor * 0f);
            }
        }

        /// <summary>
        /// Nulls the layer lists, so Update and UpdateForView cannot run until RefreshForWorld
        /// rebuilds them. Calling it when the lists are already null only hides the sun and rays.
        /// </summary>
        public void Shutdown()
        {
            if (this.backgroundLayers != null)
            {
                for (int index = 0; index < this.backgroundLayers.Count; ++index)
                    this.backgroundLayers[index].Hide();
                this.backgroundLayers.Clear();
                this.backgroundLayers = null;
                this.backgroundLayerIDs.Clear();
                this.backgroundLayerIDs = null;
            }
            if (this.sun != null)
                this.sun.Hide();
            if (this.starburst != null)
            {
                for (int index = 0; index < this.starburst.Length; ++index)
                    this.starburst[index].Hide();
            }
        }

        private void InitClouds(List<string> cNames)
        {
            this.names = cNames;
            bool createPool = false;
            int poolSize = 30;
            // The pool of 30 clouds is created only when it holds fewer than 30. Later calls reuse
            // it, hiding every cloud and respawning the first seven (poolSize / 4).
            if (this.clouds.Count < poolSize)
                createPool = true;
            for (int index = 0; index < poolSize; ++index)
            {
                if (createPool)
                {
                    Scenery.Cloud cloud = new Scenery.Cloud();
                    cloud.image = new Sprite();
                    this.clouds.Add(cloud);
                }
                this.clouds[index].image.Hide();
                if (index < poolSize / 4)
                {
                    this.SpawnCloud(index);
                    // The first seven clouds are then scattered across x 0 to 2048, instead of
                    // starting off screen at an edge.
                    this.clouds[index].position = new Vector2(Game1.RandMinMax(0, 2048), Game1.RandMinMax(0, 350));
                }
            }
        }

        private void SpawnCloud(int i)
        {
            // With no cloud names, the slot keeps its old texture and position and stays hidden.
            if (this.cloudNames.Count <= 0)
                return;
            int index = Game1.Rand.Next() % this.names.Count;
            this.clouds[i].image.SetTexture(this.names[index], Game1.content);
            // Picks a random background layer for the cloud to move with; this needs at least one
            // layer.
            this.clouds[i].layerID = Game1.Rand.Next() % this.backgroundLayers.Count;
            this.clouds[i].velocity = new Vector2(Game1.RandMinMax(-3, 3), Game1.RandMinMax(-0.5f, 0.5f));
            // Speed scales with the layer count plus one. With 3 layers, the x speed is up to 12
            // units per second in either direction.
            this.clouds[i].velocity *= this.backgroundLayers.Count + 1;
            // Clouds moving right start just left of x 0, and all others start just right of 2048.
            // Each gets a random height up to 350.
            if (this.clouds[i].velocity.X > 0)
                this.clouds[i].position = new Vector2(Game1.RandMinMax(-100, 0), Game1.RandMinMax(0, 350));
            else
                this.clouds[i].position = new Vector2(Game1.RandMinMax(2048, 2148), Game1.RandMinMax(0, 350));
            this.clouds[i].image.Scale = new Vector2(1f, 1f);
            this.clouds[i].image.Z = this.backgroundLayers[this.clouds[i].layerID].Z + 0.001f;
            this.clouds[i].image.Scale = new Vector2(1f, 1f);
            this.clouds[i].image.Show();
        }

        public void UpdateClouds(float delta)
        {
            this.currCloudSpawnTime += delta;
            // The respawn check runs only every 5 to 10 seconds. A cloud is recycled once it
            // passes 2200 moving right or -200 moving left, so a cloud with zero x speed is never
            // recycled.
            if (this.cloudSpawnTime < this.currCloudSpawnTime)
            {
                this.currCloudSpawnTime = 0.0f;
                this.cloudSpawnTime = Game1.RandMinMax(5, 10);
                for (int i = 0; i < this.clouds.Count; ++i)
                {
                    if (this.clouds[i].velocity.X > 0 && this.clouds[i].position.X > 2200 || this.clouds[i].velocity.X < 0 && this.clouds[i].position.X < -200)
                        this.SpawnCloud(i);
                }
            }
            Vector2 center = WorldManager.world.Renderable.Center;
            Vector2 cameraOffset = center - new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);
            for (int index = 0; index < this.clouds.Count; ++index)
            {
                Scenery.Cloud cloud = this.clouds[index];
                cloud.image.BlendMode = BlendMode.AlphaBlend;
                cloud.position += cloud.velocity * delta;
                // A layerID of -1 means no parallax. Otherwise the cloud uses its layer's factor,
                // with half of it applied vertically.
                if (cloud.layerID != -1)
                {
                    float factor = 1f - (cloud.layerID + 1f) / (this.backgroundLayers.Count + 1f);
                    cloud.image.Position = cloud.position + new Vector2(-cameraOffset.X * factor, cameraOffset.Y * factor * 0.5f);
                }
                else
                    cloud.image.Position = cloud.position;
            }
        }

        /// <summary>
        /// One pooled cloud: position is its unshifted drifting position, and image is drawn there
        /// plus the parallax offset.
        /// </summary>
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
