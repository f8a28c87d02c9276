using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Xunit.Abstractions;

namespace Fly.Tests
{
    /// <summary>Every campaign level of levelInfo.txt, loaded and started as the game does.</summary>
    [Collection("Game")]
    public class LevelTests
    {
        readonly ITestOutputHelper output;
        public LevelTests(ITestOutputHelper o) { output = o; }

        static readonly FieldInfo NextState = typeof(GameState).GetField("nextState", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo Script = typeof(PlayingState).GetField("campaignScript", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo Stage = typeof(Campaign.Script).GetField("stage", BindingFlags.NonPublic | BindingFlags.Instance);
        static readonly FieldInfo IntroDone = typeof(Campaign.Script).GetField("introDone", BindingFlags.NonPublic | BindingFlags.Instance);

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

        [Fact]
        public void EveryCampaignLevelLoadsAndItsScriptPlaysThroughItsIntro()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            try
            {
                foreach (Levels.LevelInfo info in Levels.levelInfos)
                {
                    var sw = Stopwatch.StartNew();
                    LoadLevel(info.filename);
                    string script = WorldManager.world.campaignScript;
                    output.WriteLine(info.filename + " load " + sw.ElapsedMilliseconds);
                    if (script == null)
                        continue;
                    SwitchTo(GameStateType.Campaign);
                    Campaign.Script running = (Campaign.Script)Script.GetValue(GameState.Active);
                    Assert.Equal("Fly.Campaign." + script, running.GetType().FullName);
                    int n = 0, idle = 0, f = 0;
                    for (; f < 1500 && !(bool)IntroDone.GetValue(running); f++)
                    {
                        if ((int)Stage.GetValue(running) != 2 || Writer.IsWaitingOnSubmitButton() || idle > 10)
                        {
                            GameHost.Press(Keys.Enter, 0);
                            n++;
                            idle = 0;
                        }
                        else
                        {
                            GameHost.Step();
                            idle++;
                        }
                    }
                    output.WriteLine(info.filename + " presses " + n + " frames " + f + " ms " + sw.ElapsedMilliseconds);
                    Assert.True((bool)IntroDone.GetValue(running), info.filename + " intro");
                    GameHost.Step(10);
                    Assert.False(PlayingState.winConditionMet, info.filename + " won at the start");
                    output.WriteLine(info.filename + " played " + sw.ElapsedMilliseconds);
                    SwitchTo(GameStateType.MainMenu);
                    output.WriteLine(info.filename + " back " + sw.ElapsedMilliseconds);
                }
            }
            finally
            {
                if (!(GameState.Active is TitleState))
                    SwitchTo(GameStateType.MainMenu);
            }
        }
    }
}
