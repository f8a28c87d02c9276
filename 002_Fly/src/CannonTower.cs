/*
 * A player-owned tower that drives a separate Cannon object: it aims the cannon from mouse or
 * gamepad input, fires shots and draws two trails of sprites. While the tower is selected, Update
 * copies the cannon's predicted trajectory into a row of preview sprites. Each successful Fire
 * stores a longer trajectory into markers that fade in one by one and vanish from the first
 * terrain hit onward. Most methods use cannon without a null check, so RefreshCannon (reached
 * through SetPlayerID) must run before them. ChargeTime is the shared power value: firing, aiming,
 * preview and camera framing all read it.
 */
#region Using Statements

using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

#endregion

namespace Fly
{
    class CannonTower : Structure
    {
        #region Members
        /// <summary>
        /// Preview sprite count. The trajectory buffers and last-shot markers are twice this size
        /// (60), so the last-shot trail runs further than the 30 preview sprites.
        /// </summary>
        private static int shotPreviewCount = 30;
        private const InputDevice MouseInputDevice = InputDevice.Mouse;

        public static float InitialChargeTime = 0.5f;
        private Sprite[] shotPreviewSprites = new Sprite[shotPreviewCount];
        /// <summary>
        /// Scratch buffer that Fire, Update and GetCameraBBox all refill through GetShotPositions,
        /// so its contents only hold until the next call.
        /// </summary>
        private Vector2[] shotPositions = new Vector2[shotPreviewCount * 2];
        private Sprite[] lastShotPositions = new Sprite[shotPreviewCount * 2];
        /// <summary>
        /// Rotations that match shotPositions index for index.
        /// </summary>
        private float[] angles = new float[shotPreviewCount * 2];
        public Cannon cannon;
        protected float chargeTime = InitialChargeTime;
        private float timeSinceLastAdjust = 0.0f;
        /// <summary>
        /// Snap step for SnapToCommonAngles: angles round to multiples of PI/22.
        /// </summary>
        int angleDivisors = 22;
        private float lastAngle = 0.0f;
        private float lastCharge = 0.0f;
        /// <summary>
        /// Gamepad aiming speed factor in 0..1. It eases toward 1 while the stick is held and
        /// toward 0 when it is released. Select resets it.
        /// </summary>
        private float changeRate = 0.0f;

        private Vector2 marker;

        #endregion

        #region Properties

        public float ChargeTime
        {
            get { return chargeTime; }
            // The equality test runs on the unclamped value. Setting 1.5 while chargeTime is
            // already 1.0 still resets timeSinceLastAdjust, and the clamp then brings the value
            // back to 1.0.
            set
            {
                if (value != chargeTime)
                {
                    chargeTime = value;
                    timeSinceLastAdjust = 0.0f;

                    chargeTime = MoreMath.Clamp(chargeTime, 0.1f, 1.0f);
                }
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Answers true for the CannonTower type id and otherwise falls back to the base type
        /// checks.
        /// </summary>
        public override bool IsType(int type)
        {
            if (type == CannonObjType.CannonTower)
                return true;

            return base.IsType(type);
        }
        /// <summary>
        /// Only sprites are created here. The Cannon itself is built later by RefreshCannon.
        /// </summary>
        public CannonTower(Slot definitionSlot)
            : base(definitionSlot)
        {
            for (int i = 0; i < shotPreviewSprites.Length; ++i)
            {
                shotPreviewSprites[i] = new Sprite("whitepixel");
            }

            for (int i = 0; i < lastShotPositions.Length; ++i)
            {
                lastShotPositions[i] = new Sprite("Effects/graphics/blob");
                lastShotPositions[i].Color = new Color(190,190,190,255);
            }
        }

        /// <summary>
        /// Rebuilds the cannon with barrel textures for the owner: red for player 1, blue for any
        /// other id. Any previous cannon is flagged for deletion, and the new one is linked back to
        /// this tower and added to GOUpdater.
        /// </summary>
        public virtual void RefreshCannon()
        {
            string color = "blue";
            if(playerID == 1)
                color = "red";

            string baseTex = "Buildings/CannonTower/Upgrade0/barel";

            if (cannon != null)
                cannon.Delete = true;

            cannon = new Cannon(playerID, baseTex + "1_" + color, baseTex + "2_" + color, baseTex + "3_" + color);
            cannon.ownerStructure = this;
            GOUpdater.Add(cannon);
        }

        /// <summary>
        /// Rebuilding the cannon would lose its aim, so the old FireAngle is carried over. It
        /// defaults to -PI when no cannon exists yet.
        /// </summary>
        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);

            float angle = -MoreMath.PI;
            if (cannon != null)
                angle = cannon.FireAngle;
            RefreshCannon();
            cannon.FireAngle = angle;
        }

