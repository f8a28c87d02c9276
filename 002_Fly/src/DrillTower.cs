/*
 * Builds a tower whose look is a base sprite with a separate gear sprite and shot sprite layered
 * over it. Textures are chosen by owner (0 blue, 1 red) and by upgrade level 0–2. Each Update
 * places the gear beside the base's centre, mirrored when the base is flipped, and turns the gear
 * and shot to the cannon's fire angle. It then hides the cannon's own visual, moves the cannon
 * onto the gear, and sets its max power by level. Activating the slot fires a MakeMountainShot
 * charge and resets the cooldown.
 */
using System;
using Microsoft.Xna.Framework;


namespace Fly
{
    class DrillTower : AttackTower
    {
        float lastLen = -1f;
        Sprite gear = new Sprite();
        Sprite shot = new Sprite();
        public Vector2 mountainDir = new Vector2(0f, -1f);

        public DrillTower(Slot defSlot)
            : base(defSlot)
        {
            // The constructor loads a shot texture as the base image. SetPlayerID later swaps in
            // the base texture that matches the owner and level.
            renderable = new Sprite("Buildings/MountainMover/Upgrade0/shot_blue");

            // BBox is taken from the texture loaded here and is not recomputed when SetPlayerID
            // changes the texture.
            BBox = renderable.BoundingBox;
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);
            renderable.Show();
        }

        public override void Init()
        {
            currCoolDownTime = 0f;
            base.Init();
        }

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            
            // base.SetPlayerID has to run first so that GetPlayer returns the new owner. The slot
            // is then looked up on that player by the name "Drill Shot".
            slot = this.GetPlayer().FindSlotByName("Drill Shot");

            // Owner IDs other than 0 and 1, and levels outside 0–2, leave the base and shot
            // textures as they were.
            if (p == 0)
            {
                if (level == 0)
                {
                    shot.SetTexture("Buildings/MountainMover/Upgrade0/shot_blue");
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade0/base_blue");
                }
                if (level == 1)
                {
                    shot.SetTexture("Buildings/MountainMover/Upgrade1/shot_blue");
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade1/base_blue");
                }
                if (level == 2)
                {
                    shot.SetTexture("Buildings/MountainMover/Upgrade2/shot_blue");
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade2/base_blue");
                }
                
            }
            if (p == 1)
            {
                if (level == 0)
                {
                    shot.SetTexture("Buildings/MountainMover/Upgrade0/shot_red");
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade0/base_red");
                }
                if (level == 1)
                {
                    shot.SetTexture("Buildings/MountainMover/Upgrade1/shot_red");
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade1/base_red");
                }
                if (level == 2)
                {
                    shot.SetTexture("Buildings/MountainMover/Upgrade2/shot_red");
                    (renderable as Sprite).SetTexture("Buildings/MountainMover/Upgrade2/base_red");
                }

            }

            // The gear texture depends only on level and is the same for both owners.
            if (level == 0)
            {
                gear.SetTexture("Buildings/MountainMover/Upgrade0/gear");
            }
            if (level == 1)
            {
                gear.SetTexture("Buildings/MountainMover/Upgrade1/gear");
            }
            if (level == 2)
            {
                gear.SetTexture("Buildings/MountainMover/Upgrade2/gear");
            }
        }


        public override void Update(float delta)
        {
            float angle = (float)Math.Atan2(mountainDir.Y, mountainDir.X);
            Vector2 center = renderable.Center;

            // The sprites are stacked by small Z steps: the gear sits 0.001 above the base and the
            // shot 0.0001 above the gear.
            gear.Z = renderable.Z + 0.001f;
            float sprite = 1f;
            
            if ((renderable as Sprite).SpriteEffects == Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally)
            {
                sprite = -1f;
            }
            
            // The gear sits a quarter of the base's size sideways from its centre. For a base 100
            // wide, that is 25 to the right, or 25 to the left when flipped (sprite = -1). The Y
            // offset is zero.
            gear.Position = renderable.Center + renderable.Size * new Vector2(sprite * 0.25f,0f);
            // The gear and shot get the same quarter-turn offset from the cannon's fire angle, so
            // both line up with the firing direction.
            gear.Rotation = cannon.FireAngle + MoreMath.PI * 0.5f;
            gear.Visible = renderable.Visible;
            shot.Position = gear.Position;
            // With a bottom-centre origin, the shot rotates about its base at the gear position.
            shot.Origin = new Vector2(0.5f, 1f);
            shot.Visible = renderable.Visible;
            shot.Z = gear.Z + 0.0001f;
            
            shot.Rotation = cannon.FireAngle + MoreMath.PI * 0.5f;
            // base.Update runs between the sprite placement and the cannon adjustments, so the
            // visibility, position and power set below override whatever it leaves on the cannon.
            base.Update(delta);

            cannon.Visible = false;
            
            
            // Projectiles then start from the gear instead of the cannon's default spot.
            cannon.Position = gear.Position;
            
            // Max power is 200, 250 and 300 for levels 0, 1 and 2. Any other level keeps the
            // previous value.
            if (level == 0)
            {
                cannon.MaxPower = 200f;
            }
            if (level == 1)
            {
                cannon.MaxPower = 250f;
            }
            if (level == 2)
            {
                cannon.MaxPower = 300f;
            }

        }

        public override void ProcessInput()
        {
            base.ProcessInput();
        }

        public override void Shutdown()
        {
            // The gear and shot are separate sprites from the renderable, so they are hidden here
            // before the base shutdown.
            gear.Hide();
            shot.Hide();
            base.Shutdown();
        }

        public override bool TryActivateActiveSlot()
        {
            // This override fires at once, with no readiness check, and always reports success.
            cannon.Fire(ChargeTime, Structure.Key.MakeMountainShot);
            currCoolDownTime = 0f;
            return true;
        }
    }
}
