using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	/// <summary>
	/// Draws a VertexSprite's vertex array with a BasicEffect. Begin and End must alternate, and
	/// Render is only valid between them.
	/// </summary>
	public class PrimitiveBatch : IDisposable
	{
		// a basic effect, which contains the shaders that we will use to draw our
		// primitives.
		private BasicEffect basicEffect;

		// the device that we will issue draw calls to.
		private GraphicsDevice device;

		// hasBegun is flipped to true once Begin is called, and is used to make
		// sure users don't call End before Begin is called.
		private bool hasBegun;
		private bool isDisposed;

		/// Constructs a new PrimitiveBatch and ties it to the current graphics device.
		public PrimitiveBatch(GraphicsDevice graphicsDevice)
		{
			if (graphicsDevice == null)
			{
				throw new ArgumentNullException("graphicsDevice");
			}

			device = graphicsDevice;

			// If you have ever used 3D graphics, you have probably heard of Vertex and Pixel
			// shaders (also called effects).  Shaders control exectly how 3D hardware
			// draws things.  Shaders that are designed to work with 3D models need to
			// transform the models 3D drawing coordinates into 2D screen coordinates.
			// SpriteBatch and PrimitiveBatch use a basic shader that does not
			// transform the drawing coordinates.
			// in this case, we don't want to use the default SpriteBatch / PrimitiveBatch
			// shader, because we're going to do our own little transformation to lay out
			// everything nicely on the screen.
			basicEffect = new BasicEffect(graphicsDevice);
			basicEffect.VertexColorEnabled = true;
			// Y is flipped so that 0 is the top of the viewport and Height is the bottom, matching
			// screen coordinates. The projection is fixed at construction, so it does not follow
			// later viewport resizes.
			basicEffect.Projection = Matrix.CreateOrthographicOffCenter
				(0, graphicsDevice.Viewport.Width,     // left, right
				graphicsDevice.Viewport.Height, 0,    // bottom, top
				0, 1);

		}

		/// Disposes of the graphics resources used by this PrimitiveBatch
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// Disposes of the graphics resources used by this PrimitiveBatch
		/// <param name="disposing">True if we are in the process of disposing</param>
		protected virtual void Dispose(bool disposing)
		{
			// Guarded by isDisposed so a second Dispose does not dispose the effect again.
			if (disposing && !isDisposed)
			{
				if (basicEffect != null) {
					basicEffect.Dispose();
				}

				isDisposed = true;
			}
		}

		/// Begins a PrimitiveBatch operation where no shading operations are needed.
		public void Begin()
		{
			if (hasBegun)
			{
				throw new InvalidOperationException("End must be called before Begin can be called again.");
			}

			// The view comes from the active view context on every Begin, so camera changes take
			// effect per batch.
			basicEffect.View = ViewContext.Active.GetTransform();
			// Turns vertex color off and texturing on, overriding the constructor, since the
			// vertices carry only position and texture coordinates.
			basicEffect.VertexColorEnabled = false;
			basicEffect.TextureEnabled = true;
			basicEffect.CurrentTechnique.Passes[0].Apply();

			hasBegun = true;
		}

		/// Ends a PrimitiveBatch operation.
		public void End()
		{
			if (!hasBegun)
			{
				throw new InvalidOperationException("Begin must be called before End can be called.");
			}
			
			hasBegun = false;
		}

		/// Renders the vertices in the buffer.
		public void Render(VertexSprite vs)
		{
			if (!hasBegun)
			{
				throw new InvalidOperationException("Begin must be called before Flush can be called.");
			}

			// An empty sprite draws nothing, but still must be called inside Begin and End.
			if(vs.positionInBuffer == 0)
				return;	

			// Scale is applied before translation, so the sprite scales about its local origin and
			// then moves to Position. Rotation is not applied.
			basicEffect.World = Matrix.CreateScale(vs.Scale.X,vs.Scale.Y,1) * Matrix.CreateTranslation(vs.Position.X, vs.Position.Y, 0);
			basicEffect.DiffuseColor = vs.Color.ToVector3();
			basicEffect.Alpha = ((float)vs.Color.A) / 255f;
			basicEffect.Texture = vs.Texture;
			basicEffect.CurrentTechnique.Passes[0].Apply();

			device.BlendState = GBlendState.ModeToState(vs.BlendMode);

			PrimitiveType primitiveType = vs.primitiveType;

			// Only list types are accepted, because the count below divides by a fixed number of
			// vertices per primitive.
			if (primitiveType == PrimitiveType.TriangleStrip ||
				primitiveType == PrimitiveType.LineStrip)
			{
				throw new NotSupportedException("The specified primitiveType is not supported by PrimitiveBatch.");
			}

			// Leftover vertices that do not fill a whole primitive are ignored. For example, 7
			// vertices as TriangleList give 2 triangles.
			int primitiveCount = vs.positionInBuffer / NumVertsPerPrimitive(primitiveType);
			device.DrawUserPrimitives(primitiveType, vs.vertices, 0, primitiveCount);

		}

		/// Returns the number of vertices used for each primitive type.
		private static int NumVertsPerPrimitive(PrimitiveType primitive)
		{
			int numVertsPerPrimitive;
			switch (primitive)
			{
				case PrimitiveType.LineList:
					numVertsPerPrimitive = 2;
					break;
				case PrimitiveType.TriangleList:
					numVertsPerPrimitive = 3;
					break;
				default:
					throw new InvalidOperationException("primitive is not valid");
			}
			return numVertsPerPrimitive;
		}
	}
}
