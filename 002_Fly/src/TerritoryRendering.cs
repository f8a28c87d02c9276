/*
 * Draws each of the two players' territory circles into its own pair of 2048×2048 render targets,
 * one for a filled area and one for an outline. Both are then shown as world-space sprites placed
 * just below the terrain base depth. RenderFor creates the targets and sprites on its first call
 * and redraws all four on every call. UpdateFor repositions the sprites to the view, so RenderFor
 * must run before UpdateFor. The territory objects' own renderables serve as brushes: their
 * texture, size, color and blend mode are overwritten on each pass and keep the last pass's
 * settings afterward.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fly
{
    class TerritoryRendering
    {
        /// <summary>
        /// Arrays are indexed by player ID, 0 or 1, matching the Territory.PlayerID checks below.
        /// </summary>
        Sprite[] territoryView = new Sprite[2];
        RenderTarget2D[] territoryTarget = new RenderTarget2D[2];
        
        Sprite[] territoryViewOutline = new Sprite[2];
        RenderTarget2D[] territoryTargetOutline = new RenderTarget2D[2];

        /// <summary>
        /// Three passes over the player's territories: an additive colored halo at 2.69 times the
        /// radius, an additive dark base disc of diameter 2r, then a black Subtract disc 2 units
        /// narrower than the base.
        /// </summary>
        void RenderPlayerTerritoryOutline(int player, GraphicsDevice graphics, Renderer renderer)
        {
            //clear to color
            graphics.SetRenderTarget(territoryTargetOutline[player]);
            graphics.Clear(new Color(0, 0, 0, 0));
            graphics.Viewport = new Viewport(0, 0, 2048, 2048);

            //setup transform
            renderer.ResetStats();
            // Rotation and scale are identity, so this only shifts drawing by 512 in Y. It pairs
            // with the -512 Y offset UpdateFor gives the sprites.
            Matrix m = Matrix.CreateTranslation(new Vector3(0f, 512f, 0f)) * Matrix.CreateRotationZ(0f) *
                    Matrix.CreateScale(new Vector3(1f)) *
                    Matrix.CreateTranslation(new Vector3(0f, 0f, 0f));
            renderer.transform = m;
            renderer.Begin(BlendState.AlphaBlend);
            List<GameObj> territories = GOUpdater.GetAllObjsByType(CannonObjType.Territory);
            for (int i = 0; i < territories.Count; i++)
            {
                if ((territories[i] as Territory).PlayerID == player)
                {
                    territories[i].Renderable.Hide();
                    territories[i].Renderable.Alpha = 255;
                    territories[i].Renderable.Color = Color.White;
                    if (player == 1)
                    {
                        (territories[i].Renderable as Sprite).SetTexture("MiscArt/territory/halo_red_flat");
                    }
                    if (player == 0)
                    {
                        (territories[i].Renderable as Sprite).SetTexture("MiscArt/territory/halo_blue_flat");
                    }
                    territories[i].Renderable.Size = new Vector2((territories[i] as Territory).Radius * 2.69f);
                    territories[i].Renderable.BlendMode = BlendMode.Additive;
                    territories[i].Renderable.RenderMode = Culler.RenderMode.WorldSpace;
                    territories[i].Renderable.Render(renderer);
                }
            }

            //territory base
            for (int i = 0; i < territories.Count; i++)
            {
                if ((territories[i] as Territory).PlayerID == player)
                {
                    if (player == 1)
                    {
                        territories[i].Renderable.Color = new Color(86, 12, 0, 255);
                    }
                    if (player == 0)
                    {
                        territories[i].Renderable.Color = new Color(0, 20, 86, 255);
                    }
                    territories[i].Renderable.BlendMode = BlendMode.Additive;
                    (territories[i].Renderable as Sprite).SetTexture("largecircle");
                    territories[i].Renderable.Size = new Vector2((territories[i] as Territory).Radius * 2f);
                    territories[i].Renderable.Render(renderer);
                }
            }

            for (int i = 0; i < territories.Count; i++)
            {
                if ((territories[i] as Territory).PlayerID == player)
                {
                    territories[i].Renderable.Color = new Color(0, 0, 0, 255);
                    (territories[i].Renderable as Sprite).SetTexture("largecircle");
                    territories[i].Renderable.Size = new Vector2((territories[i] as Territory).Radius * 2f - 2);
                    territories[i].Renderable.BlendMode = BlendMode.Subtract;
                    territories[i].Renderable.Render(renderer);
                }
            }

            renderer.End();


            territoryViewOutline[player].Texture = territoryTargetOutline[player];
            territoryViewOutline[player].BlendMode = BlendMode.AlphaBlend;
            territoryViewOutline[player].RenderMode = Culler.RenderMode.WorldSpace;
            // Outlines sit 0.00001 above their filled area, and player 1's layers sit 0.001 above
            // player 0's, all about 0.2 below Terrain.BaseZ.
            territoryViewOutline[player].Z = Terrain.BaseZ - .2f + .001f * player + .00001f;
            territoryViewOutline[player].Alpha = 255;
            territoryViewOutline[player].Visible = RenderTerritory;
        }

        /// <summary>
        /// Two passes: an additive solid disc of diameter 2r in the player's color (red for 1, blue
        /// for 0), then a gray blob subtracted at 2.26 times the radius. The sprite is shown at
        /// alpha 225.
        /// </summary>
        void RenderPlayerTerritory(int player, GraphicsDevice graphics, Renderer renderer)
        {
            //clear to color
            graphics.SetRenderTarget(territoryTarget[player]);
            graphics.Clear(new Color(0,0,0,0));
            graphics.Viewport = new Viewport(0, 0, 2048, 2048);

            //setup transform
            renderer.ResetStats();
            Matrix m = Matrix.CreateTranslation(new Vector3(0f, 512f, 0f)) * Matrix.CreateRotationZ(0f) *
                    Matrix.CreateScale(new Vector3(1f)) *
                    Matrix.CreateTranslation(new Vector3(0f, 0f, 0f));
            renderer.transform = m;
            renderer.Begin(BlendState.AlphaBlend);
            List<GameObj> territories = GOUpdater.GetAllObjsByType(CannonObjType.Territory);
            for (int i = 0; i < territories.Count; i++)
            {
                if ((territories[i] as Territory).PlayerID == player)
                {
                    if (player == 1)
                    {
                        territories[i].Renderable.Color = new Color(255, 0, 0, 255);
                    }
                    if (player == 0)
                    {
                        territories[i].Renderable.Color = new Color(0, 72, 255, 255);
                    }
                    territories[i].Renderable.BlendMode = BlendMode.Additive;
                    (territories[i].Renderable as Sprite).SetTexture("largecircle");
                    territories[i].Renderable.Size = new Vector2((territories[i] as Territory).Radius * 2f);
                    territories[i].Renderable.Render(renderer);
                }
            }

            //territory base
            for (int i = 0; i < territories.Count; i++)
            {
                if ((territories[i] as Territory).PlayerID == player)
                {
                    territories[i].Renderable.Color = new Color(50, 50, 50, 255);
                    (territories[i].Renderable as Sprite).SetTexture("MiscArt/territory/halo_white_blob");
                    territories[i].Renderable.Size = new Vector2((territories[i] as Territory).Radius * 2.26f);
                    territories[i].Renderable.BlendMode = BlendMode.Subtract;
                    territories[i].Renderable.Render(renderer);
                }
            }

            renderer.End();


            territoryView[player].Texture = territoryTarget[player];
            territoryView[player].BlendMode = BlendMode.AlphaBlend;
            territoryView[player].RenderMode = Culler.RenderMode.WorldSpace;
            territoryView[player].Z = Terrain.BaseZ - .2f + .001f * player;
            territoryView[player].Alpha = 225;
            territoryView[player].Visible = RenderTerritory;
        }

        public static bool RenderTerritory = true;

        public void RenderFor(ViewContext c, GraphicsDevice graphics, Renderer renderer)
        {
            // Only the first target is checked, because the loop always fills all four arrays for
            // both players together. DiscardContents suits targets that are fully redrawn on every
            // call.
            if (territoryTarget[0] == null)
            {
                for (int i = 0; i < 2; i++)
                {
                    territoryTarget[i] = TSContentMgr.CreateRenderTarget(2048, 2048, RenderTargetUsage.DiscardContents);
                    territoryTargetOutline[i] = TSContentMgr.CreateRenderTarget(2048, 2048, RenderTargetUsage.DiscardContents);
                    territoryView[i] = new Sprite();
                    territoryViewOutline[i] = new Sprite();
                }
            }
            // Each call switches the device to its own render target and viewport, so the four
            // passes run one after another.
            RenderPlayerTerritory(0, graphics, renderer);
            RenderPlayerTerritoryOutline(0, graphics, renderer);

            RenderPlayerTerritory(1, graphics, renderer);
            RenderPlayerTerritoryOutline(1, graphics, renderer);
        }

        /// <summary>
        /// Anchors every sprite by its top-left corner at the view's X and Y minus 512, matching
        /// the translation used while drawing. The sprites exist only after RenderFor's first call.
        /// </summary>
        public void UpdateFor(ViewContext view)
        {
            for (int i = 0; i < 2; i++)
            {
                territoryView[i].Origin = Vector2.Zero;
                territoryView[i].Position = new Vector2(view.view.X, view.view.Y - 512);
                territoryViewOutline[i].Origin = Vector2.Zero;
                territoryViewOutline[i].Position = new Vector2(view.view.X, view.view.Y - 512);
            }
        }
    }
}
