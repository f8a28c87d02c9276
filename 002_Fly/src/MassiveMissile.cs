/*
 * A player-owned missile. First it climbs toward a point at height 50, midway in X between its
 * owner's HQ and its target. Then it homes on the target's current position, steering along
 * waypoints from Game1.pather. While flying it carves terrain every half second, and it explodes
 * near the target or an enemy structure. If its life drops to 0 or below, it breaks into wreckage
 * instead. The launcher sets life, maxLife and target before the first Update.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class MassiveMissile : GameObj
    {
        SoundMgr.SoundInstance rocketLoop;

        public int ownerID = 0;
        GEffect trail;
        UIBar lifeBar;
        Sprite glow;
        Vector2 dir;
        Vector2 velocity = Vector2.Zero;
        List<Vector2> positions = new List<Vector2>(100);
        float acceleration = 250;
        int pathPoint = 0;
        float timeAlive = 0;
        /// <summary>
        /// Never changed here, so the check in Update passes and the path is recomputed each frame.
        /// </summary>
        float pathRefresh = float.MaxValue;
        float blastTimer = 0;
        /// <summary>
        /// Climb phase flag; it is cleared once the sprite center is within 50 units of the climb
        /// point.
        /// </summary>
        bool rising = true;
        int level = 0;
        float Damage = 50;

        public float life;
        public float maxLife;

        public GameObj target = null;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.MassiveMissile)
                return true;

            return base.IsType(type);
        }

        public MassiveMissile(int o, int l, String texture)
        {
            ownerID = o;
            renderable = new Sprite(texture);
            renderable.Show();
            // The collision box is 70% of the sprite's bounds in X and Y.
            BBox = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.7f, 0.7f, 1f));
            trail = GEffect.LoadEffectFromFile("Content/Effects/shottrail.txt", Game1.content);

            rocketLoop = SoundMgr.GetInstance("Sound/rocketloop");
            rocketLoop.IsLooped = true;
            // The loop starts silent; Update raises its volume by 0.5 per second, so it reaches
            // full volume after 2 seconds.
            rocketLoop.Play();
            rocketLoop.Volume = 0;

            level = l;
            Damage = 50f;

            lifeBar = new UIBar(Color.LightGreen, true);
            glow = new Sprite("Effects/graphics/blob");
            glow.Size = Vector2.Zero;
        }

        /// <summary>
        /// Example: 20 of 100 life counts as impaired, and 21 does not.
        /// </summary>
        bool Impaired
        {
            get { return life / maxLife <= 0.2f; }
        }

        public override void Update(float delta)
        {
            timeAlive += delta;

            lifeBar.SetPosition( renderable.Center + renderable.Size * new Vector2(0, 0.25f));
            lifeBar.Visible = true;
            lifeBar.SetPercent(life, maxLife);
            lifeBar.Update(delta);

            rocketLoop.Volume = MoreMath.Clamp(rocketLoop.Volume + delta * 0.5f, 0, 1);

            Vector2 target = Vector2.Zero;

            if (!rising)
            {
                // In the homing phase target must be set; squared distances are compared, so this
                // explodes within 20 units.
                target = this.target.Position;

                if (Vector2.DistanceSquared(target, Position) < 20 * 20)
                    Explode();
            }
            else
            {
                // Example: HQ at X 200 and target at X 1000 give a climb point of (600, 50).
                float x = Structure.PlayerMap[ownerID].HQ.Position.X + this.target.Position.X;
                target = new Vector2(x / 2, 50);

                if (Vector2.Distance(target, renderable.Center) < 50)
                    rising = false;
            }

            trail.Start();
            trail.Show();
            trail.Z = renderable.Z - 0.01f;
            // The trail sits behind the missile, against its velocity, 0.35 of the sprite height
            // from the center; at zero velocity trailDir stays zero and the trail sits at the
            // center.
            Vector2 trailDir = velocity;

            if (velocity.LengthSquared() > 0)
                trailDir.Normalize();

            trail.Position = renderable.Center - trailDir * renderable.Size.Y * 0.35f;

            DebugDraw.DrawCircle(trail.Position, 20f, Color.Red);

            trail.Scale = new Vector2(2);
            trail.TimeMod = 0.25f;

            if (pathRefresh > 0.25f)
            {
                pathPoint = 0;
                // FindPath refills positions by ref; with two or more points, steering starts at
                // index 1 and skips the first point.
                Game1.pather.FindPath(renderable.Center, target, ref positions);

                if (positions.Count > 1)
                    pathPoint = 1;
            }

            if (positions.Count > 0)
            {
                // Advances to the next waypoint within 20 units, then clamps to the last index so
                // the final point stays the goal.
                if (Vector2.DistanceSquared(positions[pathPoint], renderable.Center) < 20 * 20)
                    pathPoint++;

                if (pathPoint > positions.Count - 1)
                    pathPoint = positions.Count - 1;
                
                dir = positions[pathPoint] - renderable.Center;
                dir.Normalize();

                for (int i = 0; i < positions.Count - 1; i++)
                {
                    DebugDraw.DrawCircle(positions[i], 10, Color.White);
                    DebugDraw.DrawLine(positions[i], positions[i + 1], Color.White);
                }
            }

            // Accelerates at 250 units/s² along dir, then caps speed: 65 while climbing, 40 while
            // homing, 30 when impaired (this overrides both); a speed of 70 while climbing is
            // scaled to 65.
            velocity += dir * acceleration * delta;

            float maxVel = 65;

            if (!rising)
                maxVel = 40;

            if (Impaired)
            {
                maxVel = 30;
                // Fades toward gray at about 5 × delta per frame while impaired.
                renderable.Color = Color.Lerp(Renderable.Color, Color.Gray, delta * 5);
            }

            if (velocity.Length() > maxVel)
            {
                velocity.Normalize();
                velocity *= maxVel;
            }

            Position += velocity * delta;

            DebugDraw.DrawCircle(Position, 50, Color.White);

            // The sprite faces its velocity angle plus a quarter turn.
            renderable.Rotation = (float)Math.Atan2(velocity.Y, velocity.X) + MoreMath.PI * 0.5f;

            // blastTimer starts at 0, so the first carve happens on the first update after one
            // second alive and then every 0.5 s, with radius 0.35 of the sprite diagonal and owner
            // -1.
            if (timeAlive > 1f)
            {
                DebugDraw.DrawCircle(renderable.Center, renderable.Size.Length() * 0.2f, Color.White);

                blastTimer -= delta;

                if (blastTimer < 0)
                {
                    blastTimer = 0.5f;
                    float radius = renderable.Size.Length() * 0.35f;
                    TerrainLandBlaster.AddDestruction(renderable.Center, radius, radius * 1.1f, -1 );
                }
            }

            // Running out of life breaks the missile apart without the area damage of Explode.
            if (life <= 0)
                Destroy();

            base.Update(delta);

            // A random offset of up to 1 unit per axis is applied to the drawn sprite, after
            // base.Update.
            renderable.Position += new Vector2(Game1.RandMinMax(-1, 1), Game1.RandMinMax(-1, 1));

            glow.Position = trail.Position;
            glow.Z = renderable.Z - 0.1f;
            glow.Color = new Color(255, 255, 200);
            // The glow grows from the zero size set in the constructor toward twice the sprite
            // size.
            glow.Size = Vector2.Lerp(glow.Size, renderable.Size * 2, delta);
            glow.Show();
        }

        public override void DoCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Structure))
            {
                Structure str = obj as Structure;

                if (str.PlayerID != ownerID)
                {
                    // An enemy structure triggers the explosion only when the centers are closer
                    // than 0.35 of the structure's sprite diagonal, not on first box contact.
                    if (Vector2.Distance(str.Renderable.Center, renderable.Center) < str.Renderable.Size.Length() * 0.35f)
                        Explode();
                }
            }
            else if (obj.IsType(CannonObjType.Shot))
            {
                // An enemy shot that touches the missile is detonated.
                if ((obj as Shot).Owner != ownerID)
                    (obj as Shot).Explode();
            }

            base.DoCollision(obj);
        }

        public void TakeDamage(float damage)
        {
            float lastLife = life;
            // Life is not clamped; the bar animates from the previous fraction to the new one.
            life -= damage;

            lifeBar.ShowProgressFrom(lastLife / maxLife);

            if (Impaired)
            {
                // While impaired, each hit throws 20 gray debris pieces; indices 11 to 15 have
                // their speed scaled a second time, and 16 to 19 a third time, since both checks
                // apply to them.
                for (int i = 0; i < 20; i++)
                {
                    Vector2 dir = new Vector2((float)Game1.Rand.NextDouble() - 0.5f, -1.25f);
                    dir *= 120 + (float)Game1.Rand.NextDouble() * 50;

                    byte fadeMod = 0;
                    float texSize = 14;

                    if (i > 10)
                    {
                        dir *= 90 + (float)Game1.Rand.NextDouble() * 30;
                        texSize = 22;
                        fadeMod = 65;
                    }

                    if (i > 15)
                    {
                        dir *= 60 + (float)Game1.Rand.NextDouble() * 20;
                        texSize = 28;
                        fadeMod = 125;
                    }

                    Color color = Color.Gray;

                    // Color.Gray is 128 per channel, so fadeMod 65 gives 63 and 125 gives 3; the
                    // check stops a channel from wrapping below zero.
                    if (color.R - fadeMod > 0) color.R -= fadeMod;
                    if (color.G - fadeMod > 0) color.G -= fadeMod;
                    if (color.B - fadeMod > 0) color.B -= fadeMod;

                    DebrisManager.AddDebris(Position, dir, texSize, color, 0.5f, "debris0");
                }
            }
        }

        public void Explode()
        {
            // Example: level 2 gives radius 180 and damage 50; impaired, that becomes radius 135
            // and damage 25.
            float radius = 140 + level * 20;

            ViewContext.Active.camera.Shake(0.2f, 10);

            if (Impaired)
            {
                radius *= 0.75f;
                Damage *= 0.5f;
            }

            // Objects are damaged first, then terrain is carved out to 1.2 × radius, credited to
            // the owner.
            Shot.DoDamageToGameObjects(renderable.Center, radius, ownerID, Damage);
            
            TerrainLandBlaster.AddDestruction(renderable.Center, radius, radius * 1.2f, ownerID);

            GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/buildingexplode.txt", Game1.content);
            effect.Z = Terrain.BaseZ + 0.105f;
            effect.Position = renderable.Center;
            effect.Show();
            effect.Start();
            effect.Release();
            // The effect points back along the flight direction.
            effect.Rotation = (float)Math.Atan2(-velocity.Y, -velocity.X);
            effect.Scale = new Vector2(3 + level * 0.2f);
            effect.TimeMod = 0.7f;

            SoundMgr.PlaySound("Sound/replaceBuildingExplode", 0.8f + level * 0.1f, -0.5f - level * 0.2f, 0);

            Delete = true;
        }

        public void Destroy()
        {
            GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/buildingexplode.txt", Game1.content);
            effect.Z = Terrain.BaseZ + 0.105f;
            effect.Position = renderable.Center;
            effect.Show();
            effect.Start();
            effect.Release();
            effect.Rotation = (float)Math.Atan2(-velocity.Y, -velocity.X);
            effect.Scale = new Vector2(1 + level * 0.2f);
            effect.TimeMod = 1f;

            SoundMgr.PlaySound("Sound/replaceBuildingExplode", 0.8f + level * 0.1f, 0 - level * 0.2f, 0);

            // Cuts the sprite into a grid of 48-unit pieces, 1 to 5 per axis: a 100 × 150 sprite
            // gives 2 × 3 pieces (100/48 → 2, 150/48 → 3).
            int piecesX = (int)MoreMath.Clamp(renderable.Size.X / 48, 1, 5);
            int piecesY = (int)MoreMath.Clamp(renderable.Size.Y / 48, 1, 5);

            int xIncrement = (renderable as Sprite).textureWidth / piecesX;
            int yIncrement = (renderable as Sprite).textureHeight / piecesY;

            float xOffset = renderable.Size.X / piecesX;
            float yOffset = renderable.Size.Y / piecesY;

            int count = 0;

            for (int i = 0; i < piecesX; i++)
            {
                for (int j = 0; j < piecesY; j++)
                {
                    Vector2 size = new Vector2(xOffset, yOffset);
                    Vector2 offset = new Vector2(i * xOffset, j * yOffset);
                    Vector2 position = renderable.Center + renderable.Size * new Vector2(-0.5f) + offset + size * new Vector2(0.5f);
                    Rectangle rect = (renderable as Sprite).TextureRect;
                    // Each piece takes its share of the texture rect, offset from its origin by
                    // whole texture increments.
                    Rectangle partRect = new Rectangle(rect.X + i * xIncrement, rect.Y + j * yIncrement, xIncrement, yIncrement);

                    Wreckage wreck = new Wreckage();
                    (wreck.Renderable as Sprite).SetTexture((renderable as Sprite).TextureName);
                    // Size times the piece counts equals the whole sprite size.
                    wreck.Renderable.Size = size * new Vector2(piecesX, piecesY);
                    // Each piece gets a Z that is 0.001 higher than the last.
                    wreck.Renderable.Z = renderable.Z + count * 0.001f;
                    (wreck.Renderable as Sprite).TextureRect = partRect;
                    (wreck.Renderable as Sprite).textureWidth = partRect.Width;
                    (wreck.Renderable as Sprite).textureHeight = partRect.Height;
                    // Each piece gets a random X speed in [-50, 50] and -50 on Y, and lasts 30 of
                    // Life.
                    wreck.Velocity = new Vector2( Game1.RandMinMax(-50, 50), -50 );
                    wreck.Position = position;
                    wreck.Life = 30;

                    GOUpdater.Add(wreck);

                    count++;
                }
            }

            Delete = true;
        }

        public override void Shutdown()
        {
            // Stops and frees the sound, glow, life bar and trail that the missile created.
            glow.Hide();
            rocketLoop.Stop();
            rocketLoop.Dispose();

            lifeBar.Visible = false;
            lifeBar.Shutdown();
            trail.Stop();
            trail.Release();

            base.Shutdown();
        }
    }
}
