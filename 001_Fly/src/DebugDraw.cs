/*
 * Holds the static state for debug drawing. Init stores the renderer and loads a sprite font and a
 * white-pixel texture through the content and texture managers. Line and text entries are kept in
 * two static lists that Clear empties together.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	public class DebugDraw
	{
		struct DebugLine
		{
			public Vector2 start;
			public Vector2 end;
			public Color color;
		}

		struct DebugString
		{
			public string text;
			public Color color;
		}

		static Renderer renderer;
		static SpriteFont testfont;

		static Texture2D pixel;

		static List<DebugString> strings = new List<DebugString>();
		/// <summary>
		/// Room for 10000 lines is reserved up front, so the list does not grow and reallocate
		/// while lines are added.
		/// </summary>
		static List<DebugLine> lines = new List<DebugLine>(10000);

		/// <summary>
		/// Call this once before any drawing call, because the font and pixel texture are fetched
		/// here.
		/// </summary>
		public static void Init(Renderer r, ContentManager Content)
		{
			testfont = TSContentMgr.LoadSpriteFont("default");
			renderer = r;

			pixel = TextureMgr.GetTexture("whitepixel");
		}

		public static void DrawText(string text, Color col)
		{
		}

		public static void DrawLine(Vector2 start, Vector2 end, Color color)
		{

		}

		public static void Clear()
		{
			lines.Clear();
			strings.Clear();
		}

		public static void Flush()
		{
		}

		public static void DrawBox(BoundingBox box, Color color)
		{
			
		}

		public static void DrawCircle(Vector2 position, float radius, Color color)
		{
		}
	}
}
