using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The campaign as a keyboard player plays it: the intro level won, the map, a loss.</summary>
    [Collection("Game")]
    public class CampaignTests
    {
        static Player P0 { get { return Structure.PlayerMap[0]; } }

        static Campaign.Script Script { get { return (Campaign.Script)LevelTests.Script.GetValue(GameState.Active); } }

        /// <summary>The airship's point 80 below its centre heads for the mouse, held over a point of the world.</summary>
        internal static void Steer(Vector2 world, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                Vector2 screen = ViewContext.Active.camera.WorldToScreen(world + new Vector2(0, 80));
                Mouse.SetPosition((int)screen.X, (int)screen.Y);
                GameHost.Step();
            }
        }

        /// <summary>Enter through the dialogue and cut scenes that wait on it.</summary>
        static void Talk()
        {
            for (int i = 0; i < 40 && GameState.Active is CampaignState && (Script.InCutscene() || Writer.IsWaitingOnSubmitButton()); i++)
                GameHost.Press(Keys.Enter, 30);
        }

        /// <summary>X at the base opens its build menu; Right steps to the card; X buys it; X over the place builds it.</summary>
        static void BuyAndBuild(string card, Vector2 where)
        {
            Talk();
            Steer(P0.HQ.Position + new Vector2(0, -60), 150);
            GameHost.Press(Keys.X, 30);
            for (int i = 0; i < 6 && P0.buildUI.SelectedSlotName != card; i++)
                GameHost.Press(Keys.Right, 5);
            GameHost.Press(Keys.X, 30);
            Talk();
            Steer(where, 200);
            GameHost.Press(Keys.X, 300);
        }

        /// <summary>
        /// A dialogue line that comes due while another is shown waits its turn, and the dialogue
        /// is not done until it too has been shown.
        /// </summary>
        [Fact]
        public void DialogueIsNotDoneWhileALineThatCameDueIsStillUnshown()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            InGameScript dialogue = new InGameScript();
            InGameScript.Line later = dialogue.AddLineAtCurrTime(1, "later");
            InGameScript.Line first = dialogue.AddLineAtCurrTime(0, "first");
            try
            {
                for (int i = 0; i < 1200 && !later.Done; i++)
                {
                    GameHost.Step();
                    dialogue.Update(1 / 60f);
                    Assert.False(dialogue.Done && !later.Done, "done with a line unshown");
                }
                Assert.True(first.Done && later.Done && dialogue.Done);
            }
            finally
            {
                dialogue.Shutdown();
            }
        }

        [Fact]
        public void TheIntroLevelIsWonAndSavedThenALaterLevelIsLostRetriedAndLeft()
        {
            TitleTests.OpenTitleMenu();
            TitleTests.Choose("Campaign");
            GameHost.StepUntil(() => GameState.Active is CampaignState, 600);
            Assert.Equal("Fly.Campaign.IntroAirship", Script.GetType().FullName);

            // The intro: break the chains by pulling up, then a mining camp on each deposit and a
            // balloon to widen the territory, until the level's quiet victory.
            for (int i = 0; i < 12; i++)
                GameHost.Press(Keys.Enter, 20);
            // Play has begun, and the dialogue's portraits have left.
            UIElement ui = (UIElement)typeof(Campaign.Script).GetField("campaignUI", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Script);
            Assert.True((bool)LevelTests.IntroDone.GetValue(Script));
            Assert.False(ui.GetElementByName("player1").Visible || ui.GetElementByName("player2").Visible);
            Steer(P0.commander.Position + new Vector2(0, -300), 120);
            GameHost.Step(200);
            var deposits = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);
            BuyAndBuild("Mining Camp", deposits[1].Position + new Vector2(0, -120));
            GameHost.Step(600);
            Talk();
            GameHost.Step(300);
            BuyAndBuild("Territory Balloon", new Vector2(1000, 650));
            BuyAndBuild("Mining Camp", deposits[0].Position + new Vector2(0, -120));
            BuyAndBuild("Mining Camp", deposits[2].Position + new Vector2(0, -120));
            for (int i = 0; i < 60 && GameState.Active is CampaignState; i++)
                GameHost.Press(Keys.Enter, 60);
            GameHost.StepUntil(() => GameState.Active is CampaignEndState, 2000);

            // The end screen: the airship grabs the card, Enter through the unlocks to the map.
            var card = (Campaign.UnlockCard)typeof(CampaignEndState).GetField("card", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameState.Active);
            Steer(card.GetCardPos(), 200);
            for (int i = 0; i < 30 && !(GameState.Active is LevelSelectState); i++)
                GameHost.Press(Keys.Enter, 60);
            Assert.IsType<LevelSelectState>(GameState.Active);

            // The progress is in savegame.sav.
            SavedData.ClearAll();
            SavedData.Load();
            Assert.True(SavedData.IsLevelComplete("introairship"));
            Assert.False(SavedData.IsLevelLocked(Levels.levelInfos[1].filename));
            Assert.True(SavedData.IsLevelLocked(Levels.levelInfos[2].filename));

            // The map reveals the next level and selects it; it starts at once. Losing its base
            // shows the defeat screen, where A (Enter) plays it again and B (Shift) goes back to
            // the map.
            FieldInfo revealDone = typeof(LevelSelectState).GetField("revealDone", BindingFlags.NonPublic | BindingFlags.Instance);
            GameHost.StepUntil(() => (bool)revealDone.GetValue(GameState.Active), 1200);
            GameHost.Press(Keys.Enter, 60);
            GameHost.StepUntil(() => GameState.Active is CampaignState, 600);
            Assert.Equal("Fly.Campaign.FreeLab", Script.GetType().FullName);
            foreach (Keys answer in new[] { Keys.Enter, Keys.LeftShift })
            {
                GameHost.StepUntil(() => GameState.Active is CampaignState && P0.HQ != null && !P0.HQ.Delete, 100);
                LevelTests.PlayIntro(Script);
                P0.HQ.TakeDamage(P0.HQ.MaxLife * 10, 1);
                GameHost.StepUntil(() => GameState.Active is CampaignLossState, 1500);
                GameHost.Step(60);
                GameHost.Press(answer, 30);
                GameHost.StepUntil(() => !(GameState.Active is CampaignLossState), 600);
            }
            Assert.IsType<LevelSelectState>(GameState.Active);
            Assert.False(SavedData.IsLevelComplete(Levels.levelInfos[1].filename));
            TitleTests.LeaveMap();
        }
    }
}
