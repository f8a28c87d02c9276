/*
 * An aiming indicator for a rope, drawn from a position toward an endpoint. A dim bar runs to the
 * current range, a faint thin bar covers what is left of the maximum range, and an arrow marks the
 * current reach. Each Update derives dir and CurrRange from the stored endpoint and pulls the
 * endpoint back if it lies beyond Range. When not Visible, the sprites fade out instead of being
 * laid out. Shutdown hides and drops all three sprites, so the object cannot be updated afterward.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class RopeUI
    {
        Sprite ropeDirMarker; //36 pixels per thingie
        Sprite ropeDirFullMarker; //36 pixels per thingie
        Sprite currRangeMarker;
        public float CurrRange = 0;
        public float Range = 350;
        public Vector2 dir = new Vector2(0, -1);
        /// <summary>
        /// World-space target point; dir and CurrRange are worked out from it in each Update.
        /// </summary>
        Vector2 endpoint;

        public bool Visible = true;
        public RopeUI()
        {
            currRangeMarker = new Sprite("arrowdir3");
            currRangeMarker.Origin = new Vector2(0.5f, 0.5f);
            currRangeMarker.Show();

            ropeDirMarker = new Sprite("worldsectionflat");
            ropeDirFullMarker = new Sprite("whitepixel");
        }
        public void Update(Vector2 pos, float delta, bool ready)
        {
            // render rope dir
            ropeDirMarker.Z = Terrain.BaseZ + 0.2f;
            ropeDirMarker.Position = pos;
            ropeDirFullMarker.Z = ropeDirMarker.Z + 0.001f;
            currRangeMarker.Z = ropeDirMarker.Z + 0.002f;

            if (Visible)
            {
                // A quarter turn is added because the bars extend along their vertical axis; dir
                // (0,-1) gives -π/2+π/2 = 0, so an upward aim needs no rotation.
                float rot = (float)Math.Atan2(dir.Y, dir.X) + MoreMath.PI * 0.5f;
                // Alpha 155 when ready, 95 when not.
                byte s = 255 - 100;
                if (!ready) s = 255 - 160;
                ropeDirMarker.Show();
                // Shortened by half the arrow's width, so the bar stops at the arrow's edge.
                ropeDirMarker.Size = new Vector2(15, CurrRange - currRangeMarker.Size.X * 0.5f);
                ropeDirMarker.Origin = new Vector2(0.5f, 1);
                ropeDirMarker.Rotation = rot;
                ropeDirMarker.SpriteEffects = SpriteEffects.FlipVertically;
                ropeDirMarker.Alpha = s;

                ropeDirFullMarker.Show();
                // The thin bar starts at the current reach and covers the remaining Range -
                // CurrRange.
                ropeDirFullMarker.Size = new Vector2(5, Range - CurrRange);
                ropeDirFullMarker.Origin = new Vector2(0.5f, 1);
                ropeDirFullMarker.Rotation = ropeDirMarker.Rotation;
                ropeDirFullMarker.Position = pos + dir * CurrRange;
                ropeDirFullMarker.Alpha = (byte)40;

                // Eases toward its target by 50×delta per frame, about 0.83 at 60 fps; the size
                // eases toward 45 at 5×delta.
                currRangeMarker.Position = Vector2.Lerp(currRangeMarker.Position, pos + dir * CurrRange, delta * 50);
                currRangeMarker.Size = Vector2.Lerp(currRangeMarker.Size, new Vector2(45), delta * 5);
                currRangeMarker.Alpha = s;
                
                currRangeMarker.Rotation = rot;
            }
            else
            {
                // Each frame moves the alpha part of the way toward zero, and the byte cast drops
                // the fraction.
                currRangeMarker.Alpha = (byte)MoreMath.Lerp(currRangeMarker.Alpha, 0, delta * 5);
                ropeDirMarker.Alpha = (byte)MoreMath.Lerp(ropeDirMarker.Alpha, 0, delta * 5);
                ropeDirFullMarker.Alpha = (byte)MoreMath.Lerp(ropeDirMarker.Alpha, 0, delta * 5);
            }

            Vector2 diff = endpoint - pos;
            CurrRange = diff.Length();
            diff = diff / CurrRange;
            // With Range 350 and pos (0,0), an endpoint at (0,-500) moves to (0,-350); CurrRange
            // still reads 500 this frame and 350 on the next.
            if (Vector2.DistanceSquared(endpoint, pos) > Range * Range)
            {
                endpoint = pos + diff * Range;
            }
            dir = diff;
            DebugDraw.DrawCircle(endpoint, 5, Color.White);
        }

        public void ProcessInput(PlayerIndex i, float lastDelta)
        {
        }
        /// <summary>
        /// The sprites are nulled, so neither Update nor Shutdown can run on this object afterward.
        /// </summary>
        public void Shutdown()
        {
            currRangeMarker.Hide();
            currRangeMarker = null;
            ropeDirMarker.Hide();
            ropeDirMarker = null;
            ropeDirFullMarker.Hide();
            ropeDirFullMarker = null;
        }
    }
}
