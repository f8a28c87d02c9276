/*
 * Simulates and draws a 2D sprite particle emitter. PSSettings holds an emitter's configuration,
 * which can come from defaults, from a copy of another instance, or from key-by-key reading of a
 * text stream. PSSettingsMgr turns space-separated text into float and vector arrays. A
 * ParticleSystem allocates a fixed pool of Particle slots from its settings. Each Update counts
 * down the start delay, emits as many slots as the elapsed time allows, moves the live particles
 * and interpolates their size and colour along keyframe arrays. Render then draws every slot with
 * the settings' texture inside a renderer batch that it begins itself.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	/// <summary>
	/// State of one pooled slot. life counts down in seconds from maxLife, and maxLife is kept so
	/// Update can work out how far through its lifetime the particle is. float.MinValue in life
	/// marks a slot that has never been emitted. baseScale is the emitted size as a multiple of the
	/// texture size, and currScale is the value drawn each frame.
	/// </summary>
	public class Particle
	{
		public Color color;
		public Vector2 position;
		public Vector2 velocity;
		public Vector2 aceleration;
		public Vector2 baseScale;
		public Vector2 currScale;

		public float life;
		public float maxLife;
		public float rot;
		public float rotVel;
	}

	/// <summary>
	/// Emitter configuration. colFunc, alphaFunc and sizeFunc are keyframes spread evenly over each
	/// particle's lifetime. sizeMin and sizeMax are in the same units as the texture size and are
	/// turned into a draw scale at emission.
	/// </summary>
	public class PSSettings
	{
		public string name = "temp";
		public Vector2 emitBox = new Vector2(10,10);
		public int numParticles = 20;
		public BlendState blendMode = BlendState.AlphaBlend;

		//Static configuration info
		public Vector2 posOffset = Vector2.Zero;	// The offset from the entity's position.
		public Vector2 origin = new Vector2(.5f, .5f);
		public float particlesPerSecond = 15;		// how many particles to emit per second
		public float angle = 0;
		public float angleVar = 0;
		public float velMin = 100;
		public float velMax = 150;
		public float rotSpeedMin = 5;
		public float rotSpeedMax = 5;
		public float accelMin = 10;
		public float accelMax = 10;
		public int ZMod;
		public float lightDropOff = -1;
		public float delayBeforeStart;
		public bool sizeStretch = true;
		public Culler.RenderMode renderMode = Culler.RenderMode.WorldSpace;
		public Vector2 force = Vector2.Zero;
		public bool reemit = true;
		
		public Vector4[] colFunc = { Vector4.One };
		public float[] alphaFunc = { 1f, 1f, 0f };
		public Vector2[] sizeFunc = { Vector2.One, Vector2.One, Vector2.Zero };
		public Vector2 sizeMin = new Vector2(10, 10);
		public Vector2 sizeMax = new Vector2(20, 20);
		public float lifeMin = .5f;
		public float lifeMax = 1;
		public Sprite textureReference;
		public string textureName;
		public int textureID;

		public PSSettings()
		{
		}

		/// <summary>
		/// Builds an independent instance: the three keyframe arrays are copied into new arrays, so
		/// editing one instance's curves leaves the other's untouched.
		/// </summary>
		public PSSettings(PSSettings src)
		{
			ZMod = src.ZMod;
			lightDropOff = src.lightDropOff;
			delayBeforeStart = src.delayBeforeStart;
			emitBox = src.emitBox;
			numParticles = src.numParticles;
			blendMode = src.blendMode;
			textureReference = new Sprite(src.textureReference);
			textureName = src.textureName;
			textureID = src.textureID;
			posOffset = src.posOffset;
			origin = src.origin;
			particlesPerSecond = src.particlesPerSecond;
			angle = src.angle;
			angleVar = src.angleVar;
			velMin = src.velMin;
			velMax = src.velMax;
			rotSpeedMin = src.rotSpeedMin;
			rotSpeedMax = src.rotSpeedMax;
			accelMin = src.accelMin;
			accelMax = src.accelMax;
			sizeStretch = src.sizeStretch;
			renderMode = src.renderMode;
			force = src.force;
			reemit = src.reemit;

			colFunc = new Vector4[src.colFunc.Length]; 
			src.colFunc.CopyTo(colFunc,0);
			alphaFunc = new float[src.alphaFunc.Length];
			src.alphaFunc.CopyTo(alphaFunc, 0);
			sizeFunc = new Vector2[src.sizeFunc.Length];
			src.sizeFunc.CopyTo(sizeFunc, 0);

			sizeMin = src.sizeMin;
			sizeMax = src.sizeMax;
			lifeMin = src.lifeMin;
			lifeMax = src.lifeMax;
		}

		/// <summary>
		/// Reads "key value" lines until a line whose key is end, or until the stream runs out.
		/// Tabs are removed first. The key is everything before the first space and the value is
		/// everything after it, so "sizemin 5,5" gives key sizemin and value 5,5. Keys are compared
		/// case-sensitively and unknown keys are skipped. int.Parse and bool.Parse throw on a
		/// malformed value, which ends the read.
		/// </summary>
		public void ReadFrom(StreamReader sreader)
		{
			string s;
			while ((s = sreader.ReadLine()) != null)
			{
				s = s.Replace("\t", "");

				int ind = s.IndexOf(' ');
				// A line with no space becomes a key with an empty value, which is how a bare end
				// line is matched.
				string[] res = ind < 0
					? new string[] { s, "" }
					: new string[] { s.Substring(0, ind), s.Substring(ind + 1, s.Length - (ind + 1)) };
				if (res[0] == "end")
				{
					return;
				}

				
				if (res[0] == "numparticles")
					numParticles = int.Parse(res[1]);
				else if (res[0] == "name")
					name = res[1];
				else if (res[0] == "emitbox")
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					emitBox = new Vector2(v[0], v[1]);
				}
				else if (res[0] == "texture")
					textureName = res[1];
				else if (res[0] == "lifemin")
					lifeMin = Utility.ParseFloat(res[1]);
				else if (res[0] == "lifemax")
					lifeMax = Utility.ParseFloat(res[1]);
				else if (res[0] == "particlespersecond")
					particlesPerSecond = Utility.ParseFloat(res[1]);
				else if (res[0] == "angle")
					angle = Utility.ParseFloat(res[1]);
				else if (res[0] == "anglevariation")
					angleVar = Utility.ParseFloat(res[1]);
				else if (res[0] == "velocitymin")
					velMin = Utility.ParseFloat(res[1]);
				else if (res[0] == "velocitymax")
					velMax = Utility.ParseFloat(res[1]);
				else if (res[0] == "rotationspeedmin")	// min and max go together
					rotSpeedMin = Utility.ParseFloat(res[1]);
				else if (res[0] == "rotationspeedmax")	// min and max go together
					rotSpeedMax = Utility.ParseFloat(res[1]);
				else if (res[0] == "accelerationmin")
					accelMin = Utility.ParseFloat(res[1]);
				else if (res[0] == "accelerationmax")
					accelMax = Utility.ParseFloat(res[1]);
				else if (res[0] == "zmod")	// so particles on top of a sprite can look behind
					ZMod = int.Parse(res[1]);
				else if (res[0] == "lightDropOff")	// light DropOff so light doesn't change, mostly used for falling items that roll
					lightDropOff = Utility.ParseFloat(res[1]);
				else if (res[0] == "delayBeforeStart")	// when you want it to wait some seconds before starting to emit, mostly for dramatic results
					delayBeforeStart = Utility.ParseFloat(res[1]);
				else if (res[0] == "drag")	// The effects of air on the particles
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					force = new Vector2(v[0], v[1]);
				}
				else if (res[0] == "posoffset")
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					posOffset = new Vector2(v[0], v[1]);
				}
				else if (res[0] == "textureorigin")
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					origin = new Vector2(v[0], v[1]);
				}
				else if (res[0] == "reemit")
				{
					reemit = bool.Parse(res[1]);
				}
				else if (res[0] == "colorfunc")	// The behavior of time of the color's R..A
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					colFunc = XMLHelper.FloatArrayToVector4Array(v);
				}
				else if (res[0] == "sizefunc")	// The behavior of time of the sizes
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					sizeFunc = XMLHelper.FloatArrayToVector2Array(v);
				}
				else if (res[0] == "sizemin")
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					sizeMin = new Vector2(v[0], v[1]);
				}
				else if (res[0] == "sizestretch")
				{
					sizeStretch = bool.Parse(res[1]);
				}
				else if (res[0] == "alphafunc")
					alphaFunc = XMLHelper.ParseVector(res[1]);
				else if (res[0] == "sizemax")
				{
					float[] v = XMLHelper.ParseVector(res[1]);
					sizeMax = new Vector2(v[0], v[1]);
				}
				else if(res[0] == "blendmode")
				{
					BlendMode a = BlendMode.AlphaBlend;
					Enum.TryParse(res[1], out a);
					blendMode = GBlendState.ModeToState(a);
				}
			}
		}
	}

	public class PSSettingsMgr
	{
		/// <summary>
		/// Splits on single spaces and parses each piece, so "1 0.5 0" gives three floats.
		/// </summary>
		public static float[] ParseValues(string list)
		{
			string[] strs = list.Split(' ');
			float[] vals = new float[strs.Length];
			for(int i = 0; i<strs.Length; i++)
			{
				vals[i] = Utility.ParseFloat(strs[i]);
			}
			return vals;
		}

		/// <summary>
		/// Each space-separated entry is an "x,y" pair, so "1,1 0.5,0.5" gives two vectors.
		/// </summary>
		public static Vector2[] ParseVector2Values(string list)
		{
			string[] strs = list.Split(' ');
			Vector2[] vects = new Vector2[strs.Length];
			for(int i = 0; i<strs.Length; i++)
			{
				string[] strx = strs[i].Split(',');
				vects[i].X = Utility.ParseFloat(strx[0]);
				vects[i].Y = Utility.ParseFloat(strx[1]);
			}
			return vects;
		}

		/// <summary>
		/// Parentheses are removed before splitting, so "(1,0,0,1) (1,1,1,0)" gives two vectors.
		/// Each entry needs four comma-separated numbers.
		/// </summary>
		public static Vector4[] ParseVector4Values(string list)
		{
			list = list.Replace("(", "");
			list = list.Replace(")", "");

			string[] strs = list.Split(' ');
			Vector4[] vects = new Vector4[strs.Length];
			for(int i = 0; i<strs.Length; i++)
			{
				string[] strx = strs[i].Split(',');
				vects[i].X = Utility.ParseFloat(strx[0]);
				vects[i].Y = Utility.ParseFloat(strx[1]);
				vects[i].Z = Utility.ParseFloat(strx[2]);
				vects[i].W = Utility.ParseFloat(strx[3]);
			}
			return vects;
		}
	}
	public class ParticleSystem : Renderable
	{
		/// <summary>
		/// Per-system generator. The static seed advances by 2 on every construction, so the first
		/// system is seeded with 2 and the next with 4, and systems built together do not emit
		/// identical patterns.
		/// </summary>
		Random rand;
		private static int seed = 0;
		private int id;
		private PSSettings settings;

		public int ID
		{
			get { return id; }
			set { id = value; }
		}

		public PSSettings Settings
		{
			get { return settings; }
			set { settings = value; }
		}


		/// <summary>
		/// Fixed pool sized from numParticles at construction; slots are reused and never added.
		/// </summary>
		public Particle[] particles;
		public string entryCacheID = "";
		/// <summary>
		/// Multiplies particlesPerSecond when Update works out how many particles are due.
		/// </summary>
		public float emitRateMod = 1;
		/// <summary>
		/// Set to 1 while at least one particle was alive in the last Update, and 0 otherwise;
		/// exposed through Active.
		/// </summary>
		private int active = 1;

		/// <summary>
		/// Seconds since the last emission; reset to 0 whenever a slot is emitted.
		/// </summary>
		private float timeSinceEmission;
		/// <summary>
		/// Countdown in seconds copied from the settings; Start restores it when it rewinds a
		/// non-reemitting system.
		/// </summary>
		private float delayBeforeStart;

		/// <summary>
		/// When true, particle positions are stored relative to Position, which is added at render
		/// and bounding-box time, so moving the system drags live particles with it. When false,
		/// Position is added once at emission.
		/// </summary>
		public bool particleTransform;

		public bool PreMultipliedAlpha = true;

		/// <summary>
		/// Shared by every system. With premultiplied alpha it replaces the configured blend mode
		/// with AlphaBlend.
		/// </summary>
		public static bool compatibilityMode;

		/// <summary>
		/// Uniform value between min and max, since NextDouble lies in [0, 1).
		/// </summary>
		private float RandMinMax(float min, float max)
		{
			return (float)((rand.NextDouble() * (max - min)) + min);
		}

		/// <summary>
		/// Every slot starts with life set to the float.MinValue marker, which both emission
		/// branches of Update treat as ready to emit.
		/// </summary>
		public ParticleSystem(PSSettings s)
		{
			rand = new Random(seed += 2);
			settings = s;
			RenderMode = s.renderMode;

			particles = new Particle[settings.numParticles];
			for (int i = 0; i < particles.Length; i++)
			{
				particles[i] = new Particle();
				particles[i].life = float.MinValue;	// States that particle needs to start emission
			}

			delayBeforeStart = s.delayBeforeStart;
		}
		/// <summary>
		/// Cleared by Stop. While it is false, InitParticle does nothing, so no new particles
		/// appear, but live ones still move and fade in Update.
		/// </summary>
		bool started = true;
		private void InitParticle(int i)
		{
			if (started == false) { return; }
			/*
			 * Set particle values
			 */
			Vector2 pos = new Vector2(RandMinMax(-settings.emitBox.X * .5f, settings.emitBox.X * .5f) * scale.X, 
									  RandMinMax(-settings.emitBox.Y * .5f, settings.emitBox.Y * .5f) * scale.Y);

			// The offset is uniform inside emitBox, centred on the system and stretched by the
			// system scale; emitBox (10,10) at scale 2 spans -10 to 10 on each axis. With
			// particleTransform false, Position is added here, so later moves of the system leave
			// emitted particles where they were.
			if (particleTransform == false) { pos += Position; }
			particles[i].position = pos + settings.posOffset;

			// The lifetime is random between lifeMin and lifeMax and is copied to maxLife so
			// Update can measure progress.
			particles[i].life = RandMinMax(settings.lifeMin, settings.lifeMax);
			particles[i].maxLife = particles[i].life;

			Vector2 scale2;
			if (settings.sizeStretch)
			{
				scale2 = new Vector2(RandMinMax(settings.sizeMin.X, settings.sizeMax.X),
											RandMinMax(settings.sizeMin.Y, settings.sizeMax.Y));
				// Dividing the chosen size by the texture size turns it into a draw scale: a size
				// of 20 on a texture 10 wide gives 2.
				particles[i].baseScale = scale2 / new Vector2(settings.textureReference.Size.X, settings.textureReference.Size.Y);
			}
			else
			{
				// Without stretching, only the X range is sampled and used for both axes, which
				// keeps the texture's aspect ratio.
				float scale1 = RandMinMax(settings.sizeMin.X, settings.sizeMax.X) / settings.textureReference.Size.X;
				particles[i].baseScale = new Vector2(scale1);
			}
			particles[i].currScale = particles[i].baseScale;

			particles[i].rotVel = RandMinMax(settings.rotSpeedMin, settings.rotSpeedMax);

			// The start colour is the first colour key. Alpha is then taken from the first alpha
			// key, so 0.5 gives (byte)127.5, which is 127.
			if (settings.colFunc.Length > 0)
			{
				particles[i].color = new Color(settings.colFunc[0]);
			}

			if (settings.alphaFunc != null)
			{
				particles[i].color.A = (byte)(settings.alphaFunc[0] * 255);
			}

			// The travel direction is angle plus or minus angleVar, in radians, turned by the
			// system's own Rotation. Velocity and acceleration share that direction and are scaled
			// per axis by the system scale.
			float angle = RandMinMax(settings.angle - settings.angleVar, settings.angle + settings.angleVar) + Rotation;
			Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
			particles[i].velocity = dir * RandMinMax(settings.velMin, settings.velMax) * scale;
			particles[i].aceleration = dir * RandMinMax(settings.accelMin, settings.accelMax) * scale;
			particles[i].rot = angle;

			// Particles that do not spin keep their travel angle plus a quarter turn.
			if (settings.rotSpeedMax == 0 && settings.rotSpeedMin == 0)
			{
				particles[i].rot += MoreMath.PI * .5f;
			}
		}

		/// <summary>
		/// Spans the positions of all slots, including dead and never-emitted ones, then widens the
		/// maximum corner by sizeMax rather than by the drawn size. Relative positions get Position
		/// added, so the box is always in the same space as Position.
		/// </summary>
		public override void RecalcBBox()
		{
			Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
			Vector2 max = new Vector2(float.MinValue, float.MinValue);

			for (int i = 0; i < particles.Length; i++)
			{
				if (particles[i].position.X < min.X) { min.X = particles[i].position.X; }
				if (particles[i].position.Y < min.Y) { min.Y = particles[i].position.Y; }
				if (particles[i].position.X > max.X) { max.X = particles[i].position.X; }
				if (particles[i].position.Y > max.Y) { max.Y = particles[i].position.Y; }
			}

			max += settings.sizeMax;

			if (particleTransform)
			{
				min += Position;
				max += Position;
			}

			bBox = new BoundingBox( new Vector3(min,0),  new Vector3(max,0));

			base.RecalcBBox();
		}

		public int Active
		{
			get { return active; }
		}

		public override void Render(Renderer renderer)
		{
			// With premultiplied alpha, the configured mode is used unless compatibilityMode
			// forces AlphaBlend. Without it, a configured AlphaBlend is swapped for
			// NonPremultiplied and any other mode is kept.
			if(PreMultipliedAlpha)
			{
				if (compatibilityMode == true)
				{
                    renderer.Begin(BlendState.AlphaBlend);
				}
				else
				{
					renderer.Begin(settings.blendMode);
				}
			}
			else
			{
				if (settings.blendMode != BlendState.AlphaBlend)
				{
					// Because we want premultiplied colors for proper multiplications
					renderer.Begin(settings.blendMode);
				}
				else
				{
					// We want normal colors for fire sprites
					renderer.Begin(BlendState.NonPremultiplied);
				}
			}

			// Pivot for rotation and scale: origin (.5,.5) on a 32x32 texture gives (16,16), the
			// centre.
			Vector2 center = settings.origin * new Vector2(settings.textureReference.Size.X, settings.textureReference.Size.Y);
			Rectangle frame = settings.textureReference.TextureRect;
			Camera cam = ViewContext.Active.camera;


			// Every slot is drawn whatever its life, so whether a slot shows depends on its
			// colour, such as the transparent colour Update gives to idle slots of a reemitting
			// system.
			for (int i = 0; i < particles.Length; i++)
			{
				Vector2 pos = particles[i].position;
				if (particleTransform)
				{
					pos += Position;
				}

				// Every particle uses the system's Z as its layer depth.
				renderer.SpriteBatch.Draw(settings.textureReference.Texture,
					pos,
					frame,
					particles[i].color,
					particles[i].rot,
					center,
					particles[i].currScale,
					SpriteEffects.None,
					base.Z);
			}
			
			base.Render(renderer);
		}

		public bool IsStarted()
		{
			return started;
		}

		public void Stop()
		{
			started = false;
		}

		/// <summary>
		/// Only a stopped system that does not reemit is rewound. Every slot is marked as never
		/// emitted and the delay and emission timer restart, so a one-shot burst plays again. A
		/// reemitting system simply resumes.
		/// </summary>
		public void Start()
		{
			if (started == false && settings.reemit == false)
			{
				for (int i = 0; i < particles.Length; i++)
				{
					particles[i].life = float.MinValue;	// States that particle needs to start emission
				}

				delayBeforeStart = settings.delayBeforeStart;
				timeSinceEmission = 0;
			}

			started = true;
		}

		public override void Update(float delta)
		{
			/*
			 * Convert Particle color to Vector4 a condense number calc.
			 * http://msdn.microsoft.com/en-us/library/bb976073.aspx
			 */

			Microsoft.Xna.Framework.Vector4 src = new Microsoft.Xna.Framework.Vector4(((float)Color.R / 255.0f), ((float)Color.G / 255.0f), ((float)Color.B / 255.0f), (Color.A / 255.0f));

			// The box is refreshed every frame, before the start delay can return early.
			RecalcBBox();

			// Once the delay has passed it keeps counting below zero, so the check stays false.
			delayBeforeStart -= delta;
			if (delayBeforeStart > 0)
				return;

			timeSinceEmission += delta;

			// Number of particles due now. At 15 per second and emitRateMod 1 the interval is 1/15
			// s, so 0.2 s of accumulated time gives (int)3. A rate of zero makes the interval
			// infinite and the count 0.
			int ppf = (int)(timeSinceEmission / (1f / (settings.particlesPerSecond * emitRateMod)));

			active = 0;
			for (int i = 0; i < particles.Length; i++)
			{
				// A reemitting system refills any slot whose life has run out, never-emitted ones
				// included, while the count lasts. Every other slot is set to transparent first,
				// and live ones get their colour recomputed below.
				if (settings.reemit == true)
				{
					if (particles[i].life <= 0 && ppf > 0)
					{
						// Resetting on each emission drops any fractional remainder, so the next
						// count starts from zero time.
						timeSinceEmission = 0;
						ppf--;
						InitParticle(i);
					}
					else
					{
						particles[i].color = new Color(0, 0, 0, 0);
					}
				}
				else
				{
					// Only as many particles as are due are emitted per frame.
					// Slots that have once died are never emitted again until Start resets them.
					if (particles[i].life == float.MinValue && ppf > 0)
						{
							timeSinceEmission = 0;
							ppf--;
							InitParticle(i);
						}
				}

				// Velocity takes the constant force and the particle's own acceleration before the
				// position moves, all scaled by delta in seconds.
				if (particles[i].life > 0)
				{
					active = 1;
					particles[i].velocity += settings.force * delta;
					particles[i].velocity += particles[i].aceleration * delta;
					particles[i].position += particles[i].velocity * delta;
					particles[i].life -= delta;

					particles[i].rot += particles[i].rotVel * delta;

					// prog is the elapsed fraction of life: 0 at emission and 1 at death, clamped.
					float prog = 1.0f - MoreMath.Clamp((particles[i].life / particles[i].maxLife), 0, 1);
					// Size keys use Length segments, like color and alpha. For example, 3 keys
					// give 3 segments, and the last third holds the final key.
					int min = (int)(settings.sizeFunc.Length * prog);
					Vector2 s = particles[i].baseScale * settings.sizeFunc[settings.sizeFunc.Length - 1];
					if (min + 1 < settings.sizeFunc.Length)
					{
						Vector2 from = settings.sizeFunc[min];
						Vector2 to = settings.sizeFunc[min + 1];
						// Each key owns maxLife / Length seconds, and newprog is how far the
						// particle has moved into segment min, from 0 to 1.
						float dist = (particles[i].maxLife / (settings.sizeFunc.Length));
						float newprog1 = ((particles[i].maxLife - particles[i].life) - dist * (min));
						float newprog = (newprog1) / (dist);
						s = particles[i].baseScale * Vector2.Lerp(from, to, newprog);
					}

					// The final size also follows the system Scale at the current frame, not only
					// the Scale at emission.
					particles[i].currScale = s * Scale;

					// Colour keys work like size keys, and the last key holds once prog passes the
					// start of the final segment.
					src = settings.colFunc[settings.colFunc.Length - 1];
					min = (int)(settings.colFunc.Length * prog);
					if (min + 1 < settings.colFunc.Length)
					{
						Vector4 from = settings.colFunc[min];
						Vector4 to = settings.colFunc[min + 1];
						float dist = particles[i].maxLife / (settings.colFunc.Length);
						float newprog1 = ((particles[i].maxLife - particles[i].life) - dist * (min));
						float newprog = (newprog1) / (dist);
						src = Vector4.Lerp(from, to, newprog);
					}
					// Alpha keys replace the colour key's W, so colFunc alpha has no effect while
					// alphaFunc is set.
					if (settings.alphaFunc != null)
					{
						src.W = settings.alphaFunc[settings.alphaFunc.Length - 1];
						min = (int)(settings.alphaFunc.Length * prog);
						if (min + 1 < settings.alphaFunc.Length)
						{
							float from = settings.alphaFunc[min];
							float to = settings.alphaFunc[min + 1];
							// With alphaFunc {1, 1, 0}, maxLife 1 and life 0.5: prog is 0.5, min
							// is 1, dist is 1/3 and newprog is 0.5, so alpha is halfway from 1 to
							// 0.
							float dist = particles[i].maxLife / (settings.alphaFunc.Length);
							float newprog1 = ((particles[i].maxLife - particles[i].life) - dist * (min));
							float newprog = (newprog1) / (dist);
							src.W = MoreMath.Lerp(from, to, newprog);
						}
					}
					// The system Color tints every channel, alpha included.
					src *= new Vector4(((float)(Color.R / 255.0f)), ((float)(Color.G / 255.0f)), ((float)(Color.B / 255.0f)), (Color.A / 255.0f));
					
					//This premultiplies the color so if the alpha should be 0 the sprite wont be visible
					//--This removes light black pixels--
					if(PreMultipliedAlpha)
					{
						src.X = src.X * src.W;
						src.Y = src.Y * src.W;
						src.Z = src.Z * src.W;
					}

					// Channels go back to bytes by truncation, so 0.5 becomes 127.
					particles[i].color.R = (byte)(src.X * 255);
					particles[i].color.G = (byte)(src.Y * 255);
					particles[i].color.B = (byte)(src.Z * 255);
					particles[i].color.A = (byte)(src.W * 255);
				}
			}

			base.Update(delta);
		}
	}
}
