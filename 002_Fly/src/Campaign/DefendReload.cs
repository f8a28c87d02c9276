/*
 * Sets up a campaign mission against an AI opponent and runs its scripted intro. Init configures
 * both players and zeroes their passive gold. Stage 2 of UpdateIntro queues two dialogue lines and
 * highlights the enemy's ReloadBalloon structure until the second line finishes. UpdateScript then
 * restores passive gold every frame before handing off to the base script.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly.Campaign
{
    class DefendReload : Script
    {
        public override void Init()
        {
            // 4 * 60 gives 240.
            fastTime = 4 * 60;

            Player enemyplayer = Structure.PlayerMap[1];
            enemyplayer.Character = CharacterSelectUI.GetCharacter("Minionette");

            enemyplayer.Gold = 50;

            var player = Structure.PlayerMap[0];
            // Both income modifiers stay at zero from Init until UpdateScript first runs and sets
            // them back to 1.
            player.AutoGoldMod = 0;
            enemyplayer.AutoGoldMod = 0;

            enemyplayer.ai.globalBehaviors.Add(new ActivateStructureBehavior(enemyplayer.ai));

            enemyplayer.ai.Difficulty = 1;
            base.Init();
        }

        InGameScript.Line arrive;
        InGameScript.Line arrive2;
        InGameScript.Line minionIntro;
        InGameScript.Line frostIntro;

        bool arrived;
        bool swapped;

        float totalTime;

        protected override bool UpdateIntro(float delta)
        {
            totalTime += delta;
            var enemyplayer = Structure.PlayerMap[1];
            var cam = ViewContext.Active.camera;

            if (stage == 2)
            {
                // frostIntro doubles as a once-only guard, so the two lines are queued a single
                // time instead of on every frame.
                if (frostIntro == null)
                {
                    frostIntro = ingameScript.AddLineAtCurrTime(0, "What crazy new thing do you have now?", true, null, 1);
                    arrive2 = ingameScript.AddLineAtCurrTime(0, "It reduces nearby building cooldowns!");
                }

                if (ingameScript.IsLineDone(frostIntro))
                {
                    // Re-issued every frame once the first line is done, and kept up until arrive2
                    // finishes.
                    StartHighlightElement(enemyplayer.GetStructure(Structure.Key.ReloadBalloon).Position, "Enemy Reloader");
                }

                if (ingameScript.IsLineDone(arrive2))
                {
                    EndHighlightElement();
                    NextStage();
                }
            }

            return base.UpdateIntro(delta);
        }

        protected override void UpdateScript(float delta)
        {
            var player = Structure.PlayerMap[0];
            var enemyplayer = Structure.PlayerMap[1];
            var cam = ViewContext.Active.camera;

            // Reapplied on every frame, so any other change to these modifiers during the script
            // phase is overwritten.
            player.AutoGoldMod = 1;
            enemyplayer.AutoGoldMod = 1;

            var ai = enemyplayer.ai;

            
            base.UpdateScript(delta);
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
