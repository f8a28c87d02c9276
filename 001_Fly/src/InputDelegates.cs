/*
 * Declares the callback signatures for key, gamepad button, mouse button and UI click events; only
 * the gamepad callback also carries the device that sent the button.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    public delegate void keyDelegate(Microsoft.Xna.Framework.Input.Keys key);
    public delegate void gamepadButtonDelegate(InputDevice i, Buttons button);
    public delegate void mouseButtonDelegate(Buttons button);
    public delegate void UIClickEvent(UIElement elem, Buttons button);
}
