/*
 * Base class for AI-wide behaviors. Subclasses set priority in Update and do their work in
 * UpdateAsActive. The constructor reads the player from the AI, so the AI's player must be set
 * before construction.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class GlobalBehavior
    {
        public float priority = 0;

        protected Player player;
        protected AI ai;
        public bool enabled = true;

        public GlobalBehavior(AI aiIn)
        {
            ai = aiIn;
            player = ai.player;
        }

        public virtual void Update(float delta)
        {
        }

        public virtual void UpdateAsActive(float delta)
        {
        }
    }
}
