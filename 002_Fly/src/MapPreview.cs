/*
 * Shows a small screen-space preview of a level: its terrain image, a blurred square behind it and
 * up to ten background layer images. ShowAt picks the level and the position and shows the
 * sprites. Update must then run each frame to size, order and place them from the level's info,
 * and Hide or Shutdown hides them all again.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class MapPreview
    {
        
        Sprite terrain = new Sprite();
        Sprite fader = new Sprite();

        /// <summary>
        /// Fixed pool of ten layer sprites; a level that lists more layers shows only its first
        /// ten.
        /// </summary>
        Sprite[] layers = new Sprite[10];

        LevelSelectState.LevelDot currLevel;

        public bool TransitionOut = false;

        public MapPreview()
        {
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i] = new Sprite();
                layers[i].Scale = Vector2.Zero;
                layers[i].RenderMode = Culler.RenderMode.ScreenSpace;
            }

            fader.SetTexture("UI/Global/squareblur");
        }

        Vector2 previewPos;
        bool visible;
        float totalTime = 0;

        float scale = 0;

        /// <summary>
        /// Resets the timer, stores the position and the level, and shows the terrain with the
        /// level's terrain texture.
        /// </summary>
        public void ShowAt(LevelSelectState.LevelDot level, Vector2 prevPos)
        {
            totalTime = 0;
            previewPos = prevPos;
            currLevel = level;

            Levels.LevelInfo info = Levels.GetLevelInfoFor(currLevel.filename);

            visible = true;

            int i;
            // Shows every layer the level lists, up to the number of layer sprites; the rest
            // are hidden.
            for (i = 0; i < info.layerImageNames.Count && i < layers.Length; i++)
            {
                
                layers[i].Show();
            }
            for (; i < layers.Length; i++)
            {

                layers[i].Scale = new Vector2(.1f);
                layers[i].Hide();
            }

            fader.Show();
            fader.Alpha = 50;

            terrain.Show();

            terrain.SetTexture(info.terrainName);
            
        }

        public bool Visible
        {
            get { return visible; }
        }

        public void Update(float delta)
        {

            Vector2 p = previewPos;

            
            totalTime += delta;
            

            // Nothing is placed until a level with a file name has been chosen.
            if (currLevel.filename == null) return;
            Levels.LevelInfo info = Levels.GetLevelInfoFor(currLevel.filename);


            // The terrain is fitted to a 273x136 box and centered on the preview position.
            terrain.Size = MoreMath.GetUniformSizeForMaxSize(
                new Vector2(terrain.textureWidth, terrain.textureHeight), new Vector2(273, 136));
                terrain.Origin = new Vector2(.5f, .5f);
            terrain.Z = .6f;
            terrain.Position = p;
            terrain.RenderMode = Culler.RenderMode.ScreenSpace;

            Vector2 worldSize = new Vector2(2048, 1024) * new Vector2(scale);

            fader.Size = worldSize;
            fader.Origin = new Vector2(.5f, .5f);
            // The fader sits just below the terrain in Z, at 0.5999. Layers use 0.5 + 0.001*i, so
            // layer 0 is at 0.5 and layer 9 at 0.509.
            fader.Z = terrain.Z - .0001f;
            fader.Position = p;
            fader.RenderMode = Culler.RenderMode.ScreenSpace;

            for (int i = 0; i < info.layerImageNames.Count && i < layers.Length; i++)
            {
                
                layers[i].Origin = new Vector2(.5f, .5f);
                layers[i].Size = MoreMath.GetUniformSizeForMaxSize(
                    new Vector2(layers[i].textureWidth, layers[i].textureHeight), new Vector2(273, 136));
                layers[i].Z = .5f + .001f*i;


                Vector2 offset = info.backgroundOffsets[i];
                layers[i].SetTexture(info.layerImageNames[i]);
                
                // The vertical offset is limited to [0, 768 - texture height], and that limit is
                // itself kept within 0..1024. A 500-pixel-tall layer allows at most 268, while a
                // 900-pixel one forces 0.
                offset.Y = MoreMath.Clamp(offset.Y, 0, MoreMath.Clamp(768 - layers[i].textureHeight, 0, 1024));

                layers[i].Position = p + offset*scale;
            }
        }

        public void Hide()
        {
            visible = false;
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i].Hide();
            }
            fader.Hide();
            terrain.Hide();
        }

        /// <summary>
        /// Also clears TransitionOut.
        /// </summary>
        public void Shutdown()
        {
            TransitionOut = false;
            Hide();
            visible = false;
        }
    }
}
