/*
 * Drives a computer-controlled player each frame. UpdateStrategy refreshes the shared target list
 * and the nearest free gold deposit, then runs the highest-priority enabled global behavior if
 * there is one. Otherwise it expands toward gold until income reaches OpeningBookGoldTarget, after
 * which it builds beside its own mines. Buying and placing are both done by steering the
 * commander: TryBuyAtHQ walks to the HQ and buys a slot, then BuildAt walks above the chosen spot
 * and fires the builder shot, each gated by a pause timer whose length Difficulty sets. Towers
 * given behaviors by AddDefaultBehaviors pick targets through GetTopTarget, and the endGame flag
 * set in mid-game redirects them at the enemy HQ.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fly
{
    class AI
    {
        public Player player;
        public Player enemyPlayer;
        private World world;
        public Structure.Key keyToBuild;
        /// <summary>
        /// Slot chosen for mid-game building; it persists across frames and is only re-picked when
        /// its category lacks the flag currently needed, or cleared when no mine spot is found.
        /// </summary>
        private Slot slotToBuild = null;
        /// <summary>
        /// Set from the closest uncaptured deposit's InGround flag. When true, UpdateTargets adds
        /// that deposit as a target and ExpandToClosestMine builds an Attack slot instead of a
        /// mine.
        /// </summary>
        private bool blockedMine = false;
        public List<GlobalBehavior> globalBehaviors = new List<GlobalBehavior>();
        /// <summary>
        /// Gold-per-second threshold between the expansion phase and mid-game in UpdateStrategy.
        /// The constructor sets it to twice a small treasure's gold, while Reset sets it to 15.
        /// </summary>
        public float OpeningBookGoldTarget = 0;

        private Random rand = new Random(12345);
        /// <summary>
        /// Scratch list refilled by PickRandomSlotByCategory on each call, so picking a slot does
        /// not allocate a new list every frame.
        /// </summary>
        private List<Slot> slotPicker = new List<Slot>(30);
        public bool paused = false;

        public bool EnableAggression = true;
        /// <summary>
        /// Rebuilt on every UpdateStrategy by UpdateTargets, and read by GetTopTarget for every
        /// tower asking for a target.
        /// </summary>
        public List<GameObj> targets = new List<GameObj>(50);
        private int pathPoint = 0;
        private List<Vector2> minePathPoints = new List<Vector2>(50);
        private float minePathRefresh = 0f;
        private GameObj closestUncapturedMine = null;
        private float repathTimer = 0f;
        /// <summary>
        /// Holds the per-structure behaviors created by AddDefaultBehaviors and is updated once per
        /// UpdateStrategy. Reset replaces it with an empty manager.
        /// </summary>
        public BehaviorManager behaviorManager = new BehaviorManager();

        /// <summary>
        /// Assigning Difficulty goes through its setter, so the pause lengths become 5.5 and 4.5
        /// here and the 3 and 2 field initializers are overwritten. Target selection defaults to
        /// ReturnTarget until targetEvalFunction is replaced.
        /// </summary>
        public AI(Player p, Player e, World w)
        {
            player = p;
            enemyPlayer = e;
            world = w;

            Difficulty = 0;

            OpeningBookGoldTarget = Treasure.GetGoldFor(Treasure.ValueType.Small) * 2f;
            targetEvalFunction = ReturnTarget;
        }

        public int NumStructures(Structure.Key k)
        {
            return NumStructures(k, player.ID);
        }

        /// <summary>
        /// Counts structures with key k owned by player id. id must equal one of the two players'
        /// IDs, or structures stays null and the loop throws. If both players matched, the enemy
        /// list would be used because it is checked second.
        /// </summary>
        public int NumStructures(Structure.Key k, int id)
        {
            int count = 0;
            List<GameObj> structures = null;
            if (id == player.ID)
            {
                structures = player.Structures;
            }
            if (id == enemyPlayer.ID)
            {
                structures = enemyPlayer.Structures;
            }
            for (int i = 0; i < structures.Count; i++)
            {
                Structure struc = structures[i] as Structure;
                if (struc.key == k && struc.PlayerID == id)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Counts own units of the given type strictly inside radius, comparing squared distances
        /// to avoid a square root (radius 100 compares against 10000).
        /// </summary>
        int NumUnitsNearby(Vector2 pos, int unitType, int radius)
        {
            int count = 0;
            for (int i = 0; i < player.Units.Count; i++)
            {
                if (Vector2.DistanceSquared(player.Units[i].Position, pos) < radius * radius && player.Units[i].IsType(unitType))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Pause lengths for HQ activation and for the builder shot; the Difficulty setter
        /// overwrites them. The curr counters start at 3 and 2, so under a shorter pause the first
        /// wait passes immediately, while under difficulty 0 (5.5) the first activation still needs
        /// 2.5 more.
        /// </summary>
        private float activatePause = 3f;
        private float buildPause = 2f;
        private float currActivatePause = 3f;
        private float currBuildPause = 2f;

        /// <summary>
        /// Registers the behaviors matching a structure's key with behaviorManager; keys not listed
        /// get none. The four projectile towers each get two TargetListFire behaviors: one that may
        /// upgrade when the target is out of range, and one that neither upgrades nor fires out of
        /// range. Their aim error is set from difficulty as it is at this call; difficulty 2 leaves
        /// the TargetListFire defaults. Each other listed key maps to exactly one behavior.
        /// </summary>
        public void AddDefaultBehaviors(Structure s)
        {
            if (s.key == Structure.Key.CannonTower || s.key == Structure.Key.MissileTower || s.key == Structure.Key.RollingShotTower || s.key == Structure.Key.FrostTower)
            {
                TargetListFire shootIfInRange = new TargetListFire(s);
                if (difficulty == 0)
                {
                    shootIfInRange.shotOvershoot = .125f;
                    shootIfInRange.shotUndershoot = 0.125f;
                }
                if (difficulty == 1)
                {
                    shootIfInRange.shotOvershoot = 0.025f;
                    shootIfInRange.shotUndershoot = 0.1f;

                }
                shootIfInRange.TryUpgradeIfNotInRange = true;
                behaviorManager.AddBehavior(shootIfInRange);

                TargetListFire shootIfTargetValid = new TargetListFire(s);
                if (difficulty == 0)
                {
                    shootIfTargetValid.shotOvershoot = .025f;
                    shootIfTargetValid.shotUndershoot = 0.025f;
                }
                if (difficulty == 1)
                {
                    shootIfTargetValid.shotOvershoot = .025f;
                    shootIfTargetValid.shotUndershoot = 0.1f;

                }
                shootIfTargetValid.TryUpgradeIfNotInRange = false;
                shootIfTargetValid.FireEvenIfNotInRange = false;
                behaviorManager.AddBehavior(shootIfTargetValid);

            }
            if (s.key == Structure.Key.SapperSchool)
            {
                DemolisherFire df = new DemolisherFire(s);
                behaviorManager.AddBehavior(df);
            }
            if (s.key == Structure.Key.RepairCenter)
            {
                RepairStructure rs = new RepairStructure(s);
                behaviorManager.AddBehavior(rs);
            }
            if (s.key == Structure.Key.ShieldTower)
            {
                ShieldDefense sd = new ShieldDefense(s);
                behaviorManager.AddBehavior(sd);
            }
            if (s.key == Structure.Key.LaserTower)
            {
                LaserFire lf = new LaserFire(s);
                behaviorManager.AddBehavior(lf);
            }
            if (s.key == Structure.Key.HeadQuarters)
            {
                HQMonitor hqm = new HQMonitor(s);
                behaviorManager.AddBehavior(hqm);
            }
            if (s.key == Structure.Key.MassiveMissile)
            {
                WarheadLaunch wl = new WarheadLaunch(s);
                behaviorManager.AddBehavior(wl);
            }
            if (s.key == Structure.Key.Bank)
            {
                BankBuyout bb = new BankBuyout(s);
                behaviorManager.AddBehavior(bb);
            }
        }

        /// <summary>
        /// Returns the valid build spot nearest to pos for slot s, by squared distance. MineCamp
        /// candidates are gold deposit positions; other structures use the contour UI's outpost
        /// spots if floating, or its building spots otherwise. When no candidate passes
        /// IsPositionValidFor, Vector2.Zero is returned, and callers then steer toward that point.
        /// </summary>
        private Vector2 GetBuildPositionClosestToFor(Vector2 pos, Slot s)
        {
            DebugDraw.DrawCircle(pos, 30f, Color.Yellow);
            Vector2 closestPos = Vector2.Zero;
            float closestPosDist = float.MaxValue;

            if (s.key == Structure.Key.MineCamp)
            {
                List<GameObj> buildableLocations = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);
                for (int i = 0; i < buildableLocations.Count; i++)
                {
                    if (player.IsPositionValidFor(buildableLocations[i].Position, s))
                    {
                        Vector2 buildableLoc = buildableLocations[i].Position;
                        float buildableDist = Vector2.DistanceSquared(buildableLocations[i].Position, pos);
                        if (buildableDist < closestPosDist)
                        {
                            closestPosDist = buildableDist;
                            closestPos = buildableLoc;
                        }
                    }
                }
            }
            else
            {
                // The spot count must come from the same list as the getter used in the loop
                // below; both choices key off IsFloating.
                int numSpots = player.contourUI.GetNumOutpostSpots();
                if (!Structure.IsFloating(s.key))
                {
                    numSpots = player.contourUI.GetNumBuildingSpots();
                }
                for (int i = 0; i < numSpots; i++)
                {
                    Vector2 spotPos = Vector2.Zero;
                    if (Structure.IsFloating(s.key))
                    {
                        spotPos = player.contourUI.GetOutpostSpot(i);
                    }
                    else
                    {
                        spotPos = player.contourUI.GetBuildingSpot(i);
                    }
                    if (player.IsPositionValidFor(spotPos, s))
                    {
                        float buildableDist = Vector2.DistanceSquared(spotPos, pos);
                        if (buildableDist < closestPosDist)
                        {
                            closestPosDist = buildableDist;
                            closestPos = spotPos;
                        }
                    }
                }
            }

            return closestPos;
        }

        private bool endGame = false;

        /// <summary>
        /// Looks for an empty ground spot one build width left or right of each owned gold mine and
        /// builds there, preferring the mine nearest the HQ. If no such spot exists it expands
        /// toward more deposits, or sets endGame once at least half the deposits carry mine camps.
        /// </summary>
        private void UpdateMidGame(float delta)
        {
            endGame = false;
            if (EnableAggression)
            {
                if (player.HQ != null && !player.HQ.Delete)
                {
                    SlotDef.Category category = SlotDef.Category.Attack;
                    GameObj topObj = null;
                    Vector2 buildPos = Vector2.Zero;
                    float distTilNow = float.MaxValue;
                    List<GameObj> mines = GOUpdater.GetAllObjsByType(CannonObjType.GoldMine);
                    for (int i = 0; i < mines.Count; i++)
                    {
                        GoldMine m = mines[i] as GoldMine;
                        if (m.PlayerID == player.ID)
                        {
                            //cast left side
                            bool buildThere = false;
                            Vector2 buildPotentialHere = Vector2.Zero;
                            // Probe starts 200 above the mine and one build width to the side,
                            // with X snapped to half a build width. If buildWidth were 100, a mine
                            // at X 1030 gives 930, snapped to 950, cast down 300 units to find the
                            // ground. A free left hit selects Defense.
                            Vector2 endPoint = m.Position + new Vector2(-ContourUI.buildWidth, -200);
                            endPoint.X = MoreMath.RoundToNearest(endPoint.X, ContourUI.buildWidth / 2f);
                            Vector2 checkPoint = endPoint + new Vector2(0, 300);
                            DebugDraw.DrawLine(endPoint, checkPoint, Color.Red);
                            Vector2 hitPoint = Vector2.Zero;
                            if (Terrain.LinearCastAccurate(endPoint, checkPoint, out hitPoint))
                            {
                                GameObj buildingHere = player.GetBuildingInPosition(hitPoint);

                                if (buildingHere == null)
                                {
                                    buildThere = true;
                                    category = SlotDef.Category.Defense;
                                    buildPotentialHere = hitPoint;
                                }
                                else
                                {
                                    DebugDraw.DrawCircle(buildingHere.Position, 35f, Color.Green);
                                }
                            }

                            // The right side is probed second, so when both sides are free the
                            // right hit and the Attack category overwrite the left.
                            endPoint = m.Position + new Vector2(ContourUI.buildWidth, -200);
                            endPoint.X = MoreMath.RoundToNearest(endPoint.X, ContourUI.buildWidth / 2f);
                            checkPoint = endPoint + new Vector2(0, 300);
                            DebugDraw.DrawLine(endPoint, checkPoint, Color.Red);
                            if (Terrain.LinearCastAccurate(endPoint, checkPoint, out hitPoint))
                            {
                                DebugDraw.DrawCircle(hitPoint, 50f, Color.Red);
                                DebugDraw.DrawCircle(hitPoint, 20f, Color.Red);
                                DebugDraw.DrawCircle(hitPoint, 10f, Color.Red);
                                GameObj buildingHere = player.GetBuildingInPosition(hitPoint);

                                if (buildingHere == null)
                                {
                                    buildThere = true;
                                    category = SlotDef.Category.Attack;
                                    buildPotentialHere = hitPoint;
                                }
                                else
                                {
                                    DebugDraw.DrawCircle(buildingHere.Position, 35f, Color.Green);
                                }
                            }
                            if (buildThere)
                            {
                                // Among mines with a free side, the one closest to the HQ wins,
                                // provided the spot is also valid for any structure (null slot).
                                float distFromHQ = Vector2.DistanceSquared(m.Position, player.HQ.Position);
                                if (distFromHQ < distTilNow)
                                {
                                    if (player.IsPositionValidFor(buildPotentialHere, null))
                                    {
                                        distTilNow = distFromHQ;
                                        topObj = m;
                                        buildPos = buildPotentialHere;
                                    }
                                }
                            }
                        }
                    }
                    if (topObj != null)
                    {
                        // Picks a random slot of the needed category. If none exists, Defense
                        // falls back to Attack; an Attack request that failed is simply retried
                        // and may still yield null.
                        if (slotToBuild == null || !slotToBuild.category.HasFlag(category))
                        {
                            slotToBuild = PickRandomSlotByCategory(category);
                            if (slotToBuild == null)
                            {
                                if (category.HasFlag(SlotDef.Category.Defense))
                                {
                                    category = SlotDef.Category.Attack;
                                }
                                slotToBuild = PickRandomSlotByCategory(category);
                            }
                        }

                        if (slotToBuild != null)
                        {
                            // Buys when nothing is held, or when a different slot is held and
                            // income exceeds a twentieth of the slot's level-0 cost (cost 200
                            // needs more than 10 gold per second). Holding another slot on lower
                            // income does nothing this frame.
                            if (player.slotToFire == null || (player.slotToFire != slotToBuild && player.GetGoldPerSec() > slotToBuild.GetCost(0) / 20f))
                            {
                                TryBuyAtHQ(slotToBuild.key, delta);
                                return;
                            }
                            else if (player.slotToFire == slotToBuild)
                            {
                                BuildAt(buildPos, delta);
                                return;
                            }
                        }
                    }
                    else
                    {
                        slotToBuild = null;
                        int goldDeposits = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit).Count;
                        int numMines = NumStructures(Structure.Key.MineCamp);
                        // Integer division: with 5 deposits expansion continues while fewer than 2
                        // mine camps exist. Once enough exist, endGame makes ReturnTarget aim
                        // towers at the enemy HQ.
                        if (numMines < goldDeposits / 2)
                        {
                            ExpandToClosestMine(delta);
                        }
                        else
                        {
                            endGame = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects available slots whose category contains every bit of cat, then picks one
        /// uniformly with Game1.Rand. It returns null when none match; a cat of None would match
        /// every slot.
        /// </summary>
        private Slot PickRandomSlotByCategory(SlotDef.Category cat)
        {
            slotPicker.Clear();
            for (int i = 0; i < player.availableSlots.Count; i++)
            {
                if (player.availableSlots[i].category.HasFlag(cat))
                {
                    slotPicker.Add(player.availableSlots[i]);
                }
            }
            if (slotPicker.Count > 0)
            {
                return slotPicker[Game1.Rand.Next() % slotPicker.Count];
            }
            return null;
        }

        /// <summary>
        /// Two-phase across frames: while the held slot's key differs from s, it walks to the HQ to
        /// buy. Once held, it walks to the valid spot nearest p and fires. It returns true only on
        /// the frame the shot is fired.
        /// </summary>
        public bool FetchAndBuildAt(Vector2 p, Slot s, float delta)
        {
            bool success = false;
            if (player.slotToFire == null || player.slotToFire.key != s.key)
            {
                TryBuyAtHQ(s.key, delta);
            }
            else if (player.slotToFire.key == s.key)
            {
                Vector2 buildPosGuess = GetBuildPositionClosestToFor(p, player.slotToFire);
                success = BuildAt(buildPosGuess, delta);
            }
            return success;
        }

        /// <summary>
        /// Accumulates delta and returns true once the total exceeds activatePause, then restarts
        /// from zero. With a pause of 2 and delta 0.5, calls reach 0.5, 1, 1.5, 2 (not greater) and
        /// return true on the fifth at 2.5. Time only accumulates while this is called.
        /// </summary>
        public bool WaitForActivatePause(float delta)
        {
            currActivatePause += delta;
            if (activatePause < currActivatePause)
            {
                currActivatePause = 0f;
                return true;
            }
            return false;
        }

        public bool WaitForBuildPause(float delta)
        {
            currBuildPause += delta;
            if (buildPause < currBuildPause)
            {
                currBuildPause = 0f;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always steers toward the HQ. Because &amp;&amp; short-circuits left to right, the
        /// activate pause only advances while the HQ is highlighted. If the HQ is not ready when
        /// the pause elapses, the pause is still consumed and restarts.
        /// </summary>
        public void TryBuyAtHQ(Structure.Key k, float delta)
        {
            player.ai.GoTo(player.HQ.Position, delta);
            if (player.HighlightedStructure == player.HQ && WaitForActivatePause(delta) && player.HQ.IsReady)
            {
                Slot s = player.FindSlotByKey(k);
                if (player.TryBuySlot(s))
                {
                    player.HQ.TryActivate();
                }
            }
        }

        /// <summary>
        /// Finds the gold deposit nearest the HQ that has no building from either player and lies
        /// outside enemy territory with a 15-unit margin. The result is cached in
        /// closestUncapturedMine, which is cleared first so a missing HQ leaves it null.
        /// </summary>
        private GameObj UpdateUncapturedMine()
        {
            List<GameObj> mines = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);
            closestUncapturedMine = null;
            float lowDist = float.MaxValue;
            if (player.HQ == null)
            {
                return null;
            }
            for (int i = 0; i < mines.Count; i++)
            {
                if (player.GetBuildingInPosition(mines[i].Position) == null && enemyPlayer.GetBuildingInPosition(mines[i].Position) == null && !enemyPlayer.IsInTerritory(mines[i].Position, 15f))
                {

                    float dist = Vector2.DistanceSquared(player.HQ.Position, mines[i].Position);
                    if (dist < lowDist)
                    {
                        lowDist = dist;
                        closestUncapturedMine = mines[i];
                    }
                }
            }
            if (closestUncapturedMine != null)
            {
                DebugDraw.DrawCircle(closestUncapturedMine.Position, 50f, Color.White);
            }
            return closestUncapturedMine;
        }

        /// <summary>
        /// Expansion step toward closestUncapturedMine. A blocked deposit with no own Attack
        /// structure gets the last Attack slot in the list built near it. An open deposit outside
        /// territory first gets an outpost, then a mine camp. A blocked deposit with an Attack
        /// structure already standing does nothing here; towers fire at it via UpdateTargets.
        /// </summary>
        private void ExpandToClosestMine(float delta)
        {
            if (player.HQ != null && !player.HQ.Delete)
            {
                blockedMine = false;
                if (closestUncapturedMine != null)
                {
                    blockedMine = (closestUncapturedMine as GoldDeposit).InGround;
                }
                bool completedDefSlot = player.GetStructure(SlotDef.Category.Attack) != null;
                if (blockedMine && !completedDefSlot)
                {
                    Slot attSlot = null;
                    for (int i = 0; i < player.availableSlots.Count; i++)
                    {
                        if (player.availableSlots[i].category.HasFlag(SlotDef.Category.Attack))
                        {
                            attSlot = player.availableSlots[i];
                        }
                    }
                    if (attSlot != null)
                    {
                        FetchAndBuildAt(closestUncapturedMine.Renderable.Center, attSlot, delta);
                        return;
                    }
                }
                else if (!blockedMine && closestUncapturedMine != null)
                {
                    if (!player.IsInTerritory(closestUncapturedMine.Position))
                    {
                        Slot s = player.FindSlotByKey(Structure.Key.Outpost);
                        FetchAndBuildAt(closestUncapturedMine.Position, s, delta);
                        return;
                    }
                    Slot mineSlot = player.FindSlotByKey(Structure.Key.MineCamp);
                    FetchAndBuildAt(closestUncapturedMine.Renderable.Center, mineSlot, delta);
                }
            }
        }

        public bool BuildAt(Vector2 pos, float delta)
        {
            //go to a point above the position so that when we place, we build below where we stand
            //fire when we reach the point, 
            Vector2 buildPauseShotTarget = pos + new Vector2(0, -60);
            GoTo(buildPauseShotTarget, delta);
            DebugDraw.DrawCircle(buildPauseShotTarget, 25f, Color.White);
            DebugDraw.DrawCircle(buildPauseShotTarget, 50f, Color.White);

            Vector2 playerPos = player.commander.GetCollisionPosition();
            // The shot waits until the commander is within 45% of a build width horizontally and
            // has a smaller Y than pos. Then the build pause must also elapse, so it returns true
            // only on the firing frame.
            if (Math.Abs(playerPos.X - buildPauseShotTarget.X) < ContourUI.buildWidth * .45f && playerPos.Y < pos.Y)
            {
                if (WaitForBuildPause(delta))
                {
                    player.FireBuilderShot();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Per-frame entry point, skipped while paused. Targets and the uncaptured mine are
        /// refreshed before any behavior runs so towers see current data. After a win that does not
        /// lead back to Campaign, the commander is simply steered along (1, -1).
        /// </summary>
        public void UpdateStrategy(float delta)
        {
            if (paused || GOUpdater.Paused)
            {
                return;
            }
            DebugDraw.DrawText("GOLD: " + player.Gold.ToString(), Color.White);
            Game1.pather.StartPathThread();
            if (PlayingState.winConditionMet && (GameState.GetState(GameStateType.LevelSelect) as LevelSelectState).cachedNextState != GameStateType.Campaign)
            {
                player.commander.SetMoveDir(new Vector2(1, -1));
                return;
            }

            UpdateTargets();
            UpdateUncapturedMine();

            //global behaviors testing override everything
            float lowPri = float.MinValue;
            GlobalBehavior topPriBehavior = null;
            for (int i = 0; i < globalBehaviors.Count; i++)
            {
                if (globalBehaviors[i].enabled)
                {
                    globalBehaviors[i].Update(delta);
                    if (globalBehaviors[i].priority > lowPri && globalBehaviors[i].priority > 0)
                    {
                        lowPri = globalBehaviors[i].priority;
                        topPriBehavior = globalBehaviors[i];
                    }
                }
            }
            behaviorManager.Update(delta);

            if (topPriBehavior != null)
            {
                topPriBehavior.UpdateAsActive(delta);
                DebugDraw.DrawText(topPriBehavior.ToString(), Color.White);
            }
            else if (player.HQ != null)
            {
                endGame = false;
                if (player.GetGoldPerSec() < OpeningBookGoldTarget)
                {
                    ExpandToClosestMine(delta);
                }
                else
                {
                    UpdateMidGame(delta);
                }
            }
        }

        Vector2 dir = Vector2.Zero;
        public List<Vector2> positions = new List<Vector2>();

        /// <summary>
        /// Stops the commander within 10 units of p; otherwise it steers along the unit direction
        /// to p. The distance check also keeps Normalize from running on a zero vector.
        /// </summary>
        public void GoTo(Vector2 p, float delta)
        {
            DebugDraw.DrawText("DEST POINT:" + p.ToString(), Color.White);
            if (Vector2.DistanceSquared(player.commander.GetCollisionPosition(), p) > 10 * 10)
            {
                DebugDraw.DrawCircle(p, 50f, Color.Blue);
                dir = p - player.commander.GetCollisionPosition();
                dir.Normalize();
                player.commander.SetMoveDir(dir);
            }
            else
            {
                player.commander.SetMoveDir(Vector2.Zero);
            }
        }

        /// <summary>
        /// Signature for pluggable target selection: given an attacker and candidates, return the
        /// chosen target or null.
        /// </summary>
        public delegate GameObj targetFinder(Structure attacker, List<GameObj> targetsToSearch);
        public targetFinder targetEvalFunction;

        /// <summary>
        /// Order of the list: the blocked deposit (when known), then every enemy structure, then
        /// every MassiveMissile object regardless of owner.
        /// </summary>
        private void UpdateTargets()
        {
            targets.Clear();
            if (blockedMine && closestUncapturedMine != null)
            {
                targets.Add(closestUncapturedMine);
            }
            for (int i = 0; i < enemyPlayer.Structures.Count; i++)
            {
                targets.Add(enemyPlayer.Structures[i]);
            }
            List<GameObj> massiveMissiles = GOUpdater.GetAllObjsByType(CannonObjType.MassiveMissile);
            for (int i = 0; i < massiveMissiles.Count; i++)
            {
                targets.Add(massiveMissiles[i]);
            }
        }

        public GameObj GetTopTarget(Structure attacker)
        {
            return targetEvalFunction(attacker, targets);
        }

        /// <summary>
        /// Only laser towers can reject a target. It aims the laser at the target, setting laserDir
        /// as a lasting side effect, and rejects it if the beam's end lands within 85 units of any
        /// of the attacker's own structures. Every other attacker type accepts any target.
        /// </summary>
        internal static bool IsTargetValid(Structure attacker, GameObj target)
        {
            bool collides = false;
            if (attacker is LaserTower)
            {
                LaserTower l = attacker as LaserTower;
                l.laserDir = target.Position - attacker.Renderable.Center;
                l.laserDir.Normalize();
                Vector2 endOfLaser = l.GetEndOfLaserPath();
                for (int i = 0; i < attacker.GetPlayer().Structures.Count; i++)
                {
                    if (Vector2.DistanceSquared(endOfLaser, attacker.GetPlayer().Structures[i].Position) < 85f * 85f)
                    {
                        collides = true;
                        break;
                    }
                }

                if (!collides)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        DebugDraw.DrawCircle(endOfLaser, 5 * (i + 1), Color.Red);
                    }
                }
            }

            return !collides;
        }

        /// <summary>
        /// Returns null for an empty list, even in endGame. In endGame, every attacker but a Bank
        /// gets the enemy HQ without a validity check. Otherwise Jails and invalid targets are
        /// skipped, and so are targets whose direction has a dot product of at least 0.8 with (0,
        /// 1), about 37 degrees of straight +Y. A target exactly at the structure's position gives
        /// a NaN direction and is skipped too.
        /// </summary>
        internal GameObj ReturnTarget(Structure structure, List<GameObj> targetsToSearch)
        {
            GameObj target = null;
            if (targetsToSearch.Count > 0)
            {
                if (endGame && structure.key != Structure.Key.Bank)
                {
                    return enemyPlayer.HQ;
                }
                float distTilNow = float.MaxValue;
                for (int i = 0; i < targetsToSearch.Count; i++)
                {
                    if (!(targetsToSearch[i] is Jail) && IsTargetValid(structure, targetsToSearch[i]))
                    {
                        Vector2 dirToTarget = targetsToSearch[i].Position - structure.Position;
                        float length = dirToTarget.Length();
                        dirToTarget /= length;
                        float dot = Vector2.Dot(new Vector2(0, 1), dirToTarget);
                        if (dot < .8f)
                        {
                            if (targetsToSearch[i] is MassiveMissileBase)
                            {
                                // Missiles count at half distance, so a missile 400 away (counted
                                // as 200) beats a structure 250 away.
                                length *= .5f;
                            }
                            if (length < distTilNow)
                            {
                                distTilNow = length;
                                target = targetsToSearch[i];
                            }
                        }
                    }
                }
            }

            return target;
        }
        private int difficulty;

        /// <summary>
        /// 0 gives the slowest pauses (5.5 activate, 4.5 build), 1 gives 2 and 2, and 2 gives 0.25
        /// and 1. Any other value is stored but leaves the pauses unchanged. Towers read difficulty
        /// when their behaviors are created, so later changes do not affect existing towers.
        /// </summary>
        public int Difficulty
        {
            get { return difficulty; }
            set { difficulty = value;
            if ( value == 0 )
            {
              activatePause = 5.5f;
              buildPause = 4.5f;
            }

            if ( value == 1 )
            {
              activatePause = 2f;
              buildPause = 2f;
            }

            if ( value == 2 )
            {
              activatePause = 0.25f;
              buildPause = 1f;
            }
            }
        }

        /// <summary>
        /// Clears per-match state, but leaves slotToBuild, endGame, globalBehaviors and the pause
        /// counters as they are. The new BehaviorManager starts empty, so existing structures have
        /// no behaviors until AddDefaultBehaviors runs for them again.
        /// </summary>
        internal void Reset()
        {
            repathTimer = 0f;
            OpeningBookGoldTarget = 15;
            EnableAggression = true;
            targets.Clear();
            minePathPoints.Clear();
            closestUncapturedMine = null;
            positions.Clear();
            behaviorManager = new BehaviorManager();
            blockedMine = false;
            minePathRefresh = 0f;
        }
    }
}
