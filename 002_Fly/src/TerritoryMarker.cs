/*
 * Outpost structure with a territory. It takes a blue texture for player 0 and red otherwise, and
 * calls Build with float.MaxValue on its first update. When the owner's commander has the
 * AirConstruction buff, it stamps a platform into the terrain under itself. Each Update sets scale
 * to 0.7, bobs the sprite, keeps it behind the terrain, syncs the territory radius and hides the
 * foundation.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
	class TerritoryMarker : Structure
	{
		/// <summary>
		/// Static and shared by every marker. It is copied into each marker's territory every
		/// Update, so changing it resizes all of them.
		/// </summary>
		public static float FinalRadius = 200;
		public override bool IsType(int type)
		{
			if (type == CannonObjType.TerritoryMarker) return true;
			return base.IsType(type);
		}
		public TerritoryMarker(Slot defSlot)
			: base(defSlot)
		{
			renderable = new Sprite("Buildings/Outpost/outpost_red");
			renderable.Show();
			destroyOnOverlap = false;
			DoGravity = false;
			BBox = renderable.BoundingBox;
			Selectable = false;
		}
		public override void SetPlayerID(int p)
		{
			if (p == 0)
			{
				(renderable as Sprite).SetTexture("Buildings/Outpost/outpost_blue");
			}
			else
			{
				(renderable as Sprite).SetTexture("Buildings/Outpost/outpost_red");
			}
			base.SetPlayerID(p);
		}
		public override void OnFirstUpdate()
		{
			// Restores the position from before base.OnFirstUpdate, so that call leaves the marker
			// where it was.
			Vector2 origPos = Position;
			base.OnFirstUpdate();
			Position = origPos;

			Build(float.MaxValue);
			if (GetPlayer() != null)
			{
				if (GetPlayer().commander != null)
				{
					if (GetPlayer().commander.buffs.IsBuffActive(Buff.Type.AirConstruction))
					{
						Terrain.StampTerrain("Buildings/Outpost/platform", renderable.Center, 0, new Vector2(0.5f));
					}
				}
			}
		}
		public override void Update(float delta)
		{
			// Reset every frame, before base.Update runs.
			finalScale = new Vector2(0.7f, 0.7f);
			base.Update(delta);
			// Adds a sine offset of at most 0.15 to the sprite's y each frame, after base.Update.
			Renderable.Position += new Vector2(0, (float)Math.Sin((double)(totalTime * 5)) * 0.15f);
			Renderable.Z = Terrain.BaseZ - 0.2f;

			territory.FinalRadius = FinalRadius;
			foundation.Hide();
		}
		public override void Shutdown()
		{
			base.Shutdown();
		}
	}
}
