/*
 * Squad adds nothing to Unit; its constructor and Update only call base.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class Squad : Unit
    {
        public Squad(int owner)
            : base(owner)
        {
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }
    }
}
