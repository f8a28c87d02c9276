/*
 * Loading screen that prepares the game before the main menu. Init shows the loading UI and starts
 * LoadAssets on a worker thread, which loads sounds, music, effects, sprites, saved data and level
 * info and then constructs every other game state. While the worker runs, Update keeps fading the
 * screen in with HideTransition. Once the worker sets doneLoading, Update joins the thread and
 * runs ShowTransition until it finishes, then requests the main menu.
 */
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class LoadingState : GameState
    {
        public static GameState titleState;
        public static GameState campaignState;
        public static GameState multiplayerState;
        public static GameState editingState;
        public static GameState endRoundState;
        public static GameState replayState;
        public static GameState netMultiplayerState;
        public static GameState armySelect;
        public static GameState levelSelectState;
        public static GameState campaignLossState;
        public static GameState multiplayerEndRoundState;

        public static DemoQuitState demoQuit;

        UIElement titleUI;

        Thread loadingThread;

        /// <summary>
        /// Set by the worker thread as its last step and read by Update on the main thread.
        /// </summary>
        public static bool doneLoading = false;

        public override GameStateType StateType()
        {
            return GameStateType.Loading;
        }

        Sprite[] driveGears = new Sprite[2];

        /// <summary>
        /// The base constructor registers this instance under GameStateType.Loading.
        /// </summary>
        public LoadingState(Microsoft.Xna.Framework.Content.ContentManager c) : base(c)
        {
            titleUI = UIManager.Load("Content/UI/loading.xml", Game1.content, null, null);
        }

        

        /// <summary>
        /// Load all assets on another thread while the loading UI is shown.
        /// </summary>
        void LoadAssets()
        {
            SoundMgr.LoadAllSounds("/Sound");

            BattleMusic.LoadAllMusic();

            DebrisManager.InitDebris(GameState.content);

            Grass.Init();

            GEffect.PreLoadEffectDefs("Content/Effects");

            Sprite.LoadSpriteSheets(GameState.content);


            SavedData.Load();

            SavedData.LoadSettings();


            Levels.RefreshLevelInfo();

            
            SavedData.UnlockBasics();


            ContentManager c = Game1.content;

            // Each constructor registers its state with GameState, so GetState can find them
            // afterwards; running this a second time would throw on the duplicate keys.
            LoadingState.titleState = new TitleState(c);
            LoadingState.campaignState = new CampaignState(c);
            LoadingState.multiplayerState = new LocalMultiplayerState(c);
            LoadingState.editingState = new EditorState(c);
            LoadingState.endRoundState = new CampaignEndState(c);
            LoadingState.multiplayerEndRoundState = new MultiplayerEndState(c);
            LoadingState.replayState = new ReplayState(c);
            LoadingState.netMultiplayerState = new NetMultiplayerState(c);
            LoadingState.levelSelectState = new LevelSelectState(c);
            LoadingState.armySelect = new ArmySelectState(c);
            LoadingState.campaignLossState = new CampaignLossState(c);
            LoadingState.demoQuit = new DemoQuitState(c);

            // Set only after all states exist, so Update never moves on before they are
            // registered.
            doneLoading = true;
        }

        public override void Init()
        {
            titleUI.Show();


            // Loading runs off the main thread so Update can keep running the loading screen and
            // its fade.
            loadingThread = new Thread(new ThreadStart(LoadAssets));
            loadingThread.Start();

            base.Init();
        }

        public override void Shutdown()
        {
            titleUI.Hide();
            base.Shutdown();
        }

        public override void Update(float delta)
        {
            if (doneLoading)
            {
                // Setting doneLoading is the worker's last step, so this join waits at most for
                // that method to return.
                loadingThread.Join();
                // ShowTransition is repeated each frame until it reports done; only then is the
                // main menu requested.
                if (ShowTransition(delta))
                {
                    nextState = GameStateType.MainMenu;
                }
            }
            else
            {
                HideTransition(delta);
            }
            base.Update(delta);
        }

        public override void handleKeyDown(Keys key)
        {
            base.handleKeyDown(key);
        }

        public override void handleMouseDown(Buttons button)
        {
            base.handleMouseDown(button);
        }

        public override void handleGamepadButtonDown(InputDevice index, Buttons b)
        {
        }
    }
}
