/*
 * Defines the projectile fired by the frost tower. Its texture, damage and freeze length come from
 * the owner's Frost Shot slot at the shot's level. On exploding it spawns a FrostArea whose radius
 * grows with that level. Init calls RefreshForLevel after base.Init and then sets effect names and
 * timing. Explode also runs when a shield impact deletes the shot.
 */
using Microsoft.Xna.Framework;
using System;

namespace Fly
{
    internal class FrostShot : Shot
    {
        // varies on the upgrade level of the tower.
        public float frostDuration;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.FrostShot)
                return true;
            return base.IsType(type);
        }

        // Summoned by FrostTower.
        public FrostShot()
        {
            this.renderable = new Sprite();
        }

        /// <summary>
        /// Levels 0 and 1 use a gem texture and level 2 uses a crystal; any other level keeps
        /// whatever texture was set before.
        /// </summary>
        protected override void RefreshForLevel()
        {
            if (this.shotLevel == 0)
                ((Sprite)this.renderable).SetTexture("Buildings/FrostTower/Upgrade0/gem");
            if (this.shotLevel == 1)
                ((Sprite)this.renderable).SetTexture("Buildings/FrostTower/Upgrade1/gem");
            if (this.shotLevel == 2)
                ((Sprite)this.renderable).SetTexture("Buildings/FrostTower/Upgrade2/crystal");
            this.renderable.Z = Terrain.BaseZ - 0.01f;
            this.renderable.Scale = new Vector2(1.5f);
            // BBox is the sprite bounds shifted back by the current position, which makes it
            // relative to the shot.
            base.BBox = MoreMath.Translate(this.renderable.BoundingBox, new Vector3(-this.renderable.Position, 0.0f));
            // Damage and frostDuration are read from the slot only when the owner is present in
            // PlayerMap; otherwise they keep their earlier values.
            if (Structure.PlayerMap.ContainsKey(this.owner))
            {
                Slot slotByName = Structure.PlayerMap[this.owner].FindSlotByName("Frost Shot");
                this.Damage = slotByName.GetAttack(this.shotLevel);
                this.frostDuration = slotByName.GetLife(this.shotLevel);
            }
            base.RefreshForLevel();
        }

        public override void Init()
        {
            base.Init();
            this.RefreshForLevel();
            // The blast radius starts at zero in flight; Explode raises it just before the base
            // explosion runs.
            this.blastRadius = 0.0f;
            this.explodeName = "Content/Effects/snowexplode.txt";
            this.trailName = "Content/Effects/snowtrail.txt";
            this.explodeSoundName = "Sound/icehit";
            this.renderable.Show();
            this.life = 15f;
            this.initialTimeMod = 1.5f;
            this.desiredTimeMod = 0.9f;
        }

        public override void Update(float delta)
        {
            this.renderable.Rotation = (float)Math.Atan2(this.velocity.Y, this.velocity.X);
            base.Update(delta);
            this.trail.Z = this.renderable.Z + 0.01f;
        }

        public override void Explode()
        {
            // The radius is 175 at level 0, 195 at level 1 and 215 at level 2. The frost area and
            // the damage radius both use this value.
            float radius = 175f;
            if (this.shotLevel == 1)
                radius = 195f;
            else if (this.shotLevel == 2)
                radius = 215f;
            FrostArea area = new FrostArea(radius);
            area.Position = this.Position;
            // frostDuration is copied from the slot's life value for this level, replacing the
            // area's default of 7.
            area.Duration = this.frostDuration;
            area.owner = this.owner;
            GOUpdater.Add(area);
            this.blastRadius = 30f;
            this.damageRadius = radius;
            this.explodeScaleMod = 0.45f;
            // Higher levels play the sound louder and lower: level 2 gives volume 0.55 and pitch
            // -0.54.
            SoundMgr.PlaySound("Sound/icefreeze", 0.35f + this.shotLevel * 0.1f, -0.2f - this.shotLevel * 0.17f, 0.0f);
            base.Explode();
        }

        internal override void ImpactShield(bool forceDestroy, GameObj shield)
        {
            // If the shield impact deletes the shot, it still freezes the area where it hit.
            base.ImpactShield(forceDestroy, shield);
            if (base.Delete)
                this.Explode();
        }
    }
}
