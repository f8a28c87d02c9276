/*
 * A structure that processes treasure. When a worker comes close, a Small or Large treasure it
 * carries becomes the matching processed value, and the refinery doubles its own scale. Update
 * eases the scale back toward finalScale, which gives a brief pulse on each delivery. Player 0
 * gets the red texture and player 1 the blue.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    class Refinery : Structure
    {
        public override void SetPlayerID(int p)
        {
            if (p == 0)
                (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade1/hq_red");

            if (p == 1)
                (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade1/hq_blue");

            base.SetPlayerID(p);
        }

        public Refinery(Slot definitionSlot) : base(definitionSlot)
        {
            
            renderable = new Sprite("Buildings/HQ/Upgrade1/hq_red");
 
            (renderable as Sprite).Z = 0.5f;
            (renderable as Sprite).Show();
            (renderable as Sprite).Scale = new Vector2(0.5f, 0.5f);
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);
            BBox = renderable.BoundingBox;
            // The "Worker" slot is looked up on the owner's player in the constructor.
            slot = GetPlayer().FindSlotByName("Worker");
        }

        public override void Update(float delta)
        {
            base.Update(delta);

            // The scale eases at 5 × delta per frame toward finalScale, undoing the doubling below
            // over time.
            renderable.Scale = Vector2.Lerp(renderable.Scale, finalScale, delta * 5);
        }

        public override bool TryActivateActiveSlot()
        {
            return base.TryActivateActiveSlot();
        }

        public override void OnFirstCollision(GameObj obj)
        {
            base.OnFirstCollision(obj);
        }

        public override void DoCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Worker))
            {
                Worker worker = obj as Worker;

                // The reach is one worker sprite width, compared as a square: a width of 30 means
                // within 30 units of the centers.
                float r = obj.Renderable.Size.X * 1f;

                if (Vector2.DistanceSquared(obj.Renderable.Center, base.Renderable.Center) < r * r)
                {
                    // If a worker arrives without a resource, t is null and nothing is upgraded.
                    Treasure t = worker.resource as Treasure;

                    if (t != null && (t.Value == Treasure.ValueType.Small || t.Value == Treasure.ValueType.Large))
                    {
                        // Small is checked first; SmallProcessed does not equal Large, so a
                        // treasure is converted only once per contact.
                        if (t.Value == Treasure.ValueType.Small)
                            t.Value = Treasure.ValueType.SmallProcessed;
                        
                        if (t.Value == Treasure.ValueType.Large )
                            t.Value = Treasure.ValueType.LargeProcessed;

                        renderable.Scale *= 2;
                    }
                }
            }

            base.DoCollision(obj);
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
