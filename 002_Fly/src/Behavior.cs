/*
 * Base class for structure behaviours. The constructor resolves the owning and opposing players
 * from Structure.PlayerMap. Update adds elapsed seconds to activatePriority while ReadyToActivate
 * is set, so priority measures time spent waiting, and Activate clears both.
 */
namespace Fly
{
    class Behavior
    {
        public Structure structure;
        protected Player enemyPlayer;
        protected Player player;
        public float activatePriority;
        public bool ReadyToActivate;
        public Behavior(Structure s)
        {
            player = Structure.PlayerMap[s.PlayerID];
            if (Structure.PlayerMap[0] == player)
            {
                enemyPlayer = Structure.PlayerMap[1];
            }
            else
            {
                enemyPlayer = Structure.PlayerMap[0];
            }
            structure = s;
        }

        public virtual void Update(float delta)
        {
            if (ReadyToActivate)
            {
                activatePriority += delta;
            }
        }

        public virtual void Activate()
        {
            ReadyToActivate = false;
            activatePriority = 0f;
        }
    }
}
