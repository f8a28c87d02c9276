/*
 * Provides Verlet particle helpers. integrate moves each particle by position Verlet using its own
 * acceleration plus gravity along +Y. Velocity is implicit in the difference between pos and
 * oldPos. solveConstraints then runs a set number of passes. Each pass clamps all particles into a
 * bounding box, relaxes distance constraints, clamps box-constraint particles into their own
 * boxes, and pins enabled fixed particles at offsets from the box centre.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class VP
    {
        public class particle
        {
            public Vector2 pos;
            public Vector2 oldPos;
            public Vector2 acceleration;
        }

        public class distanceConstraint
        {
            public particle a, b;
            public float dist;
        }

        public class fixedConstraint
        {
            public particle a;
            public Vector2 offset;
            public bool enabled = true;
        }

        public class boxConstraint
        {
            public particle[] particles;
            public BoundingBox box = new BoundingBox();
        }

        public static void integrate(float delta, float gravity, particle[] particles)
        {
            for (int i = 0; i < particles.Length; i++)
            {
                particle p = particles[i];
                // The formula is new = 2·pos − oldPos + (acc + gravity)·dt². Example: pos (0,0),
                // oldPos (0,-1), no acceleration, gravity 10 and dt 0.1 give new (0,1.1).
                Vector2 newPos = (2 * p.pos) - p.oldPos + (p.acceleration + new Vector2(0f,gravity)) * delta * delta;
                // Moving the current position into oldPos keeps the implicit velocity for the next
                // step.
                p.oldPos = p.pos;
                p.pos = newPos;
            }
        }

        public static void solveConstraints(float delta, int iterations, particle[] particles, BoundingBox BBox, distanceConstraint[] distConstraints, fixedConstraint[] fixedConstraints, boxConstraint[] boxConstraints)
        {
            Vector2 min = new Vector2(BBox.Min.X, BBox.Min.Y),
                max = new Vector2(BBox.Max.X, BBox.Max.Y);

            Vector2 center = (max + min) * 0.5f;
            float sumDist = 0f;

            for (int i = 0; i < iterations; i++)
            {
                for (int j = 0; j < particles.Length; j++)
                {
                    // oldPos is clamped along with pos, so the implied velocity cannot carry the
                    // particle back out of the box on the next integrate.
                    particles[j].pos = Vector2.Clamp(particles[j].pos, min, max);
                    particles[j].oldPos = Vector2.Clamp(particles[j].oldPos, min, max);
                }

                for (int j = 0; j < distConstraints.Length; j++)
                {
                    Vector2 delta2 = distConstraints[j].a.pos - distConstraints[j].b.pos;
                    float deltaLength = delta2.Length();
                    // Two particles at the same spot would divide by zero, so a length of 1 is
                    // used in that case.
                    if (deltaLength <= 0f)
                        deltaLength = 1f;
                    // Each end moves by half the error along the line between them. Example: a
                    // (3,0), b (0,0), dist 2 gives diff 1/3, so a moves to (2.5,0) and b to
                    // (0.5,0), exactly 2 apart.
                    float diff = (deltaLength - distConstraints[j].dist)/deltaLength;

                    sumDist += diff;
                    distConstraints[j].a.pos -= delta2 * 0.5f * diff;
                    distConstraints[j].b.pos += delta2 * 0.5f * diff;
                }

                if (boxConstraints != null)
                {
                    for (int j = 0; j < boxConstraints.Length; j++)
                    {
                        Vector2 min2 = new Vector2(boxConstraints[j].box.Min.X, boxConstraints[j].box.Min.Y),
                           max2 = new Vector2(boxConstraints[j].box.Max.X, boxConstraints[j].box.Max.Y);
                     
                        for (int p = 0; p < boxConstraints[j].particles.Length; p++)
                        {
                            boxConstraints[j].particles[p].pos = Vector2.Clamp(boxConstraints[j].particles[p].pos, min2, max2);
                        }
                    }
                }

                if (fixedConstraints != null)
                {
                    for (int j = 0; j < fixedConstraints.Length; j++)
                    {
                        // Fixed points are placed relative to the centre of the BBox argument.
                        // They are applied last in each pass, so they override the clamps and
                        // distance corrections before them.
                        if (fixedConstraints[j].enabled)
                            fixedConstraints[j].a.pos = center + fixedConstraints[j].offset;
                    }
                }
            }

            if (boxConstraints != null)
            {
                for (int j = 0; j < boxConstraints.Length; j++)
                {
                    // After solving, the debug drawing joins consecutive particles of each box
                    // constraint as a yellow polyline.
                    for (int p = 0; p < boxConstraints[j].particles.Length-1; p++)
                    {
                        DebugDraw.DrawLine(boxConstraints[j].particles[p].pos, boxConstraints[j].particles[p + 1].pos, Color.Yellow);
                    }
                }
            }
        }
    }
}
