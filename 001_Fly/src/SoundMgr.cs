/*
 * Loads every compiled sound asset under a content subdirectory into a map keyed by asset path. It
 * plays a sound either once through PlaySound or as a tracked SoundInstance from GetInstance. Each
 * SoundInstance adds itself to the shared instances list when built and leaves it on Dispose. The
 * master volume and Mute setters walk that list so that every live instance recomputes its volume.
 * An instance's volume is its own volume times the music or sfx master, or zero while muted.
 * TSContentMgr.content must be set before LoadAllSounds runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Audio;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	public static class SoundMgr
	{
		static List<SoundInstance> instances = new List<SoundInstance>();
		static Dictionary<string, SoundEffect> soundMap = new Dictionary<string, SoundEffect>();

		public static float masterSfxVolume = 1.0f;
		public static float masterMusicVolume = 1.0f;
		static bool mute = false;

		public static void LoadAllSounds(string soundDir)
		{
			// soundDir is appended directly to the content root with no separator added, so the
			// caller supplies it.
			DirectoryInfo d = new DirectoryInfo(TSContentMgr.content.RootDirectory + soundDir);

			if (!d.Exists)
			{
				throw new DirectoryNotFoundException();
			}

			// The search recurses into subfolders, so nested sound folders are loaded as well.
			FileInfo[] soundFiles = d.GetFiles("*.xnb*", SearchOption.AllDirectories);

			for (int i = 0; i < soundFiles.Length; i++)
			{
				string dirName = soundFiles[i].Directory.Name;

				try
				{
					// The asset name is the part of the full path after "Content" and a separator,
					// with ".xnb" removed. For example, ".../Content/Sounds/boom.xnb" becomes
					// "Sounds/boom".
					int contentStrIndex = soundFiles[i].FullName.IndexOf("Content" + Path.DirectorySeparatorChar);
					StringBuilder soundPath = new StringBuilder(512);
					soundPath.Append(soundFiles[i].FullName);
					soundPath.Remove(0, contentStrIndex + ("Content" + Path.DirectorySeparatorChar).Length);
					soundPath.Replace(".xnb", "");

					SoundEffect tex = TSContentMgr.LoadSoundEffect(soundPath.ToString());


					if (tex != null)
					{
						// Each sound is stored under its path as found and again with backslashes
						// turned into forward slashes, so either spelling finds it.
						soundMap.Add(soundPath.ToString(), tex);
						soundPath.Replace('\\', '/');
						soundMap.Add(soundPath.ToString(), tex);
					}
				}
				catch
				{
				}
			}
		}

		public static void PlaySound(string name)
		{
			PlaySound(name, 1.0f, 0.0f, 0.0f);
		}

		/// <summary>
		/// This is sound master volume for SFX. (This only effects normal sound effect instances)
		/// </summary>
		public static float MasterSfxVolume
		{
			get { return masterSfxVolume; }
			set
			{
				masterSfxVolume = value;
				for (int i = 0; i < instances.Count; i++)
				{
					instances[i].UpdateVolume();
				}
			}
		}

		/// <summary>
		/// This is sound master volume for music. (This only effects music sound effect instances)
		/// </summary>
		public static float MasterMusicVolume
		{
			get { return masterMusicVolume; }
			set
			{
				masterMusicVolume = value;
				for (int i = 0; i < instances.Count; i++)
				{
					instances[i].UpdateVolume();
				}
			}
		}

		/// <summary>
		/// An unknown name does nothing, and so does any name while muted. Only the sfx master
		/// scales this one-shot play.
		/// </summary>
		public static void PlaySound(string name, float volume, float pitch = 0.0f, float pan = 0.0f)
		{
			SoundEffect eff = null;
			if (soundMap.TryGetValue(name, out eff))
			{
				if (!Mute)
				{
					eff.Play(volume * MasterSfxVolume, pitch, pan);
				}
			}
		}

		/// <summary>
		/// Returns null for an unknown name. The new wrapper is already registered, so callers
		/// should Dispose it to take it out of the instances list.
		/// </summary>
		public static SoundInstance GetInstance(string name)
		{
			SoundEffect eff = null;

			if (soundMap.TryGetValue(name, out eff))
			{
				SoundInstance inst = new SoundInstance(eff.CreateInstance());
				return inst;

			}


			return null;
		}

		public static bool Mute
		{
			get { return mute; }
			set 
			{ mute = value;
			for (int i = 0; i < instances.Count; i++)
			{
				instances[i].UpdateVolume();
			}
			}
		}

		public class SoundInstance
		{
			SoundEffectInstance inst;
			public SoundInstance(SoundEffectInstance i)
			{
				inst = i;
				// Registering here is what lets master volume and mute changes reach this
				// instance.
				instances.Add(this);
				UpdateVolume();
			}

			public void Play()
			{
				inst.Play();
			}

			public void Stop()
			{
				inst.Stop();
			}

			public void Dispose()
			{
				instances.Remove(this);
				inst.Dispose();
				inst = null;
			}

			public bool IsLooped
			{
				get { return inst.IsLooped; }
				set { inst.IsLooped = value; }
			}

			float volume = 1.0f;
			public float Volume
			{
				get { return volume;  }
				set 
				{
					volume = MoreMath.Clamp(value, 0.0f, 1.0f);
					
					UpdateVolume();
				}
			}

			/// <summary>
			/// Example: volume 0.5 with masterSfxVolume 0.8 gives 0.4. Mute forces 0 whatever the
			/// volumes are.
			/// </summary>
			public void UpdateVolume()
			{
				if (!Mute)
				{
					if (soundType == SoundType.Music)
						inst.Volume = volume * masterMusicVolume;
					else
						inst.Volume = volume * masterSfxVolume;
				}
				else
				{
					inst.Volume = 0.0f;
				}
			}

			public float Pitch
			{
				get { return inst.Pitch; }
				set { inst.Pitch = MoreMath.Clamp(value, 0, 1); }
			}

			/// <summary>
			/// A change to this field takes effect at the next UpdateVolume call.
			/// </summary>
			public SoundType soundType = SoundType.Sfx;
			public enum SoundType
			{
				Sfx,
				Music,
			}

		}
	}
}
