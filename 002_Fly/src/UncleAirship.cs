/*
 * An airship variant that draws a wheel and wheel well over the body. After the base update, it
 * places both in the body's rotated frame so they follow its tilt. It mirrors their sideways
 * offset when the body is flipped and spins the wheel with vt.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace Fly
{
    class UncleAirship : Airship
    {
        private Sprite wheelwell;
        private Sprite wheel;


        public UncleAirship(int p)
            : base(p)
        {
            renderable = new Sprite("Dirigible/Uncle/body");
            renderable.Scale = new Vector2(0.8f);
            renderable.Show();
            wheelwell = new Sprite("Dirigible/Uncle/wheelWell");
            wheel = new Sprite("Dirigible/Uncle/wheel");


        }

        public override void Update(float delta, float vt, Vector2 velocity, Vector2 pos, bool v)
        {
            base.Update(delta, vt, velocity, pos, v);

            wheel.Visible = renderable.Visible;
            wheel.Z = renderable.Z+0.001f;

            float c = 1;
            if (renderable.SpriteEffects != SpriteEffects.None)
                c = -1;

            // dir is a unit vector along the body's rotation, and (dir.Y, -dir.X) is perpendicular
            // to it. Level and facing right, the wheel lands 0.3 of the height down and 0.15 of
            // the width left of centre.
            Vector2 dir = new Vector2((float)Math.Cos(renderable.Rotation),(float)Math.Sin(renderable.Rotation));
            wheel.SpriteEffects = renderable.SpriteEffects;
            wheel.Scale = renderable.Scale;
            wheel.Position = renderable.Center+new Vector2(dir.Y,-dir.X) * renderable.Size.Y * -0.3f + (dir)*(renderable.Size.X * -0.15f * c);


            // The spin rate is 6 × vt, clamped to 1–10 rad/s. vt = 0.5 gives 3 rad/s, and a
            // stopped ship still turns at 1.
            wheel.Rotation += (MoreMath.Clamp((vt)* 6,1,10))*delta;

            wheelwell.SpriteEffects = renderable.SpriteEffects;
            wheelwell.Scale = renderable.Scale;
            wheelwell.Visible = renderable.Visible;
            // The wheel well is drawn one step above the wheel, which is one step above the body.
            // It takes the body's rotation rather than spinning.
            wheelwell.Z = wheel.Z + 0.001f;
            wheelwell.Position = renderable.Center + new Vector2(dir.Y, -dir.X) * renderable.Size.Y * -0.17f + (dir) * (renderable.Size.X * -0.19f*c);
            wheelwell.Rotation = renderable.Rotation;

        }

        /// <summary>
        /// Both extra sprites are hidden before the base hides the body and disposes the trail.
        /// </summary>
        public override void Shutdown()
        {
            wheelwell.Hide();
            wheel.Hide();
            base.Shutdown();
        }
    }
}
