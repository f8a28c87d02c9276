/*
 * Flies a projectile along a gravity arc. At a precomputed time it replaces itself with a fan of
 * smaller NormalShot projectiles and a piece of wrapper debris. Init picks the texture from owner
 * and shot level, takes the fan size from the owner's "Super Missile" slot, and calls GetShotInfo
 * to fix the split time and velocity. Update advances totalTime, performs the split once that time
 * is reached, and then sets Position directly from initVel, initPos and gravity.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    class LargeShot : Shot
    {
        private Vector2 velAtSplit;
        private Vector2 posAtSplit;
        private float totalTime =  0.0f;

        public int numSpawnShots = 3;
        
        /// <summary>
        /// Starts at float.MaxValue so Update cannot split the shot before Init has computed the
        /// real split time.
        /// </summary>
        float timeAtSplit = float.MaxValue;
        
        public override bool IsType(int type)
        {
            if (type == CannonObjType.LargeShot) return true;
            return base.IsType(type);
        }


        public LargeShot()
            : base()
        {
            renderable = new Sprite();
            renderable.Z = .6f;
        }

        public static void GetShotInfo(Vector2 initDir, Vector2 initVel, out float timeAtSplit, out Vector2 velAtSplit, out Vector2 posAtSplit)
        {
            // Time at which the vertical velocity initVel.Y + gravity * t reaches zero, the top of
            // the arc; for example initVel.Y = -400 with gravity = 400 gives t = 1.
            float t = -initVel.Y / Shot.gravity;

            // The split comes half a second after the apex and never sooner than 0.5 s: t = 1
            // gives 1.5, and a shot already heading down (negative t) splits at 0.5.
            timeAtSplit = MoreMath.Clamp(t + 0.5f, 0.5f, 10000.0f);
            velAtSplit = initVel + new Vector2(0, gravity) * timeAtSplit;
            // This is a displacement from the launch point, not a world position, because no
            // initial position is added.
            posAtSplit = initVel * timeAtSplit + new Vector2(0, gravity) * (timeAtSplit * timeAtSplit) * 0.5f;
        }

        public override void Init()
        {
            Sprite sprite = renderable as Sprite;
            sprite.Scale = new Vector2(1.0f);
            sprite.Color = Color.White;
            sprite.Show();

            totalTime = 0.0f;
            blastRadius = 60.0f;

            if (owner == 0)
            {
                if (shotLevel == 0)
                {
                    (renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade0/missiles_3_blue", Game1.content);
                }
                if (shotLevel == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade1/missiles_5_blue", Game1.content);
                }
                if (shotLevel == 2)
                {
                    (renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade2/missiles_7_blue", Game1.content);
                }
            }
            if (owner == 1) 
            {
                if (shotLevel == 0)
                {
                    (renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade0/missiles_3_red", Game1.content);
                }
                if (shotLevel == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade1/missiles_5_red", Game1.content);
                }
                if (shotLevel == 2)
                {
                    (renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade2/missiles_7_red", Game1.content);
                }
            }

            // Shifting by -Position makes the box relative to the shot's own position.
            BBox = MoreMath.Translate(sprite.BoundingBox, new Vector3(-sprite.Position, 0));

            Slot s = Structure.PlayerMap[owner].FindSlotByName("Super Missile");

            // The slot's attack value for this shot level is truncated to a whole fragment count.
            numSpawnShots = (int)s.GetAttack(shotLevel);

            Vector2 dir = velocity;
            dir.Normalize();

            GetShotInfo(dir, velocity, out timeAtSplit, out velAtSplit, out posAtSplit);
                
            base.Init();
        }

        public override void Update(float delta)
        {
            totalTime += delta;

            DebugDraw.DrawBox(this.BBox, Color.White);
        
            if (totalTime >= timeAtSplit)
            {
                // The shot marks itself for deletion in the same frame that spawns its fragments.
                Delete = true;

                // Fragments keep the parent's current speed, raised to at least 300.
                float speed = Velocity.Length();
                if (speed < 300)
                    speed = 300.0f;

                for (int i = 0; i < numSpawnShots; i++)
                {
                    Vector2 vel = velAtSplit;
                    float angle = GetSplitAngleFromVelocity(velAtSplit);

                    int origin = i - numSpawnShots / 2;
                    // Maps fragments onto o from -1 to 1. With 3 shots, origin is -1, 0, 1 over a
                    // divisor of 1. With 5 shots, origin runs -2 to 2 over a divisor of 2, giving
                    // -1, -0.5, 0, 0.5, 1.
                    float o = (float)origin / ((numSpawnShots - 1) * 0.5f);
                    // Each unit of o turns a fragment by 0.15π (27 degrees), so the outer
                    // fragments sit 27 degrees either side of the base angle.
                    angle += o * ((float)Math.PI * 0.15f);

                    vel = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * speed;

                    Shot s = new NormalShot();
                    s.Owner = owner;
                    s.Velocity = vel;
                    s.Position = this.Position;

                    GOUpdater.Add(s);

                    s.Damage = 4.0f;

                    if (owner == 0)
                    {
                        (s.Renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade0/missiles_1_blue", Game1.content);
                    }
                    if (owner == 1) (s.Renderable as Sprite).SetTexture("Buildings/MissileTower/Upgrade0/missiles_1_red", Game1.content);
                    
                }

                if (owner == 0)
                {
                    // Wrapper debris is left motionless where the split happened, drawn just in
                    // front of the shot's own Z.
                    DebrisManager.AddDebris(Position, Vector2.Zero, new Vector2(30, 25), Color.White, renderable.Z + 0.01f, "Buildings/MissileTower/Upgrade0/missiles_wrapper_blue");
                }
                if (owner == 1) DebrisManager.AddDebris(Position, Vector2.Zero, new Vector2(30, 25), Color.White, renderable.Z + 0.01f, "Buildings/MissileTower/Upgrade0/missiles_wrapper_red");

            }

            renderable.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);

            base.Update(delta);

            // Position is recomputed from elapsed time every frame after base.Update, so the path
            // is the exact kinematic arc rather than a sum of per-frame steps.
            Position = (initVel * totalTime + new Vector2(0, gravity) * (totalTime * totalTime) * 0.50f) + initPos;
        }

        internal override void ImpactShield(bool forceDestroy, GameObj shield)
        {
            this.shotLevel = -1;
            base.ImpactShield(forceDestroy, shield);
        }

        static internal float GetSplitAngleFromVelocity(Vector2 velAtSplit)
        {
            // The fan's base direction is the velocity angle tilted by 0.1π (18 degrees). The tilt
            // is added when moving toward +X and subtracted otherwise, so it mirrors with the
            // direction of travel.
            float angle = (float)Math.Atan2(velAtSplit.Y, velAtSplit.X);
            if (velAtSplit.X > 0)
            {
                angle += MoreMath.PI * 0.10f;
            }
            else
            {
                angle -= MoreMath.PI * 0.10f;
            }

            return angle;
        }
    }
}
