/*
 * A tower that fires MakeMountainShot projectiles. SetPlayerID picks base, gear and shot textures
 * by player colour and upgrade level. Each Update stacks the gear and shot sprites on the base and
 * turns them to the cannon's fire angle. It then hides the cannon's own sprite, moves the cannon
 * to the gear and sets its maximum power by level. TryActivateActiveSlot fires at once with the
 * current charge time and restarts the cooldown.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
namespace Fly
{
    class MountainMaker : AttackTower
    {
        Sprite gear = new Sprite();
        Sprite shot = new Sprite();

        public Vector2 mountainDir = new Vector2(0,-1f);

        private float lastLen = -1;

        public MountainMaker(Slot defSlot)
            : base(defSlot)
        {
            // The sprite starts with a shot texture until SetPlayerID swaps in the base texture.
            // BBox is taken from this initial sprite.
            renderable = new Sprite("Buildings/MountainMover/Upgrade0/shot_blue"); 
          
                BBox = renderable.BoundingBox;
                
                (renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);
                
                renderable.Show();
            
        }

        public override void Init()
        {
            // The cooldown counter is zeroed before the base initialisation runs.
            currCoolDownTime = 0;
            base.Init();



        }


        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            // The slot given to the constructor is replaced here by the owning player's slot named
            // MakeMountain.
            slot = GetPlayer().FindSlotByName("MakeMountain");

            // Player 0 gets blue textures and player 1 red. Any other player id, or a level
            // outside 0–2, leaves the textures as they were.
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

            if (level == 0)
                gear.SetTexture("Buildings/MountainMover/Upgrade0/gear");
            if (level == 1)
                gear.SetTexture("Buildings/MountainMover/Upgrade1/gear");
            if (level == 2)
                gear.SetTexture("Buildings/MountainMover/Upgrade2/gear");

            

        }



        public override void Update(float delta)
        {
            gear.Z = renderable.Z + 0.001f;
            float c = 1;
            if ((renderable as Sprite).SpriteEffects == SpriteEffects.FlipHorizontally) c = -1;
            
            // The gear sits a quarter of the body's width right of centre, or left when the body
            // is flipped.
            gear.Position = renderable.Center+ renderable.Size *  new Vector2(c*0.25f,0);
            // A quarter turn is added to the cannon's fire angle so the sprite's vertical axis
            // follows the aim. The shot sprite, with its origin at bottom centre, pivots on the
            // gear in the same way.
            gear.Rotation = cannon.FireAngle + MoreMath.PI * 0.5f;
            gear.Visible = renderable.Visible;

            shot.Position = gear.Position;
            shot.Origin = new Vector2(0.5f, 1.0f);
            shot.Visible = renderable.Visible;
            shot.Z = gear.Z + 0.0001f;
            shot.Rotation = cannon.FireAngle + MoreMath.PI * 0.5f;

        



            base.Update(delta);
            // These cannon settings are written after base.Update each frame: the cannon is hidden
            // behind the tower's own sprites and placed at the gear.
            cannon.Visible = false;
            cannon.Position = gear.Position;


            // Maximum power is 200, 250 or 300 for levels 0, 1 and 2; other levels keep the
            // previous value.
            if (level == 0)
                cannon.MaxPower = 200;
            if (level ==1)
                cannon.MaxPower = 250;
            if (level == 2)
                cannon.MaxPower = 300;
        }

        public override void ProcessInput()
        {
            base.ProcessInput();
        }

        public override void Shutdown()
        {
            gear.Hide();
            // The gear and shot are separate sprites and are hidden here along with the base
            // shutdown.
            shot.Hide();
            base.Shutdown();




        }

        /// <summary>
        /// Fires with the current ChargeTime and returns true every time, without calling the base
        /// activation.
        /// </summary>
        public override bool TryActivateActiveSlot()
        {

            cannon.Fire(ChargeTime,Key.MakeMountainShot);
            currCoolDownTime = 0;


            return true;
        }
    }
}
