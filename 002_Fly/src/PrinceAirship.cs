/*
 * Draws the prince's dirigible as a body sprite with a balloon and two gears attached to it. After
 * the base Airship update, Update copies the body's mirroring and scale onto each extra sprite and
 * stacks them just behind the body in depth. It places each one at a fixed offset in the body's
 * rotated frame and spins the gears at a rate tied to vt. Shutdown hides the extra sprites before
 * the base shutdown.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class PrinceAirship : Airship
    {
        Sprite gear1, gear2, balloon;

        public PrinceAirship(int p) : base(p)
        {
            renderable = new Sprite("Dirigible/Utility/base_blue");
            renderable.Scale = new Vector2(0.8f, 0.8f);
            renderable.Show();

            balloon = new Sprite("Dirigible/Utility/balloon_blue");
            balloon.Show();

            gear1 = new Sprite("Dirigible/Utility/gear_blue");
            gear1.Show();

            gear2 = new Sprite("Dirigible/Utility/gear2");
            gear2.Show();
        }



        public override void Update(float delta, float vt, Vector2 velocity, Vector2 pos, bool v)
        {
            base.Update(delta, vt, velocity, pos, v);
            //Sprites on initialization face right. Flip hframe to face left.
            float direction = 1;
            if (renderable.SpriteEffects == SpriteEffects.FlipHorizontally)
                direction = -1;
            // facing is the unit vector along the body's rotation; (facing.Y, -facing.X) is the
            // across-hull direction used for the height offsets.
            Vector2 facing = new Vector2((float)Math.Cos((double)renderable.Rotation), (float)Math.Sin((double)renderable.Rotation));

            gear1.SpriteEffects = renderable.SpriteEffects;
            gear1.Scale = renderable.Scale;
            // Depth offsets of -1e-5, -2e-5 and -3e-5 put gear1, the balloon and gear2 in that
            // order behind the body.
            gear1.Z = renderable.Z - 0.00001f;
            gear1.Position = renderable.Center + new Vector2(facing.Y, -facing.X) *renderable.Size.Y * -0.2f  + (facing * renderable.Size.X * -0.18f *direction);
            // The spin speed is clamped to between 1 and 10 radians per second, so the gear keeps
            // turning when idle. For example, vt = 0.5 gives 3 radians per second, and vt = 0
            // still gives 1.
            gear1.Rotation += MoreMath.Clamp(vt * 6, 1f, 10f) * delta;
            gear1.Visible = renderable.ShouldRender();

            balloon.SpriteEffects = renderable.SpriteEffects;
            balloon.Scale = renderable.Scale;
            balloon.Z = renderable.Z - 0.00002f;
            // The along-hull factor is 0, so the balloon sits centered above the body whichever
            // way it faces.
            balloon.Position = renderable.Center + new Vector2(facing.Y, -facing.X) * renderable.Size.Y * 0.19f + (facing * renderable.Size.X * 0f *direction);
            // Unlike the gears, the balloon copies the body's rotation instead of spinning.
            balloon.Rotation = renderable.Rotation;
            balloon.Visible = renderable.ShouldRender();

            gear2.SpriteEffects = renderable.SpriteEffects;
            gear2.Scale = renderable.Scale;
            gear2.Z = renderable.Z - 0.00003f;
            gear2.Position = renderable.Center + new Vector2(facing.Y, -facing.X) * renderable.Size.Y * -0.15f + (facing * renderable.Size.X * -0.25f *direction);
            // gear2 turns the other way from gear1, at half the rate for the same vt, with the
            // same 1 to 10 clamp.
            gear2.Rotation -= MoreMath.Clamp(vt * 3, 1f, 10f) * delta;
            gear2.Visible = renderable.ShouldRender();
            

        }
        public override void Shutdown()
        {
            gear1.Hide();
            gear2.Hide();
            balloon.Hide();
            base.Shutdown();
        }

    }
}
