/*
 * Runs the shared flow of a campaign level through three sub-states. In Intro, UpdateIntro steps a
 * numbered stage through the title slide, the versus portraits, dialogue and the objective card
 * until the stage passes 3. In Playing, the subclass's UpdateScript runs each frame and play time
 * is counted outside cutscenes. In Won, a slow-motion finish plays until Update returns true.
 * Subclasses override Init, UpdateIntro and UpdateScript and advance the intro with NextStage,
 * which gamepad presses also call; Init must run before the first Update, and Shutdown releases
 * the UI.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly.Campaign
{
	class Script
	{
		Sprite filter;
		Sprite frame;
		protected UIElement campaignUI;
		BouncyArrow bouncyArrow;
		ElementHighlighter elementHighligher;

		protected InGameScript ingameScript = new InGameScript();
		protected GoalShower goalShower = new GoalShower();
		protected float stageTime;
		/// <summary>
		/// Intro stage: 0 slides the title in, 1 shows the versus portraits, 2 is left to
		/// subclasses for dialogue, 3 shows the objective card, and 4 or more ends the intro.
		/// </summary>
		protected int stage = 0;
		/// <summary>
		/// Seconds of play time allowed for the speed star; subclasses set it in Init.
		/// </summary>
		protected float fastTime = 120;
		float playTime = 0;
		bool wasWaitingOnSubmitButton = false;
		/// <summary>
		/// One flag per whoosh sound in stage 1, so each one plays once.
		/// </summary>
		bool[] whooshes = new bool[3];
		/// <summary>
		/// Resting Y of the portraits, read in the constructor; a speaking portrait is raised 40
		/// above it.
		/// </summary>
		float initialPortraitY;
		/// <summary>
		/// When true, the Objective element is shown during play; when false, it is hidden.
		/// </summary>
		protected bool hideP2UI = true;

		SubState subState = SubState.Intro;
		bool introDone = false;
		float totalTime = 0;

		protected string princess = "Units/Princess/princess_lg";
		protected string brother = "Units/Avatar/body";
		protected string uncle = "Units/uncle";
		protected string dad = "Units/dad";
		protected string grunt = "Units/bruiser";
		protected string minionette = "Units/minionette";

		/// <summary>
		/// Set in Init to the world box with Max.Y extended by 300, and applied to the camera at
		/// the end of every Update.
		/// </summary>
		protected BoundingBox cameraBounds;

		/// <summary>
		/// Skips the victory music and the slow motion; UpdateAfterWin then returns true on its
		/// first call.
		/// </summary>
		protected bool skipSlowMo = false;
		float savorTime;

		/// <summary>
		/// Efficiency at or above this earns the second star: 0.74 does, 0.73 does not.
		/// </summary>
		public static float EfficiencyStarThreshold = 0.74f;

		/// <summary>
		/// Builds the additive tint filter at Z 0.5 and the dark frame at Z 0.6, loads the campaign
		/// UI, records the portrait Y and hides the UI until Init shows it.
		/// </summary>
		public Script()
		{
			elementHighligher = new ElementHighlighter();

			filter = new Sprite();
			filter.SetTexture("UI/Global/whitepixel");
			filter.BlendMode = BlendMode.Additive;
			filter.Size = ViewContext.Active.camera.screenSize;
			filter.RenderMode = Culler.RenderMode.ScreenSpace;
			filter.Z = 0.50f;

			frame = new Sprite();
			frame.SetTexture("UI/Global/fade_dark_frame");
			frame.Size = ViewContext.Active.camera.screenSize - new Vector2(0, 50);
			frame.Origin = Vector2.Zero;
			frame.RenderMode = Culler.RenderMode.ScreenSpace;
			frame.Z = 0.6f;

			campaignUI = UIManager.Load("Content/UI/campaignUI.xml", Game1.content);
			campaignUI.GetElementByName("check").Sprite.Alpha = 0;
			initialPortraitY = campaignUI.GetElementByName("player1").ScreenPosition.Y;
			campaignUI.Hide();

			bouncyArrow = new BouncyArrow();
		}

		#region UI-methods

		protected void PointArrowAt(Vector2 p, BouncyArrow.Direction d)
		{
			bouncyArrow.PointArrowAt(p, d);
		}
		protected void PointArrowAt(Vector2 p)
		{
			bouncyArrow.PointArrowAt(p, BouncyArrow.Direction.Bottom);
		}

		protected void HideArrow()
		{
			bouncyArrow.HideArrow();
		}

		protected void HideBigName()
		{
			campaignUI.GetElementByName("Mission").Hide();
		}
		protected void UpdateGoal(string str)
		{
			campaignUI.GetElementByName("BigObjectiveText").Text = str;
			campaignUI.GetElementByName("ObjectiveText").Text = str;
		}
		#endregion

		protected void NextStage()
		{
			// Can't go when waiting for a person to read
			if(ingameScript.SubmitButton(Buttons.A))
				return;

			stageTime = 0;
			stage++; 

			// Moving into stage 3 closes the in-game dialogue and stops all writers.
			if (stage == 3)
			{
				ingameScript.Shutdown();
				Writer.StopAll();
			}
		}

		/// <summary>
		/// The comparison is strict: with fastTime 120, 119.9 seconds earns the star and 120 does
		/// not.
		/// </summary>
		public bool GetSpeedStar()
		{
			return playTime < fastTime;
		}

		#region Overrides

		/// <summary>
		/// Returns true once stage is 4 or more, which switches Update to Playing; until then it
		/// animates the UI for the current stage.
		/// </summary>
		protected virtual bool UpdateIntro(float delta)
		{
			Player computer = Structure.PlayerMap[0];
			Player player = Structure.PlayerMap[1];

			Camera camera = ViewContext.Active.camera;
			Scenery scenery = Game1.scenery;


			if (Writer.IsWaitingOnSubmitButton())
			{
				Writer.Text text = Writer.GetCurrentTextLine();

				SetColorOn("player1", Color.White);
				SetColorOn("player2", Color.White);

				// Fade out non-talking person
				for (int indx = 0; indx < 2; indx++)
				{
					string playerName = "player1";
					if (indx == 1) playerName = "player2";

					// Raises the speaking side by 40: flip 1 lifts player1, flip -1 lifts player2,
					// and the other portrait eases back to its resting Y.
					float targetY = initialPortraitY; 
					if (text.flip == 1 && indx == 0) targetY -= 40;
					if (text.flip == -1 && indx == 1) targetY -= 40;


					Vector2 pos = campaignUI.GetElementByName(playerName).ScreenPosition;
					pos.Y = MoreMath.Lerp(pos.Y, targetY, delta * 10);
					campaignUI.GetElementByName(playerName).ScreenPosition = pos;
				}
			}

			// Slide big name out the way
			UIElement bigName = campaignUI.GetElementByName("Mission"); 
			// Cycles the button sprite through frames 0, 1 and 2, changing every tenth of a
			// second; at totalTime 0.25 it shows frame 2.
			bigName.GetElementByName("button").Sprite.CurrAnimation = (int)((totalTime * 10)) % 3;

			if (stage >= 2)
			{
				bigName.ScreenPosition = Vector2.Lerp(bigName.ScreenPosition, new Vector2(0, -200), delta * 10);
		
			}

			// Target alpha for the Fader backdrop: 240 in stages 1 and 2, otherwise 0, and 0
			// whenever a highlight is visible.
			byte goalFadeEndAlpha = 0;
			switch(stage)
			{
				case 0:
					{
						bigName.ScreenPosition = Vector2.Lerp(bigName.ScreenPosition, new Vector2(0, 120), delta*10);
						break;
					}
				case 1:
					{
						goalFadeEndAlpha = 240;
						bigName.ScreenPosition = Vector2.Lerp(bigName.ScreenPosition, new Vector2(0, 125), delta * 10);
						campaignUI.GetElementByName("player1").Show();

			
						if (!whooshes[0])
						{
							SoundMgr.PlaySound("Sound/whoosh", 0.5f, -0.5f, 0);
							whooshes[0] = true;
						}

						if (stageTime > 0.250f)
						{
							campaignUI.GetElementByName("VS").Show();
							if (!whooshes[1])
							{
								SoundMgr.PlaySound("Sound/whoosh", 0.5f, -0.25f, 0);
								whooshes[1] = true;
							}
						}

						if (stageTime > 0.5f)
						{
							campaignUI.GetElementByName("player2").Show();
							if (!whooshes[2])
							{
								SoundMgr.PlaySound("Sound/whoosh", 0.5f, -0.5f, 0);
								whooshes[2] = true;
							}
						}
						break;
					}
				case 2:
					{
						goalFadeEndAlpha = 240;
						campaignUI.GetElementByName("player1").Show();

						campaignUI.GetElementByName("player2").Show();

						campaignUI.GetElementByName("VS").Hide();
						campaignUI.GetElementByName("player1").GetElementByName("flag").Hide();
						campaignUI.GetElementByName("player2").GetElementByName("flag").Hide();
						break;
					}
				case 3:
					{
						goalFadeEndAlpha = 0;
						// The Visible checks make the whoosh and cloth-drop sounds play only on
						// the first frame of stage 3, before the elements change state.
						if (campaignUI.GetElementByName("player1").Visible)
						{
							SoundMgr.PlaySound("Sound/whoosh", 0.5f, -0.5f, 0);
						}

						campaignUI.GetElementByName("player1").Hide();
						campaignUI.GetElementByName("player2").Hide();
						if (!campaignUI.GetElementByName("BigObjective").Visible)
						{
							SoundMgr.PlaySound("Sound/clothdrop", 0.7f, 0, 0);
						}
						campaignUI.GetElementByName("BigObjective").Show();
						break;
					}
				default:
					break;
			}


			elementHighligher.Update(delta);
			if (elementHighligher.Visible)
				goalFadeEndAlpha = 0;

			// Fades towards the target at delta * 25 and truncates the result to a byte.
			campaignUI.GetElementByName("Fader").Sprite.Alpha = (byte)MoreMath.Lerp(campaignUI.GetElementByName("Fader").Sprite.Alpha,
				goalFadeEndAlpha, delta * 25);

			if (stage >= 4)
			{
				campaignUI.GetElementByName("BigObjective").Hide(); 
				bigName.Hide();

				if (stage == 2)
				{
					player.HQ.damageFlasher.Alpha = (byte)MoreMath.Lerp(255, 0, MoreMath.Clamp(stageTime, 0, 1));
				}

				camera.SetDesiredZoom(0.65f);
				GameState.SetWideScreen(0);
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// While a cutscene runs, this letterboxes, tints and frames the view, raises bloom, and
		/// freezes player 0's commander and UI. On the first frame after the cutscene ends, it
		/// gives movement and UI back.
		/// </summary>
		private void UpdateInGameCutScene()
		{
			// Turns out InCutScene depends on introDone
			if (InCutscene())
			{

				GameState.SetWideScreen(50);
				filter.Alpha = 55;

				frame.Alpha = 255;
				frame.Show();

				Game1.Bloom = 1.2f;
				Game1.BloomThreshold = 0.6f;
				Game1.Blur = 10;

				Structure.PlayerMap[0].commander.DoMovement = false;
				Structure.PlayerMap[0].HideAllUI();
			}
			if (wasWaitingOnSubmitButton && !InCutscene())
			{
				Structure.PlayerMap[0].commander.DoMovement = true;
				Structure.PlayerMap[0].ShowAllUI();
			}
			wasWaitingOnSubmitButton = InCutscene();
		}

		/// <summary>
		/// Called every frame with the current winner or null; returns true only in the Won state,
		/// once the after-win sequence has finished.
		/// </summary>
		public bool Update(float delta, Player winner)
		{
			Camera camera = ViewContext.Active.camera;

			totalTime += delta;

			bouncyArrow.Update(delta);
			goalShower.Update(delta);
			ingameScript.Update(delta);

			bool win = false;

			campaignUI.GetElementByName("button").SetTexture(Game1.GetImageForButton(Buttons.A,
				Structure.PlayerMap[0].InputDevice));

			stageTime += delta;

			switch (subState)
			{
				case SubState.Intro:
					// Update return is true when it is done
					introDone = UpdateIntro(delta);
					if (introDone) subState = SubState.Playing;

					// During the intro, gold income is zeroed and player 0's input is disabled
					// every frame.
					Structure.PlayerMap[0].AutoGoldMod = 0;
					Structure.PlayerMap[1].AutoGoldMod = 0;

					GameState.SetWideScreen(50);

					Structure.PlayerMap[0].InputEnabled = false;
					// Stage 0 holds the camera on the world centre with the intro bloom settings.
					if (stage == 0)
					{
						Game1.Blur = 3;
						Game1.Bloom = 1;
						Game1.BloomThreshold = 0.25f;
						camera.SetDesiredCenter(WorldManager.world.Center);
						camera.SetDesiredZoom(0.65f);
					}
					break;
				case SubState.Playing:

					frame.Hide();
					// Lowers the tint by 1 alpha per frame until it reaches 0;
					// UpdateInGameCutScene sets it back to 55 during a cutscene.
					if (filter.Alpha > 0) filter.Alpha--;

					if (hideP2UI)
					{
						campaignUI.GetElementByName("Objective").Show();
					}
					else
					{
						campaignUI.GetElementByName("Objective").Hide();
					}

					GameState.SetWideScreen(0);

					ViewContext.Active.camera.ZoomSpeed = 1.25f;
					ViewContext.Active.camera.MoveSpeed = 1;
					UpdateScript(delta);
					UpdateInGameCutScene();


					// Only time outside cutscenes and pauses counts toward the speed star; the UI
					// shows what is left of fastTime.
					if (!InCutscene() && !GOUpdater.Paused) playTime += delta;

					Structure.PlayerMap[0].playerUI.SetCurrTime(fastTime - playTime);

					// FirstUpdateOnWinner runs once, on the frame the state becomes Won.
					if (winner != null)
					{
						subState = SubState.Won;
						FirstUpdateOnWinner(winner);
					}

					break;
				case SubState.Won:
					Structure.PlayerMap[1].HideAllUI();
					Structure.PlayerMap[0].ShowAllUI();

					if (winner == Structure.PlayerMap[0])
						win = UpdateAfterPlayerWin(delta);
					else if (winner == Structure.PlayerMap[1])
						win = UpdateAfterPlayerLoss(delta);

					UpdateInGameCutScene();
					break;
			}

			// ClampTo has to be after SetDesiredZoom
			camera.ClampTo(cameraBounds);

			return win;
		}

		private void SetColorOn(string p, Color color)
		{
			UIElement frame = campaignUI.GetElementByName(p);
			frame.GetElementByName("portraitpos").Color = color;
			frame.GetElementByName("name").Color = color;
		}

		/// <summary>
		/// Only a player-0 win shows the check, plays victory music and stores the star array in
		/// the end-round state; battle music fades out for either winner.
		/// </summary>
		public virtual void FirstUpdateOnWinner(Player winner)
		{
			if (winner == Structure.PlayerMap[0])
			{
				campaignUI.GetElementByName("check").Sprite.Alpha = 255;
				if (!skipSlowMo) SoundMgr.PlaySound("Sound/victorymusic", 1, 0, 0);

				((GameState.GetState(GameStateType.EndRound) as CampaignEndState).stars) = GetNumStars();
			}

			BattleMusic.StopWithFade();
		}

		/// <summary>
		/// Counts savorTime from the first Won frame. For its first 3 seconds time runs at 0.35
		/// speed and bloom eases up, and it reports done after 4 seconds.
		/// </summary>
		private bool UpdateAfterWin(float delta)
		{
			savorTime += delta;
			Game1.timeMod = 1;

			if (!skipSlowMo)
			{
				if (TryGetWinner() != null)
				{
					// The loser's ID is the other of 0 and 1: winner 1 gives loser 0.
					Player loser = Structure.GetPlayer((TryGetWinner().ID + 1) % 2);
					if (loser.HQ != null)
						ViewContext.Active.camera.SetDesiredCenter(loser.HQ.Position);
				}

				ViewContext.Active.camera.SetDesiredZoom(1.2f);
				if (savorTime < 3)
				{
					Game1.timeMod = 0.35f;
					Game1.Bloom = MoreMath.Lerp(Game1.Bloom, 2, delta * 5);
					Game1.BloomThreshold = MoreMath.Lerp(Game1.BloomThreshold, 0.8f, delta * 5);
				}
			}

			if (savorTime > 4 || skipSlowMo)
				return true;

			return false;
		}

		public virtual bool UpdateAfterPlayerWin(float delta)
		{
			return UpdateAfterWin(delta);
		}
		public virtual bool UpdateAfterPlayerLoss(float delta)
		{
			return UpdateAfterWin(delta);
		}

		/// <summary>
		/// The base version clears any highlight every frame, so a subclass that calls it last ends
		/// a highlight it started earlier in the same frame.
		/// </summary>
		protected virtual void UpdateScript(float delta)
		{
			EndHighlightElement();
		}

		#endregion

		/// <summary>
		/// Index 1 fills the player2 panel and any other index fills player1; the texture is loaded
		/// to size the portrait, which is anchored at its bottom centre.
		/// </summary>
		protected void UpdateOpponent(int i, string name, string texture)
		{
			string playerName = "player1";
			if (i == 1) playerName = "player2";

			campaignUI.GetElementByName(playerName).GetElementByName("nametext").Text = name;

			Texture2D tex = TSContentMgr.LoadTexture(texture);
			campaignUI.GetElementByName(playerName).GetElementByName("portraitpos").SetTexture(texture);
			campaignUI.GetElementByName(playerName).GetElementByName("portraitpos").Sprite.Origin = new Vector2(0.5f, 1);
			campaignUI.GetElementByName(playerName).GetElementByName("portraitpos").Size = new Vector2(tex.Width, tex.Height);
			campaignUI.GetElementByName(playerName).GetElementByName("portraitpos").Sprite.Alpha = 255;
		}

		/// <summary>
		/// Subclasses set player characters before calling this, since it reads each player's
		/// Character for the portraits.
		/// </summary>
		public virtual void Init()
		{
			filter.Show();
			filter.Color = new Color(205, 169, 100, 60);
			filter.Origin = new Vector2(0);

			frame.Show();
			frame.Alpha = 255;
			frame.DrawIterations = 1;
			frame.Position = new Vector2(0, 75);
			frame.Size = ViewContext.Active.camera.screenSize - new Vector2(0, 150);

			playTime = 0;

			campaignUI.Show();

			campaignUI.GetElementByName("Objective").Hide();
			campaignUI.GetElementByName("BigObjective").Hide();
			campaignUI.GetElementByName("VS Container").Hide();
			campaignUI.GetElementByName("Fader").Sprite.Alpha = 0;

			UpdateGoal("Destroy Enemy HQ!");

			for (int i = 0; i < 2; i++)
			{
				Player p = Structure.PlayerMap[i];
				if (p.Character != null)
				{
					UpdateOpponent(i, p.Character.def.name, p.Character.def.texName);
				}
			}

			// Campaign levels are looked up first; a -1 result falls back to the multiplayer list.
			int levelIndex = Levels.GetLevelIndexFor(WorldManager.world.Name);
			if (levelIndex == -1)
			{
				levelIndex = Levels.GetMultiplayerLevelIndexFor(WorldManager.world.Name);
				campaignUI.GetElementByName("BigName").Text = Levels.multiplayerLevelInfos[levelIndex].uncompletedName;
			}
			else
			{
				campaignUI.GetElementByName("BigName").Text = Levels.levelInfos[levelIndex].uncompletedName;
			}

			ViewContext.Active.camera.Zoom = 0.85f;
			ViewContext.Active.camera.ZoomSpeed = 1;
			ViewContext.Active.camera.MoveSpeed = 2.5f;

			ViewContext.Active.camera.SetCenter(new Vector2(1024,512));

			GameState.SetWideScreen(50);
			cameraBounds = WorldManager.world.BBox;
			cameraBounds.Max.Y += 300;			
		}

		public virtual void Shutdown()
		{
			EndHighlightElement();
			frame.Hide();
			filter.Hide();
			// Restores movement for both commanders, which UpdateInGameCutScene can leave disabled
			// for player 0.
			Structure.PlayerMap[0].commander.DoMovement = true;
			Structure.PlayerMap[1].commander.DoMovement = true;
			UIManager.UnLoad(campaignUI);

			bouncyArrow.Shutdown();
			goalShower.Shutdown();
		}

		/// <summary>
		/// An HQ that is null or flagged for deletion counts as destroyed; player 0 is checked
		/// first, so if both are gone player 1 wins.
		/// </summary>
		internal virtual Player TryGetWinner()
		{
			if (Structure.PlayerMap[0].HQ == null || Structure.PlayerMap[0].HQ.Delete)
			{
				return Structure.PlayerMap[1];
			}
			else if (Structure.PlayerMap[1].HQ == null || Structure.PlayerMap[1].HQ.Delete)
			{
				return Structure.PlayerMap[0];
			}
			return null;
		}
		/// <summary>
		/// Star 0 is always set, star 1 needs efficiency of at least EfficiencyStarThreshold, and
		/// star 2 is the speed star; efficiency 0.8 after 100 of 120 seconds gives all three.
		/// </summary>
		internal bool[] GetNumStars()
		{
			bool[] ret = new bool[3];
			ret[0] = true;

			Player p = Structure.PlayerMap[0];
			float efficiency = p.GetEfficiency();

			if (efficiency >= EfficiencyStarThreshold)
				ret[1] = true;
			ret[2] = GetSpeedStar();

			return ret;
		}

		/// <summary>
		/// Any button on any device tries to advance the stage, subject to NextStage's reading
		/// guard.
		/// </summary>
		internal void handleGamepadButtonDown(InputDevice i, Buttons button)
		{
			NextStage();
		}

		public void StartHighlightElement(Vector2 worldPos, string name)
		{
			StartHighlightElement(worldPos, name, new Vector2(2), 1, false);
		}

		public void StartHighlightElement(Vector2 worldPos, string name, Vector2 scale, float zoom, bool bigger)
		{
			elementHighligher.Start(worldPos, name, scale, zoom, bigger);
		}
		public void EndHighlightElement()
		{
			elementHighligher.End();
		}

		/// <summary>
		/// True while the writer waits for a press, the in-game dialogue is unfinished, or the
		/// intro is running.
		/// </summary>
		internal bool InCutscene()
		{
			if (Writer.IsWaitingOnSubmitButton() || !ingameScript.Done) return true;
			if (!introDone) return true;
			return false;
		}
		private enum SubState
		{
			Intro,
			Playing,
			Won
		}
	}
}
