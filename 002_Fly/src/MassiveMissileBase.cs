/*
 * A structure that launches a MassiveMissile. Its sprite depends on the owner and level, and its
 * target UI lists the enemy's structures, starting on the enemy HQ. On activation it spawns a
 * missile that carries the base's level, life and chosen target, plays a launch effect and removes
 * itself, so each base fires once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class MassiveMissileBase : Structure
    {
        BuildingTargetUI targetUI;

        public override bool IsType(int type)
        {
            if (type == CannonObjType.MassiveMissileBase)
                return true;

            return base.IsType(type);
        }
        
        public MassiveMissileBase(Slot defSlot) : base(defSlot)
        {
            renderable = new Sprite("Buildings/MassiveMissile/missile_blue_0");
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);
            renderable.Show();

            targetUI = new BuildingTargetUI();

            BBox = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.9f, 0.9f, 1f));
        }

        public override void Init()
        {
            // Build gets the full build time and the cooldown is zeroed, so the launch slot starts
            // with no wait.
            Build(maxBuildTime);
            currCoolDownTime = 0;

            base.Init();
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
        }

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);

            // Players other than 0 and 1, or levels other than 0 to 2, keep the current texture.
            if (p == 0)
            {
                if (level == 0)
                    (renderable as Sprite).SetTexture("Buildings/MassiveMissile/missile_blue_0");
                if (level == 1)
                    (renderable as Sprite).SetTexture("Buildings/MassiveMissile/missile_blue_1");
                if (level == 2)
                    (renderable as Sprite).SetTexture("Buildings/MassiveMissile/missile_blue_2");
            }

            if (p == 1)
            {
                if (level == 0)
                    (renderable as Sprite).SetTexture("Buildings/MassiveMissile/missile_red_0");
                if (level == 1)
                    (renderable as Sprite).SetTexture("Buildings/MassiveMissile/missile_red_1");
                if (level == 2)
                    (renderable as Sprite).SetTexture("Buildings/MassiveMissile/missile_red_2");
            }

            // The slot is looked up by the name "Launch!" on the owner's player after the base
            // class has applied the new id.
            slot = GetPlayer().FindSlotByName("Launch!");
            Player p1 = GetEnemyPlayer();

            // Without an enemy player, the target UI keeps its earlier list and target.
            if (p1 != null)
            {
                targetUI.objs = p1.Structures;
                targetUI.target = p1.HQ;
            }
        }

        public override void Update(float delta)
        {
            // The target UI shows only while this base is selected; its label and colour are set
            // again each frame.
            targetUI.Visible = selected;
            targetUI.Label = "Set Target";
            targetUI.Color = new Color(100, 255, 100, 225);
            targetUI.Update(delta, renderable.Center, GetPlayer());

            DebugDraw.DrawBox(BBox, Color.Red);

            base.Update(delta);
        }

        public override void Shutdown()
        {
            targetUI.Shutdown();
            base.Shutdown();
        }

        internal override void handleButtonDown(Buttons button)
        {
            // The target UI gets the button before the base structure does.
            targetUI.handleButtonDown(button, GetPlayer());
            base.handleButtonDown(button);
        }

        public override bool TryActivateActiveSlot()
        {
            // The missile reuses this base's texture, and its life is copied over, so a base at 15
            // of 100 life fires a missile that is already impaired.
            MassiveMissile missile = new MassiveMissile(playerID, level, (renderable as Sprite).TextureName);
            missile.target = targetUI.target;
            missile.Position = renderable.Center;
            missile.life = Life;
            missile.maxLife = MaxLife;

            GEffect effect = GEffect.LoadEffectFromFile("Content/Effects/warheadlaunch.txt", Game1.content);
            effect.Z = Terrain.BaseZ + 0.001f;
            effect.Position = Position;
            effect.Show();
            effect.Start();
            effect.Release();
            effect.Scale = new Vector2(2 + level * 0.2f);
            effect.TimeMod = 1;

            SoundMgr.PlaySound("Sound/rocketlaunch", 1.0f, 0.0f, 0);

            GOUpdater.Add(missile);
            // The base deletes itself once the missile is queued.
            Delete = true;

            return true;
        }
    }
}
