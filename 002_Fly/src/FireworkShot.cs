/*
 * A harmless decorative projectile: a diamond sprite in the owner's color that pops into a
 * firework after a random delay. Init sets zero damage and radius, picks the pop delay and one of
 * two firework effect files. Update counts down while the shot is firing and then calls Explode,
 * which runs once, marks the shot for deletion, and spawns a colored effect with a sound.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class FireworkShot : Shot
    {
        float timeToPop;
        public FireworkShot() : base()
        {
            renderable = new Sprite("Effects/graphics/diamond");
        }

        public override void Init()
        {
            base.Init();
            // Init runs after base.Init; the box is shifted by -Position so it is stored relative
            // to the shot.
            renderable.Z = Terrain.BaseZ + 0.019f;
            renderable.Size = new Vector2(50, 30);
            renderable.Color = Structure.PlayerMap[owner].Color;
            renderable.Show();
            BBox = MoreMath.Translate(renderable.BoundingBox,
                  new Microsoft.Xna.Framework.Vector3(-Position, 0));
            // NextDouble is in [0,1), so the shot pops 0.3 up to just under 1.3 seconds after
            // Init.
            timeToPop = (float)Game1.Rand.NextDouble() * 1.0f + 0.3f;

            
            // Next() is non-negative, so this gives 0 or 1 and the file becomes fireworks1 or
            // fireworks2.
            int explodeIndex = Game1.Rand.Next() % 2;
            explodeName = "Content/Effects/fireworks" + (explodeIndex + 1).ToString() + ".txt";
            
            desiredTimeMod = 2.0f;
            // No damage and no blast radius, so the shot is only a visual.
            damage = 0.0f;
            blastRadius = 0;
        }

        public override void Update(float delta)
        {
            timeToPop -= delta;

            // The timer keeps running down, but Explode is only triggered while the shot is still
            // Firing.
            if (timeToPop < 0 && ShotState == State.Firing)
            {
                Explode();
            }

            base.Update(delta);
            // Set after base.Update, so the sprite faces the updated velocity.
            renderable.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
        /// <summary>
        /// The base collision handling is not run, so hitting objects does not pop the shot.
        /// </summary>
        public override void OnFirstCollision(GameObj obj)
        {
        }
        public override void Explode()
        {
            // The exploded flag lets only the first call spawn the effect and sound.
            if (exploded == false)
            {
                Delete = true;
                exploded = true;
                GEffect effect = GEffect.LoadEffectFromFile(explodeName, Game1.content);
                effect.Z = Terrain.BaseZ + 0.2f;
                effect.Position = Position;
                effect.Show();
                effect.Start();
                effect.Scale = new Vector2(Game1.RandMinMax(1, 3));
                float l = Game1.RandMinMax(0, 1);
                // Owner 0 gets red through white and owner 1 gets light blue through white, with l
                // as the random mix; other owners keep the effect's own color.
                if(owner == 0) 
                    effect.Color = Color.Lerp(Color.Red, Color.White, l);
                 if(owner == 1) 
                    effect.Color = Color.Lerp(Color.LightBlue, Color.White, l);
                
                effect.Release();
                // Points the burst opposite the direction of travel.
                effect.Rotation = (float)Math.Atan2(-velocity.Y, -velocity.X);
                float scale = 1.0f;
                // With Init's zero radius the scale stays 1; a radius of 50 would give 50/50*1.5 =
                // 1.5.
                if (blastRadius > 0)
                {
                    scale = 0.0f + blastRadius / 50.0f * 1.5f;
                }
                effect.Scale = new Vector2(scale, scale);
                SoundMgr.PlaySound("Sound/shothit", 0.9f, Game1.RandMinMax(-0.5f, 0.5f));
           }
        }
    }
}
