/*
 * A unit that carries a resource. Each update pulls the resource to a point above it and lets go
 * if the resource is deleted or claimed by another carrier. Within 50 units of targetPos it pays
 * the treasure's Value as gold to its owner, deletes the treasure and then itself. A worker with
 * no resource also deletes itself. Shutdown clears the carrier link on any resource it still
 * holds.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    class Worker : Unit
    {
        public enum Behavior
        {
            CutdownTree,
            PickUpTreasure,
            ReturnTreasure,
            GoToTree,
            WaitingToProcess
        }

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Worker)
                return true;

            return base.IsType(type);
        }

        Sprite axe = new Sprite();
        float cutdownTimer = 0;

        float deliverDelay = 0;
        public GameObj resource = null;
        public Behavior behavior = Behavior.PickUpTreasure;
        float blastTimer = 0;

        public Worker(int p) : base (p)
        {
            String pImage = "red";

            if (p == 1)
                pImage = "blue";

            renderable = new Sprite("Units/Resource/Upgrade1/respource_small_" + pImage );
            BBox = renderable.BoundingBox;

            desiredTargetDist = 25;
            maxSlope = 1.57075f;
            slowSlope = maxSlope;
            ThrowRopes = true;
        }

        void UpdateResource()
        {
            if (resource != null)
            {
                // The resource eases at 8 × lastDelta per frame toward half a sprite height above
                // the worker's center.
                resource.Position = Vector2.Lerp(resource.Position, Center + new Vector2(0, -renderable.Size.Y * 0.5f), lastDelta * 8);

                // Component 0 is read as Carryable, and the link is dropped when the resource is
                // gone or its carrier is no longer this worker.
                if (resource.Delete || (resource.GetComponent(0) as Carryable).carriedBy != this)
                {
                    resource = null;
                    target = null;
                }
            }
        }

        public override void Update(float delta)
        {
            UpdateResource();
            
            if (Vector2.DistanceSquared(Position, targetPos) < 50 * 50)
            {
                if (resource != null)
                {
                    // The treasure's Value enum is cast to int and paid as the gold amount.
                    Structure.PlayerMap[owner].AddGold( (int)(resource as Treasure).Value, true, Position);
                    resource.Delete = true;
                    resource = null;
                }

                Delete = true;
            }

            // A worker therefore exists only while it carries something.
            if (resource == null)
                Delete = true;
            
            blastTimer -= lastDelta;

            base.Update(delta);
        }
        
        public override void DoCollision(GameObj obj)
        {
            base.DoCollision(obj);
        }

        public override void Shutdown()
        {
            if (resource != null)
            {
                (resource.GetComponent(0) as Carryable).carriedBy = null;
                // Clearing the carrier link means the resource no longer names this worker as its
                // carrier.
                resource = null;
                target = null;
            }

            axe.Hide();
            base.Shutdown();
        }

        public override void OnPathTooSteep()
        {
        }
    }
}
