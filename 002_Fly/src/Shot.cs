/*
 * Ballistic projectile plus a lava variant. Init resets per-flight state and registers a light,
 * and the first update records the launch point. Each Update in the Firing state recomputes
 * position in closed form from launch point, initial velocity, gravity and a scaled clock, then
 * checks the terrain ahead. Explode is reached by a terrain hit, by life running out or by a
 * direct structure hit in DoCollision. It spawns the effect, applies area damage through
 * DoDamageToGameObjects and carves terrain, after which the shot goes to Dying, then Dead, then
 * deletion. ImpactShield lowers shotLevel and can delete the shot.
 */
using System;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	/// <summary>
	/// A bolt which collides and causes destruction.
	/// </summary>
	class Shot : GameObj
	{
		/// <summary>
		/// Downward acceleration in units per second squared. InverseShot uses it negated.
		/// </summary>
		public static float gravity = 95f;

		public GameObj ownerStructure;

		protected float damage = 4f;
		protected int owner;
		LightManager.Light  light;

		public override bool IsType(int type)
		{
			// Type checks chain through base classes, so a subclass answers true for its own type
			// and for Shot.
			if(type == CannonObjType.Shot)
				return true;
			return base.IsType(type);
		}

		public float Damage
		{
			get { return damage; }
			set { damage = value; }
		}
		public int Owner
		{
			get { return owner; }
			set { owner = value; }
		}

		public int shotLevel;
		public enum State
		{
			Firing,
			Dying,
			Dead
		}

		//Fields
		protected Vector2 aceleration = Vector2.Zero;
		protected Vector2 velocity = Vector2.Zero;
        /// <summary>
        /// Time modifier
        /// </summary>
		protected float timeMod = 0.7f;
		public string explodeName;
        public string trailName = "Content/Effects/shottrail.txt";
        public string explodeSoundName = "Sound/shothit";
        protected float explodeScaleMod = 1f;

        private int shieldImpacts;
		protected GEffect trail;


        /// <summary>
        /// Set by a direct structure hit. When true, DoDamageToGameObjects scales structure damage
        /// by distance.
        /// </summary>
        private bool discreteDamage;

		//Methods
		public Shot()
		{
			light = new LightManager.Light();
			light.dropOffFactor = 3.0f;
			light.sprite = new Sprite("Effects/graphics/blob");
		}

		/// <summary>
		/// Resets the per-flight fields so the object can be initialised again. velocity itself is
		/// not reset, and initVel copies whatever Velocity holds when Init ends, so the launch
		/// velocity has to be in place by then.
		/// </summary>
		public override void Init()
		{
			shieldImpactTimer = 0;
			shieldImpacts = 0;
			discreteDamage = false;
			explodeName = "Content/Effects/shotexplode2.txt";
			explodeSoundName = "Sound/shothit";
			airTime = 0;
			life = 20;
			desiredTimeMod = 0.9f;
			initialTimeMod = 2.25f;
			exploded = false;
			state = State.Firing;
			timeMod = 0.7f;
			totalTime = 0;
			// Added here and removed in Shutdown.
			LightManager.AddLight(light);
			// A value of 0 makes Explode fall back to blastRadius.
			damageRadius = 0; //Damage radius (for shields)
			base.Init();
			initVel = velocity;
		}

		/// <summary>
		/// Captures the launch point and last position on the first update, once the shot has been
		/// placed.
		/// </summary>
		public override void OnFirstUpdate()
		{
			lastPos = Position;
			initPos = Position;
			base.OnFirstUpdate();
		}

		protected State state;
		public State ShotState
		{
			get
			{
				return state;
			}
		}
		protected Vector2 initPos;
		protected Vector2 initVel;
		protected Vector2 lastPos;
		/// <summary>
		/// It's own velocity (in units per second).
		/// </summary>
		public Vector2 Velocity
		{
			get { return velocity; }
			set { velocity = value; }
		}
		float totalTime;
        public float airTime;
        public float life;
        public float desiredTimeMod;
        public float initialTimeMod;
        public float blastRadius;
        public float damageRadius;
        protected bool exploded;
        public float shieldImpactTimer;

		public static Vector2 GetAcceleration()
		{
			return new Vector2(0, gravity);
		}

		/// <summary>
		/// Casts a segment one sprite width long, centred on the shot along its velocity. On a
		/// terrain hit it measures coverage of a square one sprite width across around the hit
		/// point. Over 25% coverage explodes the shot; thinner terrain is carved by AddDestruction
		/// and the shot flies on.
		/// </summary>
		protected virtual void ExplodeTest()
		{
			Vector2 end = new Vector2();
			Vector2 dir = velocity;
			dir.Normalize();

			DebugDraw.DrawLine(Renderable.Center + dir * -Renderable.Size.X * 0.5f, Renderable.Center + dir * Renderable.Size.X * 0.5f, Color.Green);
			if (Terrain.LinearCast(Renderable.Center + dir * -Renderable.Size.X * 0.5f, Renderable.Center + dir * Renderable.Size.X * 0.5f, out end))
			{
				float size = Renderable.Size.X / 2;
				BoundingBox test = new BoundingBox(new Vector3(end - new Vector2(size), 0), new Vector3(end + new Vector2(size), 0));
				float coverage = Terrain.GetCoverage(test);

				if (coverage > 0.25f)
				{
					Explode();
					return;
				}
				else
				{
					TerrainLandBlaster.AddDestruction(end, size, size * 1.2f, this.owner);
				}

			}
		}

		public override void Update(float delta)
		{
		    // The trail is created on the first Update, so any trailName change made before then,
		    // as LavaShot.Init does, is the one loaded.
		    if (trail == null)
		    {
		        trail = GEffect.LoadEffectFromFile(trailName, Game1.content);
		        trail.Z = Renderable.Z - 0.01f;
		        trail.Show();
		        trail.Start();
		    }

			switch (state)
			{
				case State.Firing:
                    DebugDraw.DrawBox(BBox, Color.LightBlue);

					airTime += delta;
					life -= delta;
					// Running out of life explodes the shot mid-flight. The exploded flag in
					// Explode makes later calls do nothing.
					if (life < 0)
					{
						Explode();
					}

					// The trail sits 10 units behind the centre, opposite the velocity.
					Vector2 trailOffset = new Vector2(-velocity.X, -velocity.Y);
					trailOffset.Normalize();
					trail.Position = Renderable.Center + trailOffset * 10;

					//This is for better jump near the start
					timeMod = MoreMath.Lerp(timeMod, desiredTimeMod, delta * 5);
					// For the first 0.2 s the clock runs at initialTimeMod (2.25 after Init).
					// After that, the delta*5 lerp eases it toward desiredTimeMod (0.9).
					if (airTime < 0.2f)
						timeMod = initialTimeMod;

					light.sprite.Size = Renderable.Size * 3;
					light.sprite.Origin = new Vector2(0.5f, 0.5f);
					light.sprite.Position = Renderable.Center;
					light.sprite.Z = Renderable.Z;
					light.dropOffFactor = 4f;

					// From here delta is scaled, while airTime and life above count unscaled
					// seconds.
					delta *= timeMod; //Apply time modifier

					// While shieldImpactTimer is positive, the flight clock stops and the shot
					// holds its position.
					if (shieldImpactTimer <= 0)
					{
						totalTime += delta;

						Vector2 grav = new Vector2(0, gravity);
						if (this is InverseShot)
						{
							grav *= -1f;
						}
						// Uses the closed form p = p0 + v0*t + g*t*t/2. For example, v0
						// (100,-100), t 1 and g 95 give an offset of (100,-52.5) from initPos.
						Position = (initVel * totalTime + grav * (totalTime * totalTime) * 0.5f) + initPos;
						// Velocity is the position change over the scaled step. It gives the
						// current heading used by the trail, ExplodeTest and the explosion.
						velocity = (Position - lastPos) / delta;
						lastPos = Position;
					}
					shieldImpactTimer -= delta;

					ExplodeTest();
					break;
				// Dying lasts one update and Dead sets Delete on the next, so the shot is flagged
				// for deletion two updates after exploding.
				case State.Dying:
					state = State.Dead;
					break;
				case State.Dead:
					Delete = true;
					break;
			}
			base.Update(delta);
		}

		public override void Shutdown()
		{
			LightManager.RemoveLight(light);
			if (trail != null)
			{
				trail.Stop();
				trail.Release();
				trail = null;
			}
			base.Shutdown();
		}

		public static void DoDamageToGameObjects(Vector2 position, float blastRadius, int owner, float damage)
		{
		    // Convenience overload that passes true for both flags.
		    DoDamageToGameObjects(position, blastRadius, owner, damage, true, true);
		}
		public static void DoDamageToGameObjects(Vector2 position, float blastRadius, int owner, float damage, bool friendlyFire, bool discrete)
		{
			// A non-positive radius does nothing, which also keeps the falloff below from dividing
			// by zero.
			if (blastRadius <= 0)
			{
				return;
			}

			Grass.Blast(position, blastRadius);
            
            List<GameObj> gos = new List<GameObj>(20);
            GOUpdater.GetGameObjsInRegion(position, blastRadius * 1, GameObjType.Any, ref gos);
            for (int i = 0; i < gos.Count; i++)
            {
                GameObj go = gos[i];
                // Enemy structures take distance-scaled damage. mod runs from 1 at the centre to 0
                // at the rim, is clamped to 0.25..1, and becomes 1 above 0.9. For radius 60 at
                // distance 30, mod is 0.5, so damage 50 deals 25. With discrete false the full
                // damage applies.
                if (go.IsType(CannonObjType.Structure) && (go as Structure).PlayerID != owner)
                {
                    float mod = (blastRadius - Vector2.Distance(position, go.Position)) / blastRadius;
                    mod = MoreMath.Clamp(mod, 0.25f, 1);

                    if (mod > 0.9f)
                    {
                        mod = 1;
                    }

                    if (discrete == false)
                    {
                        mod = 1f;
                    }

                    float actualDamage = damage * mod;

                    (go as Structure).TakeDamage(actualDamage, owner);
                    (go as Structure).EvaluateGroundStrength();
                }

                // Units and massive missiles not belonging to owner take full damage with no
                // falloff. Foliage in range is destroyed whatever its owner.
                if (go.IsType(CannonObjType.Unit))
                {
                    if ((go as Unit).owner != owner)
                        (go as Unit).TakeDamage(damage, owner);
                }

                if (go.IsType(CannonObjType.Foliage))
                {
                    (go as Foliage).Destroy();
                }
                
                if (go.IsType(CannonObjType.MassiveMissile) && (go as MassiveMissile).ownerID != owner)
                {
                    (go as MassiveMissile).TakeDamage(damage);
                }

                // Wreckage and treasure are pushed away from the blast at 100 units per second.
                // Bombs match the check but are not moved.
                if (go.IsType(CannonObjType.Wreckage) || go.IsType(CannonObjType.Treasure) || go.IsType(CannonObjType.Bomb))
                {
                    if (go.IsType(CannonObjType.Bomb) == false)
                    {
                        Vector2 dir = go.Position - position;
                        dir.Normalize();
                        dir *= 100;
                        (go as PhysicsObj).Velocity = dir;
                    }
                }
            }
		}

        public virtual void Explode()
        {
            // Once the win condition is met, shots still explode visually but deal no damage.
            if (PlayingState.winConditionMet)
            {
                damage = 0;
            }

            // exploded guards against a second explosion when several triggers fire during one
            // flight.
            if (!exploded)
            {
                exploded = true;
                var dir = velocity;
                dir.Normalize();
                // The explosion point sits a quarter of the sprite width ahead of the centre,
                // along the heading.
                Vector2 pos = Renderable.Center + dir * Renderable.Size.X * .25f;

                if (damageRadius == 0)
                {
                    damageRadius = blastRadius;
                }

                GEffect e = GEffect.LoadEffectFromFile(explodeName, Game1.content);
                e.Z = Terrain.BaseZ + 0.105f;
                e.Position = pos;
                e.Rotation = (float)Math.Atan2(-velocity.Y, -velocity.X);
                float scale = 1;
                // Effect scale is 1.5 per 60 units of damage radius, clamped to 0.55..10. Radius
                // 60 gives 1.5, radius 20 gives 0.5, which clamps to 0.55, and a zero radius keeps
                // 1.
                if (damageRadius > 0)
                {
                    scale = (damageRadius / 60) * 1.5f;
                }
                e.Scale = new Vector2(MoreMath.Clamp(scale, 0.55f, 10)) * explodeScaleMod;
                if (explodeSoundName != null)
                {
                    SoundMgr.PlaySound(explodeSoundName, 0.9f, Game1.RandMinMax(-0.5f, 0.5f), 0);
                }
                e.Show();
                e.Start();
                e.Release();
                // A direct structure hit (DoCollision) sets discreteDamage before calling Explode.
                DoDamageToGameObjects(pos,
                    damageRadius, owner, damage, false, discreteDamage);

                state = State.Dying;

                if (blastRadius > 0)
                {
                    // The outer terrain radius varies randomly between 1.5 and 2.5 blast radii.
                    // The impact sound plays when AddDestruction returns a positive value.
                    if (TerrainLandBlaster.AddDestruction(pos, blastRadius, blastRadius * 1.5f + blastRadius * (float)Game1.Rand.NextDouble(), owner) > 0)
                    {
                        SoundMgr.PlaySound("Sound/replaceImpact", 0.5f, Game1.RandMinMax(-0.25f, 0.1f), 0);

                    }
                    Grass.Blast(pos, blastRadius);

                    // Structures within 0.8 of the blast radius plus 0.8 of their own width
                    // re-check their ground support after the terrain changes.
                    List<GameObj> structs = GOUpdater.GetAllObjsByType(CannonObjType.Structure);

                    for (int s = 0; s < structs.Count; s++)
                    {
                        float stillWithin = blastRadius * 0.8f + structs[s].Size.X * 0.8f;
                        if (Vector2.DistanceSquared(structs[s].Position, pos) < stillWithin * stillWithin)
                        {
                            (structs[s] as Structure).EvaluateGroundStrength();
                        }
                    }
                }
            }
        }

		public override void OnFirstCollision(GameObj obj)
		{
            
		}

        public override void DoCollision(GameObj obj)
        {
            // For enemy structures, the hit box is the structure BBox shrunk by fractions of this
            // shot's size, tested against a circle half the shot width across.
            if (obj.IsType(CannonObjType.Structure) && (obj as Structure).PlayerID != Owner)
            {
                BoundingBox otherBBox = obj.BBox;
                Vector2 top = new Vector2(otherBBox.Min.X, otherBBox.Min.Y) + base.Renderable.Size * new Vector2(0.2f, 0.1f);
                Vector2 bottom = new Vector2(otherBBox.Max.X, otherBBox.Max.Y) - base.Renderable.Size * new Vector2(0.2f, 0.0f);
                DebugDraw.DrawBox(new BoundingBox(new Vector3(top, 0), new Vector3(bottom, 0)), Color.HotPink);
                float radius = base.Renderable.Size.X * 0.5f;
                // Rolling shots and MakeMountainShot do not trigger here, and a shot must still be
                // Firing to trigger.
                if (!IsType(CannonObjType.RollingShot) && !(this is MakeMountainShot) && MoreMath.IsBoxCircleColliding2D(top, bottom, Renderable.Center, radius) && ShotState == Shot.State.Firing)
                {
                    // A territory marker is destroyed by damage one more than its life, and the
                    // shot does not explode.
                    if (obj is TerritoryMarker)
                    {
                        (obj as Structure).TakeDamage((obj as Structure).Life + 1, owner);
                    }
                    else
                    {
                        discreteDamage = true;
                        Explode();
                    }
                }
            }
            base.DoCollision(obj);
	    }

		/// <summary>
		/// Called when a shot hits a shield.
		/// </summary>
		internal virtual void ImpactShield(bool forceDestroy, GameObj shield)
		{
			// Freezes the shot for 0.2 s of scaled time (see Update) and spawns five debris pieces
			// per current shotLevel.
			shieldImpactTimer = 0.2f;
			shieldImpacts++;
			Color color = new Color(40, 40, 100);
			if (owner == 1)
				color = new Color(100, 40, 40);

            for (int i = 0; i < shotLevel * 5; i++)
			{
				DebrisManager.AddDebris(Position, new Vector2(Game1.RandMinMax(-150, 150), Game1.RandMinMax(-150, 150)), (float)(Game1.RandMinMax(5, 10) + shotLevel * 3), color);
			}
			// Each shield hit costs one level. Once the level drops below zero, or when
			// forceDestroy is set, the shot is deleted without exploding, with zero damage and no
			// hit sound.
			shotLevel--;

			if (shotLevel >= 0)
			{
				RefreshForLevel();
			}
			if (shotLevel < 0 || forceDestroy)
			{
				Damage = 0;
				explodeSoundName = null;
				Delete = true;
			}

			// The absorb sound and shield effect play even when the shot is being deleted.
			SoundMgr.PlaySound("Sound/absorbshot", 1f, Game1.RandMinMax(0.25f, 0.2f), 0);

			GEffect e = GEffect.LoadEffectFromFile("Content/Effects/shieldexplode.txt", Game1.content);
			e.Z = Terrain.BaseZ + 0.105f;
			e.Position = Renderable.Center;
			e.Show();
			e.Start();
			e.Release();
			Vector2 attempt = Renderable.Center - shield.Renderable.Center;
			e.Rotation = (float)Math.Atan2(attempt.Y, attempt.X) + MoreMath.PI * 0.5f;
			e.Scale = new Vector2(1f);
		}

        /// <summary>
        /// Override this to forcibly change shot stats when upgrading (double damage, more shields, etc)
        /// </summary>
        protected virtual void RefreshForLevel()
        {
        }
    }

    /// <summary>
    /// Variant shown by a lavatop effect head that follows the hidden blob sprite. It sets blast
    /// radius 60, damage 50 and a 5 s life after the base Init.
    /// </summary>
    class LavaShot : Shot
    {
        GEffect head;
        public override bool IsType(int type)
        {
            if(type == CannonObjType.LavaShot)
                return true;
             return base.IsType(type);
        }
        public LavaShot()
        {
            renderable = new Sprite("Effects/graphics/blob");
            renderable.Z = 0.49f;
        }
        public override void Init()
        {
            base.Init();
            var sprite = renderable as Sprite;
            sprite.Scale = new Vector2(1);
            sprite.Color = new Color(255, 255, 255, 200);
            sprite.Show();
            // BBox is stored relative to the shot's position.
            BBox = MoreMath.Translate(sprite.BoundingBox, new Vector3(-Position, 0));

            blastRadius = 60;
            damage = 50;
            life = 5;
            head = GEffect.LoadEffectFromFile("Content/Effects/lavatop.txt", Game1.content);
            head.Show();
            head.Start();

            trailName = ("Content/Effects/lavatrail.txt");

            // The blob sprite is hidden; the head effect is the visible shot, while the sprite
            // still supplies size and centre.
            renderable.Hide();
        }

        public override void Update(float delta)
        {
            // Once the base Update has created the trail, its scale is enlarged every frame.
            if (trail != null)
            {
                trail.Scale = new Vector2(1.5f, 1.5f);
            }

            // The head turns to face the current heading.
            head.Rotation = (float)Math.Atan2(velocity.Y, velocity.X);
            head.Scale = new Vector2(1.25f, 1.25f);
            head.Z = renderable.Z + 0.1f;
            head.Position = renderable.Center;
            base.Update(delta);
        }

        public override void Shutdown()
        {
            // The head effect belongs to this shot, so it is stopped and released before the base
            // shutdown.
            head.Stop();
            head.Release();
            base.Shutdown();
        }
    }
}
