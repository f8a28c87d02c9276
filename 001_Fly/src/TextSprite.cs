/*
 * A Renderable that draws a string in a sprite font, with an optional drop-shadow outline. Setting
 * Text recomputes the bounding box from the font size, scale, origin and position, and marks the
 * cached measured size stale. SetFont loads the font through TSContentMgr. Render snaps the
 * position to whole pixels. When DropShadowDist is positive, it also draws eight shadow-coloured
 * copies around the text before drawing the text itself. The sprite passes itself to the renderer,
 * so the position and colour it holds at each call decide where and how that copy appears.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
    public class TextSprite : Renderable
    {
        private SpriteFont font;
        private string text;
        private Vector2 stringSize;
        private SpriteEffects spriteEffects;
        public float DropShadowDist;
        public Color DropShadowColor = Color.Black;
        private string fontName;

        Rectangle textureRect = new Rectangle(0, 0, 1, 1);
        /// <summary>
        /// Origin is a fraction of the scaled string size, not a pixel offset. (0.5, 0.5) centres
        /// the text on Position.
        /// </summary>
        Vector2 origin = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Starts true so that the first GetStringSize call measures the text.
        /// </summary>
        bool recalcStringSize = true;


		/// <summary>
		/// The text starts empty rather than null, so ShouldRender returns false and the comparison
		/// in the Text setter has a string to work with. No font is set yet.
		/// </summary>
		public TextSprite()
		{
			text = new string('a', 0);
			Color = Color.Black;
		}

        /// <summary>
        /// The font is copied but fontName and the cached size are not. recalcStringSize starts
        /// true again, so the copy measures its text anew.
        /// </summary>
        public TextSprite(TextSprite t)
        {
            text = t.text;
            this.textureRect = t.textureRect;
            this.origin = t.origin;
            this.font = t.font;
            this.spriteEffects = t.spriteEffects;
            this.DropShadowColor = t.DropShadowColor;
            this.DropShadowDist = t.DropShadowDist;

            CopyFrom(t);
        }

        public Rectangle TextureRect
        {
            get { return textureRect; }
            set { textureRect = value; }
        }

        public Vector2 Origin
        {
            get { return origin; }
            set { origin = value; }
        }

        public SpriteFont Font
        {
            get { return font; }
        }

        public override bool ShouldRender()
        {
            if (text.Length <= 0)
                return false;

            return base.ShouldRender();
        }

        /// <summary>
        /// Returns the unscaled size, unlike GetStringSize(string), which multiplies by Scale. A
        /// font must be set before calling this.
        /// </summary>
        public Vector2 GetStringSize()
        {
            if (recalcStringSize)
            {
                stringSize = font.MeasureString(text);
                recalcStringSize = false;
            }

            return stringSize;
        }

        public string Text
        {
            get 
            { 
                return text; 
            }
            set 
            {
                // only set if they are not equal
                if (value != null
                    && text.CompareTo(value) != 0)
                {
                    text = value;
                    recalcStringSize = true;
                    RecalcBBox();
                }
            }
        }

        public SpriteEffects SpriteEffects
        {
            get { return spriteEffects; }
            set { spriteEffects = value; }
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }

        public override void Render(Renderer renderer)
        {
            if (!String.IsNullOrEmpty(text))
            {
                // The position is truncated toward zero (10.7 becomes 10) and is kept that way
                // after rendering.
                Position = new Vector2((int)Position.X, (int)Position.Y);

                if (DropShadowDist > 0)
                {
                    Color origColor = Color;
                    Vector2 origPos = Position;
                    // The shadow keeps the text's alpha, so fading the text fades its outline too.
                    Color = new Color(
                        (int)DropShadowColor.R, 
                        (int)DropShadowColor.G,
                        (int)DropShadowColor.B,
                        (int)origColor.A
                        );

                    // The eight offsets cover the four sides and four diagonals. With
                    // DropShadowDist 2 they are (±2,0), (0,±2) and (±2,±2).
                    Position = origPos + new Vector2(1.0f, 0.0f) * DropShadowDist;
                    renderer.RenderText(this);
                    Position = origPos + new Vector2(0.0f, 1.0f) * DropShadowDist;
                    renderer.RenderText(this);
                    Position = origPos + new Vector2(-1.0f, 0.0f) * DropShadowDist;
                    renderer.RenderText(this);
                    Position = origPos + new Vector2(0.0f, -1.0f) * DropShadowDist;
                    renderer.RenderText(this);
                    Position = origPos + new Vector2(1.0f, 1.0f) * DropShadowDist;
                    renderer.RenderText(this);
                    Position = origPos + new Vector2(-1.0f, 1.0f) * DropShadowDist;
                    renderer.RenderText(this);
                    Position = origPos + new Vector2(1.0f, -1.0f) * DropShadowDist;
                    renderer.RenderText(this);
                    Position = origPos + new Vector2(-1.0f, -1.0f) * DropShadowDist;
                    renderer.RenderText(this);

                    // Colour and position are restored before the main draw, so the text itself
                    // lands on top of its shadow.
                    Color = origColor;
                    Position = origPos;
                }

                renderer.RenderText(this);
            }
        }

        public Vector2 GetStringSize(string str)
        {
            return font.MeasureString(str) * Scale;
        }

        /// <summary>
        /// Example: with a scaled width of 100, an origin X of 0.5 and a position X of 300, the box
        /// spans X 250 to 350. Without a font, the box is a 1x1 square at Position.
        /// </summary>
        public override void RecalcBBox()
        {
            if (font != null)
            {
                Vector2 stringSize = font.MeasureString(text) * scale;
                bBox.Max.X = -origin.X * stringSize.X + pos.X + stringSize.X;
                bBox.Max.Y = -origin.Y * stringSize.Y + pos.Y + stringSize.Y;
                bBox.Max.Z = 0;

                bBox.Min.X = -origin.X * stringSize.X + pos.X;
                bBox.Min.Y = -origin.Y * stringSize.Y + pos.Y;
                bBox.Min.Z = 0;
            }
            else
            {
                bBox.Min = new Vector3(Position, 0);
                bBox.Max = new Vector3(Position, 0) + new Vector3(1, 1, 0);
            }
        }

        public void SetFont(string p, ContentManager content)
        {
            // The name is kept so that GetFontName can report which asset was loaded.
            fontName = p;
            font = TSContentMgr.LoadSpriteFont(p);
        }

        public string GetFontName()
        {
            return fontName;
        }
    }
}
