/*
 * A gray bomb projectile whose damage, blast radius and sprite scale depend on shot level. Any
 * enemy-owned shot it touches makes both shots explode.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
	class BombShot : Shot
	{
		
		public BombShot()
			: base()
		{
			renderable = new Sprite("bomb");
			renderable.Z = 0.49f;
		}

		public override void Init()
		{
			Sprite sprite = (renderable as Sprite);

			damage = 17;
			blastRadius = 30;
			sprite.Scale = new Vector2(0.6f, 0.6f);

            // Level 1 gives 20/40/0.75 and level 2 gives 35/60/1. Any other level keeps the
            // 17/30/0.6 values set just above.
            if (shotLevel == 1)
			{
				damage = 20;
				blastRadius = 40;
				sprite.Scale = new Vector2(0.75f, 0.75f);
			}

			if (shotLevel == 2)
			{
				damage = 35;
				blastRadius = 60;
				sprite.Scale = new Vector2(1, 1);
			}
			
			sprite.Color = Color.Gray;

			sprite.Show();
			BBox = sprite.BoundingBox;
			this.timeMod = 2.5f;
			// base.Init runs only after the level values, BBox and timeMod have been assigned.
			base.Init();
		}

        public override void DoCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Shot) )
            {
                Shot s = obj as Shot;
                // Shots from the same owner pass through each other. The base collision handling
                // runs in every case.
                if ( s.Owner != this.Owner )
                {
                    this.Explode();
                    s.Explode();
                }
            }
            base.DoCollision(obj);
        }

		public override Boolean IsType(int type)
		{
			if (type == CannonObjType.BombShot)
			{
				return true;
			}
			return base.IsType(type);
		}

	}
}
