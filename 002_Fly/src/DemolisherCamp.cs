/*
 * A cannon-tower building drawn as a body, a top and a wick. Each piece's texture is chosen by
 * upgrade level 0–2, and the body's also by player (0 blue, else red). SetPlayerID binds the
 * building to the player's Demolisher slot and swaps textures, and RefreshCannon replaces the
 * cannon with a level-specific one registered with GOUpdater. Each Update recomputes the bounding
 * box and lays out cannon, top and wick relative to the body, mirroring the wick for player 1.
 * TryActivateActiveSlot fires a sapper shot when ready.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class DemolisherCamp : CannonTower
    {
        /// <summary>
        /// Cleared in Update once the unit is flagged for deletion.
        /// </summary>
        public Unit occupiedBy;
        Sprite top;
        Sprite wick;
        Vector2 baseScale;
        Bridge newBridge;
        public override bool IsType(int type)
        {
            // Answers true for DemolisherCamp and defers every other type to the base class.
            if (type == CannonObjType.DemolisherCamp)
                return true;
            return base.IsType(type);
        }
        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            slot = Structure.PlayerMap[playerID].FindSlotByName("Demolisher");
            Sprite body = (Sprite)renderable;

            // Levels outside 0–2 leave the textures unchanged.
            if (level == 0)
            {
                top.SetTexture("Buildings/SapperSchool/Upgrade0/sapper_body_base");
                wick.SetTexture("Buildings/SapperSchool/Upgrade0/wick");

                if (p == 0)
                {
                    body.SetTexture("Buildings/SapperSchool/Upgrade0/sapper_body_blue");
                }
                else
                {
                    body.SetTexture("Buildings/SapperSchool/Upgrade0/sapper_body_red");
                }

            }
            if (level == 1)
            {
                top.SetTexture("Buildings/SapperSchool/Upgrade1/sapper_body_base");
                wick.SetTexture("Buildings/SapperSchool/Upgrade1/wick");

                if (p == 0)
                {
                    body.SetTexture("Buildings/SapperSchool/Upgrade1/sapper_body_blue");
                }
                else
                {
                    body.SetTexture("Buildings/SapperSchool/Upgrade1/sapper_body_red");
                }
            }

            if (level == 2)
            {
                top.SetTexture("Buildings/SapperSchool/Upgrade2/sapper_body_base");
                wick.SetTexture("Buildings/SapperSchool/Upgrade2/wick");

                if (p == 0)
                {
                    body.SetTexture("Buildings/SapperSchool/Upgrade2/sapper_body_blue");
                }
                else
                {
                    body.SetTexture("Buildings/SapperSchool/Upgrade2/sapper_body_red");
                }
            }
        }

        public override void RefreshCannon()
        {
            string tex = "Buildings/SapperSchool/Upgrade0/cannon";
            if (level == 1)
                tex = "Buildings/SapperSchool/Upgrade1/cannon";
            if (level == 2)
                tex = "Buildings/SapperSchool/Upgrade2/cannon";

            // The old cannon is only flagged for deletion; the new one must be added to GOUpdater
            // to be updated.
            if (cannon != null)
                cannon.Delete = true;
            cannon = new Cannon(playerID, tex, null, null);
            cannon.ownerStructure = this;
            GOUpdater.Add(cannon);
        }

        GEffect spark;
        public DemolisherCamp(Slot definitionSlot) 
            : base(definitionSlot)
        {
            top = new Sprite();
            wick = new Sprite();
            
            renderable = new Sprite();
            Sprite body = (Sprite)renderable;
          
            // Origin 85% down the body, so the position sits 15% above the bottom edge.
            body.Origin = new Vector2(0.5f, 1.0f - 0.15f);
            
            body.SetTexture("Buildings/SapperSchool/Upgrade0/sapper_body_blue");

            spark = GEffect.LoadEffectFromFile("Content/Effects/shotsmallbonus.txt", Game1.content);

            // The initial box is the sprite's box shrunk to 70% width and 95% height; Update
            // replaces it every frame.
            BBox = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.7f, 0.95f, 1.0f));
            renderable.Show();
        }
        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            finalScale = new Vector2(0.8f);
        }
        int count = 0;
        public override bool TryActivateActiveSlot()
        {
            if (IsReady)
            {

                // Both sound values shift with level: level 2 passes 0.95 and 0.09.
                SoundMgr.PlaySound("Sound/shot", 0.75f + (float)(level * 0.1f), 0.75f - level * 0.33f, 0);
                // The cast requires Fire to return a SiegerShot for the SapperShot key.
                SiegerShot shot = (SiegerShot)cannon.Fire(ChargeTime, Structure.Key.SapperShot);

                shot.fireDirection = cannon.GetDirection(); ;
                currCoolDownTime = 0;
                return true;
            }
            return false;
        }

        public override void Update(float delta)
        {
            if (occupiedBy != null && occupiedBy.Delete)
                occupiedBy = null;

            base.Update(delta);
            // The box spans ±35% of width and runs from 65% of height above the position to 15%
            // below, so its bottom meets the body's bottom edge given the 0.85 origin.
            BBox = new BoundingBox(new Vector3((new Vector2(-(renderable.Size.X) * 0.35f, -(renderable.Size.Y) * 0.65f)), 0), new Vector3(new Vector2((renderable.Size.X) * 0.35f, (renderable.Size.Y) * 0.15f), 0)); 

            top.Origin = ((Sprite)renderable).Origin;

            if (FullyBuilt)
            {
                // Max power rises by 15 per level: 200, 215, 230.
                cannon.MaxPower = 200 + level * 15;
                cannon.Visible = true;
                cannon.Z = renderable.Z - 0.001f;
                // Offset 10% of body width in X and 0.9 body heights against the building normal.
                cannon.Position = renderable.Position + renderable.Size * new Vector2(0.1f, 0) + buildingNormal * (-0.90f * renderable.Size.Y);
            }

            wick.Origin = new Vector2(0.5f, 1.0f);
            wick.Visible = renderable.ShouldRender();
            wick.Z = renderable.Z + 0.001f;
            wick.Scale = renderable.Scale;

            top.Z = renderable.Z - 0.0001f;
            top.Visible = renderable.ShouldRender();
            top.Scale = renderable.Scale;
            top.Rotation = renderable.Rotation;

            float m = 1.0f;
            wick.Rotation = MoreMath.PI * 0.25f;
            // Player 1 mirrors the wick: m flips its X offset and the tilt becomes −45°.
            if (playerID == 1)
            {
                m = -1.0f;
                wick.Rotation = -MoreMath.PI * 0.25f;
            }

            if (level == 0)
            {
                wick.Position = renderable.Center + renderable.Size * new Vector2(-0.42f * m, -0.33f);
                top.Position = renderable.Position + renderable.Size * new Vector2(0.0f, 0.0f) + buildingNormal * (-0.6f * renderable.Size.Y); ;
            }
            if (level == 1)
            {
                // At levels 1 and 2 the body is lifted by 15% of the top's height from the
                // building's base position.
                renderable.Position = Position + top.Size * new Vector2(0.0f, -0.15f);
                wick.Position = renderable.Center + renderable.Size * new Vector2(-0.42f * m, -0.33f);
                top.Position = renderable.Position + renderable.Size * new Vector2(0.05f, 0.15f);
            }
            if (level == 2)
            {
                renderable.Position = Position + top.Size * new Vector2(0.0f, -0.15f);
                wick.Position = renderable.Center + renderable.Size * new Vector2(-0.42f * m, -0.33f);
                top.Position = renderable.Position + renderable.Size * new Vector2(0.05f, 0.1f);
            }

        }       
        public override void Shutdown()
        {
            wick.Hide();
            top.Hide();
            // Stops and releases the spark effect before the base shutdown.
            if (spark != null)
            {
                spark.Stop();
                spark.Release();
                spark = null;
            }
            base.Shutdown();
        }
        internal override void handleButtonDown(Buttons button)
        {
            base.handleButtonDown(button);

        }
    }
}
