using Microsoft.Xna.Framework;

namespace Fly
{
    /// <summary>
    /// Moves a UI element when it is shown or hidden. A Slide brings the element in from its place
    /// plus offset when it is shown, and takes it back out to there before its sprites hide when
    /// it is hidden. Speed is the part of the slide done each second; an element slides only when
    /// its layout gave it a transition (DoSlide).
    /// </summary>
    public class Transition
    {
        public enum Type
        {
            Slide,
        }

        public Type type;
        public float speed;
        public Vector2 offset;

        private bool active;
        private bool hiding;
        private float shown = 1;
        private Vector2 home;

        public bool IsActive()
        {
            return active;
        }

        public void OnShow(UIElement elem)
        {
            if (!Slides(elem))
                return;
            if (!active)
            {
                home = elem.Position;
                shown = 0;
            }
            active = true;
            hiding = false;
            Place(elem);
        }

        public void OnHide(UIElement elem)
        {
            if (!Slides(elem))
                return;
            if (!active)
            {
                home = elem.Position;
                shown = 1;
            }
            active = true;
            hiding = true;
            // The element's sprites stay up until it has slid out.
            elem.ShowSpriteAndTextRecursive();
        }

        public void Stop(UIElement elem)
        {
            if (!active)
                return;
            active = false;
            shown = 1;
            elem.RelativePosition = home;
        }

        public void Update(float delta, UIElement elem)
        {
            if (!active)
                return;
            shown = MoreMath.Clamp(shown + (hiding ? -speed : speed) * delta, 0, 1);
            Place(elem);
            if (shown == (hiding ? 0 : 1))
            {
                active = false;
                if (hiding)
                {
                    elem.HideSpriteAndTextRecursive();
                    elem.RelativePosition = home;
                }
            }
        }

        private bool Slides(UIElement elem)
        {
            return type == Type.Slide && elem.DoSlide && speed > 0;
        }

        private void Place(UIElement elem)
        {
            elem.RelativePosition = home + offset * (1 - shown);
        }
    }
}
