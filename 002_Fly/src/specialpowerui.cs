/*
 * Wraps a commander power UI layout loaded at construction, with a visibility flag that Show and
 * Hide keep in step with the layout. While hidden, every Update calls Hide again and returns.
 * While shown, Update passes players 0 and 1 from the structure player map to the per-player
 * update. Shutdown unloads the layout.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class SpecialPowerUI
    {
        UIElement ui;
        float totalTime;
        float[] splashTimers;

        public SpecialPowerUI()
        {
            ui = UIManager.Load("Content/UI/commanderpower.xml", Game1.content);
            splashTimers = new float[2];
        }

        void UpdateForPlayer(Player p, float delta)
        {
        }

        bool visible = false;
        public void Update(float delta)
        {
            totalTime += delta;
            if (visible == false)
            {
                Hide();
                return;
            }
            UpdateForPlayer(Structure.PlayerMap[0], delta);
            UpdateForPlayer(Structure.PlayerMap[1], delta);
        }

        internal void Shutdown()
        {
            UIManager.UnLoad(ui);
        }

        internal void Hide()
        {
            visible = false;
            ui.Hide(true);
        }

        internal void Show()
        {
            visible = true;
            ui.Show();
        }
    }
}
