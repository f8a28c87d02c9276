/*
 * Runs a tutorial level in which player 0 mines a diamond deposit and upgrades a cannon, while
 * scripted player 1 activates a shield, builds a second shield and cannon, then turns aggressive.
 * Init configures both players before the base Init. UpdateIntro, in stage 2, queues dialogue and
 * highlights the enemy shield. UpdateScript recounts mines and cannon levels each frame, caps
 * enemy gold, steers the goal banner and arrow, and drives the enemy build order through flags
 * that latch once set. After a loss, the camera centres on the player's HQ until a closing line
 * has played.
 */
using Fly;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly.Campaign
{
    class LearnUpgrades : Script
    {
        GameObj workshop;

        Sprite territoryMarker = new Sprite();

        /// <summary>
        /// Seconds to wait, after the player owns two mines, before the upgrade prompts can appear.
        /// </summary>
        float upgradeDelay = 2;
        float arriveTime = 10;

        InGameScript.Line arrive;
        InGameScript.Line needcannonupgrade;
        InGameScript.Line loss;
        int startEnemyCannonNum;
        bool addedBehaviors = false;
        /// <summary>
        /// Adds up time over every frame that meets the "upgrade again" condition and is never
        /// reset. The 10-second threshold can therefore be reached in several separate stretches.
        /// </summary>
        float upgradeAgainTime = 0;
        bool upgraded = false;

        int playerStructCount = 0;
        int lastStructureCount = 0;

        float totalTime = 0;

        /// <summary>
        /// These flags only ever go from false to true, so each step of the enemy script happens
        /// once.
        /// </summary>
        bool activatedShield = false;
        bool built2ndShield = false;
        bool built2ndCannon = false;

        public LearnUpgrades()
        {
            fastTime = 180;
        }

        public override void Init()
        {
            // Indexes players 0 and 1 directly, so both must exist in PlayerMap.
            Structure.PlayerMap[1].Character = CharacterSelectUI.GetCharacter("Minion");
            Structure.PlayerMap[0].commander.DisableCannon = true;
            Structure.PlayerMap[0].commander.Position = new Vector2(350, 500);
            Structure.PlayerMap[0].AllowUpgrading = false;
            Structure.PlayerMap[0].AutoGoldMod = 0;
            // After an ID is changed, RefreshGoIDMapFor is called so lookups by ID find the
            // commander under its new value.
            Structure.PlayerMap[0].commander.ID = 11;
            GOUpdater.RefreshGoIDMapFor(Structure.PlayerMap[0].commander);

            

            Structure.PlayerMap[1].commander.ID = 3;
            GOUpdater.RefreshGoIDMapFor(Structure.PlayerMap[1].commander);
            Structure.PlayerMap[1].commander.DisableCannon = true;
            Structure.PlayerMap[1].commander.SetMoveDir(new Vector2(0, 0));
            Structure.PlayerMap[1].Gold = 150;

            ViewContext.Active.camera.Zoom = 1;

            playerStructCount = Structure.PlayerMap[0].Structures.Count;
            workshop = Structure.PlayerMap[0].HQ;

            // An opening-book gold target of 0 and aggression off keep the enemy passive until its
            // build order in UpdateScript finishes.
            Structure.PlayerMap[1].ai.OpeningBookGoldTarget = 0;
            Structure.PlayerMap[1].ai.EnableAggression = false;
            lastStructureCount = Structure.PlayerMap[1].Structures.Count;

            startEnemyCannonNum = Structure.PlayerMap[1].ai.NumStructures(Structure.Key.CannonTower);

            //Let's reposition the camera to look at our base.
            ViewContext.Active.camera.SetCenter(ViewContext.Active.camera.halfScreenSize);

            // The base Init runs last, after every player and camera setting above.
            base.Init();
        }

        protected override bool UpdateIntro(float delta)
        {
            Camera camera = ViewContext.Active.camera;
            Player enemy = Structure.PlayerMap[1];
            Player player = Structure.PlayerMap[0];

            if (stage == 2)
            {
                // The null check queues the two lines only once. The stage ends when the second
                // line has finished.
                if (arrive == null)
                {
                    ingameScript.AddLineAtCurrTime(0, "Check out my shield, it'll block your shots! ", true, null, -1);
                    arrive = ingameScript.AddLineAtCurrTime(0, "I'll need to upgrade my cannon to get through... ", true, null, 1);
                }

                // Called every frame during stage 2. The enemy must own a shield tower, because
                // the result is used without a null check.
                StartHighlightElement(enemy.GetStructure(Structure.Key.ShieldTower).Renderable.Center, "Enemy Shield!");

                if (ingameScript.IsLineDone(arrive))
                {
                    NextStage();
                }       
            }

            if (stage == 3)
            {
                EndHighlightElement();
            }
            

            // The stage logic above runs before the base intro update on every frame.
            return base.UpdateIntro(delta);
        }

        protected override void UpdateScript(float delta)
        {
            Player player = Structure.PlayerMap[0];
            Player enemy = Structure.PlayerMap[1];
            Camera camera = ViewContext.Active.camera;
            totalTime += delta;

            // While the player's HQ is at level 1 or below, enemy gold is capped at 50; after that
            // the cap is 80. For example, HQ level 2 with 120 gold drops to 80.
            if (player.HQ.Level <= 1 && enemy.Gold > 50)
                enemy.Gold = 50;
            else if (enemy.Gold > 80)
                enemy.Gold = 80;

            var mines = GOUpdater.GetAllObjsByType(CannonObjType.GoldMine);
            var deposits = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);

            // Mine counts are rebuilt from every gold mine on each frame, not tracked between
            // frames.
            int playerMines = 0;
            for (int i = 0; i < mines.Count; i++)
            {
                if ((mines[i] as GoldMine).PlayerID == player.ID)
                    playerMines++;
            }

            // Until a shield is first active, the AI walks to its shield tower and tries to
            // activate it once that tower is its highlighted structure.
            if (activatedShield == false)
            {
                enemy.ai.GoTo(enemy.GetStructure(Structure.Key.ShieldTower).Renderable.Center, delta);

                if (enemy.HighlightedStructure == enemy.GetStructure(Structure.Key.ShieldTower))
                {
                    enemy.HighlightedStructure.TryActivate();
                }
            }

            var shields = GOUpdater.GetAllObjsByType(CannonObjType.Shield);

            if (shields.Count > 0 && (shields[0] as Shield).IsActive())
            {
                activatedShield = true;
            }


            Vector2 shieldpos = new Vector2(824, 355);

            arriveTime -= delta;

            player.GetStructure(Structure.Key.CannonTower);
            int maxLevel = 0;
            GameObj selected = null;
            int numEnemies = enemy.ai.NumStructures(Structure.Key.CannonTower);
            var structs = player.Structures;
            // Picks the player's highest-level cannon tower. Because of >=, ties go to the later
            // one in the list. With levels 0, 1, 1 the last one is chosen, and maxLevel ends at 1.
            for (int i = 0; i < structs.Count; i++)
            {
                if ((structs[i] as Structure).Level >= maxLevel && structs[i] is CannonTower)
                {
                    maxLevel = (structs[i] as Structure).Level;
                    selected = structs[i];
                }
            }

            int enemyMines = 0;
            for (int i = 0; i < mines.Count; i++)
            {
                if ((mines[i] as GoldMine).PlayerID == enemy.ID)
                    enemyMines++;
            }

            // Reapplied every frame, so other changes to these multipliers last only until the
            // next frame.
            enemy.AutoGoldMod = 0.75f;
            player.AutoGoldMod = 2f;

            // Assumes at least one deposit exists. The banner asks for digging while the deposit
            // is still in the ground, and for building a camp once it is not.
            if (playerMines == 1)
            {
                PointArrowAt(deposits[0].Position, BouncyArrow.Direction.Right);
                if ((deposits[0] as GoldDeposit).InGround)
                    goalShower.ShowGoal("Dig to the diamond deposit with a cannon!");
                else
                    goalShower.ShowGoal("Now build a mining camp!");
            }

            if (playerMines == 2 && !upgraded)
            {
                // Runs on the first frame with two mines: it allows upgrading, queues three lines
                // and raises the player's gold to at least 70.
                if (needcannonupgrade == null)
                {
                    player.AllowUpgrading = true;
                    ingameScript.AddLineAtCurrTime(0, "This diamond mine makes twice as much as a gold mine!", true, princess, 1);
                    ingameScript.AddLineAtCurrTime(0, "Now that I'm making so much money...", true, princess, 1);
                    needcannonupgrade = ingameScript.AddLineAtCurrTime(0, "It's time to upgrade a cannon!", true, princess, 1);
                    if (player.Gold < 70)
                        player.Gold = 70;
                }

                upgradeDelay -= delta;
                if (upgradeDelay < 0)
                {
                    // While the lines play, the camera focuses on the chosen cannon with
                    // widescreen bars and the prompts are hidden. After that, the prompts depend
                    // on what is selected.
                    if (ingameScript.IsLineDone(needcannonupgrade))
                    {
                        if (player.SelectedStructure != player.HQ && player.HQ.Level == 0 && player.SelectedStructure == null)
                        {
                            if (player.InputDevice == InputDevice.Keyboard)
                                goalShower.ShowGoal("Use Spacebar to upgrade range and power!");
                            else
                                goalShower.ShowGoal("Use Y to upgrade range and power!");

                            if (selected != null)
                                PointArrowAt(selected.Position);
                        }

                        if (player.SelectedStructure == selected && selected != null)
                        {
                            if (player.InputDevice == InputDevice.Keyboard)
                                goalShower.ShowGoal("Press Spacebar to upgrade!");
                            else
                                goalShower.ShowGoal("Press Y to upgrade!");

                            // Points at an offset from the "x btn" element. The screen point is
                            // converted to world space because PointArrowAt takes world
                            // coordinates.
                            PointArrowAt(ViewContext.Active.camera.ScreenToWorld(player.structureUI.ui.GetElementByName("x btn").ScreenPosition + new Vector2(-10, 30)));
                        }

                        // Any cannon above level 0 ends this section for good.
                        if (maxLevel > 0)
                        {
                            upgraded = true;
                            goalShower.ClearGoal();
                        }
                    }
                    else
                    {
                        if (selected != null)
                            camera.SetDesiredCenter(selected.Position);
                        camera.SetDesiredZoom(1);
                        GameState.SetWideScreen(50);

                        HideArrow();
                        goalShower.ClearGoal();
                    }
                }
            }

            // Build order: a second shield at (1730, 670), then a second cannon at (1570, 840).
            // Each flag latches when the count reaches 2, so losing a building later does not
            // trigger a rebuild.
            if (enemy.ai.NumStructures(Structure.Key.ShieldTower) < 2)
            {
                if(built2ndShield == false)
                {
                    enemy.ai.FetchAndBuildAt(new Vector2(1730, 670), enemy.FindSlotByKey(Structure.Key.ShieldTower), delta);
                }
            }
            else
            {
                built2ndShield = true;

                if (enemy.ai.NumStructures(Structure.Key.CannonTower) < 2)
                {
                    if(built2ndCannon == false)
                        enemy.ai.FetchAndBuildAt(new Vector2(1570, 840), enemy.FindSlotByKey(Structure.Key.CannonTower), delta);
                }
                else
                {
                    built2ndCannon = true;
                }
            }

            // Aggression follows the second-cannon flag every frame. This overrides the false set
            // in Init once that flag is set.
            if (built2ndCannon)
                enemy.ai.EnableAggression = true;
            else
                enemy.ai.EnableAggression = false;

            if (maxLevel >= 1 && built2ndCannon == true)
            {
                // Nags only when the best cannon is exactly level 1, the player has more than 100
                // gold, and the condition has held for over 10 seconds in total.
                if (maxLevel <= 1 && player.Gold > 100)
                {
                    upgradeAgainTime += delta;
                    if (upgradeAgainTime > 10)
                    {
                        goalShower.ShowGoal("Upgrade again for more range and damage!");
                        if (selected != null)
                            PointArrowAt(selected.Position);
                    }
                }
                else
                {
                    goalShower.ClearGoal();
                    HideArrow();
                }

                if (addedBehaviors == false)
                {
                    // Added once. Only cannon towers the enemy owns at this moment get a
                    // TargetListFire behaviour.
                    AI ai = Structure.PlayerMap[1].ai;

                    ai.EnableAggression = true;
                    ai.globalBehaviors.Add(new ActivateStructureBehavior(ai));

                    for (int i = 0; i < Structure.PlayerMap[1].Structures.Count; i++)
                    {
                        if (Structure.PlayerMap[1].GetStructure(i).key == Structure.Key.CannonTower)
                        {
                            TargetListFire bloop = new TargetListFire(Structure.PlayerMap[1].GetStructure(i));
                            bloop.FireEvenIfNotInRange = true;
                            bloop.TryUpgradeIfNotInRange = true;
                            ai.behaviorManager.AddBehavior(bloop);
                        }
                    }

                    addedBehaviors = true;
                }

            }

            lastStructureCount = Structure.PlayerMap[1].Structures.Count;
            playerStructCount = player.Structures.Count;
            
            base.UpdateScript(delta);
        }

        public override void FirstUpdateOnWinner(Player winner)
        {
            base.FirstUpdateOnWinner(winner);
        }

        public override bool UpdateAfterPlayerLoss(float delta)
        {
            ViewContext.Active.camera.SetDesiredZoom(1.6f);

            // workshop is the player's HQ, assigned in Init, so this path follows the fortress
            // after a loss.
            if (workshop.Delete)
            {
                ViewContext.Active.camera.SetDesiredCenter(workshop.Position);
                

                // The null check keeps the line from being added again on later frames.
                if (loss == null)
                {
                    loss = ingameScript.AddLineAtCurrTime(0.5f, "Our fortress is ruined!");
                }
            }

            // Returning true ends the loss sequence once the line has finished.
            if (ingameScript.IsLineDone(loss))
            {
                return true;
            }

            return false;
        }

        public override void Shutdown()
        {
            territoryMarker.Hide();
            base.Shutdown();
        }
    }
}
