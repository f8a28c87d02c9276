/*
 * Runs a shield tutorial level against a scripted Minion opponent. Init sets up the AI player
 * (index 1) with 50 gold, no passive income and an extra structure-activation behavior, then hands
 * over to the base script. During intro stage 2, UpdateIntro queues a short dialogue, highlights
 * the player's shield tower and advances the stage once the last line finishes. UpdateScript then
 * runs each frame: it sets gold rates and caps the AI's gold, guides the player toward activating
 * the shield, and has the AI build up to three cannon towers at fixed points on a lengthening
 * timer.
 */
#region Using Statements
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Fly;
#endregion

namespace Fly.Campaign
{
    class UseShield : Script
    {
        public UseShield()
        {
            fastTime = 240;
        }

        float totalTime = 0f;
        /// <summary>
        /// Time left before the AI's next scripted cannon tower; it counts down in UpdateScript and
        /// is reset after each build.
        /// </summary>
        float initialPause = 15;

        InGameScript.Line arrive;
        InGameScript.Line arrive2;
        InGameScript.Line minionIntro;
        InGameScript.Line shieldIntro;

        /// <summary>
        /// Number of scripted cannon towers the AI has finished, from 0 to 3; it picks the build
        /// target, and building stops at 3.
        /// </summary>
        int built = 0;
        /// <summary>
        /// Set once any active shield owned by the player is found and never cleared, so the
        /// activation goal stays finished.
        /// </summary>
        bool activatedShield = false;

        public override void Init()
        {
            Player ai = Structure.PlayerMap[1];

            ai.Character = CharacterSelectUI.GetCharacter("Minion");

            ai.Gold = 50;
            Player player = Structure.PlayerMap[0];

            // Both players start with no passive gold; UpdateScript sets the rates it wants on its
            // first frame.
            player.AutoGoldMod = 0;
            ai.AutoGoldMod = 0;

            ai.ai.globalBehaviors.Add(new ActivateStructureBehavior(ai.ai));

            ai.ai.Difficulty = 0;

            ai.ai.OpeningBookGoldTarget = 0;

            base.Init();
        }
        protected override bool UpdateIntro(float delta)
        {
            totalTime += delta;
            
            Player ai = Structure.PlayerMap[1];
            Player player = Structure.PlayerMap[0];

            Camera camera = ViewContext.Active.camera;

            if (stage == 2)
            {
                // The null check on shieldIntro makes this block run once, so the dialogue is
                // queued a single time; all five lines start at the current time and InGameScript
                // shows them one after another in the order added, each waiting for a button
                // press.
                if (shieldIntro == null)
                {
                    ingameScript.AddLineAtCurrTime(0, "Quick update, I captured your brother", true, uncle, -1);
                    ingameScript.AddLineAtCurrTime(0, "Help!", true, brother, -1);
                    ingameScript.AddLineAtCurrTime(0, "Minion, why isn't she defeated yet? Get to it!", true, uncle, -1);

                    shieldIntro = ingameScript.AddLineAtCurrTime(0, "Right! I'll bombard you with cannons!", true, null, -1);
                    arrive2 = ingameScript.AddLineAtCurrTime(0, "Not so fast, I've got a shield now!", true);
                }

                // While the Minion's line is done but the player's reply is not, the highlight is
                // issued again every frame.
                if (ingameScript.IsLineDone(shieldIntro))
                {
                    StartHighlightElement(player.GetStructure(Structure.Key.ShieldTower).Renderable.Center, "Your Shield");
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
            Player player = Structure.PlayerMap[0];
            Player ai = Structure.PlayerMap[1];

            Camera camera = ViewContext.Active.camera;

            // Rates are set every frame, giving the player more passive gold than the AI.
            player.AutoGoldMod = 1.25f;
            ai.AutoGoldMod = .9f;

            AI aiScript = ai.ai;

            // Caps the AI's gold at 65 while the player's HQ is level 1 or below, and at 80
            // otherwise; e.g. with HQ level 1 and 72 gold the AI drops to 65, while with HQ level
            // 2 it keeps 72.
            if (player.HQ.Level <= 1 && ai.Gold > 65)
                ai.Gold = 65;
            else if (ai.Gold > 80)
                ai.Gold = 80;

            // Check if player activated the shield
            List<GameObj> shields = GOUpdater.GetAllObjsByType(CannonObjType.Shield);
            for (int k = 0; k < shields.Count; k++)
            {
                if ((shields[k] as Shield).IsActive() && (shields[k] as Shield).Owner == player.ID)
                {
                    activatedShield = true;
                }
            }

            // Gets player to activate the shield
            if (!activatedShield)
            {
                // With nothing selected the arrow points at the shield tower; with the tower
                // selected it points at its "a btn" button, offset (-10, 40) on screen and
                // converted to world space. With any other structure selected, neither branch runs
                // and the goal and arrow are not updated here.
                if (player.SelectedStructure == null)
                {
                    goalShower.ShowGoal("Activate the shield");
                    PointArrowAt(player.GetStructure(Structure.Key.ShieldTower).Position);
                }
                if (player.SelectedStructure != null && player.SelectedStructure.key == Structure.Key.ShieldTower)
                {
                    goalShower.ShowGoal("Activate the shield");
                    PointArrowAt(camera.ScreenToWorld(player.structureUI.ui.GetElementByName("a btn").ScreenPosition + new Vector2(-10, 40)));
                }
            }
            else
            {
                goalShower.ClearGoal();
                HideArrow();
            }

            List<GameObj> lasers = GOUpdater.GetAllObjsByType(CannonObjType.LaserTower);
            for (int k = 0; k < lasers.Count; k++)
            {
                if ((lasers[k] as Structure).IsReady)
                {
                    break;
                }
            }


            initialPause -= delta;
            // While a scripted tower is pending, the AI's first global behavior and its aggression
            // are switched off, and they are switched back on once FetchAndBuildAt reports
            // success.
            if (initialPause < 0 && built < 3)
            {
                ai.ai.globalBehaviors[0].enabled = false;
                ai.ai.EnableAggression = false;

                // Build targets by count: first (980, 500), second (1230, 330), third (1450, 600).
                Vector2 target = new Vector2(980, 500);
                if (built == 1)
                    target = new Vector2(1230, 330);
                if (built == 2)
                    target = new Vector2(1450, 600);

                if (ai.ai.FetchAndBuildAt(target, ai.FindSlotByKey(Structure.Key.CannonTower), delta))
                {
                    // The pause grows with each tower: 20 after the first (built 0) and 45 after
                    // the second (built 1); after the third, built reaches 3 and no more building
                    // happens.
                    initialPause = 20 + built * 25;
                    ai.ai.globalBehaviors[0].enabled = true;
                    ai.ai.EnableAggression = true;
                    built++;
                }
            }

            base.UpdateScript(delta);
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }

    }
}
