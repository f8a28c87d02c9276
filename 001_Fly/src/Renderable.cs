using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	/// <summary>
	/// Base for anything drawn on screen. Position, Scale and Rotation setters call RecalcBBox only
	/// when the value actually changes; Color, Alpha, Z and modes never do.
	/// </summary>
	public class Renderable
	{
		/*
		 * Contains variables related to rendering.
		 * 
		 * Deriving classes must override at least RecalcBBox and Render.
		 * 
		 * After creating a renderable, Show must be called for it to be shown.
		*/

		public int rListIndex = -1;

		/// <summary>
		/// Copies transform, color, layer and modes, then rebuilds the box from the copied values.
		/// Filter mode and Recalc are not copied. Visibility is applied last through Show or Hide
		/// so the culler's list matches the source.
		/// </summary>
		public void CopyFrom(Renderable s)
		{
			pos = s.pos;
			scale = s.scale;
			rot = s.rot;
			col = s.col;
			Z = s.Z;
			blendMode = s.blendMode;
			renderMode = s.renderMode;

			this.RecalcBBox();


			if (s.visible == true) { Show(); }
			else { Hide(); }
		}

		/// <summary>
		/// Starts true; VertexSprite sets it again on every added vertex. Nothing in this class
		/// clears it.
		/// </summary>
		private bool recalc = true;
		public bool Recalc
		{
			get { return recalc; }
			set { recalc = value; }
		}

		public enum Filter { Point, Linear }
		protected Filter filterMode = Filter.Linear;	// How the renderable is drawn
		private float z = 0;					// Renderables with higher Zs are rendered later.

		protected Culler.RenderMode renderMode = Culler.RenderMode.WorldSpace;
		protected BlendMode blendMode = BlendMode.AlphaBlend;

		protected Vector2 pos = Vector2.Zero;	// Position of the center of the renderable.
		protected Vector2 scale = new Vector2(1,1);		// Scale of the renderable. 1 = Normal (scaled 1 unit which is one unit )
		protected float rot = 0;				// Rotation of the rendeerable about its center
		protected bool visible = false;			// Is this renderable visible (Show makes it so)

		protected BoundingBox bBox = new BoundingBox();		// A macro-less bounding box of the renderable
		protected Color col = new Color(255, 255, 255, 255);				// A color that modifies the final color of the renderable

		/// <summary>
		/// Any value outside Point and Linear falls back to linear clamp.
		/// </summary>
		public static SamplerState FilterToSamplerState(Renderable.Filter f)
		{
			switch (f)
			{
				case Filter.Point: return SamplerState.PointClamp;
				case Filter.Linear: return SamplerState.LinearClamp;
				default: return SamplerState.LinearClamp;
			}
		}

		public Filter FilterMode
		{
			get { return filterMode; }
			set { filterMode = value; }
		}

		public Culler.RenderMode RenderMode
		{
			get { return renderMode; }
			set { renderMode = value; }
		}

		public BlendMode BlendMode
		{
			get { return blendMode; }
			set {
				blendMode = value;
			}
		}

		public float Z
		{
			get { return z; }
			set { z = value; }
		}

		public Vector2 Position
		{
			get { return pos; }
			set { 
				bool recalcBox = false;
				if (pos != value) { recalcBox = true; }
				pos = value;
				if (recalcBox) { RecalcBBox(); }
			}
		}

		public Vector2 Scale
		{
			get { return scale; }
			set {
				bool recalcBox = false;
				if (scale != value) { recalcBox = true; }
				scale = value;
				if (recalcBox) { RecalcBBox(); }
			}
		}

		public BoundingBox BoundingBox
		{
			get { return bBox; }
			set { bBox = value; }
		}

		/// <summary>
		/// Derived from the bounding box width and height; the base setter ignores the value.
		/// </summary>
		public virtual Vector2 Size
		{
			get { return new Vector2(bBox.Max.X - bBox.Min.X, bBox.Max.Y - bBox.Min.Y); }
			set { return; }
		}

		public Vector2 Center
		{
			get {
				Vector3 center = (bBox.Min + bBox.Max) * 0.5f;
				return new Vector2(center.X,center.Y);
			}
		}

		public Color Color
		{
			get { return col; }
			set { col = value; }
		}

		/// <summary>
		/// Rebuilds the color so only alpha changes; RGB stays as it was.
		/// </summary>
		public byte Alpha
		{
			get { return col.A; }
			set { Color t = new Color(col.R, col.G, col.B, value); col = t; }
		}

		public float Rotation
		{
			get { return rot; }
			set
			{
				if (rot != value) {
					rot = value;
					RecalcBBox();
				}
			}
		}

		public bool Visible
		{
			get { return visible; }
			set {
				if (value == true) { Show(); }
				else { Hide(); }
			}
		}

		/// <summary>
		/// Show adds to the culler before setting the flag; calling it twice calls Culler.Add
		/// twice.
		/// </summary>
		public void Show() { 
			Culler.Add(this);
			visible = true;
		}
		/// <summary>
		/// Clears the flag before removing from the culler, the reverse of Show.
		/// </summary>
		public void Hide() { 
			visible = false;
			Culler.Remove(this);
		}

		public virtual void RecalcBBox() { }
		public virtual void Render(Renderer renderer) { }
		public virtual void Update(float delta) { }

		/// <summary>
		/// Fully transparent, zero-size or hidden renderables are skipped. A box left at its
		/// default, with Min equal to Max, counts as zero size.
		/// </summary>
		public virtual bool ShouldRender()
		{
			if (Color.A <= 0) { return false; }
			if (bBox.Max == bBox.Min) { return false; }
			if (visible == false) { return false; }
			return true;
		}
	}
}
