/*
 * Places a team-colored bollard that anchors a Chain. The constructor builds the chain and
 * registers it with GOUpdater, and Update keeps the chain's position, link size, bounds and depth
 * in step with the bollard every frame. Chain settings round-trip through GatherProperties and
 * SetProperties, and a new length or link count rebuilds the chain. SetPlayerID swaps the bollard,
 * flag and symbol textures for player 0 or 1, and only player 1 shows the flag and symbol. Losing
 * all life, or a call to BreakChain, turns the chain into debris and marks it for deletion.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class ChainAnchor : Structure
    {
        Sprite flag;
        Sprite symbol;
        Chain chain;

        public ChainAnchor(Slot defSlot) 
            : base(defSlot)
        {
            renderable = new Sprite();
            Sprite sprite = renderable as Sprite;
            sprite.SetTexture("Buildings/Story/bollard");
            sprite.Size = new Vector2(59, 64);
            sprite.Origin = new Vector2(0.5f, 0.9f);
            sprite.Show();
            BBox = renderable.BoundingBox;

            // Defaults are a length of 1000 and 10 links, and SetProperties can replace both.
            float length = 1000;
            chain = new Chain();
            chain.Length = length;
            chain.NumParticles = 10;
            // This is only an initial box; Update replaces it every frame from the current Length.
            chain.BBox = new BoundingBox(new Vector3(-100, -100, 0), new Vector3(100, 100, 0));

            chain.Renderable.Color = Color.White;
            (chain.Renderable as Sprite).SetTexture("MiscArt/chain_link");

            chain.BuildChain();

            GOUpdater.Add(chain);

            maxLife = 8;
            life = maxLife;

            flag = new Sprite("Buildings/flag_red");
            flag.Show();
            symbol = new Sprite("Buildings/kingsymbol");
            symbol.Show();

            Selectable = false;
        }

        public override void GatherProperties(ref Dictionary<string, string> props)
        {
            props.Add("TargetID", chain.targetID.ToString());
            props.Add("ChainLength", chain.Length.ToString());
            props.Add("NumLinks", chain.NumParticles.ToString());
            props.Add("TargetOffset", chain.targetOffset.ToString());
            base.GatherProperties(ref props);
        }

        public void SetTargetID(int id)
        {
            chain.targetID = id;
        }

        public override void SetProperties(Dictionary<string, string> props)
        {
            string val;
            // Each key is optional, and any absent key leaves the current chain value in place.
            if (props.TryGetValue("TargetID", out val))
            {
                chain.targetID = int.Parse(val);
            }

            if (props.TryGetValue("ChainLength", out val))
            {
                chain.Length = Utility.ParseFloat(val);
                // The chain is rebuilt after each change. When both length and link count are
                // present it is built twice, and only the second build uses both new values.
                chain.BuildChain();
            }

            if (props.TryGetValue("NumLinks", out val))
            {
                chain.NumParticles = int.Parse(val);
                chain.BuildChain();
            }

            if (props.TryGetValue("TargetOffset", out val))
            {
                float[] fVals = XMLHelper.ParseVector(val);
                chain.targetOffset = new Vector2(fVals[0], fVals[1]);
            }

            base.SetProperties(props);
            // Reapplies the team textures for the playerID in effect after base.SetProperties,
            // then moves the chain to the bollard's center.
            SetPlayerID(playerID);
            chain.Position = this.Renderable.Center;
        }

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            // Only IDs 0 and 1 change textures; any other ID keeps whatever textures were set
            // before.
            if (p == 0)
            {
                (renderable as Sprite).SetTexture("Buildings/Story/bollard_blue");
                flag.SetTexture("Buildings/flag_blue");
                symbol.SetTexture("Buildings/eaglesymbol");
            }
            if (p == 1)
            {
                (renderable as Sprite).SetTexture("Buildings/Story/bollard");
                flag.SetTexture("Buildings/flag_red");
                symbol.SetTexture("Buildings/kingsymbol");
            }
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();

            // Player 1's bollard is drawn at 0.85 scale and every other player's at 0.5. The
            // anchor also claims no territory.
            if (playerID == 1)
                finalScale = new Vector2(0.85f);
            else
                finalScale = new Vector2(0.5f);
            renderable.Scale = finalScale;

            territory.FinalRadius = 0;
        }

        public override void Update(float delta)
        {
            // Each link is 1.45 times Length / NumParticles wide and 16 tall: with 1000 and 10
            // that gives 145 by 16.
            chain.ParticleSize = new Vector2(chain.Length / chain.NumParticles * 1.45f, 16);
            (chain.Renderable as Sprite).Origin = new Vector2(1, 0.5f);
            chain.Position = this.Renderable.Center;
            // A square reaching Length on every side of the origin, recomputed each frame because
            // SetProperties can change Length.
            BoundingBox bbox = new BoundingBox(new Vector3(-chain.Length, -chain.Length, 0), new Vector3(chain.Length, chain.Length, 0));
            chain.BBox = bbox;
            chain.Renderable.Z = Terrain.BaseZ + 0.001f;
            // The chain's visibility follows the bollard's own render check, and the chain is
            // drawn just above the terrain base depth.
            chain.Renderable.Visible = renderable.ShouldRender();
            if (playerID == 1)
                flag.Visible = renderable.ShouldRender();
            else
                flag.Visible = false;
            // Flag sits on the top edge of the bollard, drawn just behind it; the symbol is
            // layered in front of the flag.
            flag.Position = renderable.Center + renderable.Size * new Vector2(0, -0.5f);
            flag.Z = renderable.Z - 0.001f;
            flag.Origin = new Vector2(0.5f, 0.95f);

            if (playerID == 1)
                symbol.Visible = renderable.ShouldRender();
            else
                symbol.Visible = false;
            // The symbol sits 5% of the flag's width to the right and 10% of its height above the
            // flag's center, at a fixed 45 by 45.
            symbol.Position = flag.Center + flag.Size * new Vector2(0.05f, -0.1f);
            symbol.Z = flag.Z + 0.0001f;
            symbol.Size = new Vector2(45);

            base.Update(delta);
        }

        internal override void TakeDamage(float actualDamage, int owner)
        {
            base.TakeDamage(actualDamage, owner);
            // Once damage brings life to zero or below, the chain breaks the same way BreakChain
            // does.
            if (life <= 0)
            {
                chain.MakeDebris();
                chain.Delete = true;
            }
        }

        public override void Shutdown()
        {
            symbol.Hide();
            flag.Hide();
            chain.Delete = true;
            base.Shutdown();
        }

        internal void BreakChain()
        {
            chain.MakeDebris();
            chain.Delete = true;
        }
    }
}
