/*
 * Keeps one turret barrel attached to a structure and fires it at the opposing player's commander.
 * Refresh replaces any earlier barrel with a new one coloured for the player and registers it with
 * GOUpdater. Update must then run each frame with the owner. It pins the barrel at an offset,
 * turns it toward the commander while the commander is in range and the barrel's path is clear,
 * and fires on a timer. Dispose marks the barrel for deletion.
 */
using Microsoft.Xna.Framework;
using System;

namespace Fly
{
    class AACannon
    {
        Cannon cannon;
        public void Refresh(int p, Structure owner)
        {
            // Flagging the old barrel for deletion before creating a new one leaves a single live
            // barrel per AACannon.
            if (cannon != null)
                cannon.Delete = true;
            // Player 1 gets blue barrel textures, and any other value of p gets red.
            string clr = "red";
            if (p == 1)
            {
                clr = "blue";
            }
            string cannonTexture = "Buildings/CannonTower/Upgrade0/barel";
            cannon = new Cannon(p,
                cannonTexture + "1_" + clr,
                cannonTexture + "2_" + clr,
                cannonTexture + "3_" + clr);

            cannon.Z = owner.Renderable.Z - 0.001f;
            cannon.ownerStructure = owner;
            GOUpdater.Add(cannon);
        }
        /// <summary>
        /// Counts down by delta each Update. A shot is allowed once it drops below zero, and firing
        /// resets it to ShootInterval seconds.
        /// </summary>
        float shootTimer;
        public float ShootInterval = 1;
        bool switchScan;
        public void Update(float delta, Structure owner, Vector2 offset, float searchRadius)
        {
            if (cannon == null)
            {
                return;
            }
            cannon.Position = owner.Position + offset;
            cannon.Z = owner.Renderable.Z - 0.001f;
            cannon.baseScale = new Vector2(1f, 0.75f);

            this.shootTimer -= delta;

            // Maps 0 to 1 and 1 to 0.
            int enemy = (owner.PlayerID + 1) % 2;
            Commander commander = Structure.PlayerMap[enemy].commander;

            if (Vector2.DistanceSquared(commander.Position, owner.Position) < searchRadius * searchRadius)
            {
                Vector2 dir = commander.Position - cannon.Position;
                dir.Normalize();
                Vector2 end = new Vector2();
                // Casts along the aim direction for three quarters of the barrel width. The barrel
                // aims and fires only when this cast hits no terrain.
                if (Terrain.LinearCastAccurate(cannon.Position, cannon.Position + dir * cannon.Renderable.Size.X * 0.75f, out end) == false)
                {
                    float desiredAngle = (float)Math.Atan2(dir.Y, dir.X);
                    // Eases toward the target angle by delta*4 of the gap. At delta 0.016 that
                    // closes about 6% of the remaining angle per frame.
                    cannon.FireAngle = MoreMath.Lerp(cannon.FireAngle, desiredAngle, delta * 4);
                    // A shot fires once the wrapped angle difference is under 1 radian (about 57
                    // degrees), so the barrel need not be fully lined up.
                    if (shootTimer < 0 && Math.Abs(MathHelper.WrapAngle(cannon.FireAngle - desiredAngle)) < 1f)
                    {
                        var shot = cannon.Fire(0.97f, Structure.Key.SapperShot);
                        shot.trailName = "Content/Effects/smallshottrail.txt";
                        shootTimer = ShootInterval;
                    }
                }
            }
        }


        public void Dispose()
        {
            if (cannon != null)
                cannon.Delete = true;
        }
    }
}
