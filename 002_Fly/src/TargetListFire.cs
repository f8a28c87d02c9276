/*
 * Fires a cannon tower at the AI's top target, judging range from the cannon and the target's
 * vertical offset. When the target is out of range, it can still fire, or upgrade first, depending
 * on its flags. On firing, it leads moving units along X and scales the charge time by a random
 * factor, so shots fall short or long. The target is cleared after each shot, so the next Update
 * chooses again.
 */
using Microsoft.Xna.Framework;
using System;

namespace Fly
{
    class TargetListFire : Behavior
    {
        private Random rand;

        public float shotUndershoot = 0.15f;
        public float shotOvershoot = 1.0f;

        public bool FireEvenIfNotInRange;
        public bool TryUpgradeIfNotInRange;

        public float RangePercentage = 1.0f;

        private GameObj target = null;
        private float lastDelta;
        private bool outOfRange = false;

        public TargetListFire(Structure s)
            : base(s)
        {
            // The fixed seed gives the same sequence of random charge factors on every run.
            rand = new Random(12345);
        }

        public override void Update(float delta)
        {
            CannonTower ct = structure as CannonTower;
            // The range is measured for an aim of -π/4 and then scaled by RangePercentage.
            float range = ct.cannon.GetRange(-MoreMath.PI * 0.25f) * RangePercentage;

            target = player.ai.GetTopTarget(structure);

            if (target != null)
            {
                outOfRange = false;
                float verticalDist = target.Position.Y - structure.Position.Y;
                // Negative offsets count half: with a range of 500, a target 100 units higher on Y
                // gives 600, while one 100 units lower gives 450.
                if (verticalDist < 0) verticalDist *= 0.5f;
                float visualRange = range + verticalDist;


                DebugDraw.DrawLine(structure.Position, target.Position, Color.Red);
                if (Vector2.DistanceSquared(target.Position, structure.Position) > visualRange * visualRange)
                {
                    outOfRange = true;
                }

                if (structure.UpgradesComplete())
                {
                        // Once no upgrades remain, this flag is set and never cleared here, so the
                        // tower fires at any range from then on.
                        FireEvenIfNotInRange = true;
                }

                // Out of range, the behavior is ready if it may fire anyway, or if it may upgrade
                // and the player can pay for the next level.
                if (!outOfRange|| (outOfRange && (FireEvenIfNotInRange || (TryUpgradeIfNotInRange && !structure.UpgradesComplete() && player.CanBuy(structure.DefinitionSlot.GetCost(structure.Level + 1))))))
                {
                    ReadyToActivate = true;
                }
            }

            if (!structure.IsReady)
                 ReadyToActivate = false;

            lastDelta = delta;
            
            base.Update(delta);
        }

        public override void Activate()
        {
            // Upgrade is called here without checking whether it is affordable again.
            if (outOfRange && TryUpgradeIfNotInRange)
            {
                structure.Upgrade();
            }

            if (!outOfRange || FireEvenIfNotInRange)
            {
                if (target != null)
                {
                    CannonTower ct = structure as CannonTower;

                    Vector2 aimPos = target.Position;
                    if (target is Unit)
                    {
                        Vector2 dist = target.Position - structure.Position;
                        Unit u = target as Unit;

                        // The aim leads by the distance the unit moves at its speed in one frame
                        // at 60 frames per second; it moves to +X only when the unit heads toward
                        // +X and sits at lower X than the tower.
                        if (u.toTarget.X > 0 && dist.X < 0)
                            aimPos.X += u.speed * 60 * lastDelta;
                        else
                            aimPos.X -= u.speed * 60 * lastDelta;

                            //anticipation
                    }

                    ct.SetCannonAimTo(aimPos);

                    // With the defaults the factor is in [0.85, 2.0); for example, NextDouble 0.5
                    // gives 0.5 * 1.15 + 0.85 = 1.425. Because this is *=, the factors multiply
                    // across shots.
                    ct.ChargeTime *= (float)rand.NextDouble() * (1.0f + shotOvershoot - (1.0f - shotUndershoot)) + (1.0f - shotUndershoot);
                    ct.TryActivate();
                    target = null; // try to fire at a different target each turn.
                }
            }

            base.Activate();
        }

    }
}
