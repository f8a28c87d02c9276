/*
 * Draws a player-coloured circle that grows at 60 × GrowRate units per second until it reaches
 * FinalRadius, with a short pulse added by Flash. Reaching full size for the first time, and
 * Shutdown, both refresh contour UI positions for players 0 and 1 when they exist. Unowned
 * territory is invisible unless FlashWith names a player, in which case it blinks in that player's
 * colour.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
	class Territory : GameObj
	{
		public override bool IsType(int type)
		{
			if (type == CannonObjType.Territory) return true;
			return base.IsType(type);
		}
		public int PlayerID = -1;
		int flashWithPlayer = -1;
		
		float _finalRadius = 200;

		public float GrowRate = 1.0f;
		public float radius = 0;
		float sndTimer = 0;
		float totalTime = 0;

		public Territory()
		{
			renderable = new Sprite("largecircle");
			renderable.Size = Vector2.Zero;
			renderable.Show();
		}

		bool updatedOnFirstGrow = false;
		/// <summary>
		/// Pulse offset added by the Radius getter. Flash sets it to 10, and Update eases it back
		/// toward 0 by delta × 10 of the gap per frame.
		/// </summary>
		float modR = 0;
		public float Radius
		{
			get
			{
				return radius + modR;
			}
			set
			{
				radius = value;
			}
		}
		public override void Shutdown()
		{
			for (int i = 0; i < 2; ++i)
			{
				Player player;
				if (Structure.PlayerMap.TryGetValue(i, out player))
				{
					player.contourUI.UpdatePositions();
				}
			}
			base.Shutdown();
		}
		public override void Update(float delta)
		{
			totalTime += delta;
			sndTimer += delta;
			if (Radius >= FinalRadius)
			{
				Radius = FinalRadius;
				if (updatedOnFirstGrow == false)
				{
					for (int i = 0; i < 2; ++i)
					{
						Player player;
						if (Structure.PlayerMap.TryGetValue(i, out player))
						{
							player.contourUI.UpdatePositions();
						}
					}

					updatedOnFirstGrow = true;
				}
			}
			else
			{
				// While the circle grows, a sound plays every 0.125 s and rises with progress. At
				// radius 100 of 200, volume is 0.3 + 0.5 × 0.25 = 0.425 and pitch is 0.5.
				if (sndTimer > 0.125f)
				{
					if (FinalRadius > 0 && radius > 0)
					{
						SoundMgr.PlaySound("Sound/territorygain", MoreMath.Clamp(0.3f + (Radius / FinalRadius * 0.25f), 0, 1), MoreMath.Clamp(Radius / FinalRadius, 0, 1), 0);
					}
					sndTimer = 0;
				}
			}
			renderable.Z = Terrain.BaseZ - 0.101f;
			// Size reads the getter, so the drawn diameter is 2 × radius + 3 × modR.
			renderable.Size = new Vector2(Radius * 2 + modR, Radius * 2 + modR);
			// Growth also goes through the getter, so modR is added into radius too. The clamp at
			// the top of the next Update caps it at FinalRadius.
			Radius += delta * 60.0f * GrowRate;

			modR = MoreMath.Lerp(modR, 0, delta * 10);

			if (PlayerID == -1)
			{
				renderable.Color = new Color(0, 0, 0, 0);
			}
			else
			{
				if (Structure.PlayerMap.ContainsKey(PlayerID))
				{
					renderable.Color = Structure.PlayerMap[PlayerID].Color;
				}
				else
				{
					// An owner missing from PlayerMap turns the territory back to unowned.
					PlayerID = -1;
				}
				renderable.Alpha = 50;
			}

			// The blink alpha swings between 0 and 75 following (1 + sin(10t)) / 2, one cycle
			// about every 0.63 s.
			if (flashWithPlayer != -1 && PlayerID == -1)
			{
				Player flashPlayer;
				if (Structure.PlayerMap.TryGetValue(flashWithPlayer, out flashPlayer))
				{
					Color transColor = Color.Lerp(new Color(0, 0, 0, 0),
						new Color((int)flashPlayer.Color.R, flashPlayer.Color.G, flashPlayer.Color.B, 75), (float)(1 + Math.Sin(totalTime * 10)) / 2);
					renderable.Color = transColor;
				}
			}
			base.Update(delta);
		}
		public int FlashWith
		{
			get
			{
				return flashWithPlayer;
			}
			set
			{
				flashWithPlayer = value;
			}
		}
		internal void Flash()
		{
			modR = 10;
		}

		#region Properties

		public float FinalRadius
		{
			get { return _finalRadius; }
			set { _finalRadius = value; }
		}
		#endregion
	}
}
