/*
 * Parses decimal text to a float digit by digit, without using culture settings.
 */
using System;

namespace Fly
{
	public class Utility
	{
		/// <summary>
		/// Example: for "12.5", ret goes 1, then 12, then 120 on the '.' and back to 12; '5' sets
		/// the decimal part to 5 with a length of 1, giving 12 + 0.5 = 12.5. A '0' needs no case,
		/// because the multiply by ten before the switch already shifts the value. A '-' anywhere
		/// makes the result negative. An empty string gives 0.
		/// </summary>
		public static float ParseFloat(string str)
		{
			float ret = 0.0f;
			float decencimalVal = 0.0f;
			bool onDecencimal = false;
			int decimalLen = 0;
			float invert = 1.0f;
			for (int i = 0; i < str.Length; i++)
			{
				if (!onDecencimal)
				{
					ret *= 10.0f;
					switch (str[i])
					{
						case '-':
							invert = -1.0f;
							break;
						case '1':
							ret += 1.0f;
							break;
						case '2':
							ret += 2.0f;
							break;
						case '3':
							ret += 3.0f;
							break;
						case '4':
							ret += 4.0f;
							break;
						case '5':
							ret += 5.0f;
							break;
						case '6':
							ret += 6.0f;
							break;
						case '7':
							ret += 7.0f;
							break;
						case '8':
							ret += 8.0f;
							break;
						case '9':
							ret += 9.0f;
							break;
						case '.':
							onDecencimal = true;
							ret /= 10.00f;
							break;
					}
				}
				else
				{
					decencimalVal *= 10.0f;
					switch (str[i])
					{
						case '1':
							decencimalVal += 1.0f;
							break;
						case '2':
							decencimalVal += 2.0f;
							break;
						case '3':
							decencimalVal += 3.0f;
							break;
						case '4':
							decencimalVal += 4.0f;
							break;
						case '5':
							decencimalVal += 5.0f;
							break;
						case '6':
							decencimalVal += 6.0f;
							break;
						case '7':
							decencimalVal += 7.0f;
							break;
						case '8':
							decencimalVal += 8.0f;
							break;
						case '9':
							decencimalVal += 9.0f;
							break;
					}

					// Every character after the '.' counts toward the length, so "0.05" gives 5 /
					// 10^2 = 0.05.
					++decimalLen;
				}
			}

			decencimalVal /= (float)Math.Pow(10, decimalLen);
			ret += decencimalVal;
			ret *= invert;
			return ret;
		}
	}
}
