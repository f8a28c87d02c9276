/*
 * Holds custom blend states and maps each blend mode to one of them or to a built-in state, so the
 * renderer can turn a sprite's mode into the state its batch is begun with. Every state is a
 * static instance created once, so each call returns the same object. The renderer compares states
 * by reference to decide whether an open batch must restart, and it relies on that shared
 * identity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly 
{
	public class GBlendState
	{
		/// <summary>
		/// The color is source times destination color plus destination times one minus source
		/// alpha, which darkens what is already drawn.
		/// </summary>
		public static BlendState Multiply = new BlendState() 
		{ 
			ColorSourceBlend = Blend.DestinationColor, 
			ColorDestinationBlend = Blend.InverseSourceAlpha, 
			ColorBlendFunction = BlendFunction.Add, 
			AlphaSourceBlend = Blend.DestinationColor, 
			AlphaDestinationBlend = Blend.InverseSourceAlpha
		};
		
		/// <summary>
		/// Like Multiply, but the destination keeps a share equal to source alpha; at full alpha,
		/// source 0.5 over destination 0.4 gives 0.4*0.5 + 0.4 = 0.6.
		/// </summary>
		public static BlendState Multiply2X = new BlendState() 
		{ 
			ColorSourceBlend = Blend.DestinationColor, 
			ColorDestinationBlend = Blend.SourceAlpha, 
			ColorBlendFunction = BlendFunction.Add, 
			AlphaSourceBlend = Blend.DestinationColor, 
			AlphaDestinationBlend = Blend.SourceAlpha
		};
		
		/// <summary>
		/// Adds source times inverse destination to destination times inverse source, e.g. 0.2 over
		/// 0.5 gives 0.2*0.5 + 0.5*0.8 = 0.5.
		/// </summary>
		public static BlendState Subtract = new BlendState() 
		{ 
			ColorSourceBlend = Blend.InverseDestinationColor, 
			ColorDestinationBlend = Blend.InverseSourceColor, 
			ColorBlendFunction = BlendFunction.Add, 
			AlphaDestinationBlend = Blend.InverseSourceColor, 
			AlphaSourceBlend = Blend.InverseDestinationColor, 
			AlphaBlendFunction = BlendFunction.Add
		};

        /// <summary>
        /// ReverseSubtract takes destination minus source, and with both factors at One the drawn
        /// values are subtracted outright; HoleBlend below has the same settings.
        /// </summary>
        public static BlendState Remove = new BlendState()
        {
            AlphaBlendFunction = BlendFunction.ReverseSubtract,
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            AlphaSourceBlend = Blend.One,
            ColorSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            ColorWriteChannels = ColorWriteChannels.All,
        };

        public static BlendState HoleBlend = new BlendState()
        {
            AlphaBlendFunction = BlendFunction.ReverseSubtract,
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            AlphaSourceBlend = Blend.One,
            ColorSourceBlend = Blend.One,
            AlphaDestinationBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            ColorWriteChannels = ColorWriteChannels.All,
        };

        /// <summary>
        /// Subtracts the source scaled by its alpha from the destination while writing only red,
        /// green and blue, so the destination's alpha stays as it was.
        /// </summary>
        public static BlendState StampBlend = new BlendState()
        {
            AlphaBlendFunction = BlendFunction.ReverseSubtract,
            ColorBlendFunction = BlendFunction.ReverseSubtract,
            AlphaSourceBlend = Blend.SourceAlpha,
            ColorSourceBlend = Blend.SourceAlpha,
            AlphaDestinationBlend = Blend.One,
            ColorDestinationBlend = Blend.One,
            ColorWriteChannels = ColorWriteChannels.Red | ColorWriteChannels.Blue | ColorWriteChannels.Green,
        };
		
		/// <summary>
		/// Any mode not matched below, BlendMode.AlphaBlend included, falls back to the built-in
		/// AlphaBlend state.
		/// </summary>
		public static BlendState ModeToState(BlendMode m)
		{		
			if (m == BlendMode.NonPremultiplied)
			{
				return BlendState.NonPremultiplied;
			}
			else if (m == BlendMode.Additive)
			{
				return BlendState.Additive;
			}
			else if (m == BlendMode.Multiply)
			{
				return GBlendState.Multiply;
			}
			else if (m == BlendMode.Multiply2X)
			{
				return GBlendState.Multiply2X;
			}
			else if (m == BlendMode.Subtract)
			{
				return GBlendState.Subtract;
			}
            else if (m == BlendMode.Hole)
            {
                return GBlendState.HoleBlend;
            }
            else if (m == BlendMode.Stamp)
            {
                return GBlendState.StampBlend;
            }
			else
			{
				return BlendState.AlphaBlend;
			}
		}
	}
}
