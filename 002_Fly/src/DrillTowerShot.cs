/*
 * Drives a projectile that burrows through terrain and raises a shard where it comes out.
 * ExplodeTest points the sprite along its velocity and samples terrain coverage at a point one
 * frame ahead. When coverage first exceeds one half, the shot is marked as underground and its
 * trail stops. When it later reaches open space, the land animation begins, with a zero-scale
 * shard placed to point along the exit direction. Update then grows the shard over one second
 * while spawning effects, debris and camera shake. Explode stamps the shard into the terrain; the
 * shot deals no damage and has no blast radius.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Fly
{
    class DrillTowerShot : InverseShot
    {
        Sprite shard;
        bool wasInLava = false;
        bool wasInGround = false;
        Vector2 mountainDir;
        float animTime = 0f;
        bool doLandAnim = false;
        float effectTime = 1f;
        
        public DrillTowerShot()
        {
            renderable = new Sprite();
            shard = new Sprite();
        }
        
        public override void Init()
        {
            base.Init();
            // These values are set after base.Init, so they override whatever the base sets for
            // damage, radius and explosion effect.
            blastRadius = 0f;
            explodeName = "Content/Effects/buildprogress.txt";
            damage = 0f;
            RefreshForLevel();
        }

        protected override void RefreshForLevel()
        {
            Sprite sprite = renderable as Sprite;
            // The shot is drawn just above the terrain's base Z, while the shard is placed just
            // below it.
            sprite.Z = Terrain.BaseZ + 0.001f;
            sprite.Show();

            // Every owner other than 0 gets the red textures.
            if (owner == 0)
            {
                if (shotLevel == 0)
                {
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade0/shot_blue");
                }
                if (shotLevel == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade1/shot_blue");
                }
                if (shotLevel == 2)
                {
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade2/shot_blue");
                }
            }     
            else
            {
                if (shotLevel == 0)
                {
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade0/shot_red");
                }
                if (shotLevel == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade1/shot_red");
                }
                if (shotLevel == 2)
                {
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade2/shot_red");
                }
            }
            

            // The sprite's bounds are shifted by -Position, which expresses the box relative to
            // the shot's own position.
            BBox = MoreMath.Translate(sprite.BoundingBox, new Vector3(-Position, 0f));

            // Only shot levels 0–2 choose a shard texture. Other levels keep whatever shard
            // texture was set before.
            if (shotLevel == 0)
            {
                shard.SetTexture("Buildings/MountainMover/shard");
            }
            if (shotLevel == 1)
            {
                shard.SetTexture("Buildings/MountainMover/shard1");
            }
            if (shotLevel == 2)
            {
                shard.SetTexture("Buildings/MountainMover/shard2");
            }
            
            base.RefreshForLevel();
        }

        protected override void ExplodeTest()
        {
            // atan2 gives the travel angle from +X, and the quarter turn lines the sprite art up
            // with it.
            renderable.Rotation = (float)Math.Atan2(velocity.Y, velocity.X) + MoreMath.PI * 0.5f;
            Vector2 testPoint = Vector2.Zero;

            // Once underground, the look-ahead subtracts acceleration instead of adding it.
            // Example: velocity (100,0), acceleration (0,50), lastDelta 0.1. In the air the test
            // point is Center+(10,0.5); underground it is Center+(10,-0.5).
            if (wasInGround)
            {
                testPoint = Center + (velocity - aceleration * lastDelta) * lastDelta;
            }
            else
            {
                testPoint = Center + (velocity + aceleration * lastDelta) * lastDelta;
            }


            float xSize = renderable.Size.X;
            float ySize = renderable.Size.Y;
            
            // On every test, BBox is replaced by a box the size of the sprite, centred on the
            // origin. This discards the box set in RefreshForLevel.
            BoundingBox bbox = new BoundingBox(new Vector3(-xSize * 0.5f, -ySize * 0.5f, 0f), new Vector3(xSize * 0.5f, ySize * 0.5f, 0f));

            BBox = bbox;

            DebugDraw.DrawCircle(testPoint, 5f, Color.Yellow);
            // Coverage is measured over a 10×10 square around the test point, and more than half
            // covered counts as inside the terrain.
            bool coverage = Terrain.GetCoverage(new BoundingBox(new Vector3(testPoint - new Vector2(5f), 0f),
                               new Vector3(testPoint + new Vector2(5f), 0f))) > 0.5f;
            
            // wasInGround only ever becomes true here and is never cleared, so the trail stops for
            // good at first contact.
            if (coverage)
            {
                wasInGround = true;
                trail.Stop();
            }
            
            if (!wasInGround)
            {
                if (coverage)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        float speed = (float)Game1.Rand.NextDouble() * 20f + 8f;

                        
                        Vector2 vel = new Vector2((float)Game1.Rand.NextDouble() - 0.5f,
                                                           (float)Game1.Rand.NextDouble() - 0.5f);
                        vel = vel * (50f - speed) *
                                        Game1.RandMinMax(10, 25);

                        byte grey = (byte)(Game1.RandMinMax(0, 1) * 50);
                        DebrisManager.AddDebris(renderable.Position, vel, speed,
                                                new Color((int)grey, grey, grey, 255));
                    }
                }
            }

            // This runs once. It needs the shot to have been underground and now be in open space,
            // and doLandAnim then latches so it cannot run again.
            if (wasInGround && !coverage && !doLandAnim)
            {
                doLandAnim = true;
                // The normalised exit velocity gives the direction the shard will point and grow
                // along.
                mountainDir = velocity;
                mountainDir.Normalize();
                float angle = (float)Math.Atan2(mountainDir.Y, mountainDir.X);
                // The shard is set back from the shot's centre by a quarter of its height, against
                // the travel direction. Its bottom-centre origin anchors it there, and it starts
                // at zero scale so the land animation can grow it.
                shard.Position = base.Renderable.Center + shard.Size.Y * -mountainDir * 0.25f;
                shard.Rotation = angle + MoreMath.PI * 0.5f;
                shard.Origin = new Vector2(0.5f, 1f);
                shard.Z = Terrain.BaseZ - 0.001f;
                shard.Scale = Vector2.Zero;
                shard.Show();

                Grass.Blast(Position, 100f);
            }
        }

        public override void Update(float delta)
        {
            // This runs every frame from the exit until Explode sets exploded.
            if (doLandAnim && !exploded)
            {
                //animate shard
                animTime += delta;
                ViewContext.Active.camera.Shake(0.1f, 5f);

                Vector2 basePos = renderable.Position;

                DebugDraw.DrawLine(renderable.Position, basePos, Color.White);

                //add debris and launch effect
                if (effectTime > 0.2f)
                {
                    GEffect low = GEffect.LoadEffectFromFile("Content/Effects/build.txt", Game1.content);
                    low.Z = renderable.Z + 0.01f;
                    low.Position = basePos;
                    low.Scale = new Vector2(0.75f);
                    low.Show();
                    low.Start();
                    // The effect is started, then released straight away, and the shot keeps no
                    // reference to it.
                    low.Release();
                    effectTime = 0f;

                    // The same scalar is used for X and Y, so debris spawns in a square 0.4
                    // shard-widths either side of the base position on both axes.
                    Vector2 leftPos = basePos - new Vector2(shard.Size.X * 0.4f);
                    Vector2 rightPos = basePos + new Vector2(shard.Size.X * 0.4f);
                    
                    // The debris count grows with animation time. At animTime 0 the loop runs 15
                    // times, at 0.5 it runs 35 times, and at 1 it runs 55 times.
                    for (int i = 0; i < (15f + 40f * animTime); i++)
                    {
                        float speed = (float)Game1.Rand.NextDouble() * 20f + 8f;

                        Vector2 vel = new Vector2((float)Game1.Rand.NextDouble() - 0.5f,
                                                           (float)Game1.Rand.NextDouble() - 0.5f);

                        // Speed falls in [8, 28), so the (50 - speed) factor is larger for slower
                        // particles. The direction components lie in [-0.5, 0.5), and everything
                        // is scaled up by (1 + animTime).
                        vel = vel * (50f - speed) *
                              Game1.RandMinMax(10, 25) * (1f + animTime);

                        byte grey = (byte)(Game1.RandMinMax(0, 1) * 50);

                        DebrisManager.AddDebris(new Vector2(Game1.RandMinMax(leftPos.X, rightPos.X),
                                                            Game1.RandMinMax(leftPos.Y, rightPos.Y)),
                                                vel, speed, new Color((int)grey, grey, grey, 255));
                    }
                }
                effectTime += delta;

                // X scale stays 1, while Y scale comes from MoreMath.Cubp with bounds 0.1 and 1,
                // driven by animTime.
                shard.Scale = new Vector2(1f, MoreMath.Cubp(0.1f, 1f, animTime));
                
                // After one second of animation the shot explodes. That sets exploded, which ends
                // this block.
                if (animTime >= 1f)
                {
                    Explode();
                }

                shieldImpactTimer = 1f;
            }
            base.Update(delta);

        }

        public override void Explode()
        {
            // The shard's texture is stamped into the terrain with the shard's final position,
            // rotation and origin, so the shape remains after the sprite is hidden.
            Terrain.StampTerrain(shard.TextureName, shard.Position, shard.Rotation, shard.Origin);
            shard.Hide();
            base.Explode();

            Grass.Blast(Position, 100f);
            ViewContext.Active.camera.Shake(0.2f, 15f);
        }

        public override void Shutdown()
        {
            // The shard is hidden here as well, which covers a shot that shuts down before its
            // animation reaches Explode.
            shard.Hide();
            base.Shutdown();
        }
    }
}
