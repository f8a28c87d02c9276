/*
 * A screen-space meter built from a background, a fill, end caps, up to 20 splitter ticks and
 * optional count text. Callers set the values with SetPercent and SetPosition, then call Update
 * each frame to lay out every sprite from lifeBarBack. ShowProgressFrom starts a red overlay that
 * eases from an old fraction to the current one over about five seconds, and IsProgressDone
 * reports when that finishes.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly
{
	class UIBar
	{
		Sprite lifeBar;
		Sprite showProgress;
		Sprite lifeBarBack;
		Sprite leftcap;
		Sprite rightcap;
		Sprite rightbackcap;
		Sprite leftbackcap;
		/// <summary>
		/// Splitters mark every 5 units, so 20 of them cover up to 100 units.
		/// </summary>
		Sprite[] splitters = new Sprite[20];

		Color fillColor;


		float currUnits = 1;
		float maxUnits = 1;
		float percent = 1;
		TextSprite text;
		float lastPercent;
		float progressPercent;
		float startProgressPercent;
		/// <summary>
		/// A timer of 1 means no progress animation is running.
		/// </summary>
		float timer = 1;

		public UIBar(Color fill, bool showText)
		{
			fillColor = fill;
			showProgress = new Sprite("UI/Meter/fill_grey_02", Game1.content);
			showProgress.RenderMode = Culler.RenderMode.ScreenSpace;
			lifeBar = new Sprite("UI/Meter/fill_grey_02", Game1.content);
			lifeBar.RenderMode = Culler.RenderMode.ScreenSpace;
			lifeBarBack = new Sprite("UI/Meter/meter_bg_02", Game1.content);
			lifeBarBack.Size = new Vector2(50, 18);
			lifeBarBack.RenderMode = Culler.RenderMode.ScreenSpace;
			leftcap = new Sprite("UI/Meter/fill_grey_01", Game1.content);
			leftcap.RenderMode = Culler.RenderMode.ScreenSpace;
			rightbackcap = new Sprite("UI/Meter/meter_bg_03", Game1.content);
			rightbackcap.RenderMode = Culler.RenderMode.ScreenSpace;
			leftbackcap = new Sprite("UI/Meter/meter_bg_01", Game1.content);
			leftbackcap.RenderMode = Culler.RenderMode.ScreenSpace;
			rightcap = new Sprite("UI/Meter/fill_grey_03", Game1.content);
			rightcap.RenderMode = Culler.RenderMode.ScreenSpace;
			
			
			for (int i = 0; i < splitters.Length; i++)
			{
				splitters[i] = new Sprite("UI/Global/whitepixel", Game1.content);
			}

			if (showText)
			{
				text = new TextSprite();
				text.SetFont("SoupOfJustice", Game1.content);
				text.Color = Color.White;
				text.DropShadowColor = Color.Black;
				text.DropShadowDist = 1;
			}
		}

		public void SetBaseSize(Vector2 p)
		{
			lifeBarBack.Size = p;
		}

		public void SetPercent(float cu, float mu)
		{
			currUnits = cu;
			maxUnits = mu;
			// For example, 30 of 120 gives 0.25, and values outside 0..1 are clamped.
			percent = MoreMath.Clamp(currUnits / maxUnits, 0, 1);
			// lastPercent actually holds the previous currUnits, so the text is rebuilt only when
			// the unit count changes.
			if (cu != lastPercent && text != null)
			{
				text.Text = (int)currUnits + "/" + (int)maxUnits;
			}
			lastPercent = currUnits;
		}

		public void SetPosition(Vector2 p)
		{
			Camera camera = ViewContext.Active.camera;
            // The bar renders in screen space, so the world position is converted through the
            // active camera.
            p = camera.WorldToScreen(p);
			lifeBarBack.Position = p;
		}

		public void Update(float delta)
		{
			if (!this.Visible) { return; }

			lifeBar.FilterMode = Sprite.Filter.Point;
			lifeBar.Color = fillColor;
			// The fill is the back's width times percent, and 10 shorter. Its center shifts so its
			// left edge lines up with the back's left edge. With width 50 and percent 0.4, the
			// fill is 20 wide and centered 15 left of the back's center.
			lifeBar.Size = new Vector2(lifeBarBack.Size.X * percent, lifeBarBack.Size.Y - 10);
			lifeBar.Position = lifeBarBack.Position + new Vector2((-lifeBarBack.Size.X * 0.5f) + (lifeBarBack.Size.X * percent * 0.5f), 0);
			lifeBarBack.FilterMode = Sprite.Filter.Point;
			lifeBarBack.Z = 0.1f;
			lifeBar.Z = lifeBarBack.Z + 0.01f;

			leftcap.FilterMode = Sprite.Filter.Point;
			leftcap.Color = this.fillColor;
			leftcap.Size = new Vector2(3, lifeBar.Size.Y);
			leftcap.Position = lifeBar.Position - new Vector2((lifeBar.Size.X + leftcap.Size.X) * 0.5f, 0);
			leftcap.Z = lifeBar.Z;
			// The fill caps are forced hidden on every Update, even after Visible sets them true.
			leftcap.Visible = false;

			leftbackcap.FilterMode = Sprite.Filter.Point;
			leftbackcap.Position = lifeBarBack.Position - new Vector2((lifeBarBack.Size.X + leftbackcap.Size.X) * 0.5f, 0);
			leftbackcap.Scale = Vector2.One;
			leftbackcap.Z = lifeBarBack.Z;


			rightcap.FilterMode = Sprite.Filter.Point;
			rightcap.Color = this.fillColor;
			rightcap.Size = new Vector2(3, lifeBar.Size.Y);
			rightcap.Position = lifeBar.Position + new Vector2((lifeBar.Size.X + rightcap.Size.X) * 0.5f, 0);
			rightcap.Z = lifeBar.Z;
            rightcap.Visible = false;

			rightbackcap.FilterMode = Sprite.Filter.Point;
			rightbackcap.Position = lifeBarBack.Position + new Vector2((lifeBarBack.Size.X + rightbackcap.Size.X) * 0.5f, 0);
            rightbackcap.Scale = Vector2.One;
			rightbackcap.Z = lifeBarBack.Z;


			// The overlay is fully transparent once the animation ends, and red while it runs.
			if (timer >= 1)
			{
				showProgress.Color = new Color(0, 0, 0, 0);
			}
			else
			{
				showProgress.Color = Color.Red;
			}

			showProgress.Z = lifeBar.Z - 0.0001f;
			showProgress.Size = new Vector2(lifeBarBack.Size.X * progressPercent, lifeBar.Size.Y);
			showProgress.Position = lifeBarBack.Position + new Vector2((-lifeBarBack.Size.X * 0.5f) + (lifeBarBack.Size.X * progressPercent * 0.5f), 0);
			showProgress.FilterMode = Sprite.Filter.Point;
			// The timer gains 0.2 per second, so the animation lasts five seconds. progressPercent
			// is updated after sizing, so the overlay draws with the previous frame's value.
			timer += delta * 0.2f;

			if (timer > 1)
			{
				timer = 1;
			}

			progressPercent = MoreMath.Lerp(startProgressPercent, percent, timer);

			if (text != null)
			{
				this.text.RenderMode = lifeBar.RenderMode;
				this.text.Z = lifeBar.Z + 0.02f;
				text.Position = lifeBarBack.Position + new Vector2(0.5f, 0.3f) * lifeBarBack.Size;
                // The text appears only when the fill renders and the animation is past 0.65,
                // about 3.25 seconds in.
                text.Visible = (this.lifeBar.ShouldRender() && timer > 0.65f);
                this.text.Origin = new Vector2(1, 0.5f);
				text.Scale = new Vector2(0.9f);
				text.DropShadowDist = 1;
				// This font replaces the one chosen in the constructor on every frame.
				text.SetFont("BDCartoonShout11", Game1.content);
			}

			int inc = 5;
			// Splitter i sits at (i+1)*5 units from the left edge. With a width of 50 and a
			// maximum of 100, each unit is 0.5 wide, so the first tick is 2.5 in. Ticks beyond
			// currUnits are hidden.
			float distPerInc = lifeBarBack.Size.X / maxUnits;

			for (int i = 0; i < splitters.Length; i++)
			{
				splitters[i].Size = new Vector2(2, lifeBar.Size.Y);
				splitters[i].Z = lifeBar.Z + 0.01f;
				splitters[i].RenderMode = lifeBar.RenderMode;
				splitters[i].FilterMode = Sprite.Filter.Point;

				int curr = (i + 1) * inc;
				if (curr > currUnits || !lifeBar.Visible)
				{
					splitters[i].Hide();
				}
				else
				{
					splitters[i].Visible = lifeBar.Visible;
					splitters[i].Position = lifeBarBack.Position + new Vector2(curr * distPerInc, 0) - new Vector2(lifeBarBack.Size.X * 0.5f, 0);
					splitters[i].Color = new Color(0, 0, 0, 200);
				}

			}
		
		
		
		}

		/// <summary>
		/// Resetting the timer to 0 makes Update ease the overlay from oldPercent to the current
		/// percent.
		/// </summary>
		public void ShowProgressFrom(float oldPercent)
		{
			progressPercent = oldPercent;
			startProgressPercent = oldPercent;
			timer = 0;
		}

		public void Shutdown()
		{
			for (int i = 0; i < splitters.Length; i++)
			{
				splitters[i].Hide();
			}
			Visible = false;
		}

		internal void SetColor(Color color)
		{
			this.fillColor = color;
		}

		/// <summary>
		/// The getter reads only lifeBar. The setter always hides the splitters and text, and
		/// Update shows them again when the bar is visible.
		/// </summary>
		public Boolean Visible
		{
			get { return lifeBar.Visible; }
			set
			{
				lifeBar.Visible = value;
				lifeBarBack.Visible = value;
                showProgress.Visible = value;
				leftcap.Visible = value;
				leftbackcap.Visible = value;
				rightcap.Visible = value;
				rightbackcap.Visible = value;

				for (int i = 0; i < splitters.Length; i++)
				{
					splitters[i].Visible = false;
				}
				if (this.text != null)
					text.Visible = false;
			}
		}

		/// <summary>
		/// This returns true whenever no animation has been started, because the timer begins at 1.
		/// </summary>
		internal bool IsProgressDone()
		{
			if (timer < 1) { return false; }
			return true;
		}
	}

}
