/*
 * Runs a local two-player match and records it. Init clears and starts the BattleRecorder before
 * the base state initialises. Update advances the recording and handles the camera, and each
 * gamepad press and release is logged before the base handles it. When the round ends, DoNextState
 * copies both players' efficiency into the end-of-round state.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    class LocalMultiplayerState : PlayingState
    {
        Sprite splitter;
        float totalTime = 0;
        public LocalMultiplayerState(ContentManager cm) : base(cm)
        {
            // A black screen-space bar, 1280 by 5, centred at (640, 400) and created hidden.
            splitter = new Sprite("whitepixel", cm);
            splitter.Z = 0.95f;
            splitter.Size = new Vector2(1280, 5);
            splitter.RenderMode = Culler.RenderMode.ScreenSpace;
            splitter.Color = Color.Black;
            splitter.Position = new Vector2(640, 400);

            splitter.Hide();
        }
        public override GameStateType StateType()
        {
            return GameStateType.Multiplayer;
        }
        public override void Init()
        {
            BattleRecorder.Clear();
            BattleRecorder.StartRecording();
            ViewContext.Active.camera.Zoom = 0.65f;
            ViewContext.Active.camera.SetCenter(WorldManager.world.Center);
            entering = true;
            base.Init();
            // The intro script is assigned after base.Init has run.
            campaignScript = new Campaign.MultiplayerIntro();
            campaignScript.Init();

        }
        public override void Update(float delta)
        {
            totalTime += delta;

            BattleRecorder.UpdateRecording(delta);
            if (entering)
            {
                entering = false;
            }


            // If player 1 is AI-controlled, the camera follows player 0. Otherwise it shows the
            // whole world at zoom 0.65, clamped to the world box extended by 250 units in Y.
            if (Structure.PlayerMap[1].ai != null)
            {

                UpdateCamera(ViewContext.Active.camera, Structure.PlayerMap[0]);
            }
            else
            {
                ViewContext.Active.camera.SetDesiredCenter(WorldManager.world.Center);
                ViewContext.Active.camera.SetDesiredZoom(0.65f);

               BoundingBox bbox = WorldManager.world.BBox;
                bbox.Max.Y += 250;
                ViewContext.Active.camera.ClampTo(bbox);
            }
            base.Update(delta);
        }

        protected override void DoNextState()
        {
            nextState = GameStateType.MultiplayerEndRound;
            SavedData.IncrementMultiplayerPlaythroughCount();
            // Both players' efficiency is stored before base.DoNextState moves on.
            for (int i = 0; i < 2; i++)
            {
                (GameState.GetState(GameStateType.MultiplayerEndRound) as MultiplayerEndState).efficiency[i] = Structure.PlayerMap[i].GetEfficiency();
            }
            base.DoNextState();
        }


        public override void Shutdown()
        {
            splitter.Hide();
            base.Shutdown();
        }
        public override void handleMouseDown(Buttons button)
        {
            base.handleMouseDown(button);

        }
        public override void handleGamepadButtonDown(InputDevice i, Buttons button)
        {
            // The last argument marks a release: false here and true in handleGamepadButtonUp.
            BattleRecorder.AddInputEvent(button, i, false);
            base.handleGamepadButtonDown(i, button);

        }

        public override void handleGamepadButtonUp(InputDevice i, Buttons button)
        {
            BattleRecorder.AddInputEvent(button, i, true);
            base.handleGamepadButtonUp(i, button);
        }

        protected bool entering = true;
    }
}
