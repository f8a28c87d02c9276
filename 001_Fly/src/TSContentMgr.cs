/*
 * Wraps one shared ContentManager and GraphicsDevice, which are set through two public static
 * fields. Asset loads and render target creation run one at a time under a single lock. content
 * must be assigned before any Load call, and graphics before CreateRenderTarget.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Fly
{
	public static class TSContentMgr
	{
		/// <summary>
		/// One lock guards all loads and render target creation, so calls from several threads
		/// never use the content manager at the same time.
		/// </summary>
		private static object loadLock = new object();

		public static Texture2D LoadTexture(string name)
		{
			lock (loadLock)
			{
				return content.Load<Texture2D>(name);
			}
		}

		/// <summary>
		/// Only the size and usage come from the caller. The surface format, depth-stencil format
		/// and multisample count are copied from the current back buffer, and the target has no
		/// mipmaps.
		/// </summary>
		public static RenderTarget2D CreateRenderTarget(int w, int h, RenderTargetUsage renderTargetUsage)
		{
			lock (loadLock)
			{
				PresentationParameters pp = graphics.PresentationParameters;

				int bbWidth = pp.BackBufferWidth;
				int bbHeight = pp.BackBufferHeight;

				SurfaceFormat oldFormat = pp.BackBufferFormat;

				RenderTarget2D renderTarget =
					new RenderTarget2D(graphics, w, h, false, oldFormat,
							 pp.DepthStencilFormat, pp.MultiSampleCount, renderTargetUsage);

				return renderTarget;
			}
		}

		public static ContentManager content;
		public static GraphicsDevice graphics;

		internal static SpriteFont LoadSpriteFont(string p)
		{
			lock (loadLock)
			{
				return content.Load<SpriteFont>(p);
			}
		}

		public static SoundEffect LoadSoundEffect(string p)
		{
			lock (loadLock)
			{
				return content.Load<SoundEffect>(p);
			}
		}

		public static Effect LoadEffect(string p)
		{
			lock (loadLock)
			{
				return content.Load<Effect>(p);
			}
		}
	}
}
