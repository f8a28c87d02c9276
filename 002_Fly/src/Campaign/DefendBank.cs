/*
 * Sets up a campaign scenario in which player slot 1 is an AI opponent playing "Minionette" with
 * 50 gold, and slot 0 is the human. During intro stage 2 it queues four dialogue lines. Once the
 * first line finishes it highlights the AI's bank, and when the last line finishes it advances the
 * stage. After the intro, UpdateScript turns passive gold income back on for both players.
 */
using Microsoft.Xna.Framework;


namespace Fly.Campaign
{
    class DefendBank : Script
    {

        bool arrived = false;
        bool swapped = false;
        float totalTime = 0f;


        InGameScript.Line arrive;
        InGameScript.Line arrive2;

        InGameScript.Line minionIntro;
        InGameScript.Line frostIntro;


        public override void Init()
        {
            Player ai = Structure.PlayerMap[1];
            ai.Character = CharacterSelectUI.GetCharacter("Minionette");

            ai.Gold = 50f;

            Player human = Structure.PlayerMap[0];
            


            // Passive income is held at zero for both sides through the intro. UpdateScript sets
            // it back to 1 on every frame once the scripted phase runs.
            human.AutoGoldMod = 0f;
            ai.AutoGoldMod = 0f;

            // The AI drives slot 1 against slot 0. The structure-activation behavior is added as a
            // global behavior of that AI.
            ai.ai = new AI(Structure.PlayerMap[1], Structure.PlayerMap[0], WorldManager.world);
            ai.ai.globalBehaviors.Add(new ActivateStructureBehavior(ai.ai));

            ai.ai.Difficulty = 1;


            // base.Init runs last, after both players and the AI are configured.
            base.Init();
        }

        protected override bool UpdateIntro(float delta)
        {
            totalTime += delta;
            Player ai = Structure.PlayerMap[1];
            Player human = Structure.PlayerMap[0];
            Camera cam = ViewContext.Active.camera;

            if (stage == 2)
            {
                // frostIntro starts out null, so it doubles as a once-only flag: the four lines
                // are queued only on the first frame of stage 2.
                if (frostIntro == null)
                {
                    frostIntro = ingameScript.AddLineAtCurrTime(0f, "Money is power, and my new bank is both!", true);
                    ingameScript.AddLineAtCurrTime(0f, "I can build it anywhere and it'll make money.", true);
                    ingameScript.AddLineAtCurrTime(0f, "I can also use it to buyout your buildings!", true);
                    arrive2 = ingameScript.AddLineAtCurrTime(0f, "A hostile takeover!", true, null, 1f);
                }

                // From the moment the first line is done until arrive2 finishes,
                // StartHighlightElement is called again on every frame, centred on the AI's bank
                // renderable.
                if (ingameScript.IsLineDone(frostIntro))
                {
                    StartHighlightElement((ai.GetStructure(Structure.Key.Bank) as Structure).Renderable.Center, "Enemy Bank");
                }

                // The highlight is ended before NextStage, so this stage-2 branch stops running
                // with no highlight left on screen.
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
            Player human = Structure.PlayerMap[0];
            Player ai = Structure.PlayerMap[1];
            Camera cam = ViewContext.Active.camera;

            // Both modifiers are written on every frame instead of once, which undoes the zero
            // values set in Init.
            human.AutoGoldMod = 1.0f;
            ai.AutoGoldMod = 1.0f;

            AI ca = ai.ai;

            base.UpdateScript(delta);
        }

        public override void Shutdown()
        {

            base.Shutdown();
        }

    }
}
