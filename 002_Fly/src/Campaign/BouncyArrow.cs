/*
 * Provides three screen-space tutorial helpers. Each one is driven by a per-frame Update(delta)
 * and switched on and off by calls from a script. BouncyArrow clamps a world target to the screen
 * edges and bobs an arrow beside it. GoalShower slides a text banner up from the bottom of the
 * screen and back down. ElementHighlighter shows a labelled frame at a screen point and steers the
 * camera toward it while the frame is visible. Each helper adds delta to its own totalTime, and
 * that running time drives its sine-based pulsing and bobbing.
 */
using Fly;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly.Campaign
{
    class BouncyArrow
    {
        protected Sprite bouncyArrow;
        /// <summary>
        /// Seconds accumulated since construction. The bob and pulse animations use it.
        /// </summary>
        float totalTime;

        bool arrowVisible;
        /// <summary>
        /// World position the arrow tracks. Update converts it to screen space again every frame,
        /// so the arrow follows camera movement.
        /// </summary>
        Vector2 arrowWoldSpace;

        /// <summary>
        /// Top is 0, so HasFlag(Top) is true for every value; the Top branch adds its -600 Y offset
        /// only when the direction is exactly Top.
        /// </summary>
        [System.Flags]
        public enum Direction
        {
            Top = 0,
            Bottom = 1,
            Left = 2,
            Right = 4
        }

        Direction pointingAt = Direction.Bottom;

        public BouncyArrow()
        {
            bouncyArrow = new Sprite("UI/Global/hint_arrow", Game1.content);
        }

        public void Update(float delta)
        {
            totalTime += delta;

            // Show and the render settings are reapplied every frame. Visibility therefore comes
            // from Scale: a hidden arrow shrinks toward zero instead of being hidden. Shutdown's
            // Hide lasts only until Update runs again.
            bouncyArrow.Show();
            bouncyArrow.RenderMode = Culler.RenderMode.ScreenSpace;
            bouncyArrow.Origin = new Vector2(1, 0.5f);
            bouncyArrow.Z = 0.5f;

            Vector2 screen = ViewContext.Active.camera.WorldToScreen(arrowWoldSpace);
            Camera camera = ViewContext.Active.camera;
            if (arrowVisible)
            {
                // The target grows toward 1.25 when its screen point is outside the camera's
                // bounding box and 0.9 when inside. At 60 fps, delta*10 is about 0.17, so each
                // frame closes roughly a sixth of the gap.
                if (camera.BBox.Contains(new Vector3(screen, 0)) == ContainmentType.Disjoint)
                {
                    bouncyArrow.Scale = Vector2.Lerp(bouncyArrow.Scale, new Vector2(1.25f), delta * 10);
                }
                else
                {
                    bouncyArrow.Scale = Vector2.Lerp(bouncyArrow.Scale, new Vector2(0.9f), delta * 10);
                }
            }
            else
                bouncyArrow.Scale = Vector2.Lerp(bouncyArrow.Scale, Vector2.Zero, delta * 20);

            // Keeps the arrow 30 pixels inside every screen edge. With a 1280-wide screen, X is
            // held within 30..1250.
            float edgeScreenOffset = 30f;
            if (screen.X < edgeScreenOffset) screen.X = edgeScreenOffset;
            if (screen.Y < edgeScreenOffset) screen.Y = edgeScreenOffset;
            if (screen.X > camera.screenSize.X - edgeScreenOffset) screen.X = camera.screenSize.X - edgeScreenOffset;
            if (screen.Y > camera.screenSize.Y - edgeScreenOffset) screen.Y = camera.screenSize.Y - edgeScreenOffset;

            // Moves a reference point away from the camera centre according to the direction
            // flags. For example, Bottom|Right gives centre + (700, 400). Top is 0, so it is
            // tested with equality.
            Vector2 actualCenter = camera.Center;
            if (pointingAt.HasFlag(Direction.Bottom))
            {
                actualCenter.Y += 400;
            }
            if (pointingAt == Direction.Top)
            {
                actualCenter.Y -= 600;
            }
            if (pointingAt.HasFlag(Direction.Right))
            {
                actualCenter.X += 700;
            }
            if (pointingAt.HasFlag(Direction.Left))
            {
                actualCenter.X -= 700;
            }

            // This vector runs from the target toward the offset centre. It both rotates the arrow
            // and pushes it back off the target.
            Vector2 dir = actualCenter - arrowWoldSpace;
            dir.Normalize();

            // Adding π reverses the angle of dir, so the angle points from the offset centre
            // toward the target.
            float rotation = (float)System.Math.Atan2(dir.Y, dir.X) + MoreMath.PI*1;

            bouncyArrow.Rotation = MoreMath.Lerp(bouncyArrow.Rotation, rotation, delta * 4);

            bouncyArrow.SpriteEffects = SpriteEffects.FlipHorizontally;
            // The distance from the clamped point swings between 44.9 and 75.1 pixels along dir.
            // 10 rad/s is about 1.6 bobs per second.
            bouncyArrow.Position = screen + dir * ((float)System.Math.Sin(totalTime * 10) * (15.1f) + 60);
        }

        /// <summary>
        /// Only stores the target and the side. Update does all the positioning and animation.
        /// </summary>
        public void PointArrowAt(Vector2 p, Direction sourceDirection)
        {
            arrowWoldSpace = p;
            arrowVisible = true;
            pointingAt = sourceDirection;
        }

        public void HideArrow()
        {
            // Resets the target to the world point under the screen centre, so the arrow shrinks
            // away from there.
            arrowWoldSpace = ViewContext.Active.camera.ScreenToWorld(ViewContext.Active.camera.halfScreenSize);
            arrowVisible = false;
        }

        public void Shutdown()
        {
            HideArrow();
            bouncyArrow.Hide();
        }
    }

    class GoalShower
    {
        Sprite back;
        TextSprite textSpr;
        TextSprite textSprShadow;
        /// <summary>
        /// Chooses between the on-screen and off-screen Y that Update lerps the background toward.
        /// </summary>
        bool slideIn;
        float totalTime;

        public GoalShower()
        {
            textSpr = new TextSprite();
            textSpr.SetFont("SoupOfJustice50", Game1.content);
            textSpr.Z = 0.9f;
            textSpr.RenderMode = Culler.RenderMode.ScreenSpace;
            textSpr.DropShadowColor = new Color(0, 0, 0, 255);
            textSpr.DropShadowDist = 2;

            textSprShadow = new TextSprite();
            textSprShadow.SetFont("SoupOfJustice50", Game1.content);
            textSprShadow.Z = 0.89f;
            textSprShadow.RenderMode = Culler.RenderMode.ScreenSpace;
            textSprShadow.Color = Color.Black;
            textSpr.DropShadowColor = Color.Black;
            textSpr.DropShadowDist = 4;

            back = new Sprite("UI/Global/hint_text_bg2", Game1.content);
            back.RenderMode = Culler.RenderMode.ScreenSpace;
            back.Z = 0.8f;
        }

        public void ShowGoal(string goal)
        {
            // The background snaps below the screen and the text pops to 1.05 only when the text
            // changes. Scripts that call ShowGoal every frame with the same text do not restart
            // the slide.
            if (goal != textSpr.Text)
            {
                back.Position = new Vector2(-50, ViewContext.Active.camera.screenSize.Y);
                textSpr.Scale = new Vector2(1.05f, 1.05f);
            }
            textSpr.Text = goal;

            slideIn = true;

            textSprShadow.Show();
            back.Show();
            textSpr.Show();
        }

        /// <summary>
        /// Only starts the slide out. The sprites stay shown, just below the screen.
        /// </summary>
        public void ClearGoal()
        {
            slideIn = false;
        }

        public void Update(float delta)
        {
            totalTime += delta;

            // Set every frame, so this font replaces the one chosen in the constructor.
            textSpr.SetFont("BDCartoonShout33", Game1.content);
            textSprShadow.SetFont("BDCartoonShout33", Game1.content);

            back.Origin = new Vector2(0.5f, 0.5f);
            back.Scale = Vector2.One;

            float lerpSpeed = delta * 5;
            if (slideIn)
            {
                // The target Y is screen height - 75 when sliding in and + 150 when out, so 645 or
                // 870 on a 720-high screen. X is re-centred each frame, which overrides the -50
                // set in ShowGoal.
                back.Position = new Vector2(ViewContext.Active.camera.screenSize.X/2, MoreMath.Lerp(back.Position.Y, ViewContext.Active.camera.screenSize.Y - 75, lerpSpeed));
            
            }
            else
                back.Position = new Vector2(ViewContext.Active.camera.screenSize.X / 2, MoreMath.Lerp(back.Position.Y, ViewContext.Active.camera.screenSize.Y + 150, lerpSpeed));
            

            textSpr.Origin = new Vector2(0.5f, 0.5f);

            // Eases the 1.05 pop from ShowGoal back to normal size.
            textSpr.Scale = Vector2.Lerp(textSpr.Scale, Vector2.One, delta * 10);
            textSpr.Position = back.Center;

            float f = (float)System.Math.Sin(totalTime * 20);

            // Pulses between white and a light blue about once a second, since 2π/6 ≈ 1.05 s.
            textSpr.Color = Color.Lerp(Color.White, new Color(138, 179, 248, 255), (float)(System.Math.Sin(totalTime * 6) + 1) * 0.5f);
            textSpr.DropShadowDist = 2;


            textSprShadow.Origin = textSpr.Origin;
            textSprShadow.Scale = textSpr.Scale;
            // A black copy offset by (2, 5) and drawn just behind the text (Z 0.89 vs 0.9) acts as
            // a second, heavier shadow.
            textSprShadow.Position = textSpr.Position + new Vector2(2, 5);
            textSprShadow.Text = textSpr.Text;
            textSprShadow.DropShadowDist = 2;
        }

        public void Shutdown()
        {
            textSprShadow.Hide();
            textSpr.Hide();
            back.Hide();
        }
    }

    class ElementHighlighter
    {
        Sprite highlightFrame;
        TextSprite highlightText;

        float totalTime;
        /// <summary>
        /// Zoom the camera is asked for while the frame is visible. Start sets it.
        /// </summary>
        float highlightZoom = 1;

        public ElementHighlighter()
        {
            highlightFrame = new Sprite("UI/Global/highlight_big_card");
            highlightFrame.Z = 0.1f;
            highlightFrame.RenderMode = Culler.RenderMode.ScreenSpace;

            highlightText = new TextSprite();
            highlightText.SetFont("SoupOfJustice50", Game1.content);
            highlightText.Color = Color.White;
            highlightText.Origin = new Vector2(0.5f, 0);
            highlightText.DropShadowColor = Color.Black;
            highlightText.DropShadowDist = 1;
            highlightText.RenderMode = Culler.RenderMode.ScreenSpace;
        }

        public void Update(float delta)
        {
            totalTime += delta;

            Camera camera = ViewContext.Active.camera;

            if (highlightFrame.Visible)
            {
                // Each frame the camera is steered toward the world point under the frame, plus 70
                // on world Y. The frame's screen position does not change, so the camera's target
                // moves as the camera moves.
                camera.SetDesiredCenter(camera.ScreenToWorld(highlightFrame.Position) + new Vector2(0, 70));
                camera.SetDesiredZoom(highlightZoom);
                highlightText.Color = Color.Lerp(Color.White, new Color(255, 255, 100), (float)(System.Math.Sin(totalTime * 10) + 1) / 2);
                highlightText.Scale = new Vector2(0.5f + (float)System.Math.Sin(totalTime * 10) * 0.01f);
                // Origin (0.5, 1) sits the label's bottom centre on the frame's top edge.
                highlightText.Position = highlightFrame.Center + highlightFrame.Size * new Vector2(0, -0.5f);
                highlightText.Origin = new Vector2(0.5f, 1);
            }

            
        }

        public void Start(Vector2 worldPos, string name, Vector2 scale, float zoom, bool bigger)
        {
            highlightZoom = zoom;
            highlightFrame.Show();
            highlightText.Show();
            highlightText.Text = name;
            if (bigger)
                highlightFrame.SetTexture("UI/Global/highlight_bigger_card");
            else
                highlightFrame.SetTexture("UI/Global/highlight_big_card");
                
            highlightFrame.Scale = scale;
            // Converted to screen space once, so the frame stays fixed on screen after Start.
            highlightFrame.Position = ViewContext.Active.camera.WorldToScreen(worldPos);
        }

        public bool Visible { get { return highlightFrame.Visible; } }

        public void End()
        {
            highlightFrame.Hide();
            highlightText.Hide();
        }
    }
}
