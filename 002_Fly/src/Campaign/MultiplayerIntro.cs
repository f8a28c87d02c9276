/*
 * Runs a multiplayer match with player 2's UI kept. UpdateIntro advances past stages 0 and 2 as
 * soon as it reaches them. The first UpdateScript shows every commander and selector, hides the UI
 * of AI players and shows it for the rest, and turns off widescreen. Every frame after that resets
 * both players' automatic gold multiplier to 1.
 */
using Fly;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly.Campaign
{
    class MultiplayerIntro : Script
    {
        bool firstUpdate = true;
        public MultiplayerIntro()
        {
            hideP2UI = false;
        }

        protected override bool UpdateIntro(float delta)
        {
            Camera camera = ViewContext.Active.camera;
            Player enemy = Structure.PlayerMap[1];
            Player player = Structure.PlayerMap[0];

            // The base intro runs first and its result is returned. The NextStage call therefore
            // takes effect on the following frame.
            bool ret = base.UpdateIntro(delta);
            if (stage == 2 || stage == 0)
            {
                NextStage();
            }

            return ret;
        }

        protected override void UpdateScript(float delta)
        {
            // One-time setup that runs on the first script frame.
            if (firstUpdate)
            {
                ViewContext.Active.camera.MoveSpeed = 2;
                ViewContext.Active.camera.ZoomSpeed = 2;

                foreach (var p in Structure.PlayerMap)
                {
                    p.Value.commander.Renderable.Show();
                    p.Value.structureUI.Visible = true;

                    if (p.Value.ai != null)
                        p.Value.HideAllUI();
                    else
                        p.Value.ShowAllUI();
                        
                    p.Value.ShowSelectors();
                }

                GameState.SetWideScreen(0);

                firstUpdate = false;
            }

            // Reapplied every frame, so both players earn automatic gold at the base rate.
            Structure.PlayerMap[0].AutoGoldMod = 1;
            Structure.PlayerMap[1].AutoGoldMod = 1;

            base.UpdateScript(delta);
        }
    }
}
