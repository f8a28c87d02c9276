/*
 * Checks the shipped content against the names the game's code looks up in it, using the game's
 * own loaders rather than reading the files directly. The first test compares the tuning tables'
 * row counts with the loaded slot, character and level lists, and checks the slots, skills and
 * campaign scripts named in code and level XML. The second loads every UI layout and finds each
 * element its screen asks for by name. The third loads every effect file and checks that each
 * particle system has a texture. The tests share the one game that the "Game" collection starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace Fly.Tests
{
    /// <summary>The data files read through the game's own parsers and loaders, with the names the code looks up in them.</summary>
    [Collection("Game")]
    public class DataTests
    {
        /// <summary>
        /// Counts every non-empty line except one, taken as the header, so blank lines anywhere are
        /// ignored. For example, a file with five non-empty lines and a trailing blank line gives
        /// 4.
        /// </summary>
        static int Rows(string table) { return File.ReadAllLines("Content/tuning/" + table + ".txt").Count(l => l.Length > 0) - 1; }

        // Slots found by name (FindSlotByName, SavedData's multiplayer unlocks, the intro's cards) and keys found by key (FindSlotByKey, levels' build lists).
        const string SlotNames = "Repair,Buy Building,Missile,Super Missile,Death Boulder,Inverse,Shield,Demolisher,Launch Bomber,Drill Shot,Frost Shot,Buyout,Launch!,MakeMountain,Worker,Lay Mine,"
            + "Mining Camp,Territory Balloon,Cannon Tower,Shield Tower,Demolisher Camp,Missile Tower,Laser Tower,Bank,Reload Balloon";
        /// <summary>
        /// Split on spaces because keys have none, while the slot names above contain spaces and
        /// are split on commas.
        /// </summary>
        const string SlotKeys = "HeadQuarters Outpost MineCamp Bank CannonTower MissileTower LaserTower FrostTower SapperSchool MassiveMissile ShieldTower RepairCenter ReloadBalloon ShieldShot FrostShot Laser";
        /// <summary>
        /// The order matters: the test compares it position by position with the loaded skill list.
        /// </summary>
        const string Skills = "Quick Attack,Damage Boost,Attack Refresh,Pillaging,Burning Attack,Auto Repair,Quick Defense,Building Code,Health Refresh,Construction Shield,"
            + "Earned Interest,Swiftness,Construction Boost,Trust fund,Air Construction";

        [Fact]
        public void TuningTablesParseWholeWithEveryNameTheCodeLooksUp()
        {
            // A row that the parser drops or merges makes the count differ from the table's row
            // count.
            Assert.Equal(Rows("gameplaytuning"), Slot.GetSlotDefs().Count);
            foreach (string name in SlotNames.Split(','))
                Assert.True(Slot.GetSlotDefByName(name) != null, name);
            // Keys are compared through ToString, so each entry must match a key's text exactly.
            foreach (string key in SlotKeys.Split(' '))
                Assert.Contains(Slot.GetSlotDefs(), d => d.key.ToString() == key);

            // The private static list is read by reflection and cleared, so the count that follows
            // reflects this one load and not whatever was loaded earlier.
            var characters = (List<CharacterDef>)typeof(CharacterDef).GetField("defs", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            characters.Clear();
            CharacterDef.LoadDefs();
            Assert.Equal(Rows("characters"), characters.Count);
            // If FindDefFor returns null, the ?. makes the comparison with 0 false, so a missing
            // character fails with its name.
            foreach (string name in "Princess Prince Minion King Uncle Minionette".Split(' '))
                Assert.True(CharacterDef.FindDefFor(name)?.airshipTexName.Length > 0, name);

            // Skills are indexed by position: the skill tree's columns are the categories, five each.
            Skilltree.skillDefs.Clear();
            // The constructor is called with nulls only to fill the static skillDefs, which was
            // cleared just before.
            new Skilltree(null, null);
            Assert.Equal(Skills.Split(','), Skilltree.skillDefs.Select(s => s.displayName));
            // Each skill's category is its index divided by SkillsPerCategory. For example, skill
            // 7 with five per category falls in category 7 / 5 = 1.
            for (int i = 0; i < 15; i++)
                Assert.Equal((Skilltree.Category)(i / Skilltree.SkillsPerCategory), Skilltree.skillDefs[i].category);

            // Fills both the campaign and the multiplayer level lists that are checked below.
            Levels.RefreshLevelInfo();
            Assert.Equal(Rows("levelInfo"), Levels.levelInfos.Count);
            // The first campaign row must be the intro level.
            Assert.Equal("introairship", Levels.levelInfos[0].filename);
            Assert.Equal(Rows("multiplayerLevelInfo"), Levels.multiplayerLevelInfos.Count);
            Assert.True(Levels.multiplayerLevelInfos.Count >= 2);
            // Levels without a campaignscript element or value attribute give null through ?. and
            // the string cast, and are filtered out.
            var scripts = Levels.levelInfos.Select(l => (string)l.levelXml.Root.Element("campaignscript")?.Attribute("value")).Where(s => s != null);
            // IsSubclassOf leaves out Campaign.Script itself, and MultiplayerIntro is excluded by
            // hand, so it needs no level naming it.
            var classes = typeof(Campaign.Script).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Campaign.Script)) && t != typeof(Campaign.MultiplayerIntro));
            // The sorted lists must match one for one: a script class that no level names, a name
            // with no class, or two levels naming the same script all fail.
            Assert.Equal(classes.Select(t => t.Name).OrderBy(n => n), scripts.OrderBy(n => n));
            foreach (Levels.LevelInfo info in Levels.levelInfos.Concat(Levels.multiplayerLevelInfos))
            {
                // A null in the unlocked list fails the level, so each name the level unlocks must
                // match a slot definition.
                Assert.DoesNotContain(null, Slot.GetUnlockedSlotDefsFor("Content/Levels/" + info.filename + ".xml"));
                // Each AI's useslot must name a slot; a missing attribute gives a null name, which
                // is checked the same way.
                foreach (XElement ai in info.levelXml.Root.Elements("ai"))
                    Assert.True(Slot.GetSlotDefByName((string)ai.Attribute("useslot")) != null, info.filename);
            }
        }

        // Each layout with the names its screen finds in it by GetElementByName.
        static readonly Dictionary<string, string> Layouts = new Dictionary<string, string>
        {
            ["ArmySelectScreen/ArmySelectScreen"] = "Timer,Tray,player 1,player 2,titletext",
            ["ArmySelectScreen/ReadyPanel.xml"] = "",
            ["ArmySelectScreen/SelectPanel"] = "Btn,DetailBuildingFunction,DetailBuildingPrice,DetailTitle,EconomyText,PlayerNmberPanel,Re Pick,ReadyBar,Tray,backbutton,"
                + "big card container,big card container backs,char,details panel,large detail card,mask,pill,readybutton,sample,scroll,selected card backs,selected cards",
            ["ArmySelectScreen/onselectui.xml"] = "a brn,buttontext,text",
            ["EndRound/multiplayerendround.xml"] = "CostText,DestructionText,EfficiencyText,Left,Result,Right,Shield,char",
            ["Global/building_card"] = "building,card,coin icon,cost,dimmer,scene,tooltip container",
            ["Global/building_card_med"] = "building,card,dimmer,scene,selectedcheck",
            ["InGame/InBuilding/structureUI.xml"] = "a btn,a btn text container,actioncost,actiontext,b btn,b btn text container,back,benefit,coin icon,exittext,flasher,text,"
                + "upgradecost,upgradelabel,x btn,x btn text container",
            ["InGame/Purse"] = "Efficiency,EfficiencyText,Pop,Speed,SpeedText,efficiencymedal,goldcount,mid,purse pic,speedmedal,text",
            ["InGame/buildbuilding/buildbuilding"] = "A to pick,B to leave,CardContainer,TerritoryAlert,Tray,a btn,leavebtn,sizeref,slotback,text,tooltip",
            ["Map/levelinfo.xml"] = "button,name,preview,starcontainer",
            ["Skilltree.xml"] = "button,container,containertitle,descname,desctext,dimmer,quitbutton,sampleskill,selector,selectortext,skilllist,star,starcount,staricon,startext,stem",
            ["campaignUI.xml"] = "BigName,BigObjective,BigObjectiveText,Fader,Mission,Objective,ObjectiveText,VS,VS Container,button,check,flag,name,nametext,player1,player2,portraitpos,vstext",
            ["characterSelect.xml"] = "CharName,PassiveAbility,Player Num,airship,desc,flasher,medalcount,openmedalsbutton",
            ["commanderpower.xml"] = "",
            ["defeatUI.xml"] = "char,continuebutton,quitbutton",
            ["editor.xml"] = "CustomPropLabel0,CustomPropTxt,GameObjs,GridTxt,PropContainer,Properties,SampleObjButton,Texture",
            ["endscreen.xml"] = "efficiencydesc,speeddesc,star1,star2,star3",
            ["loading.xml"] = "",
            ["playerstatus.xml"] = "AIJoin,ConnectController,GamepadJoin,I'm Human,KeyboardJoin,WaitForPlayer,challengertext,playerlabel,playerlabeltext",
            ["quitscreen.xml"] = "dismissbutton,quitbutton",
            ["settings.xml"] = "SettingsContainer,Slider,YesNo,bar,name,notes,selector,slider,sliderfill,value",
            ["startmenu.xml"] = "Button1,ButtonContainer,Text,decor,knob,left,right",
            ["title.xml"] = "PressStart,Text,TitleContainer,version",
            ["unlockbuilding.xml"] = "buildingTitle,buildingdesc,buildingimage,buildinginfo,label,noteinfo,notetext,seal",
        };

        [Fact]
        public void EveryLayoutLoadsWithTheNamesItsScreenLooksUp()
        {
            // Compiled .xnb assets sit beside the layouts and are left out; every other file under
            // Content/UI counts as a layout.
            var files = Directory.GetFiles("Content/UI", "*", SearchOption.AllDirectories).Where(f => !f.EndsWith(".xnb"));
            // The dictionary keys must equal the layout files' relative paths exactly, with or
            // without .xml as each file is named, so any new layout file must be added above.
            Assert.Equal(Layouts.Keys.OrderBy(k => k), files.Select(f => f.Substring("Content/UI/".Length)).OrderBy(k => k));
            foreach (var layout in Layouts)
            {
                UIElement ui = UIManager.Load("Content/UI/" + layout.Key, Game1.content);
                try
                {
                    // RemoveEmptyEntries turns an empty value into no names, so such a layout is
                    // only loaded and unloaded.
                    foreach (string name in layout.Value.Split(',', StringSplitOptions.RemoveEmptyEntries))
                        Assert.True(ui.GetElementByName(name) != null, layout.Key + ": " + name);
                }
                finally
                {
                    // Unloaded in finally so that a failed lookup does not leave the layout in the
                    // UI manager for later tests.
                    UIManager.UnLoad(ui);
                }
            }
        }

        // The effects the code loads by name (fireworks1 and 2 by number, lava and upgrading without .txt).
        const string Effects = "airshipboost airshippuff build buildingexplode buildprogress buyout cannonfire commanderdusttrail dusttrail fireworks1 fireworks2 ghostrise healtrail "
            + "lasercharge lavatop lavatrail rain repair repairpuff shieldcreate shieldexplode shieldgemeffect shotexplode shotexplode1 shotexplode2 shotsmallbonus shottrail "
            + "smallshottrail snowcannonfire snowexplode snowtrail sparkle_diamonds sparkleburst splash structureheavydamage structureready treefall unlocksparkle "
            + "unlocksparklepickup upgrade warheadlaunch warshipbottom warshipwake warsmoke wreckagesmoke";

        [Fact]
        public void EveryEffectLoadsThroughGEffectWithATextureForEachSystem()
        {
            // Builds the file names the code asks for: each listed effect plus .txt, lava and
            // upgrading as they are, and the six colour variants of fireworks1.
            var used = Effects.Split(' ').Select(e => e + ".txt").Concat(new[] { "lava", "upgrading" })
                .Concat(new[] { "blue1", "blue2", "blue3", "red1", "red2", "red3" }.Select(c => "fireworks1 - " + c + ".txt"));
            foreach (string name in used)
                Assert.True(File.Exists("Content/Effects/" + name), name);
            // Only the top level of Content/Effects is loaded here, including files the list above
            // does not name.
            foreach (string file in Directory.GetFiles("Content/Effects"))
            {
                GEffect effect = GEffect.LoadEffectFromFile(file, Game1.content);
                try
                {
                    // An effect with no systems fails, as would a system whose texture reference
                    // does not resolve.
                    Assert.True(effect.NumSystems > 0, file);
                    for (int i = 0; i < effect.NumSystems; i++)
                        Assert.True(effect.GetSystem(i).Settings.textureReference.Texture != null, file + " system " + i);
                }
                finally
                {
                    // Disposed in finally, so a failed assertion still releases the effect.
                    effect.Dispose();
                }
            }
        }
    }
}
