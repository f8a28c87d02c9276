/*
 * Builds a vertical menu from the start-menu layout: each added option is a copy of the "Button1"
 * template placed in "ButtonContainer". Update animates the decor frame and knobs toward the
 * selected option and swaps the button textures. handleGamepadButtonDown moves the selection with
 * wrapping and returns the chosen option's name on A. selectedOption stays -1 until an option is
 * added, which keeps input ignored on an empty menu.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class OptionsUI
    {
        UIElement startMenu;

        UIElement sample;
        UIElement container;

        int selectedIndex;

        public Vector2 Position
        {
            get { return startMenu.Position; }
            set { startMenu.Position = value; }
        }

        public bool EnableDarken = true;

        /// <summary>
        /// A value of -1 means no options exist yet; AddOption and the Visible setter set it to 0.
        /// </summary>
        int selectedOption = -1;

        /// <summary>
        /// Full-screen darkening sprite behind the menu. It shows only while the menu is visible
        /// and EnableDarken is set.
        /// </summary>
        Sprite back;
        public OptionsUI(ContentManager content)
        {
            startMenu = UIManager.Load("Content/UI/startmenu.xml", content, null, null);

            sample = startMenu.GetElementByName("Button1");
            container = startMenu.GetElementByName("ButtonContainer");

            back = new Sprite("whitepixel");
            back.RenderMode = Culler.RenderMode.ScreenSpace;
            back.Z = .899f;
            back.Origin = Vector2.Zero;
        }

        public void AddOption(string option)
        {
            
            UIElement element = sample.Copy();
            element.GetElementByName("Text").Text = option;
            element.Name = option;
            container.AddChild(element);
            
            // Options stack downward at 90% of the button height, so with 80-pixel buttons the
            // third option sits 144 pixels down.
            element.RelativePosition = new Vector2(0, (container.NumChildren - 1) * element.Sprite.Size.Y * .9f);
            selectedOption = 0;

        }

        public void Update(float delta)
        {
            if (Visible)
            {
                UIElement decor = startMenu.GetElementByName("decor");
                // The decor eases toward the selected button, offset by (-46, -58). At 60 steps
                // per second, delta*30 is 0.5, so it covers half the remaining distance each step.
                decor.ScreenPosition = Vector2.Lerp(decor.ScreenPosition, container.GetChild(selectedOption).ScreenPosition - 
                    new Vector2(46, 58), delta * 30);

                // The first pass places the left knob at 25% of its parent's width, and the second
                // places the right knob at 75%. Both rotate toward selectedOption*5, so they turn
                // on every selection change.
                for (int i = 0; i < 2; i++)
                {
                    UIElement knob = decor.GetElementByName("left").GetElementByName("knob");
                    knob.ScreenPosition = knob.GetParent().ScreenPosition + knob.GetParent().Size * new Vector2(.25f, .5f);
                    if (i == 1)
                    {
                        knob = decor.GetElementByName("right").GetElementByName("knob");
                        knob.ScreenPosition = knob.GetParent().ScreenPosition + knob.GetParent().Size * new Vector2(.75f, .5f);
                    }
                    knob.Sprite.Origin = new Vector2(.5f, .5f);
                    knob.Sprite.Rotation = MoreMath.Lerp(knob.Sprite.Rotation, (float)selectedOption * 5, delta * 5);
                }
                for (int i = 0; i < container.NumChildren; i++)
                {
                    UIElement child = container.GetChild(i);
                    child.ScaleOrigin = child.Position + child.Size * .5f;
                    if (i == selectedOption)
                    {
                        child.SetTexture("UI/PauseScreen/button2");
                    }
                    else
                    {
                        child.SetTexture("UI/PauseScreen/button1");
                    }
                }
            }

            // Runs even when the menu is hidden, so the darkening sprite is hidden along with it.
            back.Size = ViewContext.Active.camera.screenSize;
            back.Color = new Color(0, 0, 0, 150);
            back.Visible = Visible && EnableDarken;
        }
        public Vector2 SelectedOptionPos()
        {
            return container.GetChild(selectedOption).ScreenPosition;
        }

        public string SelectedOption()
        {
            return container.GetChild(selectedOption).Name;
        }

        /// <summary>
        /// Returns the chosen option's name, or null when nothing was confirmed or the menu is
        /// hidden or empty.
        /// </summary>
        public string handleGamepadButtonDown(InputDevice device, Buttons b)
        {
            string result = null;
            if (startMenu.Visible && selectedOption != -1)
            {
                if (b == Buttons.DPadDown)
                {
                    selectedOption++;
                    SoundMgr.PlaySound("Sound/buttonclick", .5f, -.25f, 0);
                }
                if (b == Buttons.DPadUp)
                {
                    SoundMgr.PlaySound("Sound/buttonclick", .5f, -.25f, 0);
                    selectedOption--;
                }

                int num = container.NumChildren;

                // The selection wraps. With three options, Up from 0 gives -1 and then 2, and Down
                // from 2 gives 3 and then 0.
                if (selectedOption < 0)
                {
                    selectedOption = num - 1;
                }
                if (selectedOption >= num)
                {
                    selectedOption = 0;
                }
                for (int i = 0; i < num; i++)
                {
                    if (i == selectedOption)
                    {
                        container.GetChild(i).GetElementByName("Text").TextColor = Color.White;
                    }
                    else
                    {
                        container.GetChild(i).GetElementByName("Text").TextColor = new Color(225, 225, 225);
                    }
                }

                if (b == Buttons.A)
                {
                    bool checkHover = false;

                    // A mouse click confirms only when the pointer is over the selected button;
                    // keyboard and gamepad A always confirm.
                    if (device == InputDevice.Mouse)
                    {
                        if (!container.GetChild(selectedOption).Contains(Game1.input.GetMousePos()))
                        {
                            checkHover = true;
                        }
                    }
                    if (!checkHover)
                    {
                        result = container.GetChild(selectedOption).Name;

                        SoundMgr.PlaySound("Sound/select", .5f, .25f, 0);
                    }
                }
            }

            return result;
        }

        public bool Visible
        {
            get { return startMenu.Visible; }
            set 
            {
                // Any change of visibility resets the selection to the first option. Showing the
                // menu also hides the template button, so it never appears as an option.
                if (startMenu.Visible != value)
                {
                    selectedOption = 0;
                }
                if (value == true)
                {
                    startMenu.Show();
                    sample.Hide();
                }
                else
                {
                    startMenu.Hide();
                }
            }
        }

        public void Shutdown()
        {
            startMenu.Hide(true);
            back.Hide();
        }
    }
}
