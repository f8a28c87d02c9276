/*
 * Keeps all AI behaviors in one flat list for updating, and also groups them by structure so they
 * can be looked up by count and index. Behaviors are added to both stores at once. Each update
 * drops from the flat list any behavior whose structure is flagged for deletion, and then updates
 * the rest.
 */
using System.Collections.Generic;
using System.Linq;

namespace Fly
{
    class BehaviorManager
    {
        public List<Behavior> behaviors = new List<Behavior>();
        /// <summary>
        /// Lists per structure, in the order the behaviors were added; GetBehaviorFor indexes into
        /// these lists.
        /// </summary>
        private Dictionary<Structure, List<Behavior>> behaviorMap = new Dictionary<Structure,List<Behavior>>();

        public void AddBehavior(Behavior b)
        {
            // Adding the same behavior twice does nothing, so neither store gets a duplicate.
            if (!behaviors.Contains(b))
            {
                behaviors.Add(b);

                List<Behavior> behaviorList;
                if (!behaviorMap.TryGetValue(b.structure, out behaviorList))
                {
                    behaviorList = new List<Behavior>();
                    behaviorMap.Add(b.structure, behaviorList);
                }
                behaviorList.Add(b);
            }
        }

        public void Update(float delta)
        {
            for (int i = 0; i < behaviors.Count; i++) // check for removal
            {
                if (  behaviors[i].structure.Delete)
                {
                    behaviors.Remove(behaviors[i]);
                    // Setting i to -1 restarts the scan at index 0 after each removal, so no
                    // element is skipped when later ones shift down.
                    i = -1;
                }
            }

            for (int i = 0; i < behaviors.Count; i++)
            {
                behaviors[i].Update(delta);
            }
        }

        internal int GetNumBehaviorsFor(Structure s)
        {
            List<Behavior> bList;
            if (behaviorMap.TryGetValue(s, out bList))
            {
                return bList.Count;
            }
            return 0;
        }

        /// <summary>
        /// Returns null for a structure that has no behavior list; an index outside its list makes
        /// ElementAt throw.
        /// </summary>
        internal Behavior GetBehaviorFor(Structure s, int p)
        {
            List<Behavior> bList;
            if (behaviorMap.TryGetValue(s, out bList))
            {
                return bList.ElementAt(p);
            }
            return null;
        }
    }
}
