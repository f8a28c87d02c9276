/*
 * Implements a drill projectile that bores into terrain: whenever a short cast ahead of it hits
 * ground, it spends one blast, carves the terrain and plays an effect. Init sets the blast count,
 * radius, scale and explosion effect from shotLevel, and reads damage from the owner's Missile
 * slot. Update trails a heat mark behind the shot. While the shot dives steeply, or while
 * overrideHighDamage is set, Update also raises desiredTimeMod and shows a bonus effect. Init must
 * run before Update, because Init loads highDamageEffect.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
namespace Fly
{
    class DrillShot : Shot
    {

        private Sprite heatMark;
        private GEffect highDamageEffect;
        private float time = 0;
        /// <summary>
        /// Terrain hits left before carving stops: 3 at level 0, 5 at level 1 and 8 at level 2.
        /// </summary>
        private int blasts;
        public bool overrideHighDamage = false;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.DrillShot)
                return true;
            return base.IsType(type);
        }
        public DrillShot()
        {
            renderable = new Sprite();
            heatMark = new Sprite("Projectiles/drillShot");
        }
        public override void Init()
        {
            base.Init();
            (renderable as Sprite).SetTexture("Projectiles/drillShot");
            renderable.Z = Terrain.BaseZ-0.01f;
            renderable.Scale = new Vector2(0.75f, 0.75f);
            initialTimeMod = 0.5f;
            desiredTimeMod = 0.7f;
            time = 0;

            blasts = 3;
            blastRadius = 30;

            explodeName = "Content/Effects/shotexplode1.txt";

            // Only levels 1 and 2 change these values; any other level keeps the level-0 values
            // set above.
            if (shotLevel == 1)
            {
                blasts = 5;
                Renderable.Scale = new Vector2(0.9f, 0.9f);
                blastRadius = 40;
                explodeName = "Content/Effects/shotexplode2.txt";
            }
            if (shotLevel == 2)
            {
                blasts = 8;
                Renderable.Scale = new Vector2(1.2f, 1.2f);
                blastRadius = 50;
                explodeName = "Content/Effects/shotexplode2.txt";
            }

            renderable.Show();
            // Stores the bounding box relative to the shot by subtracting its current position.
            BBox = MoreMath.Translate(renderable.BoundingBox, new Vector3(-renderable.Position, 0));

            heatMark.Color = new Color(255, 255, 255, 0);
            highDamageEffect = GEffect.LoadEffectFromFile("Content/Effects/shotsmallbonus.txt", Game1.content);
            highDamageEffect.Hide();
            highDamageEffect.Stop();

            // The owner must have a PlayerMap entry with a slot named "Missile", because damage is
            // taken from that slot at this level.
            Slot weapon = Structure.PlayerMap[owner].FindSlotByName("Missile");
            Damage = weapon.GetAttack(shotLevel);

            overrideHighDamage = false;
        }

        public override void Update(float delta)
        {
            time += delta;
            heatMark.Show();
            heatMark.Size = renderable.Size * 2 + new Vector2(time * 2, 0);
            heatMark.Z = renderable.Z + 0.01f;
            heatMark.Origin = (renderable as Sprite).Origin;
            // Builds the heading from the previous frame's rotation, which the end of Update sets
            // from velocity.
            Vector2 dir = new Vector2((float)Math.Cos(renderable.Rotation), (float)Math.Sin(renderable.Rotation));

            // Groups as (velocity.Y > 0 && |dir.X| < 0.4) || overrideHighDamage, which means
            // moving downward with the heading within about 24 degrees of vertical.
            if (velocity.Y > 0 &&
                Math.Abs(dir.X) < 0.4f ||
                overrideHighDamage)
            {
                // Grows by 1.1 per second up to 3; starting from 0.7, the cap is reached after
                // about 2.1 s of diving.
                desiredTimeMod += delta * 1.1f;
                if (desiredTimeMod > 3)
                    desiredTimeMod = 3;

                highDamageEffect.Position = renderable.Position;
                highDamageEffect.Z = renderable.Z - 0.0001f;
                highDamageEffect.Show();
                highDamageEffect.Start();
                highDamageEffect.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);
                highDamageEffect.Scale = new Vector2(1 + shotLevel * 0.5f, 1 + shotLevel * 0.5f);
                renderable.Color = new Color(200,200,200,255);
                heatMark.Color = Color.Lerp(heatMark.Color, new Color(255, 225, 225, 200), delta);
            }

            if (blasts > 0)
            {
                Vector2 land;
                // Casts a quarter of blastRadius ahead of the shot: 7.5 units at level 0 and 12.5
                // units at level 2.
                if (Terrain.LinearCast(Position, Position + dir * blastRadius * 0.25f, out land))
                {
                    blasts--;

                    TerrainLandBlaster.AddDestruction(Position, blastRadius, blastRadius * 2, owner);
                    GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/buildprogress.txt", Game1.content);
                    
                    // Each hit lowers desiredTimeMod by 0.1, to a floor of 0.4, which works
                    // against the gain while diving.
                    desiredTimeMod -= 0.1f;
                    if (desiredTimeMod < 0.4f)
                        desiredTimeMod = 0.4f;

                    effect.Z = Terrain.BaseZ + 0.105f;
                    effect.Position = Position;
                    effect.Show();
                    effect.Start();
                    effect.Release();
                    effect.Rotation = (float)Math.Atan2(-velocity.Y, -velocity.X);
                    effect.Scale = new Vector2(3, 3);

                }
            }
            heatMark.Rotation = renderable.Rotation;
            // Sets the mark behind the shot by a fifth of the mark's own width.
            heatMark.Position = renderable.Position + dir * heatMark.Size.X * -0.2f;
            renderable.Color = new Color(255, 255, 255, 255);
            base.Update(delta);
            // Set after base.Update so the rotation follows the final velocity; the next frame
            // reads it as dir.
            renderable.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);
        }

        public override void Shutdown()
        {
            heatMark.Hide();
            highDamageEffect.Dispose();
            highDamageEffect = null;
            base.Shutdown();
        }

        public override void OnFirstCollision(GameObj obj)
        {
            base.OnFirstCollision(obj);
        }
        public override void Explode()
        {
            base.Explode();
        }
    }
}
