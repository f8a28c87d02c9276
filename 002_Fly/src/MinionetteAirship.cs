/*
 * Speed airship variant that adds a fender and a spinning wheel to the body. After the base update
 * each frame, it pins both sprites to the body at fixed size-relative offsets, mirroring them when
 * the body is flipped. It also copies the body's scale, facing and render state to them.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace Fly
{
    class MinionetteAirship : Airship
    {

        private Sprite wheel;
        private Sprite fender;

        public MinionetteAirship(int p)
            : base(p)
        {
            renderable = new Sprite("Dirigible/Speed/base_red");
            renderable.Scale = new Vector2(0.95f);
            renderable.Show();

            fender = new Sprite("Dirigible/Speed/fender_red");

            wheel = new Sprite("Dirigible/Speed/wheel");
        }

        public override void Update(float delta, float vt, Vector2 velocity, Vector2 pos, bool v)
        {
            base.Update(delta, vt, velocity, pos, v);
            
            float c = 1;
            if (renderable.SpriteEffects == SpriteEffects.FlipHorizontally)
                c = -1;

            // Offsets are fractions of the body size. Facing right, the fender sits 0.16 of the
            // width left of centre and 0.07 of the height down; c mirrors the horizontal part.
            fender.Position = renderable.Center + new Vector2(-0.16f * c, 0.07f) * renderable.Size;
            fender.Z = renderable.Z + 0.001f;
            fender.Visible = renderable.ShouldRender();
            fender.Scale = renderable.Scale;
            fender.SpriteEffects = renderable.SpriteEffects;

            wheel.Position = renderable.Center + new Vector2(-0.17f * c, 0.15f) * renderable.Size;
            // The wheel is drawn at +0.0001 and the fender at +0.001 over the body's Z, keeping
            // the two in a fixed order.
            wheel.Z = renderable.Z + 0.0001f;
            wheel.Visible = renderable.ShouldRender();
            wheel.Scale = renderable.Scale;
            wheel.SpriteEffects = renderable.SpriteEffects;
            // The spin rate is 1 + 5 × vt radians per second. At vt = 2 the wheel turns 11 rad/s;
            // at rest it still turns 1 rad/s.
            wheel.Rotation += (1 + vt * 5) * delta; 

        }



        /// <summary>
        /// The base shutdown only hides the body, so the extra sprites are hidden here first.
        /// </summary>
        public override void Shutdown()
        {
            wheel.Hide();
            fender.Hide();
            base.Shutdown();
        }
    }
}
