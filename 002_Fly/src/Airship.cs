/*
 * Controls how a player's airship looks on screen each frame. Update moves the sprite to the given
 * position and flips it to face its horizontal travel. It runs a dust trail behind the ship while
 * it moves fast, bobs it up and down, and tilts it toward its direction of motion. The base
 * constructor only loads the trail, so each subclass must assign renderable in its own constructor
 * before Update, Puff or Shutdown run. Puff spawns a one-off effect that the ship does not keep,
 * and Shutdown disposes the trail and hides the sprite.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class Airship
    {
        private int pID;

        private GEffect dustTrail;

        /// <summary>
        /// Time accumulated from every Update delta; it is the phase of the vertical bob.
        /// </summary>
        protected float totalTime = 0;


        public Sprite renderable;
        public bool animate = true;
        public Airship(int player)
        {
            dustTrail = GEffect.LoadEffectFromFile("Content/Effects/commanderdusttrail.txt",Game1.content);
            pID = player;
        } 
 

        /// <summary>
        /// vt is not read here; subclasses pass it on to spin their wheels. v sets the sprite's
        /// visibility, and pos is its position before the bob is added.
        /// </summary>
        public virtual void Update(float delta, float vt, Vector2 velocity, Vector2 pos, bool v)
        {
            renderable.Visible = v;
            renderable.Position = pos;
            totalTime += delta;

            
            
            // +1 when facing right and -1 when flipped, so the trail can be placed on the trailing
            // side.
            float direction = 1;
            // Below 50 horizontal speed, or when animate is off, the facing is left unchanged and
            // the trail is stopped.
            if (Math.Abs(velocity.X) > 50 && animate)
            {
                if (velocity.X > 0.01f)
                {
                    renderable.SpriteEffects = SpriteEffects.None;
                }
                else
                {
                    renderable.SpriteEffects = SpriteEffects.FlipHorizontally;
                    direction = -1;
                }
                
                dustTrail.Start();
                dustTrail.GetSystem(0).emitRateMod = 1.0f;


                

            }
            else
            {
                dustTrail.Stop();
            }
            dustTrail.Show();
            // The offset is a fraction of the sprite size. Facing right (direction 1), a 100-wide
            // sprite puts the trail 40 units left of centre; flipped, it goes 40 units right.
            dustTrail.Position = renderable.Center+new Vector2(0.4f * -direction, 0)*renderable.Size;
            dustTrail.Z = renderable.Z - 0.0001f;
            float sin = 0;


            //Animate me
            if (animate == true)
            {
                Vector2 ourpos = renderable.Position;
                // Position was reset from pos above, so the bob does not accumulate: the offset is
                // at most 0.75 units, with a period of 2π/15, about 0.42 s.
                sin = (float)Math.Sin(totalTime * 15);

                ourpos.Y = ourpos.Y + sin * 0.75f;
                
                renderable.Position = ourpos;
            }

            float v2 = 0;
            // Below speed 5 (squared 25), v2 stays 0 and the ship eases back to level. Otherwise
            // the sign of the angle to the horizontal is chosen from the vertical direction and
            // the facing.
            if (velocity.LengthSquared() > 25)
            {
                if (velocity.X > 0)
                {
                    v2 = MoreMath.AngleBetween(velocity, new Vector2(1, 0));

                    if (velocity.Y < 0)
                        v2 *= -1;
                }
                else
                {
                    v2 = MoreMath.AngleBetween(velocity, new Vector2(-1, 0));
                    if (velocity.Y > 0)
                        v2 *= -1;
                }
                
            }

           
            
            // Tilt is limited to ±π/12, which is 15 degrees.
            v2 = MoreMath.Clamp(v2, -(float)Math.PI/12, (float)Math.PI/12);
            // The easing rate grows with speed. At speed 100 and delta 0.016 the factor is 0.016 ×
            // (4 + 10) ≈ 0.22 of the remaining gap per frame.
            if (animate == true)
                renderable.Rotation = MoreMath.Lerp(renderable.Rotation, v2, (delta) * (velocity.Length()/25f + 10));
        }

        public virtual void Shutdown()
        {

            dustTrail.Dispose();
            renderable.Hide();
        }

        /// <summary>
        /// s is a uniform scale. When moving right, the puff is turned half a circle from the
        /// body's rotation. Release is called right after Start, and the local reference is then
        /// dropped.
        /// </summary>
        public void Puff(float s, Vector2 moveDir)
        {
            GEffect puffEffect = GEffect.LoadEffectFromFile("Content/Effects/airshippuff.txt", Game1.content);

            // Placed 0.001 below the body's Z, ten times further than the dust trail.
            puffEffect.Z = renderable.Z - 0.0010f;
            
            puffEffect.Position = renderable.Center;
            if (moveDir.X > 0)
                puffEffect.Rotation = renderable.Rotation + MoreMath.PI;
            else
                puffEffect.Rotation = renderable.Rotation;

            puffEffect.Scale = new Vector2(s);
            puffEffect.Show();
            puffEffect.Start();
            puffEffect.Release();
        }
    }
}
