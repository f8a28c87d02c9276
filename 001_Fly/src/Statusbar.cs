/*
 * Draws a bar as two sprites: the inherited base sprite as the background, and a second "over"
 * sprite as the fill. The fill is registered for screen-space rendering on Init and takes its
 * texture from XML in Parse. Each Update copies the base sprite's placement onto the fill and
 * scales the fill's width by Amount. Show, Hide and transparency changes are passed on to the fill
 * so it stays in step with the background.
 */
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.Xml.Linq;

namespace Fly
{
    /// <summary>
    /// A status bar is similar to a progress bar, except it has a background behind it showing what's missing to the bar.
    /// </summary>
    public class StatusBar : UIElement
    {
        public override void Init()
        {
            base.Init();
            over.RenderMode = Fly.Culler.RenderMode.ScreenSpace;
            // The fill sprite is registered separately from the base class's own sprite.
            Culler.Add(over);
        }

        public override void Hide(bool forceRecursion)
        {
            base.Hide(forceRecursion);
            // Hides the fill whatever forceRecursion is.
            over.Hide();
        }
        public override void Show()
        {
            base.Show();
            over.Show();
        }
        public override void Parse(XNode elem, ContentManager content, GraphicsDevice device, string contentDir)
        {
            base.Parse(elem, content, device, contentDir);
            // parse content as images
            XNode node = elem;
            // Scans elem itself and the sibling nodes after it, skipping non-element nodes. Each
            // element named overTexture loads its text as the fill texture.
            while (node != null)
            {
                while (!(node is XElement) && node != null)
                    node = node.NextNode;
                if (node == null)
                    break;
                XElement el = node as XElement;
                var value = el.Value;
                if (el.Name == "overTexture")
                    over.SetTexture(value, content);
                node = node.NextNode;
            }
            over.Color = mySprite.Color;
            // Puts the fill at a slightly different depth from the background, so the two never
            // share a Z value.
            over.Z = mySprite.Z + 0.001f;
        }

        public Color OverColor
        {
            get { return over.Color; }
            set { over.Color = value;  }
        }


        /// <summary>
        /// Clean up as much as possible to avoid garbage / memory leaks.
        /// </summary>
        public override void Shutdown()
        {
            this.over.Hide();
            base.Shutdown();
        }

        public override void Update(float delta)
        {
            base.Update(delta);
            over.Origin = mySprite.Origin;
            over.Position = mySprite.Position;
            // Only the width shrinks: a 200-pixel-wide background with Amount 0.25 gives a
            // 50-pixel fill of the same height.
            over.Size = new Vector2(mySprite.Size.X * amount, mySprite.Size.Y);
            over.RenderMode = mySprite.RenderMode;
        }

        public override void SetTransparency(int trans)
        {
            base.SetTransparency(trans);
            // The base call runs first, so the fill copies the alpha it has just set.
            over.Alpha = mySprite.Alpha;
        }

        private Sprite over = new Sprite();

        public float Amount
        {
            get { return amount; }
            // Out-of-range values are clamped, so 1.3 becomes 1 and -0.2 becomes 0.
            set { amount = MoreMath.Clamp(value, 0, 1); }
        }
        private float amount = 1f; // between 0 and 1
    }


}
