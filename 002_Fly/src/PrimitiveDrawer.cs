/*
 * Draws colored vertex arrays in the active camera's world space using a vertex-colored
 * BasicEffect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class PrimitiveDrawer
    {
        GraphicsDevice device;

        BasicEffect effect;

        public PrimitiveDrawer(GraphicsDevice d)
        {
            device = d;

            effect = new BasicEffect(d);

            effect.VertexColorEnabled = true;
        }

        /// <summary>
        /// primitiveCount counts primitives, not vertices: two triangles in a TriangleList need six
        /// vertices. Depth testing is turned off here and left off afterwards.
        /// </summary>
        public void DrawPrimitive(VertexPositionColor[] vertices, PrimitiveType primitiveType, int primitiveCount)
        {
            Camera cam = ViewContext.Active.camera;
            device.DepthStencilState = DepthStencilState.None;

            effect.World = Matrix.Identity;
            effect.View = cam.Transform;
            // Orthographic projection with the top edge at 0 and the bottom at screenSize.Y. After
            // the camera transform, coordinates are therefore pixels with Y pointing down.
            effect.Projection =
              Matrix.CreateOrthographicOffCenter(0, cam.screenSize.X,
              cam.screenSize.Y, 0, 0, 1);

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                device.DrawUserPrimitives<VertexPositionColor>(primitiveType, vertices, 0, primitiveCount);
            }
        }

    }
}
