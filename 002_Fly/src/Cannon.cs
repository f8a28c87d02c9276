/*
 * Draws and animates a three-piece cannon barrel and launches shots from it. An invisible
 * white-pixel sprite holds the cannon's position, tint and bounding box. Each Update lays the
 * barrel sprites end to end from that point along FireAngle. Fire(powerPercent, key) builds or
 * recycles a shot, places it at the muzzle and registers it with GOUpdater; through Fire(scale) it
 * also plays the muzzle effect and puts the barrel into Recoiling, which Update then steps through
 * Recovering back to Neutral. GetShotPositions and GetRange predict the same gravity-only flight
 * for aiming, and ownerStructure must be set before Update or Fire, since both call IsType on it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	class Cannon : GameObj
	{
        /// <summary>
        /// Recoil animation phase: Fire(scale) enters Recoiling, and Update moves on to Recovering
        /// and then Neutral once the barrel pieces reach their end lengths.
        /// </summary>
        public enum State
        {
            Recoiling,
            Recovering,
            Neutral,
        };
        private State currState = State.Neutral;
        public GameObj ownerStructure;
        private float fireAngle = (0);
        public float PulseTime = 1;
        /// <summary>
        /// Off-screen point that GetShotPositions writes for trajectory samples that should not be
        /// drawn.
        /// </summary>
        public Vector2 HiddenPos = new Vector2(0,-100000);
        private bool visible = true;
        private int playerID;
        /// <summary>
        /// Draw depth of barrel piece 0; Update stacks each later piece 0.0001 higher.
        /// </summary>
        private float baseZ = Terrain.BaseZ + 0.015f;
        public Vector2 baseScale;
        /// <summary>
        /// Muzzle speed at full power: shot speed is powerPercent times this, so 0.5 gives 185 with
        /// the default.
        /// </summary>
        private float maxPower = 370;
        public string cannonFireEffectName = "Content/Effects/cannonfire.txt";
        /// <summary>
        /// Radians. Values past ±2π are reset to 0 rather than wrapped, so setting 7 gives 0 while
        /// 6 is kept.
        /// </summary>
        public float FireAngle
        {
            get { return fireAngle; }
            set
            {
                fireAngle = value;
                if (fireAngle < -MoreMath.PI * 2)
                {
                    fireAngle = 0;
                }
                if (fireAngle > MoreMath.PI * 2)
                {
                    fireAngle = 0;
                }
            }
        }
        /// <summary>
        /// Full length of each piece, recomputed from sprite width and baseScale on every Update.
        /// </summary>
        private float[] lengths;
        /// <summary>
        /// Length each piece currently shows; recoil shrinks it and recovery grows it back toward
        /// lengths.
        /// </summary>
        private float[] currLengths;
        /// <summary>
        /// Per-piece lerp factor that grows during a recoil phase; SetState resets every entry to
        /// 0.
        /// </summary>
        private float[] recoilTime;
        private Renderable[] cannonParts;
        private float totalTime;
        public float heightOffGround = 0;

        /// <summary>
        /// i becomes the owner ID given to fired shots. Each non-empty barrel name creates a shown
        /// sprite in slot 0, 1 or 2, and a null or empty name leaves that slot null for later loops
        /// to skip. Update, GetShot and Fire(scale) read piece 0 directly, so barrel0 is expected
        /// to be non-empty.
        /// </summary>
        public Cannon(int i, string barrel0, string barrel1, string barrel2)
            : base()
        {
            playerID = i;
            baseScale = new Vector2(1,1);

            cannonParts = new Sprite[3];
            lengths = new float[cannonParts.Length];
            currLengths = new float[cannonParts.Length];
            recoilTime = new float[cannonParts.Length];
            for (int l = 0; l < cannonParts.Length; l++)
            {
                string barrel = "";
                if (l == 0)
                {
                    barrel = barrel0;
                }
                if (l == 1)
                {
                    barrel = barrel1;
                }
                if (l == 2)
                {
                    barrel = barrel2;
                }
                if (barrel != null && barrel.Length > 0)
                {
                    cannonParts[l] = new Sprite(barrel);
                    cannonParts[l].Scale = this.baseScale;
                    cannonParts[l].Show();
                    // Starting length is 90% of the sprite width; the first Update replaces it.
                    lengths[l] = ((cannonParts[l] as Sprite).Size.X * 0.9f);
                    currLengths[l] = lengths[l];
                    recoilTime[l] = 0;
                }
            }

            // The cannon's own renderable is a fully transparent white pixel that only anchors
            // position, tint and the bounding box for the barrel sprites.
            renderable = new Sprite("whitepixel");
            Sprite s = renderable as Sprite;
            renderable.Alpha = 0;
            
            BBox = s.BoundingBox;
        }

        /// <summary>
        /// Resetting every recoilTime makes each phase's lerps start again from a zero factor.
        /// </summary>
        private void SetState(State s)
        {
            currState = s;
            for (int l = 0; l < recoilTime.Length; l++)
            {
                recoilTime[l] = 0;
            }
        }

        public State CurrState
        {
            get { return currState; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        public override void Update(float delta)
        {
            // Piece 2 counts half its width and pieces 0 and 1 their full width, all scaled by
            // baseScale.X. Any shown length above the new full length is cut back, so a smaller
            // scale takes effect at once.
            for (int l = 0; l < cannonParts.Length; l++)
            {
                if (cannonParts[l] != null)
                {
                    if (l == 2)
                    {
                        lengths[l] = ((cannonParts[l] as Sprite).Size.X * 0.5f * baseScale.X);
                    }
                    else
                    {
                        lengths[l] = ((cannonParts[l] as Sprite).Size.X * 1.0f * baseScale.X);
                    }

                    if (currLengths[l] > lengths[l])
                    {
                        currLengths[l] = lengths[l];
                    }
                }
            }

            Player player;
            if (ownerStructure.IsType(CannonObjType.Structure))
            {

                Structure.PlayerMap.TryGetValue(((Structure)ownerStructure).PlayerID, out player);
            }
            for (int j = 0; j < cannonParts.Length; j++)
            {
                if (cannonParts[j] != null)
                {
                    // Barrel pieces copy the anchor's tint and follow the Visible flag every
                    // frame.
                    cannonParts[j].Color = renderable.Color;
                    if (visible)
                    {
                        cannonParts[j].Show();
                    }
                    else
                    {
                        cannonParts[j].Hide();
                    }
                }
            }

            totalTime += delta;

            for (int j = 0; j < cannonParts.Length; j++)
            {
                if (cannonParts[j] != null)
                {
                    cannonParts[j].Scale = baseScale;
                }
            }

            switch (currState)
            {      
                case State.Neutral:
                    for (int i = 0; i < cannonParts.Length; i++)
                    {
                        currLengths[i] = lengths[i];
                    }
                    break;
                // Piece 2 retracts first, and piece 1 starts only once piece 2 is at a third of
                // its length or less. When piece 1 reaches 0 the state turns to Recovering. With
                // recoilSpeed 8, a piece's lerp factor reaches 1 after 0.125 s of retracting.
                case State.Recoiling:	
                    //slide back a bit
                    //then slide back up
                    float recoilSpeed = 8;
                    {
                        recoilTime[2] += delta * recoilSpeed;
                        currLengths[2] = MoreMath.Lerp(currLengths[2], 0, recoilTime[2]);
                        if (currLengths[2] <= lengths[2] * 0.33f)
                        {
                            recoilTime[1] += delta * recoilSpeed;
                            currLengths[1] = MoreMath.Clamp(MoreMath.Lerp(currLengths[1], 0, recoilTime[1]), 0, lengths[1]);
                            if (currLengths[1] <= 0)
                            {
                                SetState(State.Recovering);
                                
                            }
                        }
                    }
                    break;
                // Recovery is slower: piece 2's factor grows 0.05 per second, and piece 1 starts
                // only when piece 2 is back to 85%, growing 0.01 per second. The upper clamp stops
                // each piece at its full length, and Neutral follows once piece 1 is full.
                case State.Recovering:
                    float recoverSpeed = 1;
                    {
                        {
                            recoilTime[2] += delta * 0.05f * recoverSpeed;
                            currLengths[2] = MoreMath.Clamp(MoreMath.Lerp(currLengths[2], lengths[2], recoilTime[2]), -1000, lengths[2]);
                            if (currLengths[2] >= lengths[2] * 0.85f)
                            {
                                recoilTime[1] += delta * 0.01f * recoverSpeed;
                                currLengths[1] = MoreMath.Clamp(MoreMath.Lerp(currLengths[1], lengths[1], recoilTime[1]), -1000, lengths[1]);

                                if (currLengths[1] >= lengths[1])
                                {
                                    SetState(State.Neutral);
                                }
                            }
                        }
                    }
                    break;
            }

            {
                // Piece 0 sits on the anchor. Each later piece is placed from the previous piece's
                // position along the firing direction by its own shown length, so shrinking
                // currLengths pulls the barrel back.
                cannonParts[0].Position = renderable.Position;
                cannonParts[0].Rotation = fireAngle;

                Vector2 barrelVec = new Vector2((float)Math.Cos(fireAngle), (float)Math.Sin(fireAngle));

                for (int j = 1; j < cannonParts.Length; j++)
                {
                    if (cannonParts[j] != null)
                    {
                        (cannonParts[j] as Sprite).Origin = new Vector2(0.5f, 0.5f);
                        cannonParts[j].Position = (cannonParts[j - 1].Position + barrelVec * (currLengths[j] + cannonParts[j - 1].Size.X * 0f));
                        cannonParts[j].Rotation = (fireAngle);
                    }
                }
            }

            // Each piece draws 0.0001 above the previous one, keeping a fixed stacking order.
            for (int j = 0; j < cannonParts.Length; j++)
            {
                if (cannonParts[j] != null)
                {
                    cannonParts[j].Z = (baseZ + j * 0.0001f);
                }
            }

            base.Update(delta);
        }

        public float Z
        {
            get { return baseZ; }
            set { baseZ = value; }
        }

        public float MaxPower
        {
            get { return maxPower; }
            set { maxPower = value; }
        }

        /// <summary>
        /// Passes a count of 7, so at most six descending samples are shown.
        /// </summary>
        public void GetShotPositions(ref Vector2[] positions, ref float[] angles, float powerPercent, float angle, Structure.Key shotType)
        {
           GetShotPositions(ref positions, ref angles, powerPercent, angle, shotType, 7);
        }

        /// <summary>
        /// Fills positions and angles, which must be at least as long as positions, with samples of
        /// the predicted flight taken every 0.15 s using pos = origin + v·t + ½·g·t². Samples lower
        /// than the cannon (greater Y) go to HiddenPos. Once the shot is falling (velocity Y above
        /// 0), count drops by one each sample, and a falling sample is drawn only while count stays
        /// above 0. With count 7, the first six falling samples are shown even below the cannon and
        /// the rest are hidden.
        /// </summary>
        public void GetShotPositions(ref Vector2[] positions, ref float[] angles, float powerPercent, float angle, Structure.Key shotType, int count)
        {
            Vector2 direction = GetDirection();

            Vector2 shotVelocity = direction * (powerPercent * maxPower);
            // The launch point is the muzzle: the width of piece 0 along the firing direction, the
            // same point GetShot returns.
            Vector2 shotPos = this.Position;
            if (cannonParts[0] != null)
            {
                shotPos += direction * (cannonParts[0] as Sprite).Size.X;
            }
            Vector2 origin = shotPos;

            Vector2 velocity = shotVelocity;

            Vector2 force;

            Vector2 currPos = origin;
            Vector2 currVel = velocity;

            
            float deltaT = 0.15f;
            for (int i = 0; i < positions.Length; i++)
            {
                float t = deltaT * i;
                force = new Vector2(0, Shot.gravity); 


                currPos = shotVelocity * t + force * t * t * 0.5f + origin;

                currVel = velocity + force * t;

                // Each sample's angle is the direction of travel, taken from the velocity at that
                // time.
                angles[i] = (float)Math.Atan2(currVel.Y, currVel.X);

                if (currPos.Y > this.Position.Y)
                {
                    positions[i] = HiddenPos;
                }
                else
                {
                    positions[i] = currPos;
                }

                if (currVel.Y > 0)
                {
                    count--;
                    if (count > 0)
                    {
                        positions[i] = currPos;
                    }
                    else
                    {
                        positions[i] = HiddenPos;
                    }
                }
            }

        }
        /// <summary>
        /// Plays the muzzle flash at the center of piece 1 if present, otherwise piece 0; piece 2
        /// is never used. The flash sits just behind that piece in depth, and the recoil starts
        /// afterwards.
        /// </summary>
        public void Fire(float scale)
        {
            GEffect cannonFire = GEffect.LoadEffectFromFile(this.cannonFireEffectName, Game1.content);
            Renderable barrel = cannonParts[0];
            for (int l = 0; l < 2; l++)
            {
                if (cannonParts[l] != null)
                {
                    barrel = cannonParts[l];
                }
            }
            cannonFire.Position = barrel.Center;
            cannonFire.Z = barrel.Z - 0.001f;
            cannonFire.Rotation = fireAngle;
            cannonFire.Start();
            cannonFire.Scale = new Vector2(scale);
            cannonFire.Show();
            cannonFire.Release();
            this.SetState(State.Recoiling);
        }
		/// <summary>
		/// Returns null without firing when piece 0 is missing or the key yields no shot; in both
		/// cases no effect plays and no recoil starts.
		/// </summary>
		public Shot Fire(float powerPercent, Structure.Key key)
		{
            if (cannonParts[0] == null)
            {
                return null;
            }
            totalTime = 0;
			Vector2 direction = GetDirection();

            Vector2 shotVelocity = direction * (powerPercent * maxPower);
			Shot shot = null;
            float vel = shotVelocity.Length();

            int structLevel = 0;
            if (ownerStructure.IsType(CannonObjType.Structure))
            {
                structLevel = (ownerStructure as Structure).Level;
            }
            // Effect scale grows by 0.25 per structure level, so level 2 gives 1.5; owners that
            // are not structures count as level 0 and get scale 1.
            float scale = structLevel * 0.25f + 1;

            // Most kinds reuse an object from GOUpdater's recycle pool when one is offered, and
            // SapperShot draws from the SiegerShot pool. If the pooled object is not of the
            // expected class, the as-cast yields null and the method returns null.
            switch (key)
            {
                case Structure.Key.FrostShot:
                    GameObj frobj = GOUpdater.RequestRecycledObj(CannonObjType.FrostShot);
                    if (frobj == null)
                    {
                        shot = new FrostShot();
                    }
                    else
                    {
                        shot = frobj as FrostShot;
                    }
                    break;
                case Structure.Key.NormalShot:
                    GameObj normobj = GOUpdater.RequestRecycledObj(CannonObjType.NormalShot);
                    if (normobj == null)
                    {
                        shot = new NormalShot();
                    }
                    else
                    {
                        shot = normobj as NormalShot;
                    }
                    break;
                case Structure.Key.SapperShot:
                    GameObj sapobj = GOUpdater.RequestRecycledObj(CannonObjType.SiegerShot);
                    if (sapobj == null)
                    {
                        shot = new SiegerShot();
                    }
                    else
                    {
                        shot = sapobj as SiegerShot;
                    }
                    break;
                // Firework shots, and the mountain, inverse and rolling kinds below, are always
                // created new.
                case Structure.Key.FireworkShot:
                    shot = new FireworkShot();
                    break;
                case Structure.Key.LargeShot:
                    GameObj largObj = GOUpdater.RequestRecycledObj(CannonObjType.LargeShot);
                    if (largObj == null)
                    {
                        shot = new LargeShot();
                    }
                    else
                    {
                        shot = largObj as LargeShot;
                    }                    
                    break;
                case Structure.Key.DrillShot:
                    GameObj drillObj = GOUpdater.RequestRecycledObj(CannonObjType.DrillShot);
                    if (drillObj == null)
                    {
                        shot = new DrillShot();
                    }
                    else
                    {
                        shot = drillObj as DrillShot;
                    }                   
                    break;
                case Structure.Key.MakeMountainShot:
                    shot = new MakeMountainShot();
                    break;
                case Structure.Key.InverseShot:
                    shot = new InverseShot();
                    break;
                case Structure.Key.RollingShot:
                    shot = new RollingShot();
                    break;
                // These keys leave shot null, so nothing is fired.
                case Structure.Key.RollingShotTower:
                    break;
                case Structure.Key.DummyShot:
                    break;
                case Structure.Key.ShieldShot:
                    break;
            }
            if (shot == null)
            {
                return null;
            }
            // Effect and recoil run only once a shot exists. The shot then gets its velocity,
            // owner, level and owning structure, is placed at the muzzle and is registered for
            // updates.
            Fire(scale);
            shot.Velocity = shotVelocity;
            shot.Owner = playerID;
            shot.shotLevel = structLevel;
            shot.ownerStructure = this.ownerStructure;
            Vector2 pos = GetShot();
            shot.Position = pos;
            GOUpdater.Add(shot);
			return shot;
		}

        /// <summary>
        /// Hides and drops every barrel sprite; after this, Update and both Fire methods have no
        /// piece 0 to use.
        /// </summary>
        public override void Shutdown()
        {
            for (int i = 0; i < cannonParts.Length; i++)
            {
                if (cannonParts[i] != null)
                {
                    cannonParts[i].Hide();
                    cannonParts[i] = null;
                }
            }
            base.Shutdown();
        }

        /// <summary>
        /// Unit vector of FireAngle, shared by aiming, firing and the muzzle position.
        /// </summary>
        public Vector2 GetDirection()
        {
            return new Vector2((float)Math.Cos(fireAngle), (float)Math.Sin(fireAngle));
        }

        /// <summary>
        /// A near-vertical barrel (|cos| below 0.1, roughly 84° to 96° from horizontal) would give
        /// almost no horizontal reach, so the range is then computed at -π/4 instead.
        /// </summary>
        public float GetRange()
        {
            float angle = fireAngle;
            if (Math.Abs(Math.Cos(angle)) < 0.1f)
            {
                angle = -MoreMath.PI * 0.25f;
            }

            return GetRange(angle);
        }

        /// <summary>
        /// Estimates horizontal reach at full power (maxPower, not a power percent). t0 is the time
        /// for vertical speed to reach zero, so 2·t0 is the time to return to launch height. The
        /// fall time from heightOffGround, sqrt(2h/g), is added only when the launch is nearly
        /// level (|vY| below 0.01). At -π/4 both components are about 261.6, so the range is about
        /// 136,900/g.
        /// </summary>
        public float GetRange(float angle)
        {
            float vY = (float)Math.Sin(angle) * maxPower;
            float t0 = -vY / Shot.gravity;
            float t1 = (float)Math.Sqrt(2.0f * heightOffGround / Shot.gravity);

            float vX = (float)Math.Cos(angle) * MaxPower;

            float t = t0 * 2;
            if (Math.Abs(vY) < 0.01f)
            {
                t += t1;
            }
            return Math.Abs(vX * t);
        }

        /// <summary>
        /// Turns each remaining barrel piece into debris with its texture, size and depth, thrown
        /// upward at -100 with a random sideways speed from -50 to 50.
        /// </summary>
        internal void MakeDebris()
        {
            for (int i = 0; i < cannonParts.Length; i++)
            {
                if (cannonParts[i] != null)
                {
                    DebrisManager.AddDebris(cannonParts[i].Position, new Vector2(Game1.RandMinMax(-50, 50), -100), cannonParts[i].Size, Color.White, cannonParts[i].Z, (cannonParts[i] as Sprite).TextureName);
                }
            }
        }

        /// <summary>
        /// Muzzle point: Position plus the width of piece 0 along the firing direction; it requires
        /// piece 0.
        /// </summary>
        internal Vector2 GetShot()
        {
            return Position + GetDirection() * cannonParts[0].Size.X;
        }
    }
}
