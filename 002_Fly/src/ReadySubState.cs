/*
 * Loads the army-select ready panel once and shows or hides it through Visible. Each Update places
 * the panel 50 units below the given position, and Shutdown only hides it.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class ReadySubState
    {
        UIElement ui;
        Vector2 slotSize;
        bool visible;

        public ReadySubState(int numArmySlots)
        {
            ui = UIManager.Load("Content/UI/ArmySelectScreen/ReadyPanel.xml", Game1.content, null, null);
        }

        public bool Visible
        {
            get
            {
                return visible;
            }

            set
            {
                visible = value;
                if (value)
                    ui.Show();
                else
                    ui.Hide();
            }
        }
        public void Update(float delta, int index, Vector2 position)
        {
            ui.Position = position + new Vector2(0, 50);

            
        }

        public void Shutdown()
        {
            Visible = false;

        }
    }
}
