/*
 * Draws sprites and text through one SpriteBatch and keeps a single batch open across calls,
 * restarting it only when the blend state or sampler changes. Render and the TextSprite overload
 * of RenderText begin a batch and leave it running, so consecutive draws with the same settings
 * share one batch. Nothing queued is drawn until End closes the batch. Initialize creates the
 * batches and must run before any drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    public class Renderer
    {
        public SpriteBatch spriteBatch;
        public PrimitiveBatch primitiveBatch;
        Texture2D debugTexture;

		public SpriteBatch SpriteBatch{get{return spriteBatch;}}
		
		private Vector2 scale = new Vector2(1f,1f);
		private Microsoft.Xna.Framework.Graphics.BlendState currMode = BlendState.NonPremultiplied;
		private SamplerState currFilter = SamplerState.LinearClamp;
        /// <summary>
        /// Counts the real SpriteBatch.Begin calls made since ResetStats, so it shows how often
        /// batching was broken.
        /// </summary>
        private int beginCalls = 0;
		private bool began = false;
		
		/// <summary>
		/// Used only when a new batch begins, so changing it does not affect a batch that is
		/// already open.
		/// </summary>
		public Matrix transform;
		public Effect effectOverride = null;
        public static bool DisablePremultipled = false;

        // constructor
        public Renderer() { }
		
		public void Initialize(GraphicsDevice device, Texture2D debugTex)
		{
			primitiveBatch = new PrimitiveBatch(device);
			spriteBatch = new SpriteBatch(device);
			debugTexture = debugTex;
		}
		
		public void RenderText(SpriteFont font, string text, Vector2 pos, Color col)
		{
			Begin(BlendState.AlphaBlend);
			spriteBatch.DrawString(font, text, pos, col);
			End();
		}
		
		public void RenderText(TextSprite text)
		{
			if (text.Font != null)
			{
				Begin(GBlendState.ModeToState(text.BlendMode));
				Color col = text.Color;
				// Non-premultiplied text keeps its color as given; the other modes scale every
				// channel by alpha, e.g. (200,100,50,128) becomes about (100,50,25,64).
				if (text.BlendMode != BlendMode.NonPremultiplied)
					col = col * (col.A/255f);
				
				Vector2 offset = text.Origin * text.GetStringSize();
				// Truncated to whole pixels, e.g. origin 0.5 on a 75-pixel-wide string gives 37.
				offset = new Vector2((int)offset.X, (int)offset.Y);
				
				spriteBatch.DrawString(text.Font, text.Text, text.Position, col, text.Rotation, offset, text.Scale, text.SpriteEffects, text.Z);
			}
		}
		
        public void ResetStats()
        {
            beginCalls = 0;
        }
		
		public void Begin(BlendState newMode)
		{
			Begin(newMode, SamplerState.LinearClamp, null);
		}
		
		public void Begin(BlendState newMode, SamplerState filter)
		{
			Begin(newMode, filter, null);
		}
		
		public void Begin(BlendState newMode, SamplerState filter, Effect customEffect)
		{
			// An open batch closes only when the blend state or the sampler differs, so a new
			// customEffect alone keeps the running batch and its earlier effect.
			if (began)
            {
				if (currMode != newMode || currFilter != filter)
					End();
			}
			
			if (!began || currMode != newMode || currFilter != filter)
			{
				began = true;
				currMode = newMode;
				currFilter = filter;
				
				Effect effectToUse = customEffect;
				// When effectOverride is set, it takes precedence over the effect passed to this
				// call.
				if (effectOverride != null)
					effectToUse = effectOverride;
				
				// Deferred mode draws in call order, so Z is passed as layer depth but does not
				// sort sprites within the batch.
				spriteBatch.Begin
				(SpriteSortMode.Deferred,
				currMode,
				currFilter,
				DepthStencilState.DepthRead,
				RasterizerState.CullCounterClockwise,
				effectToUse,
				this.transform);
				
				beginCalls++;
			}
		}

		
		// always end what we've begun
		public void End()
		{
			if (began)
			{
				spriteBatch.End();
				began = false;
			}
		}

		// generic render method
		public void Render(Sprite renderMe)
		{
            // This rewrites the sprite's own BlendMode, so the change lasts after the call.
            if (DisablePremultipled && renderMe.BlendMode == BlendMode.AlphaBlend)
                renderMe.BlendMode = BlendMode.NonPremultiplied;

			// begin or continue batch
			Begin(GBlendState.ModeToState(renderMe.BlendMode), Renderable.FilterToSamplerState(renderMe.FilterMode));

			// A sprite without a texture still begins or keeps a batch but draws nothing.
			if (renderMe.Texture != null)
			{
				Color col = renderMe.Color;
				if (renderMe.BlendMode != BlendMode.NonPremultiplied)
					col = col * (col.A/255f);

                // Origin is a fraction of one animation frame, e.g. origin (0.5,0.5) on a 256x64
                // texture with 4 frames and 1 animation gives (32,32).
                Vector2 offset = renderMe.Origin * new Vector2(renderMe.textureWidth / renderMe.NumOfFrames, renderMe.textureHeight / renderMe.NumOfAnimations);
                for (int i = 0; i < renderMe.DrawIterations; ++i)
                    spriteBatch.Draw(renderMe.Texture, renderMe.Position, renderMe.TextureRect, col, renderMe.Rotation, offset, renderMe.Scale, renderMe.SpriteEffects, renderMe.Z);
			}
		}
    }
}
