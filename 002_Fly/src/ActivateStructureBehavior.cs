/*
 * Each update scans every structure the player owns and chooses one ready behavior to carry out
 * next; when the AI gives this global behavior control, it moves the commander to that structure
 * and fires the behavior. Update gives any structure with no behaviors its default set. It then
 * keeps the ready behavior with the highest activatePriority on a selectable structure, and turns
 * that into this behavior's own priority. UpdateAsActive depends on the behaviorToActivate and
 * toActivate chosen in the latest Update, so Update must run before it.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class ActivateStructureBehavior : GlobalBehavior
    {
        /// <summary>
        /// Structure to walk to; it can be set before behaviorToActivate, from the first ready
        /// structure found.
        /// </summary>
        GameObj toActivate = null;
        /// <summary>
        /// Ready behavior with the highest activatePriority found in the latest Update, or null
        /// when none qualifies.
        /// </summary>
        Behavior behaviorToActivate = null;

        public ActivateStructureBehavior(AI aiIn)
            : base(aiIn)
        {
        }

        public override void Update(float delta)
        {
            toActivate = null;
            behaviorToActivate = null;
            // Starts at -1 so that a ready behavior whose activatePriority is 0 can still be
            // chosen.
            float highestActivatePriority = -1;

            for (int i = 0; i < player.Structures.Count; i++)
            {
                Structure structure = player.GetStructure(i);

                int numBehaviors = ai.behaviorManager.GetNumBehaviorsFor(structure);
                if (numBehaviors == 0)
                {
                    // fill in default behaviors
                    ai.AddDefaultBehaviors(structure);
                }

                // Read again because AddDefaultBehaviors may have just filled in an empty list.
                numBehaviors = ai.behaviorManager.GetNumBehaviorsFor(structure);
                for (int c = 0; c < numBehaviors; c++)
                {
                    Behavior behavior = ai.behaviorManager.GetBehaviorFor(structure, c);
                    if (behavior.ReadyToActivate && !behavior.structure.Delete && toActivate == null)
                    {
                        toActivate = structure;
                    }

                    // Strict greater-than means that of two behaviors with equal priority, the one
                    // met first in structure and list order is kept.
                    if (behavior.ReadyToActivate && behavior.activatePriority > highestActivatePriority && behavior.structure.CanSelect())
                    {
                        behaviorToActivate = behavior;
                        toActivate = behavior.structure;
                        highestActivatePriority = behavior.activatePriority;
                    }
                }

            }

            // Priority stays 0 unless a behavior was found and the player can pay its structure's
            // active slot cost.
            if (behaviorToActivate != null && player.CanBuy(behaviorToActivate.structure.GetActiveSLotCost()))
            {
                priority = behaviorToActivate.activatePriority;
            }
            else
            {   
                priority = 0;
            }

            base.Update(delta);
        }

        public override void UpdateAsActive(float delta)
        {
            Structure s = behaviorToActivate.structure;
            if (!s.CanSelect())
            {
                priority = 0;
            }

            // The point is offset from the centre by 0.35 of the structure's height on Y; for a
            // 100-unit-tall structure it is 35 units above the centre, toward negative Y.
            Vector2 targetPos = s.Renderable.Center + s.Renderable.Size * new Vector2(0, -0.35f);
            ai.GoTo(targetPos, delta);

            GameObj highlight = player.HighlightedStructure;
            // A slot marked as floating is dropped, and its level-0 cost is given back to the
            // player as gold.
            if (player.slotToFire != null && Structure.IsFloating(player.slotToFire.key))
            {
                player.AddGold(player.slotToFire.GetCost(0));
                player.slotToFire = null;
            }

            // 60 * 60 compares squared distances, so the commander must be within 60 units of the
            // structure's centre before the behavior fires.
            if (Vector2.DistanceSquared(toActivate.Renderable.Center, player.commander.Position) < 60 * 60 && behaviorToActivate != null)
            {               
                if (ai.WaitForActivatePause(delta)) // force AI to go and hit buttons one at a time, looks more realistic
                {
                    behaviorToActivate.Activate();
                }
            }
            else if (highlight != null) // draw the pointers showing the AI moving around
            {
                DebugDraw.DrawCircle(highlight.Position, 30, Color.White);
                DebugDraw.DrawCircle(toActivate.Position, 30, Color.Red);
            }
            
            base.UpdateAsActive(delta);
        }
    }
}
