/*
 * Lets a bank AI buy out the structure that the AI ranks as its top target, once the player can
 * nearly afford it. Update keeps the target only when it is a structure, and marks the behavior
 * ready when the buyout cost is less than gold plus 60. Activate spends first on an upgrade if
 * that is affordable, and otherwise aims the bank and fires.
 */
using Microsoft.Xna.Framework;


namespace Fly
{
    class BankBuyout : Behavior
    {
        private GameObj target;

        public BankBuyout(Structure s) : base(s)
        {
        }

        public override void Update(float delta)
        {
            if (structure.IsReady)
            {
                target = player.ai.GetTopTarget(structure);
                if (target != null && !target.IsType(CannonObjType.Structure))
                {
                    target = null;
                }

                if (target != null)
                {
                    float buyoutCost = (structure as Bank).GetBuyoutCost(target as Structure);
                    // The 60-gold margin lets a buyout start a little before it is fully
                    // affordable: with 100 gold, a cost of 150 passes (150 < 160).
                    if (buyoutCost < player.Gold + 60)
                    {
                        ReadyToActivate = true;
                    }
                }
            }
            if (target == null || target.Delete)
            {
                ReadyToActivate = false;
            }

            base.Update(delta);
        }

        public override void Activate()
        {
            // Upgrading takes precedence over firing: it happens whenever the player can pay 1.5
            // times the next level's cost, and in that case no buyout happens on this activation.
            if (!structure.UpgradesComplete() && structure.GetPlayer().CanBuy(structure.DefinitionSlot.GetCost(structure.Level + 1) * 1.5f))
            {
                structure.Upgrade();
            }
            else
            {

                (structure as Bank).SetTarget(target);
                structure.TryActivate();
            }

            base.Activate();
        }
    }
}
