/*
 * Loads building definitions from a comma-separated tuning file into a shared static list and
 * hands out Slot wrappers around them. LoadSlotDefs has to run before any lookup, because
 * GetSlotSet, the name lookup and the unlock helpers all read that list. A Slot adds only a cost
 * modifier to its shared definition. The color helpers map a definition's category flags to a text
 * color or a card background.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using System.IO;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

namespace Fly
{
    class Slot
    {
        SlotDef def;

        /// <summary>
        /// All Slot instances share this list; LoadSlotDefs appends to it, so calling it twice
        /// duplicates every entry.
        /// </summary>
        static List<SlotDef> slotDefs = new List<SlotDef>();

        public float costMod = 1;
        public Slot(SlotDef d)
        {
            def = d;
        }

        /// <summary>
        /// costMod scales only the level-0 cost; for example, a base of 100 with costMod 0.5 gives
        /// 50. Costs at higher levels come straight from the definition.
        /// </summary>
        public float GetCost(int level = 0)
        {
            if (level ==0)
                return def.costs[level] * costMod;
            else
                return def.costs[level];
        }

        public float GetLife(int level)
        {
            return def.life[level];
        }

        public float GetAttack(int level)
        {
            return def.attack[level];
        }

        public float GetCooldown()
        {
            return def.cooldown;
        }

        public Structure.Key key { get { return def.key; } }
        public string upgradeDesc { get { return def.upgradeDesc; } }

        public string name { get { return def.name; } }

        public string texture(int i)
        {
            return def.texture[i];
        }

        public SlotDef.Category category { get { return def.category; } }

        public static void LoadSlotDefs()
        {
            var filepath = "Content/tuning/gameplaytuning.txt";

            var stream = TitleContainer.OpenStream(filepath);

            var sr = new StreamReader(stream);

            string line;
            bool first = true;

            // The first line is skipped as a header. Tabs are removed before the comma split, and
            // rows with fewer than 9 fields are skipped.
            while ((line = sr.ReadLine()) != null)
            {
                if (first == true)
                {
                    first = false;
                    continue;
                }

                line = line.Replace("\t", "");
                var split = line.Split(',');

                if (split.Length < 9)
                    continue;

                // Columns: 0 name, 1 cooldown, 2–4 costs, 5–7 life, 8–10 attack, 11 key, 12
                // pipe-separated categories OR-ed into flags, 13 texture, 14 description, 15
                // upgrade description. Both enum parses ignore case.
                var def = new SlotDef();
                def.name = split[0];
                def.cooldown = Utility.ParseFloat(split[1]);
                for (int i = 0; i < 3; ++i)
                    def.costs[i] = Utility.ParseFloat(split[2 + i]);

                for (int i = 0; i < 3; ++i)
                    def.life[i] = Utility.ParseFloat(split[5 + i]);
                for (int i = 0; i < 3; ++i)
                    def.attack[i] = Utility.ParseFloat(split[8 + i]);

                def.key = (Structure.Key)Enum.Parse(typeof(Structure.Key), split[11], true);

                var split3 = split[12].Split('|');
                for (int i = 0; i < split3.Length; ++i)
                    def.category |= (SlotDef.Category)Enum.Parse(typeof(SlotDef.Category), split3[i], true);

                // Index 0 holds the column's path with "red" replaced by "blue"; index 1 keeps it
                // as written.
                def.texture[0] = split[13].Replace("red", "blue");
                def.texture[1] = split[13];
                // Literal backslash-n sequences in the cell become real line breaks.
                def.desc = split[14].Replace("\\n", "\n");
                def.upgradeDesc = split[15].Replace("\\n", "\n");

                slotDefs.Add(def);
            }

            sr.Close();
            sr.Dispose();
            stream.Close();
            stream.Dispose();
        }

        public static List<SlotDef> GetSlotDefs()
        {
            return slotDefs;
        }

        public static List<Slot> GetSlotSet()
        {
            // Makes a fresh Slot per definition, in the same order, each with costMod 1 but
            // sharing its definition.
            var list = new List<Slot>(slotDefs.Count);

            for (int i = 0; i < slotDefs.Count; ++i)
                list.Add(new Slot(slotDefs[i]));

            return list;
        }

        internal static SlotDef GetSlotDefByName(string slotName)
        {
            // Returns the first exact, case-sensitive name match, or null when there is none.
            for (int j = 0; j < slotDefs.Count; ++j)
            {
                if (slotDefs[j].name == slotName)
                {
                    return slotDefs[j];
                }
            }
            return null;
        }

        internal static List<SlotDef> GetUnlockedSlotDefsFor(string world)
        {
            var newSlotDefs = new List<SlotDef>(slotDefs.Count);

            var xmll = XDocument.Load(world);

            // Walks the direct children of the world file's root element, looking up each "lock"
            // element's name attribute and skipping the name "all".
            for (var node = (xmll.FirstNode as XElement).FirstNode as XElement; node != null; node = node.NextNode as XElement)
            {
                if (node.Name == "lock")
                {
                    var lockName = node.Attribute("name").Value;

                    if (lockName == "all")
                        continue;

                    var slot = GetSlotDefByName(lockName);

                    newSlotDefs.Add(slot);
                }
            }

            return newSlotDefs;
        }

        internal static string GetColorForSlot(SlotDef s)
        {
            if (s != null)
            {
                // Defense is checked first, so a definition flagged as both Defense and Attack
                // gets green. Null or a definition with none of the three flags gets cyan.
                if (s.category.HasFlag(SlotDef.Category.Defense))
                    return "green";
                else if (s.category.HasFlag(SlotDef.Category.Attack))
                    return "cyan";
                else if (s.category.HasFlag(SlotDef.Category.Economy))
                    return "yellow";
            }

            return "cyan";
        }

        internal static string GetColorForSlot(Slot s)
        {
            if(s != null)
            return GetColorForSlot(s.def);

            return "cyan";
        }

        internal static string GetCardColorForSlot(SlotDef s)
        {
            if (s != null)
            {
                if (s.category.HasFlag(SlotDef.Category.Defense))
                    return "UI/Global/card_bg_green";
                else if (s.category.HasFlag(SlotDef.Category.Attack))
                    return "UI/Global/card_bg_cyan";
                else if (s.category.HasFlag(SlotDef.Category.Economy))
                    return "UI/Global/card_bg_yellow";
            }

            return "UI/Global/card_bg_cyan";
        }

        internal static string GetCardColorForSlot(Slot s)
        {
            if (s != null)
                return GetCardColorForSlot(s.def);

            return "UI/Global/card_bg_cyan";
        }

        internal static List<SlotDef> GetUnlockedSlotDefsForMultiplayer()
        {
            var list = new List<SlotDef>();

            // Names with no matching definition are dropped.
            var slots = SavedData.GetSlotKeysUnlockedForMultiplayer();
            for (int i = 0; i < slots.Count; ++i)
            {
                var def = GetSlotDefByName(slots[i]);
                if (def != null)
                    list.Add(def);
            }

            return list;
        }
    }
}
