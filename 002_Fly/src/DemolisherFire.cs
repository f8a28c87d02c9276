/*
 * Aims a demolisher camp at a point halfway to the AI's top target, and marks the behavior ready
 * only while a target exists and the camp is ready. On activation, it upgrades first when 1.5
 * times the next level's cost is affordable, and then fires in either case.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class DemolisherFire : Behavior
    {
        public DemolisherFire(Structure s) : base(s)
        {
        }

        public override void Update(float delta)
        {
            GameObj target = player.ai.GetTopTarget(structure);
            DemolisherCamp dc = structure as DemolisherCamp;

            if (target != null)
            {
                Vector2 dirToTarget = target.Renderable.Center - dc.Renderable.Center;
                float dist = dirToTarget.Length();
                // Normalizing by the distance leaves a unit direction, so the next line can scale
                // it by exactly half the distance.
                dirToTarget /= dist;

                // With a target 400 units away, the aim point is 200 units from the camp along the
                // line to the target.
                Vector2 predict = dc.Renderable.Center + dirToTarget * (dist * 0.5f);// offset so we predict the enemies position later
                dc.SetCannonAimTo(predict);

                ReadyToActivate = true;
            }

            if (target == null || !structure.IsReady)
            {
                ReadyToActivate = false;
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
