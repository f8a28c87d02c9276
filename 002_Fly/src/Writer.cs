/*
 * Shows dialog bubbles from a fixed pool of twenty slots. Init builds one Text per slot, Write
 * claims the first inactive slot and returns its index as a handle, and the static Update advances
 * active slots each frame and hides the rest. Each Text types its string letter by letter, sizes
 * and places a screen-space background framed by corner, side and tail sprites plus an optional
 * portrait, then fades out after its end delay or waits for SubmitButton. IsDone and Stop treat -1
 * as an empty handle.
 */
using System;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
	static class Writer
	{
		/// <summary>
		/// Slots are reused, so an index stays meaningful only until its slot goes inactive and a
		/// later Write claims it.
		/// </summary>
		static Text[] textArray = new Text[20];
		/// <summary>
		/// Text.Update reassigns this to 15 on every call, and all slots share it.
		/// </summary>
		static Vector2 Padding = new Vector2(1,1);

		public class Text
		{
			public string text;
			public float speed;
			public bool active;
			public int currLetter;
			public Vector2 offset = Vector2.Zero;
			/// <summary>
			/// Zero makes the line fade out by itself, and any other value makes it wait for
			/// SubmitButton with that button. Buttons.A also shows a prompt icon.
			/// </summary>
			public Buttons pauseOnButton;
			/// <summary>
			/// A value of 1 or -1 chooses which side the bubble, tail and portrait lean to; any
			/// other value centers the bubble.
			/// </summary>
			public float flip = 1;
			public float timeToNextLetter;
			/// <summary>
			/// This only counts down while pauseOnButton is zero.
			/// </summary>
			public float endDelay = 1;

			public TextSprite textSprite;
			public Sprite portrait;
			public Sprite portraitBack;
			public Sprite[] corners = new Sprite[4];
			public Sprite[] sides = new Sprite[4];
			public Sprite button;
			public Sprite background;
			public Sprite tail;
			
			public string voice;
			public float timeToNextVoice;

			/// <summary>
			/// Builds every sprite for one bubble in screen space. Init calls it once per slot.
			/// </summary>
			public Text(string font)
			{
				active = false;
				portrait = new Sprite();
				portrait.RenderMode = Culler.RenderMode.ScreenSpace;
				portraitBack = new Sprite();
				portraitBack.RenderMode = Culler.RenderMode.ScreenSpace;
				textSprite = new TextSprite();
				textSprite.SetFont(font, Game1.content);

				textSprite.Hide();
				textSprite.Scale = new Vector2(0.65f);
				textSprite.RenderMode = Culler.RenderMode.ScreenSpace;

				background = new Sprite("whitepixel");
				background.FilterMode = Renderable.Filter.Linear;
				background.Origin = Vector2.Zero;
				background.RenderMode = Culler.RenderMode.ScreenSpace;

				button = new Sprite();

				for (int i = 0; i < 4; i++)
				{
					sides[i] = new Sprite("UI/DialogBubble/dialog_side", Game1.content);
					sides[i].RenderMode = Culler.RenderMode.ScreenSpace;
					sides[i].Origin = Vector2.Zero;

					corners[i] = new Sprite("UI/DialogBubble/dialog_corner", Game1.content);
					corners[i].RenderMode = Culler.RenderMode.ScreenSpace;
					corners[i].Origin = Vector2.Zero;
				}
				// Shared by all instances and reset by each construction. Update keeps the side
				// sprites at this thickness while stretching their length.
				origSideSize = sides[0].Size;

				tail = new Sprite();
				tail.SetTexture("UI/DialogBubble/dialog_tail", Game1.content);
				tail.Origin = new Vector2(0, 0);
				tail.RenderMode = Culler.RenderMode.ScreenSpace;
			}

			public static Vector2 origSideSize;

			float totalTime = 0;

			public void Update(float delta)
			{
				Camera cam = ViewContext.Active.camera;

				totalTime += delta;
				// At most one letter appears per update, so a speed shorter than the frame time
				// still types one letter per frame.
				if (timeToNextLetter > speed && currLetter < text.Length)
				{
					currLetter++;
					timeToNextLetter = 0;
				}

				// Gamepad one disconnected gives a keyboard Enter prompt, otherwise a gamepad A
				// prompt, near the bubble's lower-right corner.
				if (pauseOnButton == Buttons.A)
				{
					if (!GamePad.GetState(PlayerIndex.One).IsConnected)
						button.SetTexture("UI/Global/btn_key_rect_Enter_med");
					else
						button.SetTexture("UI/Global/btn_sm_xbox_a_med");
					button.NumOfAnimations = 4;
					button.NumOfFrames = 1;
					button.FilterMode = Renderable.Filter.Linear;
					button.Scale = new Vector2(1);
					button.Show();
					button.RenderMode = background.RenderMode;
					button.Z = background.Z + 0.01f;
					button.Position = background.Center + background.Size * new Vector2(0.5f, 0.5f) + new Vector2(-30f, 20);
					// Cycles frames 0, 1 and 2 at 8 per second. SubmitButton leaves frame 1
					// showing once this block stops running.
					button.CurrAnimation = (int)(totalTime * 8) % 3;
				}

				Padding = new Vector2(15);

				// Only the first currLetter characters show, but the size below measures the full
				// string so the bubble doesn't grow while typing.
				textSprite.Text = text.Substring(0, currLetter);

				// The measured text plus 15 padding on each edge, divided by the background
				// texture's size, with the width raised to at least 320.
				Vector2 optimalSize = (textSprite.GetStringSize(text) + Padding * 2) / new Vector2(background.textureWidth, background.textureHeight);
				optimalSize.X = MoreMath.Clamp(optimalSize.X, 320, float.MaxValue);

				// The factor delta*12 closes about 20% of the gap per frame at 60 fps.
				background.Size = Vector2.Lerp(background.Size, optimalSize, delta * 12);
				// With flip 1 the bubble sits 15% across the free width, with -1 at 85%. On a
				// 1280-wide screen and a 400-wide bubble, flip 1 gives x = 880*0.15 = 132.
				// Vertically it sits 135 above the screen bottom.
				float flipPlacementMod = 0.5f;
				if (flip == 1)
					flipPlacementMod = 0.15f;
				if (flip == -1)
					flipPlacementMod = 0.85f;

				Vector2 pos = new Vector2(
					(ViewContext.Active.camera.screenSize.X - background.Size.X) * flipPlacementMod,
					ViewContext.Active.camera.screenSize.Y - 135);
				textSprite.Position = pos;

				//Clamp it all to the screen
				BoundingBox box = textSprite.BoundingBox;
				// pos is shifted by however far the text's bounds cross an 80-pixel margin inside
				// the screen.
				BoundingBox area = new BoundingBox(new Vector3(80, 80, 0), new Vector3(cam.screenSize - new Vector2(80, 80), 0));
				
				if (box.Max.Y > area.Max.Y)
				{
					float mod = area.Max.Y - box.Max.Y;
					pos += new Vector2(0, mod);
				}
				if (box.Min.Y < area.Min.Y)
				{
					float mod = (area.Min.Y - box.Min.Y);
					pos += new Vector2(0, mod);
				}

				if (box.Max.X > area.Max.X)
				{
					float mod = area.Max.X - box.Max.X;
					pos += new Vector2(mod, 0);
				}
				if (box.Min.X < area.Min.X)
				{
					float mod = (area.Min.X - box.Min.X);
					pos += new Vector2(mod, 0);
				}

				textSprite.Position = pos;
				// The background starts one padding up and left of the text, so the text sits
				// inset.
				background.Position = pos - Padding;

				//Corners
				corners[0].Position = background.Position - corners[0].Size;
				corners[1].Position = background.Position + new Vector2(background.Size.X, -corners[1].Size.Y);

				corners[1].SpriteEffects = SpriteEffects.FlipHorizontally;
				corners[2].Position = background.Position + new Vector2(-corners[2].Size.X, background.Size.Y);
				corners[2].SpriteEffects = SpriteEffects.FlipVertically;
				corners[3].Position = background.Position + background.Size;
				corners[3].SpriteEffects = SpriteEffects.FlipHorizontally | SpriteEffects.FlipVertically;

				//Sides
				sides[0].Position = background.Position + new Vector2(0, -sides[0].Size.Y);
				// Sides stretch to the background's edge length; the left and right ones are
				// rotated a quarter turn.
				sides[0].Size = new Vector2(background.Size.X, origSideSize.Y);
				sides[1].Position = background.Position + new Vector2(background.Size.X + origSideSize.X, 0);
				sides[1].Size = new Vector2(background.Size.Y, origSideSize.Y);
				sides[1].Rotation = MoreMath.PI * 0.5f;
				sides[2].Position = background.Position + new Vector2(0, background.Size.Y);
				sides[2].Size = new Vector2(background.Size.X, origSideSize.Y);
				sides[2].SpriteEffects = SpriteEffects.FlipVertically;
				sides[3].Position = background.Position;
				sides[3].Size = new Vector2(background.Size.Y, origSideSize.Y);
				sides[3].Rotation = MoreMath.PI * 0.5f;
				sides[3].SpriteEffects = SpriteEffects.FlipVertically;

				//Tails
				tail.Z = background.Z + 0.001f;
				tail.Color = background.Color;
				tail.Alpha = background.Alpha;
				// Placed above the top corners, 45% of the width off center, away from the flip
				// side.
				tail.Position = new Vector2(background.Center.X  + background.Size.X * 0.45f * -flip, background.Position.Y - corners[0].Size.Y - tail.Size.Y + 3);
				tail.SpriteEffects = SpriteEffects.FlipVertically;
                
				//Portrait
                DebugDraw.DrawBox(this.portrait.BoundingBox, Color.Red);
				// With flip 1 the portrait sits on the background's left edge, shifted in by a
				// quarter of its width and up by a quarter of its height. With -1 it mirrors to
				// the right edge.
				portrait.Position = background.Center - new Vector2((background.Size.X*0.5f - portrait.Size.X*0.25f)*flip, portrait.Size.Y*0.25f);
				portrait.Z = background.Z - 0.1f;

				portrait.Color = background.Color;
				portrait.Visible = background.ShouldRender();

				if (currLetter < text.Length)
					timeToNextVoice -= delta;
				// This advances after the check above, so with a fresh timer the first letter
				// shows on the second update at the earliest.
				timeToNextLetter += delta;

				// Alpha falls by 2550 per second, so an opaque line vanishes in about 0.1 s. The
				// slot frees itself when alpha reaches zero.
				if (currLetter >= text.Length)
				{
					if (pauseOnButton == 0)
					{
						endDelay -= delta;

						if (endDelay < 0)
						{
							float alpha = textSprite.Alpha;
							alpha = MoreMath.Clamp(alpha - (255 * delta * 10), 0, 255);
							textSprite.Alpha = (byte)alpha;
							background.Alpha = (byte)alpha;
							if (alpha <= 0)
							{
								active = false;
							}
						}
					}
				}

				// The frame sprites copy the background's alpha and depth every update, so they
				// fade along with it.
				button.Alpha = background.Alpha;
				for (int i = 0; i < 4; i++)
				{
					corners[i].Alpha = background.Alpha;
					corners[i].Z = background.Z;
					sides[i].Alpha = background.Alpha;
					sides[i].Z = background.Z;
				}
			}

			internal void Hide()
			{
				portrait.Hide();
				portraitBack.Hide();
				tail.Hide();
				background.Hide();
				textSprite.Hide();
				button.Hide();

				for (int i = 0; i < 4; i++)
				{
					sides[i].Hide();
					corners[i].Hide();
				}
			}
		}
		
		/// <summary>
		/// This is not bounds-checked, so index must be a handle from Write.
		/// </summary>
		public static void UpdateOffset(int index, Vector2 offset)
		{
			textArray[index].offset = offset;
		}

		/// <summary>
		/// Short form: white tint, no pause button, no portrait, a one-second end delay and flip 1.
		/// </summary>
		public static int Write(string text, float speed, int voice)
		{
			return Writer.Write(text, speed, Vector2.Zero, 1, voice, Color.White, 0, null, 1);
		}

		public static int Write(string text, float speed, Vector2 offset, float endDelay, int voice, Color textTint, Buttons pauseOn, string portraitTexture, float flip)
		{
			// When all twenty slots are active, this throws rather than returning -1.
			int index = -1;
			for (int i = 0; i < textArray.Length; i++)
			{
				if (!textArray[i].active)
				{
					index = i;
					break;
				}
			}

			if (index != -1)
			{
				textArray[index].flip = flip;
				textArray[index].active = true;
				textArray[index].speed = speed;
				textArray[index].offset = offset;
				textArray[index].text = text;
				textArray[index].timeToNextLetter = 0;
				textArray[index].currLetter = 0;
				textArray[index].endDelay = endDelay;

				textArray[index].textSprite.Show();
				textArray[index].pauseOnButton = pauseOn;

				// The line starts empty and fully opaque, and Text.Update reveals the letters.
				textArray[index].textSprite.Text = "";
				textArray[index].textSprite.Alpha = 255;
				if (portraitTexture != null)
				{
					textArray[index].portrait.SetTexture(portraitTexture);
				}
				else
				{
					textArray[index].portrait.Texture = null;
				}

				textArray[index].background.Show();
				textArray[index].background.Scale = new Vector2(0, 0);
				textArray[index].background.Color = textTint;
				textArray[index].background.Alpha = 255;

				for (int i = 0; i < 4; i++)
				{
					textArray[index].sides[i].Show();
					textArray[index].sides[i].Color = textTint;
					textArray[index].corners[i].Show();
					textArray[index].corners[i].Color = textTint;
				}

				textArray[index].tail.Show();

				textArray[index].timeToNextVoice = 0;
				string voiceString = "";
				// Voice ids 0, 1 and 4 map to a name; any other id leaves it empty.
				switch (voice)
				{
					case 0:
						voiceString = "female0";
						break;

					case 1:
						voiceString = "male0";
						break;
					case 4:
						voiceString = "male0";
						break;
				}
				textArray[index].voice = voiceString;
			}
			else
			{
				throw new Exception("OMG CRAP");
			}
			return index;
		}

		/// <summary>
		/// A line counts as done once it is inactive with alpha below opaque, which both the
		/// fade-out and Stop satisfy. A slot reclaimed by a later Write reports not done.
		/// </summary>
		public static bool IsDone(int index)
		{
			if (index == -1)
				return true;

			return (textArray[index].textSprite.Alpha < 255 && !textArray[index].active);
		}

		/// <summary>
		/// Frees the slot at once, skipping the fade, and hides all its sprites.
		/// </summary>
		public static void Stop(int index)
		{
			if (index == -1)
				return;

			textArray[index].active = false;
			textArray[index].textSprite.Alpha = 0;
			textArray[index].background.Alpha = 0;
			textArray[index].Hide();
		}

		/// <summary>
		/// Must run before any other Writer call, since slots are null until then. Each slot gets
		/// its own depth band 0.001 apart with the text just above the background: slot 2 has the
		/// background at 0.91210 and the text at 0.91211.
		/// </summary>
		public static void Init(string font)
		{
			for (int i = 0; i < textArray.Length; i++)
			{
				textArray[i] = new Text(font);

				textArray[i].textSprite.Z = 0.91011f + (i * 0.001f);
				textArray[i].background.Z = 0.91010f + (i * 0.001f);
			}
		}

		/// <summary>
		/// Returns the first active line still bound to a button, in slot order, or null.
		/// </summary>
		public static Text GetCurrentTextLine()
		{
			for (int i = 0; i < textArray.Length; i++)
			{
				if (textArray[i].active && textArray[i].pauseOnButton != 0)
				{
					return textArray[i];
				}
			}

			return null;
		}

		public static bool IsWaitingOnSubmitButton()
		{
			for (int i = 0; i < textArray.Length; i++)
			{
				if (textArray[i].active && textArray[i].pauseOnButton != 0)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A press on a still-typing line reveals all of it. A later press clears the binding and
		/// zeroes endDelay, so the next updates fade the line out. Only the first matching slot is
		/// affected, and the method returns false if none waits on that button.
		/// </summary>
		public static bool SubmitButton(Buttons button)
		{
			for (int i = 0; i < textArray.Length; i++)
			{
				if (textArray[i].active && textArray[i].pauseOnButton == button)
				{
					if (textArray[i].currLetter < textArray[i].text.Length)
					{
						textArray[i].currLetter = textArray[i].text.Length;
					}
					else
					{
						textArray[i].pauseOnButton = 0;
						textArray[i].button.CurrAnimation = 1;//Press before we finally close
						textArray[i].endDelay = 0;
					}
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A single dimming sprite shared by all portraits, created lazily on first Update.
		/// </summary>
		static Sprite portraitFader;

		/// <summary>
		/// The fader is hidden and then re-placed for each active slot with a portrait, so it ends
		/// behind the last such portrait in slot order.
		/// </summary>
		public static void Update(float delta)
		{
			if (portraitFader == null)
			{
				portraitFader = new Sprite("Effects/graphics/blob");
			}
			portraitFader.Hide();
			
			for (int i = 0; i < textArray.Length; i++)
			{
				if (textArray[i].active)
				{
					Text text = textArray[i];
					text.Update(delta);
					if (text.portrait.Texture != null)
					{
						portraitFader.Show();
						portraitFader.RenderMode = Culler.RenderMode.ScreenSpace;
						portraitFader.Position = text.portrait.Position;
						portraitFader.Size = text.portrait.Size * 2.5f;
						portraitFader.Z = text.portrait.Z - 0.0001f;
						portraitFader.Color = new Color(0,0,0,200);
					}
				}
				else
				{
					textArray[i].Hide();
				}
			}
		}

        /// <summary>
        /// Stops every slot, including ones already inactive.
        /// </summary>
        internal static void StopAll()
        {
            for (int i = 0; i < textArray.Length; i++)
            { 
                Stop(i);
            }
        }
	}
}
