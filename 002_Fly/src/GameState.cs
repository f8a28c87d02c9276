/*
 * Base class for game screens, holding state shared by all of them in static fields. Each
 * constructor registers its instance in a static map keyed by StateType so GetState can find it
 * later, and the first one constructed also builds the shared full-screen fade sprite. Init resets
 * the requested next state and creates the letterbox bars once; Update then slides those bars in
 * or out each frame according to SetWideScreen. ShowTransition and HideTransition step a fade to
 * black, with bloom and blur, and back again, each returning true when finished; a subclass
 * requests a switch by setting nextState.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Fly
{
    class GameState
    {
        /// <summary>
        /// Set by subclasses to request a switch; Init resets it to None.
        /// </summary>
        protected GameStateType nextState;

        public GameStateType NextState
        {
            get { return nextState; }
        }

        /// <summary>
        /// Whichever state most recently ran Update.
        /// </summary>
        public static GameState Active;

        
        /// <summary>
        /// Shared by all states; each constructor overwrites it with the manager it was given.
        /// </summary>
        protected static ContentManager content;
        
        public static Sprite transition;

        public static Sprite black;
        /// <summary>
        /// Gates the forwarded input handlers; true from Init until Shutdown.
        /// </summary>
        bool active = false;

        public GameState(ContentManager con)
        {
            content = con;
            // StateType is virtual, so this call already reaches the subclass override during
            // construction and registers under its key. Dictionary.Add throws on a duplicate key,
            // so only one instance per state type can be constructed.
            stateMap.Add(StateType(), this);

            // The sprites are static, so only the first state constructed creates them; transition
            // starts one screen width to the left, and black starts transparent and far off
            // screen.
            if (transition == null)
            {
                transition = new Sprite();
                transition.RenderMode = Culler.RenderMode.ScreenSpace;
                transition.Z = 1;
                transition.Origin = new Vector2(0.0f);
                transition.Show();

                black = new Sprite();
                black.SetTexture("whitepixel");
                black.Z = 1;
                black.Color = Color.White;
                black.Alpha = 0;
                black.RenderMode = Culler.RenderMode.ScreenSpace;
                black.Size = new Vector2(1.5f, 1) * ViewContext.Active.camera.screenSize;
                black.Show();

                transition.Position = -new Vector2(ViewContext.Active.camera.screenSize.X , 0);
                black.Position = new Vector2(- 10000, 0);
            }
        }

        public static GameState GetState(GameStateType t)
        {
            // The indexer throws KeyNotFoundException if no state of that type has been
            // constructed.
            return stateMap[t];
        }

        public virtual GameStateType StateType()
        {
            return GameStateType.None;
        }

        public virtual void Init()
        {
            nextState = GameStateType.None;
            active = true;

            // Bars are created once and shared, one 128-wide sprite per column plus one extra to
            // cover a remainder; e.g. a 1280-wide view gives 1280 / 128 + 1 = 11 pairs.
            if (widescrTop == null)
            {
                float width = Game1.fullView.view.Width;
                widescrTop = new Sprite[(int)width / 128 + 1];
                widescrBottom = new Sprite[widescrTop.Length];
                for (int i = 0; i < widescrTop.Length; i++)
                {
                    widescrTop[i] = new Sprite("whitepixel");
                    widescrTop[i].FilterMode = Renderable.Filter.Point;
                    widescrBottom[i] = new Sprite("whitepixel");
                    widescrBottom[i].FilterMode = Renderable.Filter.Point;

                    widescrBottom[i].Position = new Vector2(i * widescrTop[i].Size.X, Game1.fullView.view.Height + widescrTop[i].Size.Y - widescreenSize);
                }
            }
        }

        static Dictionary<GameStateType, GameState> stateMap = new Dictionary<GameStateType, GameState>();

        protected SoundMgr.SoundInstance music;

        public static bool ShowTransition(float delta)
        {
            // Already mostly opaque: counts as finished without touching the effects.
            if (black.Alpha > 200)
                return true;
            black.Z = 0.99f;
            black.Show();
            float alpha = black.Alpha;
            // Alpha grows faster as it rises; e.g. alpha 100 with delta 0.016 becomes 100 + 1 +
            // 3.2 = 104.2, stored as 104. The clamp keeps it in byte range and at least 1, so the
            // next step still grows it.
            alpha+=1 + alpha*delta*2;
            alpha = MoreMath.Clamp(alpha, 1, 255);
            black.Alpha = (byte)alpha;
            // The sprite is enlarged and centred on the camera with a 0.5 origin so it covers the
            // whole view.
            black.Size = new Vector2(3000, 4000);
            black.Position = ViewContext.Active.camera.Center;
            black.RenderMode = Culler.RenderMode.ScreenSpace;

            black.Origin = new Vector2(0.5f);

            Game1.Bloom += delta * 0.25f;
            Game1.Blur += delta * 4;

            if (Game1.Bloom > 3)
                Game1.Bloom = 3;
            if (Game1.Blur > 3)
                Game1.Blur = 3;

            // Completion is decided by the bloom threshold rather than the alpha: once the
            // threshold falls below zero, the fade counts as finished.
            Game1.BloomThreshold -= delta * 0.5f;
            if (Game1.BloomThreshold < 0)
                return true;
            return false;
        }

        public static bool HideTransition(float delta)
        {
            // Done only once alpha is exactly 0.
            if (black.Alpha == 0)
                return true;
            
            black.Z = 0.9f;
            // The lerp moves alpha a fraction delta*4 of the way to 0, and the byte cast
            // truncates, so small values still reach 0; e.g. alpha 3 with delta 0.016 gives 2.808,
            // stored as 2.
            black.Alpha = (byte)MoreMath.Lerp(black.Alpha, 0, delta * 4);

            Game1.BloomThreshold += delta;

            Game1.Blur -= delta;

            if (Game1.BloomThreshold > 1)
                Game1.BloomThreshold = 1f;
            
            return false;
        }

        /// <summary>
        /// Each frame marks this as the active state and eases the letterbox bars; Init must
        /// already have run on some state, because the bar arrays are created there.
        /// </summary>
        public virtual void Update(float delta)
        {
            Active = this;
            
            for (int i = 0; i < widescrTop.Length; i++)
            {
                widescrTop[i].Show();
                widescrBottom[i].Show();
            }


            if (music != null)
                music.soundType = SoundMgr.SoundInstance.SoundType.Music;


            Vector2 widescrSize = new Vector2(ViewContext.Active.camera.screenSize.X, widescreenSize);

            float height = Game1.fullView.view.Height;

            for (int i = 0; i < widescrTop.Length; i++)
            {
                byte a = widescrTop[i].Alpha;

                a = 255;

                // Top bars hang from the top edge with a top-left origin; with 256-tall bars and
                // widescreenSize 125 the target Y is -131, leaving 125 pixels visible, and with 0
                // they move fully off screen.
                float desiredYTop = -widescrTop[i].Size.Y + widescreenSize;

                // Lerping by delta*8 eases each bar toward its target instead of jumping there.
                widescrTop[i].Position = new Vector2(i * widescrTop[i].Size.X + 0,
                    MoreMath.Lerp(widescrTop[i].Position.Y, desiredYTop, delta * 8));



                widescrTop[i].Origin = new Vector2(0, 0);
                widescrTop[i].SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipVertically;
                widescrTop[i].RenderMode = Culler.RenderMode.ScreenSpace;
                widescrTop[i].Color = new Color(0, 0, 0, (int)a);
                widescrTop[i].Z = 0.91f;
                widescrTop[i].Size = new Vector2(128, 256);

                // Bottom sprite

                float desiredYBot = height + widescrTop[i].Size.Y - widescreenSize;

                // Bottom bars use a bottom-left origin, so a target of height + 256 - 125 puts
                // their top edge 125 pixels above the bottom of the view.
                widescrBottom[i].Position = new Vector2(i * widescrTop[i].Size.X,
                    MoreMath.Lerp(widescrBottom[i].Position.Y, desiredYBot, delta * 8));

                widescrBottom[i].Origin = new Vector2(0, 1);
                widescrBottom[i].RenderMode = Culler.RenderMode.ScreenSpace;
                widescrBottom[i].Color = new Color(0, 0, 0, (int)a);
                widescrBottom[i].Z = 0.91f;
                widescrBottom[i].Size = new Vector2(128, 256);



            }
        }
        static float widescreenSize = 0;
        static Sprite[] widescrTop;
        static Sprite[] widescrBottom;

        public virtual void ProcessInput()
        {

        }

        /// <summary>
        /// Stops this state's music and stops forwarding input.
        /// </summary>
        public virtual void Shutdown()
        {
            if (music != null)
                music.Stop();

            active = false;
        }



        public virtual void handleGamepadButtonDown(InputDevice index, Buttons b) { }
        public virtual void handleGamepadButtonUp(InputDevice index, Buttons b) { }
        public virtual void handleKeyDown(Keys key) { }
        public virtual void handleKeyUp(Keys key) { }
        public virtual void handleMouseUp(Buttons button) { }
        public virtual void handleMouseDown(Buttons button) { }

        /// <summary>
        /// Forwards to the overridable handler only while the state is active.
        /// </summary>
        void input_gamepadButtonDown(InputDevice index, Buttons button)
        {
            if (active)
            {
                handleGamepadButtonDown(index, button);
            }
        }

        void input_gamepadButtonUp(InputDevice index, Buttons button)
        {
            if (active)
            {
                handleGamepadButtonUp(index, button);
            }
        }


        /// <summary>
        /// Any nonzero argument gives 125-pixel bars and zero hides them; Update eases the bars to
        /// the new size over the following frames.
        /// </summary>
        public static void SetWideScreen(float f)
        {
            if (f == 0)
                widescreenSize = f;
            else
                widescreenSize = 125;
        }
    }
}
