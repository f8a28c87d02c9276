/*
 * Runs a rainy boss fight against a warship. Init sets up the enemy side without its opening
 * build, creates the Warship object, the lightning sprite, six rain effects and a looping rain
 * sound, and fixes both commanders' IDs. UpdateIntro plays the boss dialogue. UpdateScript
 * animates the lightning and rain and runs a bossStage machine (0, then 1, then 2); each step is
 * triggered by enemy losses or HQ damage and completes only when a dialogue line held in
 * stateChange finishes. While that line is playing, the camera frames the warship in widescreen.
 * After a player win, the warship sinks amid splash effects, and Shutdown releases what Init
 * created.
 */
using Microsoft.Xna.Framework;

namespace Fly.Campaign
{
    class FightWarship : Script
    {
        /// <summary>
        /// There are six rain emitters, one per depth layer, and UpdateScript restyles each one by
        /// its index every frame.
        /// </summary>
        GEffect[] rain = new GEffect[6];
        Warship warship;
        SoundMgr.SoundInstance rainSnd;
        Sprite lightning;
        /// <summary>
        /// Baseline count of enemy structures; in stage 0 a smaller current count means the player
        /// has destroyed one.
        /// </summary>
        int numStructs;

        /// <summary>
        /// 0 is the opening phase, 1 comes after "Evasive maneuvers!", and 2 comes after the
        /// missile tower is revealed.
        /// </summary>
        int bossStage;
        /// <summary>
        /// A pending phase-change line; it is set to null again on each transition, and while it is
        /// non-null and unfinished the cinematic camera is used.
        /// </summary>
        InGameScript.Line stateChange;
        InGameScript.Line arrive;
        InGameScript.Line arrive2;
        InGameScript.Line finish;

        /// <summary>
        /// Seconds until the next lightning strike.
        /// </summary>
        float lightningTimer;
        /// <summary>
        /// Time since the last splash during the sinking outro.
        /// </summary>
        float splashTime;

		public FightWarship()
			: base()
		{
			fastTime = 300;
		}

