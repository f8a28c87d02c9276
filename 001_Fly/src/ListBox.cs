/*
 * A scrolling list of text rows drawn over a background sprite, with one row selected at a time.
 * AddItem builds each row as a TextSprite styled after the list's own text. Each frame, Update
 * moves the selection from one gamepad's thumbsticks, stacks the rows from the selection downward,
 * hides rows above it or too far below it, and recolours them. Every input path changes the
 * selection through the clamping SelectedIndex setter, while layout reads the raw field. Parse
 * reads the colours and background size from XML before the base element parses the same nodes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

namespace Fly
{
    class ListBox : UIElement
    {
        /// <summary>
        /// Rows in insertion order; Update positions and colours them, and Show and Hide pass
        /// through to each one.
        /// </summary>
        private List<TextSprite> items = new List<TextSprite>();
        public int Count { get { return items.Count; } }

        public override void Init()
        {
            base.Init();
        }

        /// <summary>
        /// Up and Down move the selection by one row through the clamping setter, and are ignored
        /// while the list lacks focus.
        /// </summary>
        private void keyRelease(Microsoft.Xna.Framework.Input.Keys key)
        {
            if (Focus == false)
                return;

            if (key == Microsoft.Xna.Framework.Input.Keys.Up)
                SelectedIndex--;

            if (key == Microsoft.Xna.Framework.Input.Keys.Down)
                SelectedIndex++;
        }
        /// <summary>
        /// Reacts only to this list's own player while it has focus; other buttons fall through the
        /// switch untouched.
        /// </summary>
        private void gamepadButtonUp(PlayerIndex i, Buttons button)
        {
            if (this.playerIndex != i || this.Focus == false)
                return;

            switch (button)
            {
                case Buttons.DPadDown:
                    SelectedIndex++;
                    break;
                case Buttons.DPadUp:
                    SelectedIndex--; 
                    break;
            }
        }

        /// <summary>
        /// A text that compares equal under the culture-aware CompareTo leaves the list unchanged.
        /// </summary>
        public void AddItem(string text)
        {
            // do not allow dups
            for (int i = 0; i < items.Count; i++)
                if (items[i].Text.CompareTo(text) == 0)
                    return;

            TextSprite newItem = new TextSprite();

            // set the parts of this squeleton to mimic the list box's
            newItem.SetFont(myText.GetFontName(), UIElement.content);
            newItem.Text = text;
            newItem.RenderMode = this.myText.RenderMode;
            // Rows sit 0.001 past the list text's Z, and Update replaces their green colour every
            // frame.
            newItem.Z = this.myText.Z + 0.001f;
            newItem.Color = Color.Green;
            newItem.Scale = this.myText.Scale;
            
            this.items.Add(newItem);
        }

        public override void Show()
        {
            for (int i = 0; i < items.Count; i++)
                items[i].Show();
            
            base.Show();
        }

        /// <summary>
        /// Rows are hidden unconditionally; forceRecursion reaches only the base element.
        /// </summary>
        public override void Hide(bool forceRecursion = false)
        {
            for (int i = 0; i < items.Count; i++)
                items[i].Hide();

            base.Hide(forceRecursion);
        }

        /// <summary>
        /// Rows more than this many places below the selection are hidden, so a value of 5 lets six
        /// rows show, at offsets 0 through 5.
        /// </summary>
        private int maxItemsToDisplay = 5;
        public override void Parse(XNode elem, ContentManager content, Microsoft.Xna.Framework.Graphics.GraphicsDevice device, string contentDir)
        {
            // Walks this node and every following sibling, taking the text of each one's first
            // child element as the value; names not matched here are left to base.Parse, which
            // gets the same starting node.
            for (XNode cur = elem; cur != null; cur = cur.NextNode)
            {
                XElement e = cur as XElement;
                
                string localName = e.Name.LocalName;
                string value = (e.FirstNode as XElement).Value;

                if (localName.CompareTo("selcolor") == 0)
                    this.selectedColor = ColorHelper.ToColor(value);
                else if (localName.CompareTo("deselcolor") == 0)
                    this.deselectedColor = ColorHelper.ToColor(value);
                else if (localName.CompareTo("maxwidth") == 0)
                    this.maxWidth = Utility.ParseFloat(value);
                else if (localName.CompareTo("maxheight") == 0)
                    this.maxHeight = Utility.ParseFloat(value);
            }

            base.Parse(elem, content, device, contentDir);
        }

        public void RemoveItem(string text)
        {
            for (int i = 0; i < items.Count; i++)
                if (items[i].Text.CompareTo(text) == 0)
                {
                    items.RemoveAt(i);
                    return;
                }
        }

        private int selIndex;
        /// <summary>
        /// Clamped to 0..Count-1, so stepping past either end stays put: with three rows, 2 + 1
        /// stays 2.
        /// </summary>
        public int SelectedIndex
        {
            get { return selIndex; }
            set { selIndex = MoreMath.Clamp(value, 0, items.Count - 1); }
        }

        public string SelectedItemText { get { return items.Count > 0 ? this.items[selIndex].Text : null; } }

        private Color selectedColor = Color.Yellow;
        private Color deselectedColor = Color.Orange;
        /// <summary>
        /// Never assigned in this class, so it keeps the enum default, PlayerIndex.One.
        /// </summary>
        private PlayerIndex playerIndex;
        private bool holdTrig;
        /// <summary>
        /// Background size in pixels, set only by Parse and turned into a sprite scale in Update.
        /// </summary>
        private float maxWidth, maxHeight;
        
        public override void Update(float delta)
        {
            // Only this list's player's sticks move it, and only while it has focus. holdTrig
            // makes each push move one row until both sticks return exactly to zero.
            if (this.Focus && (GamePad.GetState(this.playerIndex).ThumbSticks.Left.Y < 0 || GamePad.GetState(this.playerIndex).ThumbSticks.Right.Y < 0))
            {
                if (!holdTrig)
                {
                    holdTrig = true;
                    this.SelectedIndex++;
                }
            }
            if (this.Focus && (GamePad.GetState(this.playerIndex).ThumbSticks.Left.Y > 0 || GamePad.GetState(this.playerIndex).ThumbSticks.Right.Y > 0))
            {
                if (!holdTrig)
                {
                    holdTrig = true;
                    this.SelectedIndex--;
                }
            }

            if (GamePad.GetState(this.playerIndex).ThumbSticks.Left.Y == 0 && GamePad.GetState(this.playerIndex).ThumbSticks.Right.Y == 0)
                holdTrig = false;

            for (int i = 0; i < items.Count; i++)
            {
                items[i].Update(delta);

                // While the list is visible, each row from the selection down is placed one
                // previous-row height per step below the selection, then shifted by (25, 20); with
                // the selection at 2 and row 3 being 20 high, row 4 lands at Position + (25, 60).
                if (i >= selIndex && this.Visible == true)
                {
                    items[i].Show();
                    if (i > 0)
                        items[i].Position = new Vector2(this.Position.X, this.Position.Y + (i-selIndex) * items[i - 1].Size.Y);
                    else
                        items[i].Position = this.Position;
                    items[i].Position += new Vector2(25, 20);
                }
                else if (selIndex > i)
                    items[i].Hide();

                if (i - selIndex > this.maxItemsToDisplay)
                    items[i].Hide();

                // One row gets selectedColor and all others deselectedColor.
                if (i == this.selIndex)
                    items[i].Color = this.selectedColor;
                else
                    items[i].Color = this.deselectedColor;
            }

            // Stretches the background to maxWidth by maxHeight: a 100-pixel-wide texture with
            // maxWidth 200 gets an X scale of 2.
            mySprite.Scale = new Vector2(this.maxWidth / mySprite.textureWidth, this.maxHeight / mySprite.textureHeight);

            base.Update(delta);
        }

        /// <summary>
        /// Rows are hidden and released before the list is emptied, then the base element shuts
        /// down.
        /// </summary>
        public override void Shutdown()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Hide();
                items[i] = null;
            }

            items.Clear();

            base.Shutdown();
        }
    }
}
