/*
 * Turns XML attribute text into numbers, arrays and vectors. Clean strips letters, colons and
 * braces using one static StringBuilder that is reused on every call, so "{X:1 Y:2}" becomes "1
 * 2". The parsers split the cleaned text on commas or spaces and convert each piece with
 * Utility.ParseFloat. The FloatArrayTo helpers regroup a flat float list into 2- or 4-component
 * values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;

namespace Fly
{
	public static class XMLHelper
	{
		/// <summary>
		/// A missing attribute leaves val unchanged, so the caller's default stays in place.
		/// </summary>
		public static void TryParseFloatAttr(XAttribute str, ref float val)
		{
			if (str != null)
			{
				val = Utility.ParseFloat(str.Value);
			}
		}

		public static void TryParseIntAttr(XAttribute str, ref int val)
		{
			if (str != null)
			{
				val = int.Parse(str.Value);
			}
		}

		public static float[] ParseVector(string str)
		{
			bool success;
			return ParseVector(str, out success);
		}

		private static string Clean(string str)
		{
			tempStr.Clear();
			tempStr.Append(str);
			for (int i = 0; i < tempStr.Length; i++)
			{
				// Sloppy...
				if (char.IsLetter(tempStr[i]) && tempStr[i] != ',' || tempStr[i] == ':' || tempStr[i] == '{' || tempStr[i] == '}')
				{
					tempStr = tempStr.Remove(i, 1);
					// Removal shifts the later characters left, so the scan restarts from the
					// beginning.
					i = -1;
				}
			}

			return tempStr.ToString();
		}

		public static float[] ParseVector(string str, out bool success)
		{
			success = true;
			str = Clean(str);
			string[] split;
			// Commas take priority. Spaces are the separator only when the text has no comma.
			if (str.IndexOf(',') == -1)
				split = str.Split(' ');
			else
				split = str.Split(',');

			// A single value counts as failure and returns one zero: "5" gives {0} with success
			// false. An empty piece, as in "1,,2", becomes 0 and also sets success to false.
			float[] ret = new float[split.Length];

			// floats
			if (split.Length > 1)
			{
				for (int i = 0; i < ret.Length; i++)
				{
					if (split[i].Length > 0)
					{
						ret[i] = Utility.ParseFloat(split[i]);
					}
					else
					{
						success = false;
						ret[i] = 0.0f;
					}
				}
			}
			else
			{
				success = false;
			}

			return ret;
		}


		public static Vector2[] ParseVector2(string str)
		{
			str = Clean(str);
			// Groups are separated by spaces and each group by a comma. For example, "1,2 3,4"
			// gives (1,2) and (3,4). Each group needs two parts.
			string[] splitGroups = str.Split(' ');

			Vector2[] ret = new Vector2[splitGroups.Length];
			for (int i = 0; i < splitGroups.Length; i++)
			{
				string[] split = splitGroups[i].Split(',');
				if (split.Length <= 0)
				{
					split = splitGroups[i].Split(' ');
				}


				ret[i].X = Utility.ParseFloat(split[0]);
				ret[i].Y = Utility.ParseFloat(split[1]);
			}

			return ret;
		}

		public static Vector4[] ParseVector4Values(string list)
		{
			list = Clean(list);
			// Parentheses are removed after Clean, so "(1,2,3,4) (5,6,7,8)" yields two Vector4
			// values.
			list = list.Replace("(", "");
			list = list.Replace(")", "");
			string[] splitGroups = list.Split(' ');

			Vector4[] ret = new Vector4[splitGroups.Length];
			for (int i = 0; i < splitGroups.Length; i++)
			{
				string[] split = splitGroups[i].Split(',');
				ret[i].X = Utility.ParseFloat(split[0]);
				ret[i].Y = Utility.ParseFloat(split[1]);
				ret[i].Z = Utility.ParseFloat(split[2]);
				ret[i].W = Utility.ParseFloat(split[3]);
			}

			return ret;
		}

		internal static Vector4[] FloatArrayToVector4Array(float[] val)
		{
			// Integer division drops a partial trailing group: 9 floats give 2 vectors, and the
			// last float is ignored.
			int size = val.Length / 4;

			Vector4[] ret = new Vector4[size];

			int index = 0;
			for (int i = 0; i < ret.Length; i++)
			{
				// C# evaluates arguments left to right, so the four index++ reads fill X, Y, Z and
				// W in order.
				ret[i] = new Vector4(val[index++], val[index++], val[index++], val[index++]);
			}

			return ret;
		}

		internal static Color[] FloatArrayToColor4Array(float[] val)
		{
			int size = val.Length / 4;

			Color[] ret = new Color[size];

			int index = 0;
			for (int i = 0; i < ret.Length; i++)
			{
				// The float Color constructor takes components in the 0 to 1 range, in the order
				// red, green, blue, alpha.
				ret[i] = new Color(val[index++], val[index++], val[index++], val[index++]);
			}

			return ret;
		}

		internal static Vector2[] FloatArrayToVector2Array(float[] val)
		{
			int size = val.Length / 2;

			Vector2[] ret = new Vector2[size];

			int index = 0;
			for (int i = 0; i < ret.Length; i++)
			{
				ret[i] = new Vector2(val[index++], val[index++]);
			}

			return ret;
		}

		private static StringBuilder tempStr = new StringBuilder(256);

		public static string Unescape(string p)
		{
			// The maximum capacity is kept at 1 or more, because a StringBuilder cannot have a
			// maximum capacity of 0 when p is empty.
			StringBuilder str = new StringBuilder(p.Length, Math.Max(1, p.Length*2));
			str.Append(p);
			// This turns the two-character sequence backslash-n into a real newline. No other
			// escape sequence is handled.
			str.Replace("\\n", "\n");

			return str.ToString();
		}
	}
}
