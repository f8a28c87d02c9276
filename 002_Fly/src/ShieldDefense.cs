/*
 * Turns a shield tower toward incoming enemy shots and raises the shield when it is down or a shot
 * is outside its arc. Each threatening shot also raises activatePriority, so busy shields win the
 * choice of which behavior to run. Update decides when the next activation should upgrade instead
 * of only firing. Activate carries out that upgrade and counts each activation toward the upgrade
 * rule.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;


namespace Fly
{
    class ShieldDefense : Behavior
    {
        /// <summary>
        /// Seconds accumulated across all updates; it is never reset here.
        /// </summary>
        private float interval = 0;
        /// <summary>
        /// Number of activations since the last upgrade request triggered by the count rule.
        /// </summary>
        private int readjustedInInterval = 0;
        private bool wantUpgradeOnActivate = false;
        /// <summary>
        /// Shot position last recorded while it was more than 100 units away; closer shots reuse
        /// it.
        /// </summary>
        private Vector2 lastShotPos;

        public ShieldDefense(Structure s)
            : base(s)
        {
        }

        public override void Update(float delta)
        {
            if (structure.IsReady)
            {
                ShieldTower shieldTower = structure as ShieldTower;

                if (!shieldTower.shield.IsActive())
                {
                    ReadyToActivate = true;
                }

                List<GameObj> shots = GOUpdater.GetAllObjsByType(CannonObjType.Shot);
                for (int i = 0; i < shots.Count; i++)
                {
                    Shot shot = shots[i] as Shot;
                    if (shot.Owner != player.ID)
                    {
                        float bufferForRange = 350;
                        // Shots up to 350 units beyond the shield's range are already watched,
                        // which leaves time to turn the shield.
                        float range = shieldTower.GetRange() + bufferForRange;
                        float distSquared = Vector2.DistanceSquared(shieldTower.Renderable.Center, shot.Position);
                        if (distSquared < range * range)
                        {
                            // 10000 is 100 squared: a shot within 100 units of the tower does not
                            // update lastShotPos.
                            if (distSquared > 10000)
                            {
                                lastShotPos = shot.Center;
                            }

                            Vector2 dirFromShield = lastShotPos - shieldTower.shield.Renderable.Center;
                            dirFromShield.Normalize();

                            Vector2 dir = shot.Velocity;
                            dir.Normalize();

                            // The dot product compares the shot's heading with the direction from
                            // the shield to the shot; a shot moving straight away scores near 1
                            // and is ignored, while a shot moving toward the shield scores
                            // negative.
                            if (Vector2.Dot(dirFromShield, dir) < 0.7f)
                            {
                                DebugDraw.DrawLine(lastShotPos, structure.Position, Color.Red);

                                // With no owning structure known, the enemy is assumed to lie in
                                // the -X direction.
                                Vector2 toEnemyPoint = new Vector2(-1, 0);
                                if (shot.ownerStructure != null)
                                {
                                    toEnemyPoint = shot.ownerStructure.Position - structure.Position;
                                    toEnemyPoint.Normalize();
                                }

                                float dotE = Vector2.Dot(dirFromShield, toEnemyPoint);
                                // The shield is turned only when the shot lies at least roughly on
                                // the enemy's side (dot above 0.2).
                                if (dotE > 0.2f)
                                {
                                    shieldTower.shieldDir = dirFromShield;
                                }
                                // Added once per threatening shot per frame, so two such shots
                                // raise the priority twice as fast.
                                activatePriority += delta;
                                if (!shieldTower.shield.IsActive() || !shieldTower.shield.WithinArc(shot.Position))
                                {
                                    ReadyToActivate = true;
                                }
                            }
                        }
                    }
                }
            }

            if (!structure.IsReady && !(structure as ShieldTower).shield.IsActive() && !structure.UpgradesComplete())
            {
                wantUpgradeOnActivate = true;
            }

            interval += delta;
            // 0.3 * 10 is 3 seconds; because interval is never reset, after the first 3 seconds an
            // upgrade is requested each time three activations have been counted.
            if (interval > 0.3f * 10 && readjustedInInterval >= 3)
            {
                wantUpgradeOnActivate = true;
                readjustedInInterval = 0;
            }

            base.Update(delta);
        }

        public override void Activate()
        {
            if (wantUpgradeOnActivate && !structure.UpgradesComplete())
            {
                structure.Upgrade();
                wantUpgradeOnActivate = false;
            }

            readjustedInInterval++;

            structure.TryActivate();
            base.Activate();
        }
    }
}
