/*
 * Runs a structure that spawns units. On its first update it binds its slot by name: "Demolisher"
 * for SapperSchool, "Repair" for RepairCenter. Activating while ready builds one unit through
 * BuildUnit, a Sieger for SapperSchool and a plain Unit otherwise. It also holds up to five unit
 * credits. While any credit remains the slot costs nothing, activation spends one credit, and a
 * SapperSchool's cooldown timer advances faster. The credits are shown as head sprites above the
 * building that grow in or shrink away.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace Fly
{
    class UnitSpawner : Structure
    {
        /// <summary>
        /// Update clears this reference once the occupying unit is flagged for deletion.
        /// </summary>
        public Unit occupiedBy = null;
        Vector2 baseScale = new Vector2(1f, 1f);

		public GameObj target = null;

        /// <summary>
        /// The array is filled only for SapperSchool. For other keys it stays null, and the loops
        /// in Update and Shutdown skip the empty entries.
        /// </summary>
        Sprite[] unitCredits = new Sprite[5];


        int unitType = CannonObjType.Repair;
        int unitsToBuild = 0;
        bool buildWorker = true;
        GEffect spark = null;
        int unitsOut = 0;
        int unitCredit = 0;
        float unitBuildTimer = 0f;
        int count = 0;

		public override bool IsType(int type)
		{
			if (type == CannonObjType.UnitSpawner)
				return true;
			return base.IsType(type);
		}



        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            // Owner 1 gets "blue" and every other owner gets "red". The result feeds both the body
            // texture path and the credit head texture path.
            string color = "red";
            if (p == 1)
                color = "blue";

            Sprite sprite = renderable as Sprite;

            if (key == Structure.Key.SapperSchool)
            {
                sprite.SetTexture("Buildings/SapperSchool/Upgrade1/" + color + "_body");

                for (int i = 0; i < unitCredits.Length; i++)
                {
                    // Five new head sprites are made on each call, replacing any made by an
                    // earlier call.
                    unitCredits[i] = new Sprite("Units/Sapper/Upgrade1/head_" + color);
                }
            }
            
        }
        
        public UnitSpawner(Slot definitionSlot) : base(definitionSlot)
        {
            renderable = new Sprite();
            Sprite sprite = (renderable as Sprite);
            
            sprite.Origin = new Vector2(0.5f, 0.85f);

            float scale = 0.65f;
            float invscale = 1f / 0.65f;
            
            // A SapperSchool is drawn at 1.5 scale and loads a spark effect. Other keys keep a
            // scale of 1 and have no spark.
            if (key == Structure.Key.SapperSchool)
            {
                baseScale = new Vector2(1.5f, 1.5f);
                spark = GEffect.LoadEffectFromFile("Content/Effects/shotsmallbonus.txt", Game1.content);
            }

            sprite.Scale = baseScale;
            // This first box is 70% by 95% of the sprite's bounds. Update replaces it on every
            // frame.
            BBox = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.7f, 0.95f, 1f));
            sprite.Show();
        }

        public override void OnFirstUpdate()
        {
            if (key == Structure.Key.SapperSchool)
            {
                slot = PlayerMap[playerID].FindSlotByName("Demolisher");
            }
            if (key == Structure.Key.RepairCenter)
            {
                slot = PlayerMap[playerID].FindSlotByName("Repair");
            }
            
            base.OnFirstUpdate();
            // finalScale is set after base.OnFirstUpdate so the key-specific scale wins over
            // anything the base sets.
            finalScale = baseScale;
        }


        public override bool TryActivateActiveSlot()
        {
            if (this.IsReady)
            {
                if (key == Structure.Key.SapperSchool)
                {
                    unitType = CannonObjType.Sieger;
                }
                if (key == Structure.Key.RepairCenter)
                {
                    unitType = CannonObjType.Repair;
                }

                if (key == Structure.Key.SapperSchool)
                {
                    SoundMgr.PlaySound("Sound/charge", 0.5f);
					unitsToBuild = this.level;
                    unitBuildTimer = 0f;
                }

                BuildUnit(unitType);

                // When a credit is available, one is spent through the clamping property and the
                // cooldown timer is set to 90% of CoolDownTime. Otherwise the timer is reset to 0.
                // Example: with 3 credits, activation leaves 2 credits and a timer at 0.9 ×
                // CoolDownTime.
                if (unitCredit >= 1)
                {
                    UnitCredit -= 1;
                    currCoolDownTime = CoolDownTime * 0.9f;
                }
                else
                {
                    currCoolDownTime = 0f;
                }
                return true;
            }
            return false;
        }

        public int UnitCredit
        {
            get{
                return unitCredit;
            }
            set
            {
				// The clamp to 0–5 matches the five credit sprites. Setting 7 stores 5, and
				// setting -1 stores 0.
				unitCredit = MoreMath.Clamp( value, 0, 5 );
                
            }
        }

        public override void Update(float delta)
        {
            if (occupiedBy != null)
            {
                if (occupiedBy.Delete)
                {
                    occupiedBy = null;
                }
            }

            base.Update(delta);
            // The box is rebuilt every frame from the current sprite size. X spans ±35% of the
            // width and Y runs from -65% to +15% of the height around the position. Example: a
            // height of 100 gives -65 to +15.
            BBox =
                new BoundingBox(new Vector3(new Vector2(-renderable.Size.X * 0.35f, -renderable.Size.Y * 0.65f), 0f),
                                new Vector3(new Vector2(renderable.Size.X * 0.35f, renderable.Size.Y * 0.15f), 0f));

            if (UnitCredit > 0)
            {
                // costMod is 0 while any credit remains and 1 otherwise.
                slot.costMod = 0f;
            }
            else
            {
                slot.costMod = 1f;
            }


            if (FullyBuilt)
            {
                for (int i = 0; i < unitCredits.Length; i++)
                {
                    if (unitCredits[i] != null)
                    {
                        unitCredits[i].Show();
                        // Heads are spaced one sixth of the width apart, starting 0.3 width left
                        // of centre. For i=0 that is -0.3W, for i=4 about +0.37W, all at 0.35
                        // height above centre.
                        unitCredits[i].Position = renderable.Center + new Vector2(-renderable.Size.X * 0.3f + ((float)i / 6f) * renderable.Size.X,
                                                                                     -renderable.Size.Y * 0.35f);
                        unitCredits[i].Z = renderable.Z - 0.001f;
                        unitCredits[i].Origin = new Vector2(0.5f, 1f);
                        // The first UnitCredit heads lerp toward full size and the rest toward
                        // zero, each covering 5×delta of the remaining gap per frame.
                        if (i < UnitCredit)
                        {
                            unitCredits[i].Scale = Vector2.Lerp(unitCredits[i].Scale, Vector2.One, delta * 5f);
                        }
                        else
                        {
                            unitCredits[i].Scale = Vector2.Lerp(unitCredits[i].Scale, Vector2.Zero, delta * 5f);
                        }
                    }
                }

                if (key == Structure.Key.SapperSchool && unitCredit >= 1)
                {
                    // With a credit in hand, a fully built SapperSchool's cooldown timer gets an
                    // extra 20×delta each frame on top of whatever the base adds.
                    currCoolDownTime += (delta * 20f);
                }
            }
        }


        public override void Shutdown()
        {
            for (int i = 0; i < unitCredits.Length; i++)
            {
                if (unitCredits[i] != null)
                {
                    unitCredits[i].Hide();
                }
            }
            
            // Only a SapperSchool loads the spark. It is stopped, released and nulled here, so a
            // second Shutdown skips this block.
            if (spark != null)
            {
                spark.Stop();
                spark.Release();
                spark = null;
            }
            
            base.Shutdown();
        }

        void BuildUnit(int unitType)
        {
            BaseUnit unit = null;

            // Worker and Sieger get their own classes. Every other type, including Repair, becomes
            // a plain Unit.
            if (unitType == CannonObjType.Worker)
                unit = new Worker(playerID);
            else if (unitType == CannonObjType.Sieger)
                unit = new Sieger(playerID, count, level);
            else
                unit = new Unit(playerID);

            if (unit != null)
            {
                // count goes up once per unit built, and its value before the increment was passed
                // to Sieger as that unit's running index.
                count++;
                unit.DefinitionSlot = slot;
                // The unit spawns at the structure's position, shifted by a quarter of the
                // structure's height toward negative Y.
                unit.Position = Position - new Vector2(0f, Size.Y * 0.25f);
                GOUpdater.Add(unit);
                unit.Level = level;

                GEffect ge = null;

                if (ge != null)
                {
                    ge.Z = renderable.Z + 0.1f;
                    ge.Start();
                    ge.Show();
                    ge.Release();
                }
            }
        }
    }
}
