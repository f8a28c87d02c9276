/*
 * Draws a reticle, a stretched arrow and an action label that point from a given position to an
 * object chosen from objs, and lets the left stick change that choice. Update picks a new target
 * when none is held or the held one is deleted or equals ignore, then eases each sprite toward its
 * goal size and position. NearestTarget filters objs and passes each candidate to Consider, which
 * keeps the closest one through its ref arguments. Distances are measured from the current target,
 * so a target, seeded from the player's HQ, must exist before any search can succeed.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
namespace Fly
{
    internal class BuildingTargetUI
    {
        /// <summary>
        /// Reticle that slides onto the target's centre; Shutdown sets it to null, so Update must
        /// not run after Shutdown.
        /// </summary>
        Sprite targeter;
        public GameObj target;
        public Color Color = new Color(100, 255, 100, 125);

        TextSprite actionLabel;
        Sprite line;
        Sprite arrowTip;
        /// <summary>
        /// Must be assigned before the first Update; TerritoryMarker objects, the ignore object and
        /// deleted objects are never chosen from it.
        /// </summary>
        public List<GameObj> objs ;
        bool visible;
        public GameObj ignore;
        public string Label = "Repair";
        /// <summary>
        /// Visible time accumulated so far; it drives the sine pulse of the reticle and the label.
        /// </summary>
        float totalTime = 0;
        public BuildingTargetUI()
        {
            targeter = new Sprite("circleaim2");
            line = new Sprite("MiscArt/arrowuifill");
            arrowTip = new Sprite("arrowdir3");

            actionLabel = new TextSprite();
            actionLabel.SetFont("SoupOfJustice50", Game1.content);
            actionLabel.Color = Color.White;
            actionLabel.DropShadowColor = Color.Black;
            actionLabel.DropShadowDist = 1;
        }
        public bool Visible
        {
            set { visible = value; }
            get { return visible; }
        }

        public void Update(float delta, Vector2 pos, Player p)
        {
            if (target == null)
            {
                // HQ serves only as the reference point, because Consider measures from target and
                // returns early when it is null.
                target = p.HQ;
                target = NearestTarget(pos, Vector2.Zero);
            }
            // Groups as (target != null && target.Delete) || target == ignore, so a null target
            // with a null ignore also starts a new search.
            if (target != null && target.Delete || target == ignore)
            {
                target = NearestTarget(pos, Vector2.Zero);
            }
            if (visible)
            {
                totalTime += delta;
                targeter.Show();
                targeter.Z = Terrain.BaseZ - 0.1f;
                targeter.Alpha = 255;
                if (target != null)
                {
                    targeter.Position = Vector2.Lerp(targeter.Position, target.Renderable.Center, delta * 10);
                }

                actionLabel.Origin = new Vector2(0.5f, 0.5f);
                actionLabel.Z = Terrain.BaseZ + 0.01f;
                actionLabel.Show();
                actionLabel.Text = Label;

                float pulseSpeed = 10;
                float pulseMag = 0.25f;
                // pulse swings between 0.20 and 0.30, so the reticle eases toward a scale of 0.95
                // to 1.05 and the label scale swings between 0.70 and 0.80.
                float pulse = (float)Math.Sin(totalTime * pulseSpeed) * 0.05f + pulseMag;
                // Reuses the line's tint from an earlier frame that had a target.
                targeter.Color = line.Color;
                targeter.Scale = Vector2.Lerp(targeter.Scale, new Vector2(0.75f + pulse), delta * 10);

                if (target != null)
                {
                    float wiggleDist = 50;

                    Vector2 dir = (target.Center - (pos));
                    float dist = dir.Length();
                    dir /= dist;

                    // Shortens the shaft by 50, and the clamp keeps it at least 50. Example: a
                    // target 300 away gives 250, and once the tip has grown to 96 the line eases
                    // toward 250 - (96 + 50) = 104, starting 50 units out from pos.
                    dist -= 100 - wiggleDist;
                    dist = MoreMath.Clamp(dist, wiggleDist, float.MaxValue);

                    line.Color = Color;
                    line.Origin = new Vector2(0.5f, 1.0f);

                    // Adds a quarter turn so that the sprite's vertical axis, anchored at its
                    // bottom centre, lies along dir.
                    float angle = (float)Math.Atan2(dir.Y, dir.X) + MoreMath.PI*0.5f;
                    line.Rotation = angle;
                    line.Position = pos + dir * wiggleDist;
                    line.Size = Vector2.Lerp(line.Size, new Vector2(52, dist - (arrowTip.Size.Y+ wiggleDist)), delta * 10);
                    line.Z = Terrain.BaseZ + 0.001f;
                    line.Show();

                    dir.Normalize();
                    actionLabel.Scale = new Vector2(0.5f + pulse);
                    actionLabel.Position = target.Renderable.Center;
                    // Places the tip at the far end of the shaft with the same rotation and
                    // bottom-centre origin, so it continues the line.
                    arrowTip.Position = line.Position + dir * line.Size.Y;
                    arrowTip.Size = Vector2.Lerp(arrowTip.Size, new Vector2(96), delta * 10);
                    arrowTip.Rotation = line.Rotation;
                    arrowTip.Color = line.Color;
                    arrowTip.Z = line.Z + 0.00001f;
                    arrowTip.Origin = new Vector2(0.5f, 1.0f);
                    arrowTip.Show();

                    DebugDraw.DrawBox(arrowTip.BoundingBox, Color.White);
                }
            }
            else
            {
                actionLabel.Hide();
                // Zeroes the sizes instead of hiding the sprites, so the Lerps grow the arrow back
                // from nothing when it is shown again.
                targeter.Size = Vector2.Zero;
                line.Size = Vector2.Zero;
                arrowTip.Size = Vector2.Zero;
            }
        }

        public void Shutdown()
        {
            arrowTip.Hide();
            targeter.Hide();
            targeter = null;
            actionLabel.Hide();
            line.Hide();
        }

        internal void handleButtonDown(Buttons button, Player p)
        {
            if (button == Buttons.LeftThumbstickDown || button == Buttons.LeftThumbstickLeft || button == Buttons.LeftThumbstickRight || button == Buttons.LeftThumbstickUp)
            {
                Vector2 stick = Game1.input.GetLeftStickDir(p.InputDevice);
                // Inverts the stick's Y so that pushing up points toward smaller world Y.
                stick.Y *= -1;
                if (target == null)
                {
                    target = p.HQ;
                }
                // Searches outward from the current target in the stick direction; a null result
                // keeps the current target.
                GameObj temp = NearestTarget(target.Position, stick);
                if (temp != null) 
                    target = temp;
            }
        }

        private void Consider(GameObj obj, Vector2 p, Vector2 dir, ref float minDist, ref GameObj temp)
        {
            if (target == null)
            {
                return;
            }
            Vector2 toObj = obj.Position - target.Position;
            toObj.Normalize();
            // A dot product above 0.5 admits objects within about 60 degrees of dir; a zero dir
            // admits every object, including the current target at distance 0 if it is in objs.
            if (Vector2.Dot(toObj, dir) > 0.5f ||
                dir == Vector2.Zero)
            {
                float dist = Vector2.Distance(obj.Position, target.Position);
                if (dist < minDist)
                {
                    minDist = dist;
                    temp = obj;
                }
            }
        }

        private GameObj NearestTarget(Vector2 p, Vector2 dir)
        {
            // Only a nonzero dir is normalized; a zero dir stays zero, which tells Consider to
            // apply no direction filter.
            if (dir.LengthSquared() > 0)
            {
                dir.Normalize();
            }
            GameObj temp = null;
            float minDist = float.MaxValue;

            for (int i = 0; i < objs.Count; i++)
            {
                if (!(objs[i] is TerritoryMarker) && objs[i] != ignore && !objs[i].Delete)
                {
                    Consider(objs[i], p, dir, ref minDist, ref temp);
                }
            }
            return temp;
        }
    }
}
