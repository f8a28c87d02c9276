/*
 * Keeps a list of top-level UI elements and updates each of them every step. Key presses are
 * offered to them in the order they were added, until one handles it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    static class UIManager
    {
        static List<UIElement> roots = new List<UIElement>();
        /// <summary>
        /// Separate root element exposed through Root. It is not in the roots list, so Update and
        /// HandleKeyDown do not reach it through that list.
        /// </summary>
        static UIElement root = new UIElement();

        public static UIElement Root
        {
            get { return root; }
        }

        public static void AddRoot(UIElement r)
        {
            roots.Add(r);
        }

        public static void RemoveRoot(UIElement r)
        {
            roots.Remove(r);
            // Also detaches the element from its parent.
            r.RemoveSelfFromParent();
        }

        public static void Update(float delta)
        {
            // Roots must not be added or removed during this loop, because changing a List while
            // enumerating it throws.
            foreach (UIElement element in roots)
            {
                element.UpdateFull(delta);
            }
        }

        /// <summary>
        /// Returns false when there are no roots or none of them handles the key; Game1 then passes
        /// the key on.
        /// </summary>
        public static bool HandleKeyDown(Microsoft.Xna.Framework.Input.Keys key)
        {
            bool handled = false;
            foreach (UIElement element in roots)
            {
                handled = element.HandleKeyDown(key);
                if (handled)
                    break;
            }

            return handled;
        }
    }
}
