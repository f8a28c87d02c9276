/*
 * Runs a single-player campaign level on top of the shared playing-state loop. Init gives player 0
 * a default character if it has none, and sets up player 1 as an AI opponent limited to the
 * world's AI slots. It also builds a campaign script from the world's campaignScript name. The
 * first Update after Init places the world's starting structures and reveals the commanders and
 * player 0's UI. When the base loop ends the round, DoNextState picks the win or loss screen, and
 * Shutdown records completion, stars and unlocks if player 0 won.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class CampaignState : PlayingState
    {
        InGameScript ingameScript = new InGameScript();

        List<GameObj> objs = new List<GameObj>(100);

        /// <summary>
        /// Set by Init and cleared at the end of the first Update, so the starting structures are
        /// placed once per level start.
        /// </summary>
        bool firstUpdate = true;

        public CampaignState(ContentManager cm) : base(cm) { }

        public override GameStateType StateType()
        {
            return GameStateType.Campaign;
        }

        public override void Init()
        {
            if (Structure.PlayerMap[0].Character == null)
            {
                Structure.PlayerMap[0].Character = new Princess();
                Structure.PlayerMap[0].Character.Init("Princess");
            }

            // The base Init starts battle music, clears the static win flag and initialises the
            // round before the AI and script are set up below.
            base.Init();

            // Clears the winner held by the base class so a result from the previous level cannot
            // end this one or trigger the unlock logic in Shutdown.
            winner = null;

            Player p1 = Structure.PlayerMap[1];
            Player p0 = Structure.PlayerMap[0];

            p1.ai = new AI(p1, p0, WorldManager.world);

            // Cleared first so slots from an earlier level do not pile up; each world AI slot is
            // then looked up by key on player 1.
            p1.availableSlots.Clear();
            for (int i = 0; i < WorldManager.world.GetAvailableAISlots().Count; i++)
            {
                p1.availableSlots.Add(p1.FindSlotByKey(WorldManager.world.GetAvailableAISlots()[i].key));
            }

            p1.buildUI.RefreshBuildUI();
            p1.HideAllUI();

            // Player 1 is the AI, so its sounds are switched off.
            p1.PlaySounds = false;
            firstUpdate = true;

            campaignScript = null;

            string campName = WorldManager.world.campaignScript;
            if (campName != null)
            {
                // Type.GetType needs the namespace-qualified name, so a world value such as
                // "Intro" becomes "Fly.Campaign.Intro"; the "as" cast leaves campaignScript null
                // if the type is not a Campaign.Script.
                campName = campName.Insert(0,"Fly.Campaign.");
                campaignScript = Activator.CreateInstance(Type.GetType(campName)) as Campaign.Script;
            }


            // A zero-length update runs the game objects once before the script's Init is called.
            GOUpdater.Update(0);

            if(campaignScript != null)
                campaignScript.Init();
        }

        /// <summary>
        /// The base Update calls this once the win flag is set and the campaign script reports it
        /// has finished; player 0 winning goes to EndRound, anything else to CampaignLoss.
        /// </summary>
        protected override void DoNextState()
        {
            if (winner == Structure.PlayerMap[0])
                nextState = GameStateType.EndRound;
            else
                nextState = GameStateType.CampaignLoss;

            base.DoNextState();
        }

        public override void Update(float delta)
        {

            // Re-chosen every frame: a connected first gamepad makes it player 0's device,
            // otherwise the keyboard.
            if (Structure.PlayerMap.Count > 0 && Structure.PlayerMap[0] != null)
            {
                if (GamePad.GetState(PlayerIndex.One).IsConnected)
                    Structure.PlayerMap[0].InputDevice = 0;
                else
                    Structure.PlayerMap[0].InputDevice = InputDevice.Keyboard;
            }

            if (firstUpdate)
            {
                Vector2 ipos = new Vector2();
                for (int i = 0; i < WorldManager.world.initPositions.Count; i++)
                {
                    // Casts 1024 units along +Y from the authored position and takes the hit point
                    // as the structure's position, so structures sit on the terrain.
                    Terrain.LinearCastAccurate(WorldManager.world.initPositions[i].pos, WorldManager.world.initPositions[i].pos + new Vector2(0, 1024), out ipos);
                    Player p = Structure.PlayerMap[WorldManager.world.initPositions[i].playerID];
                    Structure s = Structure.BuildFromSlot(p.FindSlotByKey(WorldManager.world.initPositions[i].k), p.ID);
                    s.Position = ipos;
                    // Upgrades one level at a time until the authored level is reached.
                    while (s.Level != WorldManager.world.initPositions[i].level)
                    {
                        s.Upgrade(true);
                    }
                    // Life is a fraction of MaxLife, for example lifePercent 0.5 with MaxLife 200
                    // gives 100.
                    s.Life = s.MaxLife * WorldManager.world.initPositions[i].lifePercent;
                    p.AddStructure(s);
                    GOUpdater.Add(s);
                }

                foreach (KeyValuePair<int, Player> kvp in Structure.PlayerMap)
                {
                    kvp.Value.commander.Renderable.Show();

                    // All commanders are shown, but only player 0 gets its UI and selectors,
                    // matching Init hiding player 1's UI.
                    if (Structure.PlayerMap[0] == kvp.Value)
                    {
                        kvp.Value.ShowAllUI();
                        kvp.Value.ShowSelectors();
                    }
                }

                firstUpdate = false;
            }

            // The camera always follows player 0 and is updated before the base Update runs.
            UpdateCamera(Game1.fullView.camera, Structure.PlayerMap[0]);

            base.Update(delta);
        }

        public override void Shutdown()
        {
            Writer.StopAll();

            if (Structure.PlayerMap[0] == this.winner)
            {
                SavedData.SetLevelComplete(WorldManager.world.Name);
                // Stars are read from the EndRound state, which must be a CampaignEndState for
                // this cast to hold.
                SavedData.SetStarsFor(WorldManager.world.Name, ((CampaignEndState)GetState(GameStateType.EndRound)).stars);
                int li = Levels.GetLevelIndexFor(WorldManager.world.Name);
                // Unlocks the next level only if one exists; for example index 2 of 10 levels
                // unlocks index 3. The level-select screen is told about the completion only when
                // that next level was still locked.
                if (li + 1 < Levels.levelInfos.Count)
                {
                    if (SavedData.IsLevelLocked(Levels.levelInfos[li + 1].filename))
                        ((LevelSelectState)GetState(GameStateType.LevelSelect)).levelJustCompleted = WorldManager.world.Name;

                    SavedData.SetLevelUnlocked(Levels.levelInfos[li + 1].filename);
                }

                // Pilot unlocks are keyed by the def's texture, building unlocks by its title.
                for (int i = 0; i < WorldManager.world.unlocks.Count; i++)
                {
                    World.UnlockDef ud = WorldManager.world.unlocks[i];
                    if (ud.unlockType == World.UnlockDef.UnlockType.Pilot)
                    {
                        SavedData.SetCharacterUnlocked(ud.texture);
                    }
                    if (ud.unlockType == World.UnlockDef.UnlockType.Building)
                    {
                        SavedData.SetSlotUnlockedForMultiplayer(ud.title);
                    }
                }
            }
            // The base Update turns input off for both players during cutscenes, so it is switched
            // back on here for players 0 and 1.
            for (int i = 0; i < 2; i++)
            {
                Structure.PlayerMap[i].InputEnabled = true;
            }

            base.Shutdown();
        }

        public override void handleGamepadButtonDown(InputDevice i, Buttons button)
        {
            base.handleGamepadButtonDown(i, button);
        }
    }
}
