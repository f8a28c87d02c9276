using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    /// <summary>
    /// A view of the world: the part of the back buffer it draws to and the camera it looks
    /// through. Active is the view that culling, drawing and mouse picking use.
    /// </summary>
    public class ViewContext
    {
        public static ViewContext Active { get; set; }

        public Camera camera;
        public Viewport view;

        /// <summary>The world-to-screen transform of this view's camera.</summary>
        public Matrix GetTransform()
        {
            return camera.Transform;
        }
    }
}
