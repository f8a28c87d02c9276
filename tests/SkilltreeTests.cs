/*
 * Builds a save holding nine stars, then walks from the title to army select and opens player
 * one's skill tree. It buys the first skill and checks that the purchase is saved and appears as a
 * buff on a tower in the battle that follows. Private fields are read through Field, and the
 * player's save bytes are kept and restored in a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The skill tree, opened with Up from character select in army select.</summary>
    [Collection("Game")]
    public class SkilltreeTests
    {
        static object Field(object o, string name)
        {
            // Looks the field up on the runtime type, public or not; GetField returns null for an
            // unknown name, so a misspelt name surfaces as a NullReferenceException.
            return o.GetType().GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
        }

        [Fact]
        public void UpOnCharacterSelectOpensTheSkillTreeWhoseAssignedSkillIsSavedAndAppliedInBattle()
        {
            string file = Path.Combine(GameHost.SaveFolder, "savegame.sav");
            byte[] kept = File.ReadAllBytes(file);
            try
            {
                // Three levels won with all their stars, as a won campaign level records them.
                for (int i = 0; i < 3; i++)
                {
                    SavedData.SetLevelUnlocked(Levels.levelInfos[i].filename);
                    // Three levels with three stars each add nine stars to the count.
                    SavedData.SetStarsFor(Levels.levelInfos[i].filename, new bool[] { true, true, true });
                }
                int stars = SavedData.GetStarCount();
                Assert.True(stars >= SkilltreeUI.CostPerSkill);

                TitleTests.OpenTitleMenu();
                TitleTests.Choose("Local Multiplayer");
                GameHost.StepUntil(() => GameState.Active is LevelSelectState, 200);
                // Enter is pressed every frame until the level select reports transitioningOut,
                // which covers frames where it takes no input yet.
                GameHost.StepUntil(() => { GameHost.Press(Keys.Enter); return (bool)Field(GameState.Active, "transitioningOut"); }, 100);
                GameHost.StepUntil(() => GameState.Active is ArmySelectState, 200);
                GameHost.Step(30);
                // charSel is cast to object[] here and to CharacterSelectUI[] below; array
                // covariance lets both casts succeed on the same array.
                object tree = Field(((object[])Field(GameState.Active, "charSel"))[0], "skilltreeUI");
                UIElement ui = (UIElement)Field(tree, "ui");
                string commander = ((CharacterSelectUI[])Field(GameState.Active, "charSel"))[0].GetSelectedCharacterName();

                GameHost.Press(Keys.Up);
                Assert.True(((SkilltreeUI)tree).Visible);
                int shown = 0;
                foreach (UIElement column in (UIElement[])Field(tree, "columns"))
                    shown += column.GetElementByName("skilllist").NumChildren;
                // Fifteen skills in all, summed over every column's skilllist.
                Assert.Equal(15, shown);
                Assert.Equal(stars.ToString(), ui.GetElementByName("starcount").Text);
                GameHost.Press(Keys.Enter);
                // Enter buys the selected first skill, taking 9 stars off the shown count.
                Assert.Equal((stars - 9).ToString(), ui.GetElementByName("starcount").Text);
                GameHost.Press(Keys.LeftShift);
                Assert.False(((SkilltreeUI)tree).Visible);

                // Read back as the next start reads it.
                SavedData.Load();
                // Skills are saved per player index and commander name, so the commander read
                // before the tree opened is the key here.
                Assert.True(SavedData.GetSkilltreeFor(0, commander).GetSkillset()[0]);

                // The commander confirmed, four cards and ready; the battle follows the countdown.
                GameHost.Press(Keys.Enter);
                for (int i = 0; i < 4; i++)
                {
                    GameHost.Press(Keys.Enter);
                    GameHost.Press(Keys.Right);
                }
                GameHost.Press(Keys.Enter);
                GameHost.StepUntil(() => GameState.Active is LocalMultiplayerState, 400);

                // Quick Attack, the first skill: attack buildings recharge 5% faster.
                Player p = Structure.PlayerMap[0];
                // A cannon tower 200 units right of player one's HQ; three frames let the skill
                // tree's buff reach it.
                Structure tower = Structure.BuildFromSlot(p.FindSlotByKey(Structure.Key.CannonTower), 0);
                tower.Position = p.HQ.Position + new Vector2(200, 0);
                p.AddStructure(tower);
                GOUpdater.Add(tower);
                GameHost.Step(3);
                // Single throws unless exactly one buff comes from the tree's first skill.
                Buff quick = Enumerable.Range(0, tower.buffs.Count).Select(tower.buffs.GetBuff).Single(b => b.id == Buff.Owner.PlayerSkillTree0);
                Assert.Equal(Buff.Type.Cooldown, quick.type);
                // A cooldown change of -0.05 is the 5% faster recharge.
                Assert.Equal(-0.05f, quick.value);

                PauseSettingsTests.Pick("Quit to Main Menu");
                GameHost.StepUntil(() => GameState.Active is TitleState, 10);
            }
            finally
            {
                File.WriteAllBytes(file, kept);
                SavedData.Load();
                if (!(GameState.Active is TitleState))
                    LevelTests.SwitchTo(GameStateType.MainMenu);
            }
        }
    }
}
