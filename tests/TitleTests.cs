using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The start: loading screen, title, its menu, and Quit (run last: it ends the game).</summary>
    [Collection("Game")]
    public class TitleTests
    {
        internal static TitleState Title { get { return (TitleState)LoadingState.titleState; } }

        static object Field(string name)
        {
            return typeof(TitleState).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Title);
        }

        internal static string Selected { get { return ((OptionsUI)Field("options")).SelectedOption(); } }

        /// <summary>From the title, Enter dismisses "Press Enter" and the menu card slides up.</summary>
        internal static void OpenTitleMenu()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            if (!(bool)Field("titleTextDone"))
                GameHost.Press(Keys.Enter);
            Assert.True((bool)Field("titleTextDone"));
            GameHost.Step(60);
        }

        internal static void Choose(string option)
        {
            GameHost.StepUntil(() =>
            {
                if (Selected != option)
                    GameHost.Press(Keys.Down);
                return Selected == option;
            }, 100);
            GameHost.Press(Keys.Enter);
        }

        /// <summary>Shift (B) on the level select map goes back to the title, once the map takes input.</summary>
        internal static void LeaveMap()
        {
            GameHost.StepUntil(() =>
            {
                if (GameState.Active is LevelSelectState)
                    GameHost.Press(Keys.LeftShift, 10);
                return GameState.Active is TitleState;
            }, 300);
        }

        [Fact]
        public void LoadingEndsOnTheTitleWhoseMenuSelectsWithTheArrowKeys()
        {
            Assert.True(LoadingState.doneLoading);
            OpenTitleMenu();
            LevelSelectState levelSelect = (LevelSelectState)GameState.GetState(GameStateType.LevelSelect);
            Assert.Equal("Campaign", Selected);
            GameHost.Press(Keys.Down);
            Assert.Equal("Local Multiplayer", Selected);
            Assert.Equal(GameStateType.Multiplayer, levelSelect.cachedNextState);
            GameHost.Press(Keys.Up);
            Assert.Equal("Campaign", Selected);
            Assert.Equal(GameStateType.Campaign, levelSelect.cachedNextState);
        }

        [Fact]
        public void QuitEndsTheGame()
        {
            OpenTitleMenu();
            Choose("Quit");
            Assert.Equal(GameStateType.Quit, Title.NextState);
            // Turned into a fresh title before the next frame acts on it: xunit orders the test
            // classes itself, and the others still need the game.
            typeof(GameState).GetField("nextState", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Title, GameStateType.MainMenu);
            GameHost.Step(30);
        }
    }
}
