/*
 * Shows three skill columns (Attack, Defense, Support) and lets one player spend stars with the
 * gamepad to assign or unassign skills. A skill's flat index is column *
 * Skilltree.SkillsPerCategory + row, and row 0 is drawn at the bottom of its column. Available
 * stars equal the saved star count minus CostPerSkill for each enabled skill. Assigning needs the
 * skill below enabled and the skill above disabled, so columns fill from the bottom up and empty
 * from the top down. player must be set and RefreshSkills called before Update or any button
 * handling, since both read skillTree.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
namespace Fly
{
    internal class SkilltreeUI
    {
        private UIElement ui;
        private UIElement selector;
        public Player player;
        private Skilltree skillTree;
        private UIElement[] columns = new UIElement[3];
        private int selectedColumn;
        private int selectedRow;
        /// <summary>
        /// A pool of 14 medal sprites; each change launches CostPerSkill (9) of them, so changes
        /// that overlap can run out of free slots and lose the extra medals.
        /// </summary>
        private FlingerUI starFlingers = new FlingerUI();
        public static int CostPerSkill = 9;
        /// <summary>
        /// Overwritten by RefreshSkills with the saved count minus the stars already spent.
        /// </summary>
        private int availableStars = 60;

        public SkilltreeUI()
        {
            ui = UIManager.Load("Content/UI/Skilltree.xml", Game1.content, null, null);
            starFlingers.InitFlingers(14);
            UIElement container = ui.GetElementByName("container");
            container.GetElementByName("containertitle").Text = "Attack";
            columns[0] = container;
            // Clones the first container twice, for Defense and Support, each shifted right by the
            // container width plus 30.
            for (int i = 0; i < 2; i++)
            {
                UIElement newcontainer = container.Copy();
                ui.AddChild(newcontainer);
                newcontainer.Position = container.Position + new Vector2((i + 1) * (container.Size.X + 30), 0);

                if (i == 0) newcontainer.GetElementByName("containertitle").Text = "Defense";
                if (i == 1) newcontainer.GetElementByName("containertitle").Text = "Support";

                columns[i + 1] = newcontainer;
            }
            this.selector = ui.GetElementByName("selector");

            UIElement sampleskill = ui.GetElementByName("sampleskill");

            for (int i = 0; i < Skilltree.SkillsPerCategory * 3; i++)
            {
                UIElement list = columns[(i / Skilltree.SkillsPerCategory) % 3].GetElementByName("skilllist");
                // The template itself is used as the first skill, and copies of it are used for
                // the rest.
                UIElement m = sampleskill;

                if (i > 0) 
                    m = sampleskill.Copy();

                list.AddChild(m);

                // Stacks each new skill upward from the bottom of the list. With a list height of
                // 400 and a skill height of 50, the first skill lands at 400 - 75 = 325 and the
                // second at 250, so GetChild(row) counts rows from the bottom.
                m.Position = new Vector2(0, list.Size.Y - (sampleskill.Size.Y + 25) * list.NumChildren);
            }
        }
        public void RefreshSkills(Skilltree t)
        {
            // Recomputed from saved data on every call, so calling it again never subtracts the
            // same skill twice.
            availableStars = SavedData.GetStarCount(); 

            skillTree = t;
            bool[] skills = skillTree.GetSkillset();
            for (int i = 0; i < skills.Length; i++)
            {
                if(skills[i])
                    availableStars -= CostPerSkill;
            }
        }
        public bool Visible
        {
            set { ui.Visible = value; }
            get { return ui.Visible; }
        }
        UIElement CurrColumn
        {
            get { return columns[selectedColumn].GetElementByName("skilllist"); }
        }

        UIElement CurrElement
        {
            get { return CurrColumn.GetChild(selectedRow); }
        }
        public void Update(float delta)
        {
            starFlingers.Update(delta);
            if (Visible)
            {
                ui.ScreenPosition = new Vector2(100, 10);

                //pos on the right
                if (player.ID == 1)
                    ui.ScreenPosition = new Vector2(800, 10);

                // Each frame the selector moves 30 * delta of the remaining distance toward the
                // current skill, offset by (6, 2).
                selector.ScreenPosition = Vector2.Lerp(selector.ScreenPosition, CurrElement.ScreenPosition - new Vector2(6, 2), delta * 30);

                ui.GetElementByName("desctext").Text     = Skilltree.skillDefs[selectedColumn * Skilltree.SkillsPerCategory + selectedRow].desc;
                ui.GetElementByName("descname").Text     = Skilltree.skillDefs[selectedColumn * Skilltree.SkillsPerCategory + selectedRow].displayName;
                ui.GetElementByName("starcount").Text    = availableStars.ToString();
                // Eases the counter back to white and scale 1 after the red, enlarged flash that a
                // failed purchase sets.
                ui.GetElementByName("starcount").TextColor = Color.Lerp(ui.GetElementByName("starcount").TextColor, Color.White, delta * 5);
                ui.GetElementByName("starcount").ScaleMod  = Vector2.Lerp(ui.GetElementByName("starcount").ScaleMod, Vector2.One, delta * 15);
                ui.GetElementByName("selector").GetElementByName("button").SetTexture(Game1.GetImageForButton(Buttons.A, player.InputDevice));
                ui.GetElementByName("quitbutton").SetTexture(Game1.GetImageForButton(Buttons.B, player.InputDevice));

                if (GetSkillEnabled(selectedColumn, selectedRow))
                {
                    ui.GetElementByName("selectortext").Text = "Unassign";
                }
                else
                {
                    ui.GetElementByName("selectortext").Text = "Assign";
                }

                //current menu pops out excitedly
                CurrElement.ScaleMod = Vector2.Lerp(CurrElement.ScaleMod, new Vector2(1.25f), delta * 30);

                //show all skills
                for (int i = 0; i < Skilltree.SkillsPerCategory*3; i++)
                {
                    int col = (i / Skilltree.SkillsPerCategory) % 3;
                    int row = i % Skilltree.SkillsPerCategory;

                    UIElement list = columns[col].GetElementByName("skilllist");
                    UIElement currElement = list.GetChild(row);
                    // Hides the stem on every skill each frame; it is shown again below only on
                    // enabled skills.
                    currElement.GetElementByName("stem").Hide();
                    currElement.ScaleOrigin = currElement.Position + currElement.Size * 0.5f;
                    currElement.SetTexture(Skilltree.skillDefs[i].textureName);

                    if (currElement != CurrElement)
                        currElement.ScaleMod = Vector2.Lerp(currElement.ScaleMod, Vector2.One, delta * 30);

                    currElement.GetElementByName("startext").TextColor = Color.White;

                    // Enabled skills are undimmed. Skills at row 0, or whose lower neighbour is
                    // enabled, are half-dimmed. All other skills are dimmed further and get grey
                    // cost text.
                    if (GetSkillEnabled(col, row))
                    {
                        currElement.GetElementByName("dimmer").Sprite.Alpha = 0;
                        currElement.GetElementByName("star").Color = Color.White;
                    }
                    else if ((row > 0 && GetSkillEnabled(col, row - 1)) || row == 0)
                    {
                        currElement.GetElementByName("dimmer").Sprite.Alpha = 150;
                        currElement.GetElementByName("star").Color = new Color(60, 60, 60);
                    }
                    else
                    {
                        currElement.GetElementByName("dimmer").Sprite.Alpha = 200;
                        currElement.GetElementByName("star").Color = new Color(30, 30, 30);
                        currElement.GetElementByName("startext").TextColor = new Color(100, 100, 100);
                    }

                    if (GetSkillEnabled(col, row))
                    {
                        currElement.GetElementByName("stem").Show();
                        currElement.GetElementByName("startext").Text = "";
                    }
                    else
                    {
                        currElement.GetElementByName("startext").Text = "" + CostPerSkill;
                    }
                }
            }
        }

        private bool GetSkillEnabled(int column, int row)
        {
            bool[] skills = skillTree.GetSkillset();
            return skills[column * Skilltree.SkillsPerCategory + row];
        }

        public void handleGamepadButtonDown(Buttons b)
        {
            // Down lowers the row and Up raises it, because row 0 is drawn at the bottom.
            if (b == Buttons.LeftThumbstickDown || b == Buttons.DPadDown)
            {
                SoundMgr.PlaySound("Sound/buttonclick");
                selectedRow --;
            }
            if (b == Buttons.LeftThumbstickRight || b == Buttons.DPadRight)
            {
                SoundMgr.PlaySound("Sound/buttonclick");
                selectedColumn ++;
            }
            if (b == Buttons.LeftThumbstickLeft || b == Buttons.DPadLeft)
            {
                SoundMgr.PlaySound("Sound/buttonclick");
                selectedColumn--;
            }
            if (b == Buttons.LeftThumbstickUp || b == Buttons.DPadUp)
            {
                SoundMgr.PlaySound("Sound/buttonclick");
                selectedRow ++;
            }

            // Wraps around: moving left from column 0 goes to column 2, and moving down from row 0
            // goes to the top row.
            if (selectedColumn >= 3) 
                selectedColumn = 0;
            if (selectedColumn < 0) 
                selectedColumn = 2;
            if (selectedRow >= Skilltree.SkillsPerCategory) 
                selectedRow = 0;
            if (selectedRow < 0) 
                selectedRow = Skilltree.SkillsPerCategory-1;

            // A toggles the selected skill only if the skill below is enabled (row 0 always
            // passes) and the skill above is not (the top row always passes).
            if (b == Buttons.A)
            {
                bool child = true;
                bool ancestor = false;
                if(selectedRow > 0)
                    child = GetSkillEnabled(selectedColumn, selectedRow-1);
                if (selectedRow < Skilltree.SkillsPerCategory - 1)
                    ancestor = GetSkillEnabled(selectedColumn, selectedRow + 1);
                if (!ancestor)
                {
                    if (child)
                    {
                        bool isEnabled = GetSkillEnabled(selectedColumn, selectedRow);
                        // Unassigning is always allowed, while assigning needs at least
                        // CostPerSkill stars: with 9 stars a skill can be bought, with 8 it
                        // cannot.
                        if (availableStars - CostPerSkill >= 0 || isEnabled)
                        {
                            if (isEnabled)
                            {
                                SoundMgr.PlaySound("Sound/pick", 0.6f, 0.0f, 0.0f);
                                availableStars += CostPerSkill;

                                // Refund medals fly from the skill's star to the counter; the
                                // star's screen position is converted to world because AddFlinger
                                // takes a world start and converts it back to screen.
                                for (int i = 0; i < CostPerSkill; i++)
                                {
                                    starFlingers.AddFlinger("UI/Map/medal",
                                        ViewContext.Active.camera.ScreenToWorld(CurrElement.GetElementByName("star").Sprite.Center),
                                        ui.GetElementByName("staricon").Sprite.Center,
                                        new Vector2(32, 32),
                                        0, 4);
                                }
                            }
                            else
                            {
                                SoundMgr.PlaySound("Sound/unpick", 0.6f, 0.0f, 0.0f);
                                availableStars -= CostPerSkill;

                                for (int i = 0; i < CostPerSkill; i++)
                                {
                                    // Spent medals fly from the counter to the skill's star.
                                    starFlingers.AddFlinger("UI/Map/medal",
                                        ViewContext.Active.camera.ScreenToWorld(ui.GetElementByName("staricon").Sprite.Center),
                                        CurrElement.GetElementByName("star").Sprite.Center,
                                        new Vector2(32, 32),
                                        0, 4);
                                }
                            }
                            SetSkillEnabled(selectedColumn, selectedRow, !isEnabled);
                        }
                        else
                        {
                            SoundMgr.PlaySound("Sound/buzzer");
                            ui.GetElementByName("starcount").TextColor = Color.Red;
                            ui.GetElementByName("starcount").ScaleMod = new Vector2(1.1f);
                        }
                    }
                    else
                    {
                        // Blocked because the skill below is not enabled; that skill pops out to
                        // show why.
                        columns[selectedColumn].GetElementByName("skilllist").GetChild(selectedRow - 1).ScaleMod = new Vector2(1.2f);
                        SoundMgr.PlaySound("Sound/buzzer");
                    }
                }
                else
                {
                    // Blocked because the skill above is enabled and has to be unassigned first;
                    // it pops out the same way.
                    columns[selectedColumn].GetElementByName("skilllist").GetChild(selectedRow + 1).ScaleMod = new Vector2(1.2f);
                    SoundMgr.PlaySound("Sound/buzzer");
                }
            }
            if (b == Buttons.B)
            {
                Visible = false;
                SavedData.Save();
            }
        }

        private void SetSkillEnabled(int selectedColumn, int selectedRow, bool p)
        {
            skillTree.SetSkillEnabled(selectedColumn * Skilltree.SkillsPerCategory + selectedRow, p);
        }

        internal void Shutdown()
        {
            Visible = false;
            UIManager.UnLoad(ui);
            starFlingers.Shutdown();
        }
    }
    internal class FlingerUI
    {
        /// <summary>
        /// Bit is a struct, so every change goes through flingers[i] in place; a change made to a
        /// local copy would be lost.
        /// </summary>
        private Bit[] flingers;

        public void InitFlingers(int maxAmount)
        {
            // Each slot gets its own screen-space sprite, and the sprite's Visible flag marks
            // whether the slot is in use.
            flingers = new Bit[maxAmount];
            for (int i = 0; i < flingers.Length; i++)
            {
                flingers[i].image = new Sprite();
                flingers[i].image.RenderMode = Culler.RenderMode.ScreenSpace;
            }
        }
        public void AddFlinger(string texture, Vector2 worldPosStart, Vector2 screenPosEnd, Vector2 size, float delay)
        {
            AddFlinger(texture, worldPosStart, screenPosEnd, size, delay, 0);
        }

        /// <summary>
        /// Uses the first hidden slot, and drops the request if every slot is visible. The start
        /// point is converted from world to screen, while screenPosEnd is used as given. speed
        /// raises the homing rate mag, which is picked between 2.5 + speed and 4.5 + speed.
        /// </summary>
        public void AddFlinger(string texture, Vector2 worldPosStart, Vector2 screenPosEnd, Vector2 size, float delay, float speed)
        {
            for (int i = 0; i < flingers.Length; i++)
            {
                if (!flingers[i].image.Visible)
                {
                    flingers[i].image.Show();
                    flingers[i].image.Position = ViewContext.Active.camera.WorldToScreen(worldPosStart);
                    flingers[i].image.SetTexture(texture, Game1.content);
                    flingers[i].image.Size = size;
                    flingers[i].dest = screenPosEnd;
                    flingers[i].startPos = flingers[i].image.Position;
                    flingers[i].life = 0;
                    // The sideways launch speed is picked from -50 to 50, and the Y speed from
                    // between -200 and -300, so the medal rises first.
                    flingers[i].initVel = new Vector2(Game1.RandMinMax(-50, 50), Game1.RandMinMax(-200, -300));
                    flingers[i].image.Z = 0.9f;
                    flingers[i].image.Alpha = 0;
                    flingers[i].startDelay = delay;
                    flingers[i].mag = Game1.RandMinMax(2.5f + speed, 4.5f + speed);
                    break;
                }
            }
        }
        public void Update(float delta)
        {
            for (int i = 0; i < flingers.Length; i++)
            {
                if (flingers[i].image.Visible)
                {
                    flingers[i].startDelay -= delta;
                    if (flingers[i].startDelay < 0)
                    {
                        flingers[i].image.Alpha = (byte)MoreMath.Lerp(flingers[i].image.Alpha, 255, delta * 20);

                        // Gravity is 1200 per second squared. The medal flies freely until its Y
                        // velocity reaches 300, which takes about 0.46 s from a start of -250,
                        // then it eases toward dest at rate mag.
                        flingers[i].initVel += new Vector2(0, 1200) * delta;
                        if (flingers[i].initVel.Y < 300)
                        {
                            flingers[i].image.Position += flingers[i].initVel * delta;
                        }
                        else
                        {
                            flingers[i].image.Position = Vector2.Lerp(flingers[i].image.Position, flingers[i].dest, delta * flingers[i].mag);
                        }
                        flingers[i].life += delta;
                        // Within 10 pixels (10² = 100) the medal is hidden, which frees its slot.
                        if (Vector2.DistanceSquared(flingers[i].image.Position, flingers[i].dest) < 100)
                        {
                            flingers[i].image.Hide();
                        }
                    }
                }
            }
        }
        public void Shutdown()
        {
            for (int i = 0; i < flingers.Length; i++)
            {
                flingers[i].image.Hide();
            }
        }
        private struct Bit
        {
            public float startDelay;
            public float life;
            public Sprite image;
            public Vector2 dest;
            public Vector2 startPos;
            public Vector2 initVel;
            public float mag;
        }
    }
}
