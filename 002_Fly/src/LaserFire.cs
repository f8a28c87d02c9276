/*
 * Points a laser tower at the AI's top target and marks the behavior ready while it has one. The
 * target is looked up again at most every 0.2 seconds and kept between lookups. Activate upgrades
 * first when 1.5 times the next level's cost is affordable, and then fires.
 */
using Microsoft.Xna.Framework;


namespace Fly
{
    class LaserFire : Behavior
    {
        GameObj target = null;
        /// <summary>
        /// Seconds since the last target lookup; it keeps growing while the tower is not ready, so
        /// the first ready frame looks up again straight away.
        /// </summary>
        float targetUpdateTime = 0;

        public LaserFire(Structure s)
            : base(s)
        {
        }

        public override void Update(float delta)
        {
            targetUpdateTime += delta;

            if (structure.IsReady)
            {
                if (targetUpdateTime > 0.2f)  // update target at most 5 times a second
                {
                    target = player.ai.GetTopTarget(structure);
                    targetUpdateTime = 0;
                }

                if (target != null)
                {
                    Vector2 toTarg = target.Position - structure.Renderable.Center;
                    toTarg.Normalize();

                    LaserTower lt = (structure as LaserTower);
                    lt.laserDir = toTarg;
                    ReadyToActivate = true;
                }
            }

            if (target == null)
            {
                ReadyToActivate = false;
            }

            // A deleted target is cleared only after the readiness check, so ReadyToActivate can
            // stay true for that frame and is turned off on the next one.
            if (target != null && target.Delete)
            {
                target = null;
            }
            base.Update(delta);
        }

        public override void Activate()
        {
            if (!structure.UpgradesComplete() && structure.GetPlayer().CanBuy(structure.DefinitionSlot.GetCost(structure.Level + 1) * 1.5f))
            {
                structure.Upgrade();
            }

            structure.TryActivate();
            base.Activate();
        }
    }
}
