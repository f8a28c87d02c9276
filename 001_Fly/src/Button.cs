/*
 * A clickable UI element that swaps its sprite among up, overlay and down textures according to
 * focus, and raises OnClicked when a mouse press lands inside the sprite's bounds. Parse runs the
 * base parse first, reads the extra texture names from the XML, and then takes the texture the
 * base left on the sprite as the up state. Update then shows the overlay while focused and the up
 * texture otherwise, while IsSelected pushes the down texture.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Linq;

namespace Fly
{
    public class Button : UIElement
    {
        private Vector2 origPos = new Vector2(0.0f, 0.0f);
        private Vector2 selPos = new Vector2(0.0f, 0.0f);

        private Texture2D buttonUp;
        private Texture2D buttonDown;
        private Texture2D buttonOverlay;

        public override void Init()
        {
            base.Init();
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void Parse(XNode elem, ContentManager content, GraphicsDevice device, string contentDir)
        {
            base.Parse(elem, content, device, contentDir);
            // The scan starts at elem itself and walks its following siblings, not its children.
            // For a buttondown or buttonoverlay element, the value of its first child element
            // names the texture to load.
            for (XNode node = elem; node != null; node = node.NextNode)
            {
                XElement innerElem = node as XElement;

                if (innerElem != null)
                {
                    if (innerElem.Name == "buttondown")
                    {
                        XElement buttonElem = innerElem.FirstNode as XElement;
                        buttonDown = TextureMgr.GetTexture(buttonElem.Value); 
                    }
                    else if (innerElem.Name == "buttonoverlay")
                    {
                        XElement buttonElem = innerElem.FirstNode as XElement;
                        buttonOverlay = TextureMgr.GetTexture(buttonElem.Value); 
                    }
                }
            }
            // This must come after base.Parse, because the sprite's texture is only set by then;
            // Update falls back to it whenever focus is lost.
            buttonUp = mySprite.Texture;
            origPos = Position;
            selPos = new Vector2(origPos.X + 10.0f, origPos.Y);
        }

        public event UIClickEvent OnClicked;
        public override bool HandleMouseDown(Buttons button)
        {
            MouseState mouse = Mouse.GetState();
            Vector3 pos = new Vector3(mouse.X, Mouse.GetState().Y, 0.0f);
            // The click fires only when the button is visible and has a subscriber. Otherwise the
            // base class gets the press.
            if (mySprite.BoundingBox.Contains(pos) != ContainmentType.Disjoint && Visible && OnClicked != null)
            {
                OnClicked(this, button);
                return true;
            }

            return base.HandleMouseDown(button);
        }

        public override void Update(float delta)
        {
            base.Update(delta);
            // When focused with no overlay texture, the sprite keeps whatever texture it had,
            // which can be the down texture set by IsSelected.
            if (Focus)
            {
                if (buttonOverlay != null)
                {
                    mySprite.Texture = buttonOverlay;
                }
            }
            else
            {
                mySprite.Texture = buttonUp;
            }
        }

        /// <summary>
        /// This has a side effect despite its name: it shows the down texture if one exists. The
        /// next Update replaces that texture with the up texture unless the button is focused.
        /// </summary>
        public bool IsSelected()
        {
            if (buttonDown != null)
            {
                mySprite.Texture = buttonDown;
            }

            return Focus;
        }

        public override UIElement Copy()
        {
            Button button = new Button();
            button.CopyDataFrom(this);
            return button;
        }

        /// <summary>
        /// Expects e to be a Button. The three texture references are shared with the source, and
        /// the base then copies the rest.
        /// </summary>
        public override void CopyDataFrom(UIElement e)
        {
            Button button = e as Button;

            this.buttonUp = button.buttonUp;
            this.buttonDown = button.buttonDown;
            this.buttonOverlay = button.buttonOverlay;

            base.CopyDataFrom(e);
        }
    }
}
