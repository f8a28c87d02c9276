/*
 * Builds game objects from a stored class-name string, and Copy clones an object by building a new
 * one of the same ClassName and copying its properties onto it. Plain props, chains, anchors and
 * jails are constructed directly, while structure types come from player 0's build slot for the
 * matching key. Each result is stamped with the requested name, and each structure gets
 * Build(float.MaxValue). Names the chain does not know yield null.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    /// <summary>
    /// Game Object Type Factory
    /// </summary>
    static class GOFactory
    {
        /// <summary>
        /// If Build does not recognise src.ClassName, Copy returns null and copies nothing.
        /// </summary>
        public static GameObj Copy(GameObj src)
        {
            GameObj result = Build(src.ClassName);
            if (result != null)
            {
                src.CopyPropertiesTo(result);
            }

            return result;
        }

        public static GameObj Build(string className)
        {
            GameObj result = null;

            // Names are matched exactly and case-sensitively, and some differ from their key:
            // "MineCamp" gives a GoldDeposit, "GoldMine" uses the MineCamp slot, "DemolisherCamp"
            // the SapperSchool slot, and "Repair Center" has a space.
            if (className == "Prop")
            {
                result = new Prop();
            }
            else if (className == "StaticProp")
            {
                result = new StaticProp();
            }
            else if (className == "Effect")
            {
                result = new EffectObj();
            }
            else if (className == "Chain")
            {
                result = new Chain();
            }
            else if (className == "Actor")
            {
                result = new Actor(-1);
            }
            else if (className == "ChainAnchor")
            {
                result = new ChainAnchor(null);
            }
            else if (className == "Jail")
            {
                result = new Jail(null);
            }
            else if (className == "MineCamp")
            {
                result = new GoldDeposit();
            }
            else if (className == "GoldMine")
            {
                // Structures are built from player 0's slot for the key, with 0 as the second
                // argument.
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.MineCamp), 0);
            }
            else if (className == "CannonTower")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.CannonTower), 0);
            }
            else if (className == "PropBuilding")
            {
                result = new PropBuilding(null);
            }
            else if (className == "ShieldTower")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.ShieldTower), 0);
            }
            else if (className == "Repair Center")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.RepairCenter), 0);
            }
            else if (className == "LaserTower")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.LaserTower), 0);
            }
            else if (className == "DemolisherCamp")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.SapperSchool), 0);
            }
            else if (className == "Outpost")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.Outpost), 0);
            }
            else if (className == "FrostTower")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.FrostTower), 0);
            }
            else if (className == "Reload")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.ReloadBalloon), 0);
            }
            else if (className == "Warhead")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.MassiveMissile), 0);
            }
            else if (className == "Bank")
            {
                result = Structure.BuildFromSlot(Structure.PlayerMap[0].FindSlotByKey(Structure.Key.Bank), 0);
            }

            if (result != null)
            {
                // The requested name is stored so that Copy can later rebuild the same kind of
                // object.
                result.ClassName = className;

                // Every structure from the factory has float.MaxValue passed to its Build method.
                if (result is Structure)
                {
                    (result as Structure).Build(float.MaxValue);
                }
            }

            return result;
        }
    }
}
