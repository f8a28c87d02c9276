/*
 * Enumerates a single game-object kind, Carryable, with value 0.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    enum GOCOM
    {
        Carryable = 0
    }
}
