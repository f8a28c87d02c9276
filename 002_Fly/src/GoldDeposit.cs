/*
 * Represents an unclaimed mine site that may start buried under rocks; a shot reported through
 * UpdateHitRegions uncovers it. OnFirstUpdate scales it by its value, computes two circular hit
 * regions from that size, and clears terrain and grass inside them. Each Update keeps the overlay
 * sprites aligned and lets the site sink while nothing lies below. It deletes the site if no
 * ground lies within 200 units below, and passes its value to a gold mine that collides with it.
 * From both players' territories and pending builds it also works out the claim icon and the
 * pulsing highlight. Its value is saved and restored through the property dictionary.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fly
{
    class GoldDeposit : GameObj
    {
        /// <summary>
        /// foundation is the stand drawn under the mine, and highlight is an additive copy of the
        /// mine sprite. The two diamond sprites and rocksBack are shown only while the site is
        /// buried.
        /// </summary>
        Sprite foundation, highlight, diamond_covered, diamond_coveredTop;
        GEffect sparkleBig;
        Sprite icon;

        /// <summary>
        /// Two circles, one at the sprite centre and one 0.3 of the height above it, with radii of
        /// 0.51 and 0.65 of the height. They are set in OnFirstUpdate and are zero before that.
        /// </summary>
        Vector2 hitRegion1;
        Vector2 hitRegion2;
        float radius1, radius2;

        /// <summary>
        /// Large selects the bigger scale, texture and sparkle size; it is also copied onto a
        /// colliding GoldMine.
        /// </summary>
        public Treasure.ValueType value = Treasure.ValueType.Small;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.GoldDeposit)
                return true;

            return base.IsType(type);
        }

        Sprite rocksBack;
        GEffect sparkle;

        public GoldDeposit()
            : base()
        {
            rocksBack = new Sprite("Buildings/Mine/rocksback");
            renderable = new Sprite();
            (renderable as Sprite).SetTexture("Buildings/Mine/mine_unclaimed");
            renderable.Show();

            BBox = renderable.BoundingBox;

            // Built from the main sprite, so it can later copy its texture, origin and transform
            // each frame.
            highlight = new Sprite((renderable as Sprite));
            (highlight as Renderable).BlendMode = BlendMode.Additive;

            icon = new Sprite();
            (icon as Renderable).Show();

            sparkleBig = GEffect.LoadEffectFromFile("Content/Effects/sparkleburst.txt", Game1.content);

            foundation = new Sprite("Buildings/building_stand_sm");

            diamond_covered = new Sprite("Buildings/Mine/diamond_cover_greyrocks");
            diamond_coveredTop = new Sprite("Buildings/Mine/diamonds_covered");
        }
        /// <summary>
        /// Stores the value as its enum name so that SetProperties can parse it back.
        /// </summary>
        public override void GatherProperties(ref Dictionary<string, string> props)
        {
            props.Add("Value", "" + value.ToString());
            base.GatherProperties(ref props);
        }
        public override void Shutdown()
        {
            (diamond_coveredTop as Renderable).Hide();
            (diamond_covered as Renderable).Hide();
            (rocksBack as Renderable).Hide();
            (highlight as Renderable).Hide();
            (foundation as Renderable).Hide();
            (icon as Renderable).Hide();
            if (sparkle != null)
                sparkle.Dispose();
            sparkleBig.Dispose();

            base.Shutdown();
        }
        public override void SetProperties(Dictionary<string, string> props)
        {
            string valueString;
            if (props.TryGetValue("Value", out valueString))
            {
                // Enum.TryParse writes the enum's default value, not the previous value, when
                // parsing fails.
                Treasure.ValueType.TryParse(valueString, out value);
            }
            base.SetProperties(props);
            renderable.Color = Color.White;
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.8f);
        }
        /// <summary>
        /// 0.7 for every value except Large, which gets 0.9.
        /// </summary>
        Vector2 GetMineScale()
        {
            Vector2 vec = new Vector2(0.7f);
            if (value == Treasure.ValueType.Large)
                vec = new Vector2(0.9f);
            return vec;
        }
        /// <summary>
        /// Position is saved and restored around the base call, so anything the base does to it is
        /// discarded.
        /// </summary>
        public override void OnFirstUpdate()
        {
            var v = Position;
            base.OnFirstUpdate();
            Position = v;
            //Adjust the area around the mine to take into account the new scale.
            renderable.Scale = GetMineScale();

            hitRegion1 = renderable.Center;
            radius1 = renderable.Size.Y * 0.51f;

            hitRegion2 = renderable.Center + renderable.Size * new Vector2(0, -0.3f);
            radius2 = renderable.Size.Y * 0.65f;

            // The site counts as buried when its centre lies inside terrain, and the rock and
            // diamond covers are shown.
            if (Terrain.PointHit(renderable.Center))
            {
                (diamond_covered as Renderable).Show();
                (diamond_coveredTop as Renderable).Show();
                (rocksBack as Renderable).Show();
            }

            // Each region is carved with its radius and 1.3 times that radius, so both circles are
            // open before anything is built.
            Terrain.BlastLand(hitRegion1, radius1, radius1 * 1.3f);
            Terrain.BlastLand(hitRegion2, radius2, radius2 * 1.3f);

            Grass.Blast(hitRegion1, radius1);
            Grass.Blast(hitRegion2, radius2);

        }
        float totalTime = 0.0f;
        /// <summary>
        /// Runs in this order: keep the overlays aligned, settle onto the ground, pass the value to
        /// a colliding mine, check for lost ground, update the claim icon and highlight, then
        /// reapply scale, bounds and value-based art.
        /// </summary>
        public override void Update(float delta)
        {
            (rocksBack as Renderable).Position = renderable.Center;
            (rocksBack as Renderable).Scale = new Vector2(1, 0.9f);
            // While buried, only the rock overlays show in place of the mine sprite.
            if ((rocksBack as Renderable).Visible)
                renderable.Hide();
            else
                renderable.Show();

            (diamond_coveredTop as Renderable).Scale = new Vector2(1.4f);

            (diamond_covered as Renderable).Position = renderable.Center;
            (diamond_covered as Renderable).Scale = new Vector2(1.4f);
            (diamond_covered as Renderable).Z = renderable.Z + 0.00001f;
            (diamond_coveredTop as Renderable).Position = renderable.Center;
            (diamond_coveredTop as Renderable).Z = (diamond_covered as Renderable).Z + 0.00001f;

            (rocksBack as Renderable).Z = renderable.Z - 0.00001f;
            DebugDraw.DrawBox((rocksBack as Renderable).BoundingBox, Color.White);

            totalTime += delta;
            //draw effects
            if (sparkle == null)
            {
                sparkle = GEffect.LoadEffectFromFile("Content/Effects/sparkle_diamonds.txt", Game1.content);
                sparkle.Show();
            }

            Vector2 result = Vector2.Zero;

            // The ray reaches 0.6 of the height below the centre. If it meets no terrain, the site
            // sinks by 90 units per second until it rests on the ground.
            if (!Terrain.LinearCastAccurate(renderable.Center, renderable.Center + renderable.Size * new Vector2(0, 0.6f), out result))
            {
                Position += new Vector2(0, 90) * delta;
            }

            foundation.Position = renderable.Center + renderable.Size * new Vector2(0, 0.5f);
            foundation.Z = renderable.Z - 0.001f;
            foundation.Visible = renderable.ShouldRender();

            sparkleBig.Position = renderable.Center;
            sparkleBig.Z = renderable.Z - 0.001f;
            sparkleBig.Show();

            sparkle.Position = renderable.Center;
            sparkle.Z = renderable.Z + 0.01f;
            base.Update(delta);



            icon.Z = Terrain.BaseZ + 0.1f;
            icon.Position = renderable.Center + renderable.Size * new Vector2(0, -0.95f);

            GameObj structure = null;
            bool unclaimOwned = false;
            // The first collider that is a GoldMine takes this site's value and is snapped to its
            // position. unclaimOwned then hides the claim icon.
            for (int i = 0; i < colListLen; i++)
            {
                if (colList[i].obj != null)
                {
                    if (colList[i].obj.IsType(CannonObjType.GoldMine) || colList[i].obj.IsType(CannonObjType.Bank))
                    {

                        if (colList[i].obj.IsType(CannonObjType.GoldMine))
                        {
                            (colList[i].obj as GoldMine).value = value;
                            unclaimOwned = true;
                            structure = colList[i].obj;
                            structure.Position = Position;
                            break;
                        }
                    }
                }
            }
            // With no terrain within 200 units below, the site is deleted and any mine found above
            // takes 100 damage.
            if (!Terrain.LinearCastAccurate(renderable.Center, renderable.Center + new Vector2(0, 200),
                                      out result))
            {
                Delete = true; //avalanche! we're too soon!
                if (structure != null)
                {
                    (structure as Structure).TakeDamage(100, -1);
                }
            }

            if (Structure.PlayerMap.Count > 0)
            {
                // The code reads indexes 0 and 1 whenever the map is not empty, so it expects
                // exactly two players.
                Player playerOne = Structure.PlayerMap[0];
                Player playerTwo = Structure.PlayerMap[1];

                (icon as Renderable).BlendMode = BlendMode.Additive;
                (icon as Renderable).Color = Microsoft.Xna.Framework.Color.White;
                icon.SetTexture("Icons/unclaimed_mine_locked");
                icon.DrawIterations = 1;


                Vector2 scale = Vector2.Zero;
                bool playerScheduled = false;
                bool playerInTerritory = false;
                // A player counts as near if the site lies inside its territory within tolerance,
                // or if it has an Outpost pending and player one's build position is within the
                // marker radius plus tolerance. Any pending slot other than MineCamp marks a build
                // as scheduled, which hides the icon below.
                for (int i = 0; i < 2; i++)
                {
                    var player = Structure.PlayerMap[i];
                    playerInTerritory |= player.IsInTerritory(base.Renderable.Center, Player.territoryCheckTolerance) ||
                        (
                            player.slotToFire != null && player.slotToFire.key == Structure.Key.Outpost &&
                                Vector2.Distance(playerOne.buildPos, Renderable.Center) < TerritoryMarker.FinalRadius + Player.territoryCheckTolerance);

                    playerScheduled |= (player.slotToFire != null && player.slotToFire.key != Structure.Key.MineCamp);
                }

                // When both players' territories cover the site, it is shown with an X instead of
                // the claim icon.
                bool alreadyClaimed = playerOne.IsInTerritory(base.Renderable.Center, Player.territoryCheckTolerance) &&
                    playerTwo.IsInTerritory(base.Renderable.Center, Player.territoryCheckTolerance);
                if (playerInTerritory && !alreadyClaimed)
                {
                    scale = new Vector2(1.25f);
                    icon.SetTexture("Icons/unclaimed_mine");
                    // The sine is clamped to 0..1, so the icon rises only during the positive half
                    // of each cycle of about 1.26 s. Its offset moves from -1.25 to -2.0 of the
                    // height.
                    float pulse = MoreMath.Clamp((float)Math.Sin(-totalTime * 5), 0, 1);
                    icon.Position = renderable.Center + renderable.Size * new Vector2(0, -1.25f + (-pulse * 0.75f));

                    if (playerOne.slotToFire != null && playerOne.slotToFire.key == Structure.Key.MineCamp ||
                        playerTwo.slotToFire != null && playerTwo.slotToFire.key == Structure.Key.MineCamp)
                    {
                        // Tints the icon green when a MineCamp build is pending within 45 units;
                        // squared distances avoid a square root.
                        if (Vector2.DistanceSquared(playerOne.buildPos, Renderable.Center) < 45 * 45 ||
                            Vector2.DistanceSquared(playerTwo.buildPos, Renderable.Center) < 45 * 45)
                        {
                            (icon as Renderable).Color = new Color(100, 255, 100, 255);
                        }
                    }
                }
                if (alreadyClaimed)
                {
                    icon.SetTexture("UI/Global/xmark");
                    scale = new Vector2(1.0f);
                }
                (icon as Renderable).Scale = scale;

                // The icon is shown only when no mine owns the site, the match has not been won
                // and no other build is pending.
                if (!unclaimOwned && !PlayingState.winConditionMet && !playerScheduled)
                {
                    (icon as Renderable).Visible = renderable.ShouldRender();
                }
                else
                    (icon as Renderable).Visible = false;

                // Hidden when the site lies only in player two's territory and that player is
                // AI-controlled.
                if (!alreadyClaimed && playerTwo.IsInTerritory(base.Renderable.Center, Player.territoryCheckTolerance) && playerTwo.ai != null)
                    (icon as Renderable).Visible = false;

                (highlight as Renderable).Show();
                (highlight as Renderable).Position = renderable.Position;
                (highlight as Renderable).Rotation = renderable.Rotation;
                (highlight as Renderable).Z = renderable.Z + 0.001f;
                highlight.Origin = (renderable as Sprite).Origin;
                highlight.DrawIterations = 2;
                (highlight as Renderable).Scale = renderable.Scale;
                highlight.SetTexture((renderable as Sprite).TextureName);

                // Alpha is 150 plus sin times 50, which swings from 100 to 200: sin = 1 gives 200
                // and sin = -1 gives 100.
                const float minAlpha = 150f;
                const float maxAlpha = 200f;

                // Highlight and burst sparkle run only for an unowned, uncovered, unclaimed site
                // inside some player's reach; otherwise both are turned off.
                if (!unclaimOwned && playerInTerritory != false && !(rocksBack as Renderable).Visible && !alreadyClaimed)
                {
                    sparkleBig.Show();
                    sparkleBig.Start();
                    (highlight as Renderable).Alpha = (byte)(minAlpha + Math.Sin(totalTime * 10) * (maxAlpha - minAlpha));
                }
                else
                {
                    (highlight as Renderable).Alpha = 0;
                    sparkleBig.Stop();
                    sparkleBig.Hide();
                }


            }

            //Don't forget to scale these appropriately if need be!
            Vector2 scaleMatrix = GetMineScale();
            // Scale is applied every frame, and BBox is moved by -Position so it is relative to
            // the object's own position.
            renderable.Scale = scaleMatrix;
            renderable.Z = Terrain.BaseZ - 0.1f;
            sparkle.Scale = scaleMatrix * 2;

            BBox = MoreMath.Translate(renderable.BoundingBox, -new Vector3(Position, 0));
            DebugDraw.DrawBox(BBox, Color.Yellow);

            // Large sites use the large texture, a white sparkle and a 0.45 burst. Others use a
            // yellow-tinted sparkle and a 0.35 burst.
            if (value == Treasure.ValueType.Large)
            {
                (renderable as Sprite).SetTexture("Buildings/Mine/mine_large_unclaimed");
                sparkle.Color = new Color(255, 255, 255, 255);
                sparkleBig.Scale = new Vector2(0.45f);
            }
            else
            {
                (renderable as Sprite).SetTexture("Buildings/Mine/mine_unclaimed");
                sparkle.Color = new Color(255, 255, 180, 255);
                sparkleBig.Scale = new Vector2(0.35f);
            }

            sparkleBig.Color = sparkle.Color;

            sparkle.Start();
        }
        /// <summary>
        /// True while the rock cover is showing, which is the same state as buried.
        /// </summary>
        public bool InGround
        {
            get { return (rocksBack as Renderable).Visible; }
        }
        /// <summary>
        /// A circle of the given radius hits when it overlaps either hit region. The first hit on a
        /// buried site removes the covers and plays a sound. It then spawns 25 debris pieces at the
        /// upper region with random velocities up to ±150, ±290 and ±350, and a third argument of
        /// 40, 20 and 10.
        /// </summary>
        public void UpdateHitRegions(Vector2 pos, float radius)
        {
            bool hit = false;
            if (Vector2.Distance(pos, hitRegion1) < radius + radius1)
            {
                hit = true;
            }
            if (Vector2.Distance(pos, hitRegion2) < radius + radius2)
            {
                hit = true;
            }
            if (hit && (rocksBack as Renderable).Visible)
            {
                (diamond_covered as Renderable).Hide();
                (diamond_coveredTop as Renderable).Hide();
                (rocksBack as Renderable).Hide();
                SoundMgr.PlaySound("Sound/shothit", 0.9f);
                for (int i = 0; i < 5; i++)
                {
                    DebrisManager.AddDebris(hitRegion2, new Vector2(Game1.RandMinMax(-150, 150), Game1.RandMinMax(-150, 150)), 40, new Color(50, 50, 50));
                }
                for (int i = 0; i < 10; i++)
                {
                    DebrisManager.AddDebris(hitRegion2, new Vector2(Game1.RandMinMax(-290, 290), Game1.RandMinMax(-290, 290)), 20, new Color(50, 50, 50));
                }
                for (int i = 0; i < 10; i++)
                {
                    DebrisManager.AddDebris(hitRegion2, new Vector2(Game1.RandMinMax(-350, 350), Game1.RandMinMax(-350, 350)), 10, new Color(50, 50, 50));
                }
            }
        }
        public override void OnFirstCollision(GameObj obj)
        {
            //Useful for resolving a structure's attachment first, maybe.
            base.OnFirstCollision(obj);
        }
        public override void DoCollision(GameObj obj)
        {
            //DO NOT USE assets from gameobj, they do not get set yet.
            //use this for assets too!
            base.DoCollision(obj);
        }

        /// <summary>
        /// Point test against the two regions; it always returns false before OnFirstUpdate has set
        /// the radii.
        /// </summary>
        internal bool IsPositionInGroundArea(Vector2 futurePosition)
        {

            if (Vector2.Distance(futurePosition, hitRegion1) < 0 + radius1)
            {
                return true;
            }
            if (Vector2.Distance(futurePosition, hitRegion2) < 0 + radius2)
            {
                return true;
            }
            return false;
        }
    }
}
