/*
 * A boulder projectile that rolls over terrain. Update pushes it out of the ground when it moves
 * into it. It switches between a dust effect and the base trail depending on ground contact, and
 * spins the sprite with its horizontal speed. ExplodeTest is left empty, so contact does not
 * trigger the base explosion test. A structure takes damage once on first contact after the first
 * 0.5 s, which also adds 1.5 to life. Units are damaged on each collision by Damage times
 * lastDelta.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class RollingShot : Shot
    {
        private GEffect trailEffect;
        /// <summary>
        /// Seconds since Init. It times the launch boost and the delay before structure damage.
        /// </summary>
        private float time = 0;
        private float debrisTimer = 0;
        public override bool IsType(int type)
        {
            if (type == CannonObjType.RollingShot) return true;
            return base.IsType(type);
        }

        public RollingShot()
        {
            renderable = new Sprite("boulder");
        }

  

        public override void Init()
        {
            base.Init();


            life = 10;
    
            // The diameter is 30, 40 or 50 for shotLevel 0, 1 and 2. BBox is then taken relative
            // to Position from the sized sprite.
            renderable.Size = new Vector2(30, 30);
            renderable.Z = Terrain.BaseZ + 0.1f;

            if (shotLevel == 1)
                Renderable.Size = new Vector2(40, 40);
            if (shotLevel == 2)
                Renderable.Size = new Vector2(50, 50);

            
            renderable.Show();
            
            BBox = MoreMath.Translate(renderable.BoundingBox, new Vector3(-Position,0));

            // The dust effect is loaded once and reused across Init calls. Shutdown releases it
            // and sets it to null, so the next Init loads a new one.
            if (trailEffect == null)
            {
                trailEffect = GEffect.LoadEffectFromFile("Content/Effects/dusttrail.txt", Game1.content);
            }

            blastRadius = 5;
            
            time = 0;
        }


        public override void Update(float delta)
        {

            time += delta;

            float speedup = 1.0f;

            // For the first 0.33 s, timeMod is reset to 2.25 each frame before easing, then it
            // eases toward 1. At delta 0.016 it closes 8% of the gap per frame.
            if (time < 0.33f)
                timeMod = 2.25f;
            timeMod = MoreMath.Lerp(timeMod,speedup,delta*5);
            

            Vector2 n;
            float penetration;

            // Half the sprite width, used as the boulder's collision radius against the terrain.
            float bevel = base.Renderable.Size.X * 0.5f;

            if (Terrain.PointCollide(renderable.Center, bevel, out n, out penetration))
            {
                float e = 1;
                // Only motion into the surface is corrected: the inward normal velocity is
                // removed, with the penetration depth scaled by 0.5. With velocity (100, 50), n =
                // (0, -1) and penetration 4, the constant is -(-50 + 2) = 48, so velocity becomes
                // (100, 2).
                if (Vector2.Dot(velocity,n) < 0)
                {
                    float constant = -(Vector2.Dot(velocity, n) + (penetration) * 0.5f);

                    float denom = e;

                    constant /= denom;

                    velocity += n * constant / 1;
                    if (trailEffect != null)
                    {
                        trailEffect.Show();
                        trailEffect.Start();
                    }
                    if (trail != null)
                        trail.Stop();
                }
               

            }
            else
            {
                if (trail != null)
                    trail.Start();
                if (trailEffect != null)
                    trailEffect.Stop();
            }

            if (trailEffect != null)
            {
                trailEffect.Z = renderable.Z + 0.10f;
                // The dust sits 0.45 of the height below Position, near the contact point.
                trailEffect.Position = Position +new Vector2(0,Size.Y * 0.45f);
            }

            debrisTimer += delta;

            base.Update(delta);
            // The spin is added after base.Update, at velocity.X / 20 radians per second, so it
            // reverses with direction.
            renderable.Rotation += (velocity.X / 20) * delta;

        }

        public override void Shutdown()
        {
            if (trailEffect != null)
            {
                trailEffect.Stop();
                trailEffect.Release();
            }
            trailEffect = null;
            
            base.Shutdown();

        }
                  

        /// <summary>
        /// Structures hit in the first 0.5 s after Init take no damage and add no life.
        /// </summary>
        public override void OnFirstCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Structure))
            {
                if (time > 0.5f)
                {
                    (obj as Structure).TakeDamage(damage, owner);
                    life += 1.5f;
                }
            }
            
        }
        public override void DoCollision(GameObj obj)
        {

            if (obj.IsType(CannonObjType.Unit))
            {
                (obj as Unit).TakeDamage(Damage * lastDelta, owner);
            }

            base.DoCollision(obj);
        }

        public override void Explode()
        {
            base.Explode();
        }

        /// <summary>
        /// Left empty, so the base explosion check never runs for this shot.
        /// </summary>
        protected override void ExplodeTest()
        {
        }
    }





}
