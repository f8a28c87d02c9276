/*
 * Draws a minion dirigible with a body sprite, blue for owner 0 and red otherwise, plus a 4-frame
 * propeller sprite that follows it. After the base Airship update has placed and turned the body,
 * Update sets the propeller's animation speed from vt and keeps its scale, mirroring, depth and
 * visibility matched to the body. It also places the propeller at a fixed offset in the body's own
 * rotated frame. Shutdown hides the propeller as well as the body.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class MinionAirship : Airship
    {
        Sprite prop;

        protected string origTex;

        protected string destroyedTex;

        public MinionAirship(int p)
            : base(p)
        {
            // The body sprite is replaced a few lines below by one built with the chosen texture.
            renderable = new Sprite();

            origTex = "Dirigible/dirigible_red_body";
            if (p == 0)
            {
                origTex = "Dirigible/dirigible_bue_body";
            }
            destroyedTex = "Dirigible/dirigible_destroyed";
            renderable = new Sprite(origTex);
            renderable.Scale = new Vector2(0.8f, 0.8f);
            renderable.Origin = new Vector2(0.5f, 0.5f);
            // The body sits just behind the terrain base depth. The propeller is then placed 1E-4
            // in front of the body.
            renderable.Z = Terrain.BaseZ - 0.02f;
            renderable.Show();

            prop = new Sprite("Dirigible/dirigible_prop_sprites");
            prop.NumOfAnimations = 1;
            prop.NumOfFrames = 4;
            prop.Show();
        }

        public override void Update(float delta, float vt, Vector2 velocity, Vector2 pos, bool v)
        {
            base.Update(delta, vt, velocity, pos, v);
            if (animate)
            {
                // The propeller animates faster as vt grows, for example vt = 1 gives 20 + 12 = 32
                // frames per second. When animate is off, FPS 0 holds the current frame.
                prop.FPS = vt * 20f + 12f;
            }
            else
            {
                prop.FPS = 0f;
            }
            // vector is the unit vector along the body's rotation, and (vector.Y, -vector.X) is
            // that vector turned a quarter turn.
            Vector2 vector = new Vector2((float)Math.Cos((double)renderable.Rotation), (float)Math.Sin((double)renderable.Rotation));
            prop.Scale = renderable.Scale * 0.8f;
            prop.Z = renderable.Z + 1E-4f;
            prop.Update(delta);
            prop.SpriteEffects = renderable.SpriteEffects;
            // The offset is 0.2 of the body height across the hull and 0.375 of its width along
            // it. The sign of the along-hull part flips with the mirroring, so the propeller stays
            // at the same end of the hull when the sprite faces the other way.
            if (prop.SpriteEffects == SpriteEffects.None)
            {
                prop.Position = renderable.Center + renderable.Size.Y * new Vector2(vector.Y, -vector.X) * 0.2f - vector * renderable.Size.X * 0.375f;
            }
            else
            {
                prop.Position = renderable.Center + renderable.Size.Y * new Vector2(vector.Y, -vector.X) * 0.2f + vector * renderable.Size.X * 0.375f;
            }
            // The propeller is shown only when the body itself would be rendered.
            prop.Visible = renderable.ShouldRender();
        }

        public override void Shutdown()
        {
            base.Shutdown();
            prop.Hide();
        }
    }
}
