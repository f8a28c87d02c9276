/*
 * A wheeled ground unit that carries a lit fuse. The constructor picks body and wheel textures by
 * level and by owner, and starts a looped fuse sound. Each Update rebuilds the layout around the
 * jittered body: the wheels roll with speed and direction, the fuse effect sits on the upper
 * corner, and an additive highlight pulses on top. The unit explodes when its path gets too steep
 * or when it comes near an enemy structure. The blast deals damage, carves terrain and marks the
 * unit for deletion. Shutdown hides the child sprites and releases the fuse effect and sound.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fly
{
	class Sieger : Unit
	{
        public override bool IsType(int type)
        {
            return type == CannonObjType.Sieger || base.IsType(type);
        }

		/// <summary>
		/// Filled in the constructor only when level is 0, 1 or 2.
		/// </summary>
		Sprite[] wheels = new Sprite[2];
		Sprite highlight = new Sprite();
		GEffect fuse;

        float waitToExplodeTimer = 0.6f;


		protected string explodeName = "Content/Effects/shotexplode.txt";
		protected string explodeSoundName = "Sound/shothit";

        public Sieger(int o, int index, int level)
            : base(o)
        {
            renderable = new Sprite();
            Sprite s = (renderable as Sprite);
            // An owner of 0 selects the blue body and any other owner selects red. Body scale
            // shrinks from 0.95 to 0.85 as the level rises.
            if (level == 0)
            {
                if (o == 0)
                    s.SetTexture("Units/Sapper/Upgrade0/body_blue");
                else
                    s.SetTexture("Units/Sapper/Upgrade0/body_red");

                for (int i = 0; i < 2; i++)
                    wheels[i] = new Sprite("Units/Sapper/Upgrade0/wheel");

                renderable.Scale = new Vector2(0.95f);
            }
            if (level == 1)
            {
                if (o == 0)
                    s.SetTexture("Units/Sapper/Upgrade1/body_blue");
                else
                    s.SetTexture("Units/Sapper/Upgrade1/body_red");

                for (int i = 0; i < 2; i++)
                    wheels[i] = new Sprite("Units/Sapper/Upgrade1/wheel");

                renderable.Scale = new Vector2(.9f);
            }
            if (level == 2)
            {
                if (o == 0)
                    s.SetTexture("Units/Sapper/Upgrade2/body_blue");
                else
                    s.SetTexture("Units/Sapper/Upgrade2/body_red");

                for (int i = 0; i < 2; i++)
                    wheels[i] = new Sprite("Units/Sapper/Upgrade2/wheel");

                renderable.Scale = new Vector2(.85f);
            }
            
            for (int i = 0; i < 2; i++)
                wheels[i].Show();

            // The highlight copies the body sprite. Update repositions it and pulses its alpha
            // with additive blending.
            highlight = new Sprite(renderable as Sprite);
            highlight.Show();
            fuse = GEffect.LoadEffectFromFile("Content/Effects/shotsmallbonus.txt", Game1.content);

            desiredTargetDist = 5;
            // The collision box is the body's bounding box scaled to 70 percent in X and Y, with Z
            // left unchanged.
            BBox = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.7f, 0.7f, 1));
            slowSlope = 0.785375f;
            maxSlope = 1.57075f;
            ThrowRopes = false;

            this.fuseSnd = SoundMgr.GetInstance("Sound/fuse");
            this.fuseSnd.IsLooped = true;
            fuseSnd.Play();
            // index % 4 spreads units over radii of 15, 35, 55 or 75. For example, index 6 gives 6
            // % 4 = 2, so 15 + 40 = 55.
            targetRadius = 15 + index % 4 * 20;
            bridgeSpeedMod = 1.7f;
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
        }

        float targetRadius;
        GameObj tempTarget;


        float explodeTimer;
        Vector2 oldPos;
        SoundMgr.SoundInstance fuseSnd;

        float totalTime;
        float blastTimer;

		public override void Update(float delta)
		{
		    totalTime += delta;

            DebugDraw.DrawCircle(this.Position, 80, Color.White);
            DebugDraw.DrawBox(BBox, Color.Red);

            (renderable as Sprite).Origin = new Vector2(0.5f, 0.5f);
			
			
			this.target = null;
			
			
			// While the unit is Dying, every Update hides the body and wheels and throws another
			// gray debris piece for each. The horizontal velocity is random in -30..30 and the
			// vertical in 0..60.
			if (unitState == UnitState.Dying)
			{
				renderable.Hide();

				Color c = Color.Gray;
				float velMin = -30, velMax = 30, minY = 0, maxY = 60;

				DebrisManager.AddDebris(renderable.Position, new Vector2(Game1.RandMinMax(velMin, velMax), Game1.RandMinMax(minY, maxY)), renderable.Size, c, renderable.Z, (renderable as Sprite).TextureName);

				for (int i = 0; i < wheels.Length; i++)
				{
					wheels[i].Hide();
					DebrisManager.AddDebris(wheels[i].Position, new Vector2(Game1.RandMinMax(velMin, velMax), Game1.RandMinMax(minY, maxY)), wheels[i].Size, c, wheels[i].Z, wheels[i].TextureName);
				}
			}
				

			base.Update(delta);
			// Z is forced after base.Update so the body always sits just above the terrain base
			// layer.
			renderable.Z = Terrain.BaseZ + 0.01f;
            fuse.Show();
            fuse.Start();
            // The fuse volume eases toward 0.7 + 0.05 per level, closing a delta*10 share of the
            // gap each frame. At level 2 the target is 0.8.
            fuseSnd.Volume = MoreMath.Lerp(fuseSnd.Volume, 0.7f + level * 0.05f, delta * 10);
            

            if (groundTime > 0)
            {
                // frameNum counts tenths of a second, so dust spawns only during even tenths while
                // grounded. For example, totalTime 0.35 gives frame 3, which is odd, so no dust
                // that frame.
                int frameNum = (int)(this.totalTime * 10);
                if ( frameNum % 2 == 0 )
                {
                    // Dust starts a quarter of the body's height below its center. It is kicked
                    // opposite the travel direction and slightly upward, with a random multiplier
                    // of 1.75 to 5.
                    Vector2 pos2 = this.renderable.Center + this.renderable.Size * new Vector2(0,0.25f);
                    DebrisManager.AddDebris(pos2, new Vector2( this.toTarget.X * -1 * 30, -20) * Game1.RandMinMax(  1.75f, 5f), Game1.RandMinMax(2, 10), new Color(50, 50, 50, 255));
                }
            }

			// When the sprite is flipped the fuse sits 0.4 of the width right of center, otherwise
			// 0.4 left. In both cases it is half the height up.
			if ((renderable as Sprite).SpriteEffects == SpriteEffects.FlipHorizontally)
            {
                fuse.Position = renderable.Center + new Vector2(0.4f, -0.5f) * renderable.Size;
            }
            else
            {
                fuse.Position = renderable.Center + new Vector2(-0.4f, -0.5f) * renderable.Size;
            }

            fuse.Z = renderable.Z - 0.0001f;
            fuse.Scale = new Vector2(0.7f);


			for (int i = 0; i < wheels.Length; i++)
			{
                // With toTarget.X > 0 the wheels sit at -0.125 and 0.275 of the width. Otherwise
                // they sit at -0.25 and 0.15, mirroring the layout for travel direction.
                if (this.toTarget.X > 0)
                    wheels[i].Position = renderable.Center + renderable.Size * new Vector2(-0.125f + i * 0.4f, 0.3f);
                else
				    wheels[i].Position = renderable.Center + renderable.Size * new Vector2(-0.25f + i * 0.4f, 0.3f);

				wheels[i].Origin = (renderable as Sprite).Origin;
				wheels[i].Z = renderable.Z + 0.00001f;
				wheels[i].Scale = renderable.Scale;
				DebugDraw.DrawLine(renderable.Center + renderable.Size * new Vector2(0, 0.5f), renderable.Center + renderable.Size * new Vector2(0, 0.5f) + normal * 50, Color.Red);

				// Rotation per frame is speed*delta*4. It is negated when moving left so the
				// wheels roll the way the unit travels.
				float change = speed * delta * 4;
				if (toTarget.X < 0)
					change *= -1;
				wheels[i].Rotation += change;
			}

            // The drawn body jitters by up to ±(level+1) in each axis around the logical Position.
            // Level 2 shakes by ±3.
            renderable.Position = this.Position + new Vector2(Game1.RandMinMax(-1, 1) * (level + 1), Game1.RandMinMax(-1, 1) * (level + 1));
            highlight.Z = renderable.Z + 0.00001f;
            highlight.Position = renderable.Position;
            // sin*120+120 makes the highlight alpha swing between 0 and 240, driven by totalTime
            // at 15 radians per second.
            highlight.Alpha = (byte)((Math.Sin(totalTime * 15) * 120) + 120);
            highlight.DrawIterations = 2;
            highlight.BlendMode = BlendMode.Additive;
            highlight.SpriteEffects = (renderable as Sprite).SpriteEffects;
		}

        /// <summary>
        /// Returns attack × 3.75, which is 1.25 × 3.
        /// </summary>
        float GetMaxBonusDamage()
        {
            return attack * 1.25f * 3f;
        }

		/// <summary>
		/// The looped fuse sound started in the constructor is stopped and disposed here, along
		/// with the fuse effect.
		/// </summary>
		public override void Shutdown()
		{
			for (int i = 0; i < wheels.Length; i++)
				wheels[i].Hide();
			highlight.Hide();
            fuse.Hide();
            fuse.Stop();
            fuse.Release();
            fuseSnd.Stop();
            fuseSnd.Dispose();
			base.Shutdown();
		}


		/// <summary>
		/// Speed is zeroed first, then the unit detonates where it stands.
		/// </summary>
		public override void OnPathTooSteep()
		{
			speedMod = 0;
			Explode();
		}

		/// <summary>
		/// The blast radius is fixed at 30, so the effect scale is 30/40*1.5 = 1.125. Damage uses
		/// the definition slot's attack for the current level, centered on the drawn body. Terrain
		/// takes one hit of radius 30 with a black radius of 45 + 0..30. It then takes level+1 more
		/// hits of radius 27, offset half a body width toward the target and slightly upward.
		/// </summary>
		private void Explode()
		{
            GEffect explosionEffect = GEffect.LoadEffectFromFile("Content/Effects/shotexplode2.txt", Game1.content);
			float blast = 30;
            explosionEffect.Z = Terrain.BaseZ + 0.105f;
			explosionEffect.Position = this.Position;
			explosionEffect.Show();
			explosionEffect.Start();
            explosionEffect.Release();


			float scaleMod = 1;

			if (blast > 0)
			{
				scaleMod = (blast / 40) * 1.5f;
			}


			explosionEffect.Scale = new Vector2(scaleMod, scaleMod);
			SoundMgr.PlaySound("Sound/shothit", 0.9f, Game1.RandMinMax(-0.5f, 0.5f), 0.0f);


            SoundMgr.PlaySound("Sound/replaceImpact", 0.2f, Game1.RandMinMax(-1f, -0.25f), 0);

            Vector2 pos = base.Renderable.Center;
            

            Shot.DoDamageToGameObjects(pos, blast, this.owner, this.DefinitionSlot.GetAttack(this.level), false, true);


			Delete = true;

			if (blast > 0)
			{
				TerrainLandBlaster.AddDestruction(pos, blast, blast * 1.5f + blast * (float)Game1.Rand.NextDouble(), owner);

				Vector2 ofs = this.toTarget;
				ofs.Y = -0.25f;

				for (int i = 0; i < level + 1; i++)
				{

					TerrainLandBlaster.AddDestruction(pos + ofs * this.renderable.Size.X * 0.5f, blast * 0.9f, blast * 1.5f + blast * (float)Game1.Rand.NextDouble(), owner);
				}
			}

            Delete = true;



		}

		/// <summary>
		/// Collision reactions apply only while the unit is Alive, but base handling always runs.
		/// </summary>
		public override void DoCollision(GameObj obj)
		{
            if (this.unitState == UnitState.Alive)
            {
                if (obj.IsType(CannonObjType.Structure))
                {
                    Structure s = obj as Structure;
                    // Structures with no player, or owned by this unit's owner, are ignored.
                    if (s.GetPlayer() != null && s.GetPlayer().ID != this.owner)
                    {
                        DebugDraw.DrawLine(obj.Position, this.Center, Color.White);
                        // The distance is measured from the structure's position to a point 0.45
                        // of the body height below center. Under 50 triggers the explosion.
                        float dist = Vector2.Distance(obj.Position, this.renderable.Center + this.renderable.Size * new Vector2(0, 0.45f));
                        if (dist < 20 + 30)
                        {
                            this.Explode();
                        }
                    }
                }

                // An enemy shot that touches the unit is detonated, while the unit itself stays
                // intact.
                if (obj.IsType(CannonObjType.Shot))
                {
                    Shot s = obj as Shot;
                    if (s.Owner != this.owner)
                    {
                        s.Explode();
                    }
                }
            }
			
			base.DoCollision(obj);
		}
	}
}
