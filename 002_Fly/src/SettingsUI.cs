/*
 * Runs the settings screen from a UI layout. The constructor copies the layout's YesNo and Slider
 * templates into one row each for fullscreen, compatibility mode and the two volume settings.
 * Showing or hiding through Visible reloads the rows from SavedData.settings. While the screen is
 * visible, Update moves the selector, handles slider movement by stick or arrow keys and writes
 * the volumes back. It pushes the volumes to the sound and music systems on every call, visible or
 * not. HandleButtonDown moves the selection, toggles yes/no rows, and on B or Start parses the
 * toggles into the settings, saves them and closes the screen.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class SettingsUI
    {
        /// <summary>
        /// ui owns the loaded layout. Shutdown unloads it.
        /// </summary>
        UIElement ui;
        UIElement container;
        bool visible;
        /// <summary>
        /// Index of the selected child of container. HandleButtonDown wraps it at both ends.
        /// </summary>
        int selectedSetting = 0;

        public SettingsUI()
        {
            ui = UIManager.Load("Content/UI/settings.xml", Game1.content, null, null);

            container = ui.GetElementByName("SettingsContainer");


            AddYesNo("Fullscreen", "Requires Restart");
            AddYesNo("Old Graphics Card Mode", "Requires Restart");
            AddSlider("Sound Effects Volume");
            AddSlider("Music Volume");
        }


        public void AddYesNo(string name, string notes)
        {
            UIElement source = ui.GetElementByName("YesNo");

            UIElement newSetting = source.Copy();
            newSetting.GetElementByName("name").Text = name;
            newSetting.GetElementByName("notes").Text = notes;
            newSetting.Name = name;

            container.AddChild(newSetting);

            // The position uses the child count after the add, so row n (from 0) lands at (n + 1)
            // * (template height + 30). With a 40-pixel template, the rows sit at 70, 140, 210 and
            // 280.
            newSetting.Position = new Vector2(0, (container.NumChildren) * (source.Size.Y + 30));
        }
        public void AddSlider(string name)
        {
            UIElement source = ui.GetElementByName("Slider");

            UIElement newSetting = source.Copy();
            newSetting.GetElementByName("name").Text = name;
            newSetting.Name = name;

            container.AddChild(newSetting);

            // Slider rows use the same spacing as yes/no rows, so all rows share one column.
            newSetting.Position = new Vector2(0, (container.NumChildren) * (source.Size.Y + 30));
        }
        private void UpdateUIFromData()
        {
            // The value text holds bool.ToString output, "True" or "False". HandleButtonDown later
            // parses it back with bool.Parse.
            ui.GetElementByName("Fullscreen").GetElementByName("value").Text = SavedData.settings.fullscreen.ToString();
            ui.GetElementByName("Old Graphics Card Mode").GetElementByName("value").Text = SavedData.settings.compatibilityMode.ToString();
            SetSliderValue("Music Volume", SavedData.settings.musicVolume);
            SetSliderValue("Sound Effects Volume", SavedData.settings.sfxVolume);
        }
        public bool Visible
        {
            get { return visible; }
            set
            {
                // The rows are refreshed only when visibility changes, both on open and on close.
                // Toggles changed and then left without pressing B or Start are therefore reset
                // from the saved data.
                if (value != visible)
                {
                    UpdateUIFromData();
                }
                visible = value;
            }
        }
        public void Update(float delta)
        {
            if (Visible)
            {
                ui.Show();
                // The source templates stay in the layout, so they are hidden on every frame so
                // that only the copied rows show.
                ui.GetElementByName("YesNo").Hide();
                ui.GetElementByName("Slider").Hide();
                UIElement selector = ui.GetElementByName("selector");
                // The selector moves 20*delta of the way toward the selected row on each frame,
                // offset by (2, 8) up and left.
                selector.ScreenPosition = Vector2.Lerp(selector.ScreenPosition, container.GetChild(selectedSetting).ScreenPosition - new Vector2(2, 8), delta * 20);
                Vector2 dir = Vector2.Zero;
                // Sums the left stick of five input devices, cast from -1 through 3, so any
                // connected pad can move the slider.
                for (int i = 0; i < 5; i++)
                {
                    dir += Game1.input.GetLeftStickDir((InputDevice)(-1 + i));
                }


                
                for (int i = 0; i < container.NumChildren; i++)
                {
                    UIElement child = container.GetChild(i);
                    // A drop shadow on the name marks the selected row.
                    if (i == selectedSetting)
                    {
                        child.GetElementByName("name").TextDropShadowDist = 1;
                    }
                    else
                    {
                        child.GetElementByName("name").TextDropShadowDist = 0;
                    }
                    UIElement fill = child.GetElementByName("sliderfill");
                    if (fill != null)
                    {
                        Vector2 v = fill.Size;
                        // The two steps cancel out, so the fill width ends up equal to the
                        // slider's local X.
                        float t = (child.GetElementByName("bar").Size.X - child.GetElementByName("slider").Position.X);
                        v.X = child.GetElementByName("bar").Size.X - t;
                        fill.Size = v;
                    }
                    UIElement slider = child.GetElementByName("slider");
                    UIElement bar = child.GetElementByName("bar");
                    if (slider != null)
                    {
                        Vector2 p = slider.ScreenPosition;
                        if (i == selectedSetting)
                        {
                            if (dir.Length() > 0)
                            {
                                // Both the stick and the arrow keys move the selected slider by up
                                // to 100 pixels per second, and at the same time they add up.
                                p.X += dir.X * delta * 100;
                            }

                            KeyboardState kbs = Keyboard.GetState();
                            if (kbs.IsKeyDown(Keys.Right))
                            {
                                p.X += delta * 100;
                            }
                            if (Keyboard.GetState().IsKeyDown(Keys.Left))
                            {
                                p.X -= delta * 100;
                            }
                        }

                        // Keeps the slider's left edge between the bar's left edge and the bar's
                        // right edge minus the slider width, in screen space.
                        p.X = MoreMath.Clamp(p.X, bar.ScreenPosition.X, bar.ScreenPosition.X + bar.Size.X - slider.Size.X);
                        slider.ScreenPosition = p;
                    }
                }
                // The volumes are read back from the slider positions on every visible frame, so
                // changes apply at once but are saved only on B or Start.
                SavedData.settings.sfxVolume = GetSliderValue("Sound Effects Volume");
                SavedData.settings.musicVolume = GetSliderValue("Music Volume");
                
            }
            else
            {
                ui.Hide();
            }
            // Runs whether the screen is visible or not, so the sound systems always follow
            // SavedData.settings.
            SoundMgr.MasterSfxVolume = SavedData.settings.sfxVolume;
            SoundMgr.MasterMusicVolume = SavedData.settings.musicVolume;
            BattleMusic.masterVolume = SavedData.settings.musicVolume;
        }
        void SetSliderValue(string name, float t)
        {
            UIElement bar = container.GetElementByName(name).GetElementByName("bar");
            UIElement slider = container.GetElementByName(name).GetElementByName("slider");
            Vector2 p = slider.Position;
            // Places the slider's right edge at t of the bar width, where GetSliderValue measures
            // it.
            p.X = t * bar.Size.X - slider.Size.X;
            slider.Position = p;
        }
        float GetSliderValue(string name)
        {
            UIElement bar = container.GetElementByName(name).GetElementByName("bar");
            UIElement slider = container.GetElementByName(name).GetElementByName("slider");

            // Reads the slider's right edge as a fraction of the bar width, clamped to 0 through
            // 1.
            return MoreMath.Clamp((slider.Position.X + slider.Size.X) / bar.Size.X, 0f, 1f);

        }
        public void Shutdown()
        {
            UIManager.UnLoad(ui);
        }

        internal void HandleButtonDown(InputDevice inputDevice, Buttons buttons)
        {
            if (buttons == Buttons.B || buttons == Buttons.Start)
            {
                // bool.Parse needs the value text to be exactly "True" or "False" (in any case),
                // as the toggle and UpdateUIFromData write it.
                SavedData.settings.fullscreen = bool.Parse(ui.GetElementByName("Fullscreen").GetElementByName("value").Text);
                SavedData.settings.compatibilityMode = bool.Parse(ui.GetElementByName("Old Graphics Card Mode").GetElementByName("value").Text);
                SavedData.SaveSettings();
                // Setting Visible to false also reloads the rows from the settings that were just
                // saved.
                this.Visible = false;
            }

            // Rows are laid out downward from index 0, so Up decrements the index; it wraps at both ends below.
            if (buttons == Buttons.DPadUp)
            {
                selectedSetting--;
                SoundMgr.PlaySound("Sound/whoosh", .35f, .25f);
            }
            if (buttons == Buttons.DPadDown)
            {
                selectedSetting++;
                SoundMgr.PlaySound("Sound/whoosh", .35f, -.25f);
            }
            // The wrap runs after every button, so an index out of range after the rows change is
            // pulled back here too.
            if (selectedSetting >= container.NumChildren)
            {
                selectedSetting = 0;
            }
            if (selectedSetting < 0)
            {
                selectedSetting = container.NumChildren - 1;
            }



            if (buttons == Buttons.DPadRight || buttons == Buttons.DPadLeft)
            {
                UIElement child = container.GetChild(selectedSetting).GetElementByName("value");
                // Only rows with a value element are toggled. Both directions flip the bool, so
                // Left and Right act the same.
                if (child != null)
                {
                    bool b = bool.Parse(child.Text);
                    b = !b;
                    child.Text = b.ToString();
                    SoundMgr.PlaySound("Sound/buttonclick");
                }
            }
        }
        
        internal void HandleButtonUp(InputDevice inputDevice, Buttons buttons)
        {

        }
    }
}
