/*
 * Upgrades the player's HQ when it is activated, if the player can pay the next level's cost. That
 * cost is read from the definition of the structure this behavior is attached to. Update adds no
 * logic, so it never sets ReadyToActivate itself.
 */
using Microsoft.Xna.Framework;


namespace Fly
{
    class HQMonitor : Behavior
    {
        public HQMonitor(Structure s) : base(s)
        {
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }

        public override void Activate()
        {
            if (player.CanBuy(structure.DefinitionSlot.GetCost(structure.Level + 1)))
            {
                player.HQ.Upgrade();
            }

            base.Activate();
        }
    }
}
