/*
 * A building that aims a shield in a player-steered direction and raises it on demand. SetPlayerID
 * picks base and dish textures from level and owner and creates the Shield on its first call. It
 * must therefore run before Update or TryActivateActiveSlot, which both use the shield.
 * ProcessInput turns shieldDir toward the left stick, faster the further the stick points from the
 * current aim, and TryActivateActiveSlot hands that aim to the shield and restarts it. Update
 * places the dish, glow effect, shield and aim arrow each frame and ties the loop sound's volume
 * and pitch to the shield's state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class ShieldTower : Structure
    {
        SoundMgr.SoundInstance shieldSnd;
        /// <summary>
        /// Unit aim vector; OnFirstUpdate sets it to normalized (1,-1) for player 0 and (-1,-1) for
        /// player 1.
        /// </summary>
        public Vector2 shieldDir = new Vector2(0, -1);
        /// <summary>
        /// Stick magnitude from the last ProcessInput, -1 before any input.
        /// </summary>
        float lastLen = -1;

        public Sprite dirIndicator;
        Sprite rod;
        Sprite dish;
        /// <summary>
        /// Additive copy of the dish, shown only while the shield is up.
        /// </summary>
        Sprite dishHighlight;

        public Shield shield;
        GEffect effect;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.ShieldTower)
            {
                return true;
            }
            return base.IsType(type);
        }

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            if (level == 0)
            {
                // Player 1 gets the plain base texture and any other player the blue one; the dish
                // texture depends only on level, 0 to 2.
                if (p == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/ShieldTower/Upgrade0/shield_01_base");
                    dish.SetTexture("Buildings/ShieldTower/Upgrade0/shield_01_dish");
                }
                else
                {
                    (renderable as Sprite).SetTexture("Buildings/ShieldTower/Upgrade0/shield_01_base_blue");
                    dish.SetTexture("Buildings/ShieldTower/Upgrade0/shield_01_dish");
                }
            }
            if (level == 1)
            {
                if (p == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/ShieldTower/Upgrade1/shield_02_base");
                    dish.SetTexture("Buildings/ShieldTower/Upgrade1/shield_02_dish");
                }
                else
                {
                    (renderable as Sprite).SetTexture("Buildings/ShieldTower/Upgrade1/shield_02_base_blue");
                    dish.SetTexture("Buildings/ShieldTower/Upgrade1/shield_02_dish");
                }
            }
            if (level == 2)
            {
                if (p == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/ShieldTower/Upgrade2/shield_03_base");
                    dish.SetTexture("Buildings/ShieldTower/Upgrade2/shield_03_dish");
                }
                else
                {
                    (renderable as Sprite).SetTexture("Buildings/ShieldTower/Upgrade2/shield_03_base_blue");
                    dish.SetTexture("Buildings/ShieldTower/Upgrade2/shield_03_dish");
                }
            }
            

            // The shield is created and added to GOUpdater only once; later calls refresh its
            // spread and owner.
            if (shield == null)
            {
                shield = new Shield(p);
                GOUpdater.Add(shield);
            }
            shield.UpdateAngleSpread(level);
            shield.SetPlayerID(playerID);
            // Copies after the dish texture changes so the highlight matches it.
            dishHighlight.CopyFrom(dish);
        }

        public ShieldTower(Slot defSlot): base(defSlot)
        {
            renderable = new Sprite();
            // The slot passed in is replaced by the owner's slot named Shield.
            slot = PlayerMap[playerID].FindSlotByName("Shield");

            float scale = 0.65f;
            float sizeScale = 1 / scale;

            renderable.Scale = new Vector2(1);
            (renderable as Sprite).SetTexture("Buildings/ShieldTower/Upgrade0/shield_01_base");
            (renderable as Sprite).Show();
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.95f);

            // Box covers 70% of the sprite's width and 85% of its height.
            BoundingBox b = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.7f, 0.85f, 1));

            BBox = b;

            shieldSnd = SoundMgr.GetInstance("Sound/shieldLoop");
            // The loop starts silent; Update raises its volume while the shield is up.
            shieldSnd.Volume = 0.0f;

            dirIndicator = new Sprite("arrowdir");
            dirIndicator.Alpha = 0;
            dirIndicator.Origin = new Vector2(0.5f, 1);
            dirIndicator.Z = Terrain.BaseZ + 0.01f;

            effect = GEffect.LoadEffectFromFile("Content/Effects/shieldgemeffect.txt", Game1.content);

            dishHighlight = new Sprite();
            dishHighlight.Show();

            dish = new Sprite();
            dish.Show();
        }

        public override void OnFirstUpdate()
        {
            if (playerID == 0)
            {
                shieldDir = new Vector2(1, -1f);
            }
            if (playerID == 1)
            {
                shieldDir = new Vector2(-1, -1f);
            }
            shieldDir.Normalize();
            base.OnFirstUpdate();
        }

        public float GetRange()
        {
            return 200;
        }

        public override bool TryActivateActiveSlot()
        {
            if (IsReady)
            {
                GEffect e = GEffect.LoadEffectFromFile("Content/Effects/shieldcreate.txt", Game1.content);
                e.Show();
                e.Start();
                e.Z = renderable.Z + 0.01f;
                e.Scale = new Vector2(1.5f);
                e.Release();
                e.Position = shield.Position;

                e.Rotation = (float)Math.Atan2(shieldDir.Y, shieldDir.X);
                
                SoundMgr.PlaySound("Sound/makeShield", 0.5f, 0f, 0f);
                shield.shieldDir = shieldDir;
                shield.Restart();
                currCoolDownTime = 0;

                return base.TryActivateActiveSlot();
            }
            return false;
        }

        public override void ProcessInput()
        {
            Vector2 dir = Vector2.Zero;
            dir = Game1.input.GetLeftStickDir(PlayerMap[playerID].InputDevice);
            // Stick Y is flipped to the screen convention used by shieldDir, where up is negative.
            dir.Y = dir.Y * -1;

            // rotateScale is 1 minus the dot of stick and aim, doubled above 1; with a full stick
            // the turn rate 2*rotateScale+1 is 1 along the aim, 3 at right angles and 9 straight
            // back.
            float rotateScale = Vector2.Dot(dir, shieldDir) + 1;
            rotateScale = 2 - rotateScale;
            if (rotateScale > 1)
            {
                rotateScale *= 2;
            }
            // ProcessInput gets no delta, so the last frame's lastDelta scales the turn.
            shieldDir += dir * lastDelta * (rotateScale * 2 + 1);
            shieldDir.Normalize();
            lastLen = dir.Length();
            base.ProcessInput();
        }

        public override void Update(float delta)
        {
            // The shield, dish and arrow all anchor at Position offset by -0.85 sprite heights
            // along buildingNormal.
            Vector2 shieldPos = Position + buildingNormal * (renderable.Size.Y * -0.85f);
            float shieldRange = GetRange();

            float shieldRot = (float)Math.Atan2(shieldDir.Y, shieldDir.X) + MoreMath.PI * 0.5f;

            dish.Visible = renderable.ShouldRender();
            dish.Origin = new Vector2(0.1f, 0.5f);
            dish.Z = renderable.Z + 0.0001f;
            dish.Position = shieldPos;
            // Removes the quarter turn added to shieldRot, so the dish lies along the aim angle.
            dish.Rotation = shieldRot - MoreMath.PI * 0.5f;


            effect.Show();
            effect.Z = dish.Z + 0.001f;
            effect.Scale = new Vector2(2f);
            effect.Rotation = dish.Rotation;
            if (playerID == 0)
            {
                effect.Color = new Color(100, 100, 255, 200);
            }
            else
            {
                effect.Color = new Color(255, 100, 100, 200);
            }
            effect.Position = dish.Position + (shieldDir * 15);

            shieldSnd.Play();

            dishHighlight.Position = dish.Position;
            dishHighlight.Z = dish.Z + 0.0001f;
            dishHighlight.BlendMode = BlendMode.Additive;
            dishHighlight.Rotation = dish.Rotation;
            dishHighlight.DrawIterations = 1;
            dishHighlight.Origin = new Vector2(0.1f, 0.5f);
            dishHighlight.SetTexture(dish.TextureName);
            dishHighlight.Size = dish.Size;

            if (shield.LifePercent() > 0 && shield.IsActive())
            {
                // Volume is 0.2 plus 0.15 times LifePercent; pitch drops 0.025 per absorbed hit,
                // reaching the -1 floor at 40 hits.
                shieldSnd.Volume = MoreMath.Clamp(shield.LifePercent() * 0.15f + 0.2f, 0, 1);
                shieldSnd.Pitch = MoreMath.Clamp(0 - shield.hitsAbsorbed * 0.025f, -1f, 1f);
                effect.Start();
                dish.Scale = Vector2.Lerp(dish.Scale, new Vector2(1.1f), delta * 10);
                dishHighlight.Alpha = 200;
            }
            else
            {
                effect.Stop();
                // With the shield down, pitch eases toward -1 and volume toward 0 instead of
                // cutting off.
                shieldSnd.Pitch = MoreMath.Clamp(MoreMath.Lerp(shieldSnd.Pitch, -1f, delta *2), -1, 1);
                shieldSnd.Volume = MoreMath.Lerp(shieldSnd.Volume, 0, delta * 1.5f);
                dish.Scale = Vector2.Lerp(dish.Scale, new Vector2(0.9f), delta * 10);
                dishHighlight.Alpha = 0;
            }

            // Active time only accrues while the shield is up and the tower ready.
            if (shield.IsActive() && IsReady)
            {
                activeTime += delta;
            }

            shield.Position = shieldPos;

            float lineRot = (float)Math.Atan2(shieldDir.Y, shieldDir.X);
            float visRange = shield.radius * shield.angleSpread;

            // The arrow is turned a quarter turn, so its X scale spans the shield's arc length
            // (radius times angleSpread) over texture height and its Y scale the radius over
            // texture width.
            dirIndicator.Scale = new Vector2(visRange / dirIndicator.textureHeight, (shield.radius) / dirIndicator.textureWidth);
            dirIndicator.Visible = renderable.ShouldRender();
            dirIndicator.Rotation = lineRot + MoreMath.PI * 0.5f;
            dirIndicator.Position = shieldPos + shieldDir;

            // The new Color carries full alpha, so the fading alpha is saved and put back.
            Byte oldAlpha = dirIndicator.Alpha;
            if (IsReady)
            {
                dirIndicator.Color = new Color(255, 255, 255);
            }
            else
            {
                dirIndicator.Color = new Color(255, 100, 100);
            }
            dirIndicator.Alpha = oldAlpha;

            // When selected the arrow eases to alpha 50 with the shield up and 100 with it down;
            // otherwise it fades to 0.
            if (selected)
            {
                if (shield.IsActive())
                {
                    dirIndicator.Alpha = (Byte)MoreMath.Lerp(dirIndicator.Alpha, 50, lastDelta * 20);
                }
                else
                {
                    dirIndicator.Alpha = (Byte)MoreMath.Lerp(dirIndicator.Alpha, 100, lastDelta * 20);
                }
            }
            else
            {
                dirIndicator.Alpha = (Byte)MoreMath.Lerp(dirIndicator.Alpha, 0, delta * 15);
            }

            base.Update(delta);
        }

        protected override void UpgradeStructureInternal()
        {
            shield.UpdateAngleSpread(level);
            base.UpgradeStructureInternal();
        }


        internal override void TakeDamage(float actualDamage, int owner)
        {
            base.TakeDamage(actualDamage, owner);
            // A destroyed tower throws its dish as debris, upward with a random sideways push
            // between -50 and 50.
            if (life <= 0)
            {
                DebrisManager.AddDebris(dish.Position, new Vector2(Game1.RandMinMax(-50, 50), -100), dish.Size, Color.White, dish.Z, dish.TextureName);
            }
        }

        /// <summary>
        /// Releases the sound instance and effect and flags the shield, which lives in GOUpdater on
        /// its own.
        /// </summary>
        public override void Shutdown()
        {
            dishHighlight.Hide();
            shieldSnd.Stop();
            shieldSnd.Dispose();
            shieldSnd = null;
            dish.Hide();
            if (effect != null)
            {
                effect.Dispose();
            }
            dirIndicator.Hide();
            shield.Delete = true;
            base.Shutdown();
        }
    }
}
