/*
 * Prince repairs the player's own damaged structures. When its commander stands still and the
 * two-second cooldown has passed, Update picks a nearby damaged structure, sends a heal-trail
 * effect gliding to it, and adds life on arrival. The trail is one effect owned by the character
 * and disposed in Shutdown, while each repair spawns a one-off puff.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
	class Prince : Character
	{
		GEffect healTrail;
		ClockUI clock;

		Vector2 targetPos;
		float healTime = 2.0f;
		float healTimer;

		Structure toHeal = null;

		public Prince()
		{
			healTrail = GEffect.LoadEffectFromFile("Content/Effects/healtrail.txt", Game1.content);
			healTimer = healTime;
		}

		public override Airship GetAirship(int pID)
		{
			return new PrinceAirship(pID);
		}

		public override void Update(Player player, float delta)
		{
			float leastBroken = float.MaxValue;
			float leastBrokenLife = float.MaxValue;

			if (player.commander == null)
				return;

			healTimer += delta;

			// The scan runs only after the cooldown and while the commander's last move direction
			// is zero.
			if (healTimer > healTime && player.commander != null && player.commander.lastMoveDir.Length() <= 0)
			{
				for (int i = 0; i < player.Structures.Count; i++)
				{
					Structure st = player.Structures[i] as Structure;

					if (st.key == Structure.Key.Outpost)
						continue;

					float lifePercentage = st.Life / st.MaxLife;

					// A later candidate must be both more damaged and closer than the current
					// pick, and within 2.5 build widths. The result can therefore depend on list
					// order. Outposts, unfinished structures and those at 99% life or more are
					// skipped.
					if (lifePercentage < leastBrokenLife && lifePercentage < 0.99f && st.FullyBuilt)
					{
						float dist = Vector2.Distance(st.Renderable.Center, player.commander.Renderable.Center);
						if (dist < leastBroken)
						{
							if (dist < ContourUI.buildWidth * 2.5f)
							{
								leastBrokenLife = lifePercentage;
								toHeal = st;
								leastBroken = dist;
							}
						}
					}
				}
			}

			healTrail.Z = player.commander.Renderable.Z + 0.01f;
			healTrail.Start();

			// Starting a trip resets the cooldown. toHeal stays set across frames until the trail
			// arrives.
			if (toHeal != null && healTimer > healTime)
			{
				healTimer = 0;
				targetPos = toHeal.Renderable.Center;
				SoundMgr.PlaySound("Sound/repair");
			}
			
			if (toHeal != null)
			{
				// Lerp by delta*3 moves the trail a share of the remaining gap each frame, about
				// 5% at 60 fps, until it is within 20 units.
				if (Vector2.DistanceSquared(healTrail.Position, targetPos) > 20 * 20)
				{
					healTrail.Position = Vector2.Lerp(healTrail.Position, targetPos, delta * 3);
					healTrail.Show();
				}
				else
				{
					// Each arrival adds a flat 0.5 life, then parks the trail just below the
					// commander's center.
					toHeal.Life += 0.5f;
					GEffect ge = GEffect.LoadEffectFromFile("Content/Effects/repairpuff.txt", Game1.content);
					ge.Position = toHeal.Position;
					ge.Z = toHeal.Renderable.Z + 0.1f;
					ge.Scale = new Vector2(2.5f);
					ge.Start();
					ge.Show();
					ge.Release();

					toHeal = null;
					healTrail.Hide();
                    healTrail.Position = player.commander.Renderable.Center + player.commander.Renderable.Size * new Vector2(0, 0.5f);
				}
			}
			else if (healTimer > healTime)
			{
				healTrail.Position = (player.commander.Renderable.Center + player.commander.Renderable.Size * new Vector2(0, 0.5f));
			}

			DebugDraw.DrawCircle(healTrail.Position, 5, Color.Green);

			base.Update(player, delta);
		}

		public override void Shutdown()
		{
			healTrail.Dispose();

			base.Shutdown();
		}
	}
}