        public override void Init()
        {
            Player badGuy = Structure.PlayerMap[1];
            badGuy.Character = CharacterSelectUI.GetCharacter("Uncle");

            Player goodguy = Structure.PlayerMap[0];
            goodguy.commander.ID = 11;
            GOUpdater.RefreshGoIDMapFor(goodguy.commander);


            badGuy.ai.globalBehaviors.Add(new ActivateStructureBehavior(badGuy.ai));
            badGuy.ai.EnableAggression = false;
            badGuy.ai.OpeningBookGoldTarget = 0; //dont build your first buildings
            badGuy.ai.Difficulty = 1;

            // A 3000×3000 white sprite that serves as the lightning flash; a strike sets its alpha
            // high and UpdateScript fades it toward 0.
            lightning = new Sprite();
            lightning.SetTexture("whitepixel");
            lightning.Z = .9f;
            lightning.BlendMode = BlendMode.Additive;
            lightning.Size = new Vector2(3000, 3000);

            // The enemy starts with 0 gold at normal income and the player with double income,
            // although UpdateScript resets the player's multiplier to 1 every frame.
            badGuy.AutoGoldMod = 1f;
            badGuy.Gold = 0;
            goodguy.AutoGoldMod = 2f;

            if (badGuy.HQ != null)
            {
                badGuy.HQ.Delete = true;
                badGuy.RemoveStructure(badGuy.HQ);
            }


            warship = new Warship();
            warship.Position = new Vector2(900, 630);
            GOUpdater.Add(warship);

            // Captured after the HQ removal call above and used by stage 0's structure-loss check.
            numStructs = badGuy.Structures.Count;

            badGuy.commander.Position = badGuy.HQ.Position + new Vector2(0, -300);
            badGuy.commander.ID = 3;
            GOUpdater.RefreshGoIDMapFor(badGuy.commander);

            // Each layer loads its own instance from the same rain effect file, and each is shown
            // and started right away.
            for (int i = 0; i < rain.Length; i++)
            {
                rain[i] = GEffect.LoadEffectFromFile("Content/Effects/rain.txt", Game1.content);
                rain[i].Show();
                rain[i].Start();
            }

            // The first lightning strike comes 5 to 10 seconds after start.
            lightningTimer = Game1.RandMinMax(5, 10);
            rainSnd = SoundMgr.GetInstance("Sound/rain");
            rainSnd.IsLooped = true;
            rainSnd.Play();
            rainSnd.Volume = .75f;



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
                        // Only the first line is queued at once; the rest of the dialogue is added
                        // when it finishes, and the arrive2 null check keeps that from repeating.
                        if (arrive == null)
                            arrive = ingameScript.AddLineAtCurrTime(0, "Behold, my true masterwork!", true);

                        if (ingameScript.IsLineDone(arrive))
                        {
                            if (arrive2 == null)
                            {
                                finish = ingameScript.AddLineAtCurrTime(0, "And I almost didn't have time to finish it", true);

                                ingameScript.AddLineAtCurrTime(0, "Minion, you were supposed to deal with them!", true);
                                ingameScript.AddLineAtCurrTime(0, "I tried my hardest!", true, grunt);
                                ingameScript.AddLineAtCurrTime(0, "Not hard enough, you're fired!", true);
                                ingameScript.AddLineAtCurrTime(0, "And by fired, I mean jailed!", true);

                                arrive2 = ingameScript.AddLineAtCurrTime(0, "Now I'll destroy them myself!", true); 
                            }


                            // The warship highlight begins after the first line; it is ended when
                            // finish completes and again when the last line completes, which also
                            // advances the stage.
                            StartHighlightElement(new Vector2(1300, 875), "Enemy Warship!");
                           
                        }

                        if (ingameScript.IsLineDone(finish))
                        {
                            EndHighlightElement();
                        }

                        if (ingameScript.IsLineDone(arrive2))
                        {
                            NextStage();
                            EndHighlightElement();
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
            AI ai = player1.ai;

            player.AutoGoldMod = 1f;

            lightning.Position = camera.Center;
            lightning.BlendMode = BlendMode.NonPremultiplied;
            lightning.Z = Terrain.BaseZ - .001f;
            // The flash fades by lerping alpha toward 0 with factor delta*2. At 60 fps the factor
            // is about 0.033, so alpha 225 drops to about 217 on the next frame.
            lightningTimer -= delta;
            lightning.Alpha = (byte)MoreMath.Lerp(lightning.Alpha, 0, delta * 2);

            if (lightningTimer < 0)
            {
                lightning.Show();
                SoundMgr.PlaySound("Sound/lightning", Game1.RandMinMax(.5f, .75f),
                     Game1.RandMinMax(-.125f, .125f));
                // One strike in three is followed quickly by another 1 to 2 seconds later;
                // otherwise the next strike waits 10 to 30 seconds.
                if (Game1.Rand.Next() % 3 == 0)
                {
                    lightningTimer = Game1.RandMinMax(1, 2);
                }
                else
                    lightningTimer = Game1.RandMinMax(10, 30);
                lightning.Alpha = 225;
            }

            player1.AutoGoldMod = 1f;
            // Every frame the enemy HQ's renderable is placed at a depth just under Terrain.BaseZ.
            player1.HQ.Renderable.Z = Terrain.BaseZ - .01f;

            switch (bossStage)
            {
                // In stage 0 the warship holds dir 0 until the enemy loses a structure or its HQ
                // drops to 60% of its maximum life or less; then "Evasive maneuvers!" is queued
                // once.
                case 0:
                    {
                        warship.dir = 0;
                        if (numStructs > player1.Structures.Count ||
                            player1.HQ.Life / player1.HQ.MaxLife <= .6f)
                        {
                            if (stateChange == null)
                                stateChange = ingameScript.AddLineAtCurrTime(.2f, "Evasive maneuvers!", true, uncle);
                        }

                        // When the line is done, the warship switches to dir 1 and stage 1 begins;
                        // an HQ still at level 0 or below gets a free upgrade, and the enemy's
                        // gold is set to 20.
                        if (stateChange != null && stateChange.Done)
                        {
                            warship.dir = 1;
                            bossStage = 1;
                            stateChange = null;

                            if (player1.HQ.Level <= 0)
                            {
                                player1.HQ.Upgrade(true);
                                player1.Gold = 20;
                            }
                        }
                    } break;
                // Stage 1 triggers once the HQ is the only kind of structure the enemy has left,
                // or once the HQ is at 60% life or below.
                case 1:
                    {
                        bool flagNext = true;
                        for (int i = 0; i < player1.Structures.Count; i++)
                        {
                            if ((player1.Structures[i] as Structure).key != Structure.Key.HeadQuarters
                                )
                            {
                                flagNext = false;
                            }
                        }

                        if (player1.HQ.Life / player1.HQ.MaxLife <= .6f)
                        {
                            flagNext = true;
                        }

                        if (flagNext)
                        {
                            warship.AddMissileTower();

                            if (stateChange == null)
                            {
                                ingameScript.AddLineAtCurrTime(0, "Bring out the secret weapon!", true, uncle);
                                stateChange = ingameScript.AddLineAtCurrTime(0, "These missiles will shred your shields!", true, uncle);
                            }
                        }

                        if (stateChange != null)
                        {
                            // While the reveal line plays, a MissileTower must exist, because its
                            // renderable centre is read for the highlight on every frame.
                            StartHighlightElement(player1.GetStructure(Structure.Key.MissileTower).Renderable.Center, "Enemy Missile Tower!");

                            if (stateChange.Done)
                            {
                                EndHighlightElement();

                                // Enemy gold is raised to at least 270, and the warship gets its
                                // final speed, acceleration and 1300 range; stage 2 adds no
                                // further logic.
                                if (player1.Gold < 270)
                                {
                                    player1.Gold = 270;
                                }
                                bossStage = 2;
                                warship.maxspeed = 60;
                                warship.accel = 80;
                                warship.maxRange = 1300;
                                stateChange = null;

                            }
                        }
                    } break;
                case 2:
                    {


                    } break;
            }



            // While a phase line plays, the view goes widescreen and zooms to 1.1 on a point
            // offset by (400, 150) from the warship; with no pending line the bars are removed and
            // the follow camera below takes over.
            if (stateChange != null)
            {
                if (!stateChange.Done)
                {
                    GameState.SetWideScreen(50);
                    camera.SetDesiredZoom(1.1f);
                    camera.SetDesiredCenter(warship.Position + new Vector2(400, 150));
                }
            }
            else
            {
                GameState.SetWideScreen(0);
            }

            //do the camera shit
            if (stateChange == null)
            {
                // The follow camera frames a 900×900 box centred on the player's commander, grown
                // to include the enemy HQ; zoom is held at 0.65 or more, and the view is clamped
                // to the world box with Max.Y extended by 150.
                BoundingBox box = new BoundingBox(new Microsoft.Xna.Framework.Vector3(player.commander.Position - new Vector2(450), 0),
                                                 new Microsoft.Xna.Framework.Vector3(player.commander.Position + new Vector2(450), 0));

                if (player1.HQ != null)
                    box = MoreMath.Add(box, player1.HQ.BBox);

                camera.gotoBBox(box);

                if (camera.GetDesiredZoom() < .65f)
                    camera.SetDesiredZoom(.65f);

                BoundingBox world = WorldManager.world.BBox;
                world.Max.Y += 150;
                camera.ClampTo(world);
            }




            // Layer i gets scale 2.5 − 0.25i and alpha 200 − 10i, so layer 0 is 2.5 at alpha 200
            // and layer 5 is 1.25 at alpha 150; only layer 0 has ParticleTransform off.
            for (int i = 0; i < rain.Length; i++)
            {
                rain[i].Scale = new Vector2(2.5f - i * .25f);
                rain[i].Color = new Microsoft.Xna.Framework.Color(225, 210, 255, 200 - i * 10);
                if (i > 0)
                {
                    rain[i].ParticleTransform = true;
                }
                else
                    rain[i].ParticleTransform = false;
                // i / 2 is integer division, so layers share parallax factors in pairs (0, 1, 2).
                // i / 4 puts layers 0–3 just above the last background layer and layers 4–5 just
                // above the one before it.
                rain[i].Position = new Vector2(800 + i * 50, 150)
                    + Scenery.GetParallaxFactor(i / 2);
                DebugDraw.DrawCircle(rain[i].Position, 10, Microsoft.Xna.Framework.Color.Green);

                int numLayer = Game1.scenery.backgroundLayers.Count;
                rain[i].Z = (Game1.scenery.backgroundLayers[numLayer - 1 - i / 4] as Sprite).Z + .0001f;
            }

            base.UpdateScript(delta);
        }

        public override void Shutdown()
        {
            // Stops and disposes the looping rain sound, hides the flash, disposes every rain
            // effect and marks the warship for deletion.
            rainSnd.Stop();
            rainSnd.Dispose();
            lightning.Hide();
            for (int i = 0; i < rain.Length; i++)
            {
                rain[i].Dispose();
            }

            warship.Delete = true;
            base.Shutdown();
        }

        public override void FirstUpdateOnWinner(Player winner)
        {
            // The taunt lines play only when player 0 wins.
            if (winner == Structure.PlayerMap[0])
            {
                ingameScript.AddLineAtCurrTime(2, "Nooooooo!", true, uncle);
                ingameScript.AddLineAtCurrTime(2, "You'll pay for this!", true, uncle);
            }

            base.FirstUpdateOnWinner(winner);
        }

        public override bool UpdateAfterPlayerWin(float delta)
        {
            // The warship sinks at 50 units per second while the enemy commander drifts away at
            // (100, −50) per second.
            splashTime += delta;

            warship.Position += new Vector2(0, 50) * delta;
            Structure.PlayerMap[1].commander.Position += new Vector2(100, -50) * delta;

            // Every 0.25 seconds a splash of scale 1.5 to 2.5 spawns at a random X within 1024
            // units right of the warship, at Y 1024.
            if (splashTime > .25f)
            {
                splashTime = 0;
                GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/splash.txt", Game1.content);
                effect.Position = new Vector2(Game1.RandMinMax(warship.Position.X, warship.Position.X + 1024), 1024);
                effect.Z = Terrain.BaseZ + .001f;
                effect.Scale = new Vector2(Game1.RandMinMax(1.5f, 2.5f));
                effect.Show();
                effect.Start();
                effect.Release();
            }

            // Once the warship's Y passes 954 the outro returns true; until then the camera shakes
            // and the base method decides the result.
            if (warship.Position.Y > 954)
                return true;

            ViewContext.Active.camera.Shake(delta * 2, 5);

            return base.UpdateAfterPlayerWin(delta);
        }

        public override bool UpdateAfterPlayerLoss(float delta)
        {
            return base.UpdateAfterPlayerLoss(delta);
        }
    }
}
