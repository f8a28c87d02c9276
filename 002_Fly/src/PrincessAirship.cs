/*
 * Draws the princess's dirigible as a body sprite with five attached sprites: two gears, a big and
 * a small propeller, and a rope. They are held in an array indexed by the Sprites enum. After the
 * base Airship update, Update copies the body's mirroring, scale and visibility onto all five. It
 * then places each one at a fixed offset in the body's rotated frame and gives each its own depth.
 * The two propellers fake spinning by squashing their height with a sine of totalTime, and the
 * gears spin at a rate tied to vt. Shutdown hides all five after the base shutdown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class PrincessAirship : Airship
    {
        /// <summary>
        /// The enum values are the array indexes, so they must stay within 0 to 4 to match the
        /// five-slot array.
        /// </summary>
        enum Sprites
        {
           gear1 = 0,
           gear2 = 1,
           propBig = 2,
           propSmall = 3,
           rope = 4
        }

        /// <summary>
        /// Each slot is filled in the constructor. Update and Shutdown rely on all five being
        /// non-null.
        /// </summary>
        Sprite[] sprites = new Sprite[5];


        public PrincessAirship(int p)
            : base(p)
        {
            renderable = new Sprite("Dirigible/Princess/body");
            renderable.Scale = new Vector2(0.7f, 0.7f);
            renderable.Origin = new Vector2(0.5f, 0.5f);
            renderable.Z = Terrain.BaseZ - 0.02f;
            renderable.Show();

            sprites[(int)Sprites.propBig] = new Sprite("Dirigible/Princess/propBig");
            sprites[(int)Sprites.propSmall] = new Sprite("Dirigible/Princess/propSmall");
            sprites[(int)Sprites.gear1] = new Sprite("Dirigible/Princess/gear");
            sprites[(int)Sprites.gear2] = new Sprite("Dirigible/Princess/gearSm");
            sprites[(int)Sprites.rope] = new Sprite("Dirigible/Princess/rope");
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].Show();
            }
        }


        public override void Update(float delta, float vt, Vector2 velocity, Vector2 pos, bool v)
        {
            base.Update(delta, vt, velocity, pos, v);

            //Sprites on initialization face right. Flip hframe to face left.
            float direction = 1;
            if (renderable.SpriteEffects == SpriteEffects.FlipHorizontally)
                direction = -1;

            Vector2 facing = new Vector2((float)Math.Cos((double)renderable.Rotation), (float)Math.Sin((double)renderable.Rotation));

            // The shared scale set here is overwritten below for the two propellers.
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].SpriteEffects = renderable.SpriteEffects;
                sprites[i].Scale = renderable.Scale;
                sprites[i].Visible = renderable.ShouldRender();
            }
            // The propellers and gear1 sit just behind the body, while gear2 and the rope are
            // drawn just in front of it.
            sprites[(int)Sprites.propBig].Z = renderable.Z - 0.00001f;
            sprites[(int)Sprites.propBig].Position = renderable.Center + new Vector2(facing.Y, -facing.X) * renderable.Size.Y * 0.19f + (facing * renderable.Size.X * (-0.45f) * direction);
            sprites[(int)Sprites.propBig].Rotation = renderable.Rotation;
            // The height is lerped from full toward zero by (sin + 1) / 2, so it changes from full
            // height when the sine is -1 to flat when it is 1. The big propeller uses (totalTime +
            // 0.5) * 30 and the small one totalTime * 15, so the big one flickers twice as fast
            // and out of step with the small one.
            sprites[(int)Sprites.propBig].Scale = Vector2.Lerp(renderable.Scale, new Vector2(renderable.Scale.X, 0), (float)((Math.Sin((double)((this.totalTime + 0.5f)* 30)) + 1) / 2));

            sprites[(int)Sprites.propSmall].Z = renderable.Z - 0.00001f;
            sprites[(int)Sprites.propSmall].Position = renderable.Center + new Vector2(facing.Y, -facing.X) * renderable.Size.Y * 0.19f + (facing * renderable.Size.X * (-0.47f) * direction);
            sprites[(int)Sprites.propSmall].Rotation = renderable.Rotation;
            sprites[(int)Sprites.propSmall].Scale = Vector2.Lerp(renderable.Scale, new Vector2(renderable.Scale.X, 0), (float)((Math.Sin((double)(this.totalTime * 15)) + 1) / 2)); ;

            sprites[(int)Sprites.gear1].Z = renderable.Z - 0.00001f;
            sprites[(int)Sprites.gear1].Position = renderable.Center + new Vector2(facing.Y, -facing.X) * renderable.Size.Y * -0.19f + (facing * renderable.Size.X * (-0.29f)*direction);
            // The gears build up rotation rather than copying the body's. They turn in opposite
            // directions at clamp(vt * 3, 1, 10) radians per second, so they keep moving at 1
            // radian per second when idle.
            sprites[(int)Sprites.gear1].Rotation += MoreMath.Clamp(vt * 3, 1f, 10f) *delta;

            sprites[(int)Sprites.gear2].Z = renderable.Z + 0.00001f;
            sprites[(int)Sprites.gear2].Position = renderable.Center + new Vector2(facing.Y, -facing.X) * renderable.Size.Y * -0.19f + (facing * renderable.Size.X * (-0.24f) *direction);
            sprites[(int)Sprites.gear2].Rotation -= MoreMath.Clamp(vt * 3, 1f, 10f) * delta;

            sprites[(int)Sprites.rope].Z = renderable.Z + 0.00002f;
            sprites[(int)Sprites.rope].Position = renderable.Center + new Vector2(facing.Y, -facing.X) * renderable.Size.Y * -0.35f + (facing * renderable.Size.X * (-0.09f) * direction);
            // The rope keeps the body's rotation, so it hangs at a fixed angle relative to the
            // hull.
            sprites[(int)Sprites.rope].Rotation = renderable.Rotation;
            

        }
        public override void Shutdown()
        {
            base.Shutdown();
            for (int i = 0; i < sprites.Length; i++)
            {
                sprites[i].Hide();
            }
        }
    }
}