        /// <summary>
        /// Returns null and does nothing while the tower is not ready. A successful shot resets the
        /// cooldown, rumbles the owner's controller and refills the last-shot markers.
        /// </summary>
        public virtual Shot Fire()
        {
            Shot shot = null;
            if (IsReady)
            {
                lastAngle = cannon.FireAngle;
                lastCharge = ChargeTime;
                shot = cannon.Fire(ChargeTime, base.slot.key);

                // Uses the angle and charge captured before cannon.Fire, so the markers trace the
                // same arc as the shot just fired.
                cannon.GetShotPositions(ref shotPositions, ref angles, lastCharge, lastAngle, slot.key, 100);
                for (int i = 0; i < lastShotPositions.Length; ++i)
                {
                    lastShotPositions[i].Position = shotPositions[i];
                    lastShotPositions[i].Rotation = angles[i];
                }
                Game1.input.SetVibration(GetPlayer().InputDevice, 0.25f, 0.25f, 0.2f);
                currCoolDownTime = 0.0f;
            }

            return shot;
        }

        public void RotateCannon(float angle)
        {
            cannon.FireAngle += angle;
        }

        /// <summary>
        /// Takes the angle between the unit direction to p and (0,1), halves it, adds PI and hands
        /// the result to the two-argument overload. For a target straight along (0,1), the angle is
        /// 0 and the fire angle becomes PI.
        /// </summary>
        public void SetCannonAimTo(Vector2 p)
        {
            Vector2 helper = p - cannon.Position;
            helper.Normalize();
            Vector2 straight = new Vector2(0, 1);
            float desiredAngle = MoreMath.AngleBetweenNormalized(helper, straight);

            SetCannonAimTo(p, (desiredAngle) * .5f + MoreMath.PI);
        }

        internal override void TakeDamage(float actualDamage, int owner)
        {
            base.TakeDamage(actualDamage, owner);

            if (life <= 0.0f)
            {
                cannon.MakeDebris();
            }
        }

        /// <summary>
        /// Solves the range formula v² = g·x / sin(2θ) for the chosen angle, then sets ChargeTime =
        /// v / MaxPower, which the setter clamps to 0.1..1. For example, g·x/sin = 400 gives v =
        /// 20, and with MaxPower 40 that is a charge of 0.5. A non-positive result, such as from a
        /// negative sine, falls back to full charge.
        /// </summary>
        public void SetCannonAimTo(Vector2 p, float desiredAngle)
        {
            cannon.FireAngle = desiredAngle;
            float d = Vector2.Distance(cannon.Position, p);

            // Horizontal term: the distance minus the vertical offset. For a target level with the
            // cannon, this equals the distance.
            float x = d - (p.Y - cannon.Position.Y);

            float speed = -1;

            speed = (Shot.gravity * x) / ((float)Math.Sin(2 * cannon.FireAngle));

            if (speed > 0)
            {
                float unSquaredSpeed = (float)Math.Sqrt(speed);
                ChargeTime = unSquaredSpeed / cannon.MaxPower;
            }
            else
                ChargeTime = 1.0f;
        }

