/*
 * Runs a claimable mine that pays its owning player gold on a repeating timer and shows ownership
 * with a flagpole and a cloth flag. The constructor builds the mine and pole sprites and a Chain
 * flag that is registered with GOUpdater as its own object. It also turns off selection,
 * demolition and gravity. SetPlayerID tints the flag and mirrors the mine per team. Update keeps
 * the pole, flag and draw order in place, raises the flag with build progress, pays gold and
 * deletes the mine if it leaves the world. TakeDamage and Shutdown remove the pole and the flag.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Fly
{
    internal class GoldMine : Structure
    {
        public override bool IsType(int type)
        {
            if (type == CannonObjType.GoldMine)
            {
                return true;
            }

            return base.IsType(type);
        }

        Sprite pole = new Sprite();
        Chain captureFlag;

        public Treasure.ValueType value = Treasure.ValueType.Small;
        /// <summary>
        /// Starting at float.MaxValue means the first eligible Update pays at once. Adding delta to
        /// MaxValue still leaves it above the 5-second limit.
        /// </summary>
        float goldTimer = float.MaxValue;
        float raiseHeight = 100;

        float playSoundTimer = 0;

        bool[] waslocked = new bool[2] { false, false };

        public GoldMine(Slot defSlot)
            : base(defSlot)
        {
            this.renderable = new Sprite("Buildings/Mine/mine_claimed_blue");
            this.renderable.Show();
            this.BBox = this.renderable.BoundingBox;

            this.pole.SetTexture("Buildings/Mine/flagpole");
            this.pole.Show();

            this.captureFlag = new Chain();
            this.captureFlag.Length = 18;
            this.captureFlag.NumParticles = 5;
            this.captureFlag.ParticleSize = new Vector2(7, 10);
            // The flag gets a fixed 200 × 200 box around its position.
            this.captureFlag.BBox = new BoundingBox(new Vector3(-100.0f, -100.0f, 0), new Vector3(100, 100, 0));
            (this.captureFlag.Renderable as Sprite).SetTexture("Buildings/Mine/flagpiece");
            (this.captureFlag.Renderable as Sprite).FilterMode = Renderable.Filter.Point;
            this.captureFlag.BuildChain();
            GOUpdater.Add(this.captureFlag);

            this.allowDemolish = false;
            this.Selectable = false;
            this.DoGravity = false;
        } // end c'tor

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);

            if (this.playerID == 0)
            {
                this.captureFlag.Renderable.Color = Color.Blue;
                (this.renderable as Sprite).SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                (this.renderable as Sprite).SetTexture("Buildings/Mine/mine_claimed_blue");
            }

            if (this.playerID == 1)
            {
                this.captureFlag.Renderable.Color = Color.Red;
                (this.renderable as Sprite).SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;
                (this.renderable as Sprite).SetTexture("Buildings/Mine/mine_claimed_red");
            }
        } // end of call SetPlayerID()


        public override void Init()
        {
            // Resetting to float.MaxValue makes the first payout after Init immediate.
            this.goldTimer = float.MaxValue;

            this.UpdateBBox();
            base.Init();
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            this.renderable.Scale = this.GetMineScale();
            // The mine is drawn at a fixed 0.7 scale, and the same value is stored as finalScale.
            this.finalScale = this.GetMineScale();
        } // end of OnFirstUpdate

        /// <summary>
        /// Upgrades add nothing to a mine.
        /// </summary>
        protected override void UpgradeStructureInternal()
        {
        }

        internal override float GetEfficiency()
        {
            return 1.0f;
        }

        public override bool TryActivateActiveSlot()
        {
            return false;
        }

        Vector2 GetMineScale()
        {
            Vector2 s = new Vector2(0.7f, 0.7f);

            return s;
        }

        /// <summary>
        /// A Large mine costs twice the base cost, so a base of 50 becomes 100.
        /// </summary>
        public override float GetActiveSLotCost()
        {
            float a = base.GetActiveSLotCost();

            if (value == Treasure.ValueType.Large)
                a *= 2.0f;

            return a;
        }

        /// <summary>
        /// Builds the box from the texture size times the mine scale. For example, a 200 × 100
        /// texture at 0.7 gives X from −49 to 49 and Y from −38.5 to 3.5. Without a texture the old
        /// box is kept.
        /// </summary>
        void UpdateBBox()
        {
            Vector2 s = this.GetMineScale();
            Sprite sprite = this.renderable as Sprite;
            if (sprite.Texture != null)
            {
                this.BBox = new BoundingBox(new Vector3(
                    -s.X * sprite.textureWidth * 0.35f, -s.Y * sprite.textureHeight * 0.55f, 0),
                    new Vector3(s.X * sprite.textureWidth * 0.35f, s.Y * sprite.textureHeight * 0.05f, 0.0f));
            }

        } // end UpdateBBox

        public override void Update(float delta)
        {
            DebugDraw.DrawCircle(this.Position, 10, Color.Blue);

            this.renderable.Z = Terrain.BaseZ - 0.02f;
            (this.renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);

            this.pole.Z = this.renderable.Z - 0.001f;
            this.captureFlag.Renderable.Z = this.pole.Z - 0.01f;

            


            Player structPlayer = null;
            Structure.PlayerMap.TryGetValue(this.playerID, out structPlayer);

            // The pole grows with the treasure value. An enum member with integer value 2 gives 25
            // + 18 = 43.
            this.raiseHeight = 25 + (int)this.value * 9;

            this.pole.Visible = this.renderable.ShouldRender();
            this.pole.Size = Vector2.Lerp(this.pole.Size, new Vector2(9, this.raiseHeight), delta * 5.0f);

            this.pole.Position = this.renderable.Center;
            this.pole.Origin = new Vector2(0.5f, 1.0f);

            // The flag climbs as building goes on. val is 1 − buildTime / maxBuildTime clamped to
            // 0–1. At val 0 the flag sits at the center, and at val 1 it sits at 10 below the
            // pole's current height. For example, a 43-tall pole puts it at −33.
            float val = MoreMath.Clamp(1.0f - this.buildTime / this.maxBuildTime, 0, 1);
            this.captureFlag.Position = this.renderable.Center + new Vector2(3, MoreMath.Lerp(0.0f,
                -this.pole.Size.Y + 10, val));
            this.captureFlag.SetWindDir(new Vector2(1, 0.1f));
            this.captureFlag.Renderable.Visible = this.renderable.ShouldRender();
            // A new random wind strength each update makes the flag flutter.
            float windForce = Game1.RandMinMax(9, 30);
            this.captureFlag.SetWindMagnitude(windForce, windForce);
            

            DebugDraw.DrawBox(this.BBox, Color.Red);

            float maxPlayTime = 5;

            // The Disable buff freezes the timer. Otherwise the mine pays once more than 5 seconds
            // have built up, provided it is built, its owner is in PlayerMap and it is not
            // upgrading. Each payout enlarges the sprite by 1.2 and resets the timer.
            if (this.buffs.IsBuffActive(Buff.Type.Disable) == false)
            {
                this.goldTimer += delta;
                if (this.doneBuilding == true && this.goldTimer > maxPlayTime && structPlayer != null && this.IsUpgrading() == false)
                {
                    this.GetPlayer().AddGold(Treasure.GetGoldFor(value), true, this.Position);

                    this.renderable.Scale *= 1.2f;

                    this.goldTimer = 0;

                    this.GetPlayer().PlaySound("Sound/clink", 0.5f, Game1.RandMinMax(-0.1f, 0.1f), 0);
                }
            }

            // The mine is deleted once its box lies wholly outside the world box.
            if (WorldManager.world.BBox.Contains(this.BBox) == ContainmentType.Disjoint)
            {
                this.Delete = true;
            }

            base.Update(delta);
        } // ens Update()

        internal override void TakeDamage(float actualDamage, int owner)
        {
            base.TakeDamage(actualDamage, owner);

            if (this.life <= 0.0f)
            {
                // On death the flagpole is dropped as debris.
                DebrisManager.AddDebris(this.pole, new Vector2(Game1.RandMinMax(-50, 50), -100));
            }
        } // end of take damage

        public override void Shutdown()
        {
            this.pole.Hide();
            // The flag is a separate updater object, so it has to be flagged for deletion here
            // rather than just hidden.
            this.captureFlag.Delete = true;
            base.Shutdown();
        }
    } // end of class GoldMine
}
