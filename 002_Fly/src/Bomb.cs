/*
 * Implements a fused bomb that falls under constant downward acceleration, starts flashing after
 * 1.5 seconds and explodes after 5 seconds. It also explodes when the point just ahead of it hits
 * terrain, or when it touches a structure or unit whose owner differs from its own. The
 * constructor starts the fuse sound and effect. Update advances the timer, fuse visuals, sound and
 * motion each frame. Explode runs at most once: it spawns the blast effect and sounds, deals
 * damage, carves terrain and sets Delete. Shutdown stops the sound and hides or releases the
 * sprites and effect.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    class Bomb : GameObj
    {
        public float timeAlive = 0;
        public float blastRadius;
        public float damage;
        public int owner;

        /// <summary>
        /// Shared by all bombs; each constructor takes the next value into tid, so bombs get
        /// distinct numbers in creation order.
        /// </summary>
        static int counter = 0;
        int tid = 0;
        public Vector2 Velocity;

        GEffect fuse;
        SoundMgr.SoundInstance fuseSnd;
        TextSprite shakeText;
        Sprite flicker;

        /// <summary>
        /// Explode can be triggered several times in one frame (timer, terrain probe, collisions);
        /// this flag makes the damage and effects happen once.
        /// </summary>
        bool exploded = false;

        Vector2 stuckOffset = Vector2.Zero;

        Vector2 lastMoveDir;
        int shakes = 0;
        float shakeTime;

        bool touched = false;
        GameObj stuckTo = null;

        
        public override bool IsType(int type)
        {
            if (type == CannonObjType.Bomb) return true;
            return base.IsType(type);
        }

        public Bomb()
        {
            renderable = new Sprite();
            (renderable as Sprite).SetTexture("bomb");
            renderable.Size = new Vector2(65, 65);
            renderable.Z = Terrain.BaseZ + 0.1f;
            renderable.Show();

            // The flicker sprite is built from the bomb sprite and drawn additively on top of it;
            // Update pulses its alpha to make the bomb flash.
            flicker = new Sprite(renderable as Sprite);
            flicker.Color = Color.White;
            flicker.Show();

            NoCollide = false;

            tid = counter++;
            UpdateBBox();

            fuse = GEffect.LoadEffectFromFile("Content/Effects/shotsmallbonus.txt", Game1.content);
            fuseSnd = SoundMgr.GetInstance("Sound/fuse");
            fuseSnd.Play();

            shakeText = new TextSprite();
            shakeText.Text = "Shake!";
            shakeText.SetFont("SoupOfJustice25", Game1.content);
        }

        private void UpdateBBox()
        {
            // The box is shrunk to 65% in X and Y, then made relative to the object by subtracting
            // Position.
            BoundingBox b = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.65f, 0.65f, 1));
            b.Min -= new Vector3(Position, 0);
            b.Max -= new Vector3(Position, 0);
            BBox = b;
        }

        public void Explode()
        {
            if (!exploded)
            {
                exploded = true;
                GEffect shotHit = GEffect.LoadEffectFromFile("Content/Effects/shotexplode2.txt", Game1.content);
                shotHit.Z = Terrain.BaseZ + 0.105f;
                shotHit.Position = Position;
                shotHit.Show();
                shotHit.Start();
                shotHit.Release();
                // Points the blast effect opposite the travel direction: for a velocity of (10,
                // 0), Atan2(0, -10) gives π.
                shotHit.Rotation = (float)Math.Atan2(-Velocity.Y, -Velocity.X);
                float s = 1;
                if (blastRadius > 0)
                {
                    // The effect scales with the radius: a radius of 60 gives 1.5 and 120 gives 3;
                    // a radius of zero or less keeps scale 1.
                    s = blastRadius / 60 * 1.5f;
                }
                shotHit.Scale = new Vector2(s, s);

                SoundMgr.PlaySound("Sound/shothit", 0.9f, Game1.RandMinMax(-0.5f, 0.5f), 0);
                SoundMgr.PlaySound("Sound/replaceImpact", 0.2f, Game1.RandMinMax(-1f, -0.25f), 0);


                Vector2 pos = renderable.Center;
                // Damage is centred on the sprite centre rather than on Position.
                Shot.DoDamageToGameObjects(pos, blastRadius, owner, damage, false, false);

                Delete = true;

                if (blastRadius > 0)
                {
                    // The third argument falls between 1.5r and 2.5r because NextDouble is in [0,
                    // 1); with r = 40 it lies between 60 and 100.
                    TerrainLandBlaster.AddDestruction(pos, blastRadius, blastRadius * 1.5f + (float)Game1.Rand.NextDouble() * blastRadius, owner);
                }
            }
        }

        public override void Update(float delta)
        {
            timeAlive += delta;

            flicker.DrawIterations = 3;
            // Alpha resets to zero each frame, so the bomb shows no flash during its first 1.5
            // seconds.
            flicker.Alpha = 0;

            if (timeAlive > 1.5f)
            {
                // (sin(30t)+1)/2 maps to 0–255, which gives about 4.8 flashes per second (30/2π).
                flicker.Alpha = (byte)((Math.Sin(timeAlive * 30) + 1) * 0.5 * 255);
            }

            if (timeAlive > 5f)
                Explode();

            // Probes where the centre will be after this step's velocity, with radius 5, so the
            // bomb explodes before it enters the ground.
            if(Terrain.PointCollide(Center + Velocity * delta, 5))
            {
                Explode();
            }
            DebugDraw.DrawBox(BBox, Color.White);

            // t ramps from 0 to 1 over the 5-second fuse, taking volume from 0.55 to 0.8 and pitch
            // from 0.25 to 0.75.
            float t = MoreMath.Clamp(timeAlive / 5, 0, 1);
            fuseSnd.Volume = t * 0.25f + 0.55f;
            fuseSnd.Pitch = MoreMath.Clamp(0.25f + t * 0.5f, -1, 1);

            fuse.Z = renderable.Z + 0.0001f;
            fuse.Show();
            fuse.Start();
            fuse.Scale = new Vector2(0.5f, 0.5f);
            // Rotating by -π/2 gives the sprite's "up" direction; half the height (32.5 for size
            // 65) places the fuse spark at the top edge, even when the bomb is rotated.
            float a = renderable.Rotation - MoreMath.PI * 0.5f;
            Vector2 dir = new Vector2((float)Math.Cos(a), (float)Math.Sin(a));
            fuse.Position = renderable.Center + dir * renderable.Size.Y * 0.5f;
            renderable.Color = Color.White;
            fuse.Color = Color.White;

            // Velocity is updated before position, at 50 units/s² toward positive Y.
            Velocity += new Vector2(0, 50) * delta;
            Position += Velocity * delta;

            base.Update(delta);
            shakeText.Hide();

            // The flicker sprite is synced after base.Update so that it matches the sprite as base
            // left it this frame.
            flicker.Position = renderable.Position;
            flicker.Z = renderable.Z + 0.0001f;
            flicker.Rotation = renderable.Rotation;
            flicker.BlendMode = BlendMode.Additive;
            flicker.Size = renderable.Size;

            DebugDraw.DrawBox(flicker.BoundingBox, Color.Red);
        }

        public override void OnFirstCollision(GameObj obj)
        {
            base.OnFirstCollision(obj);
        }

        public override void DoCollision(GameObj obj)
        {
            // Same-owner structures and units never detonate the bomb; both checks can match, and
            // the exploded flag absorbs the second call.
            if (obj.IsType(CannonObjType.Structure) && (obj as Structure).PlayerID != owner)
            {
                Explode();
            }
            if (obj.IsType(CannonObjType.Unit) && (obj as Unit).owner != owner)
            {
                Explode();
            }
            base.DoCollision(obj);
        }

        public override void Shutdown()
        {
            shakeText.Hide();
            flicker.Hide();
            fuseSnd.Stop();
            fuseSnd.Dispose();
            fuseSnd = null;
            fuse.Hide();
            fuse.Release();
            base.Shutdown();
        }
    }
}
