/*
 * Player headquarters built from a base sprite plus separately placed flag, symbol, wall, column,
 * platform and reloader sprites. SetPlayerID picks textures for the current player and upgrade
 * level 0 to 2. Each Update then repositions every part relative to the base, raises or lowers the
 * column when the HQ is highlighted, and shows a preview of the selected build slot above the
 * platform. While selected, the HQ drags the owner's commander toward a perch above the building.
 * Activating the slot plays sounds, records a point near the commander as targetPos and resets the
 * cooldown before Structure takes over.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace Fly
{
    class Headquarters : Structure
    {
        public Headquarters(Slot defSlot)
            : base(defSlot)
        {
            // Starts on red textures. SetPlayerID later swaps them per player and level.
            renderable = new Sprite("Buildings/HQ/Upgrade0/hq_00_whole_red");
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);
            renderable.Show();
            // Replaces whatever slot the base constructor assigned with the owner's slot named
            // "Buy Building".
            slot = Structure.PlayerMap[playerID].FindSlotByName("Buy Building");
            BBox = renderable.BoundingBox;
            reloader = new Sprite();
            reloader.Rotation = MoreMath.PI * 0.5f;

            allowDemolish = false;

            flag = new Sprite("Buildings/flag_red");
            flag.Show();
            
            symbol = new Sprite("Buildings/kingsymbol");
            symbol.Show();

            // These three sprites start without a texture, and SetPlayerID assigns one.
            platform = new Sprite();
            column = new Sprite();
            wall = new Sprite();
        }

        public override void Init()
        {
            base.Init();
            // Forces unit scale after the base initialisation has run.
            renderable.Scale = Vector2.One;
        }
        /// <summary>
        /// Efficiency is fixed at 1 for the HQ.
        /// </summary>
        internal override float GetEfficiency()
        {
            return 1;
        }

        protected override void UpgradeStructureInternal()
        {
            base.UpgradeStructureInternal();
        }

        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);

            // Player 1 gets the red flag and king symbol, and any other id gets the blue flag and
            // eagle symbol.
            if (p == 1)
            {
                flag.SetTexture("Buildings/flag_red");
                symbol.SetTexture("Buildings/kingsymbol");
            }
            else
            {
                flag.SetTexture("Buildings/flag_blue");
                symbol.SetTexture("Buildings/eaglesymbol");
            }


            // Part textures are chosen per upgrade level. A level outside 0 to 2 leaves them
            // unchanged.
            if (level == 0)
            {
                if (p == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade0/base_red");
                    platform.SetTexture("Buildings/HQ/Upgrade0/platform_red");
                    column.SetTexture("Buildings/HQ/Upgrade0/pole_red");
                }
                else
                {
                    (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade0/base_blue");
                    platform.SetTexture("Buildings/HQ/Upgrade0/platform_blue");
                    column.SetTexture("Buildings/HQ/Upgrade0/pole_blue");
                }
                wall.SetTexture("Buildings/HQ/Upgrade0/wall");
            }
            
            if (level == 1)
            {
                if (p == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade1/red_base");
                    column.SetTexture("Buildings/HQ/Upgrade1/pole_red");
                }
                else
                {
                    (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade1/blue_base");
                    column.SetTexture("Buildings/HQ/Upgrade1/pole_blue");
                }
                platform.SetTexture("Buildings/HQ/Upgrade1/platform");
                wall.SetTexture("Buildings/HQ/Upgrade1/castle_wall");
            }

            // At level 2 the base and pole change only for ids 0 and 1, while platform and wall
            // change for any id.
            if (level == 2)
            {
                if (p == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade2/base_red");
                    column.SetTexture("Buildings/HQ/Upgrade2/pole_red");
                }
                if (p == 0)
                {
                    (renderable as Sprite).SetTexture("Buildings/HQ/Upgrade2/base_blue");
                    column.SetTexture("Buildings/HQ/Upgrade2/pole_blue");
                }
                platform.SetTexture("Buildings/HQ/Upgrade2/platform");
                wall.SetTexture("Buildings/HQ/Upgrade2/back_wall");
            }

            // Stores BBox relative to the structure by translating the base bounds by minus the
            // sprite position. For example, a sprite at (300, 200) spanning x 260..340 gives a
            // BBox spanning x -40..40.
            BBox = MoreMath.Translate(renderable.BoundingBox, -new Vector3(renderable.Position, 0));
            // Parts are reset to unit scale after retexturing.
            platform.Scale = Vector2.One;
            column.Scale = Vector2.One;
            wall.Scale = Vector2.One;
        }
        /// <summary>
        /// Returns 2, 3 or 5 shots for levels 0, 1 and 2, and 0 for any other level.
        /// </summary>
        int GetNumShots()
        {
            int numShots = 0;

            if (level == 0)
            {
                numShots = 2;
            }

            if (level == 1)
            {
                numShots = 3;
            }

            if (level == 2)
            {
                numShots = 5;
            }

            return numShots;
        }
        public override void Select()
        {
            base.Select();
        }


        /// <summary>
        /// Snaps the reloader and targetPos to the HQ position before the base first update, so
        /// neither starts at the zero vector.
        /// </summary>
        public override void OnFirstUpdate()
        {
            reloader.Position = Position;
            targetPos = Position;
            base.OnFirstUpdate();
        }

        /// <summary>
        /// Extra sprites composed around the base. Each is positioned in Update and hidden in
        /// Shutdown.
        /// </summary>
        private Sprite flag;
        private Sprite symbol;
        private Sprite platform;
        private Sprite column;
        private Sprite wall;
        private float shootTimer;
        /// <summary>
        /// Set to the HQ position on the first update, and to a point just below the commander's
        /// centre when the slot is activated.
        /// </summary>
        private Vector2 targetPos;
        private Sprite reloader;
        private bool showReloader;
        public override void Update(float delta)
        {
            flag.Position = renderable.Center + renderable.Size * new Vector2(0, -0.5f);
            flag.Z = renderable.Z - 0.001f;
            flag.Origin = new Vector2(0.5f, 0.95f);
            symbol.Position = flag.Center + flag.Size * new Vector2(0f, -0.05f);
            symbol.Z = flag.Z + 0.0001f;
            symbol.Size = new Vector2(38);

            DebugDraw.DrawBox(this.BBox, Color.Green);
            if (selected)
            {
                // The perch is a quarter of the base width right of centre for player 0, or left
                // for player 1, and 0.9 of the base height plus 12 units above. Lerping by
                // delta*10 covers about 16% of the gap per frame at delta 0.016.
                Vector2 vsCommander = Vector2.Zero;
                if (playerID == 0)
                    vsCommander = (renderable.Center) + new Vector2(renderable.Size.X * 0.25f, -renderable.Size.Y * 0.9f) + new Vector2(0, -12);

                if (playerID == 1)
                    vsCommander = renderable.Center + new Vector2(-renderable.Size.X * 0.25f, -renderable.Size.Y * 0.9f) + new Vector2(0, -12);

                Structure.PlayerMap[playerID].commander.Position =
                    Vector2.Lerp(Structure.PlayerMap[playerID].commander.Position, vsCommander, delta * 10);
            }

            column.Z = renderable.Z - 0.00001f;
            column.Visible = renderable.ShouldRender();
            column.Origin = new Vector2(0.5f, 1.0f);

            // Column height the column grows toward while highlighted. Otherwise it shrinks toward
            // zero.
            float overallHeight = 50;

            // mod mirrors the horizontal offsets when the base sprite is flipped, so the column
            // and wall stay on the same visual side.
            float mod = 1;
            if ((renderable as Sprite).SpriteEffects == SpriteEffects.FlipHorizontally)
            {
                mod = -1;
            }

            // Offsets are fractions of the base size and differ by level. For example, at level 0
            // with an unflipped 200-wide base, the column sits 50 units right of the base
            // position.
            if (level == 0)
            {
                column.Position = renderable.Position + new Vector2(mod * 0.25f, 0f) * renderable.Size;
                wall.Position = renderable.Position + new Vector2(mod * 0.2f, -0.35f) * renderable.Size;
            }

            if (level == 1)
            {
                column.Position = renderable.Position + new Vector2(mod * 0.25f, -0.15f) * renderable.Size;
                wall.Position = renderable.Position + new Vector2(mod * 0.25f, -0.35f) * renderable.Size;
            }

            if (level == 2)
            {
                column.Position = renderable.Position + new Vector2(mod * 0.25f, -0.25f) * renderable.Size;
                wall.Position = renderable.Position + new Vector2(mod * 0.2f, -0.45f) * renderable.Size;
            }

            wall.Color = renderable.Color;
            wall.SpriteEffects = (renderable as Sprite).SpriteEffects;
            wall.Visible = renderable.ShouldRender();
            wall.Z = column.Z - 0.00001f;
            DebugDraw.DrawBox(wall.BoundingBox, Color.Blue);
            // The column rises only while this HQ is the player's highlighted structure and no
            // slotToFire is pending. The delta*10 lerp makes it rise and fall over a few tenths of
            // a second.
            if ((this.GetPlayer().HighlightedStructure == this && this.GetPlayer().slotToFire == null))
            {
                column.Size = Vector2.Lerp(column.Size, new Vector2(column.Size.X, overallHeight), delta * 10);
            }
            else
            {
                column.Size = Vector2.Lerp(column.Size, new Vector2(column.Size.X, 0), delta * 10);
            }
            // The platform sits on top of the column, so it rises and falls with the column's
            // current height.
            platform.Position = column.Position + new Vector2(0, -column.Size.Y);
            platform.Visible = renderable.ShouldRender();
            // Tiny Z offsets keep the wall, column and platform in a fixed order next to the base.
            platform.Z = column.Z + 0.000001f;

            reloader.Position = platform.Position + new Vector2(0, -2);
            reloader.Z = renderable.Z + 0.1f;
            reloader.Origin = new Vector2(0.5f, 1f);
            reloader.Rotation = 0;
            // The scale pulses by plus or minus 2.5% along a sine of totalTime*10, about 1.6
            // cycles per second.
            reloader.Scale = new Vector2(1) * (1 + (float)Math.Sin(totalTime * 10) * 0.025f);

            var f = this.GetPlayer();
            // The preview shows while the HQ is selected and no slotToFire is pending. If the
            // selected name finds no slot, the reloader keeps its current visibility.
            if (selected && f.slotToFire == null)
            {
                Slot s = f.FindSlotByName(f.buildUI.SelectedSlotName);
                if (s != null)
                {
                    reloader.SetTexture(s.texture(f.ID));

                    // Fits the slot texture inside a 65 by 65 box while keeping its aspect ratio.
                    // A 130x65 texture gives ratios 0.5 and 1, takes the minimum 0.5, and ends up
                    // 65x32.5.
                    Vector2 bounds = new Vector2(65);
                    float xRatio = bounds.X / reloader.textureWidth;
                    float yRatio = bounds.Y / reloader.textureHeight;
                    Vector2 ratio = new Vector2(Math.Min(xRatio, yRatio));
                    Vector2 desiredSize = new Vector2(reloader.textureWidth, reloader.textureHeight) * ratio;
                    reloader.Size = desiredSize;
                    reloader.Show();
                }
            }
            else
            {
                reloader.Hide();
            }

            // Sets the flag's final place for the frame: 10% of the base width left for player 0
            // or right for player 1, and 40% of its height above centre. The symbol then follows
            // the flag.
            if (playerID == 0)
                flag.Position = renderable.Center + renderable.Size * new Vector2(-0.1f, -0.4f);
            if (playerID == 1)
                flag.Position = renderable.Center + renderable.Size * new Vector2(0.1f, -0.4f);
            flag.Z = renderable.Z - 0.001f;
            flag.Visible = renderable.ShouldRender();
            flag.Origin = new Vector2(0.5f, 0.95f);
            symbol.Visible = renderable.ShouldRender();
            symbol.Position = flag.Center + flag.Size * new Vector2(0.05f, -0.1f);
            symbol.Z = flag.Z + 0.0001f;
            symbol.Size = new Vector2(45);

            // The base update runs after all parts are placed for this frame.
            base.Update(delta);
        }

        public override bool TryActivateActiveSlot()
        {
            int numShots = GetNumShots();

            Structure.PlayerMap[playerID].PlaySound("Sound/cannonslotqueue", 0.5f, -1f, 0);
            Structure.PlayerMap[playerID].PlaySound("Sound/pick", 0.5f, 0, 0);

            // targetPos lies 0.55 of the commander sprite's height below its centre.
            targetPos = (Structure.PlayerMap[playerID].commander.Renderable.Center) + Structure.PlayerMap[playerID].commander.Renderable.Size * new Vector2(0, 0.55f);
            // The cooldown restarts at zero on every activation attempt, before the base decides
            // whether activation goes ahead.
            currCoolDownTime = 0;

            return base.TryActivateActiveSlot();
        }

        internal override void TakeDamage(float actualDamage, int owner)
        {
            base.TakeDamage(actualDamage, owner);

            // Every hit shakes the active camera. When life reaches zero or below, the flag is
            // thrown off as debris with a random sideways and an upward velocity.
            ViewContext.Active.camera.Shake(0.2f, 10);
            if (life <= 0)
            {
                DebrisManager.AddDebris(flag, new Vector2(Game1.RandMinMax(-50, 50), -100));
            }
        }


        /// <summary>
        /// The extra sprites are not the base renderable, so they are hidden here before the base
        /// shutdown.
        /// </summary>
        public override void Shutdown()
        {
            wall.Hide();
            column.Hide();
            platform.Hide();
            reloader.Hide();
            flag.Hide();
            symbol.Hide();
            base.Shutdown();
        }
    }
}
