/*
 * Scripts a campaign boss fight against player 1, who is given the "Uncle" character and an
 * AirshipBoss object whose ReturnTarget now decides the AI's targets. Init sets up both players,
 * the boss, six rain effects and a looping rain sound. UpdateIntro plays the arrival dialogue.
 * UpdateScript runs every frame: it steers the camera by elapsed time, advances bossStage when
 * player 1 loses a non-missile structure, and lays out the rain. numStructs is refreshed at the
 * end of each UpdateScript so the next frame compares against it. After a win by player 0,
 * UpdateAfterPlayerWin sinks the airship with splashes.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;

namespace Fly.Campaign
{
	class FightAirshipBoss : Script
	{
		/// <summary>
		/// Created in Init. Its stage field is driven from here: -2 at creation, -1 during the
		/// first 5 seconds of the script, 0 afterwards, and 1 once bossStage reaches 1.
		/// </summary>
		AirshipBoss airshipBoss = null;
		float warheadTime = 60;
		float moreWarheadDelay = 5;
		SoundMgr.SoundInstance rainSnd;
		GEffect[] rain = new GEffect[6];
		Sprite lightning = null;
		int numActiveWarheads = 0;
		/// <summary>
		/// Player 1's structure count without MassiveMissileBase, as of the previous UpdateScript.
		/// A drop against the live count marks a destroyed structure.
		/// </summary>
		int numStructs = 0;
		/// <summary>
		/// Script phase: 0 until the first structure loss and its line finish, 1 afterwards, and 2
		/// after a further stateChange line completes.
		/// </summary>
		int bossStage = 0;
		MassiveMissileBase firstWarhead = null;
		/// <summary>
		/// Dialogue line whose completion advances bossStage. It is non-null while pending, and
		/// while it is not done the camera frames the airship in widescreen.
		/// </summary>
		InGameScript.Line stateChange = null;
		InGameScript.Line arrive = null, arrive2 = null, warheadIntro = null;
		bool startAddWarheadCountdown = false;
		InGameScript.Line evasive = null;
		/// <summary>
		/// Seconds since UpdateScript first ran. It times the opening shake and close-up.
		/// </summary>
		float timeElapsed = 0;
		/// <summary>
		/// Accumulates time after the win. A splash spawns each time it passes 0.25 s.
		/// </summary>
		float splashTime = 0;
		public FightAirshipBoss()
		{
			fastTime = 300;
		}
		public override void Init()
		{
			// Slot 1 is the AI opponent and slot 0 the other side.
			Player uncle = Structure.PlayerMap[1];
			uncle.Character = CharacterSelectUI.GetCharacter("Uncle");
			Player minionette = Structure.PlayerMap[0];
			// After each ID change, RefreshGoIDMapFor must be called so ID lookups find the
			// commander under its new ID. Player 1's commander gets the same treatment with ID 3
			// below.
			minionette.commander.ID = 11;
			GOUpdater.RefreshGoIDMapFor(minionette.commander);
			uncle.ai.globalBehaviors.Add(new ActivateStructureBehavior(uncle.ai));

			// The opponent starts passive and with no gold. Init gives gold modifiers of 1 here
			// and 2 to player 0, but UpdateScript swaps these to 2 and 1 every frame.
			uncle.ai.EnableAggression = false;
			uncle.ai.OpeningBookGoldTarget = 0;
			uncle.ai.Difficulty = 2;
			uncle.AutoGoldMod = 1;
			uncle.Gold = 0;

			minionette.AutoGoldMod = 2;
			if (uncle.HQ != null)
			{
				uncle.HQ.Delete = true;
				uncle.RemoveStructure(uncle.HQ);
			}

			airshipBoss = new AirshipBoss();
			airshipBoss.Position = new Vector2(1325, 650);
			airshipBoss.stage = -2;
			GOUpdater.Add(airshipBoss);

			// From here on the opponent AI picks its targets through the airship's ReturnTarget.
			uncle.ai.targetEvalFunction = airshipBoss.ReturnTarget;

			// Baseline counts, so the first UpdateScript comparison doesn't see a false structure
			// loss.
			numActiveWarheads = GOUpdater.GetAllObjsByType(CannonObjType.MassiveMissile).Count;
			numStructs = CountIgnoreMassiveMissile();
			uncle.commander.Position = uncle.HQ.Position + new Vector2(0, -300);
			uncle.commander.ID = 3;
			GOUpdater.RefreshGoIDMapFor(uncle.commander);

			// All six rain effects load from the same file. Their scale, colour, position and
			// depth are set every frame in UpdateScript.
			for (int i = 0; i < rain.Length; ++i)
			{
				rain[i] = GEffect.LoadEffectFromFile("Content/Effects/rain.txt", Game1.content);
				rain[i].Show();
				rain[i].Start();
			}

			// Looping rain sound at volume 0.75; Shutdown stops and disposes it.
			rainSnd = SoundMgr.GetInstance("Sound/rain");
			rainSnd.IsLooped = true;
			rainSnd.Play();
			rainSnd.Volume = 0.75f;
			base.Init();
		}
		/// <summary>
		/// Counts player 1's structures that aren't MassiveMissileBase, so warheads don't count
		/// toward the loss check.
		/// </summary>
		int CountIgnoreMassiveMissile()
		{
			int cnt = 0;
			for (int i = 0; i < Structure.PlayerMap[1].Structures.Count; ++i)
			{
				if (!(Structure.PlayerMap[1].Structures[i] is MassiveMissileBase))
				{
					++cnt;
				}
			}
			return cnt;
		}
		protected override bool UpdateIntro(float delta)
		{
			Camera cam = ViewContext.Active.camera;
			Player minionette = Structure.PlayerMap[1];
			Player uncle = Structure.PlayerMap[0];
			switch (this.stage)
			{
				// The first line plays, and once it is done three more lines are queued. The
				// highlight shows from the end of the first line until the last of the three ends,
				// at which point the intro moves on.
				case 2:
					if (arrive == null)
					{
						arrive = ingameScript.AddLineAtCurrTime(0.0f, "Another warship?", true, null, 1);
					}
					if (ingameScript.IsLineDone(arrive))
					{
						// arrive2 guards the queueing so the three lines are added once, not every
						// frame.
						if (arrive2 == null)
						{
							warheadIntro = ingameScript.AddLineAtCurrTime(0.0f, "Wrong!", true, null, -1);
							ingameScript.AddLineAtCurrTime(0.0f, "Minionette modified the design!", true, null, -1);
							arrive2 = ingameScript.AddLineAtCurrTime(0.0f, "It's now a giant airship!", true, null, -1);
						}
					}
					if (ingameScript.IsLineDone(arrive))
					{
						StartHighlightElement(new Vector2(1625, 800), "Enemy Airship!", new Vector2(1.5f), 1, true);
					}
					if (ingameScript.IsLineDone(arrive2))
					{
						EndHighlightElement();
						NextStage();
					}
					break;
			}

			return base.UpdateIntro(delta);
		}
		protected override void UpdateScript(float delta)
		{
			Player minionette = Structure.PlayerMap[0];
			Player uncle = Structure.PlayerMap[1];
			Camera cam = ViewContext.Active.camera;
			AI ugh = uncle.ai;
			minionette.AutoGoldMod = 1;
			uncle.AutoGoldMod = 2;

			// For the first 5 s: strong shake, close-up on the airship and boss stage -1. From 5
			// to 10 s: weaker shake. After that the camera sits 80% of the way from player 0's HQ
			// to player 1's.
			if (timeElapsed < 5)
			{
				ViewContext.Active.camera.Shake(0.5f, 5);
				airshipBoss.stage = -1;
			}
			else if (timeElapsed < 10)
			{
				ViewContext.Active.camera.Shake(0.5f, 2);
			}

			if (timeElapsed < 5)
			{
				ViewContext.Active.camera.SetDesiredCenter(airshipBoss.Position + new Vector2(350, 150));
				ViewContext.Active.camera.SetDesiredZoom(0.9f);
			}
			else
			{
				ViewContext.Active.camera.SetDesiredCenter(Vector2.Lerp(minionette.HQ.Position, uncle.HQ.Position, 0.8f));
				ViewContext.Active.camera.SetDesiredZoom(0.65f);
			}
			cameraBounds.Min.Y -= 600;

			timeElapsed += delta;
			// Keeps player 1's HQ just behind the terrain base depth each frame.
			uncle.HQ.Renderable.Z = Terrain.BaseZ - 0.01f;
			switch (bossStage)
			{
				case 0:
					if (timeElapsed > 5)
					{
						airshipBoss.stage = 0;
					}
					// numStructs still holds last frame's count, so going from 5 to 4 queues the
					// line. The null check stops it from repeating while the line is pending.
					if (numStructs > CountIgnoreMassiveMissile() && stateChange == null)
					{
						stateChange = ingameScript.AddLineAtCurrTime(0.2f, "Engage full attack pattern!", true, this.uncle);
					}
					if (stateChange != null)
					{
						if (stateChange.Done)
						{
							bossStage = 1;
							airshipBoss.stage = 1;
							stateChange = null;
							// When the line finishes, an HQ at level 0 or below is upgraded and
							// gold is set to 20.
							if (uncle.HQ.Level <= 0)
							{
								uncle.HQ.Upgrade(true);
								uncle.Gold = 20;
							}
						}
					}
					break;
				case 1:
					// Advances to stage 2 only when a pending stateChange line finishes, topping
					// gold up to at least 270: 120 becomes 270, while 300 is kept.
					if (stateChange != null)
					{
						if (stateChange.Done)
						{
							if (uncle.Gold < 270)
							{
								uncle.Gold = 270;
							}
							bossStage = 2;
							stateChange = null;
						}
					}
					break;
				case 2:
					break;
			}

			// This runs after the earlier camera calls in the same frame, so while a stage line
			// plays, its zoom of 1.1 and airship centre win. Otherwise the widescreen bars are
			// removed.
			if (stateChange != null)
			{
				if (!stateChange.Done)
				{
					GameState.SetWideScreen(50);
					cam.SetDesiredZoom(1.1f);
					cam.SetDesiredCenter(airshipBoss.Position + new Vector2(400, 150));
				}
			}
			else
			{
				GameState.SetWideScreen(0);
			}
			// Rain layers change by index. Scale goes from 2.5 down to 1.25, alpha from 200 down
			// to 150, and x from 800 in steps of 50. The parallax index is i/2 (0,0,1,1,2,2).
			// Layers 0–3 take the Z of the last background layer plus 0.0001, and layers 4–5 the Z
			// of the layer before it.
			for (int i = 0; i < rain.Length; ++i)
			{
				rain[i].Scale = new Vector2(2.5f - (i * 0.25f));
				rain[i].Color = new Color(225, 210, 255, 200 - (i * 10));
				// Only layer 0 leaves ParticleTransform off.
				if (i > 0)
				{
					rain[i].ParticleTransform = true;
				}
				else
				{
					rain[i].ParticleTransform = false;
				}
				rain[i].Position = new Vector2(800 + (i * 50), 150) + Scenery.GetParallaxFactor(i / 2);
				DebugDraw.DrawCircle(rain[i].Position, 10, Color.Green);
				int lastLayer = Game1.scenery.backgroundLayers.Count;
				rain[i].Z = Game1.scenery.backgroundLayers[lastLayer - 1 - (i / 4)].Z + 0.0001f;
			}

			// Refreshed last, so the next frame's loss check compares against this frame.
			numActiveWarheads = GOUpdater.GetAllObjsByType(CannonObjType.MassiveMissile).Count;
			numStructs = CountIgnoreMassiveMissile();

			base.UpdateScript(delta);
		}
		/// <summary>
		/// Releases the sound and rain effects created in Init and flags the airship for deletion.
		/// </summary>
		public override void Shutdown()
		{
			rainSnd.Stop();
			rainSnd.Dispose();
			for (int i = 0; i < rain.Length; ++i)
			{
				rain[i].Dispose();
			}
			airshipBoss.Delete = true;
			base.Shutdown();
		}
		public override void FirstUpdateOnWinner(Player winner)
		{
			// Taunt lines are queued only when player 0 wins.
			if (winner == Structure.PlayerMap[0])
			{
				ingameScript.AddLineAtCurrTime(2.0f, "Nooooooo!", true, uncle);
				ingameScript.AddLineAtCurrTime(2.0f, "You'll pay for this!", true, uncle);
			}
			base.FirstUpdateOnWinner(winner);
		}
		public override bool UpdateAfterPlayerWin(float delta)
		{
			// Each second the airship drops 50 units, and player 1's commander moves 100 right and
			// 50 up. A splash spawns every 0.25 s at y 1024 and a random x within 1024 units right
			// of the airship's X.
			splashTime += delta;
			airshipBoss.Position += new Vector2(0, 50) * delta;
			Structure.PlayerMap[1].commander.Position += new Vector2(100, -50) * delta;
			if (splashTime > 0.25f)
			{
				splashTime = 0;
				GEffect xsplash = GEffect.LoadEffectFromFile("Content/Effects/splash.txt", Game1.content);
				xsplash.Position = new Vector2(Game1.RandMinMax(airshipBoss.Position.X, airshipBoss.Position.X + 1024), 1024);
				xsplash.Z = Terrain.BaseZ + 0.001f;
				xsplash.Scale = new Vector2(Game1.RandMinMax(1.5f, 2.5f));
				xsplash.Show();
				xsplash.Start();
				xsplash.Release();
			}
			
			// The post-win sequence ends once the airship's Y passes 954. Until then the camera
			// keeps shaking.
			if (airshipBoss.Position.Y > 954)
			{
				return true;
			}
			else
			{
				ViewContext.Active.camera.Shake(delta * 2, 5);
			}
			
			return base.UpdateAfterPlayerWin(delta);
		}
		public override bool UpdateAfterPlayerLoss(float delta)
		{
			return base.UpdateAfterPlayerLoss(delta);
		}
	}
}
