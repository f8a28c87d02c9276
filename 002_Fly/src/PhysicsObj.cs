/*
 * Moves a sprite under gravity, bounces it off terrain and fades it out when its life runs low.
 * Terrain is tested only on every updateEveryNFrame-th frame, and the frames between move the
 * sprite without a test. Each frame adds spin that grows with speed, and the object marks itself
 * for deletion once life falls below zero.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace Fly
{
    /// <summary>
    /// Simple object that falls under gravity and bounces off the terrain
    /// </summary>
    public class PhysicsObj : GameObj
    {
        protected float maxSpeed = 80;
        protected Vector2 gravity = new Vector2(0, 250);
        protected Vector2 velocity = Vector2.Zero;
        protected float restitution = 0.4f;
        protected float life = 5.0f;
        /// <summary>
        /// With the default of 2, collision runs on every other frame; a subclass can set it to 1
        /// to test every frame.
        /// </summary>
        protected int updateEveryNFrame = 2;
        int frameCount = 0;

        public PhysicsObj()
        {
            renderable = new Sprite();
            (renderable as Sprite).SetTexture("whitepixel");
            renderable.Z = Terrain.BaseZ + 0.01f;
            float scalar = (float)Game1.Rand.NextDouble() * 8 + 8;
            renderable.Scale = new Vector2(scalar, scalar);
            renderable.Color = Color.Black;
            NoCollide = true;
            renderable.Show();
        }
        public override bool IsType(int type)
        {
            if (type == CannonObjType.PhysicsObj)
                return true;
            return base.IsType(type);
        }
        public Vector2 Velocity
        {
            set { velocity = value; }
            get { return velocity; }
        }
        public float Life
        {
            set { life = value; }
            get { return life; }
        }

        public override void Update(float delta)
        {
            life -= delta;
            if (life < 1.0f)
            {
                // The Lerp factor grows as life falls: at life 0.5, half of the remaining alpha is
                // removed each frame.
                renderable.Alpha = (byte)MoreMath.Lerp(renderable.Alpha, 0, 1.0f - life);
            }

            if (life < 0)
            {
                Delete = true;
            }

            // Speed squared at the start of the frame; it sets both the bounce threshold and the
            // spin.
            float velLengthSquared = velocity.LengthSquared();

            frameCount++;

            if (frameCount % updateEveryNFrame == 0)
            {
                velocity += gravity * delta;
                Vector2 nextPosition = Position + velocity * delta;

                Vector2 surfacePoint;
                if (!Terrain.LinearCast(Position, nextPosition, out surfacePoint))
                {
                    Position = nextPosition;
                }
                else if (velLengthSquared > 256)
                {
                    // Reached only when the path hits terrain and the starting speed was above 16
                    // (16² = 256); a slower object that would hit terrain is not moved on that
                    // frame.
                    Vector2 normal = Terrain.Normal(surfacePoint, 2);

                    if (normal.LengthSquared() > 0)
                    {
                        // Mirrors velocity across the surface normal and keeps 40% of the speed.
                        velocity = Vector2.Reflect(velocity, normal) * restitution;
                    }
                    else
                    {
                        // A zero normal gives no surface to reflect from, so the object stops.
                        velocity = Vector2.Zero;
                    }
                }
            }
            else
            {
                Vector2 nextPosition = Position + velocity * delta;

                Position = nextPosition;
                velocity += gravity * delta;

            }

            // Spin in radians per second is speed squared divided by 3200, capped at 10: a speed
            // of 80 spins at 2, and any speed of about 179 or more spins at the cap.
            velLengthSquared = Math.Min(velLengthSquared / 3200, 10);
            if (velocity.X > 0)
            {
                renderable.Rotation += velLengthSquared * delta;
            }
            else
            {
                renderable.Rotation -= velLengthSquared * delta;
            }

            base.Update(delta);
        }
    }
}
