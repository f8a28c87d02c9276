/*
 * Plain data record for a buildable slot: category flags, structure key, cooldown, text, two
 * texture names, and three-entry arrays of cost, life and attack.
 */
using System;

namespace Fly
{
    class SlotDef
    {
        /// <summary>
        /// Values are distinct bits, so a slot can combine categories and HasFlag can test them.
        /// </summary>
        [Flags]
        public enum Category
        {
            None = 0,
            Economy = 1,
            Attack = 2,
            Defense = 4,
            Special = 8,
            Unit = 16,
            Action = 32
        }

        public Category category;
        public Structure.Key key;
        public float cooldown;
        public string name;
        public string desc;
        public string upgradeDesc;
        public float[] costs = new float[3];
        public string[] texture = new string[2];
        public float[] life = new float[3];
        public float[] attack = new float[3];
    }
}
