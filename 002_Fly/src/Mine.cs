/*
 * A land mine structure that damages enemies near it and removes itself when triggered. Each frame
 * it refits its box to the sprite, gathers units within 0.75 of its width of its center, and hits
 * every living, non-worker enemy unit for 100. A visible enemy commander touching it is knocked
 * toward its own start position and loses life equal to the "Lay Mine" slot's attack. PlayEffect
 * plays the blast and sound and sets Delete, so any trigger ends the mine.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class Mine : Structure
    {
        /// <summary>
        /// Reused buffer: filled by the region query each frame and emptied afterward.
        /// </summary>
        List<GameObj> objs = new List<GameObj>(20);
        public Mine(Slot definitionSlot)
            : base(definitionSlot)
        {
            renderable = new Sprite();
            Sprite sprite = (renderable as Sprite);
            sprite.Origin = new Vector2(0.5f, 0.5f);
            sprite.SetTexture("Buildings/LandMine/landmine_red");

            // Final scale is 0.45/0.65, about 0.69.
            float scaleFudge = 0.65f;
            float unfudge = 1.0f / scaleFudge;
            sprite.Scale = new Vector2(unfudge * 0.45f);
            sprite.Show();
            Selectable = false;
            BBox = sprite.BoundingBox;
            // The attack value used against commanders comes from this slot.
            slot = PlayerMap[playerID].FindSlotByName("Lay Mine");
            destroyOnOverlap = false;
        }
        /// <summary>
        /// Only players 0 and 1 switch texture, to red and blue; any other player keeps the current
        /// texture.
        /// </summary>
        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            Sprite sprite = (renderable as Sprite);
            if (p == 0) sprite.SetTexture("Buildings/LandMine/landmine_red");
            if (p == 1) sprite.SetTexture("Buildings/LandMine/landmine_blue");
        }
        /// <summary>
        /// Besides the effect and sounds, this sets Delete, so every trigger removes the mine.
        /// </summary>
        private void PlayEffect()
        {
            GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/shotexplode2.txt", Game1.content);
            effect.Z = Terrain.BaseZ + 0.2f;
            effect.Position = renderable.Center;
            effect.Show();
            effect.Start();
            effect.Release();
            SoundMgr.PlaySound("Sound/shothit", 0.9f, Game1.RandMinMax(-0.5f, 0.5f));
            SoundMgr.PlaySound("Sound/replaceImpact", 0.2f, Game1.RandMinMax(-1.0f, -0.25f));
            Delete = true;
        }
        public override void Update(float delta)
        {
            float scaleFudge = 0.65f;
            float unfudge = 1.0f / scaleFudge;
            Sprite sprite = (renderable as Sprite);
            // Rebuilt every frame around the origin from the current sprite size; e.g. size 100×60
            // gives corners (-50,-30) and (50,30).
            BBox = new BoundingBox(new Vector3(-sprite.Size.X * 0.5f, -sprite.Size.Y * 0.5f, 0),
                new Vector3(sprite.Size.X * 0.5f, sprite.Size.Y * 0.5f, 0));
            // The search radius is 0.75 of the sprite width, e.g. 75 for a 100-wide sprite.
            GOUpdater.GetGameObjsInRegion(Renderable.Center, renderable.Size.X * 0.75f,
                CannonObjType.Unit, ref objs);

            // The loop keeps going after a hit, so every qualifying unit in range takes damage in
            // the same frame.
            for (int i = 0; i < objs.Count; i++)
            {
                Unit u = objs[i] as Unit;
                // Workers and units of the mine owner never trigger it, and only units in the
                // Alive state count.
                if (u.owner != playerID && u.unitState == Unit.UnitState.Alive && !u.IsType(CannonObjType.Worker))
                {
                    u.TakeDamage(100, playerID);
                    PlayEffect();
                }
            }
            // Emptied after use so no unit carries into the next frame's check.
            objs.Clear();


            base.Update(delta);
        }

        /// <summary>
        /// Reports success without doing anything else.
        /// </summary>
        public override bool TryActivateActiveSlot()
        {
            return true;
        }
        public override void Shutdown()
        {
            base.Shutdown();
        }
        public override void OnFirstCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Commander))
            {
                Commander s = obj as Commander;
                if (playerID != s.playerID && s.Renderable.Visible)
                {
                    PlayEffect();
                    // Knockback example: start (0,0), commander at (300,0) gives direction (-1,0),
                    // then (-1,-4) after the upward bias, then (-200,-800) after scaling.
                    Vector2 toStart = PlayerMap[s.playerID].StartPosition - s.Position;
                    toStart.Normalize();
                    s.shotVel = toStart;
                    s.shotVel.Y -= 4;
                    s.shotVel *= 200;
                    s.Life -= slot.GetAttack(level);
                }
            }
            // The base handling runs for every collision, including ones that did not trigger the
            // mine.
            base.OnFirstCollision(obj);
        }
    }
}
