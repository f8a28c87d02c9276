using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Fly.Tests
{
    /// <summary>A local match against the AI, from the title menu to its end screen and back.</summary>
    [Collection("Game")]
    public class BattleTests
    {

        static Player P0 { get { return Structure.PlayerMap[0]; } }

        static int SavedPlayCount()
        {
            XDocument save = XDocument.Load(Path.Combine(GameHost.SaveFolder, "savegame.sav"));
            return (int)save.Root.Element("multiplayerPlaythroughCount");
        }

        static string EndSheetText(string side, string name)
        {
            UIElement sheet = (UIElement)typeof(MultiplayerEndState).GetField("endSheet", BindingFlags.NonPublic | BindingFlags.Instance)
                .GetValue(GameState.Active);
            return sheet.GetElementByName(side).GetElementByName(name).Text;
        }

        /// <summary>
        /// A shot that hits an enemy building directly deals its blast damage by distance: the
        /// enemy base, hit at its top, far from its centre, takes less than the full damage.
        /// </summary>
        [Fact]
        public void ADirectHitOnABuildingFallsOffWithDistanceFromTheBlast()
        {
            GameHost.StepUntil(() => GameState.Active is TitleState);
            try
            {
                LevelTests.LoadLevel("learnupgrades");
                LevelTests.SwitchTo(GameStateType.Campaign);
                LevelTests.PlayIntro((Campaign.Script)LevelTests.Script.GetValue(GameState.Active));
                Structure hq = Structure.PlayerMap[1].HQ;
                float life = hq.Life;
                Shot shot = new NormalShot();
                shot.Owner = 0;
                shot.Velocity = new Vector2(0, 200);
                shot.Position = new Vector2(hq.BBox.Min.X + 30, hq.BBox.Min.Y - 20);
                GOUpdater.Add(shot);
                shot.Damage = 10;
                GameHost.StepUntil(() => shot.ShotState != Shot.State.Firing, 300);
                GameHost.Step();
                Assert.InRange(life - hq.Life, 0.1f, 9f);
            }
            finally
            {
                LevelTests.SwitchTo(GameStateType.MainMenu);
            }
        }

        [Fact]
        public void LocalMatchBuildsFiresEndsOnTheEndScreenAndSavesThePlayCount()
        {
            TitleTests.OpenTitleMenu();
            TitleTests.Choose("Local Multiplayer");
            GameHost.StepUntil(() =>
            {
                if (GameState.Active is LevelSelectState)
                    GameHost.Press(Keys.Enter, 10);
                return GameState.Active is ArmySelectState;
            }, 300);
            // X twice makes the AI Hard; then the commander, the five unlocked cards (Mining Camp
            // is the economy card), and ready.
            GameHost.Press(Keys.X, 2);
            GameHost.Press(Keys.X, 2);
            GameHost.Press(Keys.Enter, 5);
            GameHost.Press(Keys.Enter);
            for (int i = 0; i < 4; i++)
            {
                GameHost.Press(Keys.Right, 1);
                GameHost.Press(Keys.Enter, 1);
            }
            GameHost.Press(Keys.Enter);
            Assert.True(MatchMaker.GetCountingDown());
            GameHost.StepUntil(() => GameState.Active is LocalMultiplayerState, 400);
            Assert.Equal(2, Structure.PlayerMap[1].ai.Difficulty);
            int playCount = SavedPlayCount();
            // The MultiplayerIntro script's opening line waits on Enter.
            GameHost.StepUntil(() =>
            {
                if (!P0.InputEnabled)
                    GameHost.Press(Keys.Enter, 3);
                return P0.InputEnabled;
            }, 20);

            // X over the base opens its build menu; X again buys the highlighted card, for its cost.
            float cost = P0.FindSlotByName("Cannon Tower").GetCost();
            void BuyCannonTower()
            {
                CampaignTests.Steer(P0.HQ.Position + new Vector2(0, -60), 60);
                GameHost.Press(Keys.X, 5);
                Assert.Same(P0.HQ, P0.SelectedStructure);
                GameHost.StepUntil(() =>
                {
                    if (P0.buildUI.SelectedSlotName != "Cannon Tower")
                        GameHost.Press(Keys.Right, 2);
                    return P0.buildUI.SelectedSlotName == "Cannon Tower";
                }, 20);
                float before = P0.Gold;
                GameHost.Press(Keys.X, 5);
                Assert.Equal("Cannon Tower", P0.slotToFire.name);
                Assert.InRange(P0.Gold, before - cost, before - cost + 1);
            }
            BuyCannonTower();
            // Shift sells the carried card back.
            float gold = P0.Gold;
            GameHost.Press(Keys.LeftShift, 5);
            Assert.Null(P0.slotToFire);
            Assert.InRange(P0.Gold, gold + cost, gold + cost + 1);
            BuyCannonTower();

            // X over open ground in the player's territory drops it there; it builds, then X selects it.
            CampaignTests.Steer(P0.HQ.Position + new Vector2(200, -150), 40);
            GameHost.Press(Keys.X, 2);
            Assert.Null(P0.slotToFire);
            CannonTower tower = (CannonTower)P0.Structures.Find(s => ((Structure)s).key == Structure.Key.CannonTower);
            GameHost.StepUntil(() => tower.FullyBuilt && tower.IsReady, 400);
            void SelectTower()
            {
                CampaignTests.Steer(tower.Position + new Vector2(0, -100), 30);
                GameHost.Press(Keys.X, 2);
                Assert.Same(tower, P0.SelectedStructure);
            }
            SelectTower();

            // S+D turns the barrel down toward the ground ahead; X fires, and the shot blasts it away.
            GameHost.HeldKeys.Add(Keys.S);
            GameHost.HeldKeys.Add(Keys.D);
            GameHost.Step(30);
            GameHost.HeldKeys.Clear();
            BoundingBox ahead = new BoundingBox(new Vector3(tower.Position.X + 30, tower.Position.Y - 200, 0),
                new Vector3(tower.Position.X + 600, tower.Position.Y + 150, 0));
            float ground = Terrain.GetCoverage(ahead);
            GameHost.Press(Keys.X, 1);
            Assert.Single(GOUpdater.GetAllObjsByType(CannonObjType.Shot));
            GameHost.StepUntil(() => GOUpdater.GetAllObjsByType(CannonObjType.Shot).Count == 0, 300);
            Assert.True(Terrain.GetCoverage(ahead) < ground, "the shot blasted no ground");

            // Space (Y) upgrades the tower once there is gold for it, twice, for its longest range.
            float upgrade = 0;
            for (int level = 1; level <= 2; level++)
            {
                float price = tower.DefinitionSlot.GetCost(level);
                upgrade += price;
                GameHost.StepUntil(() => P0.Gold >= price, 3000);
                GameHost.Press(Keys.Space, 2);
                GameHost.StepUntil(() => tower.Level == level, 600);
            }

            // Selected again, W+D swings the barrel up to the right at full charge; D lowers it
            // until the arc the game previews comes down on the AI's nearest building; X fires
            // and the shot damages it.
            Structure target = Structure.PlayerMap[1].Structures.ConvertAll(s => (Structure)s).OrderBy(s => s.Position.X).First();
            float Landing()
            {
                Vector2[] arc = new Vector2[100];
                float[] angles = new float[100];
                tower.cannon.GetShotPositions(ref arc, ref angles, tower.ChargeTime, tower.cannon.FireAngle, tower.ActiveSlot.key, 100);
                return arc.First(p => p.Y > target.Position.Y - 20).X;
            }
            SelectTower();
            GameHost.HeldKeys.Add(Keys.W);
            GameHost.HeldKeys.Add(Keys.D);
            GameHost.Step(90);
            GameHost.HeldKeys.Remove(Keys.W);
            GameHost.StepUntil(() => Landing() <= target.Position.X, 300);
            GameHost.HeldKeys.Clear();
            GameHost.Press(Keys.X, 1);
            GameHost.StepUntil(() => target.Life < target.MaxLife, 600);

            // The AI builds out toward the player and fires back: its shots damage a building.
            List<Structure> buildings = P0.Structures.ConvertAll(s => (Structure)s);
            FieldInfo damageGiver = typeof(Structure).GetField("lastDamageGiver", BindingFlags.NonPublic | BindingFlags.Instance);
            GameHost.StepUntil(() => buildings.Exists(s => s.Life < s.MaxLife && (int)damageGiver.GetValue(s) == 1), 8000);

            // The AI's base falls (through the game's own damage): the round ends on the end screen.
            Structure.PlayerMap[1].HQ.TakeDamage(Structure.PlayerMap[1].HQ.Life, 0);
            GameHost.StepUntil(() => GameState.Active is MultiplayerEndState, 900);
            Assert.Same(P0, ((MultiplayerEndState)GameState.Active).winner);
            Assert.Equal(playCount + 1, SavedPlayCount());
            GameHost.Press(Keys.Enter, 30);
            // The cost shown counts what was paid for cards and upgrades (both purchases here, one refunded).
            Assert.InRange(int.Parse(EndSheetText("Left", "CostText")), cost + upgrade, 2 * cost + upgrade);
            GameHost.Press(Keys.Enter, 2);
            GameHost.StepUntil(() => GameState.Active is LevelSelectState, 300);

            TitleTests.LeaveMap();
        }
    }
}