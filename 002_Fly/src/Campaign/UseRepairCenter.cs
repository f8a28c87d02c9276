/*
 * Scripts a campaign level against "Minionette" that teaches the player to use the repair center
 * while the opponent puts up laser towers. Init adds an ActivateStructureBehavior to the AI and
 * keeps it passive at difficulty 0. UpdateIntro plays the stage-2 dialogue and highlights the
 * enemy laser tower. Each frame, UpdateScript shows a repair hint when it applies and, on a timer,
 * has the AI build three laser towers at fixed spots; the AI earns triple gold until the third is
 * up, then turns aggressive.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Fly.Campaign
{
   class UseRepairCenter : Script
   {
      public override void Init()
      {
         fastTime = 360;
         Player opponent = Structure.PlayerMap[1];
         Player playah = Structure.PlayerMap[0];
         opponent.Character = CharacterSelectUI.GetCharacter("Minionette");

         opponent.ai.globalBehaviors.Add(new ActivateStructureBehavior(opponent.ai));

         opponent.ai.OpeningBookGoldTarget = 0;
         opponent.ai.EnableAggression = false;
         opponent.ai.Difficulty = 0;
         base.Init();
      }

      /// <summary>
      /// Countdown in seconds to the AI's next laser tower. The first comes after 5 seconds, and
      /// after each build the countdown resets to 15 + built * 10.
      /// </summary>
      private float initialPause = 5;


      InGameScript.Line arrive;
      InGameScript.Line arrive2;
      InGameScript.Line laserIntro;
      protected override bool UpdateIntro(float delta)
      {
         Camera camera = ViewContext.Active.camera;
         Player opponent = Structure.PlayerMap[1];
         Player playah = Structure.PlayerMap[0];

         switch (stage)
         {
            case 2:
               // The null check on arrive2 queues the dialogue only once.
               if (arrive2 == null)
               {
                  arrive = ingameScript.AddLineAtCurrTime(0, "Why are you helping our uncle?", true, null, 1f);
                  ingameScript.AddLineAtCurrTime(0, "Unlimited funds and no oversight", true);
                  laserIntro = ingameScript.AddLineAtCurrTime(0, "Which results in some truly focused damage", true);
                  ingameScript.AddLineAtCurrTime(0, "Behold, it's a laser tower!", true);
                  arrive2 = ingameScript.AddLineAtCurrTime(0, "I hope our shields can deflect that", true, null, 1f);
               }

               if (ingameScript.IsLineDone(laserIntro))
               {
                  // The highlight is refreshed every frame from when laserIntro finishes until
                  // arrive2 finishes and the stage advances.
                  StartHighlightElement(opponent.GetStructure(Structure.Key.LaserTower).Position, "Enemy Laser!");
               }

               if (ingameScript.IsLineDone(arrive2))
               {
                  EndHighlightElement();
                  NextStage();
               }
               break;

         }

         return base.UpdateIntro(delta);
      }


      ////////////////
      // UPDATE SCRIPT
      int built = 0;
      protected override void UpdateScript(float delta)
      {
         Player playah = Structure.PlayerMap[0];
         Player opponent = Structure.PlayerMap[1];
         Camera camera = ViewContext.Active.camera;

         List<GameObj> cannons = opponent.Structures;

         int numMaxedCannons = 0;
         int i;
         for (i = 0; i < cannons.Count; i++)
         {
            if ((cannons[i] as Structure).IsReady)
            {
               ++numMaxedCannons;
               break;
            }
         }

         // Set when any player structure other than a repair center is below half its MaxLife.
         bool playerRepair = false;
         for (int j = 0; j < playah.Structures.Count; j++)
         {
            // Repair centers are skipped, so the hint only shows for other damaged buildings.
            if (!(playah.Structures[j] is RepairCenter) && (playah.Structures[j] as Structure).Life / (playah.Structures[j] as Structure).MaxLife < .5f)
            {
               playerRepair = true;
            }
         }

         // The hint points at the repair center, so it shows only while one stands.
         if (playerRepair && playah.GetStructure(Structure.Key.RepairCenter) != null)
         {
            PointArrowAt(playah.GetStructure(Structure.Key.RepairCenter).Position);
            goalShower.ShowGoal("Repair buildings with the repair center!");
         }
         else
         {
            HideArrow();
            goalShower.ClearGoal();
         }

         initialPause -= delta;
         // Worked timeline: the first tower goes up at (1570, 470) after 5 s, the second at (1145,
         // 220) about 15 s later, and the third at (720, 120) about 25 s after that.
         if (initialPause < 0 && built < 3)
         {
            // The first global behaviour is paused while the AI fetches and builds, and re-enabled
            // when FetchAndBuildAt succeeds.
            opponent.ai.globalBehaviors[0].enabled = false;
            Vector2 cannonPos = new Vector2(1570, 470);
            if (built == 1)
            {
               cannonPos = new Vector2(1145, 220);
            }
            if (built == 2)
            {
               cannonPos = new Vector2(720, 120);
            }
            if (opponent.ai.FetchAndBuildAt(cannonPos, opponent.FindSlotByKey(Structure.Key.LaserTower), delta))
            {
               initialPause = 15 + built * 10;
               opponent.ai.globalBehaviors[0].enabled = true;
               built++;
            }
         }

         // After three towers the AI turns aggressive and earns gold at rate 1 instead of 3, while
         // the player's rate is held at 1.
         if (built >= 3)
         {
            opponent.ai.EnableAggression = true;
            opponent.AutoGoldMod = 1f;
         }
         else
         {
            opponent.AutoGoldMod = 3f;
         }
         playah.AutoGoldMod = 1;

         base.UpdateScript(delta);
      }

      public override void Shutdown()
      {
         base.Shutdown();
      }
   }
}
