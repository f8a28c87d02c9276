/*
 * Minionette supplies its own airship type and otherwise keeps base behavior.
 */
namespace Fly
{
	class Minionette : Character
	{
		public override Airship GetAirship(int pID)
		{
			return new MinionetteAirship(pID);
		}
		public override void Update(Player player, float delta)
		{
			base.Update(player, delta);
		}
	}
}
