using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>Every campaign level of levelInfo.txt, loaded and started as the game does.</summary>
    [Collection("Game")]
    public class LevelTests
    {
        static readonly FieldInfo NextState = typeof(GameState).GetField("nextState", BindingFlags.NonPublic | BindingFlags.Instance);
        internal static readonly FieldInfo Script = typeof(PlayingState).GetField("campaignScript", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo Stage = typeof(Campaign.Script).GetField("stage", BindingFlags.NonPublic | BindingFlags.Instance);
        internal static readonly FieldInfo IntroDone = typeof(Campaign.Script).GetField("introDone", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>The switch Game1 makes on the active state's next state, as the states set it.</summary>
        internal static void SwitchTo(GameStateType type)
        {
            NextState.SetValue(GameState.Active, type);
            GameHost.StepUntil(() => GameState.Active.StateType() == type, 5);
        }

        /// <summary>Players given the level's unlocked slots, then the world, as LevelSelectState does before a campaign level.</summary>
        internal static void LoadLevel(string filename)
        {
            string level = "Content/Levels/" + filename + ".xml";
            for (int i = 0; i < 2; i++)
            {
                if (!Structure.PlayerMap.ContainsKey(i))
                    Structure.PlayerMap.Add(i, new Player(i, Game1.content, WorldManager.world));
                Structure.PlayerMap[i].availableSlots.Clear();
                Structure.PlayerMap[i].InputDevice = (InputDevice)i;
                foreach (SlotDef def in Slot.GetUnlockedSlotDefsFor(level))
                    Structure.PlayerMap[i].availableSlots.Add(Structure.PlayerMap[i].FindSlotByName(def.name));
                Structure.PlayerMap[i].buildUI.RefreshBuildUI();
            }
            WorldManager.Init(level);
            MatchMaker.preferredWorld = level;
        }

        /// <summary>Enter through a script's intro, its dialogue and the stages that wait on it.</summary>
        internal static void PlayIntro(Campaign.Script running)
        {
            int idle = 0;
            for (int f = 0; f < 1500 && !(bool)IntroDone.GetValue(running); f++)
            {
                if ((int)Stage.GetValue(running) != 2 || Writer.IsWaitingOnSubmitButton() || idle > 10)
                {
                    GameHost.Press(Keys.Enter, 0);
                    idle = 0;
                }
                else
                {
                    GameHost.Step();
                    idle++;
                }
            }
            Assert.True((bool)IntroDone.GetValue(running), running.GetType().Name + " intro");
        }

        /// <summary>
        /// The Rainy Village's enemy AI flies its commander to its Sapper School and fires it: a
        /// bomb bot sets out, as the AI does with each building it activates.
        /// </summary>
        [Fact]
        public void TheEnemyAIReachesAndFiresItsSapperSchool()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            try
            {
                LoadLevel("rescuevillage");
                SwitchTo(GameStateType.Campaign);
                PlayIntro((Campaign.Script)Script.GetValue(GameState.Active));
                GameHost.StepUntil(() => GOUpdater.GetAllObjsByType(CannonObjType.SiegerShot).Count > 0, 3000);
            }
            finally
            {
                SwitchTo(GameStateType.MainMenu);
            }
        }

        /// <summary>
        /// Learn Upgrades is lost as the other levels are: the player's fortress falls, the camera
        /// follows it with its line, and the loss screen follows.
        /// </summary>
        [Fact]
        public void TheUpgradesLevelIsLostWhenThePlayersFortressFalls()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            try
            {
                LoadLevel("learnupgrades");
                SwitchTo(GameStateType.Campaign);
                PlayIntro((Campaign.Script)Script.GetValue(GameState.Active));
                Structure.PlayerMap[0].HQ.TakeDamage(Structure.PlayerMap[0].HQ.MaxLife * 10, 1);
                GameHost.StepUntil(() => GameState.Active is CampaignLossState, 1500);
            }
            finally
            {
                SwitchTo(GameStateType.MainMenu);
            }
        }

        /// <summary>
        /// Each level's script plays its intro, then is won as every script but the intro's is:
        /// the enemy base falls (through the game's own damage) and the campaign end screen follows.
        /// </summary>
        [Fact]
        public void EveryCampaignLevelLoadsItsScriptPlaysThroughItsIntroAndIsWonWhenTheEnemyBaseFalls()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            string file = Path.Combine(GameHost.SaveFolder, "savegame.sav");
            byte[] kept = File.Exists(file) ? File.ReadAllBytes(file) : null;
            try
            {
                foreach (Levels.LevelInfo info in Levels.levelInfos)
                {
                    LoadLevel(info.filename);
                    string script = WorldManager.world.campaignScript;
                    if (script == null)
                        continue;
                    SwitchTo(GameStateType.Campaign);
                    Campaign.Script running = (Campaign.Script)Script.GetValue(GameState.Active);
                    Assert.Equal("Fly.Campaign." + script, running.GetType().FullName);
                    PlayIntro(running);
                    GameHost.Step(10);
                    Assert.False(PlayingState.winConditionMet, info.filename + " won at the start");
                    if (!(running is Campaign.IntroAirship))
                    {
                        Structure enemy = Structure.PlayerMap[1].HQ;
                        enemy.TakeDamage(enemy.Life, 0);
                        GameHost.StepUntil(() =>
                        {
                            if (Writer.IsWaitingOnSubmitButton())
                                GameHost.Press(Keys.Enter, 0);
                            return GameState.Active is CampaignEndState;
                        }, 3000);
                    }
                    SwitchTo(GameStateType.MainMenu);
                }
            }
            finally
            {
                if (kept != null)
                    File.WriteAllBytes(file, kept);
                SavedData.Load();
                if (!(GameState.Active is TitleState))
                    SwitchTo(GameStateType.MainMenu);
            }
        }
    }
}
