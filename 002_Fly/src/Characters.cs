/*
 * A Character takes its def from a lookup by name and lowers a countdown on each Update;
 * subclasses provide the airship and per-frame effects. Princess gives each of the player's
 * structures a permanent -0.1 Cooldown buff under the Princess owner.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class Character
    {
        public CharacterDef def;
        protected float countdown = 0;

        public void Init(String name)
        {
            def = CharacterDef.FindDefFor(name);
        }

        public virtual void Update(Player player,  float delta)
        {
            countdown -= delta;
        }

        public virtual void Shutdown()
        {

        }

        public virtual Airship GetAirship(int pID)
        {
            return null;
        }
    }

    class Princess : Character
    {
        public override Airship GetAirship(int pID)
        {
            return new PrincessAirship(pID);
        }

        public override void Update(Player player, float delta)
        {
            for (int i = 0; i < player.Structures.Count; i++)
            {
                (player.Structures[i] as Structure).buffs.TryAddBuff( -0.1f, Buff.Type.Cooldown, Buff.Owner.Princess, -1, null);
            }
            
            base.Update(player, delta);
        }
    }
}
