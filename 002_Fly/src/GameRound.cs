/*
 * Controls a match for the two players in PlayerMap slots 0 and 1. Init resets both players,
 * deletes territory markers and loads the preferred world. It then gives each player 65 gold, a
 * hidden commander, territory, full commander life and an HQ on the ground beneath its start
 * position. Update ticks each player, and each time upKeepTime seconds have built up it pays every
 * player that owns any structure 1 gold times its AutoGoldMod, unless the game is paused or the
 * win condition is met. End clears the bank marks.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fly
{
    class GameRound
    {
        public static float upKeepTime = 1.0f;
        /// <summary>
        /// Seconds built up toward the next payout; Init sets it to 0.
        /// </summary>
        private static float currUpKeepTime = 1.0f;

        public static void Init()
        {
            Game1.timeMod = 1f; currUpKeepTime = 0;
            for (int p = 0; p < 2; p++)
            {
                Player player = Structure.PlayerMap[p];
                player.Reset();
            }

            //Clear all marks - no ownership.
            List<GameObj> backThere = GOUpdater.GetAllObjsByType(CannonObjType.TerritoryMarker);
            for (int i = 0; i < backThere.Count; i++)
            {
                backThere[i].Delete = true;
            }
            WorldManager.Init(MatchMaker.preferredWorld);

            for (int p = 0; p < 2; p++)
            {
                Player player = Structure.PlayerMap[p];
                player.Gold = 65;

                // A commander is created only if the player has none; an existing one is reused
                // and just repositioned.
                if (player.commander == null)
                {
                    player.commander = new AirCommander(p);
                    GOUpdater.Add(player.commander);
                }
                if (player.Character != null)
                    (player.commander as AirCommander).UpdateAirshipFor(player.Character);
                player.commander.Position = player.StartPosition;

                player.commander.Renderable.Hide();

                player.InitTerritory();

                //upgrades
                player.commander.maxLife = Commander.baseMaxLife;
                player.commander.Life = player.commander.maxLife;

                //build headquarters at start
                Vector2 pos;
				// Casts 1024 units along +Y from the start position. The HQ is built only if
				// ground is hit; it is placed at the hit point with the commander 225 units above
				// it, and with no hit the player gets no HQ.
				if (Terrain.LinearCastAccurate(player.StartPosition, player.StartPosition + new Vector2(0, 1024), out pos))
                {
                    player.HQ = Structure.BuildFromSlot(player.FindSlotByKey(Structure.Key.HeadQuarters),
                       player.ID);
                    player.HQ.Build(float.MaxValue);
                    player.HQ.Position = pos;
                    player.AddStructure(player.HQ);
                    GOUpdater.Add(player.HQ);
                    player.commander.Position = player.HQ.Position + new Vector2(0, -225);
                }
            }

            GC.Collect();
        }
        public static void Update(float delta)
        {
            currUpKeepTime += delta;

            foreach (KeyValuePair<int, Player> pair in Structure.PlayerMap)
            {
                Player player = pair.Value;
                player.Update(delta);

                // Both players are tested against the same timer, and it is reset only after the
                // loop, so they are paid on the same frame. With upKeepTime 1 and 60 fps, that is
                // about once every 60 frames.
                if (currUpKeepTime >= upKeepTime)
                {
                    Player otherPlayer = Structure.PlayerMap[0];
                    if (pair.Key == 0) otherPlayer = Structure.PlayerMap[1];

                    if (player.Structures.Count > 0)
                    {
                        int numHQ = otherPlayer.Structures.Count;
                        int numStruct = player.Structures.Count;

                        float bonus = 1.0f;

                        if (!GOUpdater.Paused && !PlayingState.winConditionMet)
                            player.AddGold(bonus * player.AutoGoldMod);
                    }
                }
            }

            Bank.UpdateMarks(delta);


            if (currUpKeepTime >= upKeepTime)
            {
                currUpKeepTime = 0;
            }
        }

        public static void End()
        {
            //Clear all marks - no ownership.

            Bank.ClearMarks();

        }
    }
}
