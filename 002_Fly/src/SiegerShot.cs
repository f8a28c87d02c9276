/*
 * A projectile that does no damage of its own. On Explode it spawns a Sieger at the impact point
 * for its owner, aimed along fireDirection. RefreshForLevel picks the texture by owner and the
 * scale by shot level. Init runs base.Init first, then applies these settings.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	class SiegerShot : Shot
	{

        public override bool IsType(int type)
        {
            return type == CannonObjType.SiegerShot || base.IsType(type);
        }

        public Vector2 fireDirection;

        public SiegerShot()
            : base()
        {
            renderable = new Sprite();
        }

        protected override void RefreshForLevel()
        {
            string org = "Projectiles/sappershot_";
            string ter = "blue";
            if (owner == 1)
            {
                ter = "red";
            }
            (renderable as Sprite).SetTexture(org + ter);
            renderable.Z = Terrain.BaseZ - 0.1f;
            renderable.Scale = new Vector2(0.9f);
            renderable.Show();
            // Translating by minus the position makes BBox relative to the shot's own origin.
            BBox = MoreMath.Translate(renderable.BoundingBox, new Vector3(-renderable.Position, 0));
            this.blastRadius = 0f;
            this.explodeName = "Content/Effects/buildprogress.txt";

			if (shotLevel == 1)
			{
                this.Renderable.Scale = new Vector2(1f);
			}

			if (shotLevel == 2)
			{
				this.Renderable.Scale = new Vector2(1.15f);
			}
			
            Damage = 0;  // Damage is done by the explosions directly
			
            base.RefreshForLevel();
        }


		public override void Init()
		{
			base.Init();
            RefreshForLevel();
		}

		public override void Update(float delta)
		{
			if (trail != null)
			{
				// The trail grows by 0.33 per shot level, so level 2 gives about 1.66. Its emit
				// rate follows the distance moved this frame divided by 8.
				trail.Scale = new Vector2(1 + this.shotLevel * 0.33f);
                float emitRateMod = velocity.Length() * delta * 0.125f;
                trail.GetSystem(0).emitRateMod = emitRateMod;
			}

            renderable.Color = Color.White;
			base.Update(delta);

            // Atan2 of the velocity turns the sprite to face its flight direction.
            renderable.Rotation = (float)System.Math.Atan2((double)(velocity.Y), (double)(velocity.X));


		}

		public override void Shutdown()
		{
			base.Shutdown();
		}

        public override void Explode()
        {
            // Index 0 gives the new unit a target radius of 15. The unit is only registered when
            // the owner exists in PlayerMap.
            BaseUnit en = new Sieger(this.owner, 0, this.shotLevel);

            if (Structure.PlayerMap.ContainsKey(this.owner) )
            {
                en.DefinitionSlot = Structure.PlayerMap[this.owner].FindSlotByName("Demolisher");
                en.Position = this.Position;

                // Nonzero horizontal directions smaller than 0.25 are pushed out to ±0.25, so the
                // far target 10000 units away always has some sideways reach. An X of exactly 0 is
                // left unchanged.
                if (this.fireDirection.X > 0 &&    this.fireDirection.X < 0.25f)
                {
                    fireDirection.X = 0.25f;
                }
                if (this.fireDirection.X < 0 && this.fireDirection.X > -0.25f)
                {
                    fireDirection.X = -0.25f;
                }
                (en as Sieger).TargetPosition = this.Position + this.fireDirection * 10000;
                GOUpdater.Add(en);
                en.Level = shotLevel;
            }

            base.Explode();
        }



	}
}
