/*
 * Runs two engine paths directly and checks their results by number. The first shows and hides a
 * test layout with a slide transition, advancing UIManager by quarter-second updates and reading
 * positions between them. The second draws a world-space sprite through a temporary camera into a
 * render target and reads pixels back to find where the culler put it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Fly.Tests
{
    /// <summary>Rules of the engine that every screen rests on, through the engine's own code.</summary>
    [Collection("Game")]
    public class EngineTests
    {
        [Fact]
        public void SlideTransitionBringsALayoutInAndTakesItOutBeforeItHides()
        {
            UIElement panel = UIManager.Load("Data/slide.xml", Game1.content);
            UIElement label = panel.GetElementByName("label");
            try
            {
                panel.Show();
                // Show starts the panel at its slide-in offset. Each 0.25 update then moves it 100
                // down: -150, -50, 50.
                Assert.Equal(new Vector2(100, -150), panel.Position);
                UIManager.Update(0.25f);
                Assert.Equal(new Vector2(100, -50), panel.Position);
                // The label sits 10 right and 10 below the panel: (100 + 10, -50 + 10).
                Assert.Equal(new Vector2(110, -40), label.ScreenPosition);
                UIManager.Update(0.25f);
                Assert.Equal(new Vector2(100, 50), panel.Position);

                panel.Hide();
                // Hide clears Visible at once, but the sprite keeps drawing while it slides out.
                Assert.False(panel.Visible);
                Assert.True(panel.Sprite.Visible);
                UIManager.Update(0.25f);
                Assert.Equal(new Vector2(100, -50), panel.Position);
                Assert.True(panel.Sprite.Visible);
                UIManager.Update(0.25f);
                // After two updates the slide-out ends: the sprite is hidden and the panel is back
                // at its resting position.
                Assert.False(panel.Sprite.Visible);
                Assert.Equal(new Vector2(100, 50), panel.Position);
            }
            finally
            {
                UIManager.UnLoad(panel);
            }
        }

        [Fact]
        public void CullerDrawsAWorldSpaceSpriteWhereTheActiveCameraShowsIt()
        {
            GraphicsDevice device = GameHost.Game.GraphicsDevice;
            ViewContext game = ViewContext.Active;
            // Shares the game's view but uses its own camera, so the game's camera is not changed.
            ViewContext view = new ViewContext { view = game.view, camera = new Camera(1280, 768) };
            view.camera.Zoom = 2;
            view.camera.SetCenter(new Vector2(-20000, -20000));
            Sprite sprite = new Sprite("whitepixel");
            // A zero origin makes Position the sprite's top-left corner.
            sprite.Origin = Vector2.Zero;
            sprite.Size = new Vector2(20, 20);
            sprite.Position = new Vector2(-20000 + 50, -20000 + 10);
            RenderTarget2D target = new RenderTarget2D(device, 1280, 768);
            try
            {
                ViewContext.Active = view;
                sprite.Show();
                device.SetRenderTarget(target);
                // Cleared to black so that any pixel the sprite does not cover reads as black.
                device.Clear(Color.Black);
                Culler.Render(Culler.RenderMode.WorldSpace);
                device.SetRenderTarget(null);
            }
            finally
            {
                sprite.Hide();
                // Restored in finally so that later tests draw with the game's own view.
                ViewContext.Active = game;
            }

            Color[] pixels = new Color[1280 * 768];
            target.GetData(pixels);
            // World (50, 10) from the centre at zoom 2 is screen (740, 404), 40 pixels a side.
            Assert.Equal(Color.White, pixels[424 * 1280 + 760]);
            // (760, 400) is four pixels above the top edge.
            Assert.Equal(Color.Black, pixels[400 * 1280 + 760]);
            // (784, 424) is five pixels past the right edge at 779.
            Assert.Equal(Color.Black, pixels[424 * 1280 + 784]);
        }
    }
}
