using System.Collections.Generic;

namespace Fly
{
    /// <summary>
    /// Keeps the lights that shots and props give off while they are in the world. A light is a
    /// sprite and how fast its glow drops off; a prop with a positive drop-off is drawn only as
    /// its light.
    /// </summary>
    public static class LightManager
    {
        public class Light
        {
            public float dropOffFactor;
            public Sprite sprite;
        }

        public static List<Light> lights = new List<Light>();

        /// <summary>Adding a light that is already kept does nothing.</summary>
        public static void AddLight(Light light)
        {
            if (!lights.Contains(light))
                lights.Add(light);
        }

        public static void RemoveLight(Light light)
        {
            lights.Remove(light);
        }
    }
}
