/*
 * Runs the defeat screen after a campaign loss. Init flags every structure of both players for
 * deletion, shows the defeat UI with player 0's character, and starts a full-white flash over the
 * scene. Update fades the flash, eases bloom, saturation and threshold toward targets driven by
 * the timer t, and hides both players' HUDs each frame. B or LeftTrigger sends the game to level
 * select and resets bloom values at once. A or RightTrigger hides the UI, shakes the camera and
 * heads back to the campaign, nudging t above zero so the timed post-processing ramp begins.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	class CampaignLossState : GameState
	{
		InGameScript script = new InGameScript();
		Sprite fader = new Sprite();

		// Death Sequence
		Sprite flasher = new Sprite();
		UIElement defeatUI;

		float startZ = 1;
		Vector2 deathPos;
		/// <summary>
		/// Transition timer. It stays at zero until a continue press bumps it, and from then on
		/// Update advances it by delta.
		/// </summary>
		float t;

		float desiredBloom;
		float desiredSaturation;
		float desiredThreshold;
		int txt = -1;

		float despairTimer;
		int pushCount;

		public override GameStateType StateType()
		{
			return GameStateType.CampaignLoss;
		}
		public CampaignLossState(ContentManager cm)
			: base(cm)
		{
			flasher.SetTexture("whitepixel", content);
			flasher.RenderMode = (Culler.RenderMode)0;
			flasher.Z = 0.95f;
			flasher.Origin = Vector2.Zero;
			flasher.Alpha = 0;
			flasher.Size = new Vector2(2000, 2000);

			fader.SetTexture("fader", cm);
			fader.RenderMode = (Culler.RenderMode)0;
			fader.Origin = Vector2.Zero;
			fader.Size = ViewContext.Active.camera.screenSize;

			defeatUI = UIManager.Load("Content/UI/defeatUI.xml", Game1.content);
		}
		public override void Init()
		{
			defeatUI.Show();
			startZ = 1;

			ViewContext.Active.camera.ZoomSpeed = 1;

			desiredBloom = 0;
			desiredSaturation = 0;
			desiredThreshold = 0;

			pushCount = 0;
			t = 0;
			pushCount = 0;
			flasher.Show();
			flasher.Alpha = 255;
			fader.Alpha = 0;
			fader.Show();

			for (int j = 0; j < 2; j++)
			{
				for (int i = 0; i < Structure.PlayerMap[j].Structures.Count; i++)
				{
					Structure.PlayerMap[j].Structures[i].Delete = true;
				}
			}
			base.Init();

			Texture2D charTex = TextureMgr.GetTexture(Structure.PlayerMap[0].Character.def.texName);
			defeatUI.GetElementByName("char").SetTexture(Structure.PlayerMap[0].Character.def.texName);
			// The character element takes the texture's pixel size, with its origin at the
			// horizontal center and 80% of its height.
			defeatUI.GetElementByName("char").Size = new Vector2(charTex.Width, charTex.Height);
			defeatUI.GetElementByName("char").Sprite.Origin = new Vector2(0.5f, 0.8f);
			deathPos = Structure.PlayerMap[0].commander.Position;
		}

		public override void Update(float delta)
		{
			// Moves alpha a fraction delta of the way to zero each frame, and the byte cast
			// truncates: from 255 with delta 0.016 it drops to 250.
			flasher.Alpha = (byte)MoreMath.Lerp(flasher.Alpha, 0, delta);
			ViewContext.Active.camera.MoveSpeed = 5;

			desiredBloom = MoreMath.Lerp(0, 10, t);
			desiredSaturation = MoreMath.Lerp(0, 4, t);
			desiredThreshold = MoreMath.Lerp(0.9f, 0.1f, t);
			// The target alpha falls from 250 at t = 0 to 100 at t = 1, and is approached with
			// factor delta * 15.
			fader.Alpha = (byte)MoreMath.Lerp(fader.Alpha, (1 - t) * 150 + 100, delta * 15);

			defeatUI.GetElementByName("continuebutton").SetTexture(Game1.GetImageForButton(Buttons.A, Structure.GetPlayer(0).InputDevice));
			defeatUI.GetElementByName("quitbutton").SetTexture(Game1.GetImageForButton(Buttons.B, Structure.GetPlayer(0).InputDevice));

			// The live post-processing values ease toward the desired ones at delta * 2, so the
			// change stays gradual even when the targets move.
			Game1.Bloom = MoreMath.Lerp(Game1.Bloom, desiredBloom, delta * 2);
			Game1.Saturation = MoreMath.Lerp(Game1.Saturation, desiredSaturation, delta * 2);
			Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, desiredThreshold, delta * 2);

			if (t > 1)
			{
				nextState = GameStateType.Campaign;
			}

			// Only a started timer advances. despairTimer counts down, and when it goes below zero
			// it stops the writer text and restarts at 7.
			if (t > 0)
			{
				t += delta;
				despairTimer -= delta;
				if (despairTimer < 0)
				{
					Writer.Stop(txt);
					despairTimer = 7;
				}
			}

			script.Update(delta);
			BoundingBox wbbox = WorldManager.world.Renderable.BoundingBox;
			ViewContext.Active.camera.ClampTo(wbbox);
			for (int j = 0; j < 2; j++)
				Structure.PlayerMap[j].playerUI.Hide();
			base.Update(delta);
		}

		public override void Shutdown()
		{
			defeatUI.Hide();
			Writer.Stop(txt);
			fader.Hide();
			script.Shutdown();
			flasher.Hide();
			base.Shutdown();
		}

		public override void handleGamepadButtonDown(InputDevice index, Buttons b)
		{
			base.handleGamepadButtonDown(index, b);
			if (b == Buttons.LeftTrigger || b == Buttons.B)
			{
				nextState = GameStateType.LevelSelect;
				// Post-processing is put straight back to 1, 1 and 0.7 here rather than eased by
				// Update.
				Game1.Bloom = 1;
				Game1.Saturation = 1;
				Game1.BloomThreshold = 0.7f;
			}
			else if (b == Buttons.A || b == Buttons.RightTrigger)
			{
				defeatUI.Hide();
				ViewContext.Active.camera.Shake(0.2f, 10);
				Game1.input.SetVibration(index, 0.5f, 0.5f, 0.2f);
				// A tiny increment is enough to make t positive, which switches on the timer
				// branch in Update.
				t += 0.0001f;
				nextState = GameStateType.Campaign;
				SoundMgr.PlaySound("Sound/select");
			}
		}
	}
}
