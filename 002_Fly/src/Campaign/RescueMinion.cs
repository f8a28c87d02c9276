/*
 * Scripts a campaign level against the Minionette character on top of the shared Script flow. Init
 * sets up the enemy AI and looks up two level objects by ID. UpdateIntro queues and follows the
 * stage-2 dialogue. UpdateScript restores gold income once play begins. The base class decides
 * when each override runs and when the intro ends.
 */
using Microsoft.Xna.Framework;

namespace Fly.Campaign
{
	class RescueMinion : Script
	{
		GameObj minion;
		Structure anchor;
		InGameScript.Line arrive2;
		InGameScript.Line arrive; 
		InGameScript.Line minionIntro;
		InGameScript.Line shutup;

		public override void Init()
		{
			// The speed star needs under 240 seconds of non-cutscene play time.
			fastTime = 240;
			Player enemy = Structure.PlayerMap[1];

			// The character is set before base.Init, because base.Init fills the opponent
			// portraits from each player's Character.
			enemy.Character = CharacterSelectUI.GetCharacter("Minionette");
			Player player = Structure.PlayerMap[0];
			enemy.ai = new AI(enemy, player, WorldManager.world);
			enemy.ai.globalBehaviors.Add(new ActivateStructureBehavior(enemy.ai));
			enemy.ai.Difficulty = 2;

			minion = GOUpdater.GetObjByID(10);
			anchor = GOUpdater.GetObjByID(9) as Structure;
			base.Init();
		}

		protected override bool UpdateIntro(float delta)
		{
			Camera camera = ViewContext.Active.camera;
			Player player = Structure.PlayerMap[1];
			Player ai = Structure.PlayerMap[0];

			// Cutscene arrive2
			if (stage == 2)
			{
				// The null check queues the five lines only on the first stage-2 frame; arrive2 is
				// the last of them, so its completion ends the dialogue.
				if (arrive2 == null)
				{
					arrive = ingameScript.AddLineAtCurrTime(0, "Minion, you're in jail now?", true, null, 1f);
					minionIntro = ingameScript.AddLineAtCurrTime(0, "Yes, but let me apologize", true, grunt);
					shutup = ingameScript.AddLineAtCurrTime(0, "Rescue me and I'll help find your father ", true, grunt);
					ingameScript.AddLineAtCurrTime(0, "Shut up!", true);
					arrive2 = ingameScript.AddLineAtCurrTime(0, "Jail is too good a fate for you!", true);
				}

				if (ingameScript.IsLineDone(arrive2))
				{
					EndHighlightElement();
					NextStage();
				}
				// The prisoner highlight shows from the end of the first line until the third line
				// finishes.
				if (ingameScript.IsLineDone(arrive) && !ingameScript.IsLineDone(shutup))
				{
					StartHighlightElement(minion.Position, "Prisoner!");
				}
				if (ingameScript.IsLineDone(shutup))
				{
					EndHighlightElement();
				}
			}

			return base.UpdateIntro(delta);
		}

		protected override void UpdateScript(float delta)
		{
			Player player = Structure.PlayerMap[0];
			Player ai = Structure.PlayerMap[1];
			Camera camera = ViewContext.Active.camera;

			var list = GOUpdater.GetAllObjsByType(CannonObjType.LaserTower);
			for (int i = 0; i < list.Count; i++)
			{
				if ((list[i] as Structure).IsReady)
				{
					break;
				}
			}

			// The base intro zeroes both gold rates every frame, so they are set back to 1 on each
			// frame of play.
			player.AutoGoldMod = 1;
			ai.AutoGoldMod = 1;

			var array = ai.ai;

			base.UpdateScript(delta);
		}


		public override void Shutdown()
		{
			base.Shutdown();
		}
	}
}
