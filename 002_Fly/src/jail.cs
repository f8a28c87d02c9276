/*
 * A cage that holds one unit, identified by PrisonerID, in place. Each update it turns off that
 * unit's movement, pins it to the cage center and puts it just below the cage's Z. A separate back
 * sprite is kept in step with the front sprite. The cage accepts damage only from owner -1, which
 * its own update deals when terrain lies within ten units below it. On shutdown it gives the
 * prisoner its movement back and hides the back sprite.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fly
{
    class Jail : Structure
    {
        Sprite back;
        public int prisonerID;
        public Jail(Slot defSlot)
            : base(defSlot)
        {
            renderable = new Sprite();
            (renderable as Sprite).SetTexture("MiscArt/cage/cage_front");
            renderable.Show();

            back = new Sprite("MiscArt/cage/cage_back");
            back.Show();

        }

        public override void SetProperties(Dictionary<string, string> props)
        {
            
            string val;
            if (props.TryGetValue("PrisonerID", out val))
            {
                // Int32.Parse throws if the stored value is not an integer.
                prisonerID = Int32.Parse(val);
            }

            base.SetProperties(props);
            (renderable as Sprite).SetTexture("MiscArt/cage/cage_front");
            BBox = new BoundingBox(new Vector3(0), new Vector3(0));

        }

        public override void GatherProperties(ref Dictionary<string, string> props)
        {
            props.Add("PrisonerID", prisonerID.ToString());
            base.GatherProperties(ref props);
        }

        public override void OnFirstUpdate()
        {
            // The position is saved and restored around the base first update, so whatever the
            // base does, the cage stays where it was placed.
            Vector2 pos = Position;
            base.OnFirstUpdate();
            Position = pos;
            renderable.Scale = new Vector2(1);
        }

        public override void Update(float delta)
        {
            base.Update(delta);
            // Scales are set every frame after the base update: 0.55 for the back and 0.5 for the
            // front. The back is placed 1% of the front's height lower, with a slightly lower Z
            // and the front's origin.
            finalScale = new Vector2(.55f);
            renderable.Scale = new Vector2(.5f);
            back.Scale = finalScale;
            back.Position = renderable.Position + renderable.Size * new Vector2(0, .01f);
            back.Z = renderable.Z - .01f;
            back.Origin = (renderable as Sprite).Origin;

            back.Visible = renderable.ShouldRender();

            (renderable as Sprite).Origin = new Vector2(.5f, .9f);

            GameObj g = GOUpdater.GetObjByID(prisonerID);
            if (g != null)
            {
                (g as Unit).doMovement = false;
                g.Position = Renderable.Center;
                g.Renderable.Z = Renderable.Z - .001f;
            }

            Vector2 p;
                    // Terrain within ten units below destroys the cage, using owner -1, the only
                    // owner TakeDamage passes on. The early return skips hiding the foundation for
                    // that frame.
                    if (Terrain.LinearCastAccurate(Position, Position + new Vector2(0, 10), out p))
                    {
                        TakeDamage(10000, -1);
                        return;
                    }

            foundation.Visible = false;
        }

        internal override void TakeDamage(float actualDamage, int owner)
        {
            // Damage from any player-owned source is ignored and never reaches the base.
            if (owner == -1)
            {
                base.TakeDamage(actualDamage, owner);
            }
        }

        public override void Shutdown()
        {
            back.Hide();
            GameObj g = GOUpdater.GetObjByID(prisonerID);
            if (g != null)
            {
                (g as Unit).doMovement = true;
            }
            base.Shutdown();
        }

    }
}
