/*
 * Scripts a campaign level where an uncle airship leaves the field during the intro and the
 * Minionette AI takes over as opponent. Init spawns the airship, moves the enemy commander and
 * shows the uncle portrait. UpdateIntro queues the stage-2 dialogue, swaps the portrait and
 * highlights a repair center. It also steers the enemy commander after the drifting airship until
 * the airship is deleted.
 */
using System;
using Microsoft.Xna.Framework;

namespace Fly.Campaign
{
	class UseMissileTower : Script
	{
		AirCommander uncleCommander;
		float totalTime = 0;
		InGameScript.Line arrive;
		InGameScript.Line arrive2;
		InGameScript.Line minionIntro;
		InGameScript.Line repairIntro;
		InGameScript.Line swapOpponent;
		int numSTowers = 0;

		public override void Init()
		{
			// The speed star needs under 5 * 60 = 300 seconds of play.
			fastTime = 5 * 60;
			Player enemy = Structure.PlayerMap[1];
			Player player = Structure.PlayerMap[0];


			player.AutoGoldMod = 0;
			enemy.AutoGoldMod = 0;

			enemy.Character = CharacterSelectUI.GetCharacter("Minionette");
			// enemy.ai must already exist here, since no new AI is created.
			enemy.ai.globalBehaviors.Add(new ActivateStructureBehavior(enemy.ai));
			enemy.ai.Difficulty = 1;
			numSTowers = enemy.ai.NumStructures(Structure.Key.ShieldTower);
		

			uncleCommander = new AirCommander(-1, new UncleAirship(1));
			// The airship is placed relative to the enemy commander before that commander is moved
			// to (2200, 500) below.
			uncleCommander.Position = enemy.commander.Position - new Vector2(200, 100);
			uncleCommander.SetMoveDir(new Vector2(-1, 0));
			uncleCommander.AllowReset = false;

			GOUpdater.Add(uncleCommander);

			enemy.commander.Position = new Vector2(2200, 500);
			base.Init();

			// Runs after base.Init, so the uncle portrait replaces the Minionette one that
			// base.Init set from the character.
			UpdateOpponent(1, "Evil Uncle", uncle);
		}

		protected override bool UpdateIntro(float delta)
		{
			totalTime += delta;
			Player commanderAI = Structure.PlayerMap[1];
			Player player = Structure.PlayerMap[0];
			Camera camera = ViewContext.Active.camera;


			if (stage == 2)
			{
				// Queues the eight lines once; swapOpponent, repairIntro and arrive2 mark the
				// portrait swap, the highlight and the end of the dialogue.
				if (arrive == null)
				{
					arrive = ingameScript.AddLineAtCurrTime(0, "Surrender now, we destroyed your warship", true, null, 1f);
					ingameScript.AddLineAtCurrTime(0, "Bah! That whole thing was just misdirection", true);
					swapOpponent = ingameScript.AddLineAtCurrTime(0, "First, Let me introduce you to Minionette!", true);
					minionIntro = ingameScript.AddLineAtCurrTime(0, "While you were fighting, she captured your father!", true, uncle);
					ingameScript.AddLineAtCurrTime(0, "Kids, help!", true, dad);
					ingameScript.AddLineAtCurrTime(0, "Minionette will deal with you while I take him to jail", true, uncle);
					repairIntro = ingameScript.AddLineAtCurrTime(0, "I've invented some new tactics", true);
					arrive2 = ingameScript.AddLineAtCurrTime(0, "This repairs damage on my buildings", true);
					

				}

				if (ingameScript.IsLineDone(swapOpponent))
				{
					UpdateOpponent(1, commanderAI.Character.def.name, commanderAI.Character.def.texName);
				}

				if (ingameScript.IsLineDone(repairIntro))
				{
					// Needs at least one Repair object in the level; the first one found is
					// highlighted.
					StartHighlightElement(GOUpdater.GetAllObjsByType(CannonObjType.Repair)[0].Position, "Enemy Repair Center");
				}

				if (ingameScript.IsLineDone(arrive2))
				{
					EndHighlightElement();
					NextStage();
				}
			}

			if (ingameScript.IsLineDone(minionIntro))
			{
				// Once minionIntro is done, the enemy commander chases a point 50 left of the
				// airship during stage 2 or the first 10 seconds, but only while more than 40 away
				// (1600 squared).
				if (stage == 2 || totalTime < 10)
				{
					Vector2 dest = uncleCommander.Position + new Vector2(-50, 0);
					Vector2 diff = dest - commanderAI.commander.Position;
					diff.Normalize();
					if (Vector2.DistanceSquared(commanderAI.commander.Position, dest) > 40 * 40)
					{
						(commanderAI.commander as AirCommander).buffs.TryAddBuff(-0.5f, Buff.Type.Speed, Buff.Owner.None, 1);
						commanderAI.commander.SetMoveDir(diff);
					}
				}
			}

			if (stage >= 2 || ingameScript.IsLineDone(minionIntro))
			{

				if (uncleCommander != null)
				{
					// Drifts 50 per second along +X and -Y; past X 2500 the airship is deleted and
					// the field is nulled, so Shutdown skips it.
					uncleCommander.Position += new Vector2(1, -1) * 50 * delta;

					if (uncleCommander.Position.X >= 2500)
					{
						uncleCommander.Delete = true;
						uncleCommander = null;
					}
				}
			}

			return base.UpdateIntro(delta);
		}
		protected override void UpdateScript(float delta)
		{
			Player player = Structure.PlayerMap[0];
			Player ai = Structure.PlayerMap[1];
			Camera camera = ViewContext.Active.camera;

			// Gold income resumes once play starts, because the base intro zeroes it.
			player.AutoGoldMod = 1;
			ai.AutoGoldMod = 1;

			var array = ai.ai;

			base.UpdateScript(delta);
		}

		public override void Shutdown()
		{
			if (uncleCommander != null)
				uncleCommander.Delete = true;

			base.Shutdown();
		}
	}
}
