/*
 * Simulates and draws a lava or water strip: a tiled sprite, a glow band above it, and three
 * additive layers of sprite segments. The segment vertices follow a sine ripple plus a spring
 * height field. The height field is a static SurfaceDynamics shared by every LiquidLayer; the
 * first Init creates it with LiquidLayer.Length cells, Update steps it once per frame, and
 * splashes in OnFirstCollision disturb it. SetState swaps textures and colours, and Update
 * switches bubbles and simulation speed by state. Collisions kill units and structures, delete
 * physics objects, end shots and push commanders upward, burning them in lava.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	/// <summary>
	/// Lava or water surface.
	/// </summary>
	class LiquidSurface : GameObj
	{
		Sprite backglow;
		World world;
		float totalTime = 0;
		/// <summary>
		/// Reports the Lava type in both states, so water surfaces also match Lava checks.
		/// </summary>
		public override bool IsType(int type)
		{
			if (type == CannonObjType.Lava) return true;
			return base.IsType(type);
		}
		public enum State
		{
			Water = 0,
			Lava = 1,
		}
		/// <summary>
		/// Three visual layers drawn over the base sprite; all of them read the same shared height
		/// field.
		/// </summary>
		LiquidLayer[] lavaLayer = new LiquidLayer[3];
		GEffect[] bubbles = new GEffect[3];
		State state = State.Lava;
		public LiquidSurface(World w)
		{
			for (int i = 0; i < bubbles.Length; ++i)
			{
				bubbles[i] = GEffect.LoadEffectFromFile("Content/Effects/lava", Game1.content);
			}
			backglow = new Sprite("worldsectionflat");
			backglow.Show();
			backglow.Z = Terrain.BaseZ + 0.001f;
			world = w;
			renderable = new Sprite("Scenery/Lava/tiling_lava2");
			renderable.Size = new Vector2(2048, 512);
			renderable.Show();
			renderable.Z = Terrain.BaseZ + 0.002f;
			(renderable as Sprite).Origin = new Vector2(0, 0);
			BBox = renderable.BoundingBox;

			// Must be set before the first Init, which creates the shared height field with this
			// many cells. A height field that already exists keeps its old size.
			LiquidLayer.Length = 50;
			for (int i = 0; i < lavaLayer.Length; ++i)
			{
				lavaLayer[i] = new LiquidLayer();
				if (i == 0)
				{
					lavaLayer[i].Init("Effects/graphics/squareblur");
				}
				if (i == 1)
				{
					lavaLayer[i].Init("Effects/graphics/squareblur2");
				}
				if (i == 2)
				{
					lavaLayer[i].Init("Effects/graphics/squareblur2");
				}
			}
			SetState(State.Lava);
		}
		/// <summary>
		/// Only recolours and retextures. Layer 2's widthMod keeps its default of 1 in both states.
		/// Layer 0's surfaceDynamicFactor of 0 keeps it off the height field, so it shows only the
		/// sine ripple.
		/// </summary>
		public void SetState(State s)
		{
			state = s;
			switch (s)
			{
				case State.Lava:
					(renderable as Sprite).SetTexture("Scenery/Lava/tiling_lava2");
					renderable.Size = new Vector2(2048, 512);
					renderable.Color = new Color(255, 255, 255, 255);
					lavaLayer[0].color = new Color(252, 70, 21, 200);
					lavaLayer[0].height = 50;
					lavaLayer[0].surfaceDynamicFactor = 0;
					lavaLayer[0].widthMod = 0.95f;
					lavaLayer[1].color = new Color(200, 100, 50, 255);
					lavaLayer[1].height = 25;
					lavaLayer[1].surfaceDynamicFactor = 0.9f;
					lavaLayer[1].widthMod = 0.75f;
					lavaLayer[2].color = new Color(225, 225, 160, 255);
					lavaLayer[2].height = 8;
					lavaLayer[2].surfaceDynamicFactor = 1;
					backglow.Color = new Color(230, 122, 86, 255);
					break;
				case State.Water:
					(renderable as Sprite).SetTexture("Scenery/Water/tiling_water");
					renderable.Color = new Color(255, 255, 255, 255);
					renderable.Size = new Vector2(2048, 512);
					lavaLayer[0].color = new Color(90, 160, 180, 255);
					lavaLayer[0].height = 50;
					lavaLayer[0].surfaceDynamicFactor = 0;
					lavaLayer[0].widthMod = 0.95f;
					lavaLayer[1].color = new Color(100, 200, 255, 255);
					lavaLayer[1].height = 20;
					lavaLayer[1].surfaceDynamicFactor = 0.9f;
					lavaLayer[1].widthMod = 0.75f;
					lavaLayer[2].color = new Color(200, 210, 255, 255);
					lavaLayer[2].height = 8;
					lavaLayer[2].surfaceDynamicFactor = 1;
					backglow.Color = new Color(200, 210, 255, 100);
					break;
				default:
					break;
			}
		}
		public override void Update(float delta)
		{
			Vector2 basePos = renderable.Position;
			// The glow band is 2048 by 90 and sits 0.85 of its height (76.5) above the surface
			// position.
			backglow.Size = new Vector2(2048, 90);
			backglow.Origin = (renderable as Sprite).Origin;
			DebugDraw.DrawBox(BBox, Color.Red);
			backglow.Position = renderable.Position + new Vector2(0, -backglow.Size.Y * 0.85f);
			// Bubbles sit at x = 512, 1312 and 2112 from the surface origin (2048 × 0.25 + i ×
			// 800) and at y = 512 × 0.27. They show only for lava and are hidden and stopped for
			// water.
			for (int i = 0; i < bubbles.Length; ++i)
			{
				if (state == State.Lava)
				{
					bubbles[i].Position = basePos + new Vector2((renderable.Size.X * 0.25f) + (i * 800), renderable.Size.Y * 0.27f);
					bubbles[i].Show();
					bubbles[i].Start();
					bubbles[i].Z = Terrain.BaseZ + 0.11f;
				}
				if (state == State.Water)
				{
					bubbles[i].Hide();
					bubbles[i].Stop();
				}
			}
			// Lava's height field is stepped at an eighth of real time; water's at full delta.
			if (state == State.Lava)
			{
				LiquidLayer.UpdateSurfaceDynamics(delta * 0.125f);
			}
			else
			{
				LiquidLayer.UpdateSurfaceDynamics(delta);
			}
			// Each layer is raised 5 units per index and offset 0.01 in Z per index.
			for (int i = 0; i < lavaLayer.Length; ++i)
			{
				lavaLayer[i].Update(delta, basePos + new Vector2(0, -i * 5), renderable.Size.X, i * 0.01f);
			}
			base.Update(delta);
		}
		public override void Shutdown()
		{
			backglow.Hide();
			for (int i = 0; i < bubbles.Length; ++i)
			{
				bubbles[i].Dispose();
			}
			for (int i = 0; i < lavaLayer.Length; ++i)
			{
				lavaLayer[i].Shutdown();
			}
			base.Shutdown();
		}

		public override void DoCollision(GameObj obj)
		{
			// Commanders below the surface line (larger Y) get an upward shot velocity of 250 on
			// each frame of contact. In lava they also lose 20 life per second through lastDelta.
			if (obj.IsType(CannonObjType.Commander))
			{
				if (Position.Y < obj.Position.Y)
				{
					Vector2 shotDir = new Vector2(0, -1);
					shotDir.Normalize();
					(obj as AirCommander).shotVel = shotDir;
					(obj as AirCommander).shotVel *= 250;
					if (state == State.Lava)
					{
						(obj as AirCommander).Life -= 20 * lastDelta;
					}
				}
			}
			base.DoCollision(obj);
		}
		
		public override void OnFirstCollision(GameObj obj)
		{
			// Units, structures, shots and commanders all trigger a splash on first contact;
			// physics objects are only deleted.
			bool enableParticleRender = false;
			if (obj.IsType(CannonObjType.Unit))
			{
				(obj as Unit).life = 0;
				enableParticleRender = true;
			}
			if (obj.IsType(CannonObjType.Structure))
			{
				(obj as Structure).Life = -1;
				enableParticleRender = true;
			}
			if (obj.IsType(CannonObjType.PhysicsObj))
			{
				obj.Delete = true;
			}
			// Shots that aren't inverse shots or LavaShot are deleted in water and exploded in
			// lava. A LavaShot is left alone but still splashes.
			if (obj.IsType(CannonObjType.Shot) && !obj.IsType(CannonObjType.InverseShot))
			{
				if (!(obj is LavaShot))
				{
					if (state == State.Water)
					{
						obj.Delete = true;
					}
					else
					{
						(obj as Shot).Explode();
					}
				}
				enableParticleRender = true;
			}
			if (obj.IsType(CannonObjType.Commander))
			{
				enableParticleRender = true;
			}
			if (enableParticleRender)
			{
				// Maps the object's x to a height-field cell. With a width of 2048 and 50 cells,
				// each cell is 40.96 wide, so a centre 500 units right of the surface origin hits
				// cell 12.
				float cellDistance = renderable.Size.X / LiquidLayer.Length;
				if (state == State.Lava)
				{
					SoundMgr.PlaySound("Sound/lavaSplash", 0.5f, Game1.RandMinMax(-1, -0.5f), 0);
				}
				else
				{
					// Water adds a one-off splash effect that is released to run on its own. Both
					// states play the same sound, at different pitch ranges.
					GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/splash.txt", Game1.content);
					effect.Position = obj.Position;
					effect.Z = Terrain.BaseZ + 0.001f;
					effect.Show();
					effect.Start();
					effect.Release();
					// ya ya... it's lava sound...
					SoundMgr.PlaySound("Sound/lavaSplash", 0.5f, Game1.RandMinMax(-0.25f, 0.25f), 0);
				}
				LiquidLayer.surfaceDynamics.ApplyForce((int)((obj.Center.X - Position.X) / cellDistance), 20);
			}
			base.OnFirstCollision(obj);
		}
		/// <summary>
		/// One-dimensional spring field. Each cell's height pulls its own flow toward zero and
		/// pushes 0.5 × 0.9999 of itself into each neighbour's flow.
		/// </summary>
		class SurfaceDynamics
		{
			int width;
			public float[] heights;
			float[] flows;
			
			public SurfaceDynamics(int w)
			{
				width = w;
				heights = new float[width];
				for (int i = 0; i < width; ++i)
				{
					heights[i] = 0;
				}
				flows = new float[width];
				for (int i = 0; i < width; ++i)
				{
					flows[i] = 0;
				}
			}

			/// <summary>
			/// All flows are accumulated from unchanged heights first and integrated with delta
			/// afterwards, so cell order within a step doesn't change the result.
			/// </summary>
			public void Update(float delta)
			{
				for (int i = 0; i < width; i += 1)
				{
					float f = -heights[i];
					flows[i] += f;
					f *= -0.5f;
					f *= 0.9999f;
					if (i + 1 < width)
					{
						flows[i + 1] += f;
					}
					if (i - 1 >= 0)
					{
						flows[i - 1] += f;
					}
				}
				float dh = 0;
				for (int i = 0; i < width; i += 1)
				{
					heights[i] += flows[i] * delta;
					// Heights below zero are clamped to zero after integration.
					if (heights[i] < 0f)
					{
						heights[i] = 0f;
						dh += -heights[i];
					}
				}
				for (int i = 0; i < width; i += 1)
				{
					heights[i] += dh;
				}
			}

			/// <summary>
			/// Applies a fixed 9-cell impulse centred on x. With force 20: cell x gets -20, ±1 get
			/// +10, ±2 get +5, ±3 get -2.5 and ±4 get -5. A cell within 4 of either end is ignored,
			/// so splashes there cause no ripple.
			/// </summary>
			public void ApplyForce(int x, float force)
			{
				if (x - 4 >= 0 && x + 4 < width)
				{
					heights[x] -= force;
					heights[x + 1] += force * 0.50f;
					heights[x - 1] += force * 0.50f;
					heights[x + 2] += force * 0.25f;
					heights[x - 2] += force * 0.25f;
					heights[x + 3] -= force * 0.125f;
					heights[x - 3] -= force * 0.125f;
					heights[x + 4] -= force * 0.25f;
					heights[x - 4] -= force * 0.25f;
				}
			}
		}


		/// <summary>
		/// A strip of Length sprites stretched between consecutive height-field nodes. Length and
		/// surfaceDynamics are static, so every layer shares them.
		/// </summary>
		private class LiquidLayer
		{
			public static int Length = 10;
			public static SurfaceDynamics surfaceDynamics;
			ContentManager content;
			Sprite[] lava;
			/// <summary>
			/// Creates the shared height field on the first call only, so Length must already be
			/// set.
			/// </summary>
			public void Init(string texture)
			{
				content = Game1.content;
				if (surfaceDynamics == null)
				{
					surfaceDynamics = new SurfaceDynamics(Length);
				}
				lava = new Sprite[Length];
				for (int i = 0; i < lava.Length; ++i)
				{
					lava[i] = new Sprite(texture);
					lava[i].Show();
				}
			}
			float totalTime = 0;
			public static void UpdateSurfaceDynamics(float delta)
			{
				if (surfaceDynamics != null)
				{
					surfaceDynamics.Update(delta);
				}
			}
			public Color color;
			public float widthMod = 1;
			public float height;
			public float surfaceDynamicFactor;

			/// <summary>
			/// Node i sits at i × totalWidth / Length horizontally, where widthMod cancels out; for
			/// 2048 and 50 that is 40.96 apart. Its y is the height field × surfaceDynamicFactor
			/// plus a 5-unit sine of time with phase i × 0.5. Each of the first Length-1 sprites
			/// spans nodes i and i+1 and is rotated to that segment. Its length is stretched by
			/// 1/widthMod × 1.1, e.g. 1.47× for widthMod 0.75. The last sprite is hidden.
			/// </summary>
			public void Update(float delta, Vector2 basePos, float totalWidth, float zMod)
			{
				totalTime += delta;

				float cellWidth = 1.0f / LiquidLayer.Length;
				float width = totalWidth * cellWidth * (1 / widthMod);
				for (int i = 0; i < lava.Length - 1; i++)
				{
					lava[i].Origin = new Vector2(0, 0.5f);
					float offset1 = (float)(Math.Sin((double)(totalTime + i * 0.5f))) * 5;
					float offset2 = (float)(Math.Sin((double)(totalTime + (i + 1) * 0.5f))) * 5;
					Vector2 v1 = basePos + new Vector2(i * width * widthMod, surfaceDynamics.heights[i] * surfaceDynamicFactor + offset1);
					Vector2 v2 = basePos + new Vector2((i + 1) * width * widthMod, surfaceDynamics.heights[i + 1] * surfaceDynamicFactor + offset2);
					DebugDraw.DrawLine(v1, v2, Color.Green);
					lava[i].Size = new Vector2(Vector2.Distance(v1, v2) * (1 / widthMod) * 1.1f, height);
					// Offsets the strip down by half its height from node i.
					lava[i].Position = v1 + new Vector2(0, height * 0.5f);
					// Z rises with segment index and layer offset, so segments and layers stack in
					// a fixed order.
					lava[i].Z = Terrain.BaseZ + 0.1f + (i * 0.001f) + zMod;
					lava[i].BlendMode = BlendMode.Additive;
					lava[i].Color = color;
					Vector2 dirVec = v2 - v1;
					lava[i].Rotation = (float)Math.Atan2(dirVec.Y, dirVec.X);
				}
				lava[lava.Length - 1].Hide();
			}
			/// <summary>
			/// Only hides sprites; the static height field stays in place for later surfaces.
			/// </summary>
			public void Shutdown()
			{
				for (int i = 0; i < lava.Length; ++i)
				{
					lava[i].Hide();
				}
			}
		}
	}
}
