/*
 * Gives the King a full-circle shield that follows its commander. Update creates and registers the
 * shield on first use or after deletion, and Shutdown flags it for deletion.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
	class King : Character
	{
		Shield shield = null;


		float shieldRingTimer = 0.0f;

		public override Airship GetAirship(int pID)
		{
			return new KingAirship(pID);
		}
		public override void Update(Player player, float delta)
		{
			if (player.commander == null)
				return;
			if (shield == null || shield.Delete == true)
			{
				shieldRingTimer = 1;
				shield = new Shield(player.ID);
                shield.UpdateAngleSpread(MoreMath.PI * 2, 1);
				shield.SetPlayerID(player.ID);
				shield.radius = ContourUI.buildWidth * 1.25f;
				shield.Position = player.commander.Position;
				GOUpdater.Add(shield);
			}

			if (!shield.IsActive())
			{
				shieldRingTimer -= delta;
			}

			// The timer only drains while the shield is inactive. After creation the first restart
			// comes after 1 second of inactivity, and later restarts after 15 seconds.
			if (shieldRingTimer < 0 && !shield.IsActive())
			{
				shieldRingTimer = 15.0f;
				shield.Restart();
			}

			shield.Position = player.commander.Position;

			base.Update(player, delta);
		}

		public override void Shutdown()
		{
			if (shield != null)
				shield.Delete = true;
			shield = null;

			base.Shutdown();
		}
	}
}
