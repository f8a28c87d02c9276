/*
 * Runs the opening tutorial mission and defines UnlockCard, a card sprite with a pulsing flash and
 * a spinning sparkle. The mission removes the second player's base and binds chain anchors to the
 * player's airship through ID 5, and the chains break once the ship flies above a fixed height.
 * Each frame, UpdateScript counts the mines the player owns and uses that count to drive goal
 * text, arrows, camera framing and queued dialogue. The player wins once the three-mine line
 * finishes. After the win, a scripted airship crashes into terrain and drops an actor, and the
 * actor's final line releases the post-win sequence.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly.Campaign
{
    /// <summary>
    /// Wraps three sprites: the card, a copy drawn just above it as a pulsing flash, and a rotating
    /// sparkle behind it. Update has to run every frame to keep the flash and the sparkle on the
    /// card.
    /// </summary>
    class UnlockCard
    {
        protected Sprite card;
        protected Sprite cardFlash;
        protected Sprite cardSparkleBack;
        float totalTime;

        public UnlockCard()
        {
            card = new Sprite("MiscArt/Unlocks/card", Game1.content);
            // The flash uses the card's own texture, so it covers the card exactly once Update
            // copies the card's size and position onto it.
            cardFlash = new Sprite("MiscArt/Unlocks/card", Game1.content);
            cardSparkleBack = new Sprite("shotmark", Game1.content);
        }

        public Microsoft.Xna.Framework.Vector2 GetCardPos()
        {
            return card.Position;
        }

        public void ShowCardAt(Vector2 p)
        {
            card.Position = p;

            // Only a hidden card has its size and the sparkle's size zeroed before showing; a card
            // that is already visible is just moved.
            if (!card.Visible)
            {
                card.Size = Microsoft.Xna.Framework.Vector2.Zero;
                cardSparkleBack.Size = Microsoft.Xna.Framework.Vector2.Zero;
            }

            card.Show();
            cardSparkleBack.Show();
        }

        public void HideCard()
        {
            card.Hide();
            cardSparkleBack.Hide();
            cardFlash.Hide();
        }

        public void Update(float delta)
        {
            totalTime += delta;

            // Z order is reset every frame: the card at 0.9, the flash 0.001 in front of it and
            // the sparkle 0.0001 behind it.
            card.Z = .9f;
            cardFlash.DrawIterations = 1;
            cardFlash.Z = card.Z + .001f;

            // Lerping by delta * 5 closes a fixed share of the remaining gap each frame. At 60
            // frames per second that is about 8% per frame toward full scale, while the sparkle
            // closes only about 1.7% per frame toward 0.25.
            card.Scale = Vector2.Lerp(card.Scale, Vector2.One, delta * 5);
            cardSparkleBack.Scale = Vector2.Lerp(cardSparkleBack.Scale, new Vector2(.25f,.25f), delta);

            cardSparkleBack.Z = card.Z - .0001f;

            cardSparkleBack.Position = card.Position;
            cardSparkleBack.Rotation += delta * 3;

            // sin * .5 + .5 already lies in 0..1, so the clamp never changes it. Alpha therefore
            // swings between 0 and 125 with a period of about 1.26 s. For example, at totalTime 0
            // the rate is 0.5 and alpha is 62.
            var rate = MoreMath.Clamp((float)Math.Sin(totalTime*5)*.5f + .5f, -1, 1);
            cardFlash.Alpha = (byte)(rate * 125);
            cardFlash.Position = card.Position;
            cardFlash.Size = card.Size;
            // Flash visibility follows the card on every frame.
            cardFlash.Visible = card.Visible;
        }
    }


    class IntroAirship : Script
    {
        Sprite wreckage = new Sprite();

        GEffect warsmoke;
        AirCommander kingCommander;

        SoundMgr.SoundInstance helicopter;

        Actor kingActor;

        InGameScript.Line arrive;
        InGameScript.Line needoutpost;
        InGameScript.Line hearThat;
        
        InGameScript.Line kingcommand;
        InGameScript.Line donetext;
        InGameScript.Line goldovertime;
        InGameScript.Line otherdeposits;

        Sprite arrowkeys;

        /// <summary>
        /// The camera follows the airship until the player first selects a structure; nothing sets
        /// this back to true.
        /// </summary>
        bool followship = true;

        public override void Init()
        {
            arrowkeys = new Sprite("UI/Global/btn_wasd", Game1.content);

            var me = Structure.PlayerMap[1];
            var player = Structure.PlayerMap[0];

            player.Gold = 20;
            // Gives the player's commander a known ID and refreshes the ID map, so the chain
            // anchors below can target it by that ID.
            player.commander.ID = 5;
            GOUpdater.RefreshGoIDMapFor(player.commander);

            // Every ChainAnchor among the structures is pointed at ID 5, the player's commander.
            var chainAnchors = GOUpdater.GetAllObjsByType(CannonObjType.Structure);
            for (int i = 0; i < chainAnchors.Count; ++i)
            {
                if (chainAnchors[i] is ChainAnchor)
                    (chainAnchors[i] as ChainAnchor).SetTargetID(5);
            }
            // The second player loses its default territory and HQ, and its AI has aggression and
            // the opening-book gold target turned off.
            me.defaultTerritory.Delete = true;
            me.HQ.Delete = true;
            me.ai.EnableAggression = false;
            me.ai.OpeningBookGoldTarget = 0;
            me.RemoveStructure(me.HQ);

            (player.commander as AirCommander).animate = false;
            // Y 675 sits below the 620 line that UpdateScript uses to break the chains, so the
            // player has to fly upward to break free.
            player.commander.Position = new Vector2(400, 675);

            warsmoke = GEffect.LoadEffectFromFile("Content/Effects/warsmoke.txt", Game1.content);

            helicopter = SoundMgr.GetInstance("Sound/helicopter");

            base.Init();

            UpdateOpponent(1, "Note from Dad", "MiscArt/notefromdad");

            UpdateGoal("Build 3 Mining Camps");

            skipSlowMo = true;
        }

        protected override bool UpdateIntro(float delta)
        {
            Camera cam = ViewContext.Active.camera;

            var me = Structure.PlayerMap[1];
            var player = Structure.PlayerMap[0];

            var amp = Game1.scenery;

            // These header changes run on every intro frame: they hide the second player's
            // commander and flag, and replace the versus caption with "Receives".
            me.commander.Renderable.Visible = false;
            campaignUI.GetElementByName("player2").GetElementByName("flag").Sprite.Alpha = 0;
            campaignUI.GetElementByName("vstext").Text = "Receives";

            if (stage == 2)
            {
                // arrive guards the dialogue so the four lines are queued only once; the last one,
                // "Sure!", ends the stage.
                if (arrive == null)
                {
                    ingameScript.AddLineAtCurrTime(0, "Dear Princess, your new airship is ready!");
                    ingameScript.AddLineAtCurrTime(0, "I've been called away on urgent business");
                    ingameScript.AddLineAtCurrTime(0, "Can you help out while I'm gone?");
                    arrive = ingameScript.AddLineAtCurrTime(0, "Sure!", true, null, 1);
                }

                // Re-issued every frame in stage 2 until the reply line finishes.
                StartHighlightElement(player.commander.Position, "Your airship!");

                if (ingameScript.IsLineDone(arrive))
                {
                    EndHighlightElement();
                    NextStage();
                }
            }
            // Stage 3 waits one frame, until the base's stage 3 step has hidden the portraits.
            else if (stage == 3 && !campaignUI.GetElementByName("player1").Visible)
            {
                cam.SetDesiredZoom(1.2f);
                // Before animation is enabled, the ship is put back at its start point. The ready
                // effect is placed just behind it (Z minus 0.0001) at double scale.
                player.commander.Position = new Vector2(400, 675);
                var eff = GEffect.LoadEffectFromFile("Content/Effects/structureready.txt", Game1.content);
                eff.Z = player.commander.Renderable.Z - .0001f;
                eff.Position = player.commander.Position;
                eff.Scale = new Vector2(2);

                eff.Show();
                eff.Start();
                eff.Release();

                airshipOn = true;
                (player.commander as AirCommander).animate = true;
                UpdateGoal("Build 3 Mining Camps");
                NextStage();
            }

            return base.UpdateIntro(delta);
        }

        bool moved;

        bool capturedMine;
        bool chainsBroken;

        bool airshipOn;

        bool droppedKing;

        float flasher;

        float totalTime;

        float breakTimer;

        protected override void UpdateScript(float delta)
        {
            totalTime += delta;
            var player = Structure.PlayerMap[0];
            var me = Structure.PlayerMap[1];
            var cam = ViewContext.Active.camera;

            // moved latches to true on the first frame with a nonzero move direction and never
            // resets, so the key hint disappears for good after the first move.
            if (player.commander.lastMoveDir != Vector2.Zero)
                moved = true;


            // The hint appears only for keyboard players and is drawn one sprite-height above the
            // ship's center. It cycles animation frames at five per second and pulses in scale by
            // ±10%.
            if (!moved && player.InputDevice == InputDevice.Keyboard)
            {
                arrowkeys.Visible = player.commander.Renderable.Visible;
                arrowkeys.Position = player.commander.Renderable.Center + new Vector2(0, -1) * player.commander.Renderable.Size;
                arrowkeys.Z = player.commander.Renderable.Z + .1f;
                arrowkeys.CurrAnimation = (int)(totalTime * 5.0f);
                arrowkeys.Scale = new Vector2(1) + new Vector2((float)Math.Sin(totalTime * 10) * .1f);
            }
            else
            {
                arrowkeys.Hide();
            }

            if (!chainsBroken)
            {
                // Above Y 620 the controller rumbles and breakTimer accumulates. breakTimer is
                // never reset, so time spent above the line adds up across several attempts. The
                // chains break once the total passes 0.25 s in a frame where the ship is moving.
                if (player.commander.Position.Y < 620)
                {
                    Game1.input.SetVibration(player.InputDevice, .2f, .2f, .1f);
                    breakTimer += delta;
                    if (breakTimer > .25f && player.commander.lastMoveDir.Length() > 0)
                    {
                        var anchors = GOUpdater.GetAllObjsByType(CannonObjType.Structure);
                        for (int i = 0; i < anchors.Count; ++i)
                        {
                            if (anchors[i] is ChainAnchor)
                                (anchors[i] as ChainAnchor).BreakChain();
                        }

                        ViewContext.Active.camera.Shake(.25f, 5);
                        // chainsBroken latches, so the break, shake and sound happen a single
                        // time.
                        chainsBroken = true;
                        SoundMgr.PlaySound("Sound/chainbreak", .5f);
                    }
                }
            }

            var gm = GOUpdater.GetAllObjsByType(CannonObjType.GoldMine);

            var gd = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);

            // Counts the gold mines owned by player 0 on this frame. Below 1 mine the camera is
            // boxed in; from 1 the gold rate doubles and the player UI shows; below 2 the camera
            // follows the ship; at 3 the closing line is queued.
            int myMines = 0;
            for (int i = 0; i < gm.Count; ++i)
            {
                if ((gm[i] as GoldMine).PlayerID == player.ID)
                {
                    capturedMine = true;
                    myMines++;
                }
            }

            // The camera bounds start as the world box extended 200 units downward. With no mine
            // owned they shrink to a fixed box from the origin to (1500, 1524).
            var bnox = WorldManager.world.BBox;
            bnox.Max.Y += 200;


            if (player.SelectedStructure != null)
                followship = false;

            if (myMines < 2)
            {
                cam.MoveSpeed = 5;
                cam.SetDesiredZoom(1.0f);
                if (followship)
                    cam.SetDesiredCenter(player.commander.Position);
            }

            if (myMines < 1)
            {
                bnox = new BoundingBox(
                    new Vector3(0, 0, 0),
                    new Vector3(1500,  1524, 0)
                    );
            }
            else
            {
                // Set every frame while at least one mine is owned.
                player.AutoGoldMod = 2.0f;
            }

            // Guidance starts only after the chains are broken and more than 3 s of script time
            // has passed.
            if (chainsBroken && totalTime > 3)
            {
                if (myMines <= 0)
                {
                    // The first-mine hints follow the build flow: the HQ first, then the Mining
                    // Camp button converted from screen to world space, then the second gold
                    // deposit, gd[1]. Later checks overwrite earlier goal text in the same frame.
                    if (player.slotToFire == null && player.HighlightedStructure == null && player.HQ != null)
                    {
                        goalShower.ShowGoal("Dock with your HQ");
                        PointArrowAt(player.HQ.Position, BouncyArrow.Direction.Bottom | BouncyArrow.Direction.Left);
                    }

                    if (player.SelectedStructure != null && player.slotToFire == null)
                    {
                        goalShower.ShowGoal("Buy a Mining Camp");
                        PointArrowAt(cam.ScreenToWorld(player.buildUI.buildUI.GetElementByName("Mining Camp").GetElementByName("building").Sprite.Center), BouncyArrow.Direction.Top);
                    }

                    if (player.slotToFire != null && player.slotToFire.key == Structure.Key.MineCamp)
                    {
                        // Placement counts as in territory with a 90-unit tolerance around the
                        // ship.
                        if (player.IsInTerritory(player.commander.Position, 90f))
                        {
                            goalShower.ShowGoal("Build mine camp on gold deposit");
                        }
                        else
                        {
                            goalShower.ShowGoal("Must be in territory!");
                        }

                        PointArrowAt(gd[1].Position);
                    }
                }

                if (myMines > 0)
                {
                    HideArrow();
                    goalShower.ClearGoal();

                }

                if (myMines == 1)
                {
                    // needoutpost is the last of the four lines, and it guards the queueing so it
                    // happens once, on the first frame with exactly one mine.
                    if (needoutpost == null)
                    {
                        goldovertime = ingameScript.AddLineAtCurrTime(0, "Now we'll gain gold over time!", true, princess, 1);
                        otherdeposits = ingameScript.AddLineAtCurrTime(0, "On to the other gold deposits!", true, princess, 1);
                        ingameScript.AddLineAtCurrTime(0, "But they're outside our blue territory", true, princess, 1);
                        needoutpost = ingameScript.AddLineAtCurrTime(0, "I'll need to build a territory balloon", true, princess, 1);
                    }
                }


                // While the outpost line is unfinished, the camera pans to the first deposit after
                // the gold line. After the deposits line it returns to the HQ at zoom 0.9. flasher
                // starts at 0, so territories flash at once and then every 0.75 s.
                if (goldovertime != null )
                {
                    if (!ingameScript.IsLineDone(needoutpost))
                        if (ingameScript.IsLineDone(goldovertime))
                        {
                            cam.SetDesiredCenter(gd[0].Position);

                            if(ingameScript.IsLineDone(otherdeposits))
                            {
                                cam.SetDesiredZoom(.9f);
                                cam.SetDesiredCenter(player.HQ.Position);

                                flasher -= delta;
                                if (flasher < 0)
                                {
                                    player.FlashTerritories();
                                    flasher = .75f;
                                }
                            }
                        }
                }

                if (needoutpost != null  )
                {
                    if (ingameScript.IsLineDone(needoutpost))
                    {
                        if (myMines < 2)
                        {
                            // Balloon guidance runs only while the player has fewer than two mines
                            // and gd[0] lies outside their territory; otherwise the goal text is
                            // cleared.
                            if(!player.IsInTerritory(gd[0].Position, Player.territoryCheckTolerance))
                            {
                                bool balloonSel = player.slotToFire != null && player.slotToFire.key == Structure.Key.Outpost;
                                // The HQ hint needs a fully built HQ and no territory marker
                                // anywhere in the world.
                                if (player.SelectedStructure == null && !balloonSel && player.HQ != null && player.HQ.FullyBuilt &&
                                    GOUpdater.GetAllObjsByType(CannonObjType.TerritoryMarker).Count <= 0)
                                {
                                    goalShower.ShowGoal("Buy a territory balloon");
                                    PointArrowAt(player.HQ.Position);
                                }
                                if (player.SelectedStructure != null && !balloonSel)
                                {
                                    goalShower.ShowGoal("Buy a territory balloon");
                                    PointArrowAt(cam.ScreenToWorld(player.buildUI.buildUI.GetElementByName("Territory Balloon").GetElementByName("building").Sprite.Center + new Vector2(10, -5)), BouncyArrow.Direction.Right);
                                }
                                if (player.slotToFire != null && balloonSel)
                                {
                                    goalShower.ShowGoal("Expand territory to cover mine!");
                                    // Points at a fixed world position.
                                    PointArrowAt(new Vector2(1150, 612));
                                }
                            }
                            else
                            {
                                goalShower.ClearGoal();
                            }
                        }
                        else
                        {
                            goalShower.ClearGoal();
                        }
                    }
                }

            }

            if (myMines >= 3)
            {
                // donetext guards this block so the sound starts once, at volume 0.1, together
                // with the closing line.
                if (donetext == null)
                {
                    helicopter.Play();
                    helicopter.Volume = .1f;
                    helicopter.Pitch = 1f;
                    donetext = ingameScript.AddLineAtCurrTime(0, "What's that noise?", true, princess, 1);
                }

                goalShower.ClearGoal();
                HideArrow();
            }

            // Runs every frame, so once playing the helicopter fades up by delta per second and
            // reaches full volume about 0.9 s after starting at 0.1.
            helicopter.Volume = MoreMath.Clamp(helicopter.Volume + delta, 0, 1);

            if (myMines >= 1)
            {
                // The player UI appears with the first mine, but its Efficiency and Speed elements
                // stay hidden.
                player.playerUI.Show();
                player.playerUI.playerUI.GetElementByName("Efficiency").Hide();
                player.playerUI.playerUI.GetElementByName("Speed").Hide();
            }
            else
                player.playerUI.Hide();

            // The clamp comes after every camera move above, so it has the last word on framing.
            cam.ClampTo(bnox);

            base.UpdateScript(delta);
        }

        public override void Shutdown()
        {
            (wreckage).Hide();
            arrowkeys.Hide();

            if (kingCommander != null)
                kingCommander.Delete = true;
            if (kingActor != null)
                kingActor.Delete = true;
            warsmoke.Dispose();

            (GameState.GetState(GameStateType.EndRound) as CampaignEndState).quietVictory = true;
            base.Shutdown();
        }

        internal override Player TryGetWinner()
        {
            // Player 0 wins as soon as the "What's that noise?" line has finished.
            if (ingameScript.IsLineDone(donetext))
                return Structure.PlayerMap[0];

            return null;
        }

        public override bool UpdateAfterPlayerWin(float delta)
        {
            GameState.SetWideScreen(50);

            Camera cam = ViewContext.Active.camera;

            // The king's airship is created once at (2100, 400), and SetMoveDir pushes it left
            // every frame.
            if (kingCommander == null)
            {
                kingCommander = new AirCommander(-1, new KingAirship(0));
                kingCommander.Position = new Vector2(2100, 400);
                kingCommander.AllowReset = false;
                GOUpdater.Add(kingCommander);
            }

            if (!droppedKing)
            {
                // Before the crash, and while the dialogue isn't waiting for a button press, the
                // engine gets louder and its pitch drops 0.25 per second down to -0.5. Starting
                // from 1, that takes 6 s.
                if (!Writer.IsWaitingOnSubmitButton())
                {
                    helicopter.Volume = MoreMath.Clamp(helicopter.Volume + delta, 0, 1);
                    helicopter.Pitch = MoreMath.Clamp(helicopter.Pitch - delta * .25f, -.5f, 1);
                }
            }
            else
            {
                helicopter.Volume = 0;
            }

            // This zoom is a default that is overridden later in the same frame, by 1.1 on
            // collision or 0.9 otherwise.
            cam.SetDesiredZoom(1.0f);

            if (!droppedKing)
            {
                cam.SetDesiredCenter(kingCommander.Position);
            }
            else
            {
                cam.SetDesiredCenter(kingActor.Position);
            }

            kingCommander.SetMoveDir(new Vector2(-1, 0));
            if (Terrain.PointCollide(kingCommander.Position, kingCommander.GetPushRadius()))
            {
                cam.SetDesiredZoom(1.1f);

                kingCommander.Delete = true;

                // droppedKing makes the crash setup run once. It spawns the wreckage and
                // explosion, launches an actor upward and queues three lines. It also cuts terrain
                // in a ring from the push radius out to the push radius plus 120.
                if (!droppedKing)
                {
                    wreckage.SetTexture("Dirigible/dirigible_destroyed");
                    wreckage.Position = kingCommander.Position;
                    wreckage.Origin = new Vector2(.5f, .7f);
                    wreckage.Show();
                    wreckage.SpriteEffects = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                    wreckage.Z = Terrain.BaseZ - .010f;

                    var eff = GEffect.LoadEffectFromFile("Content/Effects/buildingexplode.txt", Game1.content);
                    eff.Position = wreckage.Position;
                    eff.Show();
                    eff.Start();
                    eff.Z = Terrain.BaseZ + .1f;

                    SoundMgr.PlaySound("Sound/replaceBuildingExplode");

                    kingActor = new Actor(-1);
                    (kingActor.Renderable as Sprite).SetTexture("Units/dad");
                    (kingActor.Renderable as Sprite).Scale = new Vector2(.3f);
                    kingActor.shotVel = new Vector2(0, -300);
                    kingActor.Position = kingCommander.Position + new Vector2(-25, -50);
                    kingActor.TargetPosition = kingCommander.Position + new Vector2(-25, 0);
                    kingActor.life = float.MaxValue;
                    kingActor.ID = 4;

                    GOUpdater.Add(kingActor);

                    droppedKing = true;

                    ingameScript.AddLineAtCurrTime(0, "Dad, what happened?", true, princess, 0);
                    ingameScript.AddLineAtCurrTime(0, "Your uncle invades our land!", true, dad, 0);

                    kingcommand = ingameScript.AddLineAtCurrTime(0, "I'm giving you cannons, you must fight back!", true, dad, 0);

                    TerrainLandBlaster.AddDestruction(kingCommander.Position, kingCommander.GetPushRadius(), kingCommander.GetPushRadius() + 120, -1);

                }

                // Once the launch velocity falls below 1, the actor's target is pinned to its
                // current position.
                if (kingActor != null &&
                    kingActor.shotVel.Length() < 1)
                {
                    kingActor.TargetPosition = kingActor.Position;
                }
            }
            else
            {
                cam.SetDesiredZoom(0.9f);
                if (kingActor != null)
                    cam.SetDesiredCenter(kingActor.Position);

                // Until it hits terrain, the king ship is held at 30% life and drifts at 150
                // units/s along (-0.75, 1): about 112 left and 150 down each second, on top of the
                // SetMoveDir push.
                kingCommander.Life = kingCommander.maxLife * .3f;
                kingCommander.Position += new Vector2(-.75f, 1) * delta * 150;

            }

            // && short-circuits, so the base post-win update isn't called until the "fight back"
            // line is done.
            return ingameScript.IsLineDone(kingcommand) && base.UpdateAfterPlayerWin(delta);
        }
    }
}