        /// <summary>
        /// Frames the camera around the tower and the aimed arc. It walks the trajectory to its end
        /// point, offsets the tower box by that point, scales the result by 1.75 in X and Y and
        /// combines it with the original box.
        /// </summary>
        internal override BoundingBox GetCameraBBox()
        {
            BoundingBox box = renderable.BoundingBox;

            Vector2 end = GetEndOfPreview();

            cannon.GetShotPositions(ref shotPositions, ref angles, ChargeTime, cannon.FireAngle, ActiveSlot.key, 100);
            for (int i = 0; i < shotPositions.Length; ++i)
            {
                end = shotPositions[i];
                // Stops at the first point inside terrain or below Y = 1024. If there is none, the
                // last sampled point is used.
                if (Terrain.PointHit(shotPositions[i]) || shotPositions[i].Y > 1024)
                    break;
            }

            BoundingBox otherBox = MoreMath.Add(box, new Vector3(end, 0));

            otherBox = MoreMath.Scale(otherBox, new Vector3(1.75f, 1.75f, 1));

            box = MoreMath.Add(otherBox, box);
            return box;
        }

        /// <summary>
        /// Starts the preview sprites transparent and stacked at the cannon, so Update can fan them
        /// out along the arc during the first half second of selection. The null check matters
        /// because Shutdown clears this array.
        /// </summary>
        public override void Select()
        {
            changeRate = 0;
            for (int i = 0; i < shotPreviewSprites.Length; ++i)
            {
                if (shotPreviewSprites[i] != null)
                {
                    shotPreviewSprites[i].Show();
                    shotPreviewSprites[i].Alpha = 0;
                    shotPreviewSprites[i].Position = cannon.Position;
                }
            }

            for (int i = 0; i < lastShotPositions.Length; ++i)
            {
                lastShotPositions[i].Show();
                lastShotPositions[i].Alpha = 0;
            }
            base.Select();
        }

        /// <summary>
        /// Zeroes the preview sizes, so that on the next selection Update's lerp grows them back
        /// from nothing.
        /// </summary>
        public override void Deselect()
        {
            for (int i = 0; i < shotPreviewSprites.Length; ++i)
            {
                shotPreviewSprites[i].Hide();
                shotPreviewSprites[i].Size = Vector2.Zero;
            }

            for (int i = 0; i < lastShotPositions.Length; ++i)
            {
                lastShotPositions[i].Hide();
            }
            base.Deselect();
        }

        /// <summary>
        /// Initial aim toward the other player: -PI/4 when the opponent's start position has a
        /// larger X, -3PI/4 otherwise. otherID is 1 for player 0 and 0 for every other id.
        /// </summary>
        public override void OnFirstUpdate()
        {
            marker = base.Position + new Vector2(50, 0);

            int otherID = 0;
            if (playerID == 0)
                otherID = 1;

            if ((WorldManager.world.getStartPosition(otherID) - WorldManager.world.getStartPosition(playerID)).X > 0)
                cannon.FireAngle = -MoreMath.PI * 0.25f;
            else
                cannon.FireAngle = -MoreMath.PI * 0.75f;

            ChargeTime = InitialChargeTime;
            base.OnFirstUpdate();
        }


