/*
 * Models a game unit that keeps itself in its owner's unit list and works out its life, attack and
 * speed. The constructor calls SetPlayerID, which moves the unit between the Units lists of
 * players found in Structure.PlayerMap. Setting Level reruns UpdateStats, which applies the
 * definition slot, then the Sieger and Actor overrides, then the owner's multipliers.
 * appliedSpeedMod links one UpdateStats call to the next, so the player speed multiplier is never
 * applied twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Fly
{
    class BaseUnit : GameObj
    {
        public int owner = 0;
        protected World world;

        public Slot DefinitionSlot = null;

        public float speed;
        /// <summary>
        /// The player speed multiplier applied by the last UpdateStats. The next call divides it
        /// back out before it applies the current one.
        /// </summary>
        private float appliedSpeedMod = 1;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.BaseUnit)
                return true;
            return base.IsType(type);
        }

        /// <summary>
        /// Starts at -1 and only changes through the Level setter, which also recalculates the
        /// stats.
        /// </summary>
        protected int level = -1;
        public float life = 1;
        public float attack = 3;
        public BaseUnit(int owner) {
            SetPlayerID(owner);
            world = WorldManager.world;
        }

        public virtual void SetPlayerID(int owner)
        {
            Player oldOwner;
            // The unit is removed from its old owner's list before owner changes. If the old and
            // new owner are the same, it is removed and then added back. If the new owner is not
            // in PlayerMap, the unit ends up in no list.
            if (Structure.PlayerMap.TryGetValue(this.owner, out oldOwner))
            {
                Structure.PlayerMap[this.owner].Units.Remove(this);
            }

            this.owner = owner;
            if (Structure.PlayerMap.ContainsKey(this.owner))
            {
                if (!Structure.PlayerMap[this.owner].Units.Contains(this))
                    Structure.PlayerMap[this.owner].Units.Add(this);
            }
        }

        public int Level 
        { 
            get { return level; } 
            set 
            { 
                level = value; 
                UpdateStats();
            }
        }

        public void UpdateStats()
        {
            // This undoes the previous multiplier. For example, speed 3 with a stored mod of 1.5
            // gives 2, which the player block can scale again. The zero check prevents a divide by
            // zero.
            if (appliedSpeedMod != 0)
                speed /= appliedSpeedMod;
            appliedSpeedMod = 1;

            if (DefinitionSlot != null)
            {
                // The slot supplies life and attack only. Speed keeps whatever value it already
                // had.
                life = DefinitionSlot.GetLife(level);
                attack = DefinitionSlot.GetAttack(level);
            }

            if (IsType(CannonObjType.Sieger))
            {
                // Level 2 adds 2 to life and gives speed 1.75 + 0.5 = 2.25. Any earlier speed is
                // replaced.
                life = life + level;
                speed = 1.75f + level * 0.25f;
            }

            // This runs after the Sieger block, so a unit of both types ends with the Actor
            // values.
            if (IsType(CannonObjType.Actor))
            {
                life = 100;
                attack = 100;
                speed = 5;
            }

            Player p;
            // Player modifiers apply last; for a non-Sieger, non-Actor unit, speed is scaled from
            // its value with the previously applied modifier removed.
            if (Structure.PlayerMap.TryGetValue(owner, out p))
            {
                life *= p.unitLifeMod;
                speed *= p.unitSpeedMod;
                appliedSpeedMod = p.unitSpeedMod;
                attack *= p.unitAttackMod;
            }
        }

        /// <summary>
        /// Life can drop to zero or below here. This method does not clamp it.
        /// </summary>
        public void TakeDamage(float dmg, int id)
        {
            life -= dmg;
        }
    }
}
