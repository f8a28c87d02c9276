/*
 * Sets up a campaign level in which the AI opponent in player slot 1 switches between attacking
 * and building a massive missile, depending on how many gold mines it owns. Init configures the AI
 * before the shared script setup runs. UpdateIntro plays the opening dialogue in stage 2 and
 * highlights the enemy warhead. UpdateScript runs every frame: it counts the AI's mines, checks
 * whether the AI already has a finished MassiveMissileBase, and then either turns aggression off
 * and builds the missile or turns aggression back on.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fly.Campaign
{
    class DefendWarhead : Script
    {
        /// <summary>
        /// arrive starts the warhead highlight when it finishes, and arrive2 ends the stage when it
        /// finishes; the null check on arrive2 keeps the intro lines from being queued more than
        /// once.
        /// </summary>
        InGameScript.Line arrive;
        InGameScript.Line arrive2;
        InGameScript.Line shutup;

        public override void Init()
        {
            // Slot 1 is the AI and slot 0 is the side it targets, which is why goodguy is passed
            // to the AI constructor.
            Player badGuy = Structure.PlayerMap[1];
            badGuy.Character = CharacterSelectUI.GetCharacter("Minionette");

            Player goodguy = Structure.PlayerMap[0];

            badGuy.ai = new AI(badGuy, goodguy, WorldManager.world);
            badGuy.ai.globalBehaviors.Add(new ActivateStructureBehavior(badGuy.ai));
            badGuy.ai.Difficulty = 1;
            badGuy.Gold = 50;




            base.Init();
        }

        protected override bool UpdateIntro(float delta)
        {
            Camera camera = ViewContext.Active.camera;
            Player player = Structure.PlayerMap[1];
            Player player2 = Structure.PlayerMap[0];

            switch (stage)
            {
                case 2:
                    {
                        // The three lines are queued on the first stage-2 frame only; later frames
                        // just poll whether they are done.
                        if (arrive2 == null)
                        {
                            arrive = ingameScript.AddLineAtCurrTime(0, "Time for some big risks!", true);
                            ingameScript.AddLineAtCurrTime(0, "This is the warhead!", true);
                            arrive2 = ingameScript.AddLineAtCurrTime(0, "Once it's ready, it's coming for you!", true);
                        }

                        if (ingameScript.IsLineDone(arrive))
                        {
                            // Every frame from the end of the first line to the end of the last,
                            // the first MassiveMissileBase in the world is highlighted, so the map
                            // must contain at least one.
                            StartHighlightElement(GOUpdater.GetAllObjsByType(CannonObjType.MassiveMissileBase)[0].Position, "Enemy Warhead!");
                        }

                        if (ingameScript.IsLineDone(arrive2))
                        {
                            EndHighlightElement();
                            NextStage();
                        }
                    } break;    
            }

            return base.UpdateIntro(delta);
        }

        protected override void UpdateScript(float delta)
        {
            Player player = Structure.PlayerMap[0];
            Player player1 = Structure.PlayerMap[1];
            Camera camera = ViewContext.Active.camera;

            // Both players' income multipliers are reset to 1 on every update.
            player.AutoGoldMod = 1f;
            player1.AutoGoldMod = 1f;


            AI ai = player1.ai;

            List<GameObj> goldMines = GOUpdater.GetAllObjsByType(CannonObjType.GoldMine);

            int numMines = 0;

            // A mine belongs to the AI when its PlayerID equals player 1's ID.
            for (int i = 0; i < goldMines.Count; i++)
            {
                if ((goldMines[i] as GoldMine).PlayerID == player1.ID)
                    numMines++;
            }

            // need stays true unless the AI owns a MassiveMissileBase that is ready; unfinished
            // missile bases don't clear it.
            bool need = true;

            List<GameObj> structs = player1.Structures;
            for (int i = 0; i < structs.Count; i++)
            {
                if ((structs[i] as Structure).IsReady)
                {
                    if (structs[i] is MassiveMissileBase)
                    {
                        need = false;
                        break;
                    }
                }
            }

            // With 2 mines the AI stays aggressive. With 3 or more it stops attacking, and while
            // no ready missile base exists it calls FetchAndBuildAt toward its HQ position on
            // every frame.
            if (numMines >= 3)
            {
                ai.EnableAggression = false;

                if (need)
                {
                    player1.ai.FetchAndBuildAt(player1.HQ.Position, 
                        player1.FindSlotByKey(Structure.Key.MassiveMissile), delta);
                }
            }
            else
            {
                ai.EnableAggression = true;
            }

                
                

            
            base.UpdateScript(delta);
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
