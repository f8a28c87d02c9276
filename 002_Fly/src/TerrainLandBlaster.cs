/*
 * Central routine for carving terrain. It scales both radii by the owner's terrain-damage buff,
 * then blasts grass and land. It spawns debris in proportion to the amount Terrain.BlastLand
 * reports and records owned blasts. Finally it refreshes every player's contour UI and every gold
 * deposit's hit regions, and returns the reported amount.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	public static class TerrainLandBlaster
	{

		public class Destruction
		{
			public float radius;
			public Vector2 pos;
			public int owner;

			public Destruction(Vector2 p, float r, int o)
			{
				pos = p;
				owner = o;
				radius = r;
			}
		}
        
		/// <summary>
		/// Convenience overload that always spawns debris.
		/// </summary>
		public static int AddDestruction(Vector2 position, float radius, float blackRadius, int owner)
		{
			return AddDestruction(position, radius, blackRadius, owner, true);
		}

		public static int AddDestruction(Vector2 position, float radius, float blackRadius, int owner, bool doDebris)
		{
            Player player = Structure.GetPlayer(owner);
            if (player != null && player.commander != null)
            {
                Buff.Type t = Buff.Type.TerrainDamageModifier;
                // The modifier is 1 plus the summed buff. A 0.2 buff scales the radius by 1.2 and
                // the black radius by 1.5.
                float modifier = 1 + (player.commander as AirCommander).buffs.GetTotalBuff(t);
                radius *= modifier;
                blackRadius *= modifier * 1.25f;
            }

			Grass.Blast(position, blackRadius);
			int num = Terrain.BlastLand(position, radius, blackRadius);

			if (num > 0)
			{
				if (doDebris)
				{
					Vector2 start = position - new Vector2(radius * 0.8f);
					Vector2 end = position + new Vector2(radius * 0.8f);
					// One debris piece is spawned per 100 units blasted. num / 300 is integer
					// division clamped to 12..30, so num 450 gives sizes of 8 to 20.
					for (int i = 0; i < num / 100; i++)
					{
						float size = ((float)Game1.Rand.NextDouble() * MoreMath.Clamp(num / 300, 12, 30) + 8);
						Vector2 vel = new Vector2((float)Game1.Rand.NextDouble() - 0.5f, (float)Game1.Rand.NextDouble() - 0.5f);
						// The (50 - size) factor makes smaller pieces fly faster.
						vel *= (50 - size) * Game1.RandMinMax(10, 25);
						byte c = (byte)(Game1.RandMinMax(0, 1) * 50);
						DebrisManager.AddDebris(new Vector2(Game1.RandMinMax(start.X, end.X), Game1.RandMinMax(start.Y, end.Y)), vel, size, new Color((int)c, c, c, 255));
					}
				}
			}

			// An owner of -1 marks blasts that are not recorded.
			if (owner != -1)
			{
				BattleRecorder.AddLandBlasted(position, radius, owner);
			}

            // Players are looked up by keys 0 to Count-1, and any key missing from the map is
            // skipped.
            for (int i = 0; i < Structure.PlayerMap.Count; i++)
            {
                Player p;
                if (Structure.PlayerMap.TryGetValue (i, out p))
			        p.contourUI.UpdatePositions();
            }
            List<GameObj> deposits = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);
            for (int i = 0; i < deposits.Count; i++)
            {
                (deposits[i] as GoldDeposit).UpdateHitRegions(position, radius);
            }


			return num;
		}


	}
}