        /// <summary>
        /// The mouse sets charge and angle directly from the cursor offset. The gamepad adjusts
        /// them gradually: the stick component along the barrel changes charge, and the component
        /// across it rotates the barrel.
        /// </summary>
        public override void ProcessInput()
        {

            // Frame time scaled by the tower's time modifier. It scales only the gamepad
            // adjustments.
            float modDelta = lastDelta * timeMod;

            base.ProcessInput();

            if (GetPlayer().InputDevice == MouseInputDevice)
            {
                Vector2 delta = Game1.input.GetMouseWorldPos() - Position;

                float len = delta.Length();

                // Charge grows with cursor distance, reaching full charge at 300 units when level
                // is 0. For example, 150 units gives 0.5. The setter then enforces the 0.1
                // minimum.
                float dirLen = MoreMath.Clamp((len / 300.0f) + level * 100, 0, 1);

                ChargeTime = dirLen;
                
                cannon.FireAngle = (float)Math.Atan2(delta.Y, delta.X);
            }
                
            else
            {
                Vector2 dir = Game1.input.GetLeftStickDir(GetPlayer().InputDevice);

                float len = dir.Length();

                Vector2 barrelDir = cannon.GetDirection();

                // The stick Y is flipped before the dot products against the barrel direction.
                dir.Y *= -1;

                if (len <= 0)
                    changeRate = MoreMath.Lerp(changeRate, 0, lastDelta);
                else
                    changeRate = MoreMath.Lerp(changeRate, 1, lastDelta);

                // Near full stick deflection the input is boosted by 1.1. Smaller deflections are
                // halved, which gives finer control.
                if (dir.Length() > .95f)
                    dir *= 1.1f;
                else
                    dir *= 0.5f;

                float cpt = Vector2.Dot(barrelDir, dir);

                Vector2 ortoBarrelDir = new Vector2(-barrelDir.Y, barrelDir.X);

                float proj = Vector2.Dot(ortoBarrelDir, dir);

                // Strong deflection also doubles the turn rate.
                if (dir.Length() > 0.9f)
                    proj *= 2;

                ChargeTime += cpt * modDelta * changeRate;
                cannon.FireAngle += proj * modDelta * changeRate;
            }
        }

        /// <summary>
        /// Rounds an angle to the nearest multiple of PI/angleDivisors.
        /// </summary>
        private float SnapToCommonAngles(float desiredAngle)
        {
            desiredAngle = MoreMath.ClosestMultiple(desiredAngle, MoreMath.PI / angleDivisors);
            return desiredAngle;
        }

        #region Methods
        #region Abstract Overrides
        /// <summary>
        /// A successful shot restarts timeSinceLastShot, which drives the fade-in of the last-shot
        /// markers.
        /// </summary>
        public override bool TryActivateActiveSlot()
        {
            bool worked = true;
            if (Fire() == null)
                worked = false;
            else
                timeSinceLastShot = 0.0f;

            return worked;
        }

        /// <summary>
        /// Returns the position of the last preview sprite whose point was visible in the latest
        /// Update. Before any selected Update, this is sprite 0.
        /// </summary>
        public Vector2 GetEndOfPreview()
        {
            return shotPreviewSprites[lastVisibleShotMarker].Position;
        }
        
        #endregion

