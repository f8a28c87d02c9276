/*
 * A projectile that grows a rock shard out of the terrain instead of damaging on impact. The first
 * Explode call aligns the shard with the terrain normal at its scale of zero and starts the
 * landing animation. For one second after that, Update shakes the camera, sprays debris bursts and
 * stretches the shard. Then it stamps the shard into the terrain, adds a destruction blast at
 * every structure and runs the base explosion. Because doLandAnim is set, later Explode calls do
 * nothing, so the real explosion comes only through Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace Fly
{
    class MakeMountainShot : Shot
    {
        private Sprite shard;
        bool wasInLava = false;

        bool wasInGround = false;

        /// <summary>
        /// Unit terrain normal at the impact point, set in Explode; it orients the shard.
        /// </summary>
        Vector2 mountainDir = new Vector2();
        private float animTime = 0;
        private bool doLandAnim = false;

        /// <summary>
        /// Starts above the 0.2 s threshold, so a burst of effects and debris appears on the very
        /// first landing frame.
        /// </summary>
        private float effectTime = 1f;

        public MakeMountainShot()
        {

            renderable = new Sprite();
            shard = new Sprite();

        }


        public override void Init()
        {
            base.Init();
            // With no radius and no damage, the shot harms nothing itself; destruction comes from
            // the terrain blasts once the shard is fully grown.
            blastRadius = 0;
            explodeName = "Content/Effects/buildprogress.txt";
            damage = 0;
            

            RefreshForLevel();
        }

        protected override void RefreshForLevel()
        {
            Sprite sprite = renderable as Sprite;
            // Drawn just above Terrain.BaseZ, while the shard uses BaseZ - 0.001, on the other
            // side of that layer.
            sprite.Z = Terrain.BaseZ + 0.001f;
            sprite.Show();
            // Owner 0 gets the blue textures and any other owner the red ones. A shotLevel outside
            // 0–2 keeps the current texture.
            if (owner == 0)
            {
                if (shotLevel == 0)
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade0/shot_blue");
                if (shotLevel == 1)
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade1/shot_blue");
                if (shotLevel == 2)
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade2/shot_blue");
            }
            else
            {
                if (shotLevel == 0)
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade0/shot_red");
                if (shotLevel == 1)
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade1/shot_red");
                if (shotLevel == 2)
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade2/shot_red");
            }

            // Shifting the sprite bounds by -Position makes BBox relative to the shot's own
            // position.
            BBox = MoreMath.Translate(sprite.BoundingBox, new Vector3(-Position, 0));

            shard.SetTexture("Buildings/MountainMover/shard");

           

            base.RefreshForLevel();
        }

        protected override void ExplodeTest()
        {
            base.ExplodeTest();
        }

        public override void Update(float delta)
        {
            // Points the sprite along its velocity: the atan2 heading plus a quarter turn.
            renderable.Rotation = (float)Math.Atan2(velocity.Y, velocity.X) + MoreMath.PI * 0.5f;

            if (doLandAnim)
            {
                animTime += delta;
                ViewContext.Active.camera.Shake(0.1f, 5f);

                Vector2 pos = renderable.Position;

                DebugDraw.DrawLine(renderable.Position, pos, Color.White);

                // A burst fires every 0.2 s. Its debris count, 15 + 40 × animTime, grows as the
                // shard rises: at animTime 0.5 the loop runs 35 times.
                if (effectTime > 0.2f)
                {
                    GEffect landEffect = GEffect.LoadEffectFromFile("Content/Effects/build.txt", Game1.content);
                    landEffect.Z = renderable.Z + 0.01f;
                    landEffect.Position = pos;
                    landEffect.Scale = new Vector2(0.75f);
                    landEffect.Show();
                    landEffect.Start();
                    landEffect.Release();
                    effectTime = 0;

                    // Debris starts inside a square reaching 0.4 of the shard's width on each side
                    // of the impact point.
                    Vector2 minPos = pos - new Vector2(shard.Size.X * 0.4f);
                    Vector2 maxPos = pos + new Vector2(shard.Size.X * 0.4f);
    
                    for (int i = 0; i < 15 + 40*animTime; i++)
                    {
                        // Sizes run from 8 to 28. Speed scales by (50 - size), so small pieces fly
                        // faster, and by (1 + animTime), so later bursts are more violent.
                        float size = (float)Game1.Rand.NextDouble() * 20 + 8;
                        

                        Vector2 dir = new Vector2((float)Game1.Rand.NextDouble()-0.5f,(float)Game1.Rand.NextDouble()-0.5f);
                        dir *= (50-size)* (Game1.RandMinMax(10,25)) * (1+animTime);
                        // Equal red, green and blue values give a grey shade, with alpha fully
                        // opaque.
                        byte v = (byte)(Game1.RandMinMax(0,1) * 50);
                        DebrisManager.AddDebris(new Vector2(Game1.RandMinMax(minPos.X, maxPos.X), Game1.RandMinMax(minPos.Y, maxPos.Y)), dir, size,new Color((int)v,v,v,255));
                    }

                }

                effectTime += delta;

                // Only the height scale changes; Cubp moves it from 0.1 toward 1 as animTime goes
                // from 0 to 1.
                shard.Scale = new Vector2(1, MoreMath.Cubp(0.1f, 1, animTime));
                // The shard is stamped using its own texture, position, rotation and origin, so
                // the terrain keeps the final grown shape.
                if (animTime >= 1.0f)
                {
                    Terrain.StampTerrain(shard.TextureName, shard.Position, shard.Rotation, shard.Origin);

                    //Basically collapse all buildings
                    List<GameObj> objs = GOUpdater.GetAllObjsByType(CannonObjType.Structure);
                    for (int i = 0; i < objs.Count; i++)
                    {
                        // Both blast radii come from 0.4 of the shot sprite's diagonal, the outer
                        // one 1.2 times larger. Each blast is centred a quarter of the building's
                        // height in negative Y from its centre.
                        float size = renderable.Size.Length() * 0.4f;
                        TerrainLandBlaster.AddDestruction(objs[i].Renderable.Center + objs[i].Renderable.Size * new Vector2(0,-0.25f), size, size * 1.2f, -1);
                    }



                    shard.Hide();
                    base.Explode();
                    Grass.Blast(Position, 100);
                    ViewContext.Active.camera.Shake(0.2f, 15f);
                }
                shieldImpactTimer = 1;

            }

            base.Update(delta);
        }

        /// <summary>
        /// Only the first call acts. It plays the rumble, places the shard and arms the landing
        /// animation that Update runs.
        /// </summary>
        public override void Explode()
        {
            if (!doLandAnim)
            {
                SoundMgr.PlaySound("Sound/rumble", 1.0f, 0, 0);
                
                doLandAnim = true;

                mountainDir = Terrain.Normal(renderable.Center, 20);
                mountainDir.Normalize();

                float angle = (float)Math.Atan2(mountainDir.Y, mountainDir.X);

                // The shard's base is sunk a quarter of its height against the normal. With the
                // origin at its bottom centre and a quarter-turn rotation, its height axis lies
                // along the normal, so stretching it in Y makes it grow out of the ground.
                shard.Position = Renderable.Center + shard.Size.Y * -mountainDir * 0.25f;
                shard.Rotation = angle + MoreMath.PI * 0.5f;
                shard.Origin = new Vector2(0.5f, 1.0f);
                shard.Z = Terrain.BaseZ - 0.001f;

                // At zero scale the shard is invisible until Update's first Cubp value.
                shard.Scale = Vector2.Zero;

                shard.Show();

                Grass.Blast(Position, 100);
            }
            
        }

        /// <summary>
        /// The shard is a separate sprite, so it is hidden here before the base shutdown.
        /// </summary>
        public override void Shutdown()
        {
            shard.Hide();
            base.Shutdown();
        }
    }
}
