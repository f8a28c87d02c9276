/*
 * Keeps a list of modifiers, each either timed or permanent, and answers queries over them.
 * TryAddBuff looks for an entry with the same source object, then one with the same owner id, and
 * overwrites every field of the match. A repeated call from the same source or owner therefore
 * replaces its entry instead of stacking a new one. Update has to run each frame: it counts
 * durations down and drops entries whose source is flagged for deletion. IsBuffActive and
 * GetTotalBuff read the surviving entries by type.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Fly {
    class Buff 
    {
        public enum Owner
        {
            None = -1,
            PlayerSkillTree0,
            PlayerSkillTree1,
            Princess,
            ReloadBalloon,
            Minion
        }

        public enum Type
        {
            Cooldown,
            Speed,
            Disable,
            ExtraDamageTaken,
            TerrainDamageModifier,
            RefreshOnUpgrade,
            HealthRefreshOnUpgrade,
            ConstructionSpeed,
            ShieldOnBuild,
            DamageToGoldForEnemy,
            BurnOnDamage,
            AirConstruction,
            HealthPerLevel
        }

        public Type type;
        public float value;
        public Owner id;
        /// <summary>
        /// Seconds left, counted down by BuffManager.Update; -1 marks a buff that never expires.
        /// </summary>
        public float duration;
        /// <summary>
        /// When set, this is the first key TryAddBuff matches on, and the buff is dropped on the
        /// Update after the source gets Delete set.
        /// </summary>
        public GameObj source;
    }

    class BuffManager {
        protected float timeMod = 1;
        List<Buff> buffs = new List<Buff>(10);

        public Buff GetBuff(int i)
        {
            return buffs[i];
        }

        public int Count
        {
            get { return buffs.Count; }
        }

        /// <summary>
        /// Linear scan that returns the index of the first entry with this owner, or -1 if none has
        /// it.
        /// </summary>
        int GetBuffByID(Buff.Owner buffID)
        {
            for (int i = 0; i < buffs.Count; i++)
            {
                Buff buff = buffs[i];
                if (buff.id == buffID)
                    return i;
            }

            return -1;
        }

        int GetBuffBySource(GameObj source)
        {
            // A null source never matches, so a buff without a source can only be found by its
            // owner id.
            if (source == null)
                return -1;

            for (int i = 0; i < buffs.Count; i++)
            {
                Buff buff = buffs[i];
                if (buff.source == source)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Duration of -1 means never end.
        /// </summary>
        public void TryAddBuff(float value, Buff.Type buffType, Buff.Owner id, float duration = -1, GameObj source = null)
        {
            // Example: Princess calls this every frame with Owner.Princess and a null source. The
            // source lookup gives -1, the id lookup finds the earlier entry, and its value is
            // rewritten to -0.1 instead of a second entry being added.
            int buffIndex = GetBuffBySource(source);

            if ( buffIndex == -1 )
                buffIndex = GetBuffByID(id);

            if (buffIndex == -1)
            {
                Buff buff = new Buff();
                buffs.Add(buff);
                buffIndex = buffs.Count - 1;
            }

            buffs[buffIndex].value = value;
            buffs[buffIndex].type = buffType;
            buffs[buffIndex].id = id;
            buffs[buffIndex].duration = duration;
            buffs[buffIndex].source = source;
        }

        /// <summary>
        /// True for any entry of the type, even one whose value is 0.
        /// </summary>
        public bool IsBuffActive(Buff.Type type)
        {
            for (int i = 0; i < buffs.Count; i++)
            {
                if (buffs[i].type == type)
                    return true;
            }

            return false;
        }

        public void Update(float delta)
        {
            // After RemoveAt, i is stepped back so that the entry shifted into slot i is still
            // checked.
            for (int i = 0; i < buffs.Count; i++)
            {
                if (buffs[i].source != null && buffs[i].source.Delete)
                {
                    buffs.RemoveAt(i);
                    i--;
                }
                else if (buffs[i].duration != -1)
                {
                    // Example: a duration of 0.5 with delta 0.3 gives 0.2, then -0.1, and the buff
                    // is removed on the second update; a duration of exactly 0 survives until it
                    // goes below zero.
                    buffs[i].duration -= delta;

                    if (buffs[i].duration < 0)
                    {
                        buffs.RemoveAt(i);
                        i--;
                    }
                }
            }
        }

        internal float GetTotalBuff(Buff.Type type)
        {
            // Returns 0 when no entry has the type; Cooldown entries of -0.1 and -0.2 sum to -0.3.
            float value = 0;

            for (int i = 0; i < buffs.Count; i++)
            {
                if (buffs[i].type == type)
                    value += buffs[i].value;
            }

            return value;
        }

        internal void Clear()
        {
            buffs.Clear();
        }
    }
}
