/*
 * Holds the one current World and forwards Init and Update to it. Re-initialising first shuts down
 * a world that has loaded a level and runs GOUpdater once with zero delta. The world object must
 * already exist before Init is called.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
    static class WorldManager
    {
        public static World world;

        static public void Init(string p)
        {
            Init(p, false);
        }

        static public void Init(string p, bool skipObjects)
        {
            if (world != null && world.Name.Length > 0)
            {
                world.Shutdown();
                GOUpdater.Update(0);
            }

            world.Init(p, skipObjects);
        }

        static public void Update(float delta)
        {
            if (world != null)
            {
                world.Update(delta);
            }
        }
    }
}
