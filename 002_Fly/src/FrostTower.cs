/*
 * Implements a tower that fires FrostShot projectiles from a cannon whose art, position and power
 * depend on the tower level and the owner's side. The constructor sets a red level-1 base sprite.
 * SetPlayerID swaps in the texture for the level and side and looks up the Frost Shot slot.
 * RefreshCannon replaces the cannon object for the current level. Update repositions the cannon on
 * the base every frame, and TryActivateActiveSlot fires and resets the cooldown when a shot comes
 * out.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    internal class FrostTower : AttackTower
    {
        public FrostTower(Slot definitionSlot)
          : base(definitionSlot)
        {
            this.renderable = new Sprite();
            Sprite renderable = (Sprite)this.renderable;
            // An origin near the bottom center keeps Position close to the foot of the tower.
            renderable.Origin = new Vector2(0.5f, 0.85f);
            renderable.SetTexture("Buildings/FrostTower/Upgrade1/base_red");
            // The bounding box covers 70% of the sprite's width and 95% of its height.
            base.BBox = MoreMath.Scale(this.renderable.BoundingBox, new Vector3(0.7f, 0.95f, 1f));
            this.renderable.Show();
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
        }

        public override void Update(float delta)
        {
            // Set on every update, so it also applies to any cannon newly created by
            // RefreshCannon.
            this.cannon.cannonFireEffectName = "Content/Effects/snowcannonfire.txt";
            base.Update(delta);
            float flip = 1f;
            // A horizontally flipped base mirrors the cannon's sideways offset to the other side
            // of center.
            if (((Sprite)this.renderable).SpriteEffects == SpriteEffects.FlipHorizontally)
                flip = -1f;
            // The cannon moves sideways by 15% of the width at level 0 and 20% at levels 1 and 2.
            // It is also moved 72% of the height opposite buildingNormal. For a 100x200 sprite at
            // level 1, that is 20 sideways and 144 along the reversed normal.
            if (this.level == 0)
                this.cannon.Position = this.Position + new Vector2(this.renderable.Size.X * 0.15f * flip, 0.0f) + this.buildingNormal * (-this.renderable.Size.Y * 0.72f);
            if (this.level == 1)
                this.cannon.Position = this.Position + new Vector2(this.renderable.Size.X * 0.2f * flip, 0.0f) + this.buildingNormal * (-this.renderable.Size.Y * 0.72f);
            if (this.level == 2)
                this.cannon.Position = this.Position + new Vector2(this.renderable.Size.X * 0.2f * flip, 0.0f) + this.buildingNormal * (-this.renderable.Size.Y * 0.72f);
            // Gives the cannon a Z just under the base's, so the two never share a depth.
            this.cannon.Z = this.renderable.Z - 0.0001f;
        }

        public override bool TryActivateActiveSlot()
        {
            // The sound and the cooldown reset happen only when Fire returns a shot, but the
            // method returns true either way. The pitch drops by 0.33 per level.
            if (this.cannon.Fire(this.ChargeTime, Structure.Key.FrostShot) != null)
            {
                SoundMgr.PlaySound("Sound/iceshot", 1f, 0.0f - this.level * 0.33f, 0.0f);
                this.CurrCoolDownTime = 0.0f;
            }
            return true;
        }

        public override void SetPlayerID(int pi)
        {
            base.SetPlayerID(pi);
            Sprite renderable = (Sprite)this.renderable;
            // At level 0, any player id other than 0 gets the red base. At levels 1 and 2, only
            // ids 0 and 1 change the texture.
            if (this.level == 0)
            {
                if (pi == 0)
                    renderable.SetTexture("Buildings/FrostTower/Upgrade0/base_blue");
                else
                    renderable.SetTexture("Buildings/FrostTower/Upgrade0/base_red");
            }
            if (this.level == 1)
            {
                if (pi == 0)
                    renderable.SetTexture("Buildings/FrostTower/Upgrade1/base_blue");
                if (pi == 1)
                    renderable.SetTexture("Buildings/FrostTower/Upgrade1/base_red");
            }
            if (this.level == 2)
            {
                if (pi == 0)
                    renderable.SetTexture("Buildings/FrostTower/Upgrade2/base_blue");
                if (pi == 1)
                    renderable.SetTexture("Buildings/FrostTower/Upgrade2/base_red");
            }
            // The slot is looked up again from the owner's slots every time the player id is set.
            this.slot = this.GetPlayer().FindSlotByKey(Structure.Key.FrostShot);
        }

        public override void RefreshCannon()
        {
            string color = "blue";
            if (this.playerID == 1)
                color = "red";
            string cannonPolygonBase = "Buildings/FrostTower/Upgrade0/barrel";
            if (this.level == 1)
                cannonPolygonBase = "Buildings/FrostTower/Upgrade1/barrel";
            if (this.level == 2)
                cannonPolygonBase = "Buildings/FrostTower/Upgrade2/barrel";
            // The previous cannon is flagged for deletion before its replacement is created and
            // added to GOUpdater.
            if (this.cannon != null)
                this.cannon.Delete = true;
            // Levels 0 and 1 use plain part names. Level 2 uses a side-colored middle part, such
            // as barrel1_red for player 1.
            if (this.level == 0 || this.level == 1)
                this.cannon = new Cannon(this.playerID, cannonPolygonBase + "0", cannonPolygonBase + "1", cannonPolygonBase + "2");
            if (this.level == 2)
                this.cannon = new Cannon(this.playerID, cannonPolygonBase + "0", cannonPolygonBase + "1_" + color, cannonPolygonBase + "2");
            this.cannon.ownerStructure = this;
            GOUpdater.Add(this.cannon);
            // MaxPower rises with level: 210, 265, then 355.
            if (this.level == 0)
                this.cannon.MaxPower = 210f;
            if (this.level == 1)
                this.cannon.MaxPower = 265f;
            if (this.level == 2)
                this.cannon.MaxPower = 355f;
        }
    }
}
