/*
 * Runs the pre-match screen where each of two players claims an input device, picks a commander
 * and then picks a set of building cards, before the game moves on to cachedNextState. Each player
 * index (0 and 1) has its own SubState that steps from SelectingInput to SelectingCharacter to
 * SelectingBuildings to BothReady. handleGamepadButtonDown moves players forward or back through
 * these steps, and Update lays out the UI for whichever step each player is in. Readiness lives in
 * MatchMaker: TrySetReady marks a player ready, and once MatchMaker reports everyone ready, Update
 * hands off to cachedNextState, first giving an AI opponent its commander, difficulty and a random
 * slot set. Players are shared through Structure.PlayerMap, which Init fills and GoBackToLastState
 * clears.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Net;
namespace Fly
{
	/// <summary>
	/// Screen state holding two per-player copies of each UI piece, indexed 0 for player 1 and 1
	/// for player 2; Init must run before Update or input handling so that selInfo and the player
	/// map are filled.
	/// </summary>
	class ArmySelectState : GameState
	{
        /// <summary>
        /// Per-player steps; the enum order is the normal forward path, and B presses step back
        /// through it.
        /// </summary>
        enum SubState { SelectingInput, SelectingBuildings, SelectingCharacter, BothReady }
        /// <summary>
        /// Who fills player slot 1: AI by default in local modes, LocalHuman once a second device
        /// joins, RemoteHuman for net play.
        /// </summary>
        enum Opponent { AI, LocalHuman, RemoteHuman }
        Opponent opponent;
        

        UIElement background;
        /// <summary>
        /// Building card picker per player; rebuilt on each Init because its slot list depends on
        /// the mode.
        /// </summary>
        ArmyCard[] selInfo = new ArmyCard[2];
		CharacterSelectUI[] charSel = new CharacterSelectUI[2];
        /// <summary>
        /// Ready indicator per player, only made visible while that player is in BothReady.
        /// </summary>
        ReadySubState[] readyStatus = new ReadySubState[2];
        UIElement[] playerStatus = new UIElement[2];

        /// <summary>
        /// Size of the building selection grid handed to each ArmyCard.
        /// </summary>
        int gridHeight = 3, gridWidth = 6;

        /// <summary>
        /// Set in Init when at least one character is unlocked; in campaign it puts player 1
        /// straight into character select.
        /// </summary>
        bool doAirshipSelect;
        bool doBuildingSelect = true; // in some cases, the i unlock this after playing the first couple missions.
        /// <summary>
        /// False only while a net match has no opponent yet; gates the showing and hiding of player
        /// 2's panels in Update.
        /// </summary>
        bool foundOpponent = false;
        /// <summary>
        /// Update forces recievedBuildingSet true every frame when not in net play, and latches
        /// sentBuildingSet once all are ready; both must be true before the state changes.
        /// </summary>
        bool recievedBuildingSet = false;
        bool sentBuildingSet = false;
        /// <summary>
        /// Seconds since this object was built, not reset by Init; drives the three-frame join
        /// prompt animation.
        /// </summary>
        float totalTime = 0;
        /// <summary>
        /// Mode to enter once both players are ready; Init reads it to pick the opponent type and
        /// slot list, so it has to be set before Init.
        /// </summary>
        public GameStateType cachedNextState;
        SubState[] subState = new SubState[2];

        /// <summary>
        /// Two decorative gears that slide in from the left and right screen edges.
        /// </summary>
        Sprite[] sceneryGears = new Sprite[2];

        /// <summary>
        /// AI difficulty 0 to 2, cycled by X and handed to the AI when the match starts; Init does
        /// not reset it.
        /// </summary>
        int difficultyLevel = 0;

        public override GameStateType StateType()
        {
            return GameStateType.ArmySelect;
        }
		/// <summary>
		/// Loads the screen, status panels, gears, ready indicators and character pickers once;
		/// Init and Shutdown then show and hide them on each visit.
		/// </summary>
		public ArmySelectState(ContentManager cm) : base(cm)
		{
            background = UIManager.Load("Content/UI/ArmySelectScreen/ArmySelectScreen", content);
            background.Hide();
            for (int i = 0; i < playerStatus.Length; ++i)
            {
                playerStatus[i] = UIManager.Load("Content/UI/playerstatus.xml", content);
                playerStatus[i].Hide();
            }

            for (int i = 0; i < sceneryGears.Length; ++i)
            {
                sceneryGears[i] = new Sprite("MiscArt/uigear", Game1.content);
                sceneryGears[i].RenderMode = Culler.RenderMode.ScreenSpace;
                sceneryGears[i].Size = new Vector2(300, 300);
            }
            for (int i = 0; i < 2; ++i)
            {
                readyStatus[i] = new ReadySubState(6);
            }
            for (int i = 0; i < charSel.Length; ++i)
            {
                charSel[i] = new CharacterSelectUI();
            }
		}
        public override void Init()
        {
            // Pauses game object updates while the menu is open; Shutdown unpauses them.
            GOUpdater.Paused = true;

            for (int i = 0; i < sceneryGears.Length; ++i)
            {
                // Gears start a full gear width outside the screen, 50 px above the bottom, so the
                // lerp in Update slides them in; gear 1 starts off the right edge.
                Vector2 pos = new Vector2(-sceneryGears[i].Size.X, ViewContext.Active.camera.screenSize.Y - 50);
                if (i == 1)
                    pos = new Vector2(ViewContext.Active.camera.screenSize.X + sceneryGears[i].Size.X, ViewContext.Active.camera.screenSize.Y - 50);
                sceneryGears[i].Position = pos;
                sceneryGears[i].Scale = new Vector2(1, 1);
            }
            if (cachedNextState == GameStateType.NetMultiplayerState)
                MatchMaker.netPlay = true;
            else
                MatchMaker.netPlay = false;
            MatchMaker.Init();
            // Subscribed here and removed in Shutdown; removing with a new delegate for the same
            // method and target detaches this subscription.
            NetGame.packetRecieved += new NetGame.PacketHandler(NetGame_packetRecieved);
            recievedBuildingSet = false;
            sentBuildingSet = false;

            
            background.Show();
            Game1.input.remoteIndex = -1;
            if (MatchMaker.netPlay)
                Game1.input.remoteIndex = 1;
            // Local modes count the opponent as found at once and start against the AI; net play
            // waits for a remote opponent.
            foundOpponent = true;
            if (cachedNextState == GameStateType.Campaign)
            {
                opponent = Opponent.AI;                
            }
            if (cachedNextState == GameStateType.Multiplayer)
            {
               opponent = Opponent.AI;
            }
            if (cachedNextState == GameStateType.NetMultiplayerState)
            {
                foundOpponent = false;
                opponent = Opponent.RemoteHuman;
            }

            // Campaign offers the slots unlocked for the chosen world, other modes the multiplayer
            // unlocks; both players' cards share this list.
            List<SlotDef> defs = null;
            if (cachedNextState == GameStateType.Campaign)
                defs = Slot.GetUnlockedSlotDefsFor(MatchMaker.preferredWorld);
            else
                defs = Slot.GetUnlockedSlotDefsForMultiplayer();
  
            for (int i = 0; i < 2; ++i)
            {
                Player p = null;
                // Players persist in Structure.PlayerMap between visits and are only created when
                // missing; GoBackToLastState clears the map, so the next Init makes fresh ones.
                if (!Structure.PlayerMap.TryGetValue(i, out p))
                {
                     p = new Player(i, GameState.content, WorldManager.world);                 
                    Structure.PlayerMap.Add(i, p);
                }
               
              
                
                // Clears any previous skill tree; a new one is assigned when the commander is
                // confirmed.
                p.skillTree = null;


                charSel[i].SetPlayer(p);
                selInfo[i] = new ArmyCard(defs, i, gridWidth, gridHeight);
                string str = "player 1"; if (i == 1) str = "player 2";
                // Each card is anchored to its player's tray in the background layout, and the
                // layout's own player panel is hidden in its place.
                selInfo[i].CardPosition = background.GetElementByName(str).GetElementByName("Tray").ScreenPosition;
                background.GetElementByName(str).Hide();
                playerStatus[i].Show();
                p.HideSelectors();
                p.HideAllUI();
                selInfo[i].Hide(true);

                if (i == 1)
                {
                    background.GetElementByName("player 2").Hide();
                }
                else
                {
                    // Only player 1's card previews its initially selected grid cell here; player
                    // 2's preview updates once its cursor moves.
                    UIElement e = selInfo[i].selectionGrid[selInfo[i].sx, selInfo[i].sy];
                    selInfo[i].UpdateSlotPreview(e.Name, e.GetElementByName("building").TextureName);
                }


                // Without a first gamepad, player 1 is put on the keyboard and skips input
                // selection; otherwise each player starts by claiming a device.
                if (!GamePad.GetState(PlayerIndex.One).IsConnected && i == 0)
                {
                    Structure.GetPlayer(0).InputDevice = InputDevice.Keyboard;
                    
                    subState[i] = SubState.SelectingCharacter;
                }
                else
                {
                    subState[i] = SubState.SelectingInput;
                }
                
            }
            // Building select is on outside campaign; in campaign it opens only from level index 8
            // of the chosen world.
            doBuildingSelect = true;
            doAirshipSelect = SavedData.GetNumCharactersUnlocked() > 0;

            if (cachedNextState == GameStateType.Campaign)
            {
                string wor = MatchMaker.preferredWorld;
                doBuildingSelect = Levels.GetLevelIndexFor(wor) >= 8;
            }

            // Only the i == 0 pass acts: player 1 goes straight to commander choice, player 2 is
            // parked in SelectingBuildings, and the stone sound plays once.
            if (doAirshipSelect && cachedNextState == GameStateType.Campaign)
            {
                for (int i = 0; i < 2; ++i)
                {
                    if (i != 1)
                    {
                        subState[i] = SubState.SelectingCharacter;
                        subState[1] = SubState.SelectingBuildings;
                        SoundMgr.PlaySound("Sound/stonemove", 1, 0.1f);
                    }
                }
            }

            WorldManager.Init(MatchMaker.preferredWorld); // needed for camera focus and ... the like.
            // Fixed camera view for the menu; Update keeps easing toward the world center at the
            // same zoom.
            ViewContext.Active.camera.Zoom = 0.7f;
            ViewContext.Active.camera.SetCenter(new Vector2(1024, 512));

            base.Init();
        }
        void NetGame_packetRecieved(PacketReader reader)
        {
        }

        /// <summary>
        /// Runs once per frame: eases post effects back to neutral, slides the gears, lays out each
        /// player's panels for its SubState, updates the cards, then checks readiness to start the
        /// match. Layout is redone every frame, so panels follow subState changes made by the input
        /// handler without extra calls.
        /// </summary>
        public override void Update(float delta)
        {
            Game1.Sepia = 0;

            HideTransition(delta);
            MatchMaker.Update(delta);

            base.Update(delta);
            SetWideScreen(0);


            // Each lerp moves delta times the rate of the remaining gap toward neutral; at 60 fps
            // with rate 2, about 3% of the gap closes per frame.
            Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 0, delta * 2);
            Game1.Saturation = MoreMath.Lerp(Game1.Saturation, 1, delta * 4);
            Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 0, delta * 1);
            Game1.BaseIntensity = MoreMath.Lerp(Game1.BaseIntensity, 1, delta * 2);
            Game1.Blur = MoreMath.Lerp(Game1.Blur, 0, delta * 2);

            // In campaign, player 1's device follows pad one's connection every frame, so plugging
            // or unplugging it switches between gamepad and keyboard.
            if (cachedNextState == GameStateType.Campaign)
                if (Structure.PlayerMap.Count > 0 && Structure.PlayerMap[0] != null)
                {
                    GamePadState gs = GamePad.GetState(PlayerIndex.One);
                    if (gs.IsConnected)
                        Structure.PlayerMap[0].InputDevice = InputDevice.GamePad1;
                    else
                        Structure.PlayerMap[0].InputDevice = InputDevice.Keyboard;
                }

            // The AI join prompt shows the X button for player 1's device type, matching the X
            // difficulty toggle in the input handler.
            if (Structure.PlayerMap[0].InputDevice != InputDevice.Keyboard)
                playerStatus[1].GetElementByName("AIJoin").SetTexture("UI/Global/btn_xbox_x_med");
            else
                playerStatus[1].GetElementByName("AIJoin").SetTexture("UI/Global/btn_key_sq_X_med");

            for (int g = 0; g < sceneryGears.Length; ++g)
            {
                // Gear 0 eases to the bottom-left corner and turns one way, gear 1 to the
                // bottom-right and turns the other; with delta*10 about a sixth of the gap closes
                // per frame at 60 fps.
                Vector2 dest = new Vector2(0, ViewContext.Active.camera.screenSize.Y - 50);
                if (g == 0)
                {
                    sceneryGears[g].Rotation -= delta * 0.15f;
                }
                if (g == 1)
                {
                    dest = new Vector2(ViewContext.Active.camera.screenSize.X, ViewContext.Active.camera.screenSize.Y - 50);
                    sceneryGears[g].Rotation += delta * 0.15f;
                }
                sceneryGears[g].Position = Vector2.Lerp(sceneryGears[g].Position, dest, delta * 10);

                sceneryGears[g].Scale = new Vector2(1, 1);
                sceneryGears[g].Color =new Color(100,100,100,255);
                sceneryGears[g].Z = 0.19f;
            }

             totalTime += delta;
            // move ui elements to where I want based on input sub state.
            for (int i = 0; i < 2; ++i)
            {
                string str = "player 1"; if (i == 1) str = "player 2";

                // Shows or hides each player's panels for its current step; nothing in this switch
                // changes subState.
                switch (subState[i])
                {
                    case SubState.SelectingInput:

                       selInfo[i].Hide(false);
                       charSel[i].Hide(false);
                        // In campaign player 2 never joins, so its status panel stays hidden.
                        if (cachedNextState == GameStateType.Campaign && i == 1)
                        {
                            playerStatus[i].Hide();
                        }
                        else
                        {
                            playerStatus[i].Show();
                            playerStatus[i].ScreenPosition = selInfo[i].CardPosition + new Vector2(0, 100);
                            playerStatus[i].GetElementByName("ConnectController").Hide();
                            playerStatus[i].GetElementByName("GamepadJoin").Hide();
                            playerStatus[i].GetElementByName("I'm Human").Hide();

                            if (i == 1)
                            {
                                playerStatus[i].GetElementByName("playerlabeltext").Text = "Player 2";
                                playerStatus[i].GetElementByName("playerlabel").SetTexture("UI/ArmySelectScreen/nametag_red");
                            }

                            if (i == 0)
                            {
                                playerStatus[i].GetElementByName("WaitForPlayer").Hide();
                                playerStatus[i].GetElementByName("AIJoin").Hide();
                            }

                            bool doStatus = true;
                            // Player 2's join prompts stay hidden until player 1 has claimed a
                            // device.
                            if (i == 1 && subState[0] == SubState.SelectingInput)
                            {
                                playerStatus[i].GetElementByName("AIJoin").Hide();
                                playerStatus[i].GetElementByName("KeyboardJoin").Hide();
                                doStatus = false;
                            }

                            if (doStatus)
                            {

                                if (i != 0)
                                {
                                    playerStatus[i].GetElementByName("AIJoin").Show();
                                }
                                playerStatus[i].GetElementByName("WaitForPlayer").Hide();
                                GamePadState gsp = GamePad.GetState(PlayerIndex.One);
                                bool p1 = gsp.IsConnected;
                                bool p2 = GamePad.GetState(PlayerIndex.Two).IsConnected;


                                // With any gamepad connected, both panels show the human join
                                // prompt; with none, only player 2's panel asks for a controller.
                                if (p1 || p2)
                                {
                                    playerStatus[i].GetElementByName("ConnectController").Hide();
                                    playerStatus[i].GetElementByName("I'm Human").Show();
                                }
                                else
                                {
                                    if (i != 0)
                                    {
                                        playerStatus[i].GetElementByName("ConnectController").Show();
                                        playerStatus[i].GetElementByName("I'm Human").Hide();
                                    }
                                }
                                // Cycles three animation frames ten times a second; for example
                                // totalTime 1.25 gives 12 % 3 = 0.
                                playerStatus[i].GetElementByName("GamepadJoin").Sprite.CurrAnimation = (int)(totalTime * 10) % 3;
                                playerStatus[i].GetElementByName("KeyboardJoin").Sprite.CurrAnimation = (int)(totalTime * 10) % 3;
                                // Gamepad join is offered to player 1 whenever pad one is
                                // connected; to player 2 only if player 1 is not on pad one, or if
                                // pad two is also connected.
                                if (p1)
                                {
                                    if (i == 0)
                                    {
                                        playerStatus[i].GetElementByName("GamepadJoin").Show();
                                    }
                                    else if (Structure.PlayerMap[(i + 1) % 2].InputDevice != InputDevice.GamePad1)
                                    {
                                        playerStatus[i].GetElementByName("GamepadJoin").Show();
                                    }
                                    else
                                    {
                                        if (p2)
                                            playerStatus[i].GetElementByName("GamepadJoin").Show();
                                    }
                                }

                                // Keyboard join is only offered when the other player is not
                                // already on the keyboard.
                                if (Structure.PlayerMap[(i + 1) % 2].InputDevice != InputDevice.Keyboard)
                                {
                                    playerStatus[i].GetElementByName("KeyboardJoin").Show();
                                }
                                else
                                {
                                    playerStatus[i].GetElementByName("KeyboardJoin").Hide();
                                }


                            }
                        }


                        break;

                    case SubState.SelectingCharacter:
                        playerStatus[i].Hide();
                        selInfo[i].Hide(false);
                        // Player 2's picker is shown for a local human and hidden for the AI;
                        // player 1's picker is always shown.
                        if (foundOpponent)
                        {
                            if (opponent == Opponent.LocalHuman && i == 1)
                                charSel[i].Show();
                            if (opponent == Opponent.AI && i == 1)
                                charSel[i].Hide(false);
                        }
                        // Picker sits 45 px above the player's tray.
                        charSel[i].CardPosition = background.GetElementByName(str).GetElementByName("Tray").ScreenPosition + new Vector2(0, -45);
                        if (i == 0)
                        {
                            charSel[i].Show();
                        }

                        background.GetElementByName(str).Hide();
                        if (charSel[i].IsDoneTransitioning())
                            charSel[i].CancelTransition();
                        break;

                    case SubState.SelectingBuildings:
                        playerStatus[i].Hide();
                        charSel[i].Hide(false);
                        readyStatus[i].Visible = false;
                        // Within this state the player object is only updated while choosing
                        // buildings.
                        Player p = Structure.PlayerMap[i];
                        p.Update(delta);
                        if (foundOpponent)
                        {
                            // For a local player 2, the background's player 2 panel is shown with
                            // its tray hidden and the card shown; for the AI both are hidden.
                            if (opponent == Opponent.LocalHuman && i == 1)
                            {
                                selInfo[i].Show();
                                background.GetElementByName("player 2").Show();
                                background.GetElementByName("player 2").GetElementByName("Tray").Hide();
                            }
                            if (opponent == Opponent.AI && i == 1)
                            {
                                selInfo[i].Hide(false);
                                background.GetElementByName("player 2").Hide();
                            }
                        }
                        if (i == 0)
                        {
                            selInfo[i].Show();
                        }
                            
                        selInfo[i].ui.GetElementByName("big card container");
                        break;

                    case SubState.BothReady:
                        readyStatus[i].Visible = true;
                        // The ready indicator is placed at the player's card position, and the
                        // card itself is hidden.
                        readyStatus[i].Update(delta, i, selInfo[i].CardPosition);

                        selInfo[i].Hide(false);
                        break;

                }
            }

            // Cards and pickers are updated for both players every frame, after layout, whatever
            // their step.
            for (int i = 0; i < 2; ++i)
            {                
                selInfo[i].Update(delta);
                charSel[i].Update(delta, i);
            }


            // When all are ready, or player 1 is ready against the AI, both cards are hidden and
            // sentBuildingSet is latched true.
            if (MatchMaker.GetEveryoneReadyToStart() || (MatchMaker.GetPlayerReady(0) && opponent == Opponent.AI))
            {
                if (!sentBuildingSet)
                {
                    sentBuildingSet = true;

                }
                for (int i = 0; i < 2; ++i)
                {
                     selInfo[i].Hide(false);
                }
            }

            // Offline there is nothing to receive, so this flag is forced true each frame.
            if (!MatchMaker.netPlay)
               recievedBuildingSet = true;

            bool readyToStart = MatchMaker.GetEveryoneReadyToStart() || (MatchMaker.GetPlayerReady(0) && opponent == Opponent.AI);
            // With both marked ready, MatchMaker's remaining time is shown in whole seconds;
            // otherwise the title says which pick is in progress.
            if (MatchMaker.GetPlayerReady(0) && MatchMaker.GetPlayerReady(1))
            {
                background.GetElementByName("Timer").Show();
                background.GetElementByName("Timer").Text = ((int)MatchMaker.RemainingTime()).ToString();
                background.GetElementByName("titletext").Text = "Match Begins in...";
            }
            else
            {
                if (subState[0] == SubState.SelectingBuildings && subState[1] == SubState.SelectingBuildings)
                    background.GetElementByName("titletext").Text = "Choose your Army";
                else
                    background.GetElementByName("titletext").Text = "Choose your Commander";
                background.GetElementByName("Timer").Hide();
            }

            // Against the AI, player 2 never readies by input, so it is marked ready here once
            // player 1 is.
            if (readyToStart && opponent == Opponent.AI)
                MatchMaker.SetReady(true, 1);
           
            // Starting needs the ready condition, both building flags and MatchMaker's all-ready
            // check; it is tested every frame, so the switch happens on the first frame they all
            // hold.
            if (readyToStart && sentBuildingSet && recievedBuildingSet && MatchMaker.GetEveryoneReadyToStart())
            {
                nextState = cachedNextState;
                if (opponent == Opponent.AI)
                {
                    // The AI player is set up anew for each match: a new AI aimed at player 1, the
                    // chosen difficulty, the Minion commander, muted sounds and a random slot set.
                    Player aiPlayer = Structure.PlayerMap[1];
                    aiPlayer.ai = new AI(Structure.PlayerMap[1], Structure.PlayerMap[0], WorldManager.world);
                    aiPlayer.ai.Difficulty = difficultyLevel;
                    aiPlayer.ai.globalBehaviors.Add(new ActivateStructureBehavior(aiPlayer.ai));
                    aiPlayer.availableSlots.Clear();
                    aiPlayer.PlaySounds = false;
                    aiPlayer.Character = CharacterSelectUI.GetCharacter("Minion");

                    List<string> unlockedKeys = SavedData.GetSlotKeysUnlockedForMultiplayer();
                    // Candidates are all multiplayer-unlocked slot defs that resolve by name,
                    // leaving out ReloadBalloon.
                    List<SlotDef> candidates = new List<SlotDef>(50);
                    for (int k = 0; k < unlockedKeys.Count; ++k)
                    {
                        SlotDef def = Slot.GetSlotDefByName(unlockedKeys[k]);
                        if (def != null && def.key != Structure.Key.ReloadBalloon)
                            candidates.Add(def);
                    }

                    // Slots are split between attack and defense at random; if slotCount were 6,
                    // attackCount comes from RandMinMax(1, 5) and defenseCount gets the rest, so
                    // each category gets at least one as long as RandMinMax stays within its
                    // bounds.
                    int slotCount = Player.MaxSlots - 2;
                    int attackCount = Game1.RandMinMax(1, slotCount - 1);
                    int defenseCount = slotCount - attackCount;
                    PickSlots(attackCount, SlotDef.Category.Attack, candidates, ref aiPlayer.availableSlots, aiPlayer);
                    PickSlots(defenseCount, SlotDef.Category.Defense, candidates, ref aiPlayer.availableSlots, aiPlayer);
                    aiPlayer.buildUI.RefreshBuildUI();
                }
                else
                {
                    // Between humans, both players drop any AI and play their sounds.
                    Structure.PlayerMap[0].ShutdownAI();
                    Structure.PlayerMap[0].PlaySounds = true;
                    Structure.PlayerMap[1].ShutdownAI();
                    Structure.PlayerMap[1].PlaySounds = true;
                }

            }
            // Camera eases toward the world center at 0.7 zoom, clamped to the world box.
            ViewContext.Active.camera.SetDesiredCenter(WorldManager.world.Center);
            ViewContext.Active.camera.SetDesiredZoom(0.7f);
            ViewContext.Active.camera.ClampTo(WorldManager.world.BBox);


        }

        /// <summary>
        /// Adds up to num randomly chosen defs whose category has flag c, each looked up as a Slot
        /// on player p by key. A picked def is removed from the local matching list, so one call
        /// never picks it twice, but matching is rebuilt per call, so a def carrying both Attack
        /// and Defense flags can be picked once by each call. If fewer defs match than num, only
        /// those are added; for example 3 matching and num 5 adds 3.
        /// </summary>
        private void PickSlots(int num, SlotDef.Category c, List<SlotDef> from, ref List<Slot> to, Player p)
        {
            List<SlotDef> matching = new List<SlotDef>(100);
            matching.Clear();
            for (int s = 0; s < from.Count; ++s)
            {
                if (from[s].category.HasFlag(c))
                    matching.Add(from[s]);
            }
            for (int n = 0; n < num; ++n)
            {
                if (matching.Count > 0)
                {
                    // Next() is never negative, so the modulo stays within 0 to Count minus 1.
                    int pick = Game1.Rand.Next() % matching.Count;
                    to.Add(p.FindSlotByKey(matching[pick].key));
                    matching.RemoveAt(pick);
                }
            }
        }

        /// <summary>
        /// Shuts down and removes both players and returns to level select; Init recreates them on
        /// the next visit.
        /// </summary>
        private void GoBackToLastState()
        {
            Structure.PlayerMap[0].Shutdown();
            Structure.PlayerMap[1].Shutdown();
            Structure.PlayerMap.Clear();
            nextState = GameStateType.LevelSelect;
        }

        void ReadyUpFor(int i)
        {
            SoundMgr.PlaySound("Sound/ready");
            MatchMaker.SetReady(true, i);
        }
        /// <summary>
        /// Readies player i only if its card passes HasEconomy. It then replaces the player's
        /// availableSlots with the Slot for each of the first numArmySlots chosen cards, found by
        /// the card element's name, and refreshes its build UI. On success the player moves to
        /// BothReady; otherwise nothing changes.
        /// </summary>
        void TrySetReady(int i)
        {
            if (selInfo[i].HasEconomy())
            {
                ReadyUpFor(i);
                List<string> slotKeys = new List<string>();
                Structure.PlayerMap[i].availableSlots.Clear();
                for (int s = 0; s < selInfo[i].numArmySlots; ++s)
                {
                    string key = selInfo[i].ui.GetElementByName("selected cards").GetChild(s).Name;
                    Slot slot = Structure.PlayerMap[i].FindSlotByName(key);
                    Structure.PlayerMap[i].availableSlots.Add(slot);
                    slotKeys.Add(key);
                }
                Structure.PlayerMap[i].buildUI.RefreshBuildUI();

                subState[i] = SubState.BothReady;
            }
        }
        /// <summary>
        /// Handles a press from any device. While player 1 has no device, only B or Back (back to
        /// level select) and Start or keyboard A (claim the device) count; next, while player 2 has
        /// no device, a press from another device can join it. After that the press goes to the
        /// player owning the device and is handled by that player's step; presses from unassigned
        /// devices are ignored.
        /// </summary>
        public override void handleGamepadButtonDown(InputDevice index, Buttons b)
        {
            if (b == Buttons.None)
                return;

            int i = -1;
            if (subState[0] == SubState.SelectingInput)
            {
                if (b == Buttons.B || b == Buttons.Back)
                {
                    GoBackToLastState();
                }
                // && binds before ||, so this is keyboard A, or Start from any device.
                if(index == InputDevice.Keyboard && b == Buttons.A || b == Buttons.Start)
                {
                    
                    Structure.PlayerMap[0].InputDevice = index;
                    subState[0] = SubState.SelectingCharacter;
                    SoundMgr.PlaySound("Sound/select");
                    SoundMgr.PlaySound("Sound/stonemove", 1, 0.1f);
                }
                return;
            }

            // Player 2 can only be joined from a device player 1 isn't using, and not once the
            // countdown has begun; joining turns the opponent into a local human.
            if (subState[1] == SubState.SelectingInput && index != Structure.PlayerMap[0].InputDevice)
            {
                if (index == InputDevice.Keyboard && b == Buttons.A || b == Buttons.Start)
                {
                    if (!MatchMaker.GetCountingDown())
                    {
                        Structure.PlayerMap[1].InputDevice = index;
                        subState[1] = SubState.SelectingCharacter;
                        opponent = Opponent.LocalHuman;
                        foundOpponent = true;
                        SoundMgr.PlaySound("Sound/select");
                        SoundMgr.PlaySound("Sound/stonemove", 1, 0.1f);
                    }
                }
                return;
            }

            if (Structure.PlayerMap[0].InputDevice == index)
                i = 0;
            else if (Structure.PlayerMap[1].InputDevice == index)
                i = 1;

            if (i == -1)
                return;

            // X cycles difficulty 0, 1, 2 and back to 0 while player 2's slot is still the AI;
            // from 2 it wraps to 0 and shows Easy.
            if (subState[1] == SubState.SelectingInput && b == Buttons.X && opponent == Opponent.AI)
            {//cycle through difficulty level
                difficultyLevel++;
                if (difficultyLevel > 2)
                    difficultyLevel = 0;

                if (difficultyLevel == 0)
                {
                    playerStatus[1].GetElementByName("challengertext").Text = "AI - Easy";
                }
                if (difficultyLevel == 1)
                {
                    playerStatus[1].GetElementByName("challengertext").Text = "AI - Medium";
                }
                if (difficultyLevel == 2)
                {
                    playerStatus[1].GetElementByName("challengertext").Text = "AI - Hard";
                }

            }

            // Back is treated as B from here on.
            if (b == Buttons.Back)
                b = Buttons.B;

            // Gamepad Start on player 2's AI slot in Multiplayer unreadies it and turns it into a
            // local human; otherwise, while choosing buildings, it tries to ready the player.
            if (b == Buttons.Start && index != InputDevice.Keyboard)
            {
                if (i == 1 && opponent == Opponent.AI)
                {
                    if (foundOpponent && opponent == Opponent.AI && cachedNextState == GameStateType.Multiplayer)
                    {
                        MatchMaker.SetReady(false, i);
                        opponent = Opponent.LocalHuman;
                    }
                }
                else if (subState[i] == SubState.SelectingBuildings)
                {
                    if (opponent != Opponent.AI || cachedNextState != GameStateType.Multiplayer || i != 1)
                        TrySetReady(i);
                }
            }


            if (subState[i] == SubState.SelectingBuildings)
            {
                // handle building input
                if (!selInfo[i].IsFilled())
                {
                    bool moved = false;
                    if (b == Buttons.DPadLeft)
                    {
                        moved = selInfo[i].TryMoveGrid(-1, 0);
                    }
                    if (b == Buttons.DPadRight)
                    {
                        moved = selInfo[i].TryMoveGrid(1, 0);
                    }
                    if (b == Buttons.DPadUp)
                    {
                        moved = selInfo[i].TryMoveGrid(0, -1);
                    }
                    if (b == Buttons.DPadDown)
                    {
                        moved = selInfo[i].TryMoveGrid(0, 1);
                    }
                    if (moved)
                    {
                        UIElement e = selInfo[i].GetSelectedGridUI();
                        if (e == null)
                            selInfo[i].UpdateSlotPreview("locked", "UI/Global/temp_card_med_locked");
                        else
                            selInfo[i].UpdateSlotPreview(e.Name, e.GetElementByName("building").TextureName);

                        SoundMgr.PlaySound("Sound/buttonclick");
                    }
                }
                // A full card can be readied by Start or keyboard A; a successful ready moves the
                // player to BothReady, which keeps the same press from being treated as a pick or
                // an unready below.
                if (b == Buttons.Start || (index == InputDevice.Keyboard && b == Buttons.A))
                {
                    if (selInfo[i].IsFilled())
                    {
                        TrySetReady(i);
                    }
                }

                // Any A or B while picking unreadies the player. B first tries to undo a pick
                // through ToggleUnitSelection, and when that returns false the player steps back
                // to character choice. A selects the unit under the cursor.
                if ((b == Buttons.A || b == Buttons.B) && subState[i] != SubState.BothReady)
                {
                    MatchMaker.SetReady(false, i);
                    if (b == Buttons.B && !selInfo[i].ToggleUnitSelection(true))
                    {
                        SoundMgr.PlaySound("Sound/stonemove", 1, 0.1f);
                        subState[i] = SubState.SelectingCharacter;
                    }
                    if (b == Buttons.A)
                    {
                        selInfo[i].SelectUnit();
                    }
                }
            }
            else if (subState[i] == SubState.SelectingCharacter)
            {
                // The picker gets the press first; only presses it doesn't use act here. B leaves
                // for level select. A confirms a commander only if it is unlocked, setting the
                // character, its saved skill tree and the card image, then goes to building choice
                // or, when that is off, straight to cachedNextState.
                if (!charSel[i].handleGamepadButtonDown(i, b))
                {
                    if (b == Buttons.B)
                    {
                        GoBackToLastState();
                    }

                    if (b == Buttons.A && SavedData.IsCharacterUnlocked(charSel[i].GetSelectedCharacterName()))
                    {
                        Structure.PlayerMap[i].Character = charSel[i].GetSelectedCharacter();
                        Structure.PlayerMap[i].skillTree = SavedData.GetSkilltreeFor(i, charSel[i].GetSelectedCharacterName());
                        selInfo[i].SetCharacterImage(Structure.PlayerMap[i].Character.def.texName);
                        SoundMgr.PlaySound("Sound/select");

                        if (doBuildingSelect)
                        {
                            subState[i] = SubState.SelectingBuildings;
                            SoundMgr.PlaySound("Sound/stonemove", 1, 0.1f);
                        }
                        else
                        {
                            nextState = cachedNextState;
                        }
                    }
                }
            }


            // B while ready withdraws readiness and returns the player to building choice.
            if (subState[i] == SubState.BothReady)
            {
                if (b == Buttons.B)
                {
                    MatchMaker.SetReady(false, i);
                    subState[i] = SubState.SelectingBuildings;
                }
            }
            base.handleGamepadButtonDown(index, b);
        }


        /// <summary>
        /// Undoes Init: unpauses game objects, unsubscribes the packet handler, and hides and shuts
        /// down the screen's UI. Players stay in Structure.PlayerMap for the next state.
        /// </summary>
        public override void Shutdown()
        {
            GOUpdater.Paused = false;
            for (int i = 0; i < charSel.Length; ++i)
			{
                charSel[i].Hide(true);
			}
            NetGame.packetRecieved -= new NetGame.PacketHandler(NetGame_packetRecieved);

            for (int i = 0; i < sceneryGears.Length; ++i)
            {                
                sceneryGears[i].Hide();
            }
            background.Hide(true);
            background.Shutdown();

            for (int i = 0; i < 2; ++i)
            {
                selInfo[i].Shutdown();
                playerStatus[i].Hide();
                readyStatus[i].Shutdown();
            }
            base.Shutdown();
        }
    }
}
