/*
 * Runs a fixed pool of 256 debris sprites that fly under gravity, bounce off terrain, spin and
 * fade out over five seconds. InitDebris must run first, since the array holds nulls until then.
 * AddDebris then claims slots in ring order, overwriting the oldest once all are used, and Update
 * advances every slot each frame. Reset hides everything and marks all slots expired.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    static class DebrisManager
    {
        class Debris
        {
            public Sprite renderable;
            public Vector2 velocity;
            public float life = 5;
        }
        static Debris[] debris = new Debris[256];
        /// <summary>
        /// Next slot to claim; it wraps to 0 at the array length, so a returned sprite belongs to
        /// this debris only until 256 more are added.
        /// </summary>
        static int endOfDebris = 0;
        public static void InitDebris(Microsoft.Xna.Framework.Content.ContentManager cm)
        {
            for (int i = 0; i < debris.Length; ++i)
            {
                debris[i] = new Debris();
                debris[i].life = 0;
                debris[i].velocity = Vector2.Zero;
                debris[i].renderable = new Sprite();
                debris[i].renderable.SetTexture("debris0", cm);
                debris[i].renderable.Z = Terrain.BaseZ - 0.19f;
                debris[i].renderable.Hide();
                
                debris[i].renderable.Color = Color.Black;
            }
        }

        /// <summary>
        /// The shorthand overloads make a square of the given size, defaulting to black, Z 0.381
        /// and the debris0 texture.
        /// </summary>
        public static void AddDebris(Vector2 pos, Vector2 vel, float size)
        {
            AddDebris(pos, vel, new Vector2(size), Color.Black, 0.381f, "debris0");
        }

        public static void AddDebris(Vector2 pos, Vector2 vel, float size, Color col)
        {
            AddDebris(pos, vel, new Vector2(size), col, 0.381f, "debris0");
        }
        public static void AddDebris(Vector2 pos, Vector2 vel, float size, Color col, float z, string tex)
        {
            AddDebris(pos, vel, new Vector2(size), col, z, tex);
        }

        /// <summary>
        /// Copies the sprite's position, size, color, Z, texture, rotation and origin onto a pooled
        /// sprite and returns that sprite for further changes.
        /// </summary>
        public static Sprite AddDebris(Sprite spr, Vector2 vel)
        {            
            Sprite debris = AddDebris(spr.Position, vel, spr.Size, spr.Color, spr.Z, spr.TextureName);
            debris.Rotation = spr.Rotation;
            debris.Origin = spr.Origin;
            return debris;
        }

        public static Sprite AddDebris(Vector2 pos, Vector2 vel, Vector2 size, Color col, float z, string tex)
        {
            if (endOfDebris >= debris.Length)
                endOfDebris = 0;
            debris[endOfDebris].velocity = vel;
            debris[endOfDebris].renderable.Position = pos;
            debris[endOfDebris].renderable.Show();
            debris[endOfDebris].renderable.Alpha = 255;
            debris[endOfDebris].renderable.Color = col;
            debris[endOfDebris].life = 5;
            debris[endOfDebris].renderable.Z = z;
            debris[endOfDebris].renderable.SetTexture(tex, Game1.content);
            debris[endOfDebris].renderable.Size = size;
            debris[endOfDebris].renderable.Rotation = 0.0f;
            ++endOfDebris;
            return debris[endOfDebris - 1].renderable;
        }
        static Vector2 gravity = new Vector2(0, 250);
        static float restitution = 0.4f;
        /// <summary>
        /// Terrain collision runs only on every second frame, with the time step doubled to cover
        /// the skipped frame.
        /// </summary>
        static int updateEveryNFrame = 2;
        static int frameCount = 0;
        private static void UpdateDebris(int i, float delta)
        {
            debris[i].life -= delta;
            // Over the last second, alpha is pulled toward 0 by 1 − life each frame, for example
            // halfway at life 0.5; expired slots stop moving.
            if(debris[i].life < 1)
                debris[i].renderable.Alpha = (byte)MoreMath.Lerp((float)debris[i].renderable.Alpha, 0.0f, 1.0f - debris[i].life);
            if (debris[i].life < 0)
                return;
            float velLengthSqrd = debris[i].velocity.LengthSquared();
            if (frameCount % updateEveryNFrame == 0)
            {
                debris[i].velocity += gravity * delta * (float)updateEveryNFrame;
                Vector2 newpos = debris[i].renderable.Position + debris[i].velocity * delta * (float)updateEveryNFrame;
                Vector2 collision = Vector2.Zero;
                // On a hit the debris stays in place. It bounces only if its speed before this
                // step exceeded 16, reflecting about the terrain normal and keeping 40% of its
                // speed.
                if (Terrain.LinearCast(debris[i].renderable.Position, newpos, out collision) == false)
                    debris[i].renderable.Position = newpos;
                else if (velLengthSqrd > 16 * 16)
                {
                    Vector2 normal = Terrain.Normal(collision, 2);

                    debris[i].velocity = Vector2.Reflect(debris[i].velocity, normal) * restitution;
                }
            }
            else
            {
                // Frames between collision checks integrate motion without any terrain test.
                Vector2 newpos = debris[i].renderable.Position + debris[i].velocity * delta;
                debris[i].renderable.Position = newpos;
                debris[i].velocity += gravity * delta;
            }
            // Spin rate grows with squared speed: speed 80 gives 6400/200/16 = 2 radians per
            // second, turning with the sign of the X velocity.
            if (debris[i].velocity.X > 0)
                debris[i].renderable.Rotation += (velLengthSqrd / 200.0f) / (16.0f) * delta;
            else
                debris[i].renderable.Rotation -= (velLengthSqrd / 200.0f) / (16.0f) * delta;
        }

        public static void Update(float delta)
        {
            ++frameCount;
            for (int i = 0; i < debris.Length; ++i)
            {
                UpdateDebris(i, delta);
            }
        }

        public static void Reset()
        {
            for (int i = 0; i < debris.Length; ++i)
            {
                debris[i].renderable.Hide();
                // Negative life keeps the slot from moving until AddDebris reuses it.
                debris[i].life = -1;
            }
        }
    }
}
