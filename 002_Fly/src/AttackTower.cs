/*
 * Builds, colors and animates a family of cannon-style towers whose parts and numbers depend on
 * the structure key (CannonTower, MissileTower, InverseTower, RollingShotTower and others) and on
 * an upgrade level from 0 to 2. The constructor creates extra sprites only for the keys that use
 * them. SetPlayerID picks team-colored textures and the ammo slot for each key. RefreshCannon
 * swaps in a new barrel Cannon and sets its power cap, and an upgrade calls it while keeping the
 * aim and launch speed. Update places the gears, barrel, missile rack and a shot-arc preview
 * relative to the building's normal. Shutdown and TakeDamage clean up those extra sprites.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;


namespace Fly
{
    class AttackTower : CannonTower
    {
        /// <summary>
        /// Matches AttackTower's own type id and hands every other id to CannonTower, so a tower
        /// answers true for both its own type and any inherited one.
        /// </summary>
        public override bool IsType(int type)
        {
            if (type == CannonObjType.AttackTower)
            {
                return true;
            }

            return base.IsType(type);
        }

        /// <summary>
        /// Rebuilds the barrel for the current key, level and player, then sets MaxPower. The
        /// barrel path starts as the level-0 cannon path and is replaced by key and level. A level
        /// outside 1 and 2 keeps the Upgrade0 path.
        /// </summary>
        public override void RefreshCannon()
        {
            // Any playerID other than 1 gets the blue suffix.
            string color = "blue";
            if (playerID == 1)
            {
                color = "red";
            }

            string barrel = "Buildings/CannonTower/Upgrade0/barel";
            // The missiles sprite is only created in the constructor for MissileTower, so these
            // SetTexture calls depend on this key.
            if (key == Structure.Key.MissileTower)
            {
                if (playerID == 1)
                {
                    this.missiles.SetTexture("Buildings/MissileTower/Upgrade0/missiles_3_red");
                }
                if (playerID == 0)
                {
                    this.missiles.SetTexture("Buildings/MissileTower/Upgrade0/missiles_3_blue");
                }

                barrel = "Buildings/MissileTower/Upgrade0/missile_tower_00_barrel";
                if (level == 1)
                {
                    barrel = "Buildings/MissileTower/Upgrade1/missile_tower_01_barrel";
                    if (playerID == 1)
                    {
                        this.missiles.SetTexture("Buildings/MissileTower/Upgrade1/missiles_5_red");
                    }
                    if (playerID == 0)
                    {
                        this.missiles.SetTexture("Buildings/MissileTower/Upgrade1/missiles_5_blue");
                    }
                }
                if (level == 2)
                {
                    barrel = "Buildings/MissileTower/Upgrade2/missile_tower_02_barrel";
                    if (playerID == 1)
                    {
                        this.missiles.SetTexture("Buildings/MissileTower/Upgrade2/missiles_7_red");
                    }
                    if (playerID == 0)
                    {
                        this.missiles.SetTexture("Buildings/MissileTower/Upgrade2/missiles_7_blue");
                    }
                }

            }
            else
            {
                if (level == 1)
                {
                    barrel = "Buildings/CannonTower/Upgrade1/barel";
                }
                if (level == 2)
                {
                    barrel = "Buildings/CannonTower/Upgrade2/barel";
                }
            }




            // Flags the old barrel for deletion so repeated refreshes do not stack cannons in the
            // updater. Only keys that build a new barrel below replace the old one.
            bool replacesCannon = key == Fly.Structure.Key.CannonTower || key == Structure.Key.FrostTower || key == Structure.Key.MountainMaker || key == Structure.Key.MissileTower;
            // The old barrel is flagged only when a replacement is about to be built, so the
            // updater never holds two live barrels for one tower.
            if (cannon != null && replacesCannon)
            {
                cannon.Delete = true;
            }
            if (key == Fly.Structure.Key.CannonTower || key == Structure.Key.FrostTower || key == Structure.Key.MountainMaker)
            {
                // For example, level 1 and player 0 give
                // "Buildings/CannonTower/Upgrade1/barel1_blue", "...barel2_red" and
                // "...barel3_blue". The middle part always takes the red suffix.
                cannon = new Cannon(playerID, barrel + "1_" + color, barrel + "2_red", barrel + "3_" + color);
            }
            else if (key == Structure.Key.MissileTower)
            {
                // A missile barrel is a single texture, so the second and third parts are null.
                cannon = new Cannon(playerID, barrel, null, null);
            }
            // If the key is neither a three-part barrel key nor MissileTower, the old instance is
            // kept as it is and not added to the updater again.
            if (replacesCannon)
            {
                // Only a freshly made barrel is linked back to this tower and registered, so a
                // kept barrel is not added twice.
                cannon.ownerStructure = this;
                GOUpdater.Add(cannon);
            }


            // Sets the power cap per key and level. For example, a CannonTower at level 1 gets
            // 240. FrostTower, MountainMaker, InverseTower and levels outside 0–2 leave MaxPower
            // as it was.
            if (key == Structure.Key.CannonTower)
            {
                if (level == 0)
                {
                    cannon.MaxPower = 180.0f;
                }
                if (level == 1)
                {
                    cannon.MaxPower = 240.0f;
                }
                if (level == 2)
                {
                    cannon.MaxPower = 355.0f;
                }
            }
            else if (key == Structure.Key.RollingShotTower)
            {
                if (level == 0)
                {
                    cannon.MaxPower = 200.0f;
                }
                if (level == 1)
                {
                    cannon.MaxPower = 230.0f;
                }
                if (level == 2)
                {
                    cannon.MaxPower = 270.0f;
                }
            }
            else if (key == Structure.Key.MissileTower)
            {
                if (level == 0)
                {
                    cannon.MaxPower = 235.0f;
                }
                if (level == 1)
                {
                    cannon.MaxPower = 285.0f;
                }
                if (level == 2)
                {
                    cannon.MaxPower = 345.0f;
                }
            }
        } // end RefreshCannon()


        /// <summary>
        /// Keeps launch speed steady across an upgrade, since Update uses ChargeTime × MaxPower as
        /// the shot speed. For example, ChargeTime 0.5 at MaxPower 180 gives 90. At level 1
        /// MaxPower becomes 240, so ChargeTime becomes 90 / 240 = 0.375 and the speed stays 90.
        /// </summary>
        protected override void UpgradeStructureInternal()
        {
            float time = this.ChargeTime * this.cannon.MaxPower;

            base.UpgradeStructureInternal();

            // RefreshCannon may build a new Cannon, so the aim is read first and written back to
            // whichever barrel exists afterwards.
            float angle = this.cannon.FireAngle;
            this.RefreshCannon();
            this.cannon.FireAngle = angle;
            this.ChargeTime = time / this.cannon.MaxPower;
        } // ens UpgradeStructureInternal

        /// <summary>
        /// Extra parts drawn beside the housing. Each one is created only for certain keys in the
        /// constructor and stays null for the others, which is why Shutdown and TakeDamage check
        /// for null.
        /// </summary>
        Sprite pivotBack;
        Sprite pivotFront;
        Sprite gear;
        Sprite gear2;
        Sprite cog;
        Sprite missiles;
        Sprite missileArc;

        /// <summary>
        /// After the base class stores the player, this chooses the housing and gear textures by
        /// key, level and player. It also looks up the ammo slot by name in that player's entry of
        /// Structure.PlayerMap. The indexer expects an entry for playerID to exist.
        /// </summary>
        public override void SetPlayerID(int pi)
        {
            base.SetPlayerID(pi);

            // The constructor always assigns a Sprite to renderable, so this cast gives a usable
            // sprite.
            Sprite sprite = this.renderable as Sprite;

            if (key == Structure.Key.RollingShotTower)
            {
                if (pi == 0)
                {
                    sprite.SetTexture("Buildings/BoulderTower/Upgrade0/housing_red");
                }
                if (pi == 1)
                {
                    sprite.SetTexture("Buildings/BoulderTower/Upgrade0/housing_blue");
                }
                slot = Structure.PlayerMap[playerID].FindSlotByName("Death Boulder");
            }


            if (key == Structure.Key.CannonTower)
            {
                if (level == 0)
                {
                    this.gear.SetTexture("Buildings/CannonTower/Upgrade0/gear_red");

                    if (pi == 1)
                    {
                        sprite.SetTexture("Buildings/CannonTower/Upgrade0/base_red");
                    }
                    if (pi == 0)
                    {
                        sprite.SetTexture("Buildings/CannonTower/Upgrade0/base_blue");
                    }
                }
                if (level == 1)
                {
                    if (pi == 1)
                    {
                        sprite.SetTexture("Buildings/CannonTower/Upgrade1/cannon_base_red");
                    }
                    if (pi == 0)
                    {
                        sprite.SetTexture("Buildings/CannonTower/Upgrade1/cannon_base_blue");
                    }

                    this.gear.SetTexture("Buildings/CannonTower/Upgrade1/gear");
                }
                if (level == 2)
                {

                    if (pi == 1)
                    {
                        sprite.SetTexture("Buildings/CannonTower/Upgrade2/cannon_red_base");
                    }
                    if (pi == 0)
                    {
                        sprite.SetTexture("Buildings/CannonTower/Upgrade2/cannon_blue_base");
                    }
                    // At level 2 the big gear goes on gear2 and the small one on gear. gear2
                    // exists only for CannonTower.
                    this.gear2.SetTexture("Buildings/CannonTower/Upgrade2/cannon_red_gear_big");
                    this.gear.SetTexture("Buildings/CannonTower/Upgrade2/cannon_red_gear_sm");
                }

                // Resets the housing scale, which the Update upgrade animation and other code may
                // have changed.
                this.renderable.Scale = new Vector2(1.0f, 1.0f);
                this.slot = Structure.PlayerMap[playerID].FindSlotByName("Missile");
            }

            if (key == Structure.Key.MissileTower)
            {
                this.slot = Structure.PlayerMap[playerID].FindSlotByName("Super Missile");

                if (level == 0)
                {
                    this.gear.SetTexture("Buildings/MissileTower/Upgrade0/missile_tower_00_gear");

                    if (pi == 1)
                    {
                        sprite.SetTexture("Buildings/MissileTower/Upgrade0/missile_tower_00_base_red");
                    }
                    if (pi == 0)
                    {
                        sprite.SetTexture("Buildings/MissileTower/Upgrade0/missile_tower_00_base_blue");
                    }
                }

                if (level == 1)
                {
                    this.gear.SetTexture("Buildings/MissileTower/Upgrade1/missile_tower_01_gear");

                    if (pi == 1)
                    {
                        sprite.SetTexture("Buildings/MissileTower/Upgrade1/missile_tower_01_base_red");
                    }
                    if (pi == 0)
                    {
                        sprite.SetTexture("Buildings/MissileTower/Upgrade1/missile_tower_01_base_blue");
                    }
                }

                if (level == 2)
                {
                    this.gear.SetTexture("Buildings/MissileTower/Upgrade2/missile_tower_02_gear");

                    if (pi == 1)
                    {
                        sprite.SetTexture("Buildings/MissileTower/Upgrade2/missile_tower_02_base_red");
                    }
                    if (pi == 0)
                    {
                        sprite.SetTexture("Buildings/MissileTower/Upgrade2/missile_tower_02_base_blue");
                    }
                }
            }
            if (key == Structure.Key.InverseTower)
            {
                this.slot = Structure.PlayerMap[playerID].FindSlotByName("Inverse");
            }
        } // end of call SetPlayerID()


        /// <summary>
        /// Creates the key-specific extra sprites and the housing texture, then sizes the collision
        /// box from the housing's bounding box.
        /// </summary>
        public AttackTower(Slot definitionSlot)
            : base(definitionSlot)
        {
            renderable = new Sprite();
            Sprite sprite = this.renderable as Sprite;

            // This factor is applied to the housing and to both pivot sprites, so the boulder
            // parts stay at one size.
            float bossScale = 1.5384616f;

            if (key == Structure.Key.CannonTower)
            {
                this.cog = new Sprite("Buildings/CannonTower/Upgrade2/cannon_red_cog");
                this.gear2 = new Sprite("Buildings/CannonTower/Upgrade2/cannon_red_gear_big");
                this.gear = new Sprite("Buildings/CannonTower/Upgrade0/gear_red");

                sprite.SetTexture("Buildings/CannonTower/Upgrade0/base_red");

                this.renderable.Scale = new Vector2(1.0f, 1.0f);
            }

            if (key == Structure.Key.MissileTower)
            {
                sprite.SetTexture("Buildings/MissileTower/Upgrade0/missile_tower_00_base_red");
                this.gear = new Sprite("Buildings/MissileTower/Upgrade0/missile_tower_00_gear");
                this.missiles = new Sprite("Buildings/MissileTower/Upgrade0/missiles_3_red");

                this.renderable.Scale = new Vector2(1.0f, 1.0f);

                // The arc preview starts fully transparent. Update fades it in only while the
                // tower is selected.
                this.missileArc = new Sprite("arcfill", Game1.content);
                this.missileArc.Alpha = 0;
            }

            if (key == Structure.Key.InverseTower)
            {
                sprite.SetTexture("Buildings/MissileTower/Upgrade0/tower_front_red");
                this.renderable.Scale = new Vector2(0.35f, 0.35f);
            }

            if (key == Structure.Key.RollingShotTower)
            {
                this.renderable.Scale = new Vector2(bossScale, bossScale);

                this.pivotBack = new Sprite("Buildings/BoulderTower/Upgrade0/pivot_back");
                this.pivotBack.Scale = this.renderable.Scale;
                this.pivotBack.Show();

                this.pivotFront = new Sprite("Buildings/BoulderTower/Upgrade0/pivot_front");
                this.pivotFront.Scale = this.renderable.Scale;
                this.pivotFront.Show();
            }

            sprite.Show();

            // The origin is set before the bounding box is read, so the box matches the drawn
            // placement. The box is then scaled by 0.7 on X and 0.85 on Y.
            sprite.Origin = new Vector2(0.5f, 0.85f);
            BoundingBox bbsmall = MoreMath.Scale(this.renderable.BoundingBox, new Vector3(0.7f, 0.85f, 1.0f));
            this.BBox = bbsmall;

            if (key == Structure.Key.MissileTower)
            {
                bbsmall = MoreMath.Scale(this.renderable.BoundingBox, new Vector3(0.7f, 0.85f, 1.0f));

                // Grows the box on its Min.Y side by half its height. For example, Min.Y −170 and
                // Max.Y 0 (height 170) become −255 to 0.
                bbsmall.Min.Y = bbsmall.Min.Y - (bbsmall.Max.Y - bbsmall.Min.Y) * 0.5f;

                this.BBox = bbsmall;
            }
        } // end of init AttackTower

        /// <summary>
        /// Once the base class has applied the damage and life is at or below zero, each visible
        /// gear is dropped as debris. The debris gets a random horizontal speed from −100 to 100
        /// and a vertical speed of −200.
        /// </summary>
        internal override void TakeDamage(float actualDamage, int owner)
        {
            base.TakeDamage(actualDamage, owner);

            if (life <= 0.0f)
            {
                if (this.gear != null && this.gear.Visible == true)
                {
                    DebrisManager.AddDebris(
                        this.gear.Position,
                        new Vector2((float)Game1.RandMinMax(-100, 100), -200),
                        this.gear.Size,
                        Color.White,
                        this.gear.Z,
                        this.gear.TextureName);
                }

                if (this.gear2 != null && this.gear2.Visible == true)
                {
                    DebrisManager.AddDebris(
                        this.gear2.Position,
                        new Vector2((float)Game1.RandMinMax(-100, 100), -200),
                        this.gear2.Size,
                        Color.White,
                        this.gear2.Z,
                        this.gear2.TextureName);
                }
            }

        } // end of take damage

        /// <summary>
        /// Plays a shot sound only when the base activation succeeded. For CannonTower the two
        /// numbers change with level: level 0 gives 0.75 and 0.25, level 1 gives 0.85 and −0.08,
        /// and level 2 gives 0.95 and −0.41.
        /// </summary>
        public override bool TryActivateActiveSlot()
        {
            bool activated = base.TryActivateActiveSlot();
            if (activated)
            {
                if (key == Structure.Key.CannonTower)
                {
                    SoundMgr.PlaySound("Sound/shot", 0.75f + this.level * 0.1f, 0.25f - this.level * 0.33f, 0.0f);
                }
                if (key == Structure.Key.MissileTower)
                {
                    SoundMgr.PlaySound("Sound/shot", 1.0f, -0.75f, 0.0f);
                }
                if (key == Structure.Key.InverseTower)
                {
                    SoundMgr.PlaySound("Sound/shot");
                }
                if (key == Structure.Key.RollingShotTower)
                {
                    SoundMgr.PlaySound("Sound/shot");
                }
            }

            return activated;
        }

        /// <summary>
        /// Hides every extra sprite this key created, then lets the base class shut down the rest.
        /// </summary>
        public override void Shutdown()
        {
            if (missiles != null)
            {
                missiles.Hide();
            }
            if (pivotBack != null)
            {
                pivotBack.Hide();
            }
            if (pivotFront != null)
            {
                pivotFront.Hide();
            }
            if (missileArc != null)
            {
                missileArc.Hide();
            }
            if (gear != null)
            {
                gear.Hide();
            }
            if (gear2 != null)
            {
                gear2.Hide();
            }
            if (cog != null)
            {
                cog.Hide();
            }

            base.Shutdown();
        }

        /// <summary>
        /// Runs the base update first, then lays out this key's parts. flip is −1 when the housing
        /// is mirrored, so the sideways offsets mirror with it.
        /// </summary>
        public override void Update(float delta)
        {
            base.Update(delta);

            float flip = 1.0f;
            if ((this.renderable as Sprite).SpriteEffects == SpriteEffects.FlipHorizontally)
            {
                flip = -1.0f;
            }

            
            if (key == Structure.Key.CannonTower)
            {
                // While upgrading, the parts shrink toward zero. Otherwise they grow back toward
                // one. With a delta of 0.016, the shrink closes 8% of the remaining gap per call
                // and the regrow closes 24%.
                if (IsUpgrading() == true)
                {
                    gear2.Size = Vector2.Lerp(gear2.Size, Vector2.Zero, delta * 5.0f);
                    gear.Size = Vector2.Lerp(gear.Size, Vector2.Zero, delta * 5.0f);
                    cannon.baseScale = Vector2.Lerp(cannon.baseScale, Vector2.Zero, delta * 5.0f);

                }
                else
                {
                    gear2.Scale = Vector2.Lerp(gear2.Scale, Vector2.One, delta * 15.0f);
                    gear.Scale = Vector2.Lerp(gear.Scale, Vector2.One, delta * 15.0f);
                    cannon.baseScale = Vector2.Lerp(cannon.baseScale, 
                        new Vector2(1.0f),
                        delta * 15.0f);
                }

                if (this.level == 0)
                {
                    // Offsets are fractions of the housing size. The sideways part uses X times
                    // flip, and the height part runs along buildingNormal times the negative
                    // height. For example, at level 0 the barrel sits 0.72 of the height along
                    // that line.
                    this.gear.Position = this.Position + new Vector2(
                        this.renderable.Size.X * 0.05f * flip, 0);
                    this.gear.Position += this.buildingNormal * -this.renderable.Size.Y * 0.7f;

                    this.cannon.Position = this.Position + this.buildingNormal * -this.renderable.Size.Y * 0.72f;
                    // At levels 0 and 1 the barrel gets a Z just below the housing's. At level 2
                    // it gets one just above.
                    this.cannon.Z = this.renderable.Z - 0.0001f;
                }

                if (this.level == 1)
                {
                    this.gear.Position = this.Position + new Vector2(
                       -this.renderable.Size.X * 0.05f * flip, 0);
                    this.gear.Position += this.buildingNormal * -this.renderable.Size.Y * 0.735f;

                    this.cannon.Position = this.Position + this.buildingNormal * -this.renderable.Size.Y * 0.72f;
                    this.cannon.Z = this.renderable.Z - 0.0001f;
                }

                if (this.level == 2)
                {
                    this.gear.Position = this.Position + new Vector2(
                        this.renderable.Size.X * 0.05f * flip, 0);
                    this.gear.Position += this.buildingNormal * -this.renderable.Size.Y * 0.90f;

                    this.cannon.Position = this.Position + this.buildingNormal * -this.renderable.Size.Y * 0.9f;
                    this.cannon.Z = this.renderable.Z + 0.0001f;
                }

                this.gear.Z = this.renderable.Z + 0.005f;
                // The cog follows the small gear's position and sits just above it in Z, while
                // gear2 sits just below the housing.
                this.cog.Z = this.gear.Z + 0.0001f;

                this.gear2.Z = this.renderable.Z - 0.001f;
                this.cog.Position = this.gear.Position;

                this.gear2.Position = this.Position + new Vector2(
                    -this.renderable.Size.X * 0.18f * flip, 0);
                this.gear2.Position += this.buildingNormal * -this.renderable.Size.Y * 0.65f;

                // When ready, the gear follows the aim at −2 × FireAngle, so an angle of 0.3 gives
                // −0.6. When not ready, it keeps turning by delta each update.
                if (IsReady == true)
                {
                    this.gear.Rotation = -2.0f * this.cannon.FireAngle;
                }
                else
                {
                    this.gear.Rotation += delta;
                }

                // gear2 turns the opposite way at half the rate, like two meshed gears.
                this.gear2.Rotation = -this.gear.Rotation * 0.5f;

                this.gear2.Color = this.renderable.Color;
                this.gear.Color = this.renderable.Color;
                this.cog.Color = this.renderable.Color;

                // The extra parts copy the housing's visibility and tint. The cog and the big gear
                // are then hidden below level 2.
                this.gear.Visible = this.renderable.Visible;
                this.gear2.Visible = this.renderable.Visible;
                this.cog.Visible = this.renderable.Visible;

                if (this.level != 2)
                {
                    this.cog.Visible = false;
                    this.gear2.Visible = false;
                }
            }
            else if (key == Structure.Key.RollingShotTower)
            {
                // The boulder pivots sit at 0.25 and 0.05 of the housing width and share its
                // origin. The front pivot is drawn 0.1 above the back pivot in Z.
                this.pivotBack.Position = this.renderable.Position + this.renderable.Size * new Vector2(0.25f, 0.0f);
                this.pivotBack.Origin = (this.renderable as Sprite).Origin;
                this.pivotBack.Z = this.renderable.Z + 0.02f;

                this.pivotFront.Position = this.renderable.Position + this.renderable.Size * new Vector2(0.05f, 0.0f);
                this.pivotFront.Origin = (this.renderable as Sprite).Origin;
                this.pivotFront.Z = this.pivotBack.Z + 0.1f;

                cannon.Position = this.renderable.Center + this.renderable.Size * new Vector2(0.22f, 0.0f);
            }
            else if (key == Structure.Key.MissileTower)
            {
                // The missile barrel sits 0.8 of the housing height along the building normal,
                // just below the housing in Z.
                this.cannon.Position = this.Position + buildingNormal * -this.renderable.Size.Y * 0.8f;
                this.cannon.Z = this.Renderable.Z - 0.001f;

                this.gear.Z = this.renderable.Z + 0.005f;
                this.gear.Visible = this.renderable.Visible;
                this.gear.Color = this.renderable.Color;

                this.gear.Position = this.Position + new Vector2(
                    -this.renderable.Size.X * 0.12f * flip, 0);
                this.gear.Position += this.buildingNormal * -this.renderable.Size.Y * 0.775f;

                if (IsReady == true)
                {
                    this.gear.Rotation = -2.0f * this.cannon.FireAngle;
                }
                else
                {
                    this.gear.Rotation += delta;
                }

                this.missiles.Visible = this.renderable.Visible;
                // The rack slides along the aim direction. armPosition is the barrel position
                // itself (factor 0), and missileOrigin is half the rack width ahead of it. The
                // blend is the cooldown fraction clamped to 0–1. For example, CurrCoolDownTime 1
                // of CoolDownTime 2 puts the rack halfway.
                Vector2 missileOrigin = this.cannon.Position + new Vector2((float)Math.Cos(cannon.FireAngle), (float)Math.Sin(cannon.FireAngle)) * 
                    missiles.Size.X * 0.5f;

                Vector2 armPosition = this.cannon.Position + new Vector2(
                    (float)Math.Cos(cannon.FireAngle), 
                    (float)Math.Sin(cannon.FireAngle)) *
                    missiles.Size.X * 0.00f;

                this.missiles.Position = Vector2.Lerp(
                    armPosition, missileOrigin, MoreMath.Clamp(this.CurrCoolDownTime / this.CoolDownTime, 0.0f, 1.0f));

                this.missiles.Rotation = this.cannon.FireAngle;
                this.missiles.Color = this.renderable.Color;
                this.missiles.Z = this.cannon.Z - 0.001f;



                // Builds the shot velocity as direction × MaxPower × ChargeTime. It asks LargeShot
                // for the arc's position and velocity and places the arc marker there, offset by
                // the cannon's shot point.
                Vector2 LaunchPouint = this.cannon.GetDirection();

                Vector2 ShotVelocity = LaunchPouint * this.cannon.MaxPower * this.ChargeTime;
                float intersectTime_test = -100.0f;
                Vector2 arcPosition_test;
                Vector2 arcVelocity_test;
                LargeShot.GetShotInfo(LaunchPouint, ShotVelocity, out intersectTime_test, out arcVelocity_test, out arcPosition_test);
                this.slot.GetAttack(this.level);

                this.missileArc.Position = arcPosition_test + this.cannon.GetShot();
                // The marker fades in only after the tower has been selected for more than 0.25 of
                // selectTime. Alpha eases toward 225 and scale toward 0.4. Both blend between
                // byte-range values, so the byte cast stays in range.
                if (this.selected == true && this.selectTime > 0.25f)
                {
                    this.missileArc.Alpha = (byte)MoreMath.Lerp(this.missileArc.Alpha, 225, delta * 5.0f);
                    this.missileArc.Scale = Vector2.Lerp(this.missileArc.Scale, new Vector2(0.4f), delta * 10.0f);
                }
                else
                {
                    this.missileArc.Alpha = (byte)MoreMath.Lerp(this.missileArc.Alpha, 0, delta * 5.0f);
                    this.missileArc.Scale = Vector2.Lerp(this.missileArc.Scale, new Vector2(0.0f), delta * 15.0f);
                }
                this.missileArc.Origin = new Vector2(0.1f, 0.5f);

                // The marker turns to match the arc velocity, and a red debug line is drawn along
                // that velocity.
                float rotation = LargeShot.GetSplitAngleFromVelocity(arcVelocity_test);
                this.missileArc.Rotation = rotation;
                this.missileArc.Show();

                DebugDraw.DrawLine(this.missileArc.Position, 
                    this.missileArc.Position + arcVelocity_test, Color.Red);
            }
            else
            {
                // Any other key, such as InverseTower, puts the barrel at the housing center moved
                // by −0.2 of its height on Y.
                this.cannon.Position = this.renderable.Center + new Vector2(this.renderable.Size.X * +0.0f, this.renderable.Size.Y * -0.2f);
            }
        }

    }
}
