/*
 * Royal airship variant: it builds the blue dirigible sprite at 0.8 scale and shows it, and leaves
 * all per-frame motion and effects to Airship.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace Fly
{
    class KingAirship : Airship
    {
        public KingAirship(int p)
            : base(p)
        {


            renderable = new Sprite("Dirigible/Royal/blue_whole");
              renderable.Scale = new Vector2(0.8f);
            renderable.Show();
          
        }

        public override void Update(float delta, float vt, Vector2 velocity, Vector2 pos, bool v)
        {
            base.Update(delta, vt , velocity ,pos, v);
        }

        
    }
}
