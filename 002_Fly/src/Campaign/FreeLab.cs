/*
 * Scripts a campaign level against the "Minion" opponent in which the player learns to capture
 * mines and attack with cannon towers. Init locks upgrading and passive income, parks an "Evil
 * Uncle" airship where the opponent's commander stood and keeps the opponent AI passive.
 * UpdateIntro plays the stage-2 dialogue, walks the opponent's commander to its HQ and flies the
 * airship away. UpdateScript then runs every frame: it counts mines and cannons to choose goal
 * hints and arrows, and once the player holds every mine it gives the opponent's cannons firing
 * behaviours and has the AI add up to two cannons on a timer. After a player win the opponent's
 * commander is steered off to the right.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace Fly.Campaign
{
   class FreeLab : Script
   {
      /// <summary>
      /// Airship spawned in Init; it is set back to null once it has flown past X 2500, so
      /// UpdateIntro stops moving it and Shutdown does not delete it again.
      /// </summary>
      Commander uncleCommander = null;
      bool firstUpdate = true;
      Sprite arrowkeys;
      /// <summary>
      /// Latches true once the selected cannon's ChargeTime differs from lastChargeTime, and from
      /// then on the WASD hint stays hidden.
      /// </summary>
      bool moved = false;
      /// <summary>
      /// Dialogue handles returned by AddLineAtCurrTime. UpdateIntro checks them with IsLineDone to
      /// time the movement, the highlight and the stage change, and a null arrive2 means the second
      /// batch of lines has not been queued yet.
      /// </summary>
      InGameScript.Line arrive;
      InGameScript.Line arrive2;
      InGameScript.Line cannonintro;
      InGameScript.Line minionIntro;
      InGameScript.Line threat;
      /// <summary>
      /// Set after a player win once the opponent's commander passes X 1950; from then on it is
      /// pushed right directly instead of through the AI.
      /// </summary>
      bool escaped = false;
      /// <summary>
      /// Accumulates only while the player has exactly two cannons and the opponent has no
      /// MineCamp; the build prompt appears at 20 seconds.
      /// </summary>
      float promptBuildTimer;
      bool addedBehaviors;
      bool idleHintShown;
      /// <summary>
      /// Latches true the first frame the player owns any mine and is never reset, so the cannon
      /// hints stay enabled even if that mine is lost later.
      /// </summary>
      bool capturedMine;
      int playerStructCount;
      /// <summary>
      /// Set when the player selects the HQ or picks a slot during the "build more" prompt, which
      /// stops that prompt from returning.
      /// </summary>
      bool tryBuildComplete;
      int lastStructureCount;
      float newCannonTimer;
      /// <summary>
      /// Seconds spent in UpdateScript; it also gates the early hints and drives the WASD sprite's
      /// animation frame and pulse.
      /// </summary>
      float totalTime;
      /// <summary>
      /// Seconds for which at least two player cannons have been ready without a break; it drops to
      /// zero on any frame with fewer.
      /// </summary>
      float allButOneIdleTime;
      /// <summary>
      /// Number of extra cannons the opponent AI has placed; it stops at two.
      /// </summary>
      int built;
      InGameScript.Line reload;

      public override void Init()
      {
         // Created here and placed over the player's selected cannon each frame in UpdateScript.
         arrowkeys = new Sprite("UI/Global/btn_wasd", Game1.content);

         fastTime = 300;
         Player playah = Structure.PlayerMap[0];
         Player opponent = Structure.PlayerMap[1];
         opponent.Character = CharacterSelectUI.GetCharacter("Minion");
         playah.AllowUpgrading = false;
         playah.commander.DisableCannon = true;
         playah.AllowUpgrading = false;
         playah.commander.Position = playah.HQ.Position + new Vector2(100, -200);
         // 39 gold with AutoGoldMod 0 gives no passive income until UpdateScript sees the player
         // owning a mine.
         playah.Gold = 39;
         playah.AutoGoldMod = 0;
         playah.commander.ID = 11;
         // The commander's ID was just changed, so the updater's ID map is refreshed for it.
         GOUpdater.RefreshGoIDMapFor(Structure.PlayerMap[0].commander);

         //hide minion
         opponent.commander.DisableCannon = true;
         opponent.commander.SetMoveDir(new Vector2(0, 0));

         // The airship takes the opponent commander's current spot before that commander is moved
         // to (2200, 500).
         uncleCommander = new AirCommander(-1, new UncleAirship(1));
         uncleCommander.Position = opponent.commander.Position;
         uncleCommander.SetMoveDir(new Vector2(-1, 0));
         uncleCommander.AllowReset = false;
         GOUpdater.Add(uncleCommander);

         opponent.commander.Position = new Vector2(2200, 500);

         // A zero opening-book gold target and disabled aggression keep the AI idle until
         // UpdateScript adds its behaviours.
         opponent.ai.OpeningBookGoldTarget = 0;
         opponent.ai.EnableAggression = false;

         ViewContext.Active.camera.Zoom = 1.0f;

         escaped = false;

         playerStructCount = Structure.PlayerMap[0].Structures.Count;

         playah.buildUI.RefreshBuildUI();
         lastStructureCount = Structure.PlayerMap[1].Structures.Count;

         ViewContext.Active.camera.SetCenter(ViewContext.Active.camera.halfScreenSize);

         base.Init();

         // Runs after base.Init so the opponent panel shows the uncle; UpdateIntro switches it to
         // the Minion character once minionIntro finishes.
         UpdateOpponent(1, "Evil Uncle", "Units/uncle");
      }

      protected override bool UpdateIntro(float delta)
      {
         Camera camera = ViewContext.Active.camera;
         Player opponent = Structure.PlayerMap[1];
         Player playah = Structure.PlayerMap[0];

         switch (stage)
         {
            // Dialogue runs only in stage 2, and NextStage is called once arrive2 finishes.
            case 2:
               if (arrive == null)
               {
                  arrive = ingameScript.AddLineAtCurrTime(0, "Ha! I defeat your father and he sends you?", true);
               }
               // The rest of the lines are queued once, after arrive finishes; the non-null
               // arrive2 then acts as the queued flag.
               if (ingameScript.IsLineDone(arrive) && arrive2 == null)
               {
                  ingameScript.AddLineAtCurrTime(0, "The throne will soon be mine!", true);
                  minionIntro = ingameScript.AddLineAtCurrTime(0, "Now, Minion, get over here! ", true);
                  cannonintro = ingameScript.AddLineAtCurrTime(0, "Yes sir?", true);
                  ingameScript.AddLineAtCurrTime(0, "Don't let her destroy your HQ ", true, uncle);
                  arrive2 = ingameScript.AddLineAtCurrTime(0, "Yes sir! I'll defeat her!", true);
               }
               // The commander steers toward a point 200 above its HQ and stops being steered
               // within 40 units, tested squared against 1600.
               if (ingameScript.IsLineDone(minionIntro))
               {
                  UpdateOpponent(1, opponent.Character.def.name, opponent.Character.def.texName);

                  Vector2 HQpos = opponent.HQ.Position + new Vector2(0, -200);
                  Vector2 direction = HQpos - opponent.commander.Position;
                  direction.Normalize();

                  if (Vector2.DistanceSquared(opponent.commander.Position, HQpos) > 40 * 40)
                  {
                     opponent.commander.SetMoveDir(direction);
                  }
               }
               if (ingameScript.IsLineDone(cannonintro))
               {
                  StartHighlightElement(opponent.HQ.Renderable.Center, "Enemy HQ!");
               }
               if (ingameScript.IsLineDone(arrive2))
               {
                  EndHighlightElement();
                  NextStage();
               }

               break;
         }

         // During stage 1 or the first 10 seconds of totalTime, the commander also steers toward a
         // point 100 above the HQ. When both blocks run in the same frame, this SetMoveDir comes
         // last and wins.
         if (ingameScript.IsLineDone(minionIntro))
         {
            if (stage == 1 || totalTime < 10)
            {
               Vector2 HQpos = opponent.HQ.Position + new Vector2(0, -100);
               Vector2 direction = HQpos - opponent.commander.Position;
               direction.Normalize();

               if (Vector2.DistanceSquared(opponent.commander.Position, HQpos) > 40 * 40)
               {
                  opponent.commander.SetMoveDir(direction);
               }

            }

         }

         if (stage >= 2 || ingameScript.IsLineDone(minionIntro))
         {
            if (uncleCommander != null)
            {
               // The airship moves 100 units per second on each axis, up and to the right (about
               // 141 units per second diagonally).
               uncleCommander.Position += new Vector2(1, -1) * 100 * delta;
               if (uncleCommander.Position.X >= 2500)
               {
                  uncleCommander.Delete = true;
                  uncleCommander = null;
               }
            }
         }
         return base.UpdateIntro(delta);
      }

      ////////////////
      // UPDATE SCRIPT
      protected override void UpdateScript(float delta)
      {
         totalTime += delta;
         Player playah = Structure.PlayerMap[0];
         Player opponent = Structure.PlayerMap[1];
         Camera camera = ViewContext.Active.camera;

         // The opponent's gold is reset to 50 every frame.
         opponent.Gold = 50;
         List<GameObj> mines = GOUpdater.GetAllObjsByType(CannonObjType.GoldMine);
         List<GameObj> deposits = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);

         // Counts the player's mines. Any owned mine latches capturedMine and sets the income
         // multiplier to 1.5, and none sets it to 0.
         int numMines = 0;
         for (int i = 0; i < mines.Count; i++)
         {
            if ((mines[i] as GoldMine).PlayerID == playah.ID)
            {
               capturedMine = true;
               ++numMines;
            }
         }
         if (numMines > 0)
         {
            playah.AutoGoldMod = 1.5f;
         }
         else
         {
            playah.AutoGoldMod = 0f;
         }

         Vector2 cannonGoalPos = new Vector2(824, 355);
         

         if (opponent.GetStructure(Structure.Key.CannonTower) == null)
         {
            opponent.commander.SetMoveDir(new Vector2(1, -1));
         }

         GameObj playahCannon = playah.GetStructure(Structure.Key.CannonTower);

         int numPlayerCannons = 0;
         int numMaxedCannons = 0;
         List<GameObj> cannons = GOUpdater.GetAllObjsByType(CannonObjType.CannonTower);
         // Counts the player's cannon towers and, separately, how many of them report IsReady.
         for (int i = 0; i < cannons.Count; i++)
         {
            if ((cannons[i] as Structure).PlayerID == playah.ID)
            {
               if ((cannons[i] as Structure).IsReady)
               {
                  ++numMaxedCannons;
               }
               ++numPlayerCannons;
            }
         }
         
         if (numMaxedCannons >= 2)
         {
            allButOneIdleTime += delta;
         }
         else
         {
            allButOneIdleTime = 0;
         }

         int opponentMines = 0;
         for (int i = 0; i < mines.Count; i++)
         {
            if ((mines[i] as GoldMine).PlayerID == opponent.ID)
            {
               ++opponentMines;
            }
         }

         // show arrow after left click
         arrowkeys.Hide();

         GameObj playerCannon = playah.GetStructure(Structure.Key.CannonTower);
         if (playerCannon != null && playah.SelectedStructure == playerCannon)
         {
            //turn off acrow after right clicks
            if ((playerCannon as CannonTower).ChargeTime != lastChargeTime)
            {
               moved = true;
               lastChargeTime = (playerCannon as CannonTower).ChargeTime;
            }

            if (!moved && playah.InputDevice == InputDevice.Keyboard)
            {
               arrowkeys.Visible = playerCannon.Renderable.Visible;
               // Size is multiplied by (0, -1), so the sprite sits one renderable height above the
               // cannon's centre.
               arrowkeys.Position = playerCannon.Renderable.Center + new Vector2(0, -1) * playerCannon.Renderable.Size;
               arrowkeys.Z = playerCannon.Renderable.Z + .1f;
               // The animation frame advances 5 per second, and the scale pulses between 0.9 and
               // 1.1 through sin(totalTime * 10).
               arrowkeys.CurrAnimation = (int)(totalTime * 5.0f);
               arrowkeys.Scale = new Vector2(1 + (float)Math.Sin(totalTime * 10) * .1f);
            }
         }

         int numCannons = numPlayerCannons;

         Vector2 allButOnePos = Vector2.Zero;
         // Hints start only after 4 seconds and after a mine has been captured. With no cannon
         // while the opponent still holds a mine, the player is told to build one; with a cannon,
         // to dock and aim; once the opponent holds no mine and has two or more structures, the
         // hints clear.
         if (totalTime > 4 && capturedMine)
         {
            if (numCannons < 1 && opponentMines > 0)
            {
               if (playah.slotToFire == null)
               {
                  // The build text shows only when no slot is pending and either nothing or the HQ
                  // is selected.
                  if (playah.SelectedStructure == null || playah.SelectedStructure != null && playah.SelectedStructure.key == Structure.Key.HeadQuarters)
                  {
                     goalShower.ShowGoal("Build a cannon tower near enemy mine!");
                  }
               }

               if (playah.slotToFire != null && playah.slotToFire.key == Structure.Key.CannonTower)
               {
                  goalShower.ShowGoal("Drop cannon near enemy mine!");
               }

               // Casts straight down at X 550 from Y 300 to 800 to find the ground where the arrow
               // points.
               Terrain.LinearCastAccurate(new Vector2(550, 300), new Vector2(550, 800), out allButOnePos);

               PointArrowAt(allButOnePos, BouncyArrow.Direction.Right);
            }

            else if (opponentMines >= 1)
            {
               GameObj playerFrostCannon = playah.GetStructure(Structure.Key.CannonTower);

               // The dock prompt shows only when the player's cannon exists, is ready and is not
               // the selected structure.
               if (playah.SelectedStructure != playerFrostCannon && playerFrostCannon != null && (playerFrostCannon as Structure).IsReady)
               {
                  goalShower.ShowGoal("Dock with the cannon");

                  if (playerFrostCannon != null)
                  {
                     PointArrowAt(playerFrostCannon.Position, BouncyArrow.Direction.Top);
                  }
               }
               else
               {
                  HideArrow();

                  // Aiming instructions need a selected structure that is ready, and the wording
                  // depends on the input device.
                  if (playah.SelectedStructure != null && playah.SelectedStructure.IsReady)
                  {

                     if (playah.InputDevice == InputDevice.Keyboard)
                     {
                        goalShower.ShowGoal("Aim at the mine with W,A,S,D, keys");
                     }
                     else
                     {
                        goalShower.ShowGoal("Aim at the mine with the analog stick");
                     }
                  }
                  else
                  {
                     goalShower.ClearGoal();
                  }
               }
            }

            else if (opponent.Structures.Count >= 2)
            {
               finalGoal -= delta;
               HideArrow();
               goalShower.ClearGoal();
            }
         }

         // Look to build cannons
         int builtAll = numPlayerCannons;
         // The condition is true only with exactly two cannons and no opponent MineCamp.
         if (builtAll >= 2 && builtAll < 3 && opponent.GetStructure(Structure.Key.MineCamp) == null)
         {
            promptBuildTimer += delta;
            if (promptBuildTimer >= 20 && !tryBuildComplete)
            {
               goalShower.ShowGoal("Build more cannon for faster victory!");

               // The arrow points at the HQ until the player selects it or picks a slot, which
               // latches tryBuildComplete.
               if (playah.SelectedStructure != playah.HQ && playah.slotToFire == null)
               {
                  PointArrowAt(playah.HQ.Position, BouncyArrow.Direction.Top);
               }
               else
               {
                  tryBuildComplete = true;
                  HideArrow();
               }
            }
         }


         // With three or more cannons, "Keep your Cannons firing!" shows while two or more have
         // been ready for over 10 seconds. The first frame that is not so latches idleHintShown.
         // For example, reaching three cannons with allButOneIdleTime at 2 latches it at once and
         // the hint never appears.
         if (builtAll >= 3)
         {
            goalShower.ClearGoal();
            HideArrow();

            if (!idleHintShown)
            {
               if (allButOneIdleTime > 10)
               {
                  goalShower.ShowGoal("Keep your Cannons firing!");
               }
               else
               {
                  goalShower.ClearGoal();
                  idleHintShown = true;
               }
            }
         }

         // Runs once, when the player owns every mine; with no mines at all, 0 >= 0 also passes.
         // Each opponent cannon gets two fire behaviours: one limited to 45% of range with
         // overshoot and undershoot factors, and one that fires even when out of range without
         // trying to upgrade.
         if (!addedBehaviors && numMines >= mines.Count)
         {
            List<GameObj> targets = new List<GameObj>(1);
            targets.Add(Structure.PlayerMap[0].commander);
            AI ai = Structure.PlayerMap[1].ai;

            ai.globalBehaviors.Add(new ActivateStructureBehavior(ai));

            for (int i = 0; i < Structure.PlayerMap[1].Structures.Count; ++i)
            {
               if (Structure.PlayerMap[1].GetStructure(i).key == Structure.Key.CannonTower)
               {
                  TargetListFire fireBehave = new TargetListFire(Structure.PlayerMap[1].GetStructure(i));
                  fireBehave.FireEvenIfNotInRange = false;
                  fireBehave.RangePercentage = 0.45f;
                  fireBehave.shotOvershoot = 0.65f;
                  fireBehave.shotUndershoot = 0.15f;
                  ai.behaviorManager.AddBehavior(fireBehave);

                  fireBehave = new TargetListFire(Structure.PlayerMap[1].GetStructure(i));
                  fireBehave.FireEvenIfNotInRange = true;
                  fireBehave.TryUpgradeIfNotInRange = false;
                  ai.behaviorManager.AddBehavior(fireBehave);
               }
            }
            addedBehaviors = true;
         }

         // Extra cannons come first when newCannonTimer passes 15 s, then 35 s (15 + 1 * 20) after
         // the first is placed. While waiting, the first global behaviour and aggression are off,
         // and both are restored when a build succeeds.
         if (addedBehaviors && built < 2)
         {
            newCannonTimer += delta;
            if (newCannonTimer > 15 + built * 20)
            {
               opponent.ai.globalBehaviors[0].enabled = false;
               opponent.ai.EnableAggression = false;
               Vector2 cannonPos = new Vector2(1400, 810);
               if (built == 1)
               {
                  cannonPos = new Vector2(1480, 800);
               }

               // FetchAndBuildAt is called every frame with delta until it reports success, which
               // resets the timer.
               if (opponent.ai.FetchAndBuildAt(cannonPos, opponent.FindSlotByKey(Structure.Key.CannonTower), delta))
               {
                  newCannonTimer = 0;
                  opponent.ai.globalBehaviors[0].enabled = true;
                  opponent.ai.EnableAggression = true;
                  built++;
               }
            }
         }

         // Until the fire behaviours are added, an opponent with no cannon tower keeps rebuilding
         // one at (1310, 850).
         if (opponent.ai.NumStructures(Structure.Key.CannonTower) <= 0 && !addedBehaviors)
         {
            opponent.ai.FetchAndBuildAt(new Vector2(1310, 850), opponent.FindSlotByKey(Structure.Key.CannonTower), delta);
         }

         lastStructureCount = Structure.PlayerMap[1].Structures.Count;
         // The "x btn text container" of the player's structure UI is hidden every frame.
         Structure.PlayerMap[0].structureUI.ui.GetElementByName("x btn text container").Hide(true);
         playerStructCount = playah.Structures.Count;
         base.UpdateScript(delta);
      }

      public override void FirstUpdateOnWinner(Player winner)
      {
         base.FirstUpdateOnWinner(winner);
      }

      #region After Win
      public override bool UpdateAfterPlayerWin(float delta)
      {
         Player playah = Structure.PlayerMap[0];
         Player opponent = Structure.PlayerMap[1];
         Camera camera = ViewContext.Active.camera;

         HideArrow();
         goalShower.ClearGoal();

         // The camera zooms out to 0.8 for the escape.
         camera.SetDesiredZoom(0.8f);
         // The AI walks the commander toward (2000, 100) until it passes X 1950. After that,
         // escaped latches and the commander slides right at 200 units per second.
         if (!escaped)
         {
            opponent.ai.GoTo(new Vector2(2000, 100), delta);
         }

         if (opponent.commander.Position.X > 1950)
         {
            escaped = true;
         }

         if (escaped)
         {
            opponent.commander.Position += new Vector2(200, 0) * delta;
         }

         return base.UpdateAfterPlayerWin(delta);
      }

      #endregion

      public override void Shutdown()
      {
         arrowkeys.Hide();

         // The airship is deleted only if it has not already flown off and been cleared.
         if (uncleCommander != null)
         {
            uncleCommander.Delete = true;
         }

         base.Shutdown();
      }

      /// <summary>
      /// Starts at 10 and is counted down in UpdateScript while the final hint branch is active.
      /// </summary>
      float finalGoal = 10;
      float lastChargeTime = CannonTower.InitialChargeTime;
   }
}
