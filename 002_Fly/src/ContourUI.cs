/*
 * Computes and draws glowing placement markers for a player's next structure. UpdatePositions
 * fills two lists. Ground spots come from scanning rows across the player's terrain bounds and
 * casting down to the surface, and floating spots come from a grid over the whole world bounds.
 * Update uses the floating list for floating structure keys and the ground list otherwise,
 * positions pooled sprites on those spots, marks spots in the opponent's territory with an X, and
 * swells the spot near the build position. FlashSpots adds a scale burst that decays in Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	class ContourUI
	{
		Sprite[] spots;
		public static float buildWidth = 85;
		float contourMarkerWidth = 10;

		Player player;
		bool visible;

		Vector2[] buildingSpots;
		int buildingSpotCount;

		Vector2[] outpostSpots;
		int outpostSpotCount;

		int currMarker;

		public ContourUI(ContentManager content, Player p)
		{
			player = p;

			spots = new Sprite[512];
			for (int j = 0; j < spots.Length; j++)
			{
				spots[j] = new Sprite("Effects/graphics/building_slot/placement_glow", Game1.content);
			}
			buildingSpots = new Vector2[spots.Length];
			outpostSpots = new Vector2[spots.Length];
		}

		public bool Visible
		{
			set { visible = value; }
			get { return visible; }
		}

		public Vector2 GetOutpostSpot(int i)
		{
			return outpostSpots[i];
		}

		public int GetNumOutpostSpots()
		{
			return outpostSpotCount;
		}

		public Vector2 GetBuildingSpot(int i)
		{
			return buildingSpots[i];
		}

		public int GetNumBuildingSpots()
		{
			return buildingSpotCount;
		}

		void PlaceMarkers(Vector2 start, Vector2 end, float ty)
		{
			//First we must move over to the first at position.
			Vector2 curr = start;
			// Whichever way the rounding went, the half-width step moves X back toward start. With
			// buildWidth 85, a start of 130 rounded to 170 becomes 127.5.
			curr.X = MoreMath.RoundToNearest(start.X, buildWidth);
			if (curr.X > start.X)
				curr.X -= buildWidth * 0.5f;
			else
				curr.X += buildWidth * 0.5f;

			// There is one step per buildWidth of span, so a span of 850 gives 10 candidate
			// columns.
			for (int j = 0; j < (end.X - start.X) / buildWidth; j++)
			{
				Vector2 newPos;
				// Only columns whose point is not inside terrain are cast downward, up to 512
				// units, to find the ground. A hit is kept only if the selected slot could be
				// built there.
				if (!Terrain.PointHit(curr))
				{
					if (Terrain.LinearCastAccurate(curr, curr + new Vector2(0, 512), out newPos))
					{
						if (player.IsOpenBuildPosition(newPos, player.slotToFire))
						{
							buildingSpots[buildingSpotCount] = newPos;
							buildingSpotCount++;
						}
					}
				}
				curr += new Vector2(buildWidth, 0);
			}
		}

		public void UpdatePositions()
		{
			buildingSpotCount = 0;

			float height = 100;
			// Rows are 100 apart and the count truncates: a TY range of 350 gives rows at minTY,
			// minTY + 100 and minTY + 200.
			int numMarkersVert = (int)((player.maxTY - player.minTY) / height);
			for (int i = 0; i < numMarkersVert; i++)
			{
				//i is what marker we're working on atm. its a separate spread.
				float ty = player.minTY + i * height;
				PlaceMarkers(new Vector2(player.minTX, ty), new Vector2(player.maxTX, ty), height);
			}

			outpostSpotCount = 0;
			BoundingBox bg = WorldManager.world.BBox;
			// Column and row counts of the outpost grid after an inset of buildWidth on each side.
			// For a world 1700 wide, (1700 - 170) / 85 gives 18 columns.
			float width = (bg.Max.X - bg.Min.X - buildWidth * 2) / buildWidth;
			float height2 = (bg.Max.Y - bg.Min.Y - buildWidth * 2) / buildWidth;
			Vector2 curr = new Vector2(bg.Min.X, bg.Min.Y) + new Vector2(buildWidth);
			curr.X = MoreMath.RoundToNearest(curr.X, buildWidth);
			curr.Y = MoreMath.RoundToNearest(curr.Y, buildWidth);
			float startY = curr.Y;
			curr.X += buildWidth * 0.5f;
			for (int x = 0; x < width; x++)
			{
				for (int y = 0; y < height2; y++)
				{
					// A cell counts if either an Outpost or a ReloadBalloon could be placed there.
					if (player.IsOpenBuildPosition(curr, player.FindSlotByKey(Structure.Key.Outpost)) || player.IsOpenBuildPosition(curr, player.FindSlotByKey(Structure.Key.ReloadBalloon)))
					{
						outpostSpots[outpostSpotCount++] = curr;
					}
					curr.Y += buildWidth;
				}
				curr.X += buildWidth;
				// Resets Y to the snapped start row, so every column begins at the same height.
				curr.Y = startY;
			}
		}
		
		float totalTime;
		float mod;
		public void Update(float delta)
		{
			totalTime += delta;
			mod = MoreMath.Lerp(mod, 0, delta * 15);
			// Markers show only while the UI is visible and a slot other than MineCamp is
			// selected. Otherwise every pooled sprite is hidden with zero scale.
			if (visible && player.slotToFire != null && player.slotToFire.key != Structure.Key.MineCamp)
			{
				bool floating = Structure.IsFloating(player.slotToFire.key);

				int count = buildingSpotCount;
				if (floating)
					count = outpostSpotCount;

				for (int i = 0; i < count; i++)
				{
					spots[i].Show();
					if (!player.IsInTerritory(spots[i].Position, 15))
						spots[i].Hide();
					// (ID + 1) % 2 picks the opponent: 0 maps to 1 and 1 maps to 0.
					bool hitOtherPlayer = Structure.PlayerMap[(player.ID + 1) % 2].IsInTerritory(spots[i].Position, 15);

					if (!floating)
					{
						spots[i].Origin = new Vector2(0.5f, 0.85f);
						spots[i].Position = buildingSpots[i];
						spots[i].SetTexture("Effects/graphics/building_slot/placement_glow");
					}
					else
					{
						spots[i].Origin = new Vector2(0.5f, 0.5f);
						spots[i].Position = outpostSpots[i];
						spots[i].SetTexture("Buildings/Outpost/placement");
						// Outposts also hide spots that pass IsInTerritory with a margin of -80.
						if (player.slotToFire != null && player.slotToFire.key == Structure.Key.Outpost)
							if (player.IsInTerritory(spots[i].Position, -80))
								spots[i].Hide();
					}

					if (hitOtherPlayer)
						spots[i].SetTexture("UI/Global/xmark");

					spots[i].BlendMode = BlendMode.Additive;

					if (!hitOtherPlayer)
					{
						// A spot counts as idle when it is farther than 0.65 * 85 = 55.25 from
						// buildPos, or when buildPos is more than slotDropHeight above or below
						// the commander.
						if (Vector2.Distance(player.buildPos, spots[i].Position) > buildWidth * 0.65f || Math.Abs(player.buildPos.Y - player.commander.Position.Y) > Player.slotDropHeight) //when not in use
						{
							spots[i].Scale = Vector2.Lerp(spots[i].Scale, new Vector2(1 + (float)(Math.Sin(totalTime * 15) * 0.2f)), delta * 5);
							spots[i].Color = Color.Lerp(spots[i].Color, Color.White, delta * 15);
							spots[i].Z = Terrain.BaseZ + 0.001f;
						}
						else //when about to be used
						{
							// The targeted spot grows to about twice its size, tints green and
							// drops 0.2 below the terrain base depth.
							spots[i].Scale = Vector2.Lerp(spots[i].Scale, new Vector2(2 + (float)(Math.Sin(totalTime * 15) * 0.2f)), delta * 10);
							spots[i].Color = Color.Lerp(spots[i].Color, new Color(50, 255, 50, 255), delta * 15);
							spots[i].Z = Terrain.BaseZ - 0.2f;
						}
						// This is added after the lerp, so the 0.5 from FlashSpots enlarges each
						// spot outside enemy territory until mod decays.
						spots[i].Scale += new Vector2(mod);
					}
					else
					{
						spots[i].Scale = Vector2.Lerp(spots[i].Scale, new Vector2(0.9f + (float)(Math.Sin(totalTime * 15) * 0.05f)), delta * 10);
						spots[i].Color = Color.Lerp(spots[i].Color, new Color(255, 255, 255, 255), delta * 15);
						spots[i].Z = Terrain.BaseZ + 0.001f;
					}
				}
			}
			else
			{
				for (int i = 0; i < spots.Length; i++)
				{
					spots[i].Scale = Vector2.Zero;
					spots[i].Hide();
				}
			}

		}

		internal void Shutdown()
		{
			for (int i = 0; i < spots.Length; i++)
			{
				spots[i].Scale = Vector2.Zero;
				spots[i].Hide();
			}
		}

		internal void FlashSpots()
		{
			mod = 0.5f;
		}
	}
}
