/*
 * Parses colors from text, blends two colors by a fraction, and picks random colors between two
 * bounds per channel. All random picks draw from one Random shared by every call.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    static class ColorHelper
    {
        static Random Rand = new Random();
        public static Color ToColor(string tempstr)
        {
            // Text without a comma is read as eight hex digits in R, G, B, A order, so "FF800040"
            // gives (255,128,0,64); with commas it expects four decimal bytes such as
            // "255,128,0,64".
            if (tempstr.IndexOf(',') == -1)
            {
                return new Color(Convert.ToByte(tempstr.Substring(0, 2), 16), Convert.ToByte(tempstr.Substring(2, 2), 16), Convert.ToByte(tempstr.Substring(4, 2), 16), Convert.ToByte(tempstr.Substring(6, 2), 16));
            }
            else
            {
                string[] vals = tempstr.Split(',');
                return new Color(byte.Parse(vals[0]), byte.Parse(vals[1]), byte.Parse(vals[2]), byte.Parse(vals[3]));
            }
        }

        public static Color InterpolateColor(Color start, Color end, float val)
        {
            // Lerps from end toward start, so val 0 yields end and val 1 yields start; each
            // channel is truncated to a byte.
            return new Color((byte)MathHelper.Lerp((float)end.R, (float)start.R, val), (byte)MathHelper.Lerp((float)end.G, (float)start.G, val), (byte)MathHelper.Lerp((float)end.B, (float)start.B, val), (byte)MathHelper.Lerp((float)end.A, (float)start.A, val));
        }

        public static Color RandomColor(Color min, Color max)
        {
            return new Color((byte)(Rand.Next() % (max.R - min.R + 1) + min.R),
                (byte)(Rand.Next() % (max.G - min.G + 1) + min.G),
                (byte)(Rand.Next() % (max.B - min.B + 1) + min.B),
                (byte)(Rand.Next() % (max.A - min.A + 1) + min.A));
        }
    }
}
