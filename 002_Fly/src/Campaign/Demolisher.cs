/*
 * Sets up a campaign mission in which player 1 is a passive AI opponent. It plays three lines of
 * dialogue during the intro and keeps adjusting both players' gold income while the mission runs.
 * Init configures the AI before calling base Init. UpdateIntro adds the dialogue once and moves
 * past its stage when the final line ends. UpdateScript reapplies the income multipliers on every
 * call.
 */
namespace Fly.Campaign
{
    internal class Demolisher : Script
    {
        private InGameScript.Line arrive;
        private InGameScript.Line prepare;
        private InGameScript.Line big;
        private int numSTowers;
        private float tryoutTime = 0f;

        public Demolisher()
        {
            this.fastTime = 210f;
        }

        public override void Init()
        {
            // PlayerMap index 1 is the AI side throughout this class and index 0 is its opponent.
            // The AI is built with that pair as self and enemy.
            Player player1 = Structure.PlayerMap[1];
            Player player2 = Structure.PlayerMap[0];
            player1.Character = CharacterSelectUI.GetCharacter("Minion");
            player1.Gold = 25f;
            player1.ai = new AI(Structure.PlayerMap[1], Structure.PlayerMap[0], WorldManager.world);
            player1.ai.globalBehaviors.Add((GlobalBehavior)new ActivateStructureBehavior(player1.ai));
            player1.ai.OpeningBookGoldTarget = 0.0f;
            // With aggression off and no gold held back for an opening book, the AI's only added
            // global behavior is activating its structures.
            player1.ai.EnableAggression = false;
            player1.ai.Difficulty = 1;
            // Counted once, before base.Init runs, from the structures the AI owns at that moment.
            this.numSTowers = player1.ai.NumStructures(Structure.Key.ShieldTower);
            base.Init();
        }
        
        protected override bool UpdateIntro(float delta)
        {
            Player player1 = Structure.PlayerMap[1];
            Player player0 = Structure.PlayerMap[0];
            Camera camera = ViewContext.Active.camera;
            if (this.stage == 2)
            {
                // The null check on arrive means the three lines are added only on the first
                // update in stage 2. Because arrive is added last, waiting for it to finish waits
                // for the whole exchange.
                if (this.arrive == null)
                {
                    this.ingameScript.AddLineAtCurrTime(0.0f, "I must delay you!", true, (string)null, -1f);
                    this.prepare = this.ingameScript.AddLineAtCurrTime(0.0f, "My boss, needs time to prepare", true, (string)null, -1f);
                    this.arrive = this.ingameScript.AddLineAtCurrTime(0.0f, "He's building something...big!", true, (string)null, -1f);
                }
                if (this.ingameScript.IsLineDone(this.arrive))
                    this.NextStage();
            }
            return base.UpdateIntro(delta);
        }


        protected override void UpdateScript(float delta)
        {
            Player player4 = Structure.PlayerMap[0];
            Player player5 = Structure.PlayerMap[1];
            Camera camera = ViewContext.Active.camera;
            AI ai = player5.ai;
            // This is re-evaluated on every update. The AI's income drops to 0.75 while it owns
            // two or more shield towers and goes back to 1 as soon as it has fewer.
            if (player5.ai.NumStructures(Structure.Key.ShieldTower) >= 2)
                player5.AutoGoldMod = 0.75f;
            else
                player5.AutoGoldMod = 1f;
            // Player 0's multiplier is forced to 1.75 every update, so any change made elsewhere
            // lasts only until the next call.
            player4.AutoGoldMod = 1.75f;
            base.UpdateScript(delta);
        }
    }
}
