/*
 * Drives the prompt panel shown beside a player's structures, choosing which of the A, Y and B
 * prompts appear and setting their labels, colours and screen position. Update works with a
 * one-frame delay: it first stacks the prompts chosen on the previous frame via ShowOptions,
 * clears the flags, and then picks new ones for one of three modes: placing a new structure,
 * hovering over a structure, or docked in a selected one. updateNameCostUI fills in cost and icon
 * fields for the highlighted structure. Setting Visible to false hides the whole panel, and
 * Shutdown unloads it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class StructureUI
    {
        Player player;
        public UIElement ui;
        UIElement aBtnUI;
        UIElement bBtnUI;
        UIElement yBtnUI;
        /// <summary>
        /// Steps used to stack the shown prompts: each container's height less 2 or 3 units.
        /// </summary>
        float heightA, heightB, heightY;
        /// <summary>
        /// The A container's loaded Y position, where the first shown prompt is placed.
        /// </summary>
        float topOffset;
        /// <summary>
        /// Set when the build spot is valid during placement, and cleared whenever no slot is being
        /// placed.
        /// </summary>
        bool sawValidPos;
        /// <summary>
        /// Together with onHighlightTime, measures how long the same structure has stayed
        /// highlighted; the Sell and Upgrade prompts wait on this.
        /// </summary>
        Structure lastHighlight;
        float onHighlightTime;
        /// <summary>
        /// Prompts requested this frame, applied at the start of the next Update.
        /// </summary>
        bool showA, showB, showY;
        /// <summary>
        /// A running clock for the button frame cycling and the flasher's sine pulse.
        /// </summary>
        float totalTime;

        bool visible;

        public StructureUI(Player p)
        {
            ui = UIManager.Load("Content/UI/InGame/InBuilding/structureUI.xml", Game1.content, null, null);
            player = p;
            aBtnUI = ui.GetElementByName("a btn text container");
            bBtnUI = ui.GetElementByName("b btn text container");
            // The Y prompt's container is the one named for the X button, and Update gives it the
            // controller X button image.
            yBtnUI = ui.GetElementByName("x btn text container");

            heightA = aBtnUI.Size.Y - 2;
            heightB = bBtnUI.Size.Y - 3;
            heightY = yBtnUI.Size.Y - 3;
            topOffset = aBtnUI.Position.Y;
        }

        /// <summary>
        /// Stacks the requested prompts from topOffset in the order A, Y, B, with each shown prompt
        /// pushing the next down by its height; Y also requires player.AllowUpgrading. With A and B
        /// only, B sits at topOffset + heightA.
        /// </summary>
        void ShowOptions(bool abutton, bool ybutton, bool bbutton)
        {
            float currOffset = topOffset;

            if (abutton)
            {
                Vector2 pos = aBtnUI.Position;
                pos.Y = currOffset;
                aBtnUI.RelativePosition = pos;
                aBtnUI.Show();
                currOffset += heightA;
            }

            if (ybutton && player.AllowUpgrading)
            {
                Vector2 pos = yBtnUI.Position;
                pos.Y = currOffset;
                yBtnUI.RelativePosition = pos;
                yBtnUI.Show();
                currOffset += heightY;
            }

            if (bbutton)
            {
                Vector2 pos = bBtnUI.Position;
                pos.Y = currOffset;
                bBtnUI.RelativePosition = pos;
                bBtnUI.Show();
                currOffset += heightB;
            }
        }

        public void Update(float delta)
        {
            totalTime += delta;

            if (visible)
            {
                Structure aim = player.HighlightedStructure;
                Color color;

                if (aim != null)
                {
                    // If an upgrade remains but is unaffordable, the costs turn red, the Y back
                    // turns gray and the X button is held on frame 3. Otherwise the button cycles
                    // frames 0–2 at 10 per second and the label names level 2 or 3.
                    if (!aim.UpgradesComplete() && !player.CanBuy(aim.DefinitionSlot.GetCost(aim.Level + 1)))
                    {
                        ui.GetElementByName("upgradecost").TextColor = Color.Red;
                        ui.GetElementByName("upgradelabel").TextColor = Color.Red;
                        yBtnUI.GetElementByName("back").Color = Color.Gray;
                        ui.GetElementByName("x btn").Sprite.CurrAnimation = 3;
                        ui.GetElementByName("upgradelabel").Text = "Next Upgrade";
                    }
                    else
                    {
                        yBtnUI.GetElementByName("back").Color = Color.White;
                        ui.GetElementByName("upgradecost").TextColor = Color.Black;
                        ui.GetElementByName("upgradelabel").TextColor = Color.Black;
                        ui.GetElementByName("x btn").Sprite.CurrAnimation = ((int)(totalTime * 10)) % 3;
                        if (aim.Level == 0)
                            ui.GetElementByName("upgradelabel").Text = "Upgrade\nto Lvl 2";

                        if (aim.Level == 1)
                            ui.GetElementByName("upgradelabel").Text = "Upgrade\nto Lvl 3";
                    }
                    //blink if upgrades apply
                    if (aim.UpgradesAllowed())
                    {
                        // The flasher pulses between translucent white and solid yellow;
                        // (sin(8t)+1)/2 sweeps 0 to 1, so one pulse takes about 0.785 seconds.
                        if (!aim.UpgradesComplete() && player.CanBuy(aim.DefinitionSlot.GetCost(aim.Level + 1)))
                        {
                            color = ui.GetElementByName("flasher").Color;
                            color = Color.Lerp(new Color(255, 255, 255, 120),
                                new Color(220, 220, 0, 255), (float)(Math.Sin(totalTime * 8) + 1) * .5f);
                            ui.GetElementByName("flasher").Color = color;
                        }
                        else
                        {
                            ui.GetElementByName("flasher").Sprite.Alpha = 0;
                        }
                    }



                }



                // Button images are refreshed every frame to match the player's current input
                // device.
                yBtnUI.GetElementByName("x btn").SetTexture(Game1.GetImageForButton(Buttons.X, player.InputDevice,
                    yBtnUI.GetElementByName("x btn").Size));

                aBtnUI.GetElementByName("a btn").SetTexture(Game1.GetImageForButton(Buttons.A, player.InputDevice,
                                   aBtnUI.GetElementByName("a btn").Size));

                bBtnUI.GetElementByName("b btn").SetTexture(Game1.GetImageForButton(Buttons.B, player.InputDevice,
                                    bBtnUI.GetElementByName("b btn").Size));



                // All three prompts are hidden and then last frame's choice is shown again before
                // this frame's flags are rebuilt.
                aBtnUI.Hide();
                yBtnUI.Hide();
                bBtnUI.Hide();
                ShowOptions(showA, showY, showB);
                showA = showB = showY = false;

                if (player.slotToFire == null)
                {
                    sawValidPos = false;
                }
                // In placement mode the panel follows the build position, offset by 30 in Y for
                // floating structures and 10 otherwise. Build and Sell appear only on a valid spot
                // within slotDropHeight of the commander's height; otherwise the panel sits 90
                // below the commander.
                if (player.HighlightedStructure == null)
                {
                    aBtnUI.GetElementByName("actiontext").Hide(true);

                    if (player.slotToFire != null)
                    {
                        bBtnUI.GetElementByName("exittext").Text = "Sell";
                        aBtnUI.GetElementByName("text").Text = "Build";

                        if (Structure.IsFloating(player.slotToFire.key))
                            ui.ScreenPosition = ViewContext.Active.camera.WorldToScreen(player.buildPos + new Vector2(0, 30));
                        else
                            ui.ScreenPosition = ViewContext.Active.camera.WorldToScreen(player.buildPos + new Vector2(0, 10));


                        if (player.IsPositionValidFor(player.buildPos, player.slotToFire)
                            && (Math.Abs(player.buildPos.Y - player.commander.Position.Y) < Player.slotDropHeight))
                        {
                            sawValidPos = true;
                            showA = true;
                            showB = true;
                        }
                        else
                        {
                            ui.ScreenPosition = ViewContext.Active.camera.WorldToScreen(player.commander.Position + new Vector2(0, 90));
                        }
                    }

                    

                }
                else if (player.SelectedStructure == null)
                {
                    // In hover mode, Dock shows once the structure is ready, Sell after 1.5
                    // seconds of steady highlight, and Upgrade after 1 second while upgrades
                    // remain.
                    Structure s = player.HighlightedStructure;

                    ui.ScreenPosition = ViewContext.Active.camera.WorldToScreen(s.Renderable.Position) + new Vector2(20, 10);


                    if (s.IsReady)
                        showA = true;

                    // The timer restarts whenever the highlighted structure differs from last
                    // frame's.
                    if (lastHighlight == player.HighlightedStructure && player.HighlightedStructure != null)
                    {

                        onHighlightTime += delta;
                    }
                    else
                    {
                        onHighlightTime = 0;
                    }

                    if (onHighlightTime > 1.5f)
                        showB = true;


                    aBtnUI.GetElementByName("text").Text = "Dock";
                    bBtnUI.GetElementByName("exittext").Text = "Sell";
                    aBtnUI.GetElementByName("actiontext").Hide(true);

                    // Sell is never offered for gold mines or HQs, or when the player can't sell
                    // or the structure can't be demolished.
                    if (player.HighlightedStructure is GoldMine ||
                        player.HighlightedStructure is Headquarters ||
                        !player.AllowSelling ||
                        !player.HighlightedStructure.allowDemolish)
                    {
                        showB = false;
                    }

                    if (aim.UpgradesAllowed() && onHighlightTime > 1f
                        && !aim.UpgradesComplete())
                    {
                        showY = true;
                    }

                    // The A button animates only when no upgrade prompt is shown.
                    if (!showY)
                        aBtnUI.GetElementByName("a btn").Sprite.CurrAnimation = ((int)(totalTime * 10)) % 3;

                }
                else if (player.SelectedStructure != null)
                {
                    // In docked mode, A reads Fire for slots whose category includes the Attack
                    // flag and Use otherwise; a docked Headquarters gets no prompts.
                    ui.ScreenPosition = ViewContext.Active.camera.WorldToScreen(player.SelectedStructure.Renderable.Position) + new Vector2(20, 10);
                    if ((aim.DefinitionSlot.category & SlotDef.Category.Attack) == SlotDef.Category.Attack)
                        aBtnUI.GetElementByName("text").Text = "Fire";
                    else
                        aBtnUI.GetElementByName("text").Text = "Use";

                    bBtnUI.GetElementByName("exittext").Text = "Leave";

                    Structure s = player.SelectedStructure;

                    if (s != null && visible && !(s is Headquarters))
                    {
                        showA = true;

                        if (s.DefinitionSlot != null)
                        {
                            UIElement aText = aBtnUI.GetElementByName("actiontext");
                            UIElement aCost = aBtnUI.GetElementByName("actioncost");
                            aText.TextColor = new Color(Color.Black, 255);
                            aCost.TextColor = new Color(Color.Black, 255);

                            // The cost turns red when unaffordable, and both texts turn gray while
                            // the structure isn't ready, with gray overriding red.
                            if (!player.CanBuy(s.GetActiveSLotCost()))
                                aCost.TextColor = new Color(Color.Red, 255);
                            if (!s.IsReady)
                            {
                                aText.TextColor = new Color(Color.Gray, 255);
                                aCost.TextColor = new Color(Color.Gray, 255);
                            }

                            // If an upgrade remains, Y is shown; otherwise B (Leave) is shown. B
                            // is dropped when the highlighted structure can't be demolished.
                            if (s.UpgradesAllowed())
                            {
                                if (!s.UpgradesComplete())
                                    showY = true;
                                else
                                    showB = true;
                            }
                            else
                                showB = true;

                            if (!player.HighlightedStructure.allowDemolish)
                            {
                                showB = false;
                            }

                        }
                    }
                }

            }

            // Recorded even while the panel is hidden, so the highlight timer compares against the
            // previous frame.
            lastHighlight = player.HighlightedStructure;

        }

        public virtual void updateNameCostUI()
        {
            Structure s = player.HighlightedStructure;

            if (s != null)
            {
                ui.GetElementByName("a btn text container").GetElementByName("coin icon").Sprite.Alpha = 255;
                ui.GetElementByName("benefit").Text = "";

                // isSpawner only decides whether a next-level cost is shown; with upgrades
                // complete, the cost is blank and its coin is hidden.
                bool isSpawner = s.UpgradesAllowed();


                ui.GetElementByName("actiontext").TextColor = new Color(Color.Black, 255);

                if (s.UpgradesComplete())
                {
                    ui.GetElementByName("upgradecost").Text = "";
                    ui.GetElementByName("x btn text container").GetElementByName("coin icon").Sprite.Alpha = 0;
                }
                else if (isSpawner)
                {
                    ui.GetElementByName("upgradecost").Text = ((int)s.DefinitionSlot.GetCost(s.Level + 1)).ToString();
                    ui.GetElementByName("x btn text container").GetElementByName("coin icon").Sprite.Alpha = 255;
                }

                
                ui.GetElementByName("a btn text container").GetElementByName("actioncost").Text = "3";

                int cost = (int)s.GetActiveSLotCost();

                Sprite sprite = ui.GetElementByName("a btn text container").GetElementByName("actiontext").Sprite;
                Vector2 UISIZE = new Vector2(66, 66);

                sprite.SetTexture(s.ActiveSlot.texture(player.ID));
                // The slot texture is scaled uniformly to fit 66×66 by using the smaller axis
                // ratio. A 132×66 texture gives ratios (0.5, 1), which become 0.5, so it is drawn
                // at 66×33.
                Vector2 ratio = UISIZE / new Vector2(sprite.textureWidth, sprite.textureHeight);
                if (ratio.Y > ratio.X)
                {
                    ratio.Y = ratio.X;
                }
                if (ratio.X > ratio.Y)
                {
                    ratio.X = ratio.Y;
                }

                sprite.Size = ratio * new Vector2(sprite.textureWidth, sprite.textureHeight);

                ui.GetElementByName("a btn text container").GetElementByName("actioncost").Text = cost.ToString();

            }
        }


        public bool Visible
        {
            set
            {
                visible = value;

                // Setting true only records the flag; setting false hides the panel and each of
                // the three prompt containers.
                if (!visible)
                {
                    ui.Hide();
                    ui.GetElementByName("x btn text container").Hide(true);
                    ui.GetElementByName("a btn text container").Hide(true);
                    ui.GetElementByName("b btn text container").Hide(true);
                }
            }
        }

        public void Shutdown()
        {
            // Unloads the panel loaded in the constructor.
            UIManager.UnLoad(ui);
        }
    }
}
