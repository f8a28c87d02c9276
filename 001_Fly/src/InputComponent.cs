/*
 * Turns the four gamepads, the mouse and the keyboard into per-frame press and release
 * notifications, plus continuous stick, trigger and mouse readings. Each Update compares the
 * current hardware readings with those kept from the previous frame. For each pad, the changes are
 * queued as Event entries in that pad's list and then dispatched to the gamepad events. Full-pull
 * triggers and thumb-stick flicks are turned into button-like events. The mouse buttons and keys
 * are compared the same way and raised straight away, and WASD is smoothed into a virtual left
 * stick for the keyboard device.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
    /// <summary>
    /// This component communicates input to any class/gameObject who wants it. 
    /// </summary>
    public class InputComponent : GameComponent
    {
        // GAMEPAD

        public struct Event
        {
            /// <summary>
            /// The pad button, or a trigger or stick direction treated as a button, that changed
            /// this frame.
            /// </summary>
            public Buttons button;
            /// <summary>
            /// True for a press and false for a release; the dispatch loop in Update picks
            /// onGamepadButtonDown or onGamepadButtonUp from this.
            /// </summary>
            public bool down;
            public Event(Buttons b, bool d)
            {
                button = b;
                down = d;
            }
        }

        public InputComponent(Game game)
            : base(game)
        {
            // The field initializer has already created the four-slot array before this body runs,
            // so only the lists need creating here, each with room for 10 events.
            for (int i = 0; i < events.Length; i++)
            {
                events[i] = new List<Event>(10);
            }

        }

        /// <summary>
        /// One queue per pad index 0 to 3. Update fills each queue and dispatches it in the same
        /// frame.
        /// </summary>
        public List<Event>[] events = new List<Event>[4];

        // these allow for wrapping to some triggers as if they were buttons.
        // this is useful when using menus.
        private bool[] wasLeftTriggerDown = new bool[4];
        private bool[] wasRightTriggerDown = new bool[4];
        private float triggerInterval = 0.3f;

        /// <summary>
        /// Per-pad latch for HandleAnalogStick: 0 means the stick may fire a direction, and 1 means
        /// it has fired and must return near the centre first.
        /// </summary>
        private int[] rStickState = new int[4];
        private int[] lStickState = new int[4];

        // Turns a thumb stick into discrete directions.
        private int HandleAnalogStick(Vector2 left, float tolerance, ref int stickState)
        {
            // X is tested before Y, so a diagonal fires only the horizontal direction. For
            // example, (0.6, 0.7) with tolerance 0.5 returns 1 (right), even though Y is larger.
            if (stickState == 0)
            {
                // X
                if (left.X >= tolerance || left.X <= -tolerance)
                {
                    stickState = 1; // signal that we must wait before pressing again

                    if (left.X >= tolerance)
                        return 1; // right
                    if (left.X <= -tolerance)
                        return -1; // left
                }
                else
                    // Y
                    if (left.Y >= tolerance || left.Y <= -tolerance)
                    {
                        stickState = 1; // signal that we must wait before pressing again

                        if (left.Y >= tolerance)
                            return 2; // up
                        if (left.Y <= -tolerance)
                            return -2; // down
                    }
            }
            // The latch only resets once the whole stick vector is shorter than the tolerance. At
            // (0.45, 0.3) the length is about 0.54, so it stays latched. At (0.3, 0.3) the length
            // is about 0.42, so it resets.
            if (stickState == 1 && left.Length() < tolerance)
            {
                stickState = 0; // done waiting.
            }

            return 0;
        }


        public event gamepadButtonDelegate onGamepadButtonDown;
        public event gamepadButtonDelegate onGamepadButtonUp;

        private GamePadState[] oldGamePadStates = new GamePadState[4];
        private float[] vibTime = new float[4];
        /// <summary>
        /// Pad index whose hardware is not read in Update. -1 matches no index in 0 to 3, so every
        /// pad is read.
        /// </summary>
        public int remoteIndex = -1;

        /// <summary>
        /// Seeds the previous-frame states with the current readings, so the first Update reports
        /// only changes made after this point and not buttons that are already held.
        /// </summary>
        public override void Initialize()
        {
            // init all buttons to be not-pressed
            oldState = Keyboard.GetState();
            oldMouseState = Mouse.GetState();
            for (int i = 0; i < 4; i++)
            {
                oldGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
            }
            base.Initialize();
        }
        GamePadState remoteCurrGamepad = new GamePadState();

        // Sets the vibration of a gamepad for the given time.
        public void SetVibration(InputDevice id, float vibr, float vibl, float time)
        {
            // The time is stored under the device's integer value. Update subtracts each frame's
            // seconds from it and turns the motors off once it reaches zero.
            if (id >= 0)
            {
                vibTime[(int)id] = time;
                GamePad.SetVibration(ToGamePadIndex(id), vibr, vibl);
            }
        }

        public void UpdateRemotePlayerGamePad(Vector2 leftThumb, Vector2 rightThumb, float leftTrigger, float rightTrigger)
        {
            // Replaces the whole stored remote state with one built from the given sticks and
            // triggers.
            remoteCurrGamepad = new GamePadState(leftThumb, rightThumb, leftTrigger, rightTrigger, null);
        }

        private bool[] overrideInternalState = new bool[4];
        private Vector2[] internalLeftStick = new Vector2[4];
        Vector2 keyboardStick = Vector2.Zero;

        // Adds an event for gamepad control to the list of events for the index.
        void gamepadButtonUp(int i, Buttons b)
        {
            events[i].Add(new Event(b, false));
        }
        /// <summary>
        /// Down and up events are only queued here; nothing is raised until the dispatch loop near
        /// the end of Update.
        /// </summary>
        void gamepadButtonDown(int i, Buttons b)
        {
            events[i].Add(new Event(b, true));
        }
        // Converts a button to a direction.
        int getButtonDir(ButtonState oldstate, ButtonState newState)
        {
            // The sign convention is -1 for a fresh press and 1 for a fresh release, and
            // HandleButtonDirFor relies on it. Holding or leaving a button alone gives 0.
            if (oldstate == ButtonState.Released && newState == ButtonState.Pressed)
                return -1;
            else if (oldstate == ButtonState.Pressed && newState == ButtonState.Released)
                return 1;
            return 0;
        }

        /// <summary>
        /// Gamepad events are raised per pad during the loop. Mouse events are raised after all
        /// pads, and keyboard events come last.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // update specialized states
            float delta = gameTime.ElapsedGameTime.Milliseconds / 1000f;

            // Converts the elapsed milliseconds to seconds, so a 16 ms frame gives 0.016.
            for (int i = 0; i < 4; i++)
            {
                GamePadState padState = GamePad.GetState((PlayerIndex)i);
                // For the remote pad index, this whole block is skipped, so its queue is not
                // cleared first. Whatever the public list holds is dispatched and then cleared
                // below.
                if (remoteIndex != i)
                {
                    // handle button events
                    events[i].Clear();


                    // Hack xbox360 triggers to be buttons instead.
                    if (padState.Triggers.Right > 0.95f)
                    {
                        // A trigger counts as held only above 0.95 of its travel. Events fire only
                        // when that state changes, so holding the trigger raises one down event,
                        // not one per frame.
                        if (wasRightTriggerDown[i] == false)
                            gamepadButtonDown(i, Buttons.RightTrigger);
                        wasRightTriggerDown[i] = true;
                    }
                    else
                    {
                        if(wasRightTriggerDown[i])
                            gamepadButtonUp(i, Buttons.RightTrigger);
                        wasRightTriggerDown[i] = false;
                    }
                    if (padState.Triggers.Left > 0.95f)
                    {
                        if (wasLeftTriggerDown[i] == false)
                            gamepadButtonDown(i, Buttons.LeftTrigger);
                        wasLeftTriggerDown[i] = true;
                    }
                    else
                    {
                        if (wasLeftTriggerDown[i])
                            gamepadButtonUp(i, Buttons.LeftTrigger);
                        wasLeftTriggerDown[i] = false;
                    }

                    if (vibTime[i] > 0)
                    {
                        vibTime[i] -= delta;
                        // Vibration stops once the countdown reaches zero or below; a zero time never
                        // starts the countdown.
                        if (vibTime[i] <= 0)
                            GamePad.SetVibration((PlayerIndex)i, 0, 0);
                    }
                    int dir;
                    // A disconnected pad skips the rest of the loop body, including the dispatch
                    // loop and the old-state store. Any trigger events queued for it this frame
                    // are therefore cleared next frame without being raised.
                    if (!padState.IsConnected)
                        continue;

                    // Each button is compared with its state from the previous frame; a held
                    // button produces nothing after its first frame.
                    dir = getButtonDir(oldGamePadStates[i].Buttons.A, padState.Buttons.A);
                    HandleButtonDirFor(i, dir, Buttons.A);

                    dir = getButtonDir(oldGamePadStates[i].Buttons.B, padState.Buttons.B);
                    HandleButtonDirFor(i, dir, Buttons.B);

                    dir = getButtonDir(oldGamePadStates[i].Buttons.X, padState.Buttons.X);
                    HandleButtonDirFor(i, dir, Buttons.X);

                    dir = getButtonDir(oldGamePadStates[i].Buttons.Y, padState.Buttons.Y);
                    HandleButtonDirFor(i, dir, Buttons.Y);

                    dir = getButtonDir(oldGamePadStates[i].DPad.Down, padState.DPad.Down);
                    HandleButtonDirFor(i, dir, Buttons.DPadDown);
                    dir = getButtonDir(oldGamePadStates[i].DPad.Up, padState.DPad.Up);
                    HandleButtonDirFor(i, dir, Buttons.DPadUp);
                    dir = getButtonDir(oldGamePadStates[i].DPad.Right, padState.DPad.Right);
                    HandleButtonDirFor(i, dir, Buttons.DPadRight);
                    dir = getButtonDir(oldGamePadStates[i].DPad.Left, padState.DPad.Left);
                    HandleButtonDirFor(i, dir, Buttons.DPadLeft);

                    dir = getButtonDir(oldGamePadStates[i].Buttons.Back, padState.Buttons.Back);
                    HandleButtonDirFor(i, dir, Buttons.Back);
                    dir = getButtonDir(oldGamePadStates[i].Buttons.Start, padState.Buttons.Start);
                    HandleButtonDirFor(i, dir, Buttons.Start);

                    dir = getButtonDir(oldGamePadStates[i].Buttons.LeftShoulder, padState.Buttons.LeftShoulder);
                    HandleButtonDirFor(i, dir, Buttons.LeftShoulder);
                    dir = getButtonDir(oldGamePadStates[i].Buttons.RightShoulder, padState.Buttons.RightShoulder);
                    HandleButtonDirFor(i, dir, Buttons.RightShoulder);


                    // Sticks must pass half their travel on one axis to count as a direction.
                    float tolerance = 0.5f;
                    Vector2 right = padState.ThumbSticks.Right;
                    // Stick flicks only ever queue down events; no matching up event is produced
                    // when the stick returns.
                    int RThumbState = HandleAnalogStick(right, tolerance, ref rStickState[i]);
                    if (RThumbState == 1)
                        gamepadButtonDown(i, Buttons.RightThumbstickRight);
                    if (RThumbState == -1)
                        gamepadButtonDown(i, Buttons.RightThumbstickLeft);
                    if (RThumbState == 2)
                        gamepadButtonDown(i, Buttons.RightThumbstickUp);
                    if (RThumbState == -2)
                        gamepadButtonDown(i, Buttons.RightThumbstickDown);


                    Vector2 left = padState.ThumbSticks.Left;
                    int LThumbState = HandleAnalogStick(left, tolerance, ref lStickState[i]);
                    if (LThumbState == 1)
                        gamepadButtonDown(i, Buttons.LeftThumbstickRight);
                    if (LThumbState == -1)
                        gamepadButtonDown(i, Buttons.LeftThumbstickLeft);
                    if (LThumbState == 2)
                        gamepadButtonDown(i, Buttons.LeftThumbstickUp);
                    if (LThumbState == -2)
                        gamepadButtonDown(i, Buttons.LeftThumbstickDown);
                }
                // Events are raised in queue order, with the pad index cast to InputDevice as the
                // device argument.
                for (int j = 0; j < events[i].Count; j++)
                {
                    Event e = events[i][j];
                    if (e.down && onGamepadButtonDown != null)
                        onGamepadButtonDown((InputDevice)i, e.button);
                    else if (!e.down && onGamepadButtonUp != null)
                        onGamepadButtonUp((InputDevice)i, e.button);
                }

                // For every pad except the remote one, the state just read becomes the comparison
                // basis for the next frame.
                if (remoteIndex == i)
                    events[i].Clear();
                else
                {
                    oldGamePadStates[i] = padState;
                }

            }

            // handle mouse buttons (converting to gamepad buttons!)
            MouseState mouseState = Mouse.GetState();
            // Mouse buttons use the same edge test as the pad, and the mouse events receive the
            // mouse values of Buttons.
            int dir2 = getButtonDir(oldMouseState.RightButton, mouseState.RightButton);
            if (dir2 == -1 && mouseButtonDown != null)
                mouseButtonDown(Buttons.MouseRightButton);
            else if (dir2 == 1 && mouseButtonUp != null)
                mouseButtonUp(Buttons.MouseRightButton);

            dir2 = getButtonDir(oldMouseState.LeftButton, mouseState.LeftButton);
            if (dir2 == -1 && mouseButtonDown != null)
                mouseButtonDown(Buttons.MouseLeftButton);
            else if (dir2 == 1 && mouseButtonUp != null)
                mouseButtonUp(Buttons.MouseLeftButton);

            dir2 = getButtonDir(oldMouseState.MiddleButton, mouseState.MiddleButton);
            if (dir2 == -1 && mouseButtonDown != null)
                mouseButtonDown(Buttons.MouseMiddleButton);
            else if (dir2 == 1 && mouseButtonUp != null)
                mouseButtonUp(Buttons.MouseMiddleButton);

            oldMouseState = mouseState;

            // The WASD vector is a plain sum and is not normalized: W+D gives (1, 1), and the
            // stick clamp below scales it down.
            Vector2 v = Vector2.Zero;
            if (Keyboard.GetState().IsKeyDown(Keys.A))
                v += new Vector2(-1, 0);
            if (Keyboard.GetState().IsKeyDown(Keys.D))
                v += new Vector2(1, 0);
            if (Keyboard.GetState().IsKeyDown(Keys.W))
                v += new Vector2(0, 1);
            if (Keyboard.GetState().IsKeyDown(Keys.S))
                v += new Vector2(0, -1);

            // With no movement key held, the keyboard stick snaps to zero at once instead of
            // easing out.
            if (v.LengthSquared() <= 0)
                keyboardStick = Vector2.Zero;

            // When the held keys point against the current stick, the stick first loses 12*delta
            // of itself. With delta 0.016 and the stick at (1, 0), pressing A gives 1*0.808 - 0.24
            // = 0.568, then 0.219, then -0.063.
            if (Vector2.Dot(v, keyboardStick) < 0)
            {
                keyboardStick += -keyboardStick * delta * 12;
            }
            // It gains 15*delta per frame toward the keys: 0.24 at 16 ms, so holding D from rest
            // reaches 1 on the fifth frame.
            keyboardStick += v * delta * 15;
            // Caps the vector at length 1, so a diagonal settles at about (0.707, 0.707).
            if (keyboardStick.Length() > 1)
            {
                keyboardStick.Normalize();
            }



            KeyboardState newState = Keyboard.GetState();
            Keys[] pressedKeys = newState.GetPressedKeys();
            // Press and release checks run only while a handler is attached. oldState is still
            // updated below, so a key pressed while nobody listens is never reported later.
            if (keyPress != null)
            {
                for (int i = 0; i < pressedKeys.Length; i++)
                {
                    // A key counts as pressed only if it was up in the previous frame's snapshot.
                    if (oldState.IsKeyDown(pressedKeys[i]) == false)
                        keyPress(pressedKeys[i]);
                }
            }
            Keys[] oldKeys = oldState.GetPressedKeys();
            if (keyRelease != null)
            {
                for (int i = 0; i < oldKeys.Length; i++)
                {
                    // A key counts as released if it was down last frame and is up now.
                    if (newState.IsKeyUp(oldKeys[i]))
                        keyRelease(oldKeys[i]);
                }
            }

            oldState = newState;
            base.Update(gameTime);
        }

        private void HandleButtonDirFor(int i, int buttonDir, Buttons buttons)
        {
            if (buttonDir == -1)
                gamepadButtonDown(i, buttons);
            else if (buttonDir == 1)
                gamepadButtonUp(i, buttons);
        }

        /// <summary>
        /// Records an override flag and left-stick vector for the given player index.
        /// ResetOverrideInternal clears the flags for all four pads.
        /// </summary>
        public void SetLeftStickDir(PlayerIndex index, Vector2 l)
        {
            overrideInternalState[(int)index] = true;
            internalLeftStick[(int)index] = l;
        }

        /// <summary>
        /// Reads the pad's hardware again on every call, not the snapshot taken in Update.
        /// </summary>
        private GamePadState GetInternalState(InputDevice id)
        {
            GamePadState state = GamePad.GetState(ToGamePadIndex(id));
            return state;
        }

        private PlayerIndex ToGamePadIndex(InputDevice id)
        {
            if (id == InputDevice.GamePad1)
                return PlayerIndex.One;
            else if (id == InputDevice.GamePad2)
                return PlayerIndex.Two;
            else if (id == InputDevice.GamePad3)
                return PlayerIndex.Three;
            else if (id == InputDevice.GamePad4)
                return PlayerIndex.Four;
            // Any device that is not one of the four gamepads, such as Keyboard, falls back to
            // player one.
            return PlayerIndex.One;
        }

        /// <summary>
        /// The keyboard device gets the smoothed WASD vector from Update. Any other device gets a
        /// live left-stick reading.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetLeftStickDir(InputDevice inputDevice)
        {
            if (inputDevice == InputDevice.Keyboard)
                return keyboardStick;
            else return GetInternalState(inputDevice).ThumbSticks.Left;
        }
        /// <summary>
        /// There is no keyboard branch here, so Keyboard reads pad one's right stick through the
        /// fallback in ToGamePadIndex.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 GetRightStickDir(InputDevice i)
        {
            return GetInternalState(i).ThumbSticks.Right;
        }

        public float GetRightTrigger(InputDevice i)
        {
            return GetInternalState(i).Triggers.Right;
        }
        public float GetLeftTrigger(InputDevice i)
        {
            return GetInternalState(i).Triggers.Left;
        }

        /// <summary>
        /// After Update has run, this holds the reading taken during that Update, or the last
        /// connected reading for a pad that has since disconnected.
        /// </summary>
        public GamePadState GetOldStateFor(PlayerIndex playerIndex)
        {
            return oldGamePadStates[(int)playerIndex];
        }

        public void ResetOverrideInternal()
        {
            for (int i = 0; i < 4; i++)
                overrideInternalState[i] = false;
        }

        // KEYBOARD

        KeyboardState oldState;

        /// <summary>
        /// Screen pixel coordinates, read directly from the mouse rather than from the frame
        /// snapshot.
        /// </summary>
        public Vector2 GetMousePos()
        {
            MouseState ms = Mouse.GetState();
            Vector2 pos = new Vector2(ms.X, Mouse.GetState().Y);
            return pos;
        }

        public Vector2 GetMouseWorldPos()
        {
            Vector2 screenMouse = new Vector2(Mouse.GetState().X, Mouse.GetState().Y);
            // Converts through the camera of the currently active ViewContext.
            return ViewContext.Active.camera.ScreenToWorld(screenMouse);
        }
        public void SetMouseWorldPos(Vector2 outsideMousePos)
        {
            Vector2 screenPos = ViewContext.Active.camera.WorldToScreen(outsideMousePos);
            // The screen position is truncated to whole pixels before the cursor is moved.
            Mouse.SetPosition((int)screenPos.X, (int)screenPos.Y);
        }


        // A keyDelegate function is called whenever the keyboard input changes. (when a key is pressed down/up)
        public event keyDelegate keyPress;
        public event keyDelegate keyRelease;




        // MOUSE

        /// <summary>
        /// A mouseButtonDelegate function is called when a mouse button is used. (pressed, and released respectively)
        /// </summary>
        public event mouseButtonDelegate mouseButtonDown;
        public event mouseButtonDelegate mouseButtonUp;
        private MouseState oldMouseState;
    }
}
