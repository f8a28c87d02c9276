/*
 * Shows floating damage numbers from a reusable pool of text sprites. Activate takes the first
 * idle marker, or adds a new one when all are busy. It colors and sizes the number by the damage
 * and launches it with a random sideways push and an upward push. Update must be called every
 * frame: it moves each visible marker under a constant downward pull, shrinks it in its last half
 * second and frees it for reuse when its life runs out. Markers are never removed from the pool,
 * so the list grows to the most numbers shown at once.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fly
{
    class DamageMarkerUI
    {
        /// <summary>
        /// A pooled damage number. inUse marks it as taken until its life expires.
        /// </summary>
        class Marker
        {
            public TextSprite spr;
            public bool inUse = false;
            public Vector2 velocity = Vector2.Zero;
            float life = 0f;
            public Marker()
            {
                spr = new TextSprite();
                spr.SetFont("SoupOfJustice50", Game1.content);
                // New markers start at zero scale, so nothing shows until Activate sets a scale.
                spr.Scale = Vector2.Zero;
            }

            public void Activate(int actualDamage, float maxLife, Vector2 initPos)
            {
                spr.Color = new Color(255, 255, 50, 255);
                spr.Scale = new Vector2(.8f);

                // The thresholds stack, so later checks override earlier ones. For example, 20
                // damage first turns orange at 0.9 and then red at 1.0, while 30 damage ends at
                // dark red and 1.2.
                if (actualDamage > 8)
                {
                    spr.Color = new Color(255, 155, 50);
                    spr.Scale = new Vector2(.9f);
                }
                if (actualDamage > 16)
                {
                    spr.Color = new Color(255, 50, 50);
                    spr.Scale = new Vector2(1f);
                }
                if (actualDamage > 25)
                {
                    spr.Color = new Color(200, 0, 0);
                    spr.Scale = new Vector2(1.2f);
                }

                spr.Show();
                spr.Text = actualDamage.ToString();
                // Positive y is downward here, since Update adds gravity of +200 to y. With a
                // factor of 1, 10 damage gives -50 + 10 = -40, and 40 damage gives only -10.
                // Larger hits therefore rise less, and the sideways spread grows with the damage.
                velocity = new Vector2(Game1.RandMinMax(-5, 5) * actualDamage * 0.5f, -50 + Game1.RandMinMax(1.0f, 1.25f) * actualDamage);
                spr.Position = initPos;
                inUse = true;
                // The life is a fixed 1.15 seconds.
                life = 1.15f;
            }

            public void Update(float delta)
            {
                if (spr.Visible)
                {
                    life -= delta;
                    // During the last half second, the scale moves 4*delta of the way toward zero
                    // on each frame.
                    if (life < 0.5f)
                    {
                        spr.Scale = Vector2.Lerp(spr.Scale, Vector2.Zero, delta * 4);
                    }
                    // Once life goes below zero, the marker is hidden and marked free. The pool
                    // then reuses it, and Update skips it while it stays hidden.
                    if (life < 0)
                    {
                        inUse = false;
                        spr.Hide();
                    }
                    spr.DropShadowDist = 1;
                    spr.Z = Terrain.BaseZ + 0.19f;
                    spr.Origin = new Vector2(0.5f);
                    // Gravity of 200 units per second squared is added to the velocity before the
                    // move.
                    velocity += new Vector2(0, 200)*delta;
                    spr.Position += velocity * delta;

                }
            }

        }
        static List<Marker> dmgMarkers = new List<Marker>();

        public static void Update(float delta)
        {
            // Every pooled marker is visited, but idle ones do nothing because they are hidden.
            for (int i = 0; i < dmgMarkers.Count; i++)
            {
                dmgMarkers[i].Update(delta);
            }
        }

        public static void Activate(int actualDamage, float maxLife, Vector2 initPos)
        {
            Marker currentMarker = null;
            // Searches in list order, so the earliest idle marker is reused first.
            for (int i = 0; i < dmgMarkers.Count; i++)
            {
                if (!dmgMarkers[i].inUse)
                {
                    currentMarker = dmgMarkers[i];
                    break;
                }
            }

            if (currentMarker == null)
            {
                currentMarker = new Marker();
                dmgMarkers.Add(currentMarker);
            }
            
            currentMarker.Activate(actualDamage, maxLife, initPos);
        }
    }
}
