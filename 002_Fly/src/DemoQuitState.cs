/*
 * Shows a quit screen loaded from a UI layout file. Each frame it sets the two button prompts to
 * images for the first gamepad, or for the keyboard when that gamepad is disconnected. Any gamepad
 * button press moves to the Quit state. The layout is loaded once in the constructor, shown in
 * Init and hidden in Shutdown, so it is reused each time the state is entered.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Diagnostics;

namespace Fly
{
    class DemoQuitState : GameState
    {
        UIElement titleUI;
        public override GameStateType StateType()
        {
            return GameStateType.DemoQuit;
        }

        public DemoQuitState(ContentManager c)
            : base(c)
        {
            titleUI = UIManager.Load("Content/UI/quitscreen.xml", Game1.content);
        }

        public override void Init()
        {
            titleUI.Show();
            base.Init();
        }

        public override void Shutdown()
        {
            titleUI.Hide();
            base.Shutdown();
        }

        public override void Update(float delta)
        {
            HideTransition(delta);
            // The gamepad images are set every frame first and the keyboard branch below
            // overwrites them, so the prompts follow whichever device is present. On this line the
            // dismiss image is sized from the quit button's element.
            titleUI.GetElementByName("dismissbutton").SetTexture(Game1.GetImageForButton(Buttons.B, InputDevice.GamePad1, titleUI.GetElementByName("quitbutton").Size));
            titleUI.GetElementByName("quitbutton").SetTexture(Game1.GetImageForButton(Buttons.A, InputDevice.GamePad1, titleUI.GetElementByName("quitbutton").Size));
            if (!GamePad.GetState(PlayerIndex.One).IsConnected)
            {
                titleUI.GetElementByName("dismissbutton").SetTexture(Game1.GetImageForButton(Buttons.B, InputDevice.Keyboard, titleUI.GetElementByName("dismissbutton").Size));
                titleUI.GetElementByName("quitbutton").SetTexture(Game1.GetImageForButton(Buttons.A, InputDevice.Keyboard, titleUI.GetElementByName("quitbutton").Size));
            }
            base.Update(delta);
        }

        public override void handleGamepadButtonDown(InputDevice index, Buttons b)
        {
            if (b == Buttons.A || b == Buttons.Start)
            {
                // A or Start also opens a web page through the system's default handler before
                // quitting. Any other button quits without it.
                Process.Start("http://steamcommunity.com/sharedfiles/filedetails/?id=108456429");
            }

            nextState = GameStateType.Quit;
        }
    }
}
