// Plain stand-in for the bloom post-processing component (a modified copy of XNA's bloom sample),
// whose shaders can't be built here. It keeps the settings as the game sets them and leaves the
// scene as it was drawn.
using Microsoft.Xna.Framework;

namespace BloomPostprocess
{
    public class BloomSettings
    {
        public float BloomThreshold = 0.25f;
        public float BlurAmount = 4;
        public float BloomIntensity = 1;
        public float BaseIntensity = 1;
        public float BloomSaturation = 1;
        public float BaseSaturation = 1;
        public float Sepia = 0;

        public static BloomSettings[] PresetSettings =
        {
            new BloomSettings(), new BloomSettings(), new BloomSettings(),
            new BloomSettings(), new BloomSettings(), new BloomSettings(),
        };
    }

    public class BloomComponent : DrawableGameComponent
    {
        public BloomSettings Settings { get; set; }

        public BloomComponent(Game game) : base(game)
        {
            Settings = new BloomSettings();
        }

        /// <summary>Where the real component binds its render target; the scene stays on the back buffer.</summary>
        public void BeginDraw() { }
    }
}
