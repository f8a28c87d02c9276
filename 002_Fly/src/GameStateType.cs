/*
 * Lists the game's top-level states, from None and Quit through loading, menus, campaign,
 * multiplayer, editing, army and level selection, and the end-of-round screens.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Xml.Serialization;

namespace Fly
{
    public enum GameStateType
    {
        None,
        Quit,
        Loading,
        Campaign,
        Multiplayer,
        Editing,
        EndRound,
        MultiplayerEndRound,
        NetMultiplayerState,
        ArmySelect,
        CampaignLoss,
        Traveling,
        LevelSelect,
        MainMenu,
        DemoQuit
    }
}
