/*
 * Runs the end-of-round sequence for a campaign victory. The winner's commander reaches an unlock
 * card above the loser's HQ, either under player control or pulled there after A or Start. The
 * card then flies to screen center, the unlocks and fireworks play, and a stats sheet reveals the
 * earned stars before a transition to level select. Init resets timers and visuals and fills the
 * sheet text from the stars array; Update runs the per-frame effects and then a switch on the
 * current substate; TransitionTo does each substate's one-time entry work. When quietVictory is
 * set, the starbursts, fireworks, backdrop and stats sheet are skipped.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Fly.Campaign;

namespace Fly
{
    /// <summary>
    /// Members used but not declared here, such as winner, loser, victoryMusic, starburst,
    /// nextState, ShootFirework and ShowWinnerSymbol, come from the base class chain.
    /// </summary>
    class CampaignEndState : EndRoundState
    {
        /// <summary>
        /// The order of these values matters: input advances with substate + 1, and Update compares
        /// with &gt;=. None is -1 so that substate &gt;= WaitOnCard is false until the first
        /// transition.
        /// </summary>
        public enum SubState
        {
            None = -1,
            WaitOnCard = 0,
            ShowUnlock,
            ShowStats,
            Leave,
        }

        SoundMgr.SoundInstance longnote;
        SoundMgr.SoundInstance drumroll;
        UIElement endSheet;
        float maxHeight;

        UnlockCard card;

        /// <summary>
        /// The objects built here are created once and reused by every round that runs through Init
        /// and Shutdown.
        /// </summary>
        public CampaignEndState(ContentManager cm): base(cm)
        {
            bouncyArrow = new BouncyArrow();
            card = new UnlockCard();
            endSheet = UIManager.Load("Content/UI/endscreen.xml", GameState.content);
            moneyFlingers.InitFlingers(200);
            destructionFlinger.InitFlingers(100);
            unlockBackFade = new Sprite("shotmark", GameState.content);
            // The commander sprites draw in screen space, so the positions set in Init are pixel
            // coordinates.
            for (int i = 0; i < cmdrs.Length; i++)
            {
                cmdrs[i] = new Sprite();
                cmdrs[i].RenderMode = Culler.RenderMode.ScreenSpace;
            }
        }

        public override GameStateType StateType() { return GameStateType.EndRound; }

        public override void Init()
        {
            cardSparkle = GEffect.LoadEffectFromFile("Content/Effects/unlocksparklepickup.txt", GameState.content);
            // The sound instances are fetched only on the first Init. Shutdown stops them but
            // keeps them, so later rounds reuse the same instances.
            if (longnote == null)
            {
                longnote = SoundMgr.GetInstance("Sound/longnote");
                drumroll = SoundMgr.GetInstance("Sound/drumroll");
            }
            // The commander is not pulled toward the card until the player presses A or Start
            // during WaitOnCard.
            autoGrab = false;
            base.Init();
            if (!quietVictory)
            {
                // Each starburst starts at zero scale and is shown, so it becomes visible only as
                // something else grows its scale.
                for (int i = 0; i < starburst.Length; i++)
                {
                    starburst[i].Scale = Vector2.Zero;
                    starburst[i].Show();
                }

            }
            // Both portraits anchor near their bottom center and start 300 pixels beyond the left
            // and right screen edges, level with the bottom of the screen.
            for (int i = 0; i < 2; i++)
            {
                cmdrs[i].Origin = new Vector2(0.5f, 0.9f);
                cmdrs[i].Show();
                if (i == 0)
                {
                    cmdrs[i].Position = new Vector2(-300, ViewContext.Active.camera.screenSize.Y);
                }
                if (i == 1)
                {
                    cmdrs[i].Position = new Vector2(ViewContext.Active.camera.screenSize.X + 300, ViewContext.Active.camera.screenSize.Y);
                }
            }
            stageTimer = 0;
            totalTime = 0;
            // Setting None first makes TransitionTo's inequality check pass, so the WaitOnCard
            // entry work (camera, widescreen, timeMod) runs even if a previous round left substate
            // at WaitOnCard.
            substate = SubState.None;
            TransitionTo(SubState.WaitOnCard);

            numFireworks = 0;
            if (!quietVictory)
            {
                // This uses numStars as it stands before the recount below. For example, 3 gives
                // 15 fireworks for the celebration in Update.
                numFireworks = numStars * 5;
            }

            if (!quietVictory)
            {
                unlockBackFade.Alpha = 0;
                unlockBackFade.Show();
            }

            // Every true entry adds to numStars, and entries 1 and 2 also choose the efficiency
            // and speed captions. For example, {true, false, true} gives numStars 2, "Often Idle"
            // and "In Record Time". If stars is null, the count stays 0.
            numStars = 0;
            if (stars != null)
            {
                
                for (int i = 0; i < stars.Length; i++)
                {
                    if (stars[i])
                    {
                        numStars++;
                    }
                    if (i == 1)
                    {
                        if (stars[i])
                        {
                            endSheet.GetElementByName("efficiencydesc").Text = " Buildings\nRarely Idle";
                        }
                        else
                        {
                            endSheet.GetElementByName("efficiencydesc").Text = "Buildings\nOften Idle";
                        }
                    }
                    if (i == 2)
                    {
                        if (stars[i])
                        {
                            endSheet.GetElementByName("speeddesc").Text = "In Record\n  Time";
                        }
                        else
                        {
                            endSheet.GetElementByName("speeddesc").Text = "At a lesurely\n  Pace";
                        }
                    }
                }
            }
            

            // Clearing triggeredCard returns WaitOnCard to its first phase, with the card sitting
            // above the HQ and the arrow pointing at it.
            triggeredCard = false;
            starTimer = 0;
        }

        public override void Shutdown()
        {
            // The sparkle effect is stopped, hidden and released here because Init loads a fresh
            // one each round. The sounds are only stopped.
            longnote.Stop();
            drumroll.Stop();

            cardSparkle.Stop();
            cardSparkle.Hide();
            cardSparkle.Release();

            // quietVictory goes back to false, so the next round gets the full celebration unless
            // the flag is set again beforehand.
            quietVictory = false;
            UnlockManager.Clear();
            bouncyArrow.HideArrow();
            card.HideCard();
            substate = SubState.None;
            unlockBackFade.Hide();
            for (int i = 0; i < 2; i++)
            {
                cmdrs[i].Hide();
            }
            endSheet.Hide(true);
            // Saturation is set back to 1 when the state ends.
            Game1.Saturation = 1;
            base.Shutdown();
        }


        public string swiftness;
        /// <summary>
        /// stars is set from outside and indexed up to 2 by Init and Update, so it needs at least
        /// three entries whenever it is non-null.
        /// </summary>
        public bool[] stars;
        bool[] readyToWinTest = new bool[2];
        private List<GameObj> objs = new List<GameObj>(200);
        float starTimer;
        FlingerUI moneyFlingers = new FlingerUI();
        /// <summary>
        /// The default of 1 is what Init's firework count reads before stars are recounted.
        /// </summary>
        public int numStars = 1;
        float totalTime = 0;

        FlingerUI destructionFlinger = new FlingerUI();

        private bool autoGrab;

        Sprite[] cmdrs = new Sprite[2];
        float fireworkTimer;
        int numFireworks;
        Sprite unlockBackFade;

        public bool quietVictory;

        GEffect cardSparkle;

        float fireTime;
        float stageTimer;

        BouncyArrow bouncyArrow;
        bool triggeredCard;

        SubState substate = SubState.None;

        public override void Update(float delta)
        {
            totalTime += delta;

            // The backdrop is refitted to the camera's screen size every frame, so it always
            // covers the full screen at depth 0.1.
            unlockBackFade.Size = ViewContext.Active.camera.screenSize;
            unlockBackFade.RenderMode = Culler.RenderMode.ScreenSpace;
            unlockBackFade.Z = 0.1f;
            unlockBackFade.Origin = Vector2.Zero;
            

            // The star reveal runs only once the stats stage has been reached. Star 1 always fades
            // from black toward white after 0.25 s; stars 2 and 3 do so after 0.5 s and 0.75 s,
            // but only if earned.
            if (substate >= SubState.ShowStats && !quietVictory && stars != null)
            {
                starTimer += delta;
                if (starTimer > 0.25f)
                {
                    endSheet.GetElementByName("star1").Color = Color.Lerp(endSheet.GetElementByName("star1").Color, Color.White, delta * 5);
                }
                // starTimer has already been advanced, so this is true in exactly one frame. For
                // example, with starTimer 0.24 and delta 0.02, 0.26 > 0.25 and 0.24 <= 0.25, so
                // the twinkle plays once.
                if (starTimer + delta > 0.25f && starTimer <= 0.25f)
                {
                    SoundMgr.PlaySound("Sound/twinkle", 0.75f, 0.5f, 0);
                }
                if (stars[1])
                {
                    if (starTimer > 0.5f)
                    {
                        endSheet.GetElementByName("star2").Color = Color.Lerp(endSheet.GetElementByName("star2").Color, Color.White, delta * 5);
                    }
                    if (starTimer + delta > 0.5f && starTimer <= 0.5f)
                    {
                        SoundMgr.PlaySound("Sound/twinkle", 0.75f, 0.5f, 0);
                    }
                }
                if (stars[2])
                {
                    if (starTimer > 0.75f)
                    {
                        endSheet.GetElementByName("star3").Color = Color.Lerp(endSheet.GetElementByName("star3").Color, Color.White, delta * 5);
                    }
                    if (starTimer + delta > 0.75f && starTimer <= 0.75f)
                    {
                        SoundMgr.PlaySound("Sound/twinkle", 0.75f, 0.5f, 0);
                    }
                }

                fireworkTimer -= delta;
                if (starTimer > 1.0f && fireworkTimer < 0 && numFireworks > 0)
                {
                    // Firework spacing shrinks as stars increase. With 3 stars the base is 0.2 -
                    // 0.0375 = 0.1625 s, jittered to 0.0625–0.2625 s, and the scale is 0.75–1.25
                    // times the star count.
                    fireworkTimer = 0.2f - numStars * 0.0125f + Game1.RandMinMax(-0.1f, 0.1f);
                    ShootFirework(new Vector2(Game1.RandMinMax(300, 1600), Game1.RandMinMax(100, 500)), new Vector2(Game1.RandMinMax(0.75f, 1.25f) * numStars));
                    numFireworks--;
                }
            }



            // The loser's commander is hidden again every frame, so nothing else can make it
            // reappear during this state.
            loser.commander.Renderable.Hide();
            var cam = ViewContext.Active.camera;
            fireTime += delta;
            stageTimer += delta;

            switch (substate)
            {
                case SubState.WaitOnCard:

                    // The card falls back to (1024, 512) when the loser has no HQ; otherwise it
                    // sits 50 units above the HQ.
                    Vector2 cardPos = new Vector2(1024, 512);
                    if (loser.HQ != null)
                    {
                        cardPos = loser.HQ.Position + new Vector2(0, -50);
                    }

                    if (autoGrab)
                    {
                        winner.commander.Position = Vector2.Lerp(winner.commander.Position, cardPos, delta * 2.5f);
                    }
                    // Reaching within 90 units triggers the pickup once. The pickup sparkle is
                    // released and replaced with the unlock sparkle, which then follows the card.
                    if (Vector2.Distance(winner.commander.Position, cardPos) < 90 && !triggeredCard)
                    {
                        cardSparkle.Stop();
                        cardSparkle.Release();
                        cardSparkle.Hide();
                        cardSparkle = GEffect.LoadEffectFromFile("Content/Effects/unlocksparkle.txt", GameState.content);
                        // drop card
                        triggeredCard = true;
                    }
                    if (triggeredCard)
                    {
                        longnote.Play();
                        longnote.Volume = 0.45f;
                        bouncyArrow.HideArrow();
                        // Each frame the card moves a delta-scaled fraction of the way toward the
                        // world point under screen center. Within 60 units it plays the drumroll,
                        // switches to ShowUnlock and hides the card.
                        Vector2 center = ViewContext.Active.camera.ScreenToWorld(ViewContext.Active.camera.halfScreenSize);
                        cardPos = Vector2.Lerp(card.GetCardPos(), center, delta * 1.25f);
                        card.ShowCardAt(cardPos);
                        if (Vector2.Distance(cardPos, center) < 60)
                        {
                            SoundMgr.PlaySound("Sound/drumroll");
                            TransitionTo(SubState.ShowUnlock);
                            card.HideCard();
                        }
                    }
                    else
                    {
                        cardSparkle.Scale = new Vector2(1.5f);

                        card.ShowCardAt(cardPos);



                        // If the card has not been reached after 4.5 s, the camera frames the
                        // union of a 500-unit box around the commander and a 400-unit box around
                        // the card.
                        if (stageTimer > 4.5f)
                        {
                            var BB1 = new BoundingBox(new Vector3(winner.commander.Position, 0) - new Vector3(500, 500, 0), new Vector3(winner.commander.Position, 0) + new Vector3(500, 500, 0));
                            var BB2 = new BoundingBox(new Vector3(cardPos, 0) - new Vector3(400, 400, 0), new Vector3(cardPos, 0) + new Vector3(400, 400, 0));
                            BB1 = MoreMath.Add(BB1, BB2);
                            cam.gotoBBox(BB1);
                        }

                        bouncyArrow.PointArrowAt(cardPos, BouncyArrow.Direction.Bottom);
                    }
                    // The sparkle is repositioned to cardPos in both branches, so it tracks either
                    // the resting card or the flying one.
                    cardSparkle.ParticleTransform = true;
                    cardSparkle.Position = cardPos;
                    cardSparkle.Z = 0.8f;
                    cardSparkle.Show();
                    cardSparkle.Start();

                    break;
                case SubState.ShowUnlock:
                    cardSparkle.Stop();
                    // The long note fades by 0.25 per second, so from 0.45 it falls silent after
                    // 1.8 s. This silence is what lets the music logic below change branch.
                    longnote.Volume = MoreMath.Clamp(longnote.Volume - delta * .25f, 0, 1);
                    if (stageTimer > 1)
                    {
                        GameState.SetWideScreen(0);
                    }
                    break;
                case SubState.ShowStats:
                    // In a quiet victory the stats stage passes straight through to Leave on the
                    // first frame it runs.
                    if (quietVictory)
                    {
                        TransitionTo(substate + 1);
                    }
                    break;
                case SubState.Leave:
                    // Both sounds fade at one unit per second, while bloom ramps toward 5 and the
                    // bloom threshold toward 0.
                    longnote.Volume = MoreMath.Clamp(longnote.Volume - delta, 0, 1);
                    victoryMusic.Volume = MoreMath.Clamp(victoryMusic.Volume - delta, 0, 1);
                    UnlockManager.Clear();

                    endSheet.Show();
                    endSheet.Hide();

                    GameState.SetWideScreen(50);

                    Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 5, delta * 3);
                    Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 0, delta * 2);

                    // The nested ifs let the transition advance only while no unlock is active;
                    // once ShowTransition reports true, level select becomes the next state.
                    if (!UnlockManager.UnlockActive())
                    if (GameState.ShowTransition(delta))
                    {
                        nextState = GameStateType.LevelSelect;
                    }
                    break;
            }

            if (triggeredCard)
            {
                // After pickup the sparkle grows toward four times its size, approaching it by a
                // delta-scaled fraction each frame.
                cardSparkle.Scale = Vector2.Lerp(cardSparkle.Scale, new Vector2(4), delta);
            }

            // After Init this always holds. Before pickup, bloom eases toward 2; after pickup it
            // eases toward 3 and blur toward 4, both at a rate of delta per frame.
            if (substate >= SubState.WaitOnCard)
            {
                if (!triggeredCard)
                {
                    Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 2, delta);
                    Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 0.7f, delta);
                }
                else
                {

                    Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 3, delta);
                    Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 0.7f, delta);

                    Game1.Blur = MoreMath.Lerp(Game1.Blur, 4, delta);
                }
            }

            card.Update(delta);
            bouncyArrow.Update(delta);
            

            // The winner is updated and reads input here each frame, which is how the player
            // steers the commander to the card.
            winner.Update(delta);
            winner.ProcessInput();

            base.Update(delta);

            // After the first second the music follows the stage. While the card flies, it fades
            // and is capped at 0.125. During the unlock, while the long note is audible, it rises
            // to at most 0.1. Otherwise, except in Leave, it plays and eases toward 0.15.
            if (totalTime > 1)
            {
                if (substate == SubState.WaitOnCard && triggeredCard)
                {
                    victoryMusic.Volume = MoreMath.Clamp(victoryMusic.Volume - delta * 0.125f, 0, 0.125f);
                }
                else if (substate == SubState.ShowUnlock && longnote.Volume > 0)
                {
                    victoryMusic.Volume = MoreMath.Clamp(victoryMusic.Volume + delta * 0.125f, 0, 0.1f);
                }
                else if(substate != SubState.Leave)
                {
                    victoryMusic.Play();
                    victoryMusic.Volume = MoreMath.Lerp(victoryMusic.Volume, 0.15f, delta);
                }
            }
        }

        private void TransitionTo(SubState state)
        {
            // Requesting the current state does nothing. Otherwise stageTimer restarts, which the
            // ShowUnlock timing and the input handler's one-second gate both read.
            if (state != substate)
            {
                stageTimer = 0;
                switch (state)
                {
                    case SubState.WaitOnCard:
                        var cam = ViewContext.Active.camera;
                        GameState.SetWideScreen(0);

                            // On entry the camera centers 100 units below the world center at zoom
                            // 0.65, and time runs at normal speed.
                            cam.SetDesiredCenter(WorldManager.world.Center + new Vector2(0,100));
                            cam.SetDesiredZoom(0.65f);

                        Game1.timeMod = 1;
                        break;
                    case SubState.ShowUnlock:

                        // Unlocks are queued only if none is already showing. Each queued unlock
                        // starts from the commander's screen position with a yellow burst at the
                        // card, and the effect is released once it has started.
                        if (!UnlockManager.UnlockActive())
                        {
                            for (int i = 0; i < WorldManager.world.unlocks.Count; i++)
                            {
                                UnlockManager.AddUnlock(WorldManager.world.unlocks[i], ViewContext.Active.camera.WorldToScreen(winner.commander.Position));
                                
                                GEffect effect = null;
                                {
                                    effect = GEffect.LoadEffectFromFile("Content/Effects/fireworks1 - blue1.txt", GameState.content);
                                    effect.Color = Color.Yellow;
                                }
                                effect.Position = card.GetCardPos();
                                effect.Z = 0.91f;
                                effect.Scale = new Vector2(0.5f);
                                effect.Show();
                                effect.Start();
                                effect.Release();
                            }
                        }
                        {
                            // These three bursts at the camera center play on every entry to
                            // ShowUnlock.
                            ShootFirework(ViewContext.Active.camera.Center, new Vector2(2.25f));
                            ShootFirework(ViewContext.Active.camera.Center, new Vector2(1.25f));
                            ShootFirework(ViewContext.Active.camera.Center, new Vector2(3.25f));
                        }

                        break;

                    case SubState.ShowStats:
                        if (!quietVictory)
                        {
                            endSheet.Show();

                            // The stars are reset to black so that Update's lerp can fade the
                            // earned ones back to white.
                            endSheet.GetElementByName("star1").Color = Color.Black;
                            endSheet.GetElementByName("star2").Color = Color.Black;
                            endSheet.GetElementByName("star3").Color = Color.Black;
                            
                            ShowWinnerSymbol();
                        }
                        UnlockManager.Clear();

                        cardSparkle.Stop();
                        break;

                    case SubState.Leave:
                        endSheet.Hide();
                        SoundMgr.PlaySound("Sound/select", 1, 0, 0);
                        // Multiplayer progression applies only when the army select's cached next
                        // state is Multiplayer. One or more playthroughs selects the first forest
                        // map, and two or more overrides that with the second.
                        if ((GameState.GetState(GameStateType.ArmySelect) as ArmySelectState).cachedNextState == GameStateType.Multiplayer)
                        {
                            int playthroughs = SavedData.GetMulitplayerPlaythoughCount();
                            string next = null;
                            if (playthroughs >= 1)
                            {
                                next = "Content/Levels/multiplayer1_forest.xml";
                            }
                            if (playthroughs >= 2)
                            {
                                next = "Content/Levels/multiplayer2_forest.xml";
                            }

                            if (next != null)
                            {
                                // The work is done only while the target level is still locked.
                                // The current world name has two path prefixes stripped and is
                                // marked complete, the target is unlocked, and level select is
                                // told which level was just completed.
                                if (SavedData.IsLevelLocked(next))
                                {
                                    string complete = WorldManager.world.Name;
                                    complete = complete.Replace("../../../", "");
                                    complete = complete.Replace("Content/Levels/", "");
                                    SavedData.SetLevelComplete(complete);
                                    SavedData.SetLevelUnlocked(next);
                                    (GameState.GetState(GameStateType.LevelSelect) as LevelSelectState).levelJustCompleted = complete;
                                }
                            }
                        }
                        break;
                }
                // substate is assigned after the entry work, so that work still sees the previous
                // value.
                substate = state;
            }
        }

        public override void handleGamepadButtonDown(InputDevice index, Buttons b)
        {
            // Any button during Leave jumps to level select without waiting for the transition in
            // Update.
            if (substate == SubState.Leave)
            {
                nextState = GameStateType.LevelSelect;
            }
            if (substate == SubState.WaitOnCard)
            {
                if (b == Buttons.A || b == Buttons.Start)
                {
                    autoGrab = true;
                }
            }
            // From ShowUnlock onward, A or Start advances one stage, but only after the current
            // stage has lasted more than a second. WaitOnCard is below this threshold, so there A
            // or Start only starts the auto-grab.
            if (substate >= SubState.ShowUnlock)
            {
                if (b == Buttons.A || b == Buttons.Start)
                {
                    if (stageTimer > 1.0f)
                    {
                        TransitionTo(substate + 1);
                    }
                }
            }
            base.handleGamepadButtonDown(index, b);
        }
    }
}
