/*
 * Builds and runs the in-game build menu. The menu is a row of building cards, one for each
 * non-null entry in the player's available slots, placed below the player's HQ. RefreshBuildUI
 * reloads the layout and rebuilds both the cards and the per-card cost cache. Update then moves
 * the menu each frame, refreshes cost text, dims cards that cannot be picked, and animates the
 * selected card with selector, highlight and red-x sprites. The selection is a card index into
 * CardContainer, set by SetSelection, AdvanceSelection and SelectNodeByKey, so RefreshBuildUI has
 * to run before any of these or Update reads the cards.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Text;

namespace Fly
{
    class BuildUI
    {
        /// <summary>
        /// Root of the loaded layout; it stays null until the first RefreshBuildUI, which unloads
        /// and replaces it on each call.
        /// </summary>
        public UIElement buildUI;
        /// <summary>
        /// Cached visibility flag. The setter only hides things; showing is done in Update while
        /// this is true.
        /// </summary>
        private bool visible = true;
        ContentManager content;
        Player player;
        Sprite selector;
        Sprite highlight;
        Sprite redx;
        /// <summary>
        /// Index among CardContainer's children, not an index into availableSlots, which may
        /// contain nulls.
        /// </summary>
        public int selectedSlot = 0;

            /// <summary>
            /// Throws away any earlier menu and loads a fresh one, so it can be called again
            /// whenever the available slots change. Every card and tray background is created anew
            /// each time.
            /// </summary>
            public void RefreshBuildUI()
        {
            // Horizontal spacing in pixels, used both between cards and between tray backgrounds.
            float slotsize = 65;
            if (buildUI != null)
            {
                UIManager.UnLoad(buildUI);
                buildUI = null;
            }
            buildUI = UIManager.Load("Content/UI/InGame/buildbuilding/buildbuilding", content);
            territoryAlert = buildUI.GetElementByName("TerritoryAlert");
            


            UIElement defaultCard = UIManager.Load("Content/UI/Global/building_card", content);

            // Taking the template out of the manager's top-level list leaves it to exist only as a
            // child of the card container below.
            UIManager.uis.Remove(defaultCard);

            // Box that each building picture is fitted into.
            Vector2 imgSize = defaultCard.GetElementByName("building").Size;

            UIElement cardContainer = buildUI.GetElementByName("CardContainer");

            Vector2 cardSize = defaultCard.GetSize();
            slotUIData.Clear();
            for (int i = 0; i < player.availableSlots.Count; i++)
            {
                Slot s = player.availableSlots[i];
                if (s != null)
                {

                    // The template itself becomes the card for slot 0, and every later card is a
                    // copy of it.
                    UIElement newCard = null;
                    if (i == 0)
                        newCard = defaultCard;
                    else
                        newCard = defaultCard.Copy();

                    cardContainer.AddChild(newCard);
                    newCard.Name = s.name;

                    

                    newCard.GetElementByName("building").SetTexture(player.availableSlots[i].texture(player.ID));
                    Texture2D cardTexture = TextureMgr.GetTexture(player.availableSlots[i].texture(player.ID));
                    // Scales the texture uniformly so it fits inside imgSize while keeping its
                    // aspect ratio.
                    Vector2 size = MoreMath.GetUniformSizeForMaxSize(new Vector2(cardTexture.Width, cardTexture.Height), imgSize);
                    newCard.GetElementByName("building").Size = size;

                    // Spreads the leftover space unevenly: half goes to the left, so the picture
                    // is centred horizontally, and 90% goes above, so it sits near the bottom.
                    // Example: with imgSize 60x60 and a fitted picture of 60x40, the picture moves
                    // by (0, 18).
                    newCard.GetElementByName("building").Position += new Vector2((imgSize.X - size.X) * 0.5f, (imgSize.Y - size.Y) * 0.9f);
                    // Uses the slot index i, not a running card count, so a null slot leaves an
                    // empty 65-pixel gap; slot 3 lands at x = 195.
                    newCard.Position = new Vector2(i*slotsize, 0);
                    // slotUIData gets one entry per non-null slot and is rebuilt on every refresh.
                    slotUIData.Add(new SlotUIData());
                }
            }
            // Keeps the selection inside the rebuilt card list and falls back to the first card if
            // it is out of range.
            if (selectedSlot >= cardContainer.NumChildren)
                selectedSlot = 0;
            UIElement slotbg = buildUI.GetElementByName("slotback");
            UIElement tray = buildUI.GetElementByName("Tray");
            // Always lays out five tray backgrounds, whatever the number of cards. Each one lines
            // up with the card position of the same index.
            for (int i = 0; i < 5; i++)
            {
                UIElement newSlot = null;
                if (i == 0)
                    newSlot = slotbg;
                else
                    newSlot = slotbg.Copy();

                tray.AddChild(newSlot);

                newSlot.ScreenPosition = cardContainer.ScreenPosition + new Vector2(i * slotsize, 0);

            }
            // -1 marks each cache entry as stale, so Update writes the cost text on its first pass
            // for any cost other than -1.
            for (int i = 0; i < slotUIData.Count; i++)
                slotUIData[i].currCost = -1;
            
        }

        /// <summary>
        /// Only creates the overlay sprites; the menu itself is not loaded until RefreshBuildUI
        /// runs.
        /// </summary>
        public BuildUI(ContentManager cm, Player p)
        {
            this.content = cm;
            this.player = p;
            selector = new Sprite("UI/Global/highlight_card");
            redx = new Sprite("UI/InGame/red_x");
            redx.RenderMode = Culler.RenderMode.ScreenSpace;


            // A single white pixel that Update stretches to the card frame's size; point filtering
            // is set on it here.
            highlight = new Sprite("UI/Global/whitepixel");
            highlight.FilterMode = Renderable.Filter.Point;

        }
        public bool Visible
        {
            get
            {
                return visible;
            }
            // Acts only when the value really changes. Turning it off hides the menu and overlays
            // at once; turning it on shows nothing here, because Update calls Show while visible
            // is true.
            set
            {
                if (visible != value)
                {
                    visible = value;
                    if (!visible && buildUI != null)
                    {
                        highlight.Hide();
                        buildUI.Hide();
                        selector.Hide();
                    }
                }
            }
        }
        /// <summary>
        /// Selects the first card whose bounds contain the screen point; if no card does, the
        /// selection stays as it was.
        /// </summary>
        public void SetSelection(Vector2 screenPos)
        {
            UIElement cardContainer = buildUI.GetElementByName("CardContainer");
            for (int i = 0; i < cardContainer.NumChildren; i++)
            {
                if (cardContainer.GetChild(i).Contains(screenPos))
                {
                    selectedSlot = i;
                    break;
                }
            }
        }
        

        /// <summary>
        /// Moves the selection by i cards, and does nothing while the player has a pending
        /// slotToFire. Wrapping is a single reset, not a modulo. Example with 4 cards: 3 + 1 gives
        /// 0 and 0 - 1 gives 3, but 0 + 5 also gives 0.
        /// </summary>
        public void AdvanceSelection(int i)
        {
            if (player.slotToFire == null)
            {
                selectedSlot += i;
                UIElement cardContainer = buildUI.GetElementByName("CardContainer");
                if (selectedSlot >= cardContainer.NumChildren)
                    selectedSlot = 0;
                if (selectedSlot < 0)
                    selectedSlot = cardContainer.NumChildren - 1;

                // The click sound plays only when the menu is on screen.
                if (buildUI.Visible)
                    player.PlaySound("Sound/buttonclick");
            }
        }
        /// <summary>
        /// Finds each card's slot by the card's name, set in RefreshBuildUI, and selects the first
        /// card whose key matches. If none matches, it returns false and leaves the selection
        /// unchanged.
        /// </summary>
        public bool SelectNodeByKey(Structure.Key key)
        {
            for (int i = 0; i < buildUI.GetElementByName("CardContainer").NumChildren; i++)
            {
                // Walks the cards in the container, so i is a card index.
                Slot s = player.FindSlotByName(buildUI.GetElementByName("CardContainer").GetChild(i).Name);
                if (s != null)
                {
                    if (s.key == key)
                    {
                        selectedSlot = i;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True when p equals the selected card's name. Needs at least one card, since it reads the
        /// child at selectedSlot.
        /// </summary>
        public bool IsBuildOptionHighlighted(string p)
        {
            return p == buildUI.GetElementByName("CardContainer").GetChild(selectedSlot).Name;
        }
        /// <summary>
        /// Both timers run even before the menu exists; totalTime drives the pulse and button
        /// animations.
        /// </summary>
        float moveTimer = 0;
        float totalTime = 0;
        public void Update(float delta)
        {
            totalTime += delta;
            moveTimer += delta;

            if (buildUI == null)
                return;

            // Places the menu at the screen position of a point offset along Y from the HQ's
            // centre by half the HQ's height plus 125 units. It then clamps the menu so its
            // sizeref half width stays 20 pixels inside both screen edges. Example: with a half
            // width of 150 and a screen X of 100, 100 - 150 < 20, so X becomes 170.
            if (player.HQ != null)
            {
                buildUI.ScreenPosition = ViewContext.Active.camera.WorldToScreen(player.HQ.Renderable.Center + player.HQ.Renderable.Size * 
                    new Vector2(0,0.5f) + new Vector2(0, 125));

                float halfwidth = buildUI.GetElementByName("sizeref").Sprite.Size.X/2f;
                if (buildUI.ScreenPosition.X - halfwidth < 20)
                {
                    buildUI.ScreenPosition = new Vector2(20 + halfwidth, buildUI.ScreenPosition.Y);
                }
                if (buildUI.ScreenPosition.X + halfwidth > ViewContext.Active.camera.screenSize.X - 20)
                {
                    buildUI.ScreenPosition = new Vector2(ViewContext.Active.camera.screenSize.X - halfwidth - 20, buildUI.ScreenPosition.Y);
                }
            }

            if (visible)
            {


                buildUI.Show();
                // Button prompts are fetched again every frame so they match the player's current
                // input device.
                buildUI.GetElementByName("leavebtn").SetTexture(Game1.GetImageForButton(Buttons.B, player.InputDevice, buildUI.GetElementByName("leavebtn").Size));

                UIElement bbtn = buildUI.GetElementByName("a btn");
                bbtn.SetTexture(Game1.GetImageForButton(Buttons.A, player.InputDevice, bbtn.Size));
                
                buildUI.GetElementByName("A to pick").Show();
                GameObj HQ = player.GetStructure(Structure.Key.HeadQuarters);
                // Counts only non-null slots, in the same order RefreshBuildUI made one card per
                // non-null slot, so c is both the card index and the slotUIData index.
                int cardIndex = 0;


                for (int i = 0; i < player.availableSlots.Count; i++)
                {
                    Slot s = player.availableSlots[i];
                    if (s != null)
                    {
                        int c = cardIndex++;
                        UIElement card = buildUI.GetElementByName("CardContainer").GetChild(c);
                        UIElement building = card.GetElementByName("building");

                            UIElement cardframe = card.GetElementByName("card");
                            UIElement cost = card.GetElementByName("cost");
                            // Player 0 gets the blue card scene; any other player gets the default
                            // one.
                            if (player.ID == 0)
                                card.GetElementByName("scene").SetTexture("UI/Global/card_scene_blue");
                            else
                                card.GetElementByName("scene").SetTexture("UI/Global/card_scene");
                            
                            cost.Show();
                            Slot slot = player.FindSlotByName(card.Name);
                            int costi = (int)slot.GetCost();
                            // The text is rebuilt only when the whole-number cost differs from the
                            // cached value in slotUIData.
                            if (costi != slotUIData[c].currCost)
                            {
                                slotUIData[c].currCost = costi;
                                StringBuilder sb = new StringBuilder(20, 20);
                                sb.Append(costi);
                                cost.Text = sb.ToString();
                            }

                            // A card is usable when the player can afford it and no other slot is
                            // pending to fire. The pending slot's own card counts as usable even
                            // when it is unaffordable.
                            bool valid = true;
                            if (!player.CanBuy(costi))
                            {
                                valid = false;
                            }
                            if (player.slotToFire != null && card.Name != player.slotToFire.name)
                            {

                                valid = false;

                            }
                        if(player.slotToFire != null && card.Name == player.slotToFire.name)
                            {

                                valid = true;

                            }
                        if (valid)
                            {
                                building.SetTexture(s.texture(player.ID));

                                string text = Slot.GetCardColorForSlot(slot);
                                cardframe.SetTexture(text);
                                // Usable cards are lightly dimmed unless selected. Unusable ones
                                // fade their dimmer toward alpha 200 instead.
                                if (c != selectedSlot)
                                    card.GetElementByName("dimmer").Sprite.Alpha = 75;
                                else
                                    card.GetElementByName("dimmer").Sprite.Alpha = 0;



                            }
                            else
                            {
                                card.GetElementByName("dimmer").Sprite.Alpha = (byte)MoreMath.Lerp(card.GetElementByName("dimmer").Sprite.Alpha, 200, delta * 40);
                            }

                            card.GetElementByName("tooltip container").Hide();

                            // Cards other than the selected one ease their scale back toward 1,
                            // undoing the selected-card enlargement.
                            if (c != selectedSlot)
                            {
                                card.ScaleMod = Vector2.Lerp(card.ScaleMod, Vector2.One, delta * 40);
                            }
                            
                        

                    }

                }
                if (buildUI.GetElementByName("CardContainer").NumChildren > 0)
                {

                    // Assumes selectedSlot is within range; the wrap in AdvanceSelection and the
                    // reset in RefreshBuildUI maintain this.
                    UIElement selectedCard = buildUI.GetElementByName("CardContainer").GetChild(selectedSlot);

                    // Ranges from -1 to 1 with a period of about 0.63 seconds; it drives the
                    // selector and highlight pulse.
                    float selectPulse = (float)System.Math.Sin(totalTime * 10);

                    Slot slot = player.FindSlotByName(selectedCard.Name);
                    // Here validity is affordability alone; the pending-slot rule from the card
                    // loop does not enter into it.
                    bool valid = player.CanBuy(slot.GetCost());

                    // The selected card grows toward 1.3 times its size around a point 25, 50 from
                    // its own position.
                    selectedCard.ScaleMod = Vector2.Lerp(selectedCard.ScaleMod, new Vector2(1.30f), delta * 30);
                    selectedCard.ScaleOrigin = new Vector2(25, 50) + selectedCard.Position;
                    string name = selectedCard.Name;

                    selector.RenderMode = Culler.RenderMode.ScreenSpace;

                    selector.Origin = new Vector2(0.5f, 0.5f);
                    // The A and B prompts sit under the card at 1.25 times its frame height,
                    // nudged 10 pixels left, with B 30 pixels below A.
                    buildUI.GetElementByName("A to pick").ScreenPosition = selectedCard.ScreenPosition +
                        selectedCard.GetElementByName("card").Size * new Vector2(1.25f) * new Vector2(0, 1) + new Vector2(-10, 0);

                    buildUI.GetElementByName("B to leave").ScreenPosition = selectedCard.ScreenPosition +
                        selectedCard.GetElementByName("card").Size * new Vector2(1.25f) * new Vector2(0, 1) + new Vector2(-10, 30);


                    // The selector eases toward the centre of the card frame as seen at 1.25
                    // scale, and its scale pulses between 1.24 and 1.26.
                    selector.Position = Vector2.Lerp(selector.Position, selectedCard.ScreenPosition +
                        new Vector2(-1) + selectedCard.GetElementByName("card").Size * (0.5f) * 1.25f, delta * 50);
                    selector.Scale = new Vector2(1.25f + selectPulse * 0.01f);

                    selector.Color = Color.White;
                    if (valid)
                    {
                        // Cycles animation frames 0 to 2 at ten frames a second; frame 3 is kept
                        // for the unaffordable state.
                        bbtn.Sprite.CurrAnimation = ((int)(totalTime * 10) % 3);
                        buildUI.GetElementByName("A to pick").GetElementByName("tooltip").SetTexture("UI/Global/tooltipTextBg");
                        redx.Hide();
                    }
                    else
                    {
                        selector.Color = new Color(255, 100, 100);
                        bbtn.Sprite.CurrAnimation = 3;
                        buildUI.GetElementByName("A to pick").GetElementByName("tooltip").SetTexture("UI/Global/tooltipTextBgDisabled");
                        // The red x is placed on the card's coin icon, just above that icon's Z.
                        redx.Show();
                        redx.Position = selectedCard.GetElementByName("coin icon").Sprite.Center;
                        redx.Z = selectedCard.GetElementByName("coin icon").Sprite.Z + 0.001f;
                    }
                        selector.Z = selectedCard.GetElementByName("building").Sprite.Z + 0.1f;

                    // The selector is hidden while a slot is pending to fire.
                    if (player.slotToFire == null)
                    {
                        selector.Show();
                    }
                    else
                    {
                        selector.Hide();
                    }


                    UIElement tooltip = buildUI.GetElementByName("tooltip");
                    tooltip.Show();
                    UIElement text = tooltip.GetElementByName("text");
                    text.Show();

                    text.Text = slot.name;

                    tooltip.ScreenPosition = selectedCard.ScreenPosition + new Vector2(-20, -20);
                    highlight.Visible = buildUI.Visible;
                    highlight.Size = selectedCard.GetElementByName("card").Sprite.Size;
                    highlight.BlendMode = BlendMode.Additive;
                    // With additive blending the grey adds a pulsing brightness, as num runs from
                    // 25 to 75 with the sine. Black adds nothing, so an unaffordable card gets no
                    // glow.
                    if (valid)
                    {
                        byte num = (byte)(50 + selectPulse * 25);
                        highlight.Color = new Color((int)num, num, num, 255);
                    }
                    else
                    {
                        highlight.Color = Color.Black;
                    }
                  highlight.Origin = new Vector2(0,0);
                    highlight.Z = 0.5f;
                    highlight.RenderMode = Culler.RenderMode.ScreenSpace;
                    highlight.Position = selectedCard.ScreenPosition;


                }
            }
            else
            {
                // While not visible, the menu and every overlay are hidden again each frame.
                redx.Hide();
                selector.Hide();
                buildUI.Hide();
                highlight.Hide();
            }
        }
        /// <summary>
        /// Per-card cache of the last cost written to the card's text, indexed by card index.
        /// </summary>
        class SlotUIData
        {
            public int currCost = -1;
        }
        List<SlotUIData> slotUIData = new List<SlotUIData>();
        /// <summary>
        /// Name of the selected card, or an empty string when the menu has not been built or has no
        /// cards.
        /// </summary>
        public string SelectedSlotName
        {
            get
            {
                if (buildUI != null && buildUI.GetElementByName("CardContainer").NumChildren > 0)
                {
                    return buildUI.GetElementByName("CardContainer").GetChild(selectedSlot).Name;
                }

                return "";
            }
        }
        /// <summary>
        /// Hides the selector and red x, then hides and shuts down the loaded menu if one exists.
        /// </summary>
        public void Shutdown()
        {

            redx.Hide();
            selector.Hide();
            if (buildUI != null)
            {
                buildUI.Hide();
                buildUI.Shutdown();
            }
        }
        UIElement territoryAlert;
    }
}
