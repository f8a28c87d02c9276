/*
 * Runs a text entry field that builds its text from keyboard keys or gamepad input and shows the
 * next candidate character as a blinking sprite after the text. A mouse click sets or clears
 * focus, and keys and gamepad input change anything only while the box has focus. A keyboard key
 * appends its character at once. Gamepad sticks step the candidate through a to z, and ConfirmChar
 * appends the candidate. Each Update also rewrites the text so that only its first character is
 * upper case.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class TextBox : Fly.UIElement
    {
        /// <summary>
        /// Candidate shown after the text; it resets to '_' after each typed or erased keyboard
        /// character.
        /// </summary>
        private char potentialLetter = '_';
        private TextSprite potentialLetterSprite = new TextSprite();
        /// <summary>
        /// Maximum length, enforced by ConfirmChar.
        /// </summary>
        private int charLimit = 20;
        PlayerIndex playerIndex;
        public PlayerIndex PlayerIndex
        {
            get { return playerIndex; }
            set { playerIndex = value; }
        }
        /// <summary>
        /// Seconds left before the candidate sprite toggles visibility; the first toggle comes
        /// after half a second of focus.
        /// </summary>
        float flashTime = .5f;
        /// <summary>
        /// Set when a stick push has stepped the letter and cleared only when both sticks are back
        /// at zero on Y, so one push steps exactly once.
        /// </summary>
        bool holdTrig = false;

        public override UIElement Copy()
        {
            UIElement copy = new TextBox();
            copy.CopyDataFrom(this);
            return copy;
        }

        public override void CopyDataFrom(UIElement e)
        {
            // e must be a TextBox, since the result of the as-cast is dereferenced directly.
            this.charLimit = (e as TextBox).charLimit;
            playerIndex = (e as TextBox).playerIndex;
            base.CopyDataFrom(e);
        }


        public override void Init()
        {
            // Takes the element's font and content and copies myText's color, render mode and
            // depth, so these must be set before Init runs.
            potentialLetterSprite.SetFont(Font, content);
            potentialLetterSprite.Text = potentialLetter.ToString();
            potentialLetterSprite.Color = myText.Color;
            potentialLetterSprite.RenderMode = myText.RenderMode;
            potentialLetterSprite.Show();
            potentialLetterSprite.Z = myText.Z;
            base.Init();
        }
        public override bool HandleKeyDown(Keys key)
        {
            if (!Focus)
                return false;
            // Control, navigation and shift keys type nothing here; Back is handled after this
            // block and the rest go to the base element.
            if (key == Keys.Back || key == Keys.Enter || key == Keys.LeftAlt || key == Keys.LeftShift || key == Keys.RightShift || key == Keys.LeftControl || key == Keys.Left || key == Keys.Right || key == Keys.Up || key == Keys.Down)
            {
            }
            else
            {
                bool isShift = false;
                // Shift is read from the live keyboard state, not from the key event.
                if (Keyboard.GetState().IsKeyDown(Keys.LeftShift) || Keyboard.GetState().IsKeyDown(Keys.RightShift))
                    isShift = true;

                string keyName = key.ToString();
                if (keyName.Length <= 1 || keyName[0] != 'F') // grab all but function keys
                {
                    if (key == Keys.Space)
                        potentialLetter = ' ';
                    else if (key == Keys.OemPeriod)
                        potentialLetter = '.';
                    else if (key == Keys.OemQuestion)
                        potentialLetter = '/';
                    else if (key == Keys.OemComma)
                        potentialLetter = ',';
                    else if (key == Keys.OemMinus)
                    {
                        // Shift turns the minus key into an underscore.
                        if (isShift)
                            potentialLetter = '_';
                        else
                            potentialLetter = '-';
                    }
                    else
                    {
                        // Digit key names such as D5 or NumPad5 yield their digit; other longer
                        // names type nothing; one-letter names yield the letter.
                        if (keyName.Length > 1) // grab the respective key
                        {
                            if ((keyName.Length == 2 && keyName[0] == 'D' || keyName.StartsWith("NumPad")) && char.IsDigit(keyName[keyName.Length - 1]))
                                potentialLetter = keyName[keyName.Length - 1];
                            else
                                return base.HandleKeyDown(key);
                        }
                        else
                            potentialLetter = keyName.ToString()[0];
                        // Letter key names are already upper case, so Keys.Q yields 'Q' either
                        // way, and Update later lowercases every character after the first.
                        if (isShift)
                            potentialLetter = char.ToUpper(potentialLetter);
                    }
                    // The typed character is appended at once, and the sprite's candidate goes
                    // back to '_'.
                    myText.Text += potentialLetter;
                    potentialLetter = '_';
                    return true;
                }
            }
            // Back removes the last character; on empty text it only resets the candidate.
            if (Keys.Back == key)
            {
                potentialLetter = '_';
                if (myText.Text.Length > 0)
                    myText.Text = myText.Text.Remove(myText.Text.Length - 1, 1);
                return true;
            }
            return base.HandleKeyDown(key);
        }

        void gamepadButtonDown(PlayerIndex i, Buttons button)
        {
            // Input from another controller, or while the box lacks focus, is ignored.
            if (playerIndex != i|| !Focus)
                return;

            switch (button)
            {
                case Buttons.A:
                    ConfirmChar();
                    break;
                case Buttons.B:
                    EraseChar();
                    break;
                // DPad down moves the candidate to the next character code and up to the previous
                // one, e.g. 'c' becomes 'd' or 'b'.
                case Buttons.DPadDown:
                    potentialLetter++;
                    break;
                case Buttons.DPadUp:
                    potentialLetter--;
                    break;
            }
        }


        public void ConfirmChar()
        {
            // Appends nothing once the text has reached charLimit, 20 characters by default.
            if (Text.Length < charLimit)
                Text += potentialLetter;
        }

        public void EraseChar()
        {
            if (Text.Length > 0)
                Text = Text.Substring(0, Text.Length - 1);
        }

        public override bool HandleMouseDown(Buttons button)
        {
            MouseState mouse = Mouse.GetState();
            // The mouse point is tested at z 0 against the sprite's three-dimensional bounding
            // box.
            Vector3 mousePosition = new Vector3(mouse.X, Microsoft.Xna.Framework.Input.Mouse.GetState().Y, 0);

            // A click inside the visible box takes focus and consumes the click; a click outside
            // drops focus and passes the click to the base element.
            if (Visible && mySprite.BoundingBox.Contains(mousePosition) != ContainmentType.Disjoint)
            {
                Focus = true;
                return true;
            }
            else
            {
                Focus = false;
            }

            return base.HandleMouseDown(button);
        }

        public override void Update(float delta)
        {
            // Forces the first character to upper case and the rest to lower case, e.g. "hELLO"
            // becomes "Hello"; single-character text stays as typed.
            if (Text.Length > 1)
                Text = Text.Substring(0, 1).ToUpper() + Text.Substring(1, Text.Length - 1).ToLower();
            if (Focus)
            {
                flashTime -= delta;
                // When the timer runs out, a fully opaque candidate hides for 0.25 s and a fully
                // transparent one shows for 0.75 s.
                if (flashTime < 0)
                {
                    if (potentialLetterSprite.Alpha >= 255)
                    {
                        potentialLetterSprite.Alpha = 0;
                        flashTime = .25f;
                    }
                    else if (potentialLetterSprite.Alpha <= 0)
                    {
                        potentialLetterSprite.Alpha = 255;
                        flashTime = .75f;
                    }
                }
                // Keeps the candidate just after the current text and at its scale.
                potentialLetterSprite.Position = new Vector2(myText.Position.X + myText.Size.X, myText.Position.Y);
                potentialLetterSprite.Scale = myText.Scale;
                potentialLetterSprite.Text = potentialLetter.ToString();

                // Sticks are read from the assigned playerIndex.
                if (GamePad.GetState(playerIndex).ThumbSticks.Left.Y < 0 || GamePad.GetState(playerIndex).ThumbSticks.Right.Y < 0)
                {
                    if (holdTrig == false)
                    {
                        holdTrig = true;
                        potentialLetter++;
                        if (potentialLetter > 'z')
                            potentialLetter = 'a';
                        if (potentialLetter < 'a')
                            potentialLetter = 'z';
                    }
                }
                // Pushing a stick up steps backward, so 'a' wraps to 'z'; '_' minus one gives '^',
                // which also becomes 'z'.
                if (GamePad.GetState(playerIndex).ThumbSticks.Left.Y > 0 || GamePad.GetState(playerIndex).ThumbSticks.Right.Y > 0)
                {
                    if (holdTrig == false)
                    {
                        holdTrig = true;
                        potentialLetter--;
                        if (potentialLetter > 'z')
                            potentialLetter = 'a';
                        if (potentialLetter < 'a')
                            potentialLetter = 'z';
                    }
                }
                // The next push can step again only after both sticks rest at zero on Y.
                if (GamePad.GetState(playerIndex).ThumbSticks.Left.Y == 0 && GamePad.GetState(playerIndex).ThumbSticks.Right.Y == 0)
                {
                    holdTrig = false;
                }
            }
            base.Update(delta);
        }

        public override void Show()
        {
            // The candidate sprite is shown and hidden together with the box.
            potentialLetterSprite.Show();
            base.Show();
        }

        public override void Hide(bool forceRecursion)
        {
            potentialLetterSprite.Hide();
            base.Hide(forceRecursion);
        }
    }
}
