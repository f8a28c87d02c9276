/*
 * Marks a warhead launcher ready whenever its structure is ready. While it waits, its
 * activatePriority grows by the elapsed time, so the longer it waits the more likely it is to be
 * chosen. Activate upgrades when 1.5 times the next level's cost is affordable, and otherwise
 * launches.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class WarheadLaunch : Behavior
    {
        public WarheadLaunch(Structure s)
            : base(s)
        {
        }

        public override void Update(float delta)
        {           
            if (structure.IsReady)
            {
                ReadyToActivate = true;

                activatePriority += delta;
            }
            base.Update(delta);
        }

        public override void Activate()
        {
            // An affordable upgrade takes the place of a launch on this activation.
            if (!structure.UpgradesComplete() && structure.GetPlayer().CanBuy(structure.DefinitionSlot.GetCost(structure.Level + 1) * 1.5f))
            {
                structure.Upgrade();
            }
            else
            {
                structure.TryActivate();
            }

            base.Activate();
        }
    }
}
