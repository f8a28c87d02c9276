using Microsoft.Xna.Framework;

#if WINDOWS
#endif

namespace Fly
{
    class Actor : Unit
    {
        Vector2 pointTo;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Actor)
            {
                return true;
            }
            return base.IsType(type);
        }

        public Actor(int o)
            : base(o)
        {
            renderable = new Sprite("king_back");
            renderable.Scale = new Vector2(0.25f, 0.25f);
            desiredTargetDist = 5;

            base.BBox = renderable.BoundingBox;
        }
        public Vector2 PointTo
        {
            get { return pointTo; }
            set { pointTo = value;  }
        }

        public override void OnFirstUpdate()
        {
            targetPos = Position;
            base.OnFirstUpdate();
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }
        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
