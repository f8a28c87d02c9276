/*
 * Draws and runs a directional shield: an arc centered on shieldDir that stops shots and missiles
 * reaching its outer band and breaks one visible rim per absorbed hit. UpdateAngleSpread sets the
 * arc width and hit limit, and Restart activates the shield. Update then fades it in, grows the
 * radius and arc, and lays out the rims and a fan of animated back slices; it turns the shield off
 * once hitsAbsorbed reaches maxHitsAbsorbed. DoCollision and Intersects decide hits from distance
 * to the center plus WithinArc, and AbsorbHits passes each hit to the rim at the current count.
 * The main sprite is hidden every frame and only supplies the center, tint and fade that the other
 * sprites copy.
 */
using System;
using System.Xml.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	class Shield : GameObj
	{
        protected int owner;
        public int hitsAbsorbed;
        public int maxHitsAbsorbed;
        private Microsoft.Xna.Framework.Vector2 baseScale = Vector2.One;
        /// <summary>
        /// Full arc width in radians; the shown arc grows toward it after each Restart.
        /// </summary>
        public float angleSpread = MoreMath.PI;
        /// <summary>
        /// One rim per hit the shield can take; hits beyond five still count but break no rim.
        /// </summary>
        private Rim[] rims = new Rim[5];
        private Sprite[] backSegments;

        public bool DeleteOnBroken = false;

        private float timeAlive = 0;

        /// <summary>
        /// Angular position of each back slice in slice steps, filled on the first Update.
        /// </summary>
        private float[] animIndex;

        private float moveTimer = 0.0f;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Shield)
            {
                return true;
            }
            return base.IsType(type);
        }

        public int Owner
        {
            get { return owner; }
            set { owner = value; }
        }

        private bool active = false;

        /// <summary>
        /// radius is the target size; currRadius eases toward it each frame and is what the rims,
        /// the bounding box and Intersects use.
        /// </summary>
        public float radius;
        public float currRadius;
        /// <summary>
        /// Direction the arc faces; WithinArc and all layout center the arc on it.
        /// </summary>
        public Vector2 shieldDir = new Vector2(1, 0);
        /// <summary>
        /// Arc width currently shown, growing from 0 after Restart. WithinArc uses it, so a freshly
        /// restarted shield blocks only a narrow arc.
        /// </summary>
        private float currAngleSpread;

        /// <summary>
        /// p sets the owner ID. The shield starts inactive and transparent, and it collides with
        /// structures, units, shots, commanders and massive missiles.
        /// </summary>
        public Shield(int p)
            : base()
        {

            renderable = new Sprite("Effects/graphics/shield");

            Structure.PlayerMap[owner].FindSlotByKey(Structure.Key.ShieldShot);
            // Target radius is three build widths; the sprite is sized to the full diameter and
            // centered on its position.
            radius = ContourUI.buildWidth * 3;
            (renderable as Sprite).Size = new Vector2(radius * 2, radius * 2);
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.5f);           
            renderable.Alpha = 0;
            renderable.Z = Terrain.BaseZ - 0.1f;
            owner = p;
            renderable.Show();

            BBox = renderable.BoundingBox;

            collsionInclude = new int[5];
            collsionInclude[0] = CannonObjType.Structure;
            collsionInclude[1] = CannonObjType.Unit;
            collsionInclude[2] = CannonObjType.Shot;
            collsionInclude[3] = CannonObjType.Commander;
            collsionInclude[4] = CannonObjType.MassiveMissile;

            for (int i = 0; i < rims.Length; i++)
            {
                rims[i] = new Rim();
            }

            backSegments = new Sprite[24];
            for (int i = 0; i < backSegments.Length; i++)
            {
                backSegments[i] = new Sprite("Buildings/ShieldTower/Upgrade1/shield_slice_md");
            }
        }

        /// <summary>
        /// Owner 1 gets the default slice texture and every other owner the blue one, matching the
        /// tint chosen in Update.
        /// </summary>
        public void SetPlayerID(int pID)
        {
            this.owner = pID;
            for(int i=0;i<backSegments.Length;i++)
            {
                if (pID == 1)
                {
                    this.backSegments[i].SetTexture("Buildings/ShieldTower/Upgrade1/shield_slice_md");
                }
                else
                {
                    this.backSegments[i].SetTexture("Buildings/ShieldTower/Upgrade1/shield_slice_md_blue");

                }
            }
        }
        public override void Update(float delta)
        {
            
            // The fade value is kept in the main sprite's alpha: it is read here and written back
            // as a byte below.
            float currAlpha = this.renderable.Alpha;

            if (this.owner == 1)
            {
                this.renderable.Color = new Color(255, 200, 190, (int)currAlpha);
            }
            else
            {
                this.renderable.Color = new Color(190, 200, 255, (int)currAlpha);
            }

            // Alpha eases toward 240 while active and toward 0 otherwise, at a factor of 10·delta;
            // timeAlive advances only while active.
            if (this.IsActive())
            {
                timeAlive += delta;
                currAlpha = MoreMath.Lerp(currAlpha, 240, delta * 10);
            }
            else
            {
                currAlpha = MoreMath.Lerp(currAlpha, 0, delta * 10);
            }

            // Once hits reach the limit, the shield turns off and fades out; with DeleteOnBroken
            // set, it is also flagged for deletion.
            if (active && maxHitsAbsorbed <= hitsAbsorbed)
            {
                active = false;
                if (DeleteOnBroken)
                {
                    Delete = true;
                }
            }
            renderable.Alpha = (byte) currAlpha;

            // The main sprite is never drawn; only the rims and back slices are visible.
            renderable.Hide();

            Vector2 center = this.renderable.Center;

            float currSpeed = 15;
            float radSpeed = 10.5f;            
            // currRadius eases toward radius at 15·delta per frame, and the bounding box is
            // rebuilt around the origin from it.
            currRadius = MoreMath.Lerp(currRadius, radius, delta * currSpeed);

            (renderable as Sprite).Size = new Vector2(currRadius * 2, currRadius * 2);
            var box = new BoundingBox(new Vector3(-currRadius, -currRadius, 0), new Vector3(currRadius, currRadius, 0));
            BBox = box;

            DebugDraw.DrawBox(BBox, Color.Green);

            
            
            
            // The arc grows linearly with timeAlive and reaches full width after 1/10.5 s, about
            // 0.095 s.
            currAngleSpread = MoreMath.Lerp(0, angleSpread, MoreMath.Clamp(timeAlive * radSpeed, 0, 1));
            for (int i = 0; i < rims.Length; i++)
            {
                
                // Rims stay invisible until the fade passes 50 (five rims times 10). After that,
                // each rim is 10 dimmer than the one before, so alpha 240 gives 240 for rim 0 and
                // 200 for rim 4.
                byte fadeIn = 0;
                if (renderable.Alpha > rims.Length * 10)
                { 
                    fadeIn = (byte)(renderable.Alpha - (i) * 10); ;
                }
                // Only rims within the hit limit are laid out. The rim at index hitsAbsorbed sits
                // on currRadius and each later rim 9 units further in, so after one hit rim 1 is
                // the outermost intact rim and rim 2 sits at currRadius - 9.
                if (i < maxHitsAbsorbed)
                {
                    rims[i].Update(currAngleSpread, currRadius - ((i - this.hitsAbsorbed) * 9), shieldDir, renderable, delta, new Color(255, 255, 255, (int)fadeIn));
                }
            }

            moveTimer -= delta;
            
            
            


            // Each slice starts at its own step index.
            if (animIndex == null)
            {
                animIndex = new float[backSegments.Length];
                for (int i = 0; i < backSegments.Length; i++)
                {
                    animIndex[i] = i;
                }
            }
            // Back slices divide the current arc into 24 equal steps centered on shieldDir.
            float angle = (float)Math.Atan2(shieldDir.Y, shieldDir.X);
            float angleDiff = currAngleSpread / Rim.segmentCount;
            int currNum = backSegments.Length;
            angleDiff = currAngleSpread / (float)currNum;
            for (int i = 0; i < backSegments.Length; i++)
            {
                // Edge slices stay at their own step index. Inner slices sweep back and forth with
                // a per-index phase, (sin(5·timeAlive + i) + 1)/2 · 20 + 1.5, which ranges from
                // 1.5 to 21.5 steps.
                if (i > 0 && i < backSegments.Length - 1)
                {
                    animIndex[i] = (float)((Math.Sin((timeAlive * 5) + i) + 1) * 0.5 * (backSegments.Length - 4)) + 1.5f; ;
                }
                else
                {
                    animIndex[i] = i;
                }
                // Step k lands at angle + (k + 0.5)·step - spread/2, so steps 0 to 23 cover the
                // arc symmetrically about shieldDir.
                float currAngle = angle + animIndex[i] * angleDiff - currAngleSpread * 0.5f + angleDiff * 0.5f;

                float arcLen = angleDiff * currRadius;

                backSegments[i].Color = this.renderable.Color;
                backSegments[i].Position = center;

                // With the origin at the left edge, slices start at the center and reach 15 past
                // the radius; inner slices are four arc steps wide and edge slices 1.6.
                if (i > 0 && i < backSegments.Length - 1)
                {
                    backSegments[i].Size = new Vector2(currRadius + 15, arcLen * 4);
                }
                else
                {
                    backSegments[i].Size = new Vector2(currRadius + 15, arcLen * 1.6f);
                }
                backSegments[i].Origin = new Vector2(0.0f, 0.5f);
                backSegments[i].Rotation = currAngle;
                // Slices draw just above the main sprite's depth, each 0.0001 above the previous
                // one.
                backSegments[i].Z = this.renderable.Z + 0.01f + (i * 0.0001f);
                backSegments[i].BlendMode = BlendMode.AlphaBlend;
                backSegments[i].Alpha /= 2;

                if (i < currNum)
                {
                    backSegments[i].Show();
                }
                else
                {
                    backSegments[i].Hide();
                }
            }
            if (moveTimer < 0)
            {
                moveTimer = 0.5f;
            }
            base.Update(delta);
        }

        /// <summary>
        /// Hides every rim segment and back slice before the base shutdown.
        /// </summary>
        public override void Shutdown()
        {
            for (int i = 0; i < rims.Length; i++)
            {
                rims[i].Shutdown();
            }
            for (int i = 0; i < backSegments.Length; i++)
            {
                backSegments[i].Hide();
            }
            base.Shutdown();
        }

        /// <summary>
        /// One ring of 16 additive blurred segments laid along the arc. It follows the shield while
        /// intact and flies apart and falls once broken.
        /// </summary>
        private class Rim
        {

            private Sprite[] shieldSegments;
			public static int segmentCount = 16;
            private float arcLen;

            public Rim()
            {
                shieldSegments = new Sprite[segmentCount];
                for (int i = 0; i < shieldSegments.Length; i++)
                {
                    shieldSegments[i] = new Sprite("Effects/graphics/squareblur", Game1.content);
                    shieldSegments[i].Z = Terrain.BaseZ + 0.0125f;
                }
                velocities = new Vector2[segmentCount];
            }
            /// <summary>
            /// Intact segments are spaced evenly across currAngleSpread around shieldDir, turned
            /// tangent to the circle (+π/2) and eased toward a size of one arc step plus 10 by 7.
            /// Broken segments ignore the layout, fall under a gravity of 600 per second squared
            /// and shrink toward nothing once totalTime passes 4.
            /// </summary>
            public void Update(float currAngleSpread, float currRadius, Vector2 shieldDir, Renderable renderable, float delta, Color c)
            {

                float angle = (float)Math.Atan2(shieldDir.Y, shieldDir.X);
                float angleDiff = currAngleSpread / shieldSegments.Length;
                arcLen = angleDiff * currRadius;
                for (int i = 0; i < shieldSegments.Length; i++)
                {
                    if (broken == false)
                    {
                        float currAngle = angle + i * angleDiff - currAngleSpread * 0.5f + angleDiff * 0.5f;
                        Vector2 currVec = new Vector2((float)Math.Cos(currAngle), (float)Math.Sin(currAngle));

                        shieldSegments[i].Position = renderable.Center + currVec * currRadius;


                        shieldSegments[i].Rotation = (currAngle + MoreMath.PI * 0.5f);
                        shieldSegments[i].Color = c;
                        shieldSegments[i].Size = Vector2.Lerp(shieldSegments[i].Size, new Vector2(arcLen + 10, 7), delta * 10f);
                    }
                    else
                    {
                        totalTime += delta;

                        if (totalTime > 4)
                        {
                            shieldSegments[i].Size = Vector2.Lerp(shieldSegments[i].Size, new Vector2(0, 0), delta * 3f);
                        }

                        velocities[i] += new Vector2(0, 10 * 60) * delta; // gravity

                        shieldSegments[i].Position += velocities[i] * delta;
                    }
                    shieldSegments[i].Origin = new Vector2(0.5f, 0.0f);
                    shieldSegments[i].Z = renderable.Z + 0.02f + (i * 0.0001f); 
                    shieldSegments[i].BlendMode = BlendMode.Additive;


                    shieldSegments[i].Show();
                }
            }

            internal void Shutdown()
            {
                for (int i = 0; i < shieldSegments.Length; i++)
                {
                    shieldSegments[i].Hide();
                }
            }

            internal void Hide()
            {
                for (int i = 0; i < shieldSegments.Length; i++)
                {
                    shieldSegments[i].Hide();
                }
            }

            /// <summary>
            /// Collapses every segment onto center at zero size, so the rim grows back out as
            /// Update eases the size.
            /// </summary>
            internal void Restart(Vector2 center)
            {
                this.broken = false;
                for (int i = 0; i < shieldSegments.Length; i++)
                {
                    shieldSegments[i].Position = center;
                    shieldSegments[i].Size = Vector2.Zero;
                }
            }

            /// <summary>
            /// Only the first call launches the pieces: each segment is set to full size and white
            /// and sent outward along its radial direction (rotation minus π/2) at a random speed
            /// from 200 to 300. Later calls change nothing until Restart.
            /// </summary>
            internal void Break()
            {
                if (broken == false)
                {
                    this.totalTime = 0;
                    for (int i = 0; i < shieldSegments.Length; i++)
                    {
                        shieldSegments[i].Color = Color.White;
                        shieldSegments[i].Size = new Vector2(arcLen + 10, 7);
                        float angle = shieldSegments[i].Rotation - MoreMath.PI * 0.5f;
                        velocities[i] = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                        velocities[i].Normalize();
                        velocities[i] = velocities[i] * Game1.RandMinMax(200, 300);
                    }
                }
                broken = true;
            }
            
            private Vector2[] velocities;
            private float totalTime = 0;
            private bool broken = false;

        }


        public bool IsActive()
        {
            return this.active;
        }

        /// <summary>
        /// Fraction of hits left, so 1 of 4 absorbed gives 0.75. With maxHitsAbsorbed 0 the float
        /// division gives NaN, and the result goes negative once hits pass the limit.
        /// </summary>
        public float LifePercent()
        {
            return (float)(maxHitsAbsorbed - hitsAbsorbed) / maxHitsAbsorbed;
        }

        /// <summary>
        /// Only shots and massive missiles inside the outer band and inside the arc affect an
        /// active shield. The band runs from 70% to 100% of half the width, measured from the
        /// center.
        /// </summary>
        public override void DoCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Shot) || obj.IsType(CannonObjType.MassiveMissile))
            {
                float dist = Vector2.Distance(obj.Center, this.renderable.Center);
                float rad = this.Size.X * 0.5f;
                if (dist < rad && dist > rad * 0.7f && WithinArc(obj.Center))
                {
                    if (IsActive())
                    {
                        if (obj.IsType(CannonObjType.Shot) && ((Shot)obj).ShotState == Shot.State.Firing)
                        {
                            // Rolling shots of any owner bounce off when moving toward the center:
                            // their velocity is reflected about the line to the center, slowed by
                            // 20%, and they cost shotLevel + 1 hits.
                            if (obj.IsType(CannonObjType.RollingShot))
                            {
                                Vector2 diff = this.Center - obj.Center;
                                if (obj.IsType(CannonObjType.Shot) && Vector2.Dot(diff, (obj as Shot).Velocity) > 0)
                                {
                                    diff.Normalize();
                                    (obj as Shot).Velocity = Vector2.Reflect((obj as Shot).Velocity, diff);
                                    (obj as Shot).Velocity *= 0.80f;
                                    AbsorbHits((obj as Shot).shotLevel + 1);
                                }
                            }
                            else if (((Shot)obj).Owner != owner && ((Shot)obj).shieldImpactTimer < 0)
                            {
                                // Other firing shots cost one hit only if they belong to another
                                // player and their shieldImpactTimer is below 0.
                                AbsorbHits(1);
                                ((Shot)obj).ImpactShield(false, this);
                            }
                        }
                        if (obj.IsType(CannonObjType.MassiveMissile))
                        {
                            if (this.owner != (obj as MassiveMissile).ownerID)
                            {
                                // A hostile massive missile drains all remaining hits at once and
                                // takes 3 damage per hit drained, so 3 hits left gives 9 damage. A
                                // sound and an explosion effect follow, the effect turned to face
                                // outward from the shield.
                                int hitsToAbsorb = (this.maxHitsAbsorbed - this.hitsAbsorbed);
                                AbsorbHits(hitsToAbsorb);
                                (obj as MassiveMissile).TakeDamage(3 * hitsToAbsorb);

                                SoundMgr.PlaySound("Sound/absorbshot", 1, Game1.RandMinMax(0.25f, 0.2f), 0);
                                GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/shieldexplode.txt", Game1.content);
                                effect.Z = Terrain.BaseZ + 0.105f;
                                effect.Position = obj.Renderable.Center;
                                effect.Show();
                                effect.Start();
                                effect.Release();

                                Vector2 diff = obj.Renderable.Center - this.renderable.Center;
                                effect.Rotation = (float)Math.Atan2(diff.Y, diff.X) + MoreMath.PI * 0.5f;

                                effect.Scale = new Vector2(1);
                            }
                        }
                    }
                }
            }
            base.DoCollision(obj);
        }

        /// <summary>
        /// Each hit breaks the rim at the current count while fewer than five are broken, then
        /// raises the count; a count of 0 or less does nothing.
        /// </summary>
        public void AbsorbHits(int count)
        {
            for (int i = 0; i < count; i++)
            {
                if (hitsAbsorbed < rims.Length)
                {
                    this.rims[hitsAbsorbed].Break();
                }
                hitsAbsorbed++;
            }
        }

        /// <summary>
        /// True when the direction to pos lies within half the current arc of shieldDir, with 0.01
        /// rad of slack; distance is not checked.
        /// </summary>
        public bool WithinArc(Vector2 pos)
        {
            Vector2 posDir = pos - renderable.Center;
            float angle = MoreMath.AngleBetween(posDir, this.shieldDir);
            
            if (Math.Abs(angle) < currAngleSpread * 0.5f + 0.01f)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Activates the shield and restarts its grow-in: radius, arc, timeAlive and hits go to 0,
        /// and rims beyond the hit limit are hidden, so maxHitsAbsorbed should be set beforehand.
        /// </summary>
        internal void Restart()
        {
            this.currRadius = 0;
            this.timeAlive = 0;
            
            active = true;
            for (int i = 0; i < rims.Length; i++)
            {
                rims[i].Restart(renderable.Center);
                if (i >= maxHitsAbsorbed)
                {
                    rims[i].Hide();
                }
            }

            currAngleSpread = 0;

            this.hitsAbsorbed = 0;
        }

        /// <summary>
        /// Resets rims and hits, then sets the arc to π/2 with 2, 3 or 4 hits for levels 0, 1 and
        /// 2; any other level keeps the previous limits. It does not activate the shield.
        /// </summary>
        public void UpdateAngleSpread(int level)
        {
            for (int i = 0; i < rims.Length; i++)
            {
                rims[i].Restart(renderable.Center);
            }
            this.hitsAbsorbed = 0;

            if (level == 0)
            {
                this.angleSpread = MoreMath.PI * 0.5f;
                this.maxHitsAbsorbed = 2;
            }
            if (level == 1)
            {
                this.angleSpread = MoreMath.PI * 0.5f;
                this.maxHitsAbsorbed = 3;
            }

            if (level == 2)
            {
                this.angleSpread = MoreMath.PI * 0.5f;
                this.maxHitsAbsorbed = 4;
            }
        }

        /// <summary>
        /// Sets the arc width and hit limit directly, without resetting rims or hits.
        /// </summary>
        public void UpdateAngleSpread(float spread, int maxhits)
        {
            this.angleSpread = spread;
            this.maxHitsAbsorbed = maxhits;
        }

        /// <summary>
        /// Ray test against the full circle of currRadius around Position. An entry more than 0.1
        /// along the ray counts only if a point 5.01 past it lies inside the arc. On a hit, t is
        /// the entry distance, pos is that inner point and newDir is the ray direction reflected
        /// about the outward normal. Otherwise t stays float.MaxValue, both vectors stay zero and
        /// the result is false.
        /// </summary>
        internal bool Intersects(Ray ray, out float t, out Vector2 pos, out Vector2 newDir)
        {
            float angle = (float)Math.Atan2(this.shieldDir.Y, this.shieldDir.X);
            float angleDiff = currAngleSpread / 20f;
            pos = Vector2.Zero;
            newDir = Vector2.Zero;
            t = float.MaxValue;
            for (int i = 0; i < 1; i++)
            {
                var ball = new BoundingSphere(new Vector3(this.Position, 0), currRadius);
                var test = ray.Intersects(ball);
                if (test != null && (float)test > 0.1f)
                {
                    Vector3 pos3 = ray.Position + ray.Direction * ((((float)test + 5.0f + 0.01f)));
                    DebugDraw.DrawCircle(new Vector2(pos3.X, pos3.Y), 10, Color.Red);
                    if (WithinArc(new Vector2(pos3.X, pos3.Y)))
                    {
                        t = (((float)test));
                        pos = new Vector2(pos3.X, pos3.Y);

                        Vector2 norm = pos - this.renderable.Center;
                        norm.Normalize();
                        newDir = Vector2.Reflect(new Vector2(ray.Direction.X, ray.Direction.Y), norm);
                    }
                }
            }

            return t != float.MaxValue;
        }
	}
}
