/*
 * Runs the title screen: a level is loaded as a live backdrop, a mouse-driven air commander flies
 * over it, and a menu card slides up once the title text is dismissed. Init clears structures and
 * shots, loads that backdrop and starts the music at zero volume; Update then works in one of two
 * modes. In MainMenu the current choice is copied into the level-select and army-select states.
 * After a confirmed choice the mode becomes LevelSelect, where the card slides away and a screen
 * transition leads to the next state. Gamepad input first dismisses the title text and then drives
 * the menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
   class TitleState : GameState
   {
      /// <summary>
      /// MainMenu lets the player browse options; LevelSelect is the exit sequence after a choice,
      /// not the level-select screen itself.
      /// </summary>
      enum State
      {
         MainMenu,
         LevelSelect
      };

      UIElement titleUI;
      TextSprite localLockText;
      public override GameStateType StateType() { return GameStateType.MainMenu; }
      Sprite[] driveGears = new Sprite[2];
      bool firstEntry = true;
      Vector2 CardPosition = new Vector2(0, 0);
      #region Input

      State state = State.MainMenu;

      /// <summary>
      /// Set by the first gamepad press; until then the card's speed is left unchanged and options
      /// get no gamepad input.
      /// </summary>
      bool titleTextDone = false;

      #endregion

      OptionsUI options;
      bool showOptions;
      /// <summary>
      /// Vertical speed of the options card in pixels per second; positive values move it up the
      /// screen.
      /// </summary>
      float vel;
      float totalTime;
      /// <summary>
      /// Game mode picked on the menu; it keeps its last value while the highlighted option maps to
      /// no mode.
      /// </summary>
      GameStateType cachedNextState;
      Vector2 playerStart = new Vector2(800, 500);

      public TitleState(ContentManager c)
         : base(c)
      {
         options = new OptionsUI(c);
         options.EnableDarken = false;
         options.AddOption("Campaign");
         options.AddOption("Local Multiplayer");
         options.AddOption("Net Multiplayer");
         options.AddOption("Settings");
         options.AddOption("Quit");

         titleUI = UIManager.Load("Content/UI/title.xml", c, null);
         titleUI.Hide();

         localLockText = new TextSprite();
         localLockText.SetFont("SoupOfJustice25", Game1.content);
         localLockText.Color = Color.White;
         localLockText.Origin = new Vector2(0.5f, 0.0f);
         localLockText.DropShadowColor = Color.Black;
         localLockText.DropShadowDist = 1.0f;
      }

      public override void Init()
      {
         // The card starts at the bottom edge of the screen, the lower limit used in Update, and
         // slides up from there.
         options.Position = new Vector2( CardPosition.X, ViewContext.Active.camera.screenSize.Y );
         Terrain.Color = new Color(0,0,0,0);
         TerritoryRendering.RenderTerritory = false;
         showOptions = false;
         DebrisManager.Reset();
         titleTextDone = false;
         ViewContext.Active.camera.ZoomSpeed = 5.0f;
         ViewContext.Active.camera.SetCenter(new Vector2(1024, 512));
         
         //clean up game objects from old screens
         var ls = GOUpdater.GetAllObjsByType(CannonObjType.Structure);
         // Structures and shots left from an earlier screen are flagged for deletion so they do
         // not stay in the backdrop.
         for (int i = 0; i < ls.Count; i++)
         {
            ls[i].Delete = true;
         }
         ls = GOUpdater.GetAllObjsByType(CannonObjType.Shot);
         for (int i = 0; i < ls.Count; i++)
         {
            ls[i].Delete = true;
         }

         vel = 0;

         TransitionToMainMenuState();

         firstEntry = false;
         
         //base menu music
         if (music == null)
         {
            music = SoundMgr.GetInstance("Sound/titlemusic");
            music.IsLooped = true;
         }

         music.Volume = 0;
         music.Play();

         base.Init();
      }

      public bool IsOptionsOpen()
      {
         return options.Visible;
      }

      public override void Shutdown()
      {
         TerritoryRendering.RenderTerritory = true;
         Terrain.Color = Color.White;
         localLockText.Hide();

         DebrisManager.Reset();
         options.Visible = false;
         options.Update(0.0f);

         titleUI.Hide();

         base.Shutdown();
      }

      
      public override void Update(float delta)
      {
         totalTime += delta;
         // LevelSelect runs ShowTransition itself, so the transition is hidden only in the other
         // mode.
         if (state != State.LevelSelect)
         {
            GameState.HideTransition(delta);
         }

         Game1.Sepia = 0.0f;

         titleUI.GetElementByName("version").Text = "Alpha 0.9.1";
         titleUI.GetElementByName("PressStart").GetElementByName("Text").Text = "Press Start";
         // Without a connected first gamepad, the prompt names Enter instead of Start.
         if(!GamePad.GetState(PlayerIndex.One).IsConnected)
         {
            titleUI.GetElementByName("PressStart").GetElementByName("Text").Text = "Press Enter";
         }
         if (titleTextDone)
         {
            // Reversing direction first zeroes any opposite speed, then accelerates at 1800 per
            // second: half a second after showing starts, vel is 900 and the card rises 900 pixels
            // per second.
            if (showOptions) {
               vel += 1800 * delta;
               if (vel < 0) { vel = 0; }
            }
            else
            {
               vel -= 1800 * delta;
               if (vel > 0) { vel = 0; }
            }
         }
         if (vel > 2000) { vel = 2000; }
         if (vel < -2000) { vel = -2000; }
         

         // The card is kept between CardPosition.Y at the top and the screen height at the bottom;
         // LevelSelect waits for it to reach the bottom edge before continuing.
         Vector2 pos = options.Position;
         pos.Y -= delta * vel;

         if (pos.Y < CardPosition.Y)
         {
            pos.Y = CardPosition.Y;
         }
         if (pos.Y > ViewContext.Active.camera.screenSize.Y)
         {
            pos.Y = ViewContext.Active.camera.screenSize.Y;
         }

         options.Position = pos;

         switch (state)
         {
            case State.MainMenu:
               
               // Music rises 0.5 per second, so it reaches full volume two seconds after entry.
               music.Volume = MoreMath.Clamp(music.Volume + delta * 0.5f, 0, 1);

               menuPlayer.Update(delta);
               menuPlayer.commander.Renderable.Show();
               menuPlayer.ProcessInput();

               options.Visible = true;
               GameState.SetWideScreen(0f);
               // Once the title text is gone, its elements are hidden and the card is told to
               // slide in.
               if (titleTextDone)
               {
                  titleUI.GetElementByName("TitleContainer").Hide();
                  titleUI.GetElementByName("PressStart").Hide();
                  showOptions = true;
               }

               ViewContext.Active.camera.MoveSpeed = 5.0f;
               ViewContext.Active.camera.SetDesiredZoom(0.75f);
               ViewContext.Active.camera.SetDesiredCenter(WorldManager.world.Center);

               Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 1.0f, delta * 3.0f);
               Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 1.0f, delta * 5.0f);
               Game1.Saturation = 1.0f;
               Game1.BaseIntensity = 1.0f;
               Game1.Blur = 0.0f;

               if (titleTextDone)
               {
                  menuPlayer.commander.Renderable.Z = Terrain.BaseZ + 0.2f;
                  menuPlayer.commander.pushRadiusMul = 0.0f;
               }

               options.Update(delta);
               string selected = options.SelectedOption();
               // Only these three options map to a mode. The result is pushed every frame to the
               // LevelSelect and ArmySelect states, so they already hold it when the exit sequence
               // finishes.
               if (selected == "Campaign")
               {
                  cachedNextState = GameStateType.Campaign;
               }
               if (selected == "Local Multiplayer")
               {
                  cachedNextState = GameStateType.Multiplayer;
               }
               if (selected == "Net Multiplayer")
               {
                  cachedNextState = GameStateType.NetMultiplayerState;
               }
               (GameState.GetState(GameStateType.LevelSelect) as LevelSelectState).cachedNextState = cachedNextState;
               (GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState = cachedNextState;

               localLockText.Origin = Vector2.Zero;
               if (selected == "Local Multiplayer")
               {
                  localLockText.Text = "(Play Campaign\nif you have trouble!)";
               }
               if (selected == "Net Multiplayer")
               {
                  localLockText.Text = "(Available in final game)";
               }
               // The hint is right-aligned so it ends 50 pixels left of the selected option and 20
               // below it, drawn in screen space over the world.
               localLockText.Origin = new Vector2(1.0f, 0.0f);
               localLockText.Position = options.SelectedOptionPos() + new Vector2(-50, 20);
               localLockText.Z = 1.0f;
               localLockText.RenderMode = Culler.RenderMode.ScreenSpace;
               // The hint always shows for Net Multiplayer, and shows for Local Multiplayer only
               // until saved data marks it unlocked.
               if ((!SavedData.IsMultiplayerUnlocked() && selected == "Local Multiplayer") || selected == "Net Multiplayer")
               {
                  localLockText.Visible = true;
               }
               else
               {
                  localLockText.Visible = false;
               }
               break;

            case State.LevelSelect:
               titleUI.Hide();
               showOptions = false;
               // The commander flies off up and to the right at 800 and 450 pixels per second
               // while the card falls.
               menuPlayer.commander.Position += new Vector2(800, -450) * delta;
               Game1.scenery.GetSunMoonPos();
               ViewContext.Active.camera.ZoomSpeed = 5.0f;
               
               // Nothing advances until the card has dropped fully off the bottom; then the
               // widescreen bars are set and ShowTransition is polled each frame until it returns
               // true.
               if (options.Position.Y >= ViewContext.Active.camera.screenSize.Y)
               {
                  GameState.SetWideScreen(150.0f);
                  if (GameState.ShowTransition(delta))
                  {
                     // Starting the campaign before the intro airship level is complete skips the
                     // level-select screen. Both players are prepared the way army select would
                     // prepare them, with the slots that level unlocks, and the game goes straight
                     // to Campaign.
                     if (cachedNextState == GameStateType.Campaign && !SavedData.IsLevelComplete("introairship"))
                     {
                        string level = "Content/Levels/introairship.xml";

                        for (int i = 0; i < 2; ++i)
                        {
                           // Players 0 and 1 are created in the shared map if missing, so this
                           // works even when no match has run yet.
                           if (!Structure.PlayerMap.ContainsKey(i))
                              Structure.PlayerMap.Add(i, new Player(i, GameState.content, WorldManager.world));
                           Structure.PlayerMap[i].availableSlots.Clear();
                           //pretend this level is an ArmySelect state, load up the settings 
                           Structure.PlayerMap[i].InputDevice = (InputDevice)i;

                           var defs = Slot.GetUnlockedSlotDefsFor(level);
                           for (int j = 0; j < defs.Count; ++j)
                           {
                              var slot       = Structure.PlayerMap[i].FindSlotByName(defs[j].name);
                              
                              Structure.PlayerMap[i].availableSlots.Add(slot);
                           }
                           
                           Structure.PlayerMap[i].buildUI.RefreshBuildUI();
                        }

                        WorldManager.Init(level);
                        MatchMaker.preferredWorld = level;

                        nextState = GameStateType.Campaign;
                     }
                     else
                     {
                        // Every other choice, including the campaign once the intro is complete,
                        // goes through the level-select screen.
                        nextState = GameStateType.LevelSelect;
                     }
                  }
               }

               

               break;
         }

         Camera camera = ViewContext.Active.camera;
         if (WorldManager.world != null)
         {
            var worldbox = WorldManager.world.BBox;
            // The world box is extended 300 pixels at its maximum Y edge before clamping, so the
            // camera can show that much beyond the world.
            worldbox.Max.Y += 300;

            camera.ClampTo(worldbox);
         }

         base.Update(delta);
      }

      public override void handleKeyDown(Keys key)
      {
         // Ctrl+E opens the level editor.
         if (key == Keys.E && Keyboard.GetState().IsKeyDown(Keys.LeftControl))
            nextState = GameStateType.Editing;
         base.handleKeyDown(key);
      }

      Player menuPlayer;
      /// <summary>
      /// Reuses player 0 from the shared map or creates and registers it, then makes sure it has an
      /// air commander at playerStart with its cannon disabled.
      /// </summary>
      void InitMenuPlayer()
      {
         Player commandChoice = null;
         if (Structure.PlayerMap.TryGetValue(0, out commandChoice))
         {
            menuPlayer = commandChoice;
         }
         else
         {
            menuPlayer = new Player(0, GameState.content, WorldManager.world);
            Structure.PlayerMap.Add(0, menuPlayer);
         }

         menuPlayer.InputDevice = InputDevice.Mouse; // Input for the commanders will be mouse travel.
         menuPlayer.HideAllUI();
         // A commander of any other type is flagged for deletion and replaced, so the menu always
         // flies an AirCommander.
         if (!(menuPlayer.commander is AirCommander) && menuPlayer.commander != null)
         {
            menuPlayer.commander.Delete = true;
            menuPlayer.commander = null;
         }
         if (menuPlayer.commander == null)
         {
            menuPlayer.commander = new AirCommander(0);
            GOUpdater.Add(menuPlayer.commander);
         }
         menuPlayer.commander.Position = playerStart;
         menuPlayer.commander.DisableCannon = true;
      }

      private void TransitionToMainMenuState()
      {
         state = State.MainMenu;
         titleUI.Show();

         // The backdrop is the first level that is neither complete nor locked, falling back to
         // the first entry when every level is done or locked; levelInfos therefore needs at least
         // one entry.
         string nextLevel = Levels.levelInfos[0].filename;

         for (int i = 0; i < Levels.levelInfos.Count; ++i)
         {
            if (!SavedData.IsLevelComplete(Levels.levelInfos[i].filename) &&
                !SavedData.IsLevelLocked  (Levels.levelInfos[i].filename))
            {
               nextLevel = Levels.levelInfos[i].filename;
               break;
            }
         }

         WorldManager.Init("Content/Levels/" + nextLevel + ".xml", true);
         // The player is set up after the world loads because a new Player is built with the
         // current world.
         InitMenuPlayer();         

         Grass.Clear();
      }
              
      public override void handleMouseDown(Buttons button)
      {
         base.handleMouseDown(button);
      }

      /// <summary>
      /// Only MainMenu reacts. The first press of any button dismisses the title text; after that,
      /// A or Start confirms the option the menu returns.
      /// </summary>
      public override void handleGamepadButtonDown(
          InputDevice index, 
          Buttons b)
      {
         switch (state)
         {
            case State.MainMenu:
               if (titleTextDone) {
                  string option = options.handleGamepadButtonDown(index, b);
                  if (option != null && ( b == Buttons.A || b == Buttons.Start) ) {
                     // Any choice except Net Multiplayer and Settings, Quit included, starts the
                     // exit sequence by switching to LevelSelect, and Quit also requests the Quit
                     // state. Settings opens the settings screen and stays on the menu.
                     bool locked = true;

                     if (option == "Net Multiplayer")
                     {
                        locked = false;
                     }
                     if (option == "Settings")
                     {
                        locked = false;
                        Game1.ShowSettings();
                        SoundMgr.PlaySound("Sound/select", 1.0f, 0.0f, 0);
                     }

                     if (locked)
                     {
                        state = State.LevelSelect;
                        SoundMgr.PlaySound("Sound/select", 1.0f, 0.0f, 0);
                        SoundMgr.PlaySound("Sound/stonemove", 1.0f, 0.1f, 0);
                     }
                     if (option == "Quit")
                     {
                        nextState = GameStateType.Quit;
                     }
                  }
               }
               else {
                  SoundMgr.PlaySound("Sound/select", 1.0f, 0.0f, 0);
                  SoundMgr.PlaySound("Sound/stonemove", 1.0f, -0.1f, 0);
                  titleTextDone = true;
               }
               break;
         }
      }
   }
}
