using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The level editor, opened from the title with Ctrl+E, on the level freeairship.</summary>
    [Collection("Game")]
    public class EditorTests
    {

        static Camera Camera { get { return ViewContext.Active.camera; } }
        static List<GameObj> Objs { get { return WorldManager.world.environmentObjs; } }

        static void OpenEditor()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            GameHost.HeldKeys.Add(Keys.LeftControl);
            try { GameHost.Press(Keys.E); }
            finally { GameHost.HeldKeys.Remove(Keys.LeftControl); }
            GameHost.StepUntil(() => GameState.Active is EditorState, 100);
        }

        static void LeaveEditor()
        {
            GameHost.Press(Keys.Escape);
            GameHost.StepUntil(() => GameState.Active is TitleState, 100);
        }

        /// <summary>Mouse buttons reach the game through Game1's private handlers, as the input component calls them.</summary>
        static void MouseButton(string handler, Buttons button)
        {
            typeof(Game1).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(GameHost.Game, new object[] { button });
            GameHost.Step();
        }

        /// <summary>The left button pressed at a screen point, the pointer moved by an offset, the button released.</summary>
        static void Drag(Vector2 at, Vector2 by)
        {
            Mouse.SetPosition((int)at.X, (int)at.Y);
            MouseButton("input_mouseButtonDown", Buttons.MouseLeftButton);
            Mouse.SetPosition((int)(at.X + by.X), (int)(at.Y + by.Y));
            GameHost.Step(2);
            MouseButton("input_mouseButtonUp", Buttons.MouseLeftButton);
        }

        static void Click(Vector2 at)
        {
            Drag(at, Vector2.Zero);
        }

        static GameObj Deposit(float x)
        {
            return Objs.Single(o => o.ClassName == "MineCamp" && o.Position.X == x);
        }

        [Fact]
        public void ObjectsMovedCopiedAndDeletedAndSavedWithTildeAreWhatTheLevelLoads()
        {
            // The test's output folder holds a copy of the level data; the shipped text is put back.
            string objsFile = "Content/Levels/freeairship_objs.xml";
            string shipped = File.ReadAllText(objsFile);
            try
            {
                OpenEditor();
                Assert.Equal(8, Objs.Count);
                float zoom = Camera.Zoom;

                // Each deposit is grabbed a little above its foot and dragged along the ground.
                GameObj moved = Deposit(722.5f);
                Drag(Camera.WorldToScreen(moved.Position + new Vector2(0, -20)), new Vector2(40 * zoom, 0));
                Assert.Equal(762.5f, moved.Position.X, 2f);

                GameHost.HeldKeys.Add(Keys.LeftControl);
                try { Drag(Camera.WorldToScreen(Deposit(1062.5f).Position + new Vector2(0, -20)), new Vector2(-100 * zoom, 0)); }
                finally { GameHost.HeldKeys.Remove(Keys.LeftControl); }
                Assert.Equal(9, Objs.Count);

                GameObj prop = Objs.Single(o => o.ClassName == "StaticProp");
                Click(Camera.WorldToScreen(prop.Position));
                GameHost.Press(Keys.Delete);
                Assert.DoesNotContain(prop, Objs);

                GameHost.Press(Keys.OemTilde);
                LeaveEditor();
                Assert.Equal(1f, Game1.timeMod);

                // The editor loads the level again, and with it the saved objects.
                OpenEditor();
                float[] deposits = Objs.Where(o => o.ClassName == "MineCamp").Select(o => o.Position.X).OrderBy(x => x).ToArray();
                Assert.Equal(6, deposits.Length);
                Assert.Equal(new[] { "Actor", "ChainAnchor" }, Objs.Where(o => o.ClassName != "MineCamp").Select(o => o.ClassName).OrderBy(n => n));
                Assert.Equal(762.5f, deposits[1], 2f);
                Assert.Equal(962.5f, deposits[2], 2f);
                Assert.Equal(1062.5f, deposits[3]);
                LeaveEditor();
            }
            finally
            {
                File.WriteAllText(objsFile, shipped);
            }
        }

        /// <summary>
        /// The property boxes take the clicks on them, from the level beneath; while the panel is
        /// hidden (nothing selected) they don't, and the level gets them.
        /// </summary>
        [Fact]
        public void APositionTypedInThePanelMovesTheObjectWithEnterAndItCanBePickedWhereThePanelWas()
        {
            OpenEditor();
            UIElement editorUI = UIManager.uis.Last(u => u.Name == "editor");
            UIElement panel = editorUI.GetElementByName("Properties");
            GameObj prop = Objs.Single(o => o.ClassName == "StaticProp");
            Click(Camera.WorldToScreen(prop.Position));
            Assert.True(panel.Visible);

            UIElement box = Enumerable.Range(0, 20).Select(i => editorUI.GetElementByName("CustomPropLabel" + i))
                .Single(l => l.Text == "Position").GetElementByName("CustomPropTxt");
            Vector2 boxCentre = box.ScreenPosition + box.GetSize() / 2;
            Click(boxCentre);
            while (box.Text.Length > 0)
                GameHost.Press(Keys.Back, 0);
            Vector2 underBox = Camera.ScreenToWorld(boxCentre);
            string typed = (int)underBox.X + "," + (int)underBox.Y;
            foreach (char c in typed)
                GameHost.Press(c == ',' ? Keys.OemComma : (Keys)(Keys.D0 + (c - '0')), 0);
            GameHost.Press(Keys.Enter);
            Assert.Equal(new Vector2((int)underBox.X, (int)underBox.Y), prop.Position);

            Click(new Vector2(640, 60));
            Assert.False(panel.Visible);
            Click(boxCentre);
            Assert.True(panel.Visible);
            LeaveEditor();
        }
    }
}
