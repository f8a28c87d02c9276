/*
 * Scripts a campaign mission against player 1, who is given the Minionette character and an AI at
 * difficulty 2 with an added structure-activating behavior. In stage 2 of the intro it queues
 * dialogue once, highlights the enemy Frost Tower when the frostIntro line finishes, then clears
 * the highlight and advances the stage when arrive2 finishes. UpdateScript sets both players'
 * automatic gold rate to 1 each time it runs.
 */
using Microsoft.Xna.Framework;

namespace Fly.Campaign
{
    class DefendFrost : Script
    {
        bool arrived = false;

        bool swapped = false;

        float totalTime = 0;
        /// <summary>
        /// Both players' AutoGoldMod is set to 0 here, and only UpdateScript sets it back to 1, so
        /// neither side earns automatic gold before that. base.Init runs last, after the players
        /// and the AI are set up.
        /// </summary>
        public override void Init()
        {
            fastTime = 360;

            Player minionette = Structure.PlayerMap[1];
            Player cowboy = Structure.PlayerMap[0];

            minionette.Character = CharacterSelectUI.GetCharacter("Minionette");

            cowboy.AutoGoldMod = 0;
            minionette.AutoGoldMod = 0;

            minionette.ai.globalBehaviors.Add(new ActivateStructureBehavior(minionette.ai));
            minionette.ai.Difficulty = 2;

            base.Init();
        }

        InGameScript.Line arrive, arrive2, minionIntro, frostIntro;
        protected override bool UpdateIntro(float delta)
        {
            totalTime += delta;
            Player minionette = Structure.PlayerMap[1];
            Player cowboy = Structure.PlayerMap[0];

            Camera cam = ViewContext.Active.camera;

            if (stage == 2)
            {
                // show enemy got in
                if (arrive == null)
                {
                    // Because arrive is null only until this block runs, the six lines are queued
                    // once, on the first stage 2 frame. The frostIntro and arrive2 handles mark
                    // when the highlight starts and when the stage ends.
                    arrive = ingameScript.AddLineAtCurrTime(0, "You should join our side too!", true, null, 1f);
                    minionIntro = ingameScript.AddLineAtCurrTime(0, "My heart is too cold for that", true);
                    frostIntro = ingameScript.AddLineAtCurrTime(0, "And on that note...", true);
                    ingameScript.AddLineAtCurrTime(0, "Behold, my Frost Tower!", true);
                    ingameScript.AddLineAtCurrTime(0, "It temporarily freezes and disable your buildings", true);
                    arrive2 = ingameScript.AddLineAtCurrTime(0, "Giving me time to take you out!", true);
                }

                if (ingameScript.IsLineDone(frostIntro))
                {
                    StartHighlightElement(minionette.GetStructure(Structure.Key.FrostTower).Position, "Enemy Frost Tower!");
                }
                // Until arrive2 finishes, StartHighlightElement is called again on every frame
                // after frostIntro is done.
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
            Player minionette = Structure.PlayerMap[1];
            Player cowboy = Structure.PlayerMap[0];

            Camera cam = ViewContext.Active.camera;
            
            cowboy.AutoGoldMod = 1;
            minionette.AutoGoldMod = 1;

            AI minionetteAI = minionette.ai;

            base.UpdateScript(delta);
        }


        public override void Shutdown()
        {
            base.Shutdown();
        }

        
    }
}
