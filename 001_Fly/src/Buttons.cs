namespace Fly
{
    /// <summary>
    /// My custom list of buttons, formerly more closely modeled after XNA's GamePadButtons, but since we need keyboard/mouse support for 
    /// indev levels in game (i.e. taking screenshots), I've now made this more generic 
    /// </summary>
    public enum Buttons
    {
        /// <summary>
        /// Covers gamepad, mouse and stick directions in one set so keyboard and mouse input can
        /// share handlers.
        /// </summary>
        None,
        A,
        B,
        X,
        Y,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        Start,
        Back,
        LeftShoulder,
        RightShoulder,
        MouseRightButton,
        MouseLeftButton,
        MouseMiddleButton,
        LeftTrigger,
        RightTrigger,
        LeftThumbstickUp,
        LeftThumbstickDown,
        LeftThumbstickLeft,
        LeftThumbstickRight,        
        RightThumbstickUp,
        RightThumbstickDown,
        RightThumbstickLeft,
        RightThumbstickRight,        
        LeftStick,
        /// <summary>
        /// Count of the values above; keep it last so it can size per-button arrays.
        /// </summary>
        NumOfButtons,
    };
}
