/*
 * Runs the end-of-round screen. Init picks the winner and loser from the two PlayerMap entries,
 * starts battle playback and unlocks input; if winner is not set beforehand, it defaults to player
 * 0. Update hides player UI and keeps the camera zoom and bounds in check, and ShootFirework
 * spawns a randomly chosen firework in the winner's colour. Shutdown resets both players and
 * reloads the current world by name for the next round.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class EndRoundState : GameState
    {
        protected SoundMgr.SoundInstance victoryMusic;
        public Player winner;
        protected Player loser;
        bool showWinnerSymbol = false;

        protected Sprite[] starburst = new Sprite[16];

        public EndRoundState(ContentManager cm)
            : base(cm)
        {
            for (int i = 0; i < starburst.Length; i++)
            {
                starburst[i] = new Sprite("MiscArt/victory_ray", cm);
                starburst[i].Z = 0.02f;
                starburst[i].Origin = new Vector2(0.0f, 0.5f);
                // Sixteen rays, each 2π/16 (22.5 degrees) from the last, with their origin at the
                // left middle so they fan out from one point.
                starburst[i].Rotation = i * (MathHelper.Pi * 2 / starburst.Length);
            }
        }

        public void ShowWinnerSymbol()
        {
            showWinnerSymbol = true;
        }

        public override void Init()
        {
            // The music instance is created on the first Init and reused in later rounds.
            if (victoryMusic == null)
            {
                victoryMusic = SoundMgr.GetInstance("Sound/victory");
                victoryMusic.IsLooped = true;
            }

            showWinnerSymbol = false;

            if (winner == null)
                winner = Structure.PlayerMap[0];
            
            // Loser is whichever of entries 0 and 1 is not the winner: if the winner is player 1,
            // player 0 is kept here.
            loser = Structure.PlayerMap[0];

            if (Structure.PlayerMap[0] == winner)
                loser = Structure.PlayerMap[1];

            BattleRecorder.InitPlayback();

            for (int i = 0; i < 2; i++)
            {
                Structure.PlayerMap[i].SelectedStructure = null;
                Structure.PlayerMap[i].InputEnabled = true;
            }

            // The music is stopped and silenced here and is not started by Init.
            victoryMusic.Stop();
            victoryMusic.Volume = 0;
            
            base.Init();
        }

        protected void ShootFirework(Vector2 pos, Vector2 scale)
        {
            String definition = null;
            // Next() is non-negative, so % 3 yields 0, 1 or 2, which picks one of three variants;
            // winner ID 0 gets the blue set and any other ID gets red.
            int val = Game1.Rand.Next() % 3;
            
            if (winner.ID == 0)
            {
                if ( val == 0 )
                    definition = "Content/Effects/fireworks1 - blue1.txt";
                if (val == 1)
                    definition = "Content/Effects/fireworks1 - blue2.txt";
                if (val == 2)
                    definition = "Content/Effects/fireworks1 - blue3.txt";
            }
            else
            {
                if (val == 0)
                    definition = "Content/Effects/fireworks1 - red1.txt";
                if (val == 1)
                    definition = "Content/Effects/fireworks1 - red2.txt";
                if (val == 2)
                    definition = "Content/Effects/fireworks1 - red3.txt";
            }

            GEffect effect = GEffect.LoadEffectFromFile(definition, GameState.content);

            int soundVal = Game1.Rand.Next() % 3;
            String sound = "Sound/firework1";
            
            if (soundVal == 1)
                sound = "Sound/firework2";

            if (soundVal == 2)
                sound = "Sound/firework3";

            // The third argument is randomised between -0.15 and 0.15 for each firework.
            SoundMgr.PlaySound(sound, 0.25f, Game1.RandMinMax(-0.15f, 0.15f) );

            effect.Position = pos;
            effect.Z = 0.8f;
            effect.Scale = scale;
            effect.Show();
            effect.Start();
            effect.Release();
        }

        public override void Update(float delta)
        {
            Camera cam = ViewContext.Active.camera;

            foreach (var kv in Structure.PlayerMap)
                kv.Value.HideAllUI();

            float camBias = 0.65f;
            // Desired zoom is kept at 0.65 or more: a desired zoom of 0.5 is raised to 0.65.
            if (cam.GetDesiredZoom() < camBias)
                cam.SetDesiredZoom(camBias);

            BoundingBox box = WorldManager.world.BBox;
            // The world box is widened by 300 on its max Y side before the camera is clamped to
            // it.
            box.Max.Y += 300;

            cam.ClampTo(box);

            base.Update(delta);
        }

        public override void Shutdown()
        {
            victoryMusic.Stop();
            victoryMusic.Volume = 0;

            for (int i = 0; i < starburst.Length; i++)
            {
                starburst[i].Hide();
            }

            BattleRecorder.ShutdownPlayback();
            
            for (int i = 0; i < 2; i++)
            {
                // Players are reset before the world reloads under its own name, so the same level
                // starts again.
                Structure.PlayerMap[i].Reset();
            }

            Game1.input.ResetOverrideInternal();
            WorldManager.Init(WorldManager.world.Name);

            GC.Collect();
            
            base.Shutdown();
        }
    }
}
