/*
 * Identifies an input source: mouse and keyboard take negative values, so gamepads can reuse the
 * PlayerIndex numbers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    public enum InputDevice
    {
        Mouse = -2,
        Keyboard = -1,

        GamePad1 = (int)PlayerIndex.One,
        GamePad2 = (int)PlayerIndex.Two,
        GamePad3 = (int)PlayerIndex.Three,
        GamePad4 = (int)PlayerIndex.Four
    };
}
