/*
 * Sets up a rainy campaign battle against a computer-run "Minion" opponent and drives its scripted
 * intro. Init makes player 1 an aggressive difficulty-0 AI, places both commanders and renumbers
 * their IDs, and starts three rain effects plus a looping rain sound. UpdateIntro queues three
 * narration lines once in stage 2 and highlights the enemy demolisher building until the last line
 * finishes. Each UpdateScript call sets both players' gold rates and lays out the three rain
 * layers. Shutdown stops the sound and disposes every rain effect before the base shutdown.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly.Campaign
{
    class RescueVillage : Script
    {
        SoundMgr.SoundInstance rainSnd;
        GEffect[] rain = new GEffect[3];
        Actor general;

        int oldNumStructures;
        float buildWait;
        bool builtDemolisher;
        bool buildingDemolisher;
        bool usedDemolishers;
        List<GameObj> destroyedHouses = new List<GameObj>();

        InGameScript.Line warning;
        InGameScript.Line arrive;
        InGameScript.Line arrive2;
        InGameScript.Line arrive3;

        InGameScript.Line demolishers;

        public RescueVillage()
        {
            fastTime = 240;
        }
        public override void Init()
        {
            // In Init, player 1 is the AI side and player 0 is the one it targets; later methods
            // rename these differently, so go by the index.
            Player pl = Structure.PlayerMap[1];
            pl.Character = CharacterSelectUI.GetCharacter("Minion");
            pl.ai = new AI(Structure.PlayerMap[1], Structure.PlayerMap[0], WorldManager.world);
            pl.ai.globalBehaviors.Add(new ActivateStructureBehavior(pl.ai));
            pl.ai.EnableAggression = true;
            pl.ai.Difficulty = 0;

            pl.commander.Position = new Vector2(2200, 0);
            // IDs are changed first and the ID map is refreshed after each change, so lookups by
            // the new ID find the commander.
            pl.commander.ID = 3;
            GOUpdater.RefreshGoIDMapFor(pl.commander);

            // Negative Y places player 0's commander 250 units above its HQ.
            Structure.PlayerMap[0].commander.Position = 
                Structure.PlayerMap[0].HQ.Position + new Vector2(0, -250);
            Structure.PlayerMap[0].commander.ID = 11;
            GOUpdater.RefreshGoIDMapFor(Structure.PlayerMap[0].commander);

            // Each of the three layers gets its own effect instance; UpdateScript sets their size,
            // color and placement.
            for (int i = 0; i < rain.Length; i++)
            {
                rain[i] = GEffect.LoadEffectFromFile("Content/Effects/rain.txt", Game1.content);
                rain[i].Show();
                rain[i].Start();
            }
            rainSnd = SoundMgr.GetInstance("Sound/rain");
            rainSnd.IsLooped = true;
            rainSnd.Play();
            rainSnd.Volume = 0.6f;

            // Player 1's structure count is recorded after the AI is set up.
            oldNumStructures = pl.Structures.Count;

            // Runs after the players, effects and sound are configured.
            base.Init();

        }
        protected override bool UpdateIntro(float delta)
        {
            Camera c = ViewContext.Active.camera;
            Player pl = Structure.PlayerMap[1];
            Player enemy = Structure.PlayerMap[0];
            switch (stage)
            {
                case 2:
                    // This stage runs every frame, so the null check queues the three lines only
                    // once; the stage then waits on the third line.
                    if (arrive == null)
                    {
                        arrive = ingameScript.AddLineAtCurrTime(0f, "This shoots bomb bots that walk until they hit a building.", true, null, -1);
                        ingameScript.AddLineAtCurrTime(0f, "Once they hit the ground...", true, null, -1);
                        arrive3 = ingameScript.AddLineAtCurrTime(0f, "Shields do NOT stop them!", true, null, -1);
                    }
                    // Re-issued each frame while the stage lasts, 50 units above player 1's
                    // SapperSchool, and closed before moving to the next stage.
                    StartHighlightElement(pl.GetStructure(Structure.Key.SapperSchool).Position + new Vector2(0,-50),
                        "Enemy Demolishers");
                    if (ingameScript.IsLineDone(arrive3))
                    {
                        EndHighlightElement();
                        NextStage();
                    }
                    break;
            }
            // Stages other than 2 are left to the base intro.
            return base.UpdateIntro(delta);

        }
        protected override void UpdateScript(float delta)
        {
            // Here player 0 is pl and player 1 is enemy, the opposite naming of UpdateIntro.
            Player pl = Structure.PlayerMap[0];
            Player enemy = Structure.PlayerMap[1];
            Camera c = ViewContext.Active.camera;
            AI ena = enemy.ai as AI;
                // Reapplied every frame: player 0 keeps the full gold rate and player 1 gets 75%.
                pl.AutoGoldMod = 1.0f;
                enemy.AutoGoldMod = 0.75f;

            // Layer i=0 gets scale 1.5, alpha 200, position (1024,-150), Z BaseZ+0.1 and no
            // particle transform; i=1 gets 1.25, 150, (1024,100), BaseZ-0.1; i=2 gets 1.0, 100,
            // (1024,350), BaseZ-0.3.
            for (int i = 0; i < rain.Length; i++)
            {
                rain[i].Scale = new Vector2(1.5f - 0.25f * i);
                rain[i].Color = new Color(225, 210, 255, 200 - i * 50);
                if (i > 0)
                {
                    rain[i].ParticleTransform = true;
                }
                else
                    rain[i].ParticleTransform = false;

                 rain[i].Position = 
                     new Vector2(1024, -150 + i * (250));
                // Each layer is offset by its own parallax factor, so the layers scroll at
                // different depths.
                rain[i].Position += Scenery.GetParallaxFactor(i);
                rain[i].Z = Terrain.BaseZ + 0.1f - i * 0.2f;
            }
            base.UpdateScript(delta);
        }

        /// <summary>
        /// Returns true on every call, whatever the game state.
        /// </summary>
        public override bool UpdateAfterPlayerLoss(float delta)
        {
            return true;
        }
        /// <summary>
        /// Releases the sound and all three effects before the base shutdown runs.
        /// </summary>
        public override void Shutdown()
        {
            rainSnd.Stop();
            rainSnd.Dispose();
            for (int i = 0; i < rain.Length; i++)
                rain[i].Dispose();
            base.Shutdown();
        }
    }
}
