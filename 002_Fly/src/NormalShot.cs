/*
 * The standard cannon projectile, whose look, blast and damage depend on its upgrade level and its
 * owner. RefreshForLevel picks the texture, scale, blast radius, explosion file and damage, and
 * Init reapplies it after the base setup. Each Update places a growing heat mark and an additive
 * glow behind the shot, scales the trail with speed, and faces the sprite along its velocity. When
 * overrideHighDamage is set, Update ramps desiredTimeMod toward 4 and shows a bonus effect, and
 * Explode turns any desiredTimeMod above 1 into extra damage and blast radius.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class NormalShot : Shot
    {
        /// <summary>
        /// Matches NormalShot itself, then defers to the base type checks.
        /// </summary>
        public override bool IsType(int type) { if (type == CannonObjType.NormalShot) { return true; } return base.IsType(type); }
        Sprite light;
        Sprite heatMark;
        float timeToMax = 9.0f;
        GEffect highDamageEffect;
        public NormalShot()
            : base()
        {
            renderable = new Sprite();
            heatMark = new Sprite("Projectiles/heatmark");
            light = new Sprite("Effects/graphics/blob");
        }

        protected override void RefreshForLevel()
        {
            {
                // Load weapon model
                string name = "Projectiles/CannonTowerBullet/";
                // For example, level 1 and owner 0 load
                // "Projectiles/CannonTowerBullet/Upgrade1/blue"; owner 1 gets red and any other
                // owner blue.
                string level = "Upgrade" + shotLevel.ToString() + "/";
                string color = "blue";
                if (owner == 1) color = "red";

                (renderable as Sprite).SetTexture(name + level + color);
            }
            renderable.Z = Terrain.BaseZ - 0.1f;
            renderable.Scale = new Vector2(0.9f);
            renderable.Show();
            BBox = MoreMath.Translate(renderable.BoundingBox,
                  new Microsoft.Xna.Framework.Vector3(-renderable.Position, 0));

            // Defaults apply to every level except 1 and 2: radius 35, scale 0.9 and shotexplode1;
            // level 1 uses 45 and level 2 uses 70.
            blastRadius = 35;
            explodeName = "Content/Effects/shotexplode1.txt";

            if (shotLevel == 1)
            {
                Renderable.Scale = new Vector2(1.0f);
                timeToMax = 4.5f;
                blastRadius = 45;
                explodeName = "Content/Effects/shotexplode2.txt";
            }
            if (shotLevel == 2)
            {
                Renderable.Scale = new Vector2(1.15f);
                timeToMax = 6.0f;
                blastRadius = 70;
                explodeName = "Content/Effects/shotexplode2.txt";
            }
            // If the owner has no player entry, Damage keeps whatever value it already had.
            if (Structure.PlayerMap.ContainsKey(owner))
            {
                Slot s = Structure.PlayerMap[owner].FindSlotByName("Missile");
                Damage = s.GetAttack(shotLevel);
            }

            // The base refresh runs after the level values are set.
            base.RefreshForLevel();
        }
        public override void Init()
        {
            base.Init();
            // Level settings are reapplied after the base setup, then time is reset and timeToMax
            // is forced to 3, overriding the value RefreshForLevel chose.
            RefreshForLevel();
            time = 0;
            timeToMax = 3;

            // The heat mark starts fully transparent and only fades in while overrideHighDamage is
            // set.
            heatMark.Color = new Color(255, 255, 255, 0);

            // The bonus effect is loaded once and kept hidden across Init calls; Shutdown disposes
            // it and nulls it, so the next Init loads it again.
            if (highDamageEffect == null)
                highDamageEffect = GEffect.LoadEffectFromFile("Content/Effects/shotsmallbonus.txt", Game1.content);
            highDamageEffect.Hide();
            highDamageEffect.Stop();

            overrideHighDamage = false;
        }
        public bool overrideHighDamage;
        float time = 0;
        public override void Update(float delta)
        {
            time += delta;
            heatMark.Show();
            // The mark is twice the shot's size and gets 2 units wider for each second of flight.
            heatMark.Size = renderable.Size * 2 + new Vector2(time * 2.0f, 0);
            heatMark.Z = renderable.Z + 0.01f;
            heatMark.Origin = (renderable as Sprite).Origin;
            Vector2 to = new Vector2((float)Math.Cos(renderable.Rotation), (float)Math.Sin(renderable.Rotation));

            light.Show();
            // The vectors multiply per component and the Y factor is 0, so the glow only shifts
            // horizontally, by a quarter of the shot width.
            light.Position = renderable.Position - to * renderable.Size * new Vector2(0.25f, 0f);
            light.Z = renderable.Z - 0.01f;
            light.Size = new Vector2(renderable.Size.X * 2.0f);
            light.Color = new Color(255, 255, 200, 200);
            light.BlendMode = BlendMode.Additive;

            if (overrideHighDamage)
            {
                // Rises 1.1 per second and is capped at 4; from 1 it reaches the cap after about
                // 2.7 seconds.
                desiredTimeMod += delta * 1.1f;
                if (desiredTimeMod > 4.0f) desiredTimeMod = 4.0f;

                highDamageEffect.Position = renderable.Position;
                highDamageEffect.Z = renderable.Z - 0.0001f;
                highDamageEffect.Show();
                highDamageEffect.Start();
                highDamageEffect.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);

                highDamageEffect.Scale = new Vector2(1 + shotLevel * 0.5f, 1 + shotLevel * 0.5f);
                renderable.Color = new Color(200, 200, 200, 255);

                // Lerp by delta moves about 1.6% of the way per frame at delta 0.016.
                heatMark.Color = Color.Lerp(heatMark.Color, new Color(255, 225, 225, 200), delta);
            }

            heatMark.Rotation = renderable.Rotation;
            if (trail != null)
            {
                trail.Scale = new Vector2(1 + shotLevel * 0.33f);
                // Emission follows distance traveled this frame: speed 400 at delta 0.016 gives
                // 0.8.
                float emitRateMod = velocity.Length() * delta * 0.125f;
                trail.GetSystem(0).emitRateMod = emitRateMod;
            }
            // Pulled back along the heading by 20% of the mark's width, so it trails the shot.
            heatMark.Position = renderable.Position + to * heatMark.Size.X * -0.2f;
            renderable.Color = Color.White;

            base.Update(delta);
            // Set after base.Update, so the sprite faces the updated velocity.
            renderable.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);
        }
        public override void Shutdown()
        {
            heatMark.Hide();
            light.Hide();
            highDamageEffect.Dispose();
            highDamageEffect = null;
            base.Shutdown();
        }
        public override void Explode()
        {
            // desiredTimeMod 4 gives a boost of 3, so damage ×2.5 and radius ×1.75; at 2 it gives
            // ×1.5 and ×1.25. The values are changed before base.Explode uses them.
            if (desiredTimeMod > 1.0f)
            {
                float boost = desiredTimeMod - 1;
                Damage *= 1 + boost * 0.5f;
                blastRadius *= 1 + boost * 0.25f;
            }
            base.Explode();
        }
    }
}
