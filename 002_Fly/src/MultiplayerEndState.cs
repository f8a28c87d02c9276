/*
 * Runs the end-of-round screen for a two-player match as a small state machine: victory, then
 * stats, then leave. Init resets counters and fills the left and right result sheets from the
 * winner and loser. Update eases bloom and advances the sub-state. It launches up to 30 fireworks
 * over the winner's half. From the stats stage on, it replays BattleRecorder events over time to
 * count up money spent and structures destroyed. TransitionTo applies the side effects of entering
 * a sub-state and resets stageTimer. The A and Start buttons step forward, and the Leave stage
 * ends in LevelSelect.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
    class MultiplayerEndState : EndRoundState
    {
        /// <summary>
        /// The order matters, because the code advances by casting to int and adding one and
        /// compares stages with &gt;=.
        /// </summary>
        enum SubState
        {
            ShowVictory,
            ShowStats,
            Leave
        };

        private struct PlayerStats
        {
            public float deathCounter;
            public float destructionCounter;
            public float costCounter;
        }

        public override GameStateType StateType()
        {
            return GameStateType.MultiplayerEndRound;
        }

        /// <summary>
        /// Indexed by player ID, 0 or 1, which is also the index into sheet and efficiency.
        /// </summary>
        private PlayerStats[] stats = new PlayerStats[2];

        private UIElement endSheet;
        private UIElement[] sheet = new UIElement[2];
        /// <summary>
        /// Shown as a truncated percentage in Init, so 0.756 appears as "75%".
        /// </summary>
        public float[] efficiency = new float[2];

        Sprite winnerSparkle;

        private SubState subState;
        /// <summary>
        /// fireworkTimer counts up to maxFireworkTime, a random gap redrawn after each launch;
        /// numFireworks caps the show at 30 per Init.
        /// </summary>
        private float fireworkTimer, maxFireworkTime;
        private int numFireworks;

        /// <summary>
        /// Time spent in ShowStats and Leave; it controls how many recorded battle events have been
        /// revealed so far.
        /// </summary>
        private float totalPlaybackTime = 0;
        private float stageTimer;

        public MultiplayerEndState(ContentManager content)
            : base(content)
        {
            winnerSparkle = new Sprite();
            winnerSparkle.RenderMode = Culler.RenderMode.ScreenSpace;
            winnerSparkle.BlendMode = BlendMode.Additive;
            winnerSparkle.Z = 0.8f;
            // The sheet layout is loaded once here and reused and re-textured on every Init.
            endSheet = UIManager.Load("Content/UI/EndRound/multiplayerendround.xml", content, null);
        }

        public override void Init()
        {
            maxFireworkTime = 0;
            fireworkTimer = 0;
            numFireworks = 0;
            totalPlaybackTime = 0;
            stageTimer = 0;

            // Set directly rather than through TransitionTo, so endSheet stays hidden until the
            // move to ShowStats shows it.
            subState = SubState.ShowVictory;

            // The counters are zeroed before base.Init, and the panel text is reset below, so no
            // earlier round's values can reach the sheets.
            for (int i = 0; i < 2; i++)
            {
                stats[i].deathCounter = 0;
                stats[i].destructionCounter = 0;
                stats[i].costCounter = 0;
            }

            base.Init();
            for (int i = 0; i < 2; i++)
            {
                // Player 0 fills the "Left" panel and player 1 the "Right" panel.
                sheet[i] = endSheet.GetElementByName("Left");
                if (i == 1)
                    sheet[i] = endSheet.GetElementByName("Right");

                sheet[i].GetElementByName("char").SetTexture(Structure.PlayerMap[i].Character.def.texName);

                // The winner's panel background starts fully transparent with the rotating sparkle
                // centred on it. The loser's panel gets the loserSide texture, mirrored for player
                // 0.
                if (i == winner.ID)
                {
                    winnerSparkle.Position = sheet[i].Sprite.Center;
                    sheet[i].Sprite.Alpha = 0;
                    sheet[i].GetElementByName("Result").SetTexture("UI/EndRound/victory");
                    if (i == 0)
                    {
                        winnerSparkle.SetTexture("UI/EndRound/radial");
                        sheet[i].GetElementByName("Shield").SetTexture("UI/EndRound/shieldBlue");
                    }
                    else
                    {
                        sheet[i].GetElementByName("Shield").SetTexture("UI/EndRound/shieldRed");
                        winnerSparkle.SetTexture("UI/EndRound/radialRed");
                    }
                }
                else
                {
                    sheet[i].Sprite.Alpha = 255;
                    sheet[i].SetTexture("UI/EndRound/loserSide");
                    sheet[i].GetElementByName("Result").SetTexture("UI/EndRound/defeat");
                    if (i == 0)
                    {
                        sheet[i].GetElementByName("Shield").SetTexture("UI/EndRound/shieldBlue_d");
                        sheet[i].Sprite.SpriteEffects = SpriteEffects.FlipHorizontally;
                    }
                    else
                    {
                        sheet[i].GetElementByName("Shield").SetTexture("UI/EndRound/shieldRed_d");
                        sheet[i].Sprite.SpriteEffects = SpriteEffects.None;
                    }
                }
                sheet[i].GetElementByName("EfficiencyText").Text = ((int)(efficiency[i] * 100)).ToString() + "%";
                // Cost and destruction start at "0" and are counted up by Update as events are
                // replayed.
                sheet[i].GetElementByName("CostText").Text = "0";
                sheet[i].GetElementByName("DestructionText").Text = "0";
            }

            // The sparkle starts with zero size; once the stats stage begins, Update also eases
            // its Scale toward one.
            winnerSparkle.Size = Vector2.Zero;
            winnerSparkle.Show();

            // Centres the camera on (1024, 512), the middle of the 2048 by 1024 area that World
            // sizes its backdrop sprite to.
            ViewContext.Active.camera.SetDesiredCenter(new Vector2(1024, 512));
            ViewContext.Active.camera.SetDesiredZoom(0.7f);
        }

        public override void Update(float delta)
        {
            Camera c = ViewContext.Active.camera;

            stageTimer += delta;

            // Lerping by delta each frame eases bloom toward 2 and the threshold toward 0.7; the
            // Leave case then pushes harder, toward 5 and 0.
            Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 2, delta);
            Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, .7f, delta);

            switch (subState)
            {
                case SubState.ShowVictory:

                    GameState.SetWideScreen(0);

                    // After two seconds of victory display the screen moves on to ShowStats,
                    // unless a button press has already done so.
                    if (stageTimer > 2)
                        TransitionTo((SubState)(((int)subState) + 1));

                    break;

                case SubState.ShowStats:

                    GameState.SetWideScreen(0);

                    break;

                case SubState.Leave:

                    GameState.SetWideScreen(50);

                    Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 5, delta * 3f);
                    Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 0, delta * 2f);

                    // LevelSelect is requested only once ShowTransition reports the transition
                    // finished.
                    if (GameState.ShowTransition(delta))
                        nextState = GameStateType.LevelSelect;

                    break;
            }

            winner.Update(delta);
            loser.Update(delta);

            // Update fireworks display
            if (subState >= 0 && subState != SubState.Leave)
            {
                fireworkTimer += delta;
                if (fireworkTimer > maxFireworkTime && numFireworks < 30)
                {
                    fireworkTimer = 0;
                    maxFireworkTime = Game1.RandMinMax(.1f, .3f);

                    // Centre of the winner's half: (600, 200) for player 0 and (1448, 200) for
                    // player 1, with random offsets of up to ±550 in x and ±300 in y.
                    Vector2 p = new Vector2(600, 200);
                    if (winner.ID == 1)
                        p = new Vector2(1448, 200);

                    ShootFirework(p + new Vector2(Game1.RandMinMax(-550, 550), Game1.RandMinMax(-300, 300)), new Vector2(Game1.RandMinMax(1.5f, 2.5f)));
                    numFireworks++;
                }
            }

            if (subState >= SubState.ShowStats)
            {
                List<BattleRecorder.Event> events = BattleRecorder.battleEvents;

                winnerSparkle.Rotation += delta * .25f;
                if (subState == SubState.Leave)
                    winnerSparkle.Alpha = 0;
                else
                {
                    winnerSparkle.Alpha = 255;
                    winnerSparkle.Scale = Vector2.Lerp(winnerSparkle.Scale, Vector2.One, delta);
                }

                totalPlaybackTime += delta;
                // The counters are rebuilt from scratch each frame by replaying every revealed
                // event, so they never double-count. Panel text changes only when an event is
                // counted, so it keeps its last value between reveals.
                for (int i = 0; i < 2; i++)
                {
                    stats[i].costCounter = 0;
                    stats[i].destructionCounter = 0;

                }

                {
                    for (int i = 0; i < (int)events.Count; i++)
                    {
                        BattleRecorder.Event.Type t = events[i].type;
                        int attacker = events[i].attacker;

                        // Event i is revealed once totalPlaybackTime reaches i * delta, so the
                        // pace follows the current frame time. With delta = 0.016 and 0.5 s of
                        // playback, events 0 through 31 are counted.
                        if (i * delta > totalPlaybackTime)
                            continue;

                        if (t == BattleRecorder.Event.Type.MoneySpent)
                        {
                            // attacker indexes stats and sheet directly, so it must be 0 or 1.
                            stats[attacker].costCounter += events[i].amount;
                            sheet[attacker].GetElementByName("CostText").Text = ((int)(stats[attacker].costCounter)).ToString();
                        }
                        if (t == BattleRecorder.Event.Type.StructureDestroyed)
                        {
                            stats[attacker].destructionCounter++;
                            sheet[attacker].GetElementByName("DestructionText").Text = ((int)(stats[attacker].destructionCounter)).ToString();
                        }
                    }
                }
            }

            base.Update(delta);
        }

        private void TransitionTo(SubState s)
        {
            // Re-entering the current stage does nothing, and stageTimer is reset only on a real
            // change.
            if (s != subState)
            {
                subState = s;

                switch (subState)
                {
                    case SubState.ShowVictory:
                        ShowWinnerSymbol();
                        victoryMusic.Play();
                        victoryMusic.Volume = 0.2f;
                        break;
                    case SubState.ShowStats:
                        endSheet.Show();
                        break;
                    case SubState.Leave:
                        endSheet.Hide();
                        break;
                }

                stageTimer = 0;
            }
        }

        public override void Shutdown()
        {
            winnerSparkle.Hide();
            // Restores normal time scaling before leaving this state.
            Game1.timeMod = 1;
            endSheet.Hide(true);
            base.Shutdown();
        }

        public override void handleGamepadButtonDown(InputDevice index, Buttons b)
        {
            // In Leave, any button goes straight to LevelSelect without waiting for the transition
            // effect.
            if (subState == SubState.Leave)
            {
                SoundMgr.PlaySound("Sound/select", 1.0f, 0.0f, 0.0f);
                nextState = GameStateType.LevelSelect;
            }

            if (subState >= 0)
            {
                if (b == Buttons.A || b == Buttons.Start)
                {
                    SoundMgr.PlaySound("Sound/select", 1.0f, 0.0f, 0.0f);
                    // A or Start skips ahead one stage; for example it leaves ShowVictory before
                    // its two-second timer ends.
                    TransitionTo((SubState)(((int)subState) + 1));
                }
            }

            base.handleGamepadButtonDown(index, b);
        }
    }
}
