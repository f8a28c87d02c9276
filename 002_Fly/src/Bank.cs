/*
 * Runs a structure that pays its owner gold on a timer and buys out a targeted enemy structure in
 * three steps. TryActivateActiveSlot records the cost and starts a line that Update grows from the
 * bank toward the target. When the line reaches the target, DoBuyout adds a mark for that
 * structure in a static map that all banks share. The third mark moves the structure to this
 * bank's player. UpdateMarks draws and prunes the marks, and ClearMarks empties them. If a buyout
 * is cancelled because the target is gone or already ours, the recorded cost is refunded.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Fly
{
    /// <summary>
    /// The bank grants gold over time and can buy out enemy Structures.
    /// </summary>
    class Bank : Structure
    {
        /// <summary>
        /// Target picker for the buyout. OnFirstUpdate fills its candidate list with the enemy's
        /// structures, and its target feeds the cost, the label, the camera bounds and the line.
        /// </summary>
        BuildingTargetUI targetUI;
        /// <summary>
        /// Answers true for the Bank type and otherwise defers to Structure's type checks.
        /// </summary>
        public override bool IsType(int type)
        {
            if (type == CannonObjType.Bank)
                return true;

            return base.IsType(type);
        }
        /// <summary>
        /// Starts with the red level-0 texture; SetPlayerID swaps in the owner's colour and level
        /// art. The origin (0.5, 0.9) anchors the sprite near its bottom, and BBox is taken only
        /// after that is set.
        /// </summary>
        public Bank(Slot defSlot)
            : base(defSlot)
        {
            renderable = new Sprite("Buildings/Bank/Upgrad0/whole_red");
            renderable.Show();
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);
            BBox = renderable.BoundingBox;



            targetUI = new BuildingTargetUI();


            
            buyLine = new Sprite("MiscArt/arrowuifill");
            moneyEnd = new Sprite("Buildings/Bank/money");
        }
        /// <summary>
        /// Progress of the buyout against one structure: markCount is the number of completed
        /// buyout lines, and the third one transfers the structure.
        /// </summary>
        class BuyMark
        {
            public int id;
            public Structure s;
            public int markCount = 0;
            public Sprite spr = new Sprite();
            public TextSprite textSpr = new TextSprite();
            public BuyMark()
            {
                spr.SetTexture("UI/Global/coins");

            }
        }

        /// <summary>
        /// Static and keyed by the target structure, so marks left by any bank count toward the
        /// same three.
        /// </summary>
        static Dictionary<Structure, BuyMark> buyMarkMap = new Dictionary<Structure, BuyMark>();
        /// <summary>
        /// Reused scratch list; entries are gathered here during enumeration and removed
        /// afterwards, because removing from a Dictionary while enumerating it throws.
        /// </summary>
        static List<Structure> removeList = new List<Structure>(20);
        internal override float GetEfficiency()
        {
            return 1.0f;
        }

        /// <summary>
        /// Player 0 gets blue textures and any other id gets red; a level outside 0 to 2 keeps the
        /// current texture. Scale shrinks as the level rises: 0.9, 0.75, then 0.65.
        /// </summary>
        public override void SetPlayerID(int p)
        {
            if (p == 0)
            {
                if (level == 0)
                    (renderable as Sprite).SetTexture("Buildings/Bank/Upgrad0/whole_blue");
                if (level == 1)
                    (renderable as Sprite).SetTexture("Buildings/Bank/Upgrade1/whole_blue");
                if (level == 2)
                    (renderable as Sprite).SetTexture("Buildings/Bank/Upgrade2/whole_blue");
            }
            else
            {
                if (level == 0)
                    (renderable as Sprite).SetTexture("Buildings/Bank/Upgrad0/whole_red");
                if (level == 1)
                    (renderable as Sprite).SetTexture("Buildings/Bank/Upgrade1/whole_red");
                if (level == 2)
                    (renderable as Sprite).SetTexture("Buildings/Bank/Upgrade2/red_whole");
            }

            finalScale = new Vector2(0.9f);
            if (level == 1)
                finalScale = new Vector2(0.75f);
            if (level == 2)
                finalScale = new Vector2(0.65f);

            renderable.Scale = finalScale;
            base.SetPlayerID(p);
            // The slot comes from the owning player, so it is looked up again whenever ownership
            // changes; the cost methods read its per-level cost.
            slot = GetPlayer().FindSlotByName("Buyout");
        }
        /// <summary>
        /// Defaults the target to the enemy HQ. With no enemy the target stays null, so the label
        /// shows only the slot cost.
        /// </summary>
        public override void OnFirstUpdate()
        {
            Player enemy = GetEnemyPlayer();
            if (enemy != null)
            {
                targetUI.objs = enemy.Structures;
                targetUI.target = enemy.HQ;
            }
            
            base.OnFirstUpdate();
        }
        /// <summary>
        /// Marks with a count of 1 or 2 on undeleted structures are drawn above them. Marks at 0
        /// (created by Update only for labelling), at 3 or more, or on deleted structures are
        /// hidden and dropped. The scale eases from the 3 set in DoBuyout toward 1.75, which gives
        /// a shrinking pop.
        /// </summary>
        public static void UpdateMarks(float delta)
        {
            removeList.Clear();
            foreach (var v in buyMarkMap)
            {
                var mark = v.Value;
                var strct = v.Key;

                if (mark.markCount < 3 && mark.markCount > 0 && !(v.Key.Delete))
                {
                    // Half the renderable's height above its centre is its top edge in screen
                    // coordinates, and the coin sits 35 units above that.
                    mark.spr.Position = strct.Renderable.Center - strct.Renderable.Size * new Vector2(0, 0.5f) + new Vector2(0, -35);
                    mark.spr.Z = strct.Renderable.Z + 0.2f;
                    mark.spr.Scale = Vector2.Lerp(mark.spr.Scale, new Vector2(1.75f), delta);
                    mark.spr.Show();
                    mark.textSpr.Text = mark.markCount.ToString() + "/3";
                    mark.textSpr.Z = mark.spr.Z + 0.01f;
                    mark.textSpr.Show();
                    mark.textSpr.Position = mark.spr.Center;
                    mark.textSpr.SetFont("SoupOfJustice25", Game1.content);
                    mark.textSpr.Origin = new Vector2(0.5f);
                    mark.textSpr.Color = Color.White;
                    mark.textSpr.DropShadowDist = 1;
                }
                else
                {
                    // Removal is deferred to the loop below so that the dictionary is not modified
                    // while being enumerated.
                    removeList.Add(v.Key);
                    mark.textSpr.Hide();
                    mark.spr.Hide();
                }
            }

            for (int i = 0; i < removeList.Count; i++)
            {
                buyMarkMap.Remove(removeList[i]);
            }
        }
        /// <summary>
        /// True from activation until the line arrives, the buyout is cancelled or the building
        /// shuts down; it also drives moneyEnd's visibility.
        /// </summary>
        bool buyoutStarted;
        /// <summary>
        /// Current length of the line in world units; it grows by 400 per second.
        /// </summary>
        float buyoutLen = 0;
        /// <summary>
        /// Snapshot of the cost at activation, so a refund returns what was charged even if the
        /// target or level changes.
        /// </summary>
        float buyoutCost = 0;
        /// <summary>
        /// Called when the line reaches the target; it always adds a mark and plays the effect and
        /// sound. On the third mark the structure leaves its owner, takes this bank's colour
        /// through SetPlayerID and joins this player. A captured HQ also clears its old owner's HQ
        /// reference.
        /// </summary>
        private void DoBuyout()
        {
            Structure strct = targetUI.target as Structure;

            BuyMark mark;
            if (!buyMarkMap.TryGetValue(strct, out mark))
            {
                mark = new BuyMark();
                buyMarkMap.Add(strct, mark);
            }
            mark.spr.Scale = new Vector2(3);
            mark.markCount++;
            if (mark.markCount >= 3)
            {
                if (strct is Headquarters)
                    strct.GetPlayer().HQ = null;

                strct.GetPlayer().RemoveStructure(strct);
                strct.SetPlayerID(this.playerID);
                this.GetPlayer().AddStructure(strct);

                //a quarter of the structure's value is added to opponent
                GetEnemyPlayer().AddGold(strct.GetValue() * 0.25f, true, strct.Position);
                //set territory scale instantly
                strct.territory.FinalRadius = ContourUI.buildWidth;
                // Sends Back to the target picker once the captured structure is ours.
                targetUI.handleButtonDown(Buttons.Back, GetPlayer());
                SoundMgr.PlaySound("Sound/chaching", 0.5f);
            }
            GEffect newEffect = GEffect.LoadEffectFromFile("Content/Effects/buyout.txt", Game1.content);
            newEffect.Position = strct.Renderable.Center;
            newEffect.Z = strct.Renderable.Z + 0.1f;
            newEffect.Show();
            newEffect.Start();
            newEffect.Scale = new Vector2(2.0f);
            newEffect.Release();

            SoundMgr.PlaySound("Sound/clink", 0.5f);
            // Resets the line so that the next activation starts from zero length.
            EndBuyout();
        }
        /// <summary>
        /// Stops the line without touching cooldown or gold; callers handle those.
        /// </summary>
        private void EndBuyout()
        {
            buyoutStarted = false;
            buyoutLen = 0;
            buyLine.Size = Vector2.Zero;
        }
        /// <summary>
        /// Sets the cooldown back to CoolDownTime after activation zeroed it, then refunds the
        /// snapshot cost. The refund is skipped if the bank has no player.
        /// </summary>
        private void CancelBuyout()
        {
            currCoolDownTime = CoolDownTime;

            EndBuyout();
            if (GetPlayer() != null)
                GetPlayer().AddGold(buyoutCost, true, renderable.Center);
        }
        /// <summary>
        /// Succeeds only when IsReady; it zeroes the cooldown and freezes the cost used for any
        /// later refund.
        /// </summary>
        public override bool TryActivateActiveSlot()
        {
            if (IsReady)
            {
                buyoutStarted = true;
                buyoutLen = 0;
                currCoolDownTime = 0;
                buyoutCost = GetActiveSLotCost();

                return true;
            }
            else
            {
                return false;
            }
        }

        public void SetTarget(GameObj target)
        {
            targetUI.target = target;
        }
        /// <summary>
        /// Forwards every button to the target picker before the base handling.
        /// </summary>
        internal override void handleButtonDown(Buttons button)
        {
            targetUI.handleButtonDown(button, GetPlayer());
            base.handleButtonDown(button);
        }
        /// <summary>
        /// Adds twice the target's cumulative upgrade cost and a distance term to the bank's slot
        /// cost, then divides by three. With a slot cost of 30, target level costs 50 and 100
        /// (levelCost 300) and a distance of 400 (term 20), the result is (30+300+20)/3 ≈ 116.7.
        /// With no target the result is the slot cost alone.
        /// </summary>
        public float GetBuyoutCost(Structure s)
        {
            float strctCost = slot.GetCost(level);

            if(targetUI.target != null)
            {
                //value of current structure
                float distanceCost = Vector2.Distance(s.Position, this.renderable.Center);

                float levelCost = 0;
                for (int i = 0; i <= s.Level; ++i)
                    levelCost += s.DefinitionSlot.GetCost(i);

                levelCost *= 2;

                strctCost += levelCost;
                strctCost += distanceCost / 20;
                strctCost /= 3;
            }

            return strctCost;
        }
        /// <summary>
        /// Same base cost as GetBuyoutCost; the target is cast to Structure before pricing.
        /// </summary>
        public override float GetActiveSLotCost()
        {
            float strctCost = slot.GetCost(level);
            if (targetUI.target != null)
            {
                var strct = targetUI.target as Structure;
                strctCost = GetBuyoutCost(strct);
            }
            return strctCost;
        }
        /// <summary>
        /// Grows the camera bounds to take in the target, so both ends of the line stay in view.
        /// </summary>
        internal override BoundingBox GetCameraBBox()
        {
            BoundingBox newBounds = renderable.BoundingBox;

            if (targetUI.target != null)
                newBounds = MoreMath.Add(newBounds, targetUI.target.BBox);

            return newBounds;
        }
        /// <summary>
        /// Hides every mark and empties the shared map, across all banks.
        /// </summary>
        static internal void ClearMarks()
        {
            foreach (var v in buyMarkMap)
            {
                var mark = v.Value;

                mark.spr.Hide();
                mark.textSpr.Hide();
            }
            buyMarkMap.Clear();
        }

        public override void Update(float delta)
        {
            targetUI.Visible = selected;

            if (targetUI.target != null)
            {
                BuyMark mark;

                // Creates a zero-count mark so the label can show progress; UpdateMarks drops it
                // while it stays at zero.
                if (!buyMarkMap.TryGetValue(targetUI.target as Structure, out mark))
                {
                    mark = new BuyMark();
                    buyMarkMap.Add(targetUI.target as Structure, mark);
                }
                // For example "Buyout  1/3,  116g"; the cost is truncated to an int.
                targetUI.Label = "Buyout  " + mark.markCount + "/3,  " + (int)GetActiveSLotCost() + "g";
            }
            else
                targetUI.Label = "Buyout " + (int)GetActiveSLotCost() + "g";

            targetUI.Color = new Color(100, 255, 100, 225);
            targetUI.Update(delta, renderable.Center, GetPlayer());
            // A Disable buff freezes the gold timer. Before the building is done the timer keeps
            // counting, so the first payout comes as soon as building finishes. Each payout gives
            // 3 + level gold and enlarges the sprite by 20%.
            if (!buffs.IsBuffActive(Buff.Type.Disable))
            {
                const float goldTimeMax = 5f;
                goldTimer += delta;


                if (doneBuilding && goldTimer > goldTimeMax)
                {
                    GetPlayer().AddGold(3 + level, true, Position);
                    renderable.Scale *= 1.2f;
                    goldTimer = 0;
                }
            }

            moneyEnd.Visible = buyoutStarted;


            if (buyoutStarted)
            {
                // Cancels if the target was cleared or already belongs to us, for example after
                // another bank captured it.
                if (targetUI.target == null || (targetUI.target as Structure).PlayerID == this.PlayerID)
                {
                    CancelBuyout();
                }
                else
                {

                    (targetUI.target as Structure).allowDemolish = false;
                    // At 400 units per second, a target 800 units away is reached after 2 seconds.
                    buyoutLen += delta * 400;
                    var dir = targetUI.target.Position - renderable.Position;
                    var dist = dir.Length();
                    dir /= dist;

                    (buyLine as Renderable).Color = new Color(255, 255, 120, 175);
                    buyLine.Origin = new Vector2(0, 0.5f);
                    float angle = (float)Math.Atan2(dir.Y, dir.X);
                    (buyLine as Renderable).Rotation = MoreMath.Lerp((buyLine as Renderable).Rotation, angle, delta * 20);
                    (buyLine as Renderable).Position = renderable.Center;
                    (buyLine as Renderable).Size = Vector2.Lerp((buyLine as Renderable).Size, new Vector2(buyoutLen, 16), delta * 10);
                    (buyLine as Renderable).Z = Terrain.BaseZ + 0.05f;
                    (buyLine as Renderable).Show();

                    (moneyEnd as Renderable).Position = (buyLine as Renderable).Position + dir * buyoutLen;
                    (moneyEnd as Renderable).Z = (buyLine as Renderable).Z + 0.001f;
                    (moneyEnd as Renderable).Size = Vector2.Lerp((moneyEnd as Renderable).Size, new Vector2(48), delta * 10);
                    (moneyEnd as Renderable).Alpha = (buyLine as Renderable).Alpha;
                    // Once the line is longer than the distance to the target, the buyout step
                    // completes.
                    if (buyoutLen > dist)
                    {
                        DoBuyout();
                    }

                    // Every 0.5 s a clink plays, its pitch rising from -0.5 to 0.5 with progress.
                    // The line gets 10 units thicker and the coin grows to 58; the lerps above
                    // ease them back toward 16 and 48.
                    clinkTimer -= delta;
                    if (clinkTimer < 0)
                    {
                        clinkTimer = 0.5f;
                        SoundMgr.PlaySound("Sound/clink", 1.0f, MoreMath.Lerp(-0.5f, 0.5f, MoreMath.Clamp(buyoutLen / dist, 0, 1)));
                        (buyLine as Renderable).Size = new Vector2((buyLine as Renderable).Size.X, (buyLine as Renderable).Size.Y + 10);
                        (moneyEnd as Renderable).Size = new Vector2(58);
                    }

                }
            }

            base.Update(delta);
        }
        Sprite buyLine, moneyEnd;
        float goldTimer = 0f;
        float clinkTimer = 0;
        /// <summary>
        /// A buyout still running at shutdown refunds only half of its recorded cost.
        /// </summary>
        public override void Shutdown()
        {
            if (buyoutStarted)
            {
                buyoutCost *= 0.5f;
                CancelBuyout();
            }
            (moneyEnd as Renderable).Hide();
            (buyLine as Renderable).Hide();
            targetUI.Shutdown();
            base.Shutdown();
        }
    }
}
