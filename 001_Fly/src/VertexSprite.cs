/*
 * Holds a textured vertex list with its own primitive type and draws it through the renderer's
 * primitive batch instead of its sprite batch. AddVertex fills the array in order up to its
 * capacity, and the bounding box covers the added vertices shifted by Position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	public class VertexSprite : Renderable
	{
		const int DefaultBufferSize = 500;

		private string textureName = "";
		private Texture2D texture;
		public Texture2D Texture
		{
			get {return texture;} set {texture = value;}
		}

		/// <summary>
		/// Holds 500 vertices; AddVertex ignores any vertex beyond that.
		/// </summary>
		public VertexPositionTexture[] vertices = new VertexPositionTexture[500];
		public PrimitiveType primitiveType;

		public int positionInBuffer = 0;
		public void AddVertex(Vector2 vertex, Vector2 texCoord)
		{
			if (positionInBuffer < vertices.Length)
			{
				vertices[positionInBuffer].Position = new Vector3(vertex,0);
				vertices[positionInBuffer].TextureCoordinate = texCoord;
				positionInBuffer++;
				Recalc = true;
			}
		}

        /// <summary>
        /// The renderer's current batch is ended first, so the primitive batch's effect and blend
        /// state take over the device.
        /// </summary>
        public override void Render(Renderer renderer)
        {
			renderer.End();

			renderer.primitiveBatch.Begin();
			renderer.primitiveBatch.Render(this);
			renderer.primitiveBatch.End();

            RecalcBBox();
        }

		public override void RecalcBBox()
		{
			// The box starts at the first vertex and grows to include each added one.
			BoundingBox box = new BoundingBox(vertices[0].Position, vertices[0].Position);
			for (int i = 1; i < positionInBuffer; i++)
			{
				box = MoreMath.Add(box, vertices[i].Position);
			}

			Vector3 pos3 = new Vector3(Position, 0);
			box = MoreMath.Translate(box, pos3);
			bBox = box;

			base.RecalcBBox();
		}
	}
}
