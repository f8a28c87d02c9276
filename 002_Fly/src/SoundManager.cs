/*
 * Plays sound effects loaded through the shared ContentManager, which must be set before any call.
 * Normal sounds keep one instance per name. Cycle sounds keep seven instances per name and use
 * them in turn, so up to seven copies can overlap. Piano keys create a fresh instance on every
 * call and dispose those that have stopped. Mute drops Normal and Cycle volume to zero when
 * playback starts, while piano keys follow PianoMute instead.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace Fly
{
    enum SoundStyle
    {
        Normal,
        Random,
        Cycle,
    }
    static class SoundMgr
    {
        public static ContentManager content;
        public static bool Mute = false;

        public static bool lockMute = false;

        /// <summary>
        /// One reused instance per name for Normal playback; a repeat call with the same name sets
        /// volume, pitch and pan on that same instance.
        /// </summary>
        static Dictionary<string, SoundEffectInstance> soundEffects = new Dictionary<string, SoundEffectInstance>();

        static Dictionary<string, SoundEffectInstance[]> cyclingSoundEffects = new Dictionary<string, SoundEffectInstance[]>();

        /// <summary>
        /// Next slot to use in each name's cycle array.
        /// </summary>
        static Dictionary<string, int> cyclingIndices = new Dictionary<string, int>();

        /// <summary>
        /// Loads a new instance on every call and keeps it in the piano list; stopped instances
        /// are disposed and dropped from that list on each call.
        /// </summary>
        public static void PlayPianoKey(string pianoKeySound, float volume, float pitch, float pan)
        {
            SoundEffect sound = content.Load<SoundEffect>(pianoKeySound);
            SoundEffectInstance instance = sound.CreateInstance();

            HandlePiano(volume, pitch, pan, instance);

            pianoeffects.RemoveAll(i =>
            {
                if (i.State != SoundState.Stopped)
                    return false;
                i.Dispose();
                return true;
            });
            pianoeffects.Add(instance);

        }

        /// <summary>
        /// Only Normal instances are stopped and forgotten; cycle and piano instances are
        /// untouched. The next Normal play creates a new instance.
        /// </summary>
        public static void StopAll()
        {
            foreach (SoundEffectInstance instance in soundEffects.Values)
            {
                instance.Stop();
            }
            soundEffects.Clear();
        }

        public static void PlaySound(string soundName)
        {
            PlaySound(soundName, 1, 0, 0, SoundStyle.Normal);
        }

        public static void PlaySound(string soundName, float volume, float pitch, float pan)
        {
            PlaySound(soundName, volume, pitch, pan, SoundStyle.Normal);
        }

        /// <summary>
        /// Only the Normal and Cycle styles have a branch here.
        /// </summary>
        public static void PlaySound(string soundName, float volume, float pitch, float pan, SoundStyle style)
        {
            SoundEffectInstance instance = null;

            if (style == SoundStyle.Normal)
            {

                if (!soundEffects.ContainsKey(soundName))
                {
                    SoundEffect sound = content.Load<SoundEffect>(soundName);
                    instance = sound.CreateInstance();
                    soundEffects[soundName] = instance;
                    HandleVolume(volume, pitch, pan, instance);
                }
                else
                {
                    instance = soundEffects[soundName];

                    HandleVolume(volume, pitch, pan, instance);
                }


            }
            else if(style == SoundStyle.Cycle)
            {
                SoundEffectInstance[] cycleInstances;
                if(!cyclingSoundEffects.ContainsKey(soundName))
                {
                    SoundEffect sound = content.Load<SoundEffect>(soundName);
                    cycleInstances = new SoundEffectInstance[7];


                    for (int i = 0; i < cycleInstances.Length; i++)
                    {
                        SoundEffectInstance inst = sound.CreateInstance();
                        cycleInstances[i] = inst;

                    }

                    cyclingSoundEffects[soundName] = cycleInstances;
                    cyclingIndices[soundName] = 0;
                }
                else
                {
                    cycleInstances = cyclingSoundEffects[soundName];
                    // The first call plays slot 0; later calls advance through 1, 2 ... 6 and then
                    // wrap back to 0.
                    cyclingIndices[soundName] = (cyclingIndices[soundName] + 1) % cycleInstances.Length;
                }

                HandleVolume(volume, pitch, pan,cycleInstances[cyclingIndices[soundName]]);
            }
        }

        private static void HandleVolume(float volume, float pitch, float pan, SoundEffectInstance instance)
        {
            // Mute is read only when a sound starts, so toggling it does not silence sounds
            // already playing. Play is still called while muted as long as the requested volume is
            // above zero.
            instance.Volume = Mute ? 0 : volume;

            instance.Pitch = pitch;

            instance.Pan = pan;
            if (volume > 0)
                instance.Play();
        }

        static List<SoundEffectInstance> pianoeffects = new List<SoundEffectInstance>();

        /// <summary>
        /// Piano notes play only while this is zero or less; the default of -1 lets them play.
        /// </summary>
        public static float PianoMute = -1;

        /// <summary>
        /// Piano volume ignores Mute.
        /// </summary>
        private static void HandlePiano(float volume, float pitch, float pan, SoundEffectInstance instance)
        {
            instance.Volume = volume;
            instance.Pitch = pitch;
            instance.Pan = pan;
            if (volume > 0 && PianoMute <= 0)
                instance.Play();
        }




    }
}
