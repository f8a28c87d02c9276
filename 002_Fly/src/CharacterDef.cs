/*
 * Loads per-character names, descriptions and texture names from a comma-separated tuning file
 * into a static list, which FindDefFor then searches by name. LoadDefs must run before any lookup
 * can succeed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace Fly
{
	class CharacterDef
	{
		public string name;
		public string passiveDesc;
		public string activeDesc;
		public string activeDescName;
		public string activeDesc2;
		public string activeDesc2Name;
		public string texName;
		public string portraitName;
		public string airshipTexName;


		static List<CharacterDef> defs = new List<CharacterDef>();

		public static CharacterDef FindDefFor(string name)
		{
			for (int i = 0; i < defs.Count; i++)
			{
				// The match is exact and case-sensitive, and the name field is never trimmed. If
				// LoadDefs ran twice, the first copy is returned.
				if (defs[i].name == name)
					return defs[i];
			}
			return null;
		}

		internal static void LoadDefs()
		{
			string fileName = @"Content/tuning/characters.txt";
			Stream fileStream = Microsoft.Xna.Framework.TitleContainer.OpenStream(fileName);
			StreamReader reader = new StreamReader(fileStream);

			string line;
			bool first = true;
			while ((line = reader.ReadLine()) != null)
			{
				// The first line is a header row and is skipped.
				if (first)
				{
					first = false;
					continue;
				}
				// Tabs are stripped everywhere, even inside text. No field can hold a comma, since
				// each comma starts a new field.
				line = line.Replace("\t", "");
				string[] split = line.Split(',');

				// Rows with fewer than nine fields are dropped and extra fields are ignored.
				if (split.Length >= 9)
				{
					CharacterDef def = new CharacterDef();
					def.name = split[0];
					def.portraitName = split[1].Trim();
					def.texName = split[2].Trim();
					def.airshipTexName = split[3].Trim();
					// A literal backslash-n becomes a newline here, but only in the passive
					// description and the two active names.
					def.passiveDesc = split[4].Replace("\\n", "\n");
					def.activeDescName = split[5].Replace("\\n", "\n");
					def.activeDesc = split[6];
					def.activeDesc2Name = split[7].Replace("\\n", "\n");
					def.activeDesc2 = split[8];

					defs.Add(def);
				}
			}
			reader.Close();
			reader.Dispose();
			fileStream.Close();
			fileStream.Dispose();
		}
	}
}
