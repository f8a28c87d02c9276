/*
 * Picks a name at random, with chances in proportion to each entry's weight. The names come from a
 * fixed-size table filled once with Add and adjusted later with Modify.
 */
using System;

namespace Fly
{
    class Weighter
    {
        struct weight
        {
            public string name;
            public float val;
        }

        weight[] weights;

        /// <summary>
        /// The table size is fixed here. Add fills slots in order, so slots never filled keep a
        /// null name and zero weight.
        /// </summary>
        public Weighter(int num)
        {
            weights = new weight[num];
        }
        int addIndex = 0;
        public void Add(string name, float val)
        {
            weights[addIndex].name = name;
            weights[addIndex].val = val;
            addIndex++;
        }

        /// <summary>
        /// Adds val to the first entry whose name matches. A name that is not found changes
        /// nothing.
        /// </summary>
        public void Modify(string name, float val)
        {
            for (int i = 0; i < weights.Length; i++)
            {
                if (name.CompareTo(weights[i].name) == 0)
                {
                    weights[i].val += val;
                    break;
                }
            }
        }

        public string Choose()
        {
            float totalWeight = 0;
            int i;
            for (i = 0; i < weights.Length; i++)
            {
                totalWeight += weights[i].val;
            }

            // A uniform draw in [0,1) is compared against running totals of the normalized
            // weights. With weights 1 and 3, the first entry covers 0 to 0.25 and the second 0.25
            // to 1, so a draw of 0.4 returns the second name.
            float target = (float)Game1.Rand.NextDouble();
            float currWeight = 0;
            for (i = 0; i < weights.Length; i++)
            {
                float normalized = weights[i].val / totalWeight;
                if (target >= currWeight &&
                    target <= currWeight + normalized)
                {
                    return weights[i].name;
                }
                currWeight += normalized;
            }
            return "";
        }
    }
}
