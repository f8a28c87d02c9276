/*
 * A player structure that launches a bomber balloon of its own level and owner whenever its active
 * slot is triggered, placing it just above the pad. Its texture follows the owning player, red for
 * player 0 and blue for player 1. It answers the BomberPad type query and defers to the base
 * structure for all other types.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    internal class BomberPad : Structure
    {
        Shot target;
        public override bool IsType(int type)
        {
            if (type == CannonObjType.BomberPad)
            {
                return true;
            }
            return base.IsType(type);
        }

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            Sprite s = renderable as Sprite;
            if (p == 0)
            {
                s.SetTexture("Buildings/Bomber/landingpad_red");
            }
            if (p == 1)
            {
                s.SetTexture("Buildings/Bomber/landingpad_blue");
            }
        }
        System.Collections.Generic.List<GameObj> shots = new System.Collections.Generic.List<GameObj>(20);

        float scanDir = 1;
        float range = 350;
        float turboTime;
        public BomberPad(Slot definitionSlot)
            : base(definitionSlot)
        {
            renderable = new Sprite();
            Sprite s = renderable as Sprite;
            s.Origin = new Vector2(.5f, .85f);
            s.Show();
            renderable.Scale = new Vector2(1.25f);
            BBox = renderable.BoundingBox;
            // The launch slot is found by name on the player returned by GetPlayer, so that lookup
            // runs during construction.
            slot = GetPlayer().FindSlotByName("Launch Bomber");
        }

        public override bool TryActivateActiveSlot()
        {
            Bomber s = new Bomber(playerID, level);
            // Places the bomber one and a quarter of its own height above the pad's center so it
            // starts clear of the pad. Activation always reports success.
            s.Position = renderable.Center + new Vector2(0, -s.Renderable.Size.Y * 1.25f);
            GOUpdater.Add(s);
            return true;
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
