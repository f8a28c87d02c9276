/*
 * Runs a two-player networked match on top of PlayingState. Init hooks NetGame's packet event and
 * marks input slot 1 as the remote one. Update first waits until players exist, then announces
 * this side has loaded. Once the peer's own load notice arrives, it streams local input every
 * frame and sends timed sync packets. Incoming packets are routed by a leading Int32 tag to
 * readers that overwrite local state, so each reader must consume fields in exactly the order its
 * writer produced them. Only the host sends player and shot sync, so the guest's copies follow the
 * host's.
 */
namespace Fly
{
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.Net;

    /// <summary>
    /// The networked multiplayer game state.
    /// </summary>
    internal class NetMultiplayerState : PlayingState
    {
        #region Fields

        /// <summary>
        /// True from Init until Update finds at least one player in Structure.PlayerMap; while true
        /// the camera is held to a zoom floor and bounds, and the load notice is withheld.
        /// </summary>
        private bool entering;
        /// <summary>
        /// Set by the peer's GameLoaded packet; all outgoing input and sync traffic in Update waits
        /// on it.
        /// </summary>
        private bool otherPlayerLoaded;
        /// <summary>
        /// Seconds since the last send of each timed packet, compared against 0.1, 0.5 and 0.25 in
        /// Update and TrySendShotUpdate.
        /// </summary>
        private float commanderSyncTime;
        private float playerSyncTime;
        private float shotSyncTime;
        private float structureUpdate;
        private int oldStructureHash;
        /// <summary>
        /// Indexed by player ID, so IDs are expected to be 0 or 1.
        /// </summary>
        private bool[] readyToWinTest = new bool[2];
        private bool firstUpdate = true;
        /// <summary>
        /// One writer is reused for every outgoing packet; each write and send is followed by Flush
        /// before the next packet is written.
        /// </summary>
        private PacketWriter writer = new PacketWriter();

        #endregion

        #region Initialization

        public NetMultiplayerState(ContentManager cm) : base(cm)
        {
        }

        public override GameStateType StateType()
        {
            return GameStateType.NetMultiplayerState;
        }

        public override void Init()
        {
            // Incoming packets for slot 1 are written into Game1.input from this handler, matching
            // remoteIndex set below.
            NetGame.packetRecieved += this.NetGame_packetRecieved;
            readyToWinTest[0] = false;
            readyToWinTest[1] = false;
            entering = true;
            base.Init();
            Game1.input.remoteIndex = 1;
            // Reset so that re-entering the state repeats the load handshake from scratch.
            otherPlayerLoaded = false;
            firstUpdate = true;
        }

        #endregion

        #region Sync

        private void WriteStructureSync(PacketWriter writer)
        {
            writer.Write(PacketType.StructureSync);
        }

        private void ReadStructureSync(PacketReader reader)
        {
        }

        private void WritePlayerSync(PacketWriter writer)
        {
            // The payload is, for players 0 and 1 in turn, gold then the selected build slot;
            // ReadPlayerSync reads in the same order and expects both map entries to exist.
            writer.Write(PacketType.PlayerSync);
            for (int i = 0; i < 2; i++)
            {
                Player p = Structure.PlayerMap[i];
                writer.Write(p.Gold);
                writer.Write(p.buildUI.selectedSlot);
            }
        }

        private void ReadPlayerSync(PacketReader reader)
        {
            for (int i = 0; i < 2; i++)
            {
                Player p = Structure.PlayerMap[i];
                p.Gold = reader.ReadSingle();
                p.buildUI.selectedSlot = reader.ReadInt32();
            }
        }

        private void WriteCommanderSync(PacketWriter writer)
        {
        }

        private void ReadCommanderSync(PacketReader reader)
        {
        }

        private void WriteShotSync(PacketWriter writer)
        {
            writer.Write(PacketType.ShotSync);
            // The receiver pairs shots by list index, so both sides must produce their shot lists
            // in the same order for positions to land on the right objects.
            List<GameObj> shots = GOUpdater.GetAllObjsByType(CannonObjType.Shot);
            writer.Write(shots.Count);
            for (int i = 0; i < shots.Count; i++)
            {
                Shot shot = shots[i] as Shot;
                writer.Write(shot.Position);
                writer.Write(shot.Velocity);
            }
        }

        private void ReadShotSync(PacketReader reader)
        {
            List<GameObj> shots = GOUpdater.GetAllObjsByType(CannonObjType.Shot);
            int count = reader.ReadInt32();
            // A differing count means the index pairing is meaningless, so nothing is applied; for
            // example, host 3 shots and guest 2 leaves the guest's shots untouched.
            if (count != shots.Count)
            {
                return;
            }

            for (int i = 0; i < count; i++)
            {
                Vector2 pos = reader.ReadVector2();
                Vector2 vel = reader.ReadVector2();
                Shot shot = shots[i] as Shot;
                // Both vectors are already read before this check, so a non-Shot entry is skipped
                // without misaligning the following entries.
                if (shot != null)
                {
                    shot.Position = pos;
                    shot.Velocity = vel;
                }
            }
        }

        #endregion

