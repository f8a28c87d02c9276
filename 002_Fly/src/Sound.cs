/*
 * Wraps the XACT audio engine. Initialize loads the engine, wave bank and sound bank, and must run
 * before any other call because it also creates the cue list. Every cue started through Play is
 * kept in that list, so Pause, Resume and Update can reach it. Update, called each frame, drops
 * cues that have stopped or been disposed, repositions 3D cues against the active camera and
 * advances the engine. Shutdown disposes the banks and the engine.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    public static class Sound
    {
        static AudioListener listener = null;
        static AudioEngine engine = null;
        static WaveBank wavebank = null;
        static SoundBank soundbank = null;
        struct Cue3D
        {
            public Cue cue;
            public GameObj noisemaker;
        }
        /// <summary>
        /// Live cues paired with their source object; a null source marks a 2D cue that Update
        /// never repositions.
        /// </summary>
        static List<Cue3D> soundPile;
        
        public static void Pause()
        {
            for (int i = 0; i < soundPile.Count; i++)
            {
                if (soundPile[i].cue.IsPlaying == true)
                {
                    soundPile[i].cue.Pause();
                }
            }
        }

        public static void Resume()
        {
            foreach (Cue3D cue3d in soundPile)
            {
                if (cue3d.cue.IsPaused == true)
                {
                    cue3d.cue.Resume();
                }
            }
        }

        /// <summary>
        ///  3D sound, emitted from noiseMaker
        /// </summary>
        public static Cue Play(string name, GameObj noiseMaker)
        {
            Cue3D cue3d;

            cue3d.cue = soundbank.GetCue(name);
            cue3d.noisemaker = noiseMaker;
            soundPile.Add(cue3d);

            AudioEmitter emit = new AudioEmitter();
            // The emitter sits on the z = 0 plane at the object's center; 3D settings are applied
            // before Play so the cue starts from there.
            emit.Position = new Vector3(cue3d.noisemaker.Center, 0);

            cue3d.cue.Apply3D(listener, emit);
            cue3d.cue.Play();

            return cue3d.cue;
        }

        /// <summary>
        ///  2D sound, not affected by volume falloff
        /// </summary>
        public static Cue Play(string name)
        {
            Cue3D cue3d;

            cue3d.cue = soundbank.GetCue(name);
            cue3d.noisemaker = null;
            cue3d.cue.Play();
            soundPile.Add(cue3d);
           
            return cue3d.cue;
        }

        public static void Stop(Cue cue)
        {
            cue.Stop(AudioStopOptions.AsAuthored);
        }

        public static void Initialize()
        {
            soundPile = new List<Cue3D>(60);
            engine = new AudioEngine("Sound\\sound.xgs");
            wavebank = new WaveBank(engine, "Sound\\Wave Bank.xwb");
            soundbank = new SoundBank(engine, "Sound\\Sound Bank.xsb");

            listener = new AudioListener();
            listener.Forward = new Vector3(0, 0, -1);
            listener.Up = new Vector3(0, 1, 0);
        }

        public static void Update()
        {
            for (int i = 0; i < soundPile.Count; i++)
            {
                Cue3D cue3d = soundPile[i];
                if (cue3d.cue.IsDisposed == true || cue3d.cue.IsStopped == true)
                {
                    // Stepping i back after RemoveAt keeps the element that shifted into slot i
                    // from being skipped.
                    soundPile.RemoveAt(i);
                    i--;
                }

                else if (cue3d.noisemaker != null)
                {
                    // The listener sits at the camera center at a depth that grows as the camera
                    // zooms out: Zoom 2 gives z -20 and Zoom 0.5 gives z -80, which moves it
                    // farther from emitters at z 0.
                    listener.Position = new Vector3(
                        ViewContext.Active.camera.Center.X,
                        ViewContext.Active.camera.Center.Y, 
                        -40 / ViewContext.Active.camera.Zoom );
                    AudioEmitter emit = new AudioEmitter();
                    emit.Position = new Vector3(cue3d.noisemaker.Center, 0);

                    cue3d.cue.Apply3D(listener, emit);
                }
            }

            engine.Update();
        }

        public static void Shutdown()
        {
            soundbank.Dispose();
            wavebank.Dispose();
            engine.Dispose();
        }
    }
}