        float timeSinceLastShot = 0.0f;
        int lastVisibleShotMarker = 0;
        float lastplayAngle = 0;
        public override void Update(float delta)
        {
            cannon.PulseTime = CoolDownTime;
            timeSinceLastAdjust += delta;
            timeSinceLastShot += delta;
            cannon.Visible = renderable.ShouldRender();
            cannon.Renderable.Color = renderable.Color;

            //Rebuild preview data
            if (selected && FullyBuilt && !IsUpgrading())
            {
                cannon.GetDirection();

                // Only the first 30 entries are read below, one per preview sprite.
                cannon.GetShotPositions(ref shotPositions, ref angles, ChargeTime, cannon.FireAngle, slot.key);


                for (int i = 0; i < shotPreviewSprites.Length; ++i)
                {
                    // Ends as the highest visible index in this pass. It keeps its old value if
                    // every point is hidden.
                    if (shotPositions[i] != cannon.HiddenPos)
                        lastVisibleShotMarker = i;
                    shotPreviewSprites[i].SetTexture("whitepixel", Game1.content);

                    // During the first 0.5 s of selection, sprites glide from their previous
                    // spots. After that they snap to the arc.
                    if (selectTime < 0.5f)
                        shotPreviewSprites[i].Position = Vector2.Lerp(shotPreviewSprites[i].Position, shotPositions[i], delta * 10);
                    else
                        shotPreviewSprites[i].Position = shotPositions[i];

                    shotPreviewSprites[i].Rotation = angles[i];
                    shotPreviewSprites[i].Origin = new Vector2(0.5f, 0.5f);

                    // When ready, the preview is drawn just above the terrain base and tinted
                    // white. During cooldown it is placed behind the tower and tinted red.
                    if (IsReady)
                        shotPreviewSprites[i].Z = Terrain.BaseZ + .2f;
                    else
                        shotPreviewSprites[i].Z = renderable.Z - 0.1f;

                    byte lastAlpha = shotPreviewSprites[i].Alpha;

                    if (IsReady)
                        shotPreviewSprites[i].Color = new Color(255, 255, 255);
                    else
                        shotPreviewSprites[i].Color = new Color(255, 100, 100);

                    // Target alpha rises along the arc: 20 at index 0, 40 at index 1, and the 200
                    // cap from index 9 onward.
                    byte desiredAlpha = (byte)MoreMath.Clamp(20 + (i * 20), 0, 200); ;
                    shotPreviewSprites[i].Alpha = (byte)MoreMath.Lerp(lastAlpha, desiredAlpha, delta * 5);

                    Vector2 size = new Vector2(7, 10);
                    // A sine wave over time and index adds up to ±5 to the 7×10 base size, so a
                    // pulse appears to run along the arc.
                    size += new Vector2((float)Math.Sin((selectTime * 10 - i) * 0.5f)) * 5.0f;
                    shotPreviewSprites[i].Size = Vector2.Lerp(shotPreviewSprites[i].Size, size, delta * 10);
                }

                // Plays the aim sound once the barrel has turned more than 0.15 rad since the last
                // play. The angle divided by 2PI is passed as the third sound argument.
                if (Math.Abs(cannon.FireAngle - lastplayAngle) > 0.15f)
                {
                    SoundMgr.PlaySound("Sound/cannonaim", .1f, cannon.FireAngle / (MoreMath.PI * 2), 0);
                    lastplayAngle = cannon.FireAngle;
                }


            }

            // Once any marker lies inside terrain, that marker and every later one get alpha 0.
            bool hasHitGround = false;

            for (int i = 0; i < lastShotPositions.Length; ++i)
            {
                lastShotPositions[i].Origin = new Vector2(0.5f, 0.5f);
                lastShotPositions[i].Z = renderable.Z - 0.2f;
                lastShotPositions[i].SetTexture("Effects/graphics/cursor_center");

                byte alpha = 0;

                if (Terrain.PointHit(lastShotPositions[i].Position))
                    hasHitGround = true;

                lastShotPositions[i].Color = Color.White;

                // The fade factor clamp(t·5.5 − i, 0, 1) reveals markers one after another, about
                // 0.18 s apart. It is multiplied by min(i·10, 150). For example, marker 4 at t = 1
                // s gets 1 × 40 = 40. Marker 0 always stays at alpha 0.
                if (!hasHitGround)
                    lastShotPositions[i].Alpha = (byte)(MoreMath.Clamp((timeSinceLastShot * 5.5f) - i, 0, 1f) * MoreMath.Clamp(alpha + (i * 10), 0, 150));
                else
                    lastShotPositions[i].Alpha = 0;

                lastShotPositions[i].Size = new Vector2(8);
            }

            // Ties the cannon's height to the tower sprite's height.
            cannon.heightOffGround = renderable.Size.Y* 1;

            // Strictly below zero. TakeDamage turns the cannon into debris at zero or below.
            if (life < 0)
            {
                cannon.Delete = true;
            }

            base.Update(delta);
        }

        /// <summary>
        /// Deletes the cannon, hides both trails and clears the preview array, which Select's null
        /// check then skips.
        /// </summary>
        public override void Shutdown()
        {
            cannon.Delete = true;

            for (int i = 0; i < lastShotPositions.Length; ++i)
            {
                lastShotPositions[i].Hide();
            }

            for (int i = 0; i < shotPreviewSprites.Length; ++i)
            {
                shotPreviewSprites[i].Hide();
                shotPreviewSprites[i] = null;
            }
            base.Shutdown();
        }
        #endregion
        #endregion
    }

}