        private void NetGame_packetRecieved(PacketReader reader)
        {
            // The tag is the first value every writer puts out; the matching branch reads the rest
            // of that packet.
            int rawPacketType = reader.ReadInt32();
            if (rawPacketType == PacketType.GameLoaded)
            {
                otherPlayerLoaded = true;
            }

            if (rawPacketType == PacketType.GamePadState)
            {
                // Remote button events fill input slot 1, the slot marked remote in Init.
                Packet.ReadInputStatePacket(reader, ref Game1.input.events[1]);
            }

            if (rawPacketType == PacketType.AnalogInput)
            {
                Vector2 leftStick, rightStick;
                float leftTrigger, rightTrigger;
                Packet.ReadAnalogInput(reader, out leftStick, out rightStick, out leftTrigger, out rightTrigger);
                Game1.input.UpdateRemotePlayerGamePad(leftStick, rightStick, leftTrigger, rightTrigger);
            }

            if (rawPacketType == PacketType.CommanderSync)
            {
                ReadCommanderSync(reader);
            }

            if (rawPacketType == PacketType.PlayerSync)
            {
                ReadPlayerSync(reader);
            }

            if (rawPacketType == PacketType.ShotSync)
            {
                ReadShotSync(reader);
            }

            if (rawPacketType == PacketType.StructureSync)
            {
                ReadStructureSync(reader);
            }
        }

        #region Update

        public override void Update(float delta)
        {
            // Sent once, on the first Update after entering has cleared, so the peer hears of the
            // load only after players are in place.
            if (this.firstUpdate && !this.entering)
            {
                Packet.WriteGameLoadedPacket(this.writer);
                NetGame.SendToRemoteGamer(this.writer);
                this.writer.Flush();
                this.firstUpdate = false;
            }

            if (entering)
            {
                this.entering = true;
                bool noPlayers = true;

                // The body runs only if the map has an entry; a single entry is enough to end
                // entering and clear noPlayers.
                foreach (KeyValuePair<int, Player> p in Structure.PlayerMap)
                {
                    this.entering = false;
                    noPlayers = false;
                }

                if (ViewContext.Active.camera.GetDesiredZoom() < 0.65f)
                {
                    ViewContext.Active.camera.SetDesiredZoom(0.65f);
                }

                BoundingBox bb = WorldManager.world.BBox;
                // Camera bounds are the world box with its top raised by 250 units.
                bb.Max.Y += 250;
                ViewContext.Active.camera.ClampTo(bb);

                if (!this.entering)
                {
                    // Runs only on the Update that clears entering, because entering is never set
                    // true again before the next Init.
                    foreach (KeyValuePair<int, Player> p in Structure.PlayerMap)
                    {
                        p.Value.commander.Renderable.Show();
                        p.Value.ShowAllUI();
                        p.Value.ShowSelectors();
                    }
                }

                if (noPlayers)
                {
                    GameState.SetWideScreen(0f);
                }
            }

            if (this.otherPlayerLoaded)
            {
                foreach (KeyValuePair<int, Player> p in Structure.PlayerMap)
                {
                    Player player = p.Value;
                    if (player.Structures.Count > 0)
                    {
                        this.readyToWinTest[player.ID] = true;
                    }
                }

                if (PlayingState.winConditionMet)
                {
                    nextState = GameStateType.EndRound;
                }

                // Discrete events go out only when there are any, while the analog packet below is
                // sent every frame regardless.
                if (Game1.input.events[0].Count > 0)
                {
                    Packet.WriteInputStatePacket(this.writer, Game1.input.events[0]);
                    NetGame.SendToRemoteGamer(this.writer);
                    this.writer.Flush();
                }

                GamePadState padState = GamePad.GetState(PlayerIndex.One);
                Packet.WriteAnalogInput(this.writer, padState.ThumbSticks.Left, padState.ThumbSticks.Right, padState.Triggers.Left, padState.Triggers.Right);
                NetGame.SendToRemoteGamer(this.writer);
                this.writer.Flush();

                this.commanderSyncTime += delta;
                // The timer restarts at zero, dropping any overshoot. With a delta of 0.2, for
                // example, the 0.5 player sync fires on the third frame (0.6).
                if (this.commanderSyncTime > 0.1f)
                {
                    WriteCommanderSync(this.writer);
                    NetGame.SendToRemoteGamer(this.writer);
                    this.writer.Flush();
                    this.commanderSyncTime = 0f;
                }

                // Player gold and slot and shot positions come only from the host; the guest
                // applies them through the readers above.
                if (NetGame.isHost)
                {
                    this.playerSyncTime += delta;
                    if (this.playerSyncTime > 0.5f)
                    {
                        WritePlayerSync(this.writer);
                        NetGame.SendToRemoteGamer(this.writer);
                        this.writer.Flush();
                        this.playerSyncTime = 0f;
                    }

                    TrySendShotUpdate(delta);
                }

                TrySendStructureUpdate(delta);
            }

            base.Update(delta);
        }

        private void TrySendShotUpdate(float delta)
        {
            this.shotSyncTime += delta;
            // The timer keeps growing while no shots exist, so the first shot after a quiet spell
            // is sent on the next frame; after that, sends are at least 0.25 s apart.
            if (this.shotSyncTime > 0.25f && GOUpdater.GetAllObjsByType(CannonObjType.Shot).Count > 0)
            {
                this.shotSyncTime = 0f;
                WriteShotSync(this.writer);
                NetGame.SendToRemoteGamer(this.writer);
                this.writer.Flush();
            }
        }

        private void TrySendStructureUpdate(float delta)
        {
        }
        #endregion

        public override void Shutdown()
        {
            base.Shutdown();
        }

        public override void handleGamepadButtonDown(InputDevice i, Buttons button)
        {
            Player player = null;
            player.handleGamepadButtonDown(button);
        }
    }
}
