/*
 * Runs the game's main loop and holds the shared services that the rest of the program reaches
 * through static fields: input, renderer, graphics, content, the current game state, the views and
 * the random source. The constructor wires the input events. Initialize loads saved settings and
 * uses them to decide whether to add the bloom post-process, and LoadContent builds the full and
 * split-screen views, the renderer and the first (loading) state. Update advances the world in
 * fixed 1/60-second steps and switches states when the current one asks, while Draw renders
 * terrain, world-space sprites and screen-space sprites through the culler. Key, gamepad and mouse
 * events are dropped while the window is inactive; otherwise they go to the UI, the settings
 * overlay or the current state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BloomPostprocess;

namespace Fly
{
    class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Shared path grid. It is built in InitGame and refreshed on every Update call, and its
        /// worker thread is started and stopped through the static helpers below.
        /// </summary>
        public static Pathfinder pather = new Pathfinder();
        /// <summary>
        /// Back-buffer size requested in Initialize. The cameras in LoadContent are also built from
        /// these numbers rather than from the viewport.
        /// </summary>
        int scrWidth = 1280;
        int scrHeight = 768;

        public static InputComponent input;
        public static Renderer renderer;
        public static GraphicsDeviceManager graphics;
        public static ContentManager content;

        public static Scenery scenery;

        private static SettingsUI settings;

        public static GameState loadingState;
        /// <summary>
        /// State that receives input and updates. It starts as loadingState and is replaced in
        /// Update whenever its NextState is set.
        /// </summary>
        public static GameState currState;

        /// <summary>
        /// Post-process values that are copied into the bloom settings on every fixed step. Unlike
        /// the three properties below, these public fields are not clamped.
        /// </summary>
        public static float Saturation = 1;
        private static float bloomVal = 1f;
        private static float bloomThreshold = .65f;
        private static float blur = 1.25f;
        public static float BaseIntensity = 1;
        public static float Sepia = 0f;
        /// <summary>
        /// Bloom intensity, clamped to 0..10 on assignment, so setting 12 stores 10 and setting -1
        /// stores 0.
        /// </summary>
        public static float Bloom 
        { 
            get { return bloomVal; }
            set
            {
                bloomVal = MoreMath.Clamp(value, 0.0f, 10.0f);
            }
        }
        /// <summary>
        /// Brightness threshold for bloom, clamped to 0..1.
        /// </summary>
        public static float BloomThreshold
        {
            get { return bloomThreshold; }
            set
            {
                bloomThreshold = MoreMath.Clamp(value, 0.0f, 1.0f);
            }
        }
        /// <summary>
        /// Blur amount for bloom, clamped to 0..4.
        /// </summary>
        public static float Blur 
        { 
            get { return blur; }
            set
            {
                blur = MoreMath.Clamp(value, 0.0f, 4.0f);
            }
        }


        /// <summary>
        /// Seeded once in the constructor from the current clock milliseconds; both RandMinMax
        /// overloads draw from it.
        /// </summary>
        public static System.Random Rand;

        /// <summary>
        /// Stays null in compatibility mode. Every use checks for null, so the game runs without
        /// the post-process in that mode.
        /// </summary>
        public BloomComponent bloom = null;
        private Sprite tempBG = new Sprite();
        // Our testing font
        public static SpriteFont testfont;

        /// <summary>
        /// Whole-screen view plus top and bottom halves for two players, all set up in LoadContent.
        /// Draw always makes fullView the active view.
        /// </summary>
        public static ViewContext fullView = new ViewContext();
        public static ViewContext player1View = new ViewContext();
        public static ViewContext player2View = new ViewContext();

        /// <summary>
        /// Time scale applied to world, object, scenery, debris and grass updates, and to effects
        /// outside the editor. Cameras, UI, states and music use the unscaled step.
        /// </summary>
        public static float timeMod = 1f;

        private TerritoryRendering territory;

        /// <summary>
        /// Toggled with Ctrl+D. While it is false, debug shapes are still collected each frame but
        /// are cleared without being drawn.
        /// </summary>
        private bool doDebugDraw = false;

        protected override void Initialize()
        {

            // Static reference to the same content manager, so the root directory set below
            // applies to it too.
            content = Content;
            
            UIElement.content = content;

            // Set our content manager root directory
            Content.RootDirectory = "Content";

            // The input component is created in the constructor, so it already exists when
            // Initialize adds it here.
            this.Components.Add(input);
            // Settings must be loaded before the bloom decision and the fullscreen flag below read
            // them.
            SavedData.LoadSettings();

            if(!SavedData.settings.compatibilityMode)
                bloom = new BloomComponent(this);
            if (bloom != null)
            {
                Components.Add(bloom);
                // Starts from preset 5. Update then overwrites most of these values from the
                // static fields on each step.
                bloom.Settings = BloomSettings.PresetSettings[5];
            }
            
            // VSync is off; the simulation's pace comes from the fixed-step accumulator in Update
            // instead.
            graphics.SynchronizeWithVerticalRetrace = false;
            graphics.PreferredBackBufferWidth = scrWidth;
            graphics.PreferredBackBufferHeight = scrHeight;

            graphics.IsFullScreen = SavedData.settings.fullscreen;
            graphics.ApplyChanges();

            GOUpdater.NumObjTypes = CannonObjType.NumObjTypes;
            GOUpdater.Initialize(new Vector2(-500, -500), 250, 250, 3000, 2000);
            NetGame.Init();
            base.Initialize();
        }

        /// <summary>
        /// Cleared while the window is deactivated. Every input handler returns early while it is
        /// false.
        /// </summary>
        bool WindowActive = true;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            
            renderer = new Renderer();
            Culler.Renderer = renderer;

            input = new InputComponent(this);
            // Every input event lands in the handlers below, which route it to the UI, the
            // settings overlay or the current state.
            input.keyPress += new keyDelegate(OnKeyDown);
            input.keyRelease += new keyDelegate(OnKeyUp);
            input.onGamepadButtonDown += new gamepadButtonDelegate(input_gamepadButtonDown);
            input.onGamepadButtonUp += new gamepadButtonDelegate(input_gamepadButtonUp);
            input.mouseButtonDown += new mouseButtonDelegate(input_mouseButtonDown);
            input.mouseButtonUp += new mouseButtonDelegate(input_mouseButtonUp);

            Rand = new System.Random(System.DateTime.Now.Millisecond);
        }

        

        protected override void LoadContent()
        {
            TSContentMgr.content = content;
            TSContentMgr.graphics = GraphicsDevice;

            territory = new TerritoryRendering();

            Writer.Init("SoupOfJustice50");

            fullView.view = graphics.GraphicsDevice.Viewport;
            fullView.camera = new Camera(scrWidth, scrHeight);

            // Add halves
            player1View.view = fullView.view;
            // Player 1 gets the top half: same X, Y and width as the full view, with half the
            // height, so 768 becomes 384.
            player1View.view.Height = fullView.view.Height / 2;
            player1View.camera = new Camera(scrWidth, scrHeight / 2);

            player2View.view = fullView.view;
            // Y is read from the still-full height before the height is halved. With 768 rows, Y
            // becomes 384 and then Height becomes 384, so player 2 covers the bottom half;
            // swapping these two lines would put Y at 192.
            player2View.view.Y = player2View.view.Height / 2;
            player2View.view.Height = player2View.view.Height / 2;
            player2View.camera = new Camera(scrWidth, scrHeight / 2);

            ViewContext.Active = fullView;

            Slot.LoadSlotDefs();

            // Initialize our rendering context
            Texture2D whitePixel = TextureMgr.GetTexture("whitepixel");
            // The renderer is initialized with the device and white pixel before DebugDraw.Init
            // and InitGame, which both receive it.
            renderer.Initialize(graphics.GraphicsDevice, whitePixel);

            DebugDraw.Init(renderer, Content);
            InitGame();
            
            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            // Pathfinder.Dispose is static and runs before the content is unloaded.
            Pathfinder.Dispose();
            Content.Unload();
            base.UnloadContent();
        }

        /// <summary>
        /// While the settings overlay is visible, gamepad presses go only to it; otherwise they go
        /// to the current state.
        /// </summary>
        void input_gamepadButtonDown(InputDevice i, Buttons button)
        {
            if (!WindowActive) return;

            if (settings.Visible)
            {
                settings.HandleButtonDown(i, button);
                return;
            }
            currState.handleGamepadButtonDown(i, button);
        }

        void input_gamepadButtonUp(InputDevice i, Buttons button)
        {
            if (!WindowActive) return;

            if (settings.Visible)
            {
                settings.HandleButtonUp(i, button);
                return;
            }

            currState.handleGamepadButtonUp(i, button);
        }

        /// <summary>
        /// Defaults to a 100x50 size, which selects the large keyboard images.
        /// </summary>
        public static string GetImageForButton(Buttons button, InputDevice device)
        {
            return GetImageForButton(button, device, new Vector2(100, 50));
        }

        /// <summary>
        /// Picks the prompt image path for a button: the keyboard gets key images and any other
        /// device gets gamepad images. Buttons not listed return an empty string. For keyboard A, B
        /// and Y, a desired width of 50 or less selects the small variant; for example, width 40
        /// gives the small Enter key for A.
        /// </summary>
        public static string GetImageForButton(Buttons button, InputDevice device, Vector2 desiredSize)
        {
            if (device == InputDevice.Keyboard)
            {

                if (button == Buttons.A)
                {
                    if (desiredSize.X <= 50)
                    {
                        return "UI/Global/btn_sm_key_rect_Enter_med";
                    }
                    return "UI/Global/btn_key_rect_Enter_med";
                }

                if (button == Buttons.B)
                {
                    if (desiredSize.X <= 50)
                    {
                        return "UI/Global/btn_sm_key_rect_Shift_med";
                    }
                    return "UI/Global/btn_key_rect_Shift_med";
                }
                if (button == Buttons.X)
                {
                    return "UI/Global/key_x_med";
                }
                if (button == Buttons.Y)
                {
                    if (desiredSize.X <= 50)
                    {
                        return "UI/Global/btn_sm_key_rect_Space_med";
                    }
                    return "UI/Global/btn_key_rect_Space_med";
                }
                if (button == Buttons.Start)
                {
                    return "UI/Global/btn_key_rect_Enter_med";
                }
                if (button == Buttons.DPadUp)
                {
                    return "UI/Global/btn_key_up_med";
                }

                
            }
            else
            {
                if (button == Buttons.A)
                {
                    return "UI/Global/btn_sm_xbox_a_med";
                }

                if (button == Buttons.B)
                {
                    return "UI/Global/btn_sm_xbox_b_med";
                }
                if (button == Buttons.X)
                {
                    return "UI/Global/btn_sm_xbox_x_med";
                }
                if (button == Buttons.Y)
                {
                    return "UI/Global/btn_sm_xbox_y_med";
                }
                if (button == Buttons.Start)
                {
                    return "UI/Global/btn_xbox_start_med";
                }
                if (button == Buttons.DPadUp)
                {
                    return "UI/Global/btn_xbox_dpad_up_med";
                }

                
            }
            return "";
        }

        /// <summary>
        /// Maps the right mouse button to A and the middle button to B; any other button gives the
        /// value 0.
        /// </summary>
        private Buttons GetButtonForMouseButton(Buttons button)
        {
            if (button == Buttons.MouseRightButton)
            {
                return Buttons.A;
            }
            else if (button == Buttons.MouseMiddleButton)
            {
                return Buttons.B;
            }
            return 0;
        }

        /// <summary>
        /// Translates keyboard keys into gamepad buttons so states can handle both alike. Enter
        /// maps to A, Shift to B, X to X and Space to Y. Backspace and Escape map to Back, and WASD
        /// and the arrow keys map to the D-pad. Any other key gives 0.
        /// </summary>
        private Buttons GetButtonForKey(Microsoft.Xna.Framework.Input.Keys key)
        {
            if (key == Microsoft.Xna.Framework.Input.Keys.Space)
            {
                return Buttons.Y;
            }
            else if (key == Microsoft.Xna.Framework.Input.Keys.X)
            {
                return Buttons.X;
            }
            else if (key == Microsoft.Xna.Framework.Input.Keys.Enter)
            {
                return Buttons.A;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.LeftShift || key == Microsoft.Xna.Framework.Input.Keys.RightShift)
            {
                return Buttons.B;
            }
            if (key== Microsoft.Xna.Framework.Input.Keys.Back)
            {
                return Buttons.Back;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.Escape)
            {
                return Buttons.Back;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.D)
            {
                return Buttons.DPadRight;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.S)
            {
                return Buttons.DPadDown;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.W)
            {
                return Buttons.DPadUp;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.A)
            {
                return Buttons.DPadLeft;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.Right)
            {
                return Buttons.DPadRight;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.Down)
            {
                return Buttons.DPadDown;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.Up)
            {
                return Buttons.DPadUp;
            }
            if (key == Microsoft.Xna.Framework.Input.Keys.Left)
            {
                return Buttons.DPadLeft;
            }
            return 0;
        }

        /// <summary>
        /// Shuts down player structures 0 and 1, where present, before the base exit handling runs.
        /// </summary>
        protected override void OnExiting(Object sender, EventArgs args)
        {
            if (Structure.PlayerMap.ContainsKey(0))
            {
                Structure.PlayerMap[0].Shutdown();
            }
            if(Structure.PlayerMap.ContainsKey(1))
            {
                Structure.PlayerMap[1].Shutdown();
            }
            
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Reactivation restores input and sound and refreshes the terrain render targets.
        /// </summary>
        protected override void OnActivated(object sender, EventArgs args)
        {
            WindowActive = true;
            BattleMusic.Mute = false;
            SoundMgr.Mute = false;
            Terrain.RefreshRenderTargets();
            base.OnActivated(sender, args);
        }

        /// <summary>
        /// Losing focus blocks input, mutes music and sounds, and pauses an active campaign.
        /// </summary>
        protected override void OnDeactivated(object sender, EventArgs args)
        {
            WindowActive = false;
            BattleMusic.Mute = true;
            SoundMgr.Mute = true;

            if(GameState.Active is CampaignState)
            {
                (GameState.Active as CampaignState).Pause();
            }

            base.OnDeactivated(sender, args);
        }

        internal static void ShowSettings()
        {
            settings.Visible = true;
        }

        /// <summary>
        /// The global keys (Escape on the title screen, Ctrl+D and U) are checked first and do not
        /// stop processing. Next the UI roots may consume the key, then the settings overlay gets
        /// it. Finally the current state receives both the raw key and its mapped button.
        /// </summary>
        public void OnKeyDown(Microsoft.Xna.Framework.Input.Keys key)
        {
            if (!WindowActive) return;

            // Escape on the title screen exits only when the title's options menu is closed.
            if (GameState.Active == LoadingState.titleState && key == Keys.Escape
                && !(LoadingState.titleState as TitleState).IsOptionsOpen())
            {
                Exit();
            }
            if (key == Keys.D)
            {

                if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
                {
                    doDebugDraw = !doDebugDraw;
                }
            }
            // U marks both named characters and every level in Levels.levelInfos as unlocked in
            // the saved data.
            if (key == Keys.U)
            {
                SavedData.SetCharacterUnlocked("Prince");
                SavedData.SetCharacterUnlocked("Princess");
                for (int i = 0; i < Levels.levelInfos.Count; i++)
                {
                    SavedData.SetLevelUnlocked(Levels.levelInfos[i].filename);
                }
            }

            if(UIManager.HandleKeyDown(key))
            {
                return;
            }

            if (settings.Visible)
            {
            
                settings.HandleButtonDown(InputDevice.Keyboard, GetButtonForKey(key));
                return;
            }

            currState.handleKeyDown(key);
            // Unmapped keys still reach this call, with a button value of 0.
            currState.handleGamepadButtonDown(InputDevice.Keyboard, GetButtonForKey(key));
        }

        public void OnKeyUp(Microsoft.Xna.Framework.Input.Keys key)
        {
            if (!WindowActive) return;

            if (settings.Visible)
            {
                settings.HandleButtonUp(InputDevice.Keyboard, GetButtonForKey(key));
                
                return;
            }

            currState.handleKeyUp(key);
            currState.handleGamepadButtonUp(InputDevice.Keyboard, GetButtonForKey(key));
        }

        /// <summary>
        /// Mouse buttons are forwarded only while the current state is an EditorState; in any other
        /// state they are ignored here.
        /// </summary>
        void input_mouseButtonUp(Buttons button)
        {
            if (!WindowActive) return;

            if (currState is EditorState)
            {
                currState.handleMouseUp(button);
            }
        }

        void input_mouseButtonDown(Buttons button)
        {
            if (!WindowActive) return;

            if (currState is EditorState)
            {
                currState.handleMouseDown(button);

            }
        }

        public static void StopPathThread()
        {
            pather.StopPathThread();
        }

        public static void StartPathThread()
        {
            pather.StartPathThread();
        }

        /// <summary>
        /// The loading state becomes the current state and is initialized here, so Update always
        /// has a state to run. The path grid is built last.
        /// </summary>
        private void InitGame()
        {
            /// Terrain Required for Cannon/Structures
            Terrain.Initialize(Content, graphics.GraphicsDevice, renderer);


            settings = new SettingsUI();
            scenery = new Scenery(content);
            
            WorldManager.world = new World();
            
            loadingState = new LoadingState(content);
            currState = loadingState;
            currState.Init();


            pather.InitGrid(12f, 2048, 1024);
        }

        /// <summary>
        /// Returns a uniform float in [min, max); for example, min 2, max 4 and NextDouble 0.25
        /// give 2.5.
        /// </summary>
        public static float RandMinMax(float min, float max)
        {
            return min + (float)Rand.NextDouble() * (max - min);
        }

        /// <summary>
        /// The integer result includes both ends. For min 2 and max 5 the span is 4, so Next() % 4
        /// gives 0..3 and the result is 2..5.
        /// </summary>
        public static int RandMinMax(int min, int max)
        {
            return min + ((Rand.Next()) % (max + 1 - min));
        }

        float delta;
        float totalTime;

        Sprite cursor;

        /// <summary>
        /// Counts fixed steps since the last Draw. A second step with no Draw in between clears the
        /// debug shapes left from the first.
        /// </summary>
        int framesWithoutFlush = 0;
        Vector2 pathStart;
        private float timeSinceLastFrame;
        /// <summary>
        /// Each call adds the elapsed time to an accumulator and runs at most one fixed 1/60-second
        /// step once the accumulator reaches 1/60, keeping the remainder. With calls 0.03 s apart,
        /// the remainder is 0.0133 after the first step and 0.0267 after the second, so it grows
        /// while calls come slower than 60 per second. The shot-count text, the settings overlay
        /// and the path grid refresh run on every call with the real elapsed time.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Full elapsed time in seconds, including any whole seconds of a long gap.
            delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            totalTime += delta;

            int numShots = GOUpdater.GetAllObjsByType(CannonObjType.Shot).Count;
            DebugDraw.DrawText("NumShots "+numShots , Color.White);

            settings.Update(delta);


            pather.RefreshGrid(10);

            this.timeSinceLastFrame += delta;

            if (this.timeSinceLastFrame >= 1f/60f)
            {
                // Inside the step, every system sees exactly 1/60 s. Draw's scenery update also
                // uses this value, unless the call ran no step and delta still holds the real
                // elapsed time.
                delta = 1f / 60f;
                this.timeSinceLastFrame -= 1f/60f;
                KeyboardState keyState = Keyboard.GetState();

                // Debug key B stamps a terrain shard at the mouse's world position on every step
                // while it is held.
                if (keyState.IsKeyDown(Keys.B))
                {

                    Vector2 worldPointerPos = input.GetMouseWorldPos();

                    Terrain.StampTerrain("Buildings/MountainMover/shard", worldPointerPos, MoreMath.PI * 0.5f + 2f, new Vector2(.5f, 1f));

                }

                // Debug key T draws a 10 by 10 grid of circles starting at the mouse's world
                // position. The circles are 7 units apart with radius 3.5, so the grid spans 63
                // units each way, and each circle is red where the terrain collides.
                if (Keyboard.GetState().IsKeyDown(Keys.T))
                {
                    Terrain.DebugDisplay();
                    Vector2 start = ViewContext.Active.camera.ScreenToWorld(new Vector2(Mouse.GetState().X, Mouse.GetState().Y));

                    float density = 7f;
                    float width = 10f;
                    for (int i = 0; i < width; i++)
                    {
                        for (int j = 0; j < width; j++)
                        {
                            Vector2 pos = start + new Vector2(i * density, j * density);
                            if (Terrain.PointCollide(pos, density / 2))
                            {
                                DebugDraw.DrawCircle(pos, density / 2, Color.Red);
                            }
                            else
                            {
                                DebugDraw.DrawCircle(pos, density / 2, Color.White);
                            }
                        }
                    }
                }
                // Bloom saturation is forced to 1; the other values mirror the static tuning
                // fields.
                if (bloom != null)
                {
                    bloom.Settings.BaseSaturation = Saturation;
                    bloom.Settings.BloomIntensity = Bloom;
                    bloom.Settings.BloomSaturation = 1;
                    bloom.Settings.BloomThreshold = BloomThreshold;
                    bloom.Settings.BlurAmount = Blur;
                    bloom.Settings.Sepia = Sepia;
                    bloom.Settings.BaseIntensity = BaseIntensity;
                }

                
                
                WorldManager.Update(delta*timeMod);

                fullView.camera.Update(delta);
                player1View.camera.Update(delta);
                player2View.camera.Update(delta);

                UnlockManager.Update(delta);
                UIManager.Update(delta);
                NetGame.Update();
                
                // In the editor, effects run at normal speed regardless of timeMod.
                if (currState.StateType() == GameStateType.Editing)
                {
                    GEffect.UpdateAll(delta);
                }
                else
                {
                    GEffect.UpdateAll(delta * Game1.timeMod);
                }

                GOUpdater.Update(delta*timeMod);

                DamageMarkerUI.Update(delta);

                // The state change happens before the update, so a newly chosen state is
                // initialized and updated in the same step. Quit exits instead of switching.
                GameStateType nextState = currState.NextState;
                
                if (nextState != GameStateType.None)
                {
                    if (nextState == GameStateType.Quit)
                    {
                        this.Exit();
                    }
                    else
                    {
                        currState.Shutdown();
                        currState = GameState.GetState(nextState);
                        currState.Init();
                    }
                }
                
                currState.Update(delta);
                currState.ProcessInput();
                
                Terrain.Update(delta);

                scenery.Update(delta*timeMod);

                // Debris, grass, the text writer and the battle music update only after loading
                // has finished.
                if(LoadingState.doneLoading)
                {
                    DebrisManager.Update(delta*timeMod);
                    Grass.Update(delta*timeMod);
                    Writer.Update(delta);
                    BattleMusic.Update(delta);
                }

                if (framesWithoutFlush >= 1)
                {
                    DebugDraw.Clear();
                }
                framesWithoutFlush++;


            }

            // Runs on every call, so a compatibility-mode change reaches the particle system even
            // when no step ran.
            ParticleSystem.compatibilityMode = SavedData.settings.compatibilityMode;
            base.Update(gameTime);
        }

        /// <summary>
        /// Renders the full view only. Outside compatibility mode the territory renders first, and
        /// the terrain always renders before bloom begins and the screen clears to white.
        /// World-space sprites are drawn next, then base.Draw runs the components (bloom included),
        /// then screen-space sprites are drawn. Debug shapes are drawn only when toggled;
        /// afterwards they are always cleared and the step counter is reset.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            ViewContext.Active = fullView;
            graphics.GraphicsDevice.Viewport = ViewContext.Active.view;

            if (!SavedData.settings.compatibilityMode)
                territory.RenderFor(ViewContext.Active, graphics.GraphicsDevice, renderer);

            Terrain.Render(ViewContext.Active);

            if(bloom != null)
                bloom.BeginDraw();

            graphics.GraphicsDevice.Clear(Color.White);
            

            if (!SavedData.settings.compatibilityMode)
                territory.UpdateFor(ViewContext.Active);

            // Uses whatever delta Update last left behind.
            scenery.UpdateForView(ViewContext.Active.camera, delta);

            ViewContext.Active = fullView;

            Culler.Render(Culler.RenderMode.WorldSpace);

            base.Draw(gameTime);
            Culler.Render(Culler.RenderMode.ScreenSpace);
            if (doDebugDraw)
            {
                DebugDraw.Flush();
            }

            DebugDraw.Clear();
            framesWithoutFlush = 0;
        }
    }
}
