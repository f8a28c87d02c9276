using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    /// <summary>
    /// Float math and bounding-box helpers shared by the engine and the game. Angles are in
    /// radians; boxes are the 2D boxes the game keeps in BoundingBox with Z at 0.
    /// </summary>
    public static class MoreMath
    {
        public const float PI = MathHelper.Pi;
        public const float PI_OVER_2 = MathHelper.PiOver2;

        public static float Lerp(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static float Clamp(float value, float min, float max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        public static int Clamp(int value, int min, int max)
        {
            return value < min ? min : (value > max ? max : value);
        }

        /// <summary>The smallest box holding both boxes.</summary>
        public static BoundingBox Add(BoundingBox a, BoundingBox b)
        {
            return new BoundingBox(Vector3.Min(a.Min, b.Min), Vector3.Max(a.Max, b.Max));
        }

        /// <summary>The box grown to hold the point.</summary>
        public static BoundingBox Add(BoundingBox a, Vector3 p)
        {
            return new BoundingBox(Vector3.Min(a.Min, p), Vector3.Max(a.Max, p));
        }

        /// <summary>The box scaled about its centre.</summary>
        public static BoundingBox Scale(BoundingBox box, Vector3 scale)
        {
            Vector3 center = (box.Min + box.Max) * 0.5f;
            Vector3 half = (box.Max - box.Min) * 0.5f * scale;
            return new BoundingBox(center - half, center + half);
        }

        public static BoundingBox Translate(BoundingBox box, Vector3 offset)
        {
            return new BoundingBox(box.Min + offset, box.Max + offset);
        }

        /// <summary>The unsigned angle between two vectors of any length, from 0 to PI.</summary>
        public static float AngleBetween(Vector2 a, Vector2 b)
        {
            if (a == Vector2.Zero || b == Vector2.Zero)
                return 0;
            return AngleBetweenNormalized(Vector2.Normalize(a), Vector2.Normalize(b));
        }

        /// <summary>The unsigned angle between two unit vectors, from 0 to PI.</summary>
        public static float AngleBetweenNormalized(Vector2 a, Vector2 b)
        {
            return (float)Math.Acos(Clamp(Vector2.Dot(a, b), -1, 1));
        }

        public static Vector2 ClampPointTo(Vector2 p, BoundingBox box)
        {
            return new Vector2(Clamp(p.X, box.Min.X, box.Max.X), Clamp(p.Y, box.Min.Y, box.Max.Y));
        }

        /// <summary>The multiple of step nearest to value.</summary>
        public static float ClosestMultiple(float value, float step)
        {
            return (float)Math.Round(value / step) * step;
        }

        public static float RoundToNearest(float value, float step)
        {
            return ClosestMultiple(value, step);
        }

        /// <summary>The point of the segment from a to b nearest to p.</summary>
        public static Vector2 ClosestPointToLine(Vector2 a, Vector2 b, Vector2 p)
        {
            Vector2 ab = b - a;
            float lengthSquared = ab.LengthSquared();
            if (lengthSquared == 0)
                return a;
            float t = Clamp(Vector2.Dot(p - a, ab) / lengthSquared, 0, 1);
            return a + ab * t;
        }

        /// <summary>Eases from a to b along a cubic curve as t goes from 0 to 1.</summary>
        public static float Cubp(float a, float b, float t)
        {
            t = Clamp(t, 0, 1);
            return Lerp(a, b, t * t * (3 - 2 * t));
        }

        /// <summary>
        /// The largest size with size's proportions that fits inside maxSize.
        /// </summary>
        public static Vector2 GetUniformSizeForMaxSize(Vector2 size, Vector2 maxSize)
        {
            if (size.X <= 0 || size.Y <= 0)
                return maxSize;
            return size * Math.Min(maxSize.X / size.X, maxSize.Y / size.Y);
        }

        public static bool IsBoxCircleColliding2D(Vector2 min, Vector2 max, Vector2 center, float radius)
        {
            Vector2 closest = Vector2.Clamp(center, min, max);
            return Vector2.DistanceSquared(closest, center) <= radius * radius;
        }

        /// <summary>The unit vector along the larger axis of v, with v's sign on that axis.</summary>
        public static Vector2 MajorAxisS(Vector2 v)
        {
            if (Math.Abs(v.X) >= Math.Abs(v.Y))
                return new Vector2(Math.Sign(v.X), 0);
            return new Vector2(0, Math.Sign(v.Y));
        }

        /// <summary>A wave between 0 and 1 that repeats every 2 PI of x.</summary>
        public static float Pulse(float x)
        {
            return ((float)Math.Sin(x) + 1) * 0.5f;
        }
    }
}
