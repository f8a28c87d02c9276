/*
 * Minion supplies its airship and requests a 0.25 TerrainDamageModifier buff, owned by Minion, on
 * its commander every frame.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
	class Minion : Character
	{
		public override Airship GetAirship(int pID)
		{
			return new MinionAirship(pID);
		}
		public override void Update(Player player, float delta)
		{
			if (player.commander == null)
				return;
			(player.commander as AirCommander).buffs.TryAddBuff(0.25f, Buff.Type.TerrainDamageModifier, Buff.Owner.Minion, -1);
			base.Update(player, delta);
		}
	}
}
