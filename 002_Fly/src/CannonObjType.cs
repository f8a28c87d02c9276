/*
 * Gives each kind of game object a distinct integer id from 0 to 50, held in public static fields.
 * Objects compare against these ids in their IsType overrides, as LaserTower does: each answers
 * true for its own id and passes other ids to its base class, so one object can match several ids.
 */
namespace Fly
{
    public static class CannonObjType
    {
        /// <summary>
        /// Every value here must differ from every other, or IsType checks could not tell two kinds
        /// apart.
        /// </summary>
        public static int Cannon                  = 0;
        public static int Structure               = 1;
        public static int CannonTower             = 2;
        public static int AttackTower             = 3;
        public static int Effect                  = 4;
        public static int PhysicsObj              = 5;
        public static int LaserTower              = 6;  //derived from Structure
        public static int BomberPad               = 7;
        public static int InterceptorShot         = 8;
        public static int Shot                    = 9;
        public static int Bridge                  = 10;
        public static int Lava                    = 11;
        public static int Shield                  = 12;
        public static int BombShot                = 13;
        public static int UnitSpawner             = 14;
        public static int BaseUnit                = 15;
        public static int Unit                    = 16;
        public static int Sieger                  = 17;
        public static int Fighter                 = 18;
        public static int Repair                  = 19;
        public static int Worker                  = 20;
        public static int Actor                   = 21;
        public static int BuilderShot             = 22;
        public static int Airship                 = 23;
        public static int Treasure                = 24;
        public static int Prop                    = 25;
        public static int Foliage                 = 26;

        public static int RopeMaker               = 27;
        public static int InverseShot             = 28;
        public static int Bomb                    = 29;

        public static int Wreckage                = 30;
        public static int RollingShot             = 31;
        public static int LavaShot                = 32;
        public static int Bank                    = 33;
        public static int Commander               = 34;
        public static int Territory               = 35;
        public static int GoldMine                = 36;
        public static int PropBuilding            = 37;


        public static int NormalShot              = 38;
        public static int LargeShot             = 39;

        public static int StaticProp              = 40;

        public static int SiegerShot              = 41;
        public static int ShieldTower             = 42;

        public static int DrillShot               = 43;
        public static int DemolisherCamp          = 44;
        public static int TerritoryMarker         = 45;
        public static int GoldDeposit             = 46;

        public static int FrostShot               = 47;
        public static int ReloadBalloon           = 48;

        public static int MassiveMissile          = 49;
        public static int MassiveMissileBase      = 50;
        
        
        /// <summary>
        /// One more than the highest id, 50, so it equals the number of ids listed above. A new
        /// kind would take 51 and raise this count to 52.
        /// </summary>
        public static int NumObjTypes = 51;
    }
}
