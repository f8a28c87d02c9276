/*
 * Runs enemy ships that carry player 1's buildings around as moving platforms. BaseWarship keeps
 * each attached structure at a stored offset from the ship while the structure is supported. When
 * a structure regains support, BaseWarship records its new offset. Warship patrols along X,
 * animates a wheel and two effects, and can lose its wheel, which halves its top speed; it can
 * also raise a missile tower out of the ground beside it. AirshipBoss flies its centre toward a
 * list of path points with stage-driven speed, and supplies a target picker for its structures.
 * Both subclasses stop the path thread while adding or destroying their terrain.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace Fly
{
    /// <summary>
    /// Base for ships whose buildings ride along with them. The lists structures, posOffsets and
    /// wasSupported are parallel and indexed together, and AddStructure appends to all three at
    /// once.
    /// </summary>
    class BaseWarship : GameObj
    {
        /// <summary>
        /// Set from Structure.PlayerMap[1] in the constructor, and every structure added through
        /// AddStructure is registered with this player.
        /// </summary>
        protected Player player;
        /// <summary>
        /// Sign of travel: Warship multiplies accel by it and flips it between 1 and -1 at its
        /// patrol limits.
        /// </summary>
        public float dir;
        public float speed;
        /// <summary>
        /// Warship divides speed by this to get percentSpeed for effect scaling, and scales it by
        /// speedMod for the speed clamp.
        /// </summary>
        public float maxspeed = 30;
        public float maxRange = 1100;
        public float accel = 30;
        /// <summary>
        /// Multiplier on maxspeed in the clamp; Warship sets it to 0.5 while the wheel is damaged.
        /// </summary>
        protected float speedMod = 1;

        protected List<Structure> structures = new List<Structure>(10);
        private List<Vector2> posOffsets = new List<Vector2>(10);
        private List<bool> wasSupported = new List<bool>();
        public BaseWarship()
        {
            this.player = Structure.PlayerMap[1];
        }
        /// <summary>
        /// Registers the structure with the player and the global updater, enables its gravity, and
        /// stores pos as its offset from the ship. wasSupported starts true so the first supported
        /// Update keeps this offset instead of recapturing it.
        /// </summary>
        protected void AddStructure(Structure s, Vector2 pos)
        {
            s.DoGravity = true;
            s.destroyOnOverlap = false;
            this.player.AddStructure(s);
            this.structures.Add(s);
            s.Build(float.MaxValue);
            GOUpdater.Add(s);
            this.posOffsets.Add(pos);
            this.wasSupported.Add(true);
            s.Renderable.Scale = Vector2.One;
        }
        /// <summary>
        /// Places each structure at ship position plus its offset so they start in formation.
        /// </summary>
        public override void Init()
        {
            for (int i = 0; i < this.structures.Count; i++)
            {
                this.structures[i].Position = this.Position + this.posOffsets[i];
            }
            base.OnFirstUpdate();
        }
        /// <summary>
        /// A supported structure is pinned to the ship each frame. An unsupported one is left
        /// alone, so its own gravity moves it. On the frame support returns, the offset is
        /// recaptured from where it landed. For example, with the ship at (1000, 0) and a structure
        /// landing at (1120, 300), the new offset becomes (120, 300).
        /// </summary>
        public override void Update(float delta)
        {
            for (int i = 0; i < this.structures.Count; i++)
            {
                if (this.structures[i].Supported)
                {
                    if (!this.wasSupported[i])
                    {
                        // just became supported. new pos offset;
                        this.posOffsets[i] = this.structures[i].Position - Position;
                    }
                    this.structures[i].Position = new Vector2(Position.X + posOffsets[i].X, Position.Y + posOffsets[i].Y);
                    this.wasSupported[i] = true;

                }
                else
                {
                    this.wasSupported[i] = false;
                }
            }
            base.Update(delta);
        }
        /// <summary>
        /// Flags every carried structure for deletion, then empties the lists so later updates
        /// touch none of them.
        /// </summary>
        public override void Shutdown()
        {
            for (int i = 0; i < this.structures.Count; i++)
            {
                this.structures[i].Delete = true;
            }
            this.structures.Clear();
            this.posOffsets.Clear();
            base.Shutdown();
        }
    }
    class Warship : BaseWarship
    {

        Sprite hubcap;
        Sprite wheel;
        Terrain shipTerrain;
        GEffect bottom;
        GEffect wake;

        Microsoft.Xna.Framework.Graphics.Texture2D tex;

        /// <summary>
        /// Grows at half of delta while missileOut, so it reaches 1 after two seconds and ends the
        /// missile tower's rise in Update.
        /// </summary>
        float outTime;
        public bool missileOut;

        bool wheelDamaged;

        /// <summary>
        /// Surface point found by AddMissileTower's downward cast; the rising tower's Y is lerped
        /// toward it.
        /// </summary>
        Vector2 missilePos;
        public Warship()
        {
            // Terrain is added only while the path thread is stopped; Shutdown destroys it the
            // same way.
            Game1.StopPathThread();

            shipTerrain = Terrain.AddTerrain("Warship/ship-back", Vector2.Zero, 4);
            Game1.StartPathThread();

            // These four structures take indices 0 to 3, so a missile tower added later sits at
            // index 4, which Update treats specially.
            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.CannonTower), this.player.ID), new Vector2(110, 290));
            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.CannonTower), this.player.ID), new Vector2(380, 240));
            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.ShieldTower), this.player.ID), new Vector2(220, 290));
            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.HeadQuarters), this.player.ID), new Vector2(655, 250));

            bottom = GEffect.LoadEffectFromFile("Content/Effects/warshipbottom.txt", Game1.content);
            wake = GEffect.LoadEffectFromFile("Content/Effects/warshipwake.txt", Game1.content);

            hubcap = new Sprite("Warship/hubcap");
            wheel = new Sprite("Warship/wheel");

            tex = TextureMgr.GetTexture("Warship/ship-back");
            // Box spans the ship texture from the local origin, matching the terrain placed at
            // Position.
            BBox = new BoundingBox(new Vector3(0, 0, 0), new Vector3(tex.Width, tex.Height, 0));

            
        }
        public override void Update(float delta)
        {
            if (this.missileOut)
            {
                this.outTime += delta * .5f;
            }

            this.shipTerrain.Position = this.Position;

            DebugDraw.DrawBox(BBox, Color.Red);

            if (this.wheelDamaged)
            {
                this.speedMod = .5f;
            }
            else
            {
                this.speedMod = 1f;
            }

            // For example, speed -15 with maxspeed 30 gives 0.5, so the bottom and wake effects
            // scale to 0.75.
            float percentSpeed = Math.Abs(this.speed / this.maxspeed);

            // Effect and sprite anchors are fractions of the hull texture size, so they track the
            // texture's dimensions.
            bottom.Position = Position + new Vector2(tex.Width * .55f, tex.Height * .91f);
            bottom.Scale = Vector2.Lerp(new Vector2(0), new Vector2(1.5f), percentSpeed);
            bottom.Show();
            bottom.Start();
            bottom.Z = Terrain.BaseZ + .001f;

            hubcap.Position = Position + new Vector2(tex.Width * .735f, tex.Height * .68f);
            hubcap.Show();
            hubcap.Z = wheel.Z + .0001f;


            if (Keyboard.GetState().IsKeyDown(Keys.Y))
            {
                wheelDamaged = true;
            }
            if (!wheelDamaged)
            {
                wheel.Position = Position + new Vector2(tex.Width * .725f, tex.Height * .8f);
                // Rolling angle is distance over radius, doubled here. With speed 30, delta 0.1
                // and a wheel 100 wide, the angle grows by 3 / 50 * 2 = 0.12 radians.
                wheel.Rotation += (this.speed * delta / (wheel.Size.X * .5f)) * 2;
            }
            else
            {
                // A damaged wheel stops following the hull and falls at 500 units per second, and
                // the hubcap is hidden.
                wheel.Position += new Vector2(0,500) *  delta;
                hubcap.Hide();
            }
            wheel.Z = Terrain.BaseZ + .0001f;
            wheel.Show();


            // Wake is placed near the right edge when dir is 1 and near the left edge otherwise.
            if (dir != 1)
            {
                this.wake.Position = this.Position + new Vector2(tex.Width * .125f, tex.Height * .9f);
            }
            else
            {
                this.wake.Position = this.Position + new Vector2(tex.Width * .9f, tex.Height * .9f);
            }
            wake.Scale = Vector2.Lerp(new Vector2(0), new Vector2(1.5f), percentSpeed);
            wake.Show();
            wake.Start();
            wake.Z = Terrain.BaseZ + .001f;



            // Speed is integrated before position, so a flipped dir first brakes the ship and then
            // reverses it.
            this.speed += this.accel * this.dir * delta;
            this.Position += new Vector2(this.speed, 0) * delta;

            // The clamp uses dir for its sign. When the wheel breaks at speed 30 moving right, the
            // limit drops to 15 and speed is set to 15 at once.
            float ms = this.maxspeed * this.speedMod;
            if ((Math.Abs(this.speed) > ms))
            {
                this.speed = ms * this.dir;
            }

            // Patrol runs between X 925 and maxRange; reversal only happens while moving toward
            // the limit just crossed.
            if (this.Position.X > this.maxRange && this.dir > 0)
            {
                this.dir = -1;
            }
            if (this.Position.X < 925 && this.dir < 0)
            {
                this.dir = 1;
            }
            // Runs after base.Update so the missile tower's placement below overrides the offset
            // placement.
            base.Update(delta);

            for (int i = 0; i < this.structures.Count; i++)
            {
                // Index 4 is the missile tower. While outTime is below 1, its Y lerps from 100
                // below the surface point up to it. Afterwards only its X follows the ship, 490
                // units from Position.
                if (i == 4)
                {
                    if (this.outTime < 1)
                    {
                        this.structures[i].Position = new Vector2(this.Position.X + 490, MoreMath.Lerp(this.missilePos.Y + 100, this.missilePos.Y, this.outTime));

                    }
                    else
                    {
                        this.structures[i].Position = new Vector2(this.Position.X + 490, this.structures[i].Position.Y);
                    }
                }
            }
        }
        /// <summary>
        /// Terrain removal mirrors the constructor, inside a stop and start of the path thread.
        /// </summary>
        public override void Shutdown()
        {
            hubcap.Hide();
            wheel.Hide();
            wake.Dispose();
            bottom.Dispose();
            Game1.StopPathThread();

            Terrain.DestroyTerrain(shipTerrain);
            Game1.StartPathThread();
            base.Shutdown();
        }

        /// <summary>
        /// Only shots with Owner 0 whose bounds touch the wheel damage it; every object still goes
        /// to the base handler.
        /// </summary>
        public override void DoCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Shot))
            {
                Shot shot = obj as Shot;
                
                if (shot.Owner == 0)
                {
                    if (wheel.BoundingBox.Contains(shot.Renderable.BoundingBox) != ContainmentType.Disjoint)
                    {
                        this.wheelDamaged = true;
                    }
                }

            }
            base.DoCollision(obj);
        }

        /// <summary>
        /// Runs only once, guarded by missileOut. It casts 512 units down from 490 units right of
        /// Position to find the ground, builds the tower there and attaches it with its offset from
        /// the ship.
        /// </summary>
        internal void AddMissileTower()
        {
            if (!this.missileOut)
            {
                Vector2 newPos = new Vector2(490, 0);
                this.missilePos = new Vector2(newPos.X, this.Position.Y + 200);
                Terrain.LinearCastAccurate(this.Position + newPos, this.Position + newPos + new Vector2(0, 512), out this.missilePos);

                Structure sl = Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.MissileTower), this.player.ID);
                sl.Build(5000);
                sl.Position = this.missilePos;

                this.missileOut = true;
                this.AddStructure(sl, this.missilePos - this.Position);
            }
        }
    }

    internal class AirshipBoss : BaseWarship
    {
        Terrain shipTerrain;
        Microsoft.Xna.Framework.Graphics.Texture2D tex;
        /// <summary>
        /// When false, the path is cut to its first two points, so the boss moves only between
        /// entry and the loop start.
        /// </summary>
        public bool DoFullLoop;
        Sprite back;

        /// <summary>
        /// Targets for the ship's centre, not its Position: index 0 is the entry point and indices
        /// 1 to 6 form the boss loop.
        /// </summary>
        List<Vector2> pathPoints = new List<Vector2>();
        int currPathPoint = 0;

        float waitAtPosition;
        float totalTime = 0;
        /// <summary>
        /// Traversal direction; the index ping-pongs between the ends of the active part of the
        /// path.
        /// </summary>
        private bool forward = true;

        GEffect[] boosters = new GEffect[3];

        Vector2 doorOffset = new Vector2(340, 200);
        /// <summary>
        /// Selects speed in Update: -2 stops the boss, -1 gives 80, 0 gives 40, and 1 gives 120 and
        /// turns on the full loop.
        /// </summary>
        public int stage = -1;
        public AirshipBoss()
        {
            Game1.StopPathThread();

            shipTerrain = Terrain.AddTerrain("Warship/ship-back2",Vector2.Zero, 4 );
            Game1.StartPathThread();


            back = new Sprite("Warship/ship-back2_back");
            back.Z = Terrain.BaseZ - .01f;
            back.Origin = Vector2.Zero;
            back.Show();

            Structure t = Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.LaserTower), this.player.ID);
            this.AddStructure(t, new Vector2(42, 185));
            t.BuildingRotationOverrideClamp = MoreMath.PI;

            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.SapperSchool), this.player.ID), new Vector2(200, 180));
            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.SapperSchool), this.player.ID), new Vector2(560, 180));

            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.ShieldTower), this.player.ID), new Vector2(210, 320));
            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.ShieldTower), this.player.ID), new Vector2(550, 320));

            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.HeadQuarters), this.player.ID), new Vector2(385, 80));
            this.AddStructure(Structure.BuildFromSlot(this.player.FindSlotByKey(Structure.Key.RepairCenter), this.player.ID), new Vector2(385, 255));


            tex = TextureMgr.GetTexture("Warship/ship-back2");
            BBox = new BoundingBox(new Vector3(0, 0, 0), new Vector3(tex.Width, tex.Height, 0));

            pathPoints.Add(new Vector2(1700,600)); // begin entering
            pathPoints.Add(new Vector2(1585, 350));  //main boss loop
            pathPoints.Add(new Vector2(1360, 310));
            pathPoints.Add(new Vector2(860, 250));
            pathPoints.Add(new Vector2(580, 315));
            pathPoints.Add(new Vector2(450, 350));
            pathPoints.Add(new Vector2(270, 400));  //end boss loop

            for (int i = 0; i < boosters.Length; i++)
            {
                boosters[i] = GEffect.LoadEffectFromFile("Content/Effects/structureheavydamage.txt",Game1.content);
            }
        }
        public override void Update(float delta)
        {
            totalTime += delta;

            DebugDraw.DrawBox(BBox, Color.Red);
            this.shipTerrain.Position = this.Position;

            float percentSpeed = Math.Abs(this.speed /this.maxspeed);

            // Centre of the ship's terrain texture, which is what is steered onto the path points.
            Vector2 myctr = Position + new Vector2(shipTerrain.texture.Width, shipTerrain.texture.Height) * new Vector2(.5f);

            // Arrival means within 30 units; the distances are compared squared, which avoids a
            // square root.
            if (Vector2.DistanceSquared(this.pathPoints[this.currPathPoint], myctr) < 30*30)
            {
                bool move = true;
                // Points 0, 1, 5 and 6 hold the ship for 6 seconds before it moves on.
                if (this.currPathPoint == 1 || this.currPathPoint == 5 || this.currPathPoint == 0 || this.currPathPoint == 6)
                {
                    waitAtPosition += delta;
                    if (waitAtPosition < 6.0f)
                    {
                        move = false;
                    }
                    else
                    {
                        waitAtPosition = 0;
                    }
                }
                if (move)
                {
                    if (this.forward)
                    {
                        this.currPathPoint += 1;
                    }
                    else
                    {
                        this.currPathPoint -= 1;
                    }
                    // At an end, the index steps back and direction flips without moving, so the
                    // ship is still at that point on the next frame. If the point is a pause
                    // point, it waits another 6 seconds. Without the full loop, at point 1 the
                    // index goes to 2, then back to 1 with forward false, and after the second
                    // wait it moves to 0.
                    int c = this.pathPoints.Count;
                    if (!this.DoFullLoop)
                    {
                        c = 2;
                    }

                    if (this.currPathPoint >= c)
                    {
                        this.currPathPoint -= 1;
                        this.forward = false;
                    }
                    if (this.currPathPoint < 0)
                    {
                        this.forward = true;
                        this.currPathPoint += 1;
                    }
                }
            }

            // Unit vector toward the current point, so speed is in units per second.
            Vector2 dir = this.pathPoints[this.currPathPoint] - myctr;
            // A centre exactly on the path point has no direction (normalizing zero gives NaN).
            if (dir != Vector2.Zero) dir.Normalize();
            if (this.stage == -2)
            {
                this.speed = 0f;
            }
            if (this.stage == -1)
            {
                this.speed = 80;
            }
            if (this.stage == 0)
            {
                this.speed = 40;
            }
            if (this.stage == 1)
            {
                this.speed = 120;
                this.DoFullLoop = true;
            }

            bool shouldStop = false;

            // Any laser tower not yet deleted and not in its Cooling state slows the whole ship to
            // 5.
            for (int i = 0; i < this.structures.Count; i++)
            {
                if (this.structures[i] is LaserTower)
                {
                    if (!this.structures[i].Delete)
                    {
                        if ((this.structures[i] as LaserTower).laserState != LaserTower.LaserState.Cooling)
                        {
                            shouldStop = true;
                        }
                    }


                }

            }
            if (shouldStop)
            {
                this.speed = 5;

            }

            this.Position += dir * this.speed * delta;
            // Vertical bob of at most 0.25 units per frame, following the sine of elapsed time.
            this.Position += new Vector2(0, (float)Math.Sin(this.totalTime * 10) * .25f);
            DebugDraw.DrawLine(myctr, pathPoints[currPathPoint], Color.Red);
            base.Update(delta);

            // Three booster effects hang below the hull: left, centre (35 lower) and right, with
            // the outer two tilted 0.5 radians away from straight.
            for (int i = 0; i < this.boosters.Length; i++)
            {
                float y = 375;
                if (i == 0)
                {
                    boosters[i].Position = this.Position + new Vector2(140, y);
                }
                if ( i == 1)
                {
                    boosters[i].Position = this.Position + new Vector2(385, y + 35);

                }
                if (i == 2)
                {
                    boosters[i].Position = this.Position + new Vector2(630, y);

                }
                boosters[i].Z = this.back.Z - .001f;
                boosters[i].Show();
                boosters[i].TimeMod = 2;
                boosters[i].Start();
                if (i == 0)
                {
                    boosters[i].Rotation = MoreMath.PI + .5f;
                }
                else if (i == 2)
                {
                    boosters[i].Rotation = MoreMath.PI - .5f;
                }
                else
                {
                    boosters[i].Rotation = MoreMath.PI;
                }

                // Target scale is 2, or 3 for the one booster chosen by the major axis of the
                // travel direction. The lerp by delta * 5 closes about 8% of the gap per frame at
                // a delta of 0.016.
                float ms = 2;
                if ((MoreMath.MajorAxisS(dir).X > 0 && i == 0))
                {
                    ms =3;
                }
                else if ((MoreMath.MajorAxisS(dir).Y < 0 && i == 1))
                {
                    ms = 3;
                }
                else if ((MoreMath.MajorAxisS(dir).X < 0 && i == 2))
                {
                    ms = 3;
                }
                boosters[i].Scale = Vector2.Lerp(boosters[i].Scale, new Vector2(ms), delta * 5);

            }

            // Back sprite follows the hull, and its Z is set each frame behind the terrain layer.
            back.Position = this.Position;
            back.Z = Terrain.BaseZ - .11f;
        }
        public override void Shutdown()
        {
            Game1.StopPathThread();
            Terrain.DestroyTerrain(this.shipTerrain);
            Game1.StartPathThread();
            back.Hide();
            for (int i = 0; i < this.boosters.Length; i++)
            {
                boosters[i].Dispose();
            }
            base.Shutdown();

        }

        /// <summary>
        /// Returns the nearest valid target, or null, for a structure on the boss, skipping Jail. A
        /// target counts only if it lies outward from the ship's centre line at X + 350. Targets
        /// within about 37 degrees of straight down are skipped because their dot product with (0,
        /// 1) is 0.8 or more. MassiveMissileBase distances are halved, so a missile 600 away beats
        /// another target 400 away.
        /// </summary>
        internal GameObj ReturnTarget(Structure structure, List<GameObj> targetsToSearch)
        {
            GameObj result = null;
            if (targetsToSearch.Count > 0)
            {
                float best = float.MaxValue;
                for (int i = 0; i < targetsToSearch.Count; i++)
                {
                    if (targetsToSearch[i] is Jail)
                    {
                        continue;
                    }
                    if (AI.IsTargetValid(structure, targetsToSearch[i]))
                    {
                        Vector2 direction = targetsToSearch[i].Position - structure.Position;
                        float distance = direction.Length();
                        direction /= distance;
                        bool isOnBoss = (structure.Position.X > this.Position.X + 350 && direction.X >0);
                        isOnBoss =isOnBoss ||( (structure.Position.X < this.Position.X + 350 && direction.X < 0));
                        if (isOnBoss)
                        {
                            float dot = Vector2.Dot(new Vector2(0, 1), direction);
                            if (dot < .8f)
                            {
                                if (targetsToSearch[i] is MassiveMissileBase)
                                {
                                    distance *= .5f;
                                }
                                if (distance < best)
                                {
                                    best = distance;
                                    result = targetsToSearch[i];
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }

        internal void AddWarhead()
        {
        }
    }
}
