/*
 * Sets up and runs a campaign scenario on top of Script. Init gives player slot 1 the Minionette
 * character, an AI that plays against slot 0 and can activate structures, difficulty 2 and 20
 * gold, and it keeps the object with ID 10 for later. In intro stage 2 it queues three dialogue
 * lines once, highlights that object while the first line finishes, and moves to the next stage
 * after the third. While the script runs, it sets both slots' automatic gold rates on every update
 * before handing over to the base update.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Fly.Campaign
{
    class RescueKing : Script
    {
        GameObj minion;
        InGameScript.Line arrive, arrive2;
        InGameScript.Line shutup;

        public override void Init()
        {
            Player player = Structure.PlayerMap[1];

            player.Character = CharacterSelectUI.GetCharacter("Minionette");

            Player enemy = Structure.PlayerMap[0];
            player.ai = new AI(player, enemy, WorldManager.world);
            player.ai.globalBehaviors.Add(new ActivateStructureBehavior(player.ai));
            player.ai.Difficulty = 2;
            player.Gold = 20;

            // The object with ID 10 is the one highlighted as "Captured King!" in the intro, so
            // Init must run before the intro reaches stage 2.
            minion = GOUpdater.GetObjByID(10);


            // The base Init runs only after the players and the kept object are set up.
            base.Init();
        }
        protected override bool UpdateIntro(float delta)
        {
            Camera camera = ViewContext.Active.camera;
            Player player = Structure.PlayerMap[1];
            Player enemy = Structure.PlayerMap[0];
            if (stage == 2)
            {
                // arrive2 stays null until the lines are queued, so it also works as the flag that
                // queues them only once.
                if (arrive2 == null)
                {
                    arrive = ingameScript.AddLineAtCurrTime(0, "Dad! We found you!");
                    ingameScript.AddLineAtCurrTime(0, "Good to see you!", true, dad, -1f);
                    arrive2 = ingameScript.AddLineAtCurrTime(0, "We'll get you out!");
                }
                // Once the first line is done this check stays true, so the highlight start is
                // called again on each intro frame until the stage advances.
                if (ingameScript.IsLineDone(arrive))
                {
                    StartHighlightElement(minion.Position, "Captured King!");
                }
                if (ingameScript.IsLineDone(arrive2))
                {
                    EndHighlightElement();
                    // The highlight is ended before the stage changes, so it does not stay up into
                    // the next stage.
                    NextStage();
                }
            }
            return base.UpdateIntro(delta);
        }
        protected override void UpdateScript(float delta)
        {
            Player player = Structure.PlayerMap[0];
            Player enemy = Structure.PlayerMap[1];
            Camera camera = ViewContext.Active.camera;

            // Slot 0 earns automatic gold at the full rate and slot 1 at three quarters of it, and
            // both rates are set again on every script update.
            player.AutoGoldMod = 1f;
            enemy.AutoGoldMod = .75f;
            AI enemyAi = enemy.ai;

            base.UpdateScript(delta);
        }


        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
