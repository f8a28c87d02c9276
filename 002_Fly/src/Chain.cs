/*
 * Simulates a hanging chain of particles and draws one sprite per link, copying texture, colour,
 * origin and filter mode from the object's own hidden renderable. BuildChain sizes the particle,
 * sprite and constraint arrays to NumParticles and reuses existing entries where the counts still
 * match. Update pins the ends through two fixed constraints (anchor and optional hook), calls
 * VP.integrate, pushes the particles with random wind and calls VP.solveConstraints. It then keeps
 * an optional target, looked up by targetID, within Length of the first particle. Shutdown hides
 * the link sprites, and MakeDebris turns each one into debris.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    class Chain : GameObj
    {
        /// <summary>
        /// Takes effect only when BuildChain runs; at least 2 is needed because link spacing
        /// divides by count minus one.
        /// </summary>
        int numLinks = 10;
        public int NumParticles { set { numLinks = value; } get { return numLinks; } }

        /// <summary>
        /// No bounds check: i must be below the particle count of the last BuildChain.
        /// </summary>
        public Vector2 GetParticlePosition(int i) { return particles[i].pos; }

        float length = 40;
        public float Length { set { length = value; } get { return length; } }
        float gravity = 300;
        public float Gravity { set { gravity = value; } get { return gravity; } }

        Vector2 particleSize = new Vector2(32, 32);
        public Vector2 AnchorOffset { set { anchorOffset = value; } get { return anchorOffset; } }
        public Vector2 ParticleSize { set { particleSize = value; } get { return particleSize; } }

        Vector2 windDir = new Vector2(0, -1);

        float windMagnitudeMin;
        float windMagnitudeMax;

        Sprite[] particleSpr;
        VP.particle[] particles;
        VP.fixedConstraint[] fixedConstraints;
        VP.distanceConstraint[] distConstraints;
        Vector2 anchorOffset = Vector2.Zero;

        public Chain()
        {
            renderable = new Sprite("whitepixel");
            renderable.Z = 0.8f;
            // The renderable is never drawn as itself (Init hides it). It serves as the style
            // source that every link sprite copies in BuildChain and Update.
            renderable.Scale = new Vector2(0);

            BuildChain();
        }

        public void SetWindDir(Vector2 d) { windDir = d; }
        public void SetWindMagnitude(float min, float max)
        {
            windMagnitudeMin = min;
            windMagnitudeMax = max;
        }

        public void BuildChain()
        {
            //delete the sprites
            if (particleSpr != null && numLinks != particleSpr.Length)
            {
                for (int i = 0; i < particleSpr.Length; i++)
                {
                    particleSpr[i].Hide();
                    particleSpr[i] = null;
                }
                particleSpr = null;
            }
            if (particleSpr == null)
            {
                particleSpr = new Sprite[numLinks];
            }
            //set the number of particles to the new amount
            if (particles != null && numLinks != particles.Length)
            {
                particles = null;
            }
            if (particles == null)
            {
                particles = new VP.particle[numLinks];
            }
            // Even spacing between neighbours: length 40 with 10 particles gives 40/9 ≈ 4.44.
            float l = length / (particles.Length-1);
            for(int i = 0; i < particles.Length; i++)
            {
                if (particleSpr[i] == null)
                {
                    particleSpr[i] = new Sprite();
                }
                particleSpr[i].SetTexture((renderable as Sprite).TextureName);
                particleSpr[i].Z = base.Renderable.Z + i * 0.0001f;
                particleSpr[i].Size = particleSize;
                particleSpr[i].Color = renderable.Color;
                particleSpr[i].Show();

                if (particles[i] == null)
                {
                    particles[i] = new VP.particle();
                    particles[i].acceleration = Vector2.Zero;

                    // New particles are laid out down +Y from the local origin, with pos and
                    // oldPos set equal.
                    particles[i].pos = new Vector2(0, i * l);
                    particles[i].oldPos = new Vector2(0, i * l);
                }
            }
            //create the appropriate number of constraints
            if (distConstraints != null && distConstraints.Length != particles.Length - 1)
            {
                distConstraints = null;
            }
            if (distConstraints == null)
            {
                distConstraints = new VP.distanceConstraint[particles.Length - 1];
            }
            for (int i = 0; i < distConstraints.Length; i++)
            {
                if (distConstraints[i] == null)
                {
                    distConstraints[i] = new VP.distanceConstraint();
                    distConstraints[i].a = particles[i];
                    distConstraints[i].b = particles[i + 1];
                }
                distConstraints[i].dist = l;
            }
            // Rebuilt every time: index 0 holds the first particle, index 1 the last. Update fills
            // their offsets and toggles the second one.
            fixedConstraints = new VP.fixedConstraint[2];
            fixedConstraints[0] = new VP.fixedConstraint();
            fixedConstraints[0].a = particles[0];
            fixedConstraints[0].offset = Vector2.Zero;
            fixedConstraints[1] = new VP.fixedConstraint();
            fixedConstraints[1].a = particles[particles.Length - 1];
            fixedConstraints[1].offset = Vector2.Zero;

            // Starts the wind timer at a random value between 0 and 5.
            windTimer = Game1.RandMinMax(0, 5);
        }
        public override void Init()
        {
            base.Init();
            renderable.Hide();
        }

        /// <summary>
        /// Changes only the constraint distances, not the particle count, and sets each to 95% of
        /// the even spacing: length 40 over 10 particles gives 4.44 × 0.95 ≈ 4.22.
        /// </summary>
        public void UpdateLength(float l)
        {
            length = l;
            float linkLength = length / (particles.Length - 1);
            for (int i = 0; i < distConstraints.Length; i++)
            {
                distConstraints[i].dist = linkLength * 0.95f;
            }
        }

        float windTimer = 0;
        GameObj target;
        /// <summary>
        /// -1 means no target; Update resolves the ID through GOUpdater on every frame.
        /// </summary>
        public int targetID = -1;
        public Vector2 targetOffset;

        bool hooked = false;
        Vector2 hookPosition;

        public override void Update(float delta)
        {
            fixedConstraints[0].offset = anchorOffset;
            if (target != null)
            {
                // Uses the target resolved during the previous Update, because the lookup happens
                // near the end of this method.
                particles[particles.Length - 1].pos = target.Position + targetOffset;
            }
            fixedConstraints[1].enabled = hooked;
            if (hooked)
            {
                // The hook offset is stored relative to the object's Position plus anchorOffset,
                // so a world point passed to HookTo stays fixed while the object moves.
                fixedConstraints[1].offset = hookPosition - base.Position + anchorOffset;
            }
            VP.integrate(delta, gravity, particles);

            // Advances at a random rate of 1–5 per second.
            windTimer += delta * Game1.RandMinMax(1, 5);
            // Only the maximum magnitude is applied. Each particle gets its own random factor of
            // 0.5–2, so links jitter independently.
            float windMagnitude = windMagnitudeMax;
            for (int i = 0; i < particles.Length; i++)
            {
                if (i != 0)
                {
                    // Sprite i still holds last frame's position here, while sprite i-1 was moved
                    // earlier in this loop.
                    Vector2 dir = particleSpr[i].Position - particleSpr[i - 1].Position;
                    particleSpr[i].Rotation = (float)Math.Atan2(dir.Y, dir.X);
                }
                if (i > 0)
                {
                    DebugDraw.DrawLine(particles[i].pos, particles[i - 1].pos, Color.Red);
                }
                particleSpr[i].Visible = renderable.Visible;
                particleSpr[i].Z = renderable.Z + 0.00001f * i;
                particleSpr[i].Position = particles[i].pos;
                particleSpr[i].Size = particleSize;
                particleSpr[i].Color = renderable.Color;
                particleSpr[i].Origin = (renderable as Sprite).Origin;
                particleSpr[i].SetTexture((renderable as Sprite).TextureName);
                particleSpr[i].FilterMode = renderable.FilterMode;
                particles[i].pos += windDir * windMagnitude * delta * Game1.RandMinMax(0.5f, 2);
            }

            // Wind displacement is added before this call, so the solver receives the pushed
            // positions.
            VP.solveConstraints(delta, 10, particles, BBox, distConstraints, fixedConstraints, null);

            // The target becomes null if the ID is -1 or the lookup returns null.
            if (targetID != -1)
                target = GOUpdater.GetObjByID(targetID);
            else
                target = null;
            if (target != null)
            {
                DebugDraw.DrawBox(target.BBox, Color.Red);
                DebugDraw.DrawLine(Position, target.Position, Color.Red);
                // A target farther than Length from the first particle is moved onto that circle
                // along the same direction: with Length 40 and a distance of 50, it is placed 40
                // away.
                if (Vector2.DistanceSquared(target.Position + targetOffset, particles[0].pos) > length*length)
                {
                    Vector2 dir = target.Position + targetOffset - particles[0].pos;
                    dir.Normalize();
                    dir *= length;

                    target.Position = particles[0].pos - targetOffset + dir;
                }
            }
            base.Update(delta);
        }

        public void HookTo(Vector2 position)
        {
            // Stored as a world point; it applies from the next Update through
            // fixedConstraints[1].
            hookPosition = position;
            hooked = true;
        }

        public void Unhook()
        {
            hooked = false;
        }

        public override void Shutdown()
        {
            //delete the sprites
            if (particleSpr != null)
            {
                // Only the sprites are released; particles and constraints remain in place until
                // BuildChain runs again.
                for (int i = 0; i < particleSpr.Length; i++)
                {
                    particleSpr[i].Hide();
                    particleSpr[i] = null;
                }
                particleSpr = null;
            }

            base.Shutdown();
        }

        public void MakeDebris()
        {
            if (particleSpr != null)
            {
                // Each existing link sprite spawns debris with a random velocity of ±50 per axis,
                // just below Terrain.BaseZ; the link sprites themselves are left in place.
                for (int i = 0; i < particles.Length; i++)
                {
                    if (particleSpr[i] != null)
                        DebrisManager.AddDebris(particleSpr[i].Position, new Vector2(Game1.RandMinMax(-50, 50), Game1.RandMinMax(-50, 50)), particleSpr[i].Size, renderable.Color, Terrain.BaseZ - 0.0001f, particleSpr[i].TextureName);
                }
            }
        }
    }
}
