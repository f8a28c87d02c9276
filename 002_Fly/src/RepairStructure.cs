/*
 * Chooses the most damaged of the player's other structures for a repair centre to heal, then
 * points the centre at it and fires. Only fully built structures that are not outposts and are
 * below 90% health count. While the centre is not ready, the behavior is held not ready.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class RepairStructure : Behavior
    {
        private Structure structureToHeal;

        public RepairStructure(Structure s)
            : base(s)
        {
        }

        public override void Update(float delta)
        {
            Player p = structure.GetPlayer();
            // Starts at float.MaxValue so that the first eligible structure always replaces it.
            float lowestHealth = float.MaxValue;

            if (structure.IsReady)
            {
                structureToHeal = null;
                for (int i = 0; i < p.Structures.Count; i++)
                {
                    Structure s = p.Structures[i] as Structure;
                    if (s != structure && s.FullyBuilt && s.key != Structure.Key.Outpost)
                    {
                        // Health is taken as a fraction of maximum life: for example, 30 of 100
                        // gives 0.3.
                        float healthPercentage = s.Life / s.MaxLife;
                        // The lowest fraction under 0.9 is kept: if structures sit at 0.5 and 0.3,
                        // the one at 0.3 is healed, and one at 0.95 is never chosen.
                        if (healthPercentage < lowestHealth && healthPercentage < 0.9f)
                        {
                            lowestHealth = healthPercentage;
                            structureToHeal = s;
                        }
                    }
                }

                if (structureToHeal != null)
                    ReadyToActivate = true;
                else
                    ReadyToActivate = false;
            }
            else
            {
                ReadyToActivate = false;
            }

            base.Update(delta);
        }

        public override void Activate()
        {
            RepairCenter rc = structure as RepairCenter;
            // structureToHeal comes from the latest Update in which the centre was ready.
            rc.targetUI.target = structureToHeal;
            rc.TryActivate();

            base.Activate();
        }
    }
}
