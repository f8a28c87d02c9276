/*
 * Holds a span from Position to an end point, drawn as a rope that extends toward the end over
 * half a second. BuildToSpan sets the span and rope and restarts extension. Each Update moves the
 * rope tip and rebuilds a collision box around both endpoints. Once fully extended, it also sinks
 * any endpoint lacking terrain beneath it. The bridge deletes itself once destroyTime seconds pass
 * without a call to Use.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class Bridge : GameObj
    {
        float length;
        Vector2 dir;
        Vector2 end;
        public Vector2 currEnd;
        /// <summary>
        /// Seconds since BuildToSpan, held at 1 once reached; Update doubles it, so the tip arrives
        /// at 0.5 s.
        /// </summary>
        float extendTimer;

        /// <summary>
        /// Seconds since the last Use; compared against destroyTime in Update.
        /// </summary>
        float useTime;
        float maxlength;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Bridge)
            {
                return true;
            }
            return base.IsType(type);
        }

        public Vector2 End
        {
            get { return end; }
        }

        public int playerID = -1;
        Vector2 baseScale = Vector2.One;

        public Chain rope;

        public float destroyTime = 15;

        public Bridge()
        {
            renderable = new Sprite("whitepixel");
            (renderable as Sprite).Origin = new Vector2(0.0f, 0.5f);
            renderable.Z = Terrain.BaseZ - 0.01f;
            renderable.Color = new Color(255, 255, 100, 255);
            renderable.Show();

            collsionInclude = new int[3];
            collsionInclude[0] = CannonObjType.Unit;
            collsionInclude[1] = CannonObjType.Shot;
            collsionInclude[2] = CannonObjType.Commander;

            rope = new Chain();
            (rope.Renderable as Sprite).SetTexture("MiscArt/rope_link");
            GOUpdater.Add(rope);
        }

        /// <summary>
        /// A bridge whose end still equals Position has no span, so it is rebuilt toward a point
        /// offset by (1,1) with length 1.
        /// </summary>
        public override void OnFirstCollision(GameObj obj)
        {
            if (Position == end)
            {
                BuildToSpan(Position, Position + new Vector2(1, 1), 1);
            }
            base.OnFirstCollision(obj);
        }


        public override void Update(float delta)
        {
            Vector2 start = Position;

            rope.Position = Position;
            (rope.Renderable as Sprite).Origin = new Vector2(1f, 0.5f);
            rope.Renderable.Z = Terrain.BaseZ + 0.1f;           
            rope.Renderable.Visible = renderable.ShouldRender();
            if (extendTimer >= 1)
            {
                extendTimer = 1;
            }
            else
            {
                extendTimer += delta;
            }
            // Extension progress 0..1; e.g. extendTimer 0.25 gives 0.5, putting the tip halfway.
            float end01 = MoreMath.Clamp(extendTimer * 2, 0, 1);
            currEnd = Vector2.Lerp(start, end, end01);
            length = MoreMath.Clamp((end - start).Length(), 0, maxlength);
            // Rope reach this frame: a 100-unit span at progress 0.5 gives 50.
            float expandLen = length * end01;
            
            rope.BBox = new BoundingBox(new Vector3(-expandLen, -expandLen, 0), new Vector3(expandLen, expandLen, 0));

            dir = end - start;
            dir.Normalize();
            float distSq = Vector2.DistanceSquared(start, end);
            // Walks the tip expandLen along dir instead of using the lerp; the two agree within
            // maxlength, but a span longer than maxlength is cut off at the cap.
            if (distSq > expandLen * expandLen)
            {
                currEnd = start + (expandLen * dir);
            }
            rope.HookTo(currEnd);
            rope.UpdateLength(length);

            rope.Renderable.Color = Microsoft.Xna.Framework.Color.White;

            // Starts with min above max so the first comparisons always take the start point; the
            // checks below grow it to cover start and end in world space.
            BoundingBox newBox = new BoundingBox(new Vector3(float.MaxValue, float.MaxValue, 0), new Vector3(float.MinValue, float.MinValue, 0));
            if (start.X > newBox.Max.X)
            {
                newBox.Max.X = start.X;
            }
            if (start.X < newBox.Min.X)
            {
                newBox.Min.X = start.X;
            }
            if (start.Y > newBox.Max.Y)
            {
                newBox.Max.Y = start.Y;
            }
            if (start.Y < newBox.Min.Y)
            {
                newBox.Min.Y = start.Y;
            }

            if (end.X > newBox.Max.X)
            {
                newBox.Max.X = end.X;
            }
            if (end.X < newBox.Min.X)
            {
                newBox.Min.X = end.X;
            }
            if (end.Y > newBox.Max.Y)
            {
                newBox.Max.Y = end.Y;
            }
            if (end.Y < newBox.Min.Y)
            {
                newBox.Min.Y = end.Y;
            }

            newBox.Max = newBox.Max - new Vector3(start, 0);
            newBox.Min = newBox.Min - new Vector3(start, 0);

            // A nearly flat span gets 2.5 units of padding above and below; a height of 0 becomes
            // 5.
            if (Math.Abs(newBox.Max.Y - newBox.Min.Y) < 5)
            {
                newBox.Max.Y += 2.5f;
                newBox.Min.Y -= 2.5f;
            }

            BBox = newBox;
            DebugDraw.DrawBox(BBox, Color.White);

            // Only after full extension, each endpoint where Terrain.PointHit finds nothing drops
            // at 200 units per second until it finds terrain.
            if (extendTimer >= 1)
            {
                if (!Terrain.PointHit(end))
                {
                    end += new Vector2(0, 200) * delta;
                }
                if (!Terrain.PointHit(start))
                {
                    Position += new Vector2(0, 200) * delta;
                }
            }
            useTime += delta;
            if (useTime > destroyTime)
            {
                Delete = true;
            }
            base.Update(delta);
            
        }

        /// <summary>
        /// Restarts the idle clock, giving the bridge another destroyTime seconds.
        /// </summary>
        public void Use()
        {
            useTime = 0;
        }
        
        public override void Shutdown()
        {
            // The rope was added to GOUpdater separately, so it is flagged here to go away with
            // the bridge.
            rope.Delete = true;
            rope = null;
            base.Shutdown();
        }

        public override void DoCollision(GameObj obj)
        {
           
            base.DoCollision(obj);
        }

        public Vector2 GetDirection() { return dir; }

        /// <summary>
        /// Sets start, end and length cap, restarts extension and rebuilds the rope; each particle
        /// is len over NumParticles minus 2 wide, e.g. 130 over 13 gives 10.
        /// </summary>
        internal void BuildToSpan(Vector2 s, Vector2 e, float len)
        {
            Position = s;
            maxlength = len;
            length = len;
            end = e;
            currEnd = s;
            dir = end - s;
            dir.Normalize();
            rope.NumParticles = 15;
            rope.Length = length;
            rope.ParticleSize = new Vector2(length / (rope.NumParticles - 2), 7);
            extendTimer = 0;
            rope.BBox = new BoundingBox(new Vector3(-length, -length, 0), new Vector3(length, length, 0));
            if (rope.NumParticles > 0)
            {
                rope.BuildChain();
                rope.Position = Position;
            }
        }

        internal Vector2 GetPointClosestTo(Vector2 p)
        {            
            return MoreMath.ClosestPointToLine(Position, end, p);
        }
    }
}
