/*
 * Runs the shared in-match loop for the game's playing states. Each Update freezes game objects
 * while the options menu is open, except in net play. It eases post-processing toward the world's
 * bloom settings and asks the campaign script for a winner. On a win it strips the loser's
 * territory, damages the loser's structures and lets the script decide when DoNextState runs.
 * Subclasses drive the camera through UpdateCamera and choose the next state in DoNextState.
 * Gamepad input toggles and answers the options menu, or goes to players using that device and to
 * the campaign script.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class PlayingState : GameState
    {
        protected int numPlayers = 2;
        protected OptionsUI options;
        protected Campaign.Script campaignScript;

        SoundEffectInstance[] musics = new SoundEffectInstance[3];

        int r;
        int track;
        float musicTime;

        List<GameObj> objs = new List<GameObj>(200);
        /// <summary>
        /// Static so other code can see that the round is decided; reset in Init and set the first
        /// frame a winner is found. Only then does a finished campaign script trigger DoNextState.
        /// </summary>
        public static bool winConditionMet;
        /// <summary>
        /// Set by TryGetWinner only when a winner is found, so once set it stays until a subclass
        /// clears it.
        /// </summary>
        protected Player winner;


        bool firstUpdate = true;

        public PlayingState(ContentManager cm)
            : base(cm)
        {
            // The option labels double as the keys compared in handleGamepadButtonDown, so
            // renaming one must change both.
            options = new OptionsUI(cm);
            options.AddOption("Resume");
            options.AddOption("Settings");
            options.AddOption("Restart");
            options.AddOption("Quit to Level Select");
            options.AddOption("Quit to Main Menu");
        }

        public override void Init()
        {
            BattleMusic.Start();

            firstUpdate = true;
            winConditionMet = false;
            GameRound.Init();

            base.Init();
        }

        Vector2[] shotPositions = new Vector2[30];
        float[] angles = new float[30];

        public override void Update(float delta)
        {
            base.Update(delta);

            // In net play the objects keep running while the menu is shown.
            if (options.Visible)
            {
                if (!MatchMaker.netPlay)
                    GOUpdater.Paused = true;
            }
            else
                GOUpdater.Paused = false;

            HideTransition(delta);

            // With delta as the blend factor, each frame moves part of the way toward the world's
            // target, so values ease in rather than jump; BaseIntensity and Blur move toward 1 at
            // twice that rate.
            Game1.Bloom = MoreMath.Lerp(Game1.Bloom, WorldManager.world.bloomSettings.BloomIntensity, delta);
            Game1.Saturation = MoreMath.Lerp(Game1.Saturation, WorldManager.world.bloomSettings.BaseSaturation, delta);
            Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, WorldManager.world.bloomSettings.BloomThreshold, delta);
            Game1.BaseIntensity = MoreMath.Lerp(Game1.BaseIntensity, 1.0f, 2 * delta);
            Game1.Blur = MoreMath.Lerp(Game1.Blur, 1.0f, 2 * delta);

            SetWideScreen(0.0f);

            options.Update(delta);

            // This local hides the field; TryGetWinner also stores a found winner in the field.
            Player winner = null;
            winner = TryGetWinner();

            // Runs on every frame a winner is returned, so the loser's structures take 50 damage
            // each frame, not once. Both end-round states get the winner so either screen can show
            // it.
            if (winner != null)
            {
                PlayingState.winConditionMet = true;
                ((EndRoundState)GameState.GetState(GameStateType.EndRound)).winner = winner;
                ((EndRoundState)GameState.GetState(GameStateType.MultiplayerEndRound)).winner = winner;

                List<GameObj> t = GOUpdater.GetAllObjsByType(CannonObjType.Territory);
                for (int i = 0; i < t.Count; i++)
                {
                    if (((Territory)t[i]).PlayerID != winner.ID)
                        t[i].Delete = true;
                }

                // Assumes exactly players 0 and 1: the loser is player 0 unless player 0 won.
                Player loser = Structure.GetPlayer(0);
                if (loser == winner)
                    loser = Structure.GetPlayer(1);

                for (int i = 0; i < loser.Structures.Count; i++)
                {
                    ((Structure)loser.Structures[i]).TakeDamage(50, -1);
                }
            }

            // Reads player 0's input flag before the loop below sets it, so the AI's pause follows
            // the previous frame's cutscene state.
            if (Structure.PlayerMap[1].ai != null)
                Structure.PlayerMap[1].ai.paused = !Structure.PlayerMap[0].InputEnabled;

            for (int pID = 0; pID < 2; pID++)
            {
                if (campaignScript != null && campaignScript.InCutscene())
                    Structure.PlayerMap[pID].InputEnabled = false;
                else
                    Structure.PlayerMap[pID].InputEnabled = true;
            }

            GameRound.Update(delta);

            if (campaignScript != null)
            {
                // The script is updated every frame, even with a null winner, but its finish
                // result only counts once the win flag is set. Without a script, DoNextState is
                // never called from here.
                bool finish = campaignScript.Update(delta, winner);
                if (winConditionMet)
                {
                    if (finish)
                        DoNextState();
                }
            }
        }

        protected virtual void DoNextState()
        {
        }

        /// <summary>
        /// Builds one box for the camera to frame, starting 500 units around the commander and
        /// stretched on the max side by yDist. For example a commander at Y 100 gives yDist 156, so
        /// the box runs from position minus 500 to position plus 656. A selected HQ replaces that
        /// box with one around the HQ; any other selection is merged with its own camera box.
        /// </summary>
        protected void UpdateCamera(Camera camera, Player player)
        {
            float yDist = 256.0f - player.commander.Position.Y;
            yDist = MoreMath.Clamp(yDist, 0.0f, 256.0f);
            Microsoft.Xna.Framework.BoundingBox box = new Microsoft.Xna.Framework.BoundingBox(new Vector3(player.commander.Position - new Vector2(500), 0), new Vector3(player.commander.Position + new Vector2(500 + yDist), 0));

            if (player.SelectedStructure != null)
            {
                if (player.SelectedStructure is Headquarters)
                {
                    box = new Microsoft.Xna.Framework.BoundingBox(new Vector3(player.HQ.Position - new Vector2(500), 0), new Vector3(player.HQ.Position + new Vector2(500 + yDist), 0));
                }
                else
                    box = MoreMath.Add(box, player.SelectedStructure.GetCameraBBox());
            }

            List<GameObj> shots = GOUpdater.GetAllObjsByType(CannonObjType.Shot);
            for (int i = 0; i < shots.Count; i++)
            {
                // Only the player's own shots inside the world box count. Each shot's box is
                // merged with a copy moved by velocity times 0.96, doubled in X and Y, and added,
                // so the camera leads the shot.
                if (((Shot)shots[i]).Owner == player.ID)
                {
                    if (WorldManager.world.BBox.Contains(new Vector3(shots[i].Position, 0)) != ContainmentType.Disjoint)
                    {
                        Microsoft.Xna.Framework.BoundingBox bbox = shots[i].Renderable.BoundingBox;
                        Microsoft.Xna.Framework.BoundingBox sl = MoreMath.Translate(bbox, new Vector3(((Shot)shots[i]).Velocity * 0.016f * 60, 0));
                        bbox = MoreMath.Add(bbox, sl);
                        bbox = MoreMath.Scale(bbox, new Vector3(2, 2, 1));
                        box = MoreMath.Add(box, bbox);
                        DebugDraw.DrawBox(bbox, Color.White);
                    }
                }
            }

            // With two players the enemy ID is the other one: 0 gives 1, 1 gives 0. Damaged enemy
            // structures are framed only while their life bar is still animating.
            int eID = (player.ID + 1) % 2;
            for (int i = 0; i < Structure.PlayerMap[eID].Structures.Count; i++)
            {
                Structure s = Structure.PlayerMap[eID].Structures[i] as Structure;
                if (!s.lifeBar.IsProgressDone() && s.Life < s.MaxLife)
                {
                    box = MoreMath.Add(box, s.BBox);
                }
            }

            for (int i = 0; i < player.Structures.Count; i++)
            {
                Structure s = player.Structures[i] as Structure;
                if (s.key == Fly.Structure.Key.LaserTower)
                {
                    LaserTower laser = s as LaserTower;
                    // A laser tower that is not cooling adds a 200 by 200 box around its beam's
                    // end.
                    if (laser.laserState != LaserTower.LaserState.Cooling)
                    {
                        Vector2 end = laser.GetLaserEnd();
                        box = MoreMath.Add(box, new Microsoft.Xna.Framework.BoundingBox(new Vector3(end.X - 100, end.Y - 100, 0), new Vector3(end.X + 100, end.Y + 100, 0)));
                    }
                }
            }

            // Massive missiles are framed whoever owns them.
            List<GameObj> mmissiles = GOUpdater.GetAllObjsByType(CannonObjType.MassiveMissile);
            for (int i = 0; i < mmissiles.Count; i++)
            {
                Vector2 pos = mmissiles[i].Renderable.Center;
                box = MoreMath.Add(box, new Microsoft.Xna.Framework.BoundingBox(new Vector3(pos.X - 100, pos.Y - 100, 0), new Vector3(pos.X + 100, pos.Y + 100, 0)));
            }

            List<GameObj> wreckage = GOUpdater.GetAllObjsByType(CannonObjType.Wreckage);
            for (int i = 0; i < wreckage.Count; i++)
            {
                Wreckage wreck = wreckage[i] as Wreckage;
                // Wreckage is framed only during its first second alive.
                if (wreck.timeAlive < 1.0f)
                {
                    box = MoreMath.Add(box, wreck.BBox);
                }
            }


            camera.gotoBBox(box);

            // Keeps the desired zoom at 0.65 or above however large the box gets.
            if (camera.GetDesiredZoom() < 0.65f)
                camera.SetDesiredZoom(0.65f);

            Microsoft.Xna.Framework.BoundingBox bounds = WorldManager.world.BBox;
            // The clamp area is the world box with 300 extra units on its max Y edge.
            bounds.Max.Y += 300;
            camera.ClampTo(bounds);
        }

        /// <summary>
        /// Only a campaign script can name a winner; with no script this returns null. While a
        /// script exists, holding Left Control and W makes player 0 the winner.
        /// </summary>
        protected Player TryGetWinner()
        {
            Player winner = null;

            if (campaignScript != null)
            {
                winner = campaignScript.TryGetWinner();

                KeyboardState kcs = Keyboard.GetState();
                if (kcs.IsKeyDown(Keys.W))
                {
                    if (Keyboard.GetState().IsKeyDown(Keys.LeftControl))
                        winner = Structure.PlayerMap[0];
                }
            }

            if (winner != null)
                this.winner = winner;

            return winner;
        }

        public override void ProcessInput()
        {
            foreach (KeyValuePair<int, Player> kvp in Structure.PlayerMap)
            {
                Player player = kvp.Value;
                player.ProcessInput();
            }
            base.ProcessInput();
        }

        public override void Shutdown()
        {
            BattleMusic.Stop();
            GameRound.End();
            options.Shutdown();

            foreach (KeyValuePair<int, Player> kvp in Structure.PlayerMap)
            {
                kvp.Value.HideAllUI();

                // Players keep their state when the next state is an end-round screen and are
                // reset otherwise.
                if (nextState != GameStateType.EndRound && nextState != GameStateType.MultiplayerEndRound)
                    kvp.Value.Reset();
            }


            if (campaignScript != null)
                campaignScript.Shutdown();

            base.Shutdown();
        }

        public void Pause()
        {
            // Only shows the menu; the next Update does the actual pausing.
            options.Visible = true;
        }

        public override void handleGamepadButtonDown(InputDevice i, Buttons button)
        {
            if (button == Buttons.Start)
                options.Visible = !options.Visible;

            // Back toggles the menu only if no player on this device is aiming a slot or has a
            // structure selected; otherwise Back goes on to the player's own handler below.
            if (button == Buttons.Back)
            {
                bool inMenu = true;
                for (int pID = 0; pID < 2; pID++)
                {
                    if (Structure.PlayerMap[pID].slotToFire != null || Structure.PlayerMap[pID].SelectedStructure != null)
                    {
                        if (Structure.PlayerMap[pID].InputDevice == i)
                            inMenu = false;
                    }
                }

                if (inMenu)
                    options.Visible = !options.Visible;
            }

            // The menu returns the label of the chosen option. Restart reloads a campaign level
            // directly, but from level index 5 on it goes through army selection; local
            // multiplayer always goes through army selection. Settings leaves the pause in place.
            string optionKey = options.handleGamepadButtonDown(i, button);
            if (optionKey == "Resume")
            {
                options.Visible = false;
                GOUpdater.Paused = false;
            }
            else if (optionKey == "Restart")
            {
                GOUpdater.Paused = false;
                if (this is CampaignState)
                {
                    nextState = GameStateType.Campaign;
                    int levelIndex = Levels.GetLevelIndexFor(WorldManager.world.Name);
                    if (levelIndex >= 5)
                        nextState = GameStateType.ArmySelect;
                }
                else if (this is LocalMultiplayerState)
                    nextState = GameStateType.ArmySelect;
            }
            else if (optionKey == "Settings")
                Game1.ShowSettings();
            else if (optionKey == "Quit to Level Select")
            {
                GOUpdater.Paused = false;
                nextState = GameStateType.LevelSelect;
            }
            else if (optionKey == "Quit to Main Menu")
            {
                GOUpdater.Paused = false;
                nextState = GameStateType.MainMenu;
            }
            else if (!GOUpdater.Paused)
            {
                // Unmatched buttons reach only players using this device; the campaign script gets
                // only A and Start.
                if (Structure.PlayerMap.Count > 0)
                {
                    foreach (KeyValuePair<int, Player> kvp in Structure.PlayerMap)
                    {
                        if (kvp.Value.InputDevice == i)
                        {
                            kvp.Value.handleGamepadButtonDown(button);
                        }
                    }
                }

                if (campaignScript != null)
                {
                    if (button == Buttons.A || button == Buttons.Start)
                        campaignScript.handleGamepadButtonDown(i, button);
                }
            }

            base.handleGamepadButtonDown(i, button);
        }

        public override void handleGamepadButtonUp(InputDevice i, Buttons b)
        {
            // Button releases are dropped while objects are paused.
            if (!GOUpdater.Paused && Structure.PlayerMap.Count > 0)
            {
                foreach (KeyValuePair<int, Player> kvp in Structure.PlayerMap)
                {
                    if (kvp.Value.InputDevice == i)
                    {
                        kvp.Value.handleGamepadButtonUp(b);
                    }
                }
            }
            base.handleGamepadButtonUp(i, b);
        }

        public override void handleKeyUp(Keys key)
        {
            // H reloads level info and effects, then shuts the current world down and reloads it
            // by the same name.
            if (key == Keys.H)
            {
                Levels.RefreshLevelInfo();
                GEffect.HotUpdate(Game1.content);
                WorldManager.world.Shutdown();
                WorldManager.Init(WorldManager.world.Name);
            }

            base.handleKeyUp(key);
        }
    }
}
