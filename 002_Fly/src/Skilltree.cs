/*
 * Applies one player's chosen skills during play. Skill definitions are read once from a
 * comma-separated tuning file into a static list shared by all instances; a definition's position
 * in that list is the index of its flag in the save entry's skillEnabled array. UpdateSkills,
 * called each frame, matches every enabled flag to its skill by display name and either adds buffs
 * to the player's or the opponent's structures and commander, tagged with the player ID, or
 * advances timers for periodic gold and repair. Trust fund pays out once per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.IO;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	class Skilltree
	{
		/// <summary>
		/// Writes into the skillEnabled array of the save entry passed to the constructor, since
		/// this instance holds that same array.
		/// </summary>
		internal void SetSkillEnabled(int p, bool enabled)
		{
			skills.skillEnabled[p] = enabled;
		}

		public class SkillDef
		{
			public string displayName;
			public string desc;
			public Category category;
			public string textureName;
		}

		/// <summary>
		/// Static, so the first constructor call loads it and later instances reuse it.
		/// </summary>
		public static List<SkillDef> skillDefs = new List<SkillDef>();
		public static int SkillsPerCategory = 5;

		public void LoadSkillDefs()
		{
			string filePath = "Content/tuning/skilltree.txt";
			Stream TitleStream = TitleContainer.OpenStream(filePath);
			StreamReader Reader = new StreamReader(TitleStream);
			string line;
			// The first line of the file is a header and is never parsed.
			bool skipLine = true;
			while ((line = Reader.ReadLine()) != null)
			{
				if (skipLine == true)
				{
					skipLine = false;
				}
				else
				{
					SkillDef skill;
					line = line.Replace("\t", "");
					string[] splitLine = line.Split(',');
					// Lines with fewer than four fields are skipped and take no index, which
					// shifts the index of every later skill.
					if (splitLine.Length >= 4)
					{
						skill = new SkillDef();
						skill.displayName = splitLine[0];
						// Turns a literal backslash-n in the file into a real line break in the
						// description.
						skill.desc = splitLine[1].Replace("\\n", "\n");
						// Matching ignores case; a category name not in the enum makes Enum.Parse
						// throw.
						skill.category = (Category)Enum.Parse(typeof(Category), splitLine[2], true);
						skill.textureName = splitLine[3];
						skillDefs.Add(skill);
					}
				}
			}
			Reader.Close();
			Reader.Dispose();
			TitleStream.Close();
			TitleStream.Dispose();
		}


		public enum Category
		{
			Attack,
			Defense,
			Utility,
			/// <summary>
			/// Count of real categories, not a category a skill should use.
			/// </summary>
			NumCategories,
		}

		public Skilltree(SaveGameData.SkillEntry entry, Player p)
		{
			player = p;
			if (skillDefs.Count <= 0)
				LoadSkillDefs();

			// The entry's array is used directly, so flags changed in the save data show up here
			// at once.
			skills = entry;
		}

		private Player player;
		private SaveGameData.SkillEntry skills;

		public bool[] GetSkillset()
		{
			return skills.skillEnabled;
		}

		private void FirstUpdateSkills()
		{
			
		}

		bool goldAwarded = false;
		float autoGoldTime = 0.0f;
		float repairTime = 0.0f;

		public void UpdateSkills(float delta)
		{
			// The opponent is the other of players 0 and 1: (0+1)%2 = 1 and (1+1)%2 = 0.
			List<GameObj> enemyStructs = Structure.GetPlayer( (player.ID + 1) % 2).Structures;
			List<GameObj> playerStructs = player.Structures;
			for (int i = 0; i < skills.skillEnabled.Length; i++)
			{
				if (skills.skillEnabled[i] == true)
				{
					// Names are compared exactly and with case, so they must match the file, e.g.
					// "Trust fund" with a lowercase f.
					string thisSkill = skillDefs[i].displayName;
					if (thisSkill == "Quick Attack")
					{
						// Buffs are offered again on every call, so structures built later receive
						// them too.
						for (int j = 0; j < playerStructs.Count; j++)
						{
							if((playerStructs[j] as Structure).DefinitionSlot != null &&
                                (playerStructs[j] as Structure).DefinitionSlot.category == SlotDef.Category.Attack)
                                (playerStructs[j] as Structure).buffs.TryAddBuff(-0.05f,
								Buff.Type.Cooldown, (Buff.Owner)player.ID);
						}
					}

					if (thisSkill == "Damage Boost")
					{
						for (int j = 0; j < enemyStructs.Count; j++)
						{
							(enemyStructs[j] as Structure).buffs.TryAddBuff(1.5f, Buff.Type.ExtraDamageTaken, (Buff.Owner)player.ID);
						}
					}

					if(thisSkill == "Quake" && player.commander != null)
					{
						(player.commander as AirCommander).buffs.TryAddBuff(0.15f, Buff.Type.TerrainDamageModifier, (Buff.Owner)player.ID);
					}

					if(thisSkill == "Attack Refresh")
					{
						for (int j = 0; j < playerStructs.Count; j++)
						{
							if ((playerStructs[j] as Structure).DefinitionSlot != null &&
								(playerStructs[j] as Structure).DefinitionSlot.category == SlotDef.Category.Attack)
								(playerStructs[j] as Structure).buffs.TryAddBuff(0.0f, Buff.Type.RefreshOnUpgrade, (Buff.Owner)player.ID);
						}
					}

					if(thisSkill == "Pillaging")
					{
						for (int j = 0; j < enemyStructs.Count; j++)
						{
							(enemyStructs[j] as Structure).buffs.TryAddBuff(0.2f, Buff.Type.DamageToGoldForEnemy, (Buff.Owner)player.ID);;
						}
					}

					if(thisSkill == "Burning Attack")
					{
						for (int j = 0; j < enemyStructs.Count; j++)
						{
							(enemyStructs[j] as Structure).buffs.TryAddBuff(0.5f, Buff.Type.BurnOnDamage, (Buff.Owner)player.ID);
						}
					}

					if(thisSkill == "Auto Repair")
					{
						// About every 30 seconds each own structure gains 2 life; resetting to
						// zero drops any overshoot, e.g. 30.01 starts over at 0.
						repairTime += delta;
						if(repairTime > 30.0f)
						{
							repairTime = 0.0f;
							for (int j = 0; j < playerStructs.Count; j++)
							{
								(playerStructs[j] as Structure).Life += 2.0f;
							}
						}
					}

					if (thisSkill == "Quick Defense")
					{
						for (int j = 0; j < playerStructs.Count; j++)
						{
							if ((playerStructs[j] as Structure).DefinitionSlot != null &&
								(playerStructs[j] as Structure).DefinitionSlot.category == SlotDef.Category.Defense)
								(playerStructs[j] as Structure).buffs.TryAddBuff(-0.05f,
								Buff.Type.Cooldown, (Buff.Owner)player.ID);
						}
					}

					if(thisSkill == "Building Code")
					{
						for (int j = 0; j < playerStructs.Count; j++)
						{
							(playerStructs[j] as Structure).buffs.TryAddBuff(1.0f,
								Buff.Type.HealthPerLevel, (Buff.Owner)player.ID);
						}
					}

					if (thisSkill == "Health Refresh")
					{
						for (int j = 0; j < playerStructs.Count; j++)
						{
							if ((playerStructs[j] as Structure).DefinitionSlot != null &&
								(playerStructs[j] as Structure).DefinitionSlot.category == SlotDef.Category.Attack)
								(playerStructs[j] as Structure).buffs.TryAddBuff(0.0f, Buff.Type.HealthRefreshOnUpgrade, (Buff.Owner)player.ID);
						}
					}

					if(thisSkill == "Construction Shield" && player.commander != null)
					{
						player.commander.buffs.TryAddBuff(1.0f, Buff.Type.ShieldOnBuild, (Buff.Owner)player.ID);
					}

					if(thisSkill == "Earned Interest")
					{
						// Pays 0.5 gold once the timer passes one second, so at most 30 gold per
						// minute, a little less because overshoot is dropped.
						autoGoldTime += delta;
						if(autoGoldTime > 1.0f)
						{
							autoGoldTime = 0.0f;
							player.Gold += 0.5f;
						}
					}

					if(thisSkill == "Swiftness" && player.commander != null)
					{
						player.commander.buffs.TryAddBuff(0.3f, Buff.Type.Speed, (Buff.Owner)player.ID);
					}

					if(thisSkill == "Construction Boost")
					{
						// Both parts are checked for null on their own, so either applies without
						// the other.
						if(player.HQ != null)
							player.HQ.buffs.TryAddBuff(-0.5f, Buff.Type.Cooldown, (Buff.Owner)player.ID);
						if(player.commander != null)
							player.commander.buffs.TryAddBuff(0.5f, Buff.Type.ConstructionSpeed, (Buff.Owner)player.ID);
					}

					// goldAwarded belongs to this instance, so the 25 gold is paid once per
					// Skilltree, not once per frame.
					if(thisSkill == "Trust fund" && !goldAwarded)
					{
                        player.Gold += 25.0f;
						goldAwarded = true;
					}

                    if (thisSkill == "Air Construction" && player.commander != null)
                    {
                        player.commander.buffs.TryAddBuff(1.0f, Buff.Type.AirConstruction, (Buff.Owner)player.ID);
                    }

				}
			}
		}

		/// <summary>
		/// Counts the set flags; the array length is taken from the save entry, not from skillDefs.
		/// </summary>
		public int NumSkillsAssigned
		{
			get 
			{
				int retVal = 0;
				for (int i = 0; i < skills.skillEnabled.Length; i++)
				{
					if (skills.skillEnabled[i] == true)
						retVal += 1;
				}
				return retVal;
			}
		}
	}
}
