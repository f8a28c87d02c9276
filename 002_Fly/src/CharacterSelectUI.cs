/*
 * Drives one player's character-select card: a panel loaded from characterSelect.xml that rises
 * from the screen bottom, an elliptical carousel of six character sprites, two drive gears, a
 * spotlight and a medal counter for the skill tree. The owner calls Show or Hide, passes gamepad
 * input through handleGamepadButtonDown, and calls Update every frame with the player index.
 * Update does all the animation and rewrites textures and text each frame. The selection is held
 * in two counters: selectedCharacter, which wraps into range, and spinselect, which is unbounded
 * and steers the carousel angle. StartTransition flies the chosen sprite to a target point while
 * the others fade, and GetSelectedCharacter builds the matching Character by reflection.
 */
using System;
using System.Collections.Generic;
using Fly;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace Fly
{
    class CharacterSelectUI
    {
        /// <summary>
        /// Pairs a character definition, looked up by name, with the world-space sprite shown on
        /// the carousel; the lookup must come first because the sprite's texture name comes from
        /// the definition.
        /// </summary>
        class CharacterUI
        {
            public Sprite img;
            public CharacterUI(string n)
            {
                def = CharacterDef.FindDefFor(n);

                img = new Sprite(def.texName);
                img.RenderMode = Culler.RenderMode.WorldSpace;
            }
            public CharacterDef def;
            public void Show()
            {
                img.Show();
            }
            public void Hide()
            {
                img.Hide();
            }
        };
        UIElement charSelUI;
        Vector2 airshipSize;
        Sprite[] driveGears = new Sprite[2];
        Sprite selectGear = new Sprite();
        Sprite spotLight = new Sprite();

        List<CharacterUI> characters = new List<CharacterUI>();

        public Vector2 CardPosition;
        bool visible;
        float currAngle;
        /// <summary>
        /// Counts selection steps without wrapping, so the goal angle keeps turning the same way
        /// instead of unwinding when the selection wraps from the last character to the first.
        /// </summary>
        int spinselect;
        int selectedCharacter;
        /// <summary>
        /// Vertical speed of the panel in pixels per second; positive values move it up the screen.
        /// </summary>
        float vel;
        float totalTime;

        //selecting
        Vector2 charStartPos;
        Sprite characterMover; //so we don't update the actual entry in character
        bool transitioning;
        Vector2 endCharPos;
        float transitionTime;
        SkilltreeUI skilltreeUI;
        Skilltree currSkilltree;
        public CharacterSelectUI() {
            skilltreeUI = new SkilltreeUI();
            CharacterDef.LoadDefs();
            characters.Add(new CharacterUI("Princess"));
            characters.Add(new CharacterUI("Prince"));
            characters.Add(new CharacterUI("Minion"));
            characters.Add(new CharacterUI("King"));
            characters.Add(new CharacterUI("Uncle"));
            characters.Add(new CharacterUI("Minionette"));

            charSelUI = UIManager.Load("Content/UI/characterSelect.xml", Game1.content, null, null);
            airshipSize = charSelUI.GetElementByName("airship").Size;

            for (int i = 0; i < 2; i++)
            {                
                driveGears[i] = new Sprite();
                driveGears[i].RenderMode = Culler.RenderMode.WorldSpace;
                driveGears[i].Size = new Vector2(250);
            }
            selectGear = new Sprite("MiscArt/uigear", Game1.content);
            selectGear.RenderMode = Culler.RenderMode.WorldSpace;
            
        }
        public void Show()
        {
            if (!visible)
            {
                // Only on a change from hidden to visible: park the panel at the screen bottom and
                // both gears one gear-height below it, so repeated Show calls don't restart the
                // rise.
                charSelUI.ScreenPosition = new Vector2(CardPosition.X, ViewContext.Active.camera.screenSize.Y);
                for (int i = 0; i < 2; i++)
                {                    
                    if (i == 0)
                        driveGears[i].Position = new Vector2(CardPosition.X - driveGears[i].Size.X * 0.35f, ViewContext.Active.camera.screenSize.Y + driveGears[i].Size.Y);
                    if (i == 1)
                        driveGears[i].Position = new Vector2(CardPosition.X + charSelUI.Sprite.Size.X + driveGears[i].Size.X * 0.35f, ViewContext.Active.camera.screenSize.Y + driveGears[i].Size.Y);
                }
                vel = 0;
            }
            visible = true;
            spotLight.Show();
            charSelUI.Show(); //otherwise the pic doesn't load
            for (int i = 0; i < characters.Count; i++)
                characters[i].Show(); //otherwise the pic doesn't load
            selectGear.Show();
        }
        public void Hide(bool force)
        {
            if (visible)
                vel = 0;
            visible = false;
            for (int i = 0; i < characters.Count; i++)
                characters[i].Hide(); 
            
            // Without force, the panel and gears stay shown so Update can drop them off-screen as
            // vel turns negative; force hides them at once.
            if (force)
            {   
                charSelUI.Hide();
                for (int i = 0; i < driveGears.Length; i++)
                    driveGears[i].Hide();

                selectGear.Hide();
            }
            spotLight.Hide();
        }

        public void Shutdown()
        {
            // Frees the skill tree UI as well as this card's own sprites and panel.
            skilltreeUI.Shutdown();
            for (int i = 0; i < driveGears.Length; i++)
                driveGears[i].Hide();
            UIManager.UnLoad(charSelUI);
            selectGear.Hide();           
        }

        public void Update(float delta, int pi)
        {
            // Lazily filled on the first Update, for this card's player as selection changes do.
            if (currSkilltree == null)
                currSkilltree = SavedData.GetSkilltreeFor(pi, GetSelectedCharacterName());
            // Spotlight settings are reapplied every frame; it hangs from its top center at a
            // fixed offset from the panel.
            spotLight.Z = 0.49f;
            spotLight.RenderMode = Culler.RenderMode.WorldSpace;
            spotLight.BlendMode = BlendMode.Additive;
            spotLight.Origin = new Vector2(0.5f, 0.0f);
            spotLight.Position = charSelUI.ScreenPosition + new Vector2(255, 120);
            
            // Player 0 gets blue art; every other index gets red.
            if (pi == 0)
            {
                spotLight.SetTexture("UI/CommanderPower/glow_blue");
                charSelUI.GetElementByName("Player Num").SetTexture("UI/CommanderPower/playerNumPlacardBlue");
            }
            else
            {
                spotLight.SetTexture("UI/CommanderPower/glow_red");
                charSelUI.GetElementByName("Player Num").SetTexture("UI/CommanderPower/playerNumPlacard");
            }
            skilltreeUI.Update(delta);
            totalTime += delta; 
            //animate airship
            Vector2 charSelUIPos = charSelUI.ScreenPosition;
            charSelUIPos.X = CardPosition.X;
            // Accelerates at 3200 px/s² upward while visible and downward while hidden, so at 60
            // fps vel changes by about 53 per frame. Y is clamped at CardPosition.Y so the panel
            // stops there rising, but it can fall freely below.
            if (visible)
                vel += (1600.0f + 1600.0f) * delta;
            else
                vel -= (1600.0f + 1600.0f) * delta;
            charSelUIPos.Y -= delta * vel;
            if(charSelUIPos.Y < CardPosition.Y)
            {
                charSelUIPos.Y = CardPosition.Y;
            }
            charSelUI.ScreenPosition = charSelUIPos;
            
            //spin the gear!
            selectGear.Position = charSelUI.Sprite.Center + new Vector2(0, charSelUI.Sprite.Size.Y * 0.15f);
            selectGear.Z = charSelUI.Sprite.Z - 0.01f;
            selectGear.Rotation = currAngle * 0.5f;
            selectGear.Size = new Vector2(0, 0);
            for (int i = 0; i < driveGears.Length; i++)
            {
                // Gear 0 targets a quarter gear-width right of the card's left edge; gear 1
                // targets the card's right edge.
                float pos = CardPosition.X + driveGears[i].Size.X * 0.25f;
                if (i == 1)
                    pos = CardPosition.X + charSelUI.Sprite.Size.X; 
                // While shown, the gears ease up to the screen bottom, closing about a sixth of
                // the gap per frame at 60 fps. While hidden, they sink ten times slower, and only
                // once the panel is below the screen.
                if (visible)
                {
                    driveGears[i].Position = Vector2.Lerp(driveGears[i].Position, new Vector2(pos, ViewContext.Active.camera.screenSize.Y), delta * 10);
                }
                else if (charSelUI.ScreenPosition.Y > ViewContext.Active.camera.screenSize.Y)
                    driveGears[i].Position = Vector2.Lerp(driveGears[i].Position, new Vector2(pos, ViewContext.Active.camera.screenSize.Y + driveGears[i].Size.Y), delta * (1));
                driveGears[i].SetTexture("MiscArt/uigear");
                driveGears[i].Z = 0.3f;
                driveGears[i].Color = Color.Gray;

                // Gears turn only while the panel is below its resting height. The angle step is
                // half the panel's travel divided by the gear width, applied in opposite
                // directions to the two gears.
                if (charSelUIPos.Y > CardPosition.Y)
                {
                    float r = ((vel * delta) / driveGears[i].Size.X) * 0.5f;
                    if (i == 0)
                        driveGears[i].Rotation -= r;

                    if (i == 1)
                        driveGears[i].Rotation += r;
                }
            }
                        
            Vector2 circleCenter = charSelUI.ScreenPosition + new Vector2(250, 475);
            // Steps a sixth of a turn per spinselect, offset by π/2 so that, with the
            // per-character angle below, the selected character lands at angle π/2, the front of
            // the ellipse. Example: one right step gives spinselect -1 and selectedCharacter 5, so
            // 5π/3 − (−π/3 + π/2) + π = 5π/2.
            float goalAngle = ((float)spinselect / (float)characters.Count * (MoreMath.PI * 2.0f)) + MoreMath.PI_OVER_2;
            // Eases currAngle toward the goal by 3·|gap|·delta, an exponential approach: at 60 fps
            // the gap shrinks 5% per frame.
            if (currAngle > goalAngle)
                currAngle -= Math.Abs(currAngle - goalAngle) * 3.0f * delta;
            else
                currAngle += Math.Abs(currAngle - goalAngle) * 3.0f * delta;
            float r1 = 175;
            for(int i = 0; i < characters.Count; ++i){
                // Unselected characters tint grey and locked ones black; the tint is approached by
                // lerp rather than set.
                Color col = new Color(110, 110, 110, 255);
                if (i == selectedCharacter)
                {
                    col = Color.White;
                    characters[i].img.Z = 0.5f;
                    // tex keeps the airship texture unless the character is locked, in which case
                    // the lock texture's size is used to fit the airship element within 125×75.
                    Texture2D tex =TextureMgr.GetTexture(characters[i].def.airshipTexName);
                    charSelUI.GetElementByName("airship").Sprite.Origin = new Vector2(0.5f, 0.5f);
                    if (SavedData.IsCharacterUnlocked(characters[i].def.name))
                    {
                        charSelUI.GetElementByName("airship").SetTexture(characters[i].def.airshipTexName);
                        charSelUI.GetElementByName("CharName").Text = characters[i].def.name;
                        charSelUI.GetElementByName("PassiveAbility").GetElementByName("desc").Text = characters[i].def.passiveDesc;
                    }
                    else
                    {
                        tex = TextureMgr.GetTexture("UI/Global/lock");
                        charSelUI.GetElementByName("airship").SetTexture("UI/Global/lock");
                        charSelUI.GetElementByName("CharName").Text = "Locked";
                        charSelUI.GetElementByName("PassiveAbility").GetElementByName("desc").Text = "Play Campaign\nto Unlock";
                    }
                    charSelUI.GetElementByName("airship").Size = MoreMath.GetUniformSizeForMaxSize(new Vector2(tex.Width, tex.Height), new Vector2(125 , 75));
                }
                else
                {
                    // Unselected sprites sit below the selected one (Z 0.5) and sink further the
                    // higher they are on screen, by 0.001 per 3 pixels.
                    characters[i].img.Z = 0.3f - ((characters[selectedCharacter].img.Position.Y - characters[i].img.Position.Y) / (3000));
                }
                if (!SavedData.IsCharacterUnlocked(characters[i].def.name))
                    col = Color.Black;

                if (transitioning == false)
                    characters[i].img.Color = Color.Lerp(characters[i].img.Color, col, delta * 20);                

                characters[i].img.Scale = Vector2.One;
                characters[i].img.Origin = new Vector2(0.5f, 1.0f);
                float angle = ((float)i / (float)characters.Count * (MoreMath.PI * 2.0f)) - currAngle + MoreMath.PI;
                // Uses the full radius horizontally and squashes Y to 15%, so the front point is
                // about 26 pixels below the circle center.
                Vector2 charPos = new Vector2(circleCenter.X + (float)(r1 * Math.Cos(angle)), circleCenter.Y + (float)(r1 * Math.Sin(angle) * 0.15f));
                // During a transition, the selected sprite's position is left to the transition
                // code below.
                if (!transitioning || i != selectedCharacter) 
                    characters[i].img.Position = charPos + new Vector2(0, 0);
            }
            
            charSelUI.GetElementByName("openmedalsbutton").SetTexture(Game1.GetImageForButton(Buttons.DPadUp, Structure.PlayerMap[pi].InputDevice));
            // Remaining medals equal stars minus assigned skills times the per-skill cost.
            charSelUI.GetElementByName("medalcount").Text = (SavedData.GetStarCount() - (currSkilltree.NumSkillsAssigned * SkilltreeUI.CostPerSkill)).ToString();
                
            charSelUI.GetElementByName("flasher").Sprite.BlendMode = BlendMode.Additive;
            // Only when at least one more skill is affordable does the button cycle frames 0–2 ten
            // times a second while the flasher's alpha swings between 55 and 185.
            if (SavedData.GetStarCount() - (currSkilltree.NumSkillsAssigned * SkilltreeUI.CostPerSkill) >= SkilltreeUI.CostPerSkill )
            {
                charSelUI.GetElementByName("openmedalsbutton").Sprite.CurrAnimation = (int)(totalTime * 10) % 3;
                charSelUI.GetElementByName("flasher").Sprite.Alpha = (byte)(Math.Sin(totalTime * 10) * 65 + 120);
            }
            else
            {
                charSelUI.GetElementByName("openmedalsbutton").Sprite.CurrAnimation = 0;
                charSelUI.GetElementByName("flasher").Sprite.Alpha = (byte)(0);
            }

            if (transitioning)
            {
                // Progress adds delta/4 and then grows by 10% of itself each frame, so the move
                // accelerates; clamped at 1, the sprite ends exactly at endCharPos.
                transitionTime += delta * 0.25f;
                transitionTime += transitionTime * 0.1f;
                if (transitionTime > 1.0f)
                    transitionTime = 1.0f;
                characters[selectedCharacter].img.Position = Vector2.Lerp(charStartPos, endCharPos, transitionTime);
                for (int i = 0; i < characters.Count; ++i)//hide all other chars
                {
                    // Other characters fade toward dark grey and full transparency.
                    Color col = new Color(50, 50, 50, 0);
                    if(i != selectedCharacter)
                        characters[i].img.Color = Color.Lerp(characters[i].img.Color, col, delta * 2 );
                }
            }
            else if (visible)
                charSelUI.Show();
        }

        public void AdvanceSelection(int i)
        {
            // Subtracts i from both counters. selectedCharacter wraps by a single step: for
            // example, 0 with i = 1 becomes -1 and then 5.
            selectedCharacter -= i;
            spinselect -= i;
            if (selectedCharacter < 0)
                selectedCharacter = characters.Count - 1;
            if (selectedCharacter >= characters.Count)
                selectedCharacter = 0;
        }

        public bool IsDoneTransitioning()
        {
            // Returns the same value as IsTransitioning: true while a transition is active.
            if (transitioning)
                return true;
            return false;
        }

        public bool IsTransitioning()
        {
            return transitioning;
        }

        public void StartTransition(Vector2 endCharP)
        {
            // Ignored while a transition runs; the selected sprite's current position becomes the
            // start point.
            if (transitioning == false)
            {
                transitionTime = 0;
                characterMover = characters[selectedCharacter].img; //sets us off the right character
                charStartPos = characterMover.Position;
                endCharPos = endCharP;
                transitioning = true;
            }
        }

        public void CancelTransition()
        {
            // Clearing the flag hands the sprite's position back to the carousel on the next
            // Update.
            transitioning = false;
            characterMover = null;
        }

        public string GetSelectedCharacterTexName()
        {
            return characters[selectedCharacter].img.TextureName;
        }        

        internal Vector2 GetSelectedCharacterSize()
        {
            return characters[selectedCharacter].img.Size;
        }

        internal Character GetSelectedCharacter()
        {
            return GetCharacter(characters[selectedCharacter].def.name);
        }

        internal static Character GetCharacter(string name)
        {
            // Instantiates the class named Fly.<name> through its parameterless constructor, then
            // calls Init with the name. If no such type exists, Type.GetType returns null and
            // Activator.CreateInstance throws.
            Character ch = (Character)Activator.CreateInstance(Type.GetType("Fly." + name));
            ch.Init(name);
            return ch;
        }

        internal string GetSelectedCharacterName()
        {
            return characters[selectedCharacter].def.name;
        }

        internal bool handleGamepadButtonDown(int i, Buttons b)
        {
            // Returns true only when the open skill tree consumed the button. DPadUp opens the
            // tree on the current skill tree; left and right move the selection and reload
            // currSkilltree for player i and the new character.
            if (skilltreeUI.Visible)
            {
                skilltreeUI.handleGamepadButtonDown(b);
                return true;
            }
            if (b == Buttons.DPadUp)
            {
                skilltreeUI.RefreshSkills(currSkilltree);
                skilltreeUI.Visible = true;
            }
            if (b == Buttons.LeftThumbstickLeft || b == Buttons.DPadLeft)
            {
                AdvanceSelection(-1);
                SoundMgr.PlaySound("Sound/buttonclick");
                currSkilltree = SavedData.GetSkilltreeFor(i, GetSelectedCharacterName());
            }
            if (b == Buttons.LeftThumbstickRight || b == Buttons.DPadRight)
            {
                AdvanceSelection(1);
                SoundMgr.PlaySound("Sound/buttonclick");
                currSkilltree = SavedData.GetSkilltreeFor(i, GetSelectedCharacterName());
            }
            return false;
        }

        internal void SetPlayer(Player p)
        {
            skilltreeUI.player = p;
        }
    }
}
