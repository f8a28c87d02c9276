/*
 * Moves a ground unit toward a target position across terrain and along bridges, and builds new
 * bridges across gaps. Update runs a three-stage state machine. In Alive the unit tracks its
 * target and walks horizontally, snapping to ground found by a downward terrain cast. It falls
 * when airborne, changes speed with the slope, is nudged apart from same-team units and fades a
 * shadow near structures. Dying and Dead then gray out and delete the unit over the next two
 * frames. Bridges are attached and detached through collision callbacks and SetBridge. Subclasses
 * respond through OnInRangeOfTarget and OnPathTooSteep and attack with ThrowBomb, which is paced
 * by the attack timer that Update advances.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    internal class Unit : BaseUnit
    {
        /// <summary>
        /// Blob sprite darkened under the unit while it touches a structure.
        /// </summary>
        Sprite shadow;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Unit)
            {
                return ( true );
            }

            return base.IsType(type);
        }

        /// <summary>
        /// Dust effect that runs while the unit walks on ground; it is released on death and again
        /// at shutdown.
        /// </summary>
        GEffect dustTrail;
        /// <summary>
        /// Distance from center to targetPos at which walking stops and the target counts as in
        /// range.
        /// </summary>
        protected float desiredTargetDist = 25.0f;

        /// <summary>
        /// ThrowBomb fires only once currAttackTime, which Update advances while Alive, exceeds
        /// attackTime.
        /// </summary>
        protected float attackTime;
        protected float currAttackTime;

        /// <summary>
        /// Slope limits in radians, compared with the angle between the ground normal and straight
        /// up: about 45 and 75 degrees.
        /// </summary>
        protected float slowSlope = 0.785375f;
        protected float maxSlope = 1.3089583f;

        public UnitState unitState = UnitState.Alive;

        public Vector2 toTarget = Vector2.Zero;

        float dyingTimer = 0.0f;

        public enum UnitState
        {
            Alive, Dying, Dead,
        }

        public GameObj target;
        protected Vector2 targetPos;
        protected Vector2 normal = new Vector2(0, -1);
        /// <summary>
        /// Ground speed factor chosen from the slope each frame; on a bridge it is replaced by
        /// bridgeSpeedMod.
        /// </summary>
        protected float speedMod = 1.0f;
        protected float bridgeSpeedMod = 1.0f;
        /// <summary>
        /// Downward velocity that builds while groundTime is below 0.01 and is zeroed once the unit
        /// has ground time.
        /// </summary>
        protected Vector2 fallVelocity = new Vector2(0, 0);

        /// <summary>
        /// Knockback added to Position after the state machine and decayed each Update.
        /// </summary>
        public Vector2 shotVel = Vector2.Zero;

        public bool doMovement = true;

        public bool ThrowRopes = false;
        /// <summary>
        /// Seconds of continuous ground contact, clamped to 0..1 at the end of Update; zero means
        /// airborne or on a bridge.
        /// </summary>
        public float groundTime = 1.0f;

        /// <summary>
        /// Set by subclasses. Update consumes it by zeroing speedMod, which stops ground movement
        /// for that frame.
        /// </summary>
        protected bool attacking;

        /// <summary>
        /// The dust effect and shadow are created here, before the first update, and stats are
        /// computed at construction.
        /// </summary>
        public Unit(int o) : base(o)
        {
            dustTrail = GEffect.LoadEffectFromFile("Content/Effects/dusttrail.txt", Game1.content);
            dustTrail.Show();
            dustTrail.Start();            
            
            UpdateStats();

            shadow = new Sprite("Effects/graphics/blob");
        }

        /// <summary>
        /// Saves the owner under PlayerID. SetProperties reads it back with Int32.Parse, which
        /// throws on non-numeric text.
        /// </summary>
        public override void GatherProperties(ref Dictionary<string, string> props)
        {
            props.Add("PlayerID", this.owner.ToString());

            base.GatherProperties(ref props);
        }

        public override void SetProperties(Dictionary<string, string> props)
        {
            string v;

            if (props.TryGetValue("PlayerID", out v))
            {
                this.SetPlayerID(Int32.Parse(v));
            }

            base.SetProperties(props);
        }

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
        }

        /// <summary>
        /// Y grows downward. Returns true when p lies below the unit's bottom edge and within a
        /// quarter width of its center horizontally. DirectlyBelow is the mirror case, using the
        /// top edge.
        /// </summary>
        public bool DirectlyAbove(Vector2 p)
        {
            float dist = Math.Abs(Center.X - p.X);
            if(dist < Size.X * 0.25f && (Center.Y + Size.Y * 0.5f < p.Y))
            {
                return true;
            }

            return false;
        }

        public bool DirectlyBelow(Vector2 p)
        {
            float dist = Math.Abs(Center.X - p.X);
            if (dist < Size.X * 0.25f && (Center.Y - Size.Y * 0.5f > p.Y))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scores squared distance plus twice the vertical gap, so height differences cost extra.
        /// An object 30 to the right and 40 up scores 2500 + 80 = 2580. Both refs are replaced only
        /// on a strictly lower score, so ties keep the earlier object.
        /// </summary>
        public void CheckIfClosest(GameObj obj, ref float currDist, ref GameObj target)
        {
            float dist = Vector2.DistanceSquared(this.Center, obj.Center) + (float)Math.Abs(this.Center.Y - obj.Center.Y) * 2.0f;

            if (dist < currDist)
            {
                currDist = dist;
                target = obj;
            }
        }

        protected Bridge bridge;

        /// <summary>
        /// Returns the first bridge whose start is within 24 of start or whose end is within 24 of
        /// end, or null if none is. Every object of bridge type is cast to Bridge.
        /// </summary>
        GameObj GetNearbyBridge(Vector2 start, Vector2 end)
        {
            List<GameObj> bridges = GOUpdater.GetAllObjsByType(CannonObjType.Bridge);

            for (int i = 0; i < bridges.Count; ++i)
            {
                if (Vector2.Distance((bridges[i] as Bridge).Position, start) < 24.0f ||
                    Vector2.Distance((bridges[i] as Bridge).End, end) < 24.0f)
                {
                    return bridges[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Calls Use on a newly attached bridge; passing null detaches the unit.
        /// </summary>
        void SetBridge(Bridge b)
        {
            if (b != null)
            {
                b.Use();
            }

            bridge = b;
        }

        protected void TryBuildingLadderToTarget()
        {
            Vector2 start = this.Position;

            // The span is vertical: start takes the target's X and keeps the unit's Y. A new
            // bridge is built only when none is nearby and the span is longer than half the unit's
            // height. A nearby bridge is attached instead, while a newly built one is not attached
            // here.
            Vector2 diff = start - targetPos;
            if (diff.LengthSquared() > 0)
            {

                Vector2 end = targetPos;
                start.X = end.X;
                DebugDraw.DrawLine(start, end, Color.Red);

                GameObj asBridge = GetNearbyBridge(start, end);
                float minDist = Size.Y * 0.5f;

                if (asBridge == null && Vector2.DistanceSquared(start, end) > minDist * minDist)
                {
                    Bridge b = new Bridge();
                    b.BuildToSpan(start, end, Vector2.Distance(start, end));
                    b.Position = start;
                    GOUpdater.Add(b);
                }
                else if (asBridge != null)
                {
                    SetBridge(asBridge as Bridge);
                }
            }
        }

        public override void OnFirstUpdate()
        {
            groundTime = 1.0f;
            // Drawn just in front of the terrain base layer.
            renderable.Z = Terrain.BaseZ + 0.05f;
            renderable.Show();
            base.OnFirstUpdate();
        }

        public Vector2 TargetPosition { get { return targetPos; } set { targetPos = value; } }

        /// <summary>
        /// Casts down five unit heights from points 8 units behind and 8 ahead of pos along dir.
        /// Reports an edge when the two ground normals face opposite ways or the hits are more than
        /// one unit height apart. A cast that misses leaves its hit at the origin with normal (0,
        /// 1).
        /// </summary>
        bool IsInflectionPoint(Vector2 pos, Vector2 dir)
        {
            float testLength = 8;
            float castLength = Size.Y * 5.0f;

            Vector2 topNormal = new Vector2(0, 1);
            Vector2 backNormal = new Vector2(0, 1);
            Vector2 topHit = Vector2.Zero;
            Vector2 backHit = Vector2.Zero;

            Vector2 start = pos - dir * testLength;
            Vector2 end = start + new Vector2(0, castLength);
            DebugDraw.DrawLine(start, end, Color.Red);

            if(Terrain.LinearCastAccurate(start, end, out topHit)) 
            {
                topNormal = Terrain.Normal(topHit, 6);
                DebugDraw.DrawLine(topHit, topHit + topNormal * 20, Color.Red);
            }

            start = pos + dir * testLength;
            end = start + new Vector2(0, castLength);
            DebugDraw.DrawLine(start, end, Color.Red);

            if (Terrain.LinearCastAccurate(start, end, out backHit))
            {
                backNormal = Terrain.Normal(backHit, 6);
                DebugDraw.DrawLine(backHit, backHit + backNormal * 20, Color.Red);
            }

            float distTol = Size.Y * 1.0f;

            if(Vector2.Dot(topNormal, backNormal) < 0 || Vector2.DistanceSquared(topHit, backHit) > distTol * distTol)
            {
                return true;
            }

            return false;
        }

        public override void Update(float delta)
        {
            renderable.Position = Position;

            // Units that fall below Y 1300 are deleted.
            if(Position.Y > 1300.0f)
            {
                this.Delete = true;
            }

            switch (unitState)
            {
                case UnitState.Alive:
                    {
                        dustTrail.Z = Terrain.BaseZ - 0.01f;
                        dustTrail.Position = renderable.Center + new Vector2(0, base.Renderable.Size.Y * 0.4f);

                        // Death switches the state to Dying, but the rest of the Alive branch
                        // still runs this frame.
                        if (life <= 0.0f)
                        {
                            dustTrail.Stop();
                            dustTrail.Release();
                            unitState = UnitState.Dying;

                            GEffect sparkle = GEffect.LoadEffectFromFile("Content/Effects/ghostrise.txt", Game1.content);
                            sparkle.Position = this.Center;
                            sparkle.Z = renderable.Z + 0.01f;
                            sparkle.Show();
                            sparkle.Start();
                            sparkle.Release();
                            
                        }
                        
                        currAttackTime += delta;

                        if (target != null)
                        {
                            if (target.Delete)
                            {
                                target = null;
                            }
                        }

                        DebugDraw.DrawCircle(Position, 2.0f, Color.Red);
                        DebugDraw.DrawCircle(Position, 4.0f, Color.Red);

                        if (bridge != null)
                        {
                            // The unit leaves the bridge when the bridge is deleted or when solid
                            // terrain lies just below the sprite center.
                            if(bridge.Delete || Terrain.PointHit(this.renderable.Center + new Vector2(0, 0.35f)))
                            {
                                SetBridge(null);
                            }
                        }

                        if (target != null)
                        {
                            targetPos = target.Position;
                            DebugDraw.DrawBox(target.BBox, Color.Yellow);
                        }

                        if (!doMovement)
                        {
                            dustTrail.Stop();
                        }

                        if (doMovement)
                        {
                            DebugDraw.DrawLine(targetPos, Center, Color.Blue);

                            toTarget = targetPos - Center;
                            float totalDist = toTarget.Length();
                            // True while the unit is farther than desiredTargetDist. It becomes
                            // false within range, which triggers OnInRangeOfTarget further down.
                            bool hasReachedTarget = totalDist > desiredTargetDist;

                            Vector2 dir = new Vector2(0, 0);

                            // The walking threshold is one unit lower, so with the default 25 a
                            // distance of 24.5 still walks yet also counts as in range. Only the
                            // sign of toTarget.X is used, so the motion is purely horizontal.
                            if (totalDist > desiredTargetDist - 1.0f)
                            {
                                if (totalDist > 0)
                                {
                                    toTarget = toTarget / totalDist;
                                }

                                if (toTarget.X < 0)
                                {
                                    dir = new Vector2(-1, 0);
                                }
                                else
                                {
                                    dir = new Vector2(1, 0);
                                }
                            }
                            else
                            {
                                toTarget = Vector2.Zero;
                            }

                            // Horizontal ground speed is 25 per second times speed.
                            Vector2 velocity = (dir * 25) * speed;

                            if (bridge != null)
                            {
                                // Bridge direction is flipped to point toward the target. Travel
                                // along it is 12 per second times speed and speedMod, and gravity
                                // is skipped.
                                Vector2 br = bridge.GetDirection();

                                if (Vector2.Dot(br, targetPos - Center) < 0)
                                {
                                    br = br * -1.0f;
                                }

                                Vector2 newPos = Position + ((12.0f * speed) * speedMod * delta) * br;
                                Position = newPos;
                                groundTime = 0.0f;
                                // Takes effect in the next frame's bridge step.
                                speedMod = bridgeSpeedMod;
                                
                            }
                            else
                            {
                                if (ThrowRopes)
                                {
                                    // The mouse probe only draws a debug marker and does not
                                    // affect movement.
                                    Vector2 check = ViewContext.Active.camera.ScreenToWorld(new Vector2(Mouse.GetState().X, Mouse.GetState().Y));

                                    if (IsInflectionPoint(check, toTarget))
                                    {
                                        DebugDraw.DrawCircle(check, 5, Color.White);
                                    }

                                    // Probe point half a sprite height above center and 20 ahead
                                    // toward the target.
                                    Vector2 check2 = renderable.Center + new Vector2(0, -0.5f) * renderable.Size + toTarget * 20;
                                    if (IsInflectionPoint(check2, toTarget))
                                    {
                                        bool good = true;
                                        Vector2 f = check2 + toTarget * 50;
                                        Vector2 firsthit = Vector2.Zero;
                                        Vector2 secondhit = Vector2.Zero;

                                        // secondhit is ground up to 200 below a point 10 back from
                                        // the probe. The scan runs only when that point is not
                                        // inside terrain.
                                        check2 -= toTarget * 10;

                                        if (Terrain.LinearCastAccurate(check2, check2 + new Vector2(0, 200), out secondhit))
                                        {
                                            if (toTarget.LengthSquared() > 0 && !Terrain.PointHit(check2))
                                            {
                                                // Walks forward 10 units at a time toward the
                                                // target's side, until the ground ahead is another edge
                                                // or roughly level with secondhit.
                                                while (!IsInflectionPoint(f, toTarget))
                                                {
                                                    // Gives up once the scan is 500 units away
                                                    // horizontally, so no bridge is built.
                                                    if (Math.Abs(check2.X - f.X) > 500)
                                                    {
                                                        good = false;
                                                        break;
                                                    }

                                                    if (Terrain.LinearCastAccurate(f, f + new Vector2(0, 200), out firsthit))
                                                    {
                                                        Vector2 n = firsthit - secondhit;
                                                        n.Normalize();

                                                        // Stops when the line from secondhit to the ground
                                                        // below f is within about 18 degrees of the target
                                                        // direction, a cosine above 0.95.
                                                        float dt1 = Vector2.Dot(toTarget, n);

                                                        if (dt1 > 0.95f)
                                                        {
                                                            break;
                                                        }
                                                    }

                                                    f = f + new Vector2(10, 0) * dir;
                                                }
                                            }

                                            if (good)
                                            {
                                                // Moves 10 further toward the target before finding
                                                // the far-side ground.
                                                f = f + toTarget * 10;

                                                if (Terrain.LinearCastAccurate(f, f + new Vector2(0, 200), out firsthit))
                                                {
                                                    DebugDraw.DrawCircle(Vector2.Lerp(firsthit, secondhit, 0.25f), 5, Color.White);
                                                    DebugDraw.DrawCircle(Vector2.Lerp(firsthit, secondhit, 0.5f), 5, Color.White);
                                                    DebugDraw.DrawCircle(Vector2.Lerp(firsthit, secondhit, 0.75f), 5, Color.White);

                                                    DebugDraw.DrawLine(secondhit, firsthit, Color.Yellow);

                                                    // A bridge is built only if points a quarter, a half
                                                    // and three quarters along the span are all free of
                                                    // terrain, and no bridge already starts or ends
                                                    // nearby.
                                                    if (!Terrain.PointHit(Vector2.Lerp(firsthit, secondhit, 0.25f))
                                                        && !Terrain.PointHit(Vector2.Lerp(firsthit, secondhit, 0.5f))
                                                        && !Terrain.PointHit(Vector2.Lerp(firsthit, secondhit, 0.75f)))
                                                    {
                                                        DebugDraw.DrawLine(secondhit, firsthit, Color.White);
                                                        DebugDraw.DrawCircle(firsthit, 5, Color.White);

                                                        if (GetNearbyBridge(secondhit, firsthit) == null)
                                                        {
                                                            Bridge b = new Bridge();
                                                            b.BuildToSpan(secondhit, firsthit, Vector2.Distance(secondhit, firsthit));
                                                            GOUpdater.Add(b);
                                                        }
                                                    }
                                                }
                                            }
                                        }


                                    }
                                }

                                if (groundTime < 0.01f)
                                {
                                    // Gravity of 900 per second squared once the unit has left the
                                    // ground.
                                    fallVelocity += new Vector2(0, 1.0f * 900.0f) * delta;
                                }
                                else
                                {
                                    fallVelocity = Vector2.Zero;
                                }

                                if(attacking)
                                {
                                    attacking = false;
                                    speedMod = 0.0f;
                                }

                                Vector2 newPos = Position + (velocity * speedMod) * delta;
                                Vector2 start = this.Center;
                                // Casts from the center down to below the proposed position, by
                                // the unit's height times the sprite's vertical origin.
                                Vector2 end = newPos + new Vector2(0, Size.Y * (this.renderable as Sprite).Origin.Y);
                                
                                Vector2 hit = Vector2.Zero;

                                // With no ground hit, the unit moves horizontally and falls, and
                                // groundTime resets.
                                if (!Terrain.LinearCast(start, end, out hit))
                                {
                                    Position = new Vector2(newPos.X, Position.Y) + fallVelocity * delta;
                                    groundTime = 0.0f;
                                    dustTrail.Stop();
                                }
                                else
                                {
                                    // Dust shows only when ground speed is above 5.
                                    if (velocity.LengthSquared() > 25.0f)
                                    {
                                        dustTrail.Start();
                                    }
                                    else
                                    {
                                        dustTrail.Stop();
                                    }

                                    groundTime += delta;
                                    normal = Terrain.Normal(hit, 10);

                                    float angle = MoreMath.AngleBetweenNormalized(normal, new Vector2(0, -1.0f));

                                    // On slopes steeper than slowSlope, downhill movement (normal
                                    // toward the target) rises to 1.1. Uphill movement drops to
                                    // 0.35, and past maxSlope it also calls OnPathTooSteep without
                                    // stopping.
                                    if (angle > slowSlope)
                                    {
                                        if (Vector2.Dot(normal, toTarget) > 0)
                                        {
                                            speedMod = 1.1f;
                                        }
                                        else
                                        {
                                            speedMod = 0.35f;
                                        
                                            if(angle > maxSlope)
                                            {
                                                OnPathTooSteep();
                                            }
                                        }

                                    }
                                    else
                                    {
                                        speedMod = 1.0f;
                                    }

                                    // Snaps the unit so the hit point sits half a height below
                                    // Position.
                                    Position = hit - new Vector2(0, Size.Y * 0.5f);
                                }                                
                            }

                            if (!hasReachedTarget)
                            {
                                dustTrail.Stop();
                                if (target != null)
                                {
                                    OnInRangeOfTarget(target);
                                }
                            }
                        }

                        shadow.Visible = renderable.ShouldRender();

                        bool blobIsShadowed = false;

                        // Same-team units heading the same way push this unit away from any that
                        // are behind it, by 15/len per second with len at least 5; 10 apart gives
                        // 1.5 per second. Enemy units are skipped.
                        for (int i = 0; i < colListLen; ++i)
                        {
                            if (colList[i].obj.IsType(CannonObjType.Unit))
                            {
                                if ((colList[i].obj as Unit).owner != owner)
                                {
                                    continue;
                                }

                                if (Vector2.Dot((colList[i].obj as Unit).toTarget, toTarget) > 0.0f)
                                {
                                    Vector2 diff = colList[i].obj.Position - Position;
                                    if (Vector2.Dot(toTarget, diff) < 0)
                                    {
                                        float len = diff.Length();

                                        if (len < 5)
                                        {
                                            len = 5;
                                        }

                                        diff = diff / len;

                                        Position = Position + (-diff) * (1.0f / len) * delta * 15;
                                    }

                                }
                            }

                            if (colList[i].obj.IsType(CannonObjType.Structure))
                            {
                                blobIsShadowed = true;
                            }
                        }

                        // While touching any structure, the shadow fades toward alpha 200, at
                        // twice the sprite size and just behind it; otherwise it fades to zero.
                        if (blobIsShadowed)
                        {
                            byte a = shadow.Alpha;
                            a = (byte)MoreMath.Lerp(a, 200, delta * 8);
                            shadow.Color = new Color(0, 0, 0, (int)a);

                            shadow.Position = renderable.Center;
                            shadow.Z = renderable.Z - 0.00001f;
                            shadow.Size = renderable.Size * 2.00f;
                        }
                        else
                        {
                            shadow.Alpha = (byte)MoreMath.Lerp(shadow.Alpha, 0, delta * 8);
                        }

                        break;
                    }
                
                case UnitState.Dying:
                    {
                        // Dying lasts a single frame and only grays the sprite; Dead deletes the
                        // unit on the following frame.
                        unitState = UnitState.Dead;
                        renderable.Color = Color.Gray;
                        break;
                    }

                case UnitState.Dead:
                    {
                        this.Delete = true;
                        break;
                    }
            }

            // In every state, knockback loses a fraction delta of itself each frame before being
            // applied.
            shotVel = shotVel + (Vector2.Zero - shotVel) * delta * 1.0f;
            this.Position = Position + shotVel * delta;
            
            base.Update(delta);

            // Faces right only when toTarget.X is at least 0.01; zero or leftward values flip the
            // sprite.
            if (toTarget.X >= 0.01f)
            {
                (renderable as Sprite).SpriteEffects = SpriteEffects.None;
            }
            else
            {
                (renderable as Sprite).SpriteEffects = SpriteEffects.FlipHorizontally;
            }

            groundTime = MoreMath.Clamp(groundTime, 0.0f, 1.0f);
        }

        public virtual void OnPathTooSteep()
        {
        }

        /// <summary>
        /// Removes the unit from its owner's unit list, then stops and releases the dust effect and
        /// nulls it so this happens only once.
        /// </summary>
        public override void Shutdown()
        {
            shadow.Hide();

            Player p = null;
            if (Structure.PlayerMap.TryGetValue(this.owner, out p))
            {
                p.Units.Remove(this);
            }

            if (dustTrail != null)
            {
                dustTrail.Stop();
                dustTrail.Hide();
                dustTrail.Release();
                dustTrail = null;
            }

            base.Shutdown();
        }

        public override void OnFirstCollision(GameObj obj)
        {
            // Attaches only to bridges of the same player, and only when Position is not inside
            // terrain.
            if (obj.IsType(CannonObjType.Bridge) && !Terrain.PointHit(Position))
            {
                if((obj as Bridge).playerID == owner)
                {
                    SetBridge(obj as Bridge);
                }
            }

            base.OnFirstCollision(obj);
        }

        public override void OnLastCollision(GameObj obj)
        {
            // Detaches only when the ending contact is the current bridge, so leaving an
            // overlapping bridge does not clear it.
            if (obj.IsType(CannonObjType.Bridge) && obj == bridge)
            {
                SetBridge(null);
            }

            base.OnLastCollision(obj);
        }

        /// <summary>
        /// Restarts the attack timer and launches a bomb from the center, with the unit's attack as
        /// damage and this unit as its source.
        /// </summary>
        protected void ThrowBomb(Vector2 initVel)
        {
            if (currAttackTime > attackTime)
            {
                currAttackTime = 0.0f;

                BombShot shot = new BombShot();
                shot.Velocity = initVel;
                shot.Owner = this.owner;
                shot.Position = this.Center;
                shot.Damage = attack;
                shot.ownerStructure = this;
                GOUpdater.Add(shot);
            }
        }

        /// <summary>
        /// Hook called each frame the unit is moving within range of a target that has not been
        /// deleted.
        /// </summary>
        public virtual void OnInRangeOfTarget(GameObj obj)
        {

        }
    }
}
