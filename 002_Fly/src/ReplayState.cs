/*
 * Plays back a recorded battle. Init prepares BattleRecorder playback before the base state starts
 * and shows both commanders. ProcessInput writes each player's recorded left-stick direction into
 * the shared input before the base reads input.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class ReplayState : PlayingState
    {

        public ReplayState(ContentManager cm) : base(cm)
        {

        }
        public override void Init()
        {
            BattleRecorder.InitPlayback();
            base.Init();
            for (int i = 0; i < 2; i++)
            {
                Player p = Structure.PlayerMap[i];
                p.commander.Renderable.Show();

            }
        }
        public override void Update(float delta)
        {
            List<BattleRecorder.Event> events = new List<BattleRecorder.Event>();

            List<BattleRecorder.InputEvent> playerEvents = new List<BattleRecorder.InputEvent>();

            for (int i = 0; i < playerEvents.Count; i++)
            {

                if (playerEvents[i].up)
                    handleGamepadButtonUp(playerEvents[i].index, playerEvents[i].button);
                else
                    handleGamepadButtonDown(playerEvents[i].index, playerEvents[i].button);

            }
            base.Update(delta);
        }

        public override void ProcessInput()
        {


            for (int i = 0; i < 2; i++)
            {
                // Loop indexes 0 and 1 map to PlayerIndex.One and PlayerIndex.Two.
                Vector2 dir = BattleRecorder.GetLeftStick((PlayerIndex)i);
                Game1.input.SetLeftStickDir((PlayerIndex)i, dir);
            }
            base.ProcessInput();

        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
    }
}
