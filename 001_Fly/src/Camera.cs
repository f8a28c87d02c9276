using System;
using Microsoft.Xna.Framework;

namespace Fly
{
    /// <summary>
    /// A 2D camera: Center is the world point at the middle of the screen and Zoom the screen
    /// pixels per world unit. It eases towards its desired centre and zoom at MoveSpeed and
    /// ZoomSpeed (per second), and can shake.
    /// </summary>
    public class Camera
    {
        public const float MinZoom = 0.1f;
        public const float MaxZoom = 5.0f;

        public Vector2 screenSize;
        public Vector2 halfScreenSize;

        public float ZoomSpeed = 2;
        public float MoveSpeed = 2;

        private Vector2 center;
        private Vector2 desiredCenter;
        private float zoom = 1;
        private float desiredZoom = 1;

        private float shakeTime;
        private float shakeMagnitude;
        private Vector2 shakeOffset;
        private Random rand = new Random();

        public Camera(int w, int h)
        {
            screenSize = new Vector2(w, h);
            halfScreenSize = screenSize * 0.5f;
            center = desiredCenter = halfScreenSize;
        }

        public Vector2 Center { get { return center; } }

        /// <summary>Setting the zoom sets it at once, with no easing.</summary>
        public float Zoom
        {
            get { return zoom; }
            set { zoom = desiredZoom = MoreMath.Clamp(value, MinZoom, MaxZoom); }
        }

        public Vector2 ZoomV { get { return new Vector2(zoom); } }

        /// <summary>The world-space box that the screen shows.</summary>
        public BoundingBox BBox
        {
            get
            {
                Vector2 half = halfScreenSize / zoom;
                Vector2 c = center + shakeOffset;
                return new BoundingBox(new Vector3(c - half, 0), new Vector3(c + half, 0));
            }
        }

        /// <summary>World to screen: the centre goes to the middle of the screen, scaled by the zoom.</summary>
        public Matrix Transform
        {
            get
            {
                return Matrix.CreateTranslation(new Vector3(-(center + shakeOffset), 0))
                    * Matrix.CreateScale(zoom, zoom, 1)
                    * Matrix.CreateTranslation(new Vector3(halfScreenSize, 0));
            }
        }

        public void Update(float delta)
        {
            center = Vector2.Lerp(center, desiredCenter, MoreMath.Clamp(MoveSpeed * delta, 0, 1));
            zoom = MoreMath.Lerp(zoom, desiredZoom, MoreMath.Clamp(ZoomSpeed * delta, 0, 1));

            if (shakeTime > 0)
            {
                shakeTime -= delta;
                shakeOffset = new Vector2((float)rand.NextDouble() * 2 - 1, (float)rand.NextDouble() * 2 - 1) * shakeMagnitude;
            }
            else
            {
                shakeOffset = Vector2.Zero;
            }
        }

        public void SetDesiredZoom(float z)
        {
            desiredZoom = MoreMath.Clamp(z, MinZoom, MaxZoom);
        }

        public float GetDesiredZoom()
        {
            return desiredZoom;
        }

        public void SetDesiredCenter(Vector2 c)
        {
            desiredCenter = c;
        }

        /// <summary>Moves the camera at once, with no easing.</summary>
        public void SetCenter(Vector2 c)
        {
            center = desiredCenter = c;
        }

        /// <summary>
        /// Keeps the view, at the desired zoom, inside the box: the zoom is raised until the view
        /// fits, and the desired centre is moved in until the view's edges are inside. Call it
        /// after SetDesiredZoom.
        /// </summary>
        public void ClampTo(BoundingBox box)
        {
            Vector2 size = new Vector2(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y);
            if (size.X <= 0 || size.Y <= 0)
                return;
            desiredZoom = Math.Max(desiredZoom, Math.Max(screenSize.X / size.X, screenSize.Y / size.Y));
            desiredCenter = ClampCenter(desiredCenter, desiredZoom, box);
            zoom = Math.Max(zoom, Math.Max(screenSize.X / size.X, screenSize.Y / size.Y));
            center = ClampCenter(center, zoom, box);
        }

        private Vector2 ClampCenter(Vector2 c, float z, BoundingBox box)
        {
            Vector2 half = halfScreenSize / z;
            return new Vector2(
                MoreMath.Clamp(c.X, box.Min.X + half.X, Math.Max(box.Min.X + half.X, box.Max.X - half.X)),
                MoreMath.Clamp(c.Y, box.Min.Y + half.Y, Math.Max(box.Min.Y + half.Y, box.Max.Y - half.Y)));
        }

        /// <summary>Aims the desired centre and zoom so that the whole box is in view.</summary>
        public void gotoBBox(BoundingBox box)
        {
            Vector2 size = new Vector2(box.Max.X - box.Min.X, box.Max.Y - box.Min.Y);
            desiredCenter = new Vector2(box.Min.X + box.Max.X, box.Min.Y + box.Max.Y) * 0.5f;
            if (size.X > 0 && size.Y > 0)
                SetDesiredZoom(Math.Min(screenSize.X / size.X, screenSize.Y / size.Y));
        }

        public Vector2 ScreenToWorld(Vector2 screen)
        {
            return (screen - halfScreenSize) / zoom + center + shakeOffset;
        }

        public Vector2 WorldToScreen(Vector2 world)
        {
            return (world - center - shakeOffset) * zoom + halfScreenSize;
        }

        /// <summary>Shakes the view for duration seconds by up to magnitude world units.</summary>
        public void Shake(float duration, float magnitude)
        {
            shakeTime = Math.Max(shakeTime, duration);
            shakeMagnitude = magnitude;
        }
    }
}
