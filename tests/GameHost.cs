using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>
    /// The one Game1 that every test drives, as the program runs it: from its output folder, with
    /// its saves in a folder of the test run's own, stepped a frame at a time and fed keys through
    /// its own handlers.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        internal static Game1 Game;
        public static string SaveFolder;

        public GameHost()
        {
            if (Game != null)
                return;
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            string data = Path.Combine(Path.GetTempPath(), "fly-tests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            // The game's own storage call makes its save folder, the one folder there.
            SavedData.GetContainer().Dispose();
            SaveFolder = Directory.GetDirectories(Path.Combine(data, "XnaStorage"))[0];
            File.WriteAllText(Path.Combine(SaveFolder, "settings.sav"),
                "<?xml version=\"1.0\"?><SettingsData><fullscreen>false</fullscreen></SettingsData>");
            Game = new Game1();
            Step();
            StepUntil(() => GameState.Active is TitleState, 3000);
        }

        /// <summary>
        /// One pass of the platform's loop: a frame of one fixed step, taken at once (the clock is
        /// set to one step, so a slow frame is not caught up with extra steps and a quick one does
        /// not wait), then the work that other threads (the loading thread) queued for the graphics
        /// thread. As the platform's loop does when it runs slowly, several steps go to one draw.
        /// </summary>
        internal static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Game.ResetElapsedTime();
                Accumulated.SetValue(Game, Game.TargetElapsedTime);
                if (++steps % 4 != 0)
                    Game.SuppressDraw();
                Game.RunOneFrame();
                RunQueuedWork.Invoke(null, null);
            }
        }

        static int steps;

        static readonly FieldInfo Accumulated = typeof(Microsoft.Xna.Framework.Game)
            .GetField("_accumulatedElapsedTime", BindingFlags.NonPublic | BindingFlags.Instance);

        static readonly MethodInfo RunQueuedWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        /// <summary>Steps until the condition holds; fails the test after maxFrames.</summary>
        internal static void StepUntil(Func<bool> condition, int maxFrames = 1200)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
                Step();
            Assert.True(condition(), "condition not reached in " + maxFrames + " frames; state " + GameState.Active);
        }

        /// <summary>The keys the platform holds down, which Keyboard.GetState reports (held keys are read there).</summary>
        internal static List<Keys> HeldKeys
        {
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        /// <summary>A key pressed and released, a frame apart, through Game1's own key handlers.</summary>
        internal static void Press(Keys key, int framesAfter = 2)
        {
            Game.OnKeyDown(key);
            Step();
            Game.OnKeyUp(key);
            Step(framesAfter);
        }

        public void Dispose() { }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost> { }
}
