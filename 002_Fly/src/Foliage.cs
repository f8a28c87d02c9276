/*
 * A plant sprite, anchored at its bottom center, that grows in from zero scale and can later be
 * felled and faded out. Update branches on subState: an Alive plant eases toward its base scale,
 * drawn gray until fully grown. Fell switches it to Falling, where it tips over under gravity and
 * scatters treasure once tilted about 1.3 radians. Dying then darkens it to black, fades its alpha
 * and deletes it. Destroy skips straight to Dying.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    class Foliage : GameObj
    {
        World world;
        float growSpeed;
        public enum SubState {Alive, Falling, Dying};
        public SubState subState;
        public bool FullyGrown;

        Vector2 baseScale = Vector2.One;
        Vector2 velocity;

        public int BreakChunkNum = 1;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Foliage)
            {
                return true;
            }
            return base.IsType(type);
        }


        public Foliage(string texture, World w, Vector2 size)
        {
            world = w;
            
            renderable = new Sprite(texture);
            renderable.Z = Terrain.BaseZ + 0.001f;
            (renderable as Sprite).Origin = new Vector2(0.5f, 1f);
            renderable.Size = size;
            renderable.Show();

            // Collision box keeps full height but 80% of the sprite's width.
            BBox = MoreMath.Scale(renderable.BoundingBox, new Microsoft.Xna.Framework.Vector3(0.8f, 1, 1));

            growSpeed = 1.5f;

            collsionInclude = new int[2];
            collsionInclude[0] = CannonObjType.Shot;
            collsionInclude[1] = CannonObjType.Unit;
        }

        public override void OnFirstUpdate()
        {
            // The scale set by whoever created the plant becomes the growth target; zeroing it
            // makes the plant start invisible.
            baseScale = renderable.Scale;
            renderable.Scale = Vector2.Zero;
            base.OnFirstUpdate();
        }

        public override void Update(float delta)
        {
            base.Update(delta);
            DebugDraw.DrawBox(BBox, Color.White);
            if (subState == SubState.Falling)
            {
                if (Math.Abs(renderable.Rotation) > 1.3f)
                {
                    for (int a = 0; a < BreakChunkNum; a++)
                    {
                        Treasure t = new Treasure();
                        t.Value = Treasure.ValueType.Small;
                        // With one chunk it flies along (-1,2) normalized at speed 50; each
                        // further chunk gets a larger x and 50 more speed.
                        t.Velocity = new Vector2(-1.0f / BreakChunkNum + a * BreakChunkNum, 2);
                        t.Velocity.Normalize();
                        t.Velocity *= (50 + a * 50);
                        t.Position = Renderable.Center;
                        GOUpdater.Add(t);
                    }
                    // Leaving Falling here makes the treasure spawn only once.
                    subState = SubState.Dying;
                }
                renderable.Rotation += delta * 3.0f;
                // Gravity of 100 units per second squared.
                velocity += new Vector2(0, 100) * delta;
                Position += (Vector2) velocity * delta;
            }
            else if (subState == SubState.Dying)
            {
                // Black first, then alpha: RGB eases toward black and only once it reaches zero
                // does alpha fade; the plant is deleted only at fully transparent black.
                if (renderable.Color.R > 0 || renderable.Color.G > 0 || renderable.Color.B > 0)
                {
                    renderable.Color = Color.Lerp(renderable.Color, new Color(0, 0, 0, 0xff), delta * 10);
                }
                else
                {
                    renderable.Color = Color.Lerp(renderable.Color, new Color(0, 0, 0, 0x00), delta * 5);
                }
                if (renderable.Color == new Color(0, 0, 0, 0x00))
                {
                    Delete = true;
                }
            }
            else if (!FullyGrown)
            {
                // Each frame closes delta times 1.5 of the remaining gap, so growth slows near the
                // end and counts as done below 0.02 squared distance.
                renderable.Scale = Vector2.Lerp(renderable.Scale, baseScale, delta * growSpeed);
                if (Vector2.DistanceSquared(renderable.Scale, baseScale) < 0.02f)
                {
                    FullyGrown = true;
                }
                renderable.Color = new Color(100, 100, 100, 255);
            }
            else
            {
                renderable.Color = new Color(255, 255, 255, 255);
            }
        }
        public override void Shutdown()
        {
            base.Shutdown();
        }
        public override void OnFirstCollision(GameObj obj)
        {
            base.OnFirstCollision(obj);
        }

        internal void Destroy()
        {
            if (subState != SubState.Dying)
            {
                subState = SubState.Dying;
            }
        }

        /// <summary>
        /// Only an Alive plant can fall; returns true only for the call that started the fall,
        /// which also plays a smoke effect placed right of and below the sprite center.
        /// </summary>
        internal bool Fell()
        {
            if (subState == SubState.Alive)
            {
                subState = SubState.Falling;
                GEffect smoke = GEffect.LoadEffectFromFile("Content/Effects/treefall.txt", Game1.content);
                smoke.Position = renderable.Center + new Vector2(Renderable.Size.X * 0.5f, Renderable.Size.Y * 0.35f);
                smoke.Z = Renderable.Z + 0.00001f;
                smoke.SetAllDelays(0.33f);
                smoke.Scale = new Vector2(1.5f, 1.5f);
                smoke.Show();
                smoke.Start();
                smoke.Release();
                return true;
            }
            return false;
        }
    }
}
