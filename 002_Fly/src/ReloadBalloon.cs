/*
 * Implements a floating structure that reports itself as a territory marker, bobs up and down and
 * flaps two wing sprites. Each frame it gives its owner's other eligible structures within
 * territory radius a cooldown buff and draws a line sprite to up to 20 of them. SetPlayerID
 * chooses blue textures for player 0 and default ones otherwise. Update runs base logic first,
 * then adjusts the sprite, wings and buff lines. Shutdown hides the wings and every line.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fly
{
    class ReloadBalloon : Structure
    {
        Sprite wingL;
        Sprite wingR;
        public override bool IsType(int type)
        {
            // This type check is separate from the C# "is TerritoryMarker" test in Update, so the
            // balloon is still not excluded there by this override.
            if (type == CannonObjType.TerritoryMarker)
            {
                return true;
            }
            return base.IsType(type);
        }
        /// <summary>
        /// At most 20 lines can be drawn; affected structures in range beyond 20 still get the buff
        /// but no line.
        /// </summary>
        Sprite[] affectLines = new Sprite[20];
        public ReloadBalloon(Slot defSlot)
            : base(defSlot)
        {
            renderable = new Sprite("Buildings/ReloadTower/clock");
            renderable.Show();

            wingL = new Sprite();
            wingL.Show();
            wingR = new Sprite();
            wingR.Show();
            // The balloon is not destroyed on overlap, ignores gravity and cannot be selected; its
            // collision box is 80% of the sprite's.
            destroyOnOverlap = false;
            DoGravity = false;
            Selectable = false;
            BBox = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.8f, 0.8f, 1));

            for (int i = 0; i < affectLines.Length; i++)
            {
                affectLines[i] = new Sprite("worldsectionflat");
            }
        }

        public override void SetPlayerID(int p)
        {
            // Player 0 gets the blue textures; every other player ID gets the default set.
            if (p == 0)
            {
                (renderable as Sprite).SetTexture("Buildings/ReloadTower/clock_blue");
                wingL.SetTexture("Buildings/ReloadTower/wing_l_bars_blue");
                wingR.SetTexture("Buildings/ReloadTower/wing_r_bars_blue");
            }
            else
            {
                (renderable as Sprite).SetTexture("Buildings/ReloadTower/clock");
                wingL.SetTexture("Buildings/ReloadTower/wing_l_bars");
                wingR.SetTexture("Buildings/ReloadTower/wing_r_bars");
            }
            base.SetPlayerID(p);
        }

        public override void OnFirstUpdate()
        {
            // Restores the position from before base.OnFirstUpdate, undoing any move that base
            // makes there.
            Vector2 p = Position;
            base.OnFirstUpdate();
            Position = p;
        }

        public override void Update(float delta)
        {
            // Set before base.Update on every frame, so the base logic always sees 0.8.
            finalScale = new Vector2(0.8f);

            base.Update(delta);
            // Adds a bob of up to ±0.2 units after base positioning, driven by totalTime.
            Renderable.Position += new Vector2(0, (float)Math.Sin(totalTime * 2.5f) * 0.2f);
            Renderable.Z = Terrain.BaseZ - 0.2f;

            wingL.Position = renderable.Center;
            // Origin X of 1 on the left wing and 0 on the right makes each wing pivot on the edge
            // next to the body.
            wingL.Origin = new Vector2(1f, 0.65f);
                wingL.Visible = renderable.ShouldRender();
                wingL.Z = renderable.Z - 0.00001f;
                // The wings flap in mirror phase: the left angle swings between -0.83 and -0.17
                // radians, the right between 0.17 and 0.83.
                wingL.Rotation = (float)Math.Sin(-totalTime * 5) * 0.33f - 0.5f;
            wingR.Position = renderable.Center;
            wingR.Origin = new Vector2(0, 0.65f);
                wingR.Visible = renderable.ShouldRender();
                wingR.Z = renderable.Z - 0.00001f;
                wingR.Rotation = (float)Math.Sin(totalTime * 5) * 0.33f + 0.5f;

            List<GameObj> structs = GetPlayer().Structures;
            int lineIndex = 0;
            for (int i = 0; i < structs.Count; i++)
            {
                // Squared distances avoid a square root. Gold mines, headquarters, territory
                // markers, other balloons and the balloon itself are excluded.
                if (Vector2.DistanceSquared(structs[i].Position, renderable.Center) < territory.Radius * territory.Radius && !(structs[i] is GoldMine) && !(structs[i] is Headquarters) && !(structs[i] is TerritoryMarker) && !(structs[i] is ReloadBalloon) && structs[i] != this)
                {
                    (structs[i] as Structure).buffs.TryAddBuff(-DefinitionSlot.GetAttack(level) / 100f, Buff.Type.Cooldown, Buff.Owner.ReloadBalloon, -1, this);
                    if (lineIndex >= affectLines.Length) continue;
                    affectLines[lineIndex].Position = renderable.Position;
                    affectLines[lineIndex].Origin = new Vector2(0.5f, 1f);
                    affectLines[lineIndex].Show();
                    // Each line has width 16 and length equal to the distance, anchored at its
                    // bottom centre. Adding π/2 to the angle turns the sprite's vertical axis
                    // toward the structure.
                    Vector2 dir = structs[i].Position - renderable.Position;
                    float d = dir.Length();
                    affectLines[lineIndex].Size = new Vector2(16, d);
                    affectLines[lineIndex].Rotation = (float)Math.Atan2(dir.Y, dir.X) + MoreMath.PI * 0.5f;
                    affectLines[lineIndex].Z = renderable.Z - 0.0001f;
                    lineIndex++;
                }
            }
            // Lines beyond those used this frame are hidden, so a structure that leaves range
            // loses its line at once.
            for (int i = lineIndex; i < affectLines.Length; i++)
            {
                affectLines[i].Hide();
            }
            // Repeats on every Update in which life is at or below zero.
            if (life <= 0)
            {
                DebrisManager.AddDebris(wingL, Vector2.Zero);
                DebrisManager.AddDebris(wingR, Vector2.Zero);
            }
            // The foundation is hidden every frame, after base.Update.
            foundation.Hide();
        }

        public override void Shutdown()
        {
            wingR.Hide();
            wingL.Hide();
            // Hides all 20 lines, whether or not they were shown.
            for (int i = 0; i < affectLines.Length; i++)
            {
                affectLines[i].Hide();
            }
            base.Shutdown();
        }
    }
}
