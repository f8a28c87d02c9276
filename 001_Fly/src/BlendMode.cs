/*
 * Lists the blend modes available for drawing, numbered 0 through 7 in order.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    public enum BlendMode
    {
        NonPremultiplied,
        AlphaBlend,
        Additive,

        Multiply,
        Multiply2X,
        Subtract,

        Hole,
        Stamp,
    };
}
