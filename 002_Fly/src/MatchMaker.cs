/*
 * Tracks two ready flags, index 0 for the server side and 1 for the client, and a three-second
 * countdown that runs only while both are set. Init resets everything. Update must be called each
 * frame; it copies the timer to oldTimer first, so GetCountJustStarted is true only on the frame
 * the count leaves 3. Clearing any player's flag with SetReady restarts the countdown.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
    static class MatchMaker
    {
        public static bool netPlay = false;

        public static string preferredWorld;

        static bool[] ready = new bool[2];
        static float timer = 3.0f;
        static float oldTimer = 3.0f;
        public static void Init()
        {
            timer = 3.0f;
            oldTimer = 3.0f;
            NetGame.ResetSession();

            ready[0] = false;
            ready[1] = false;
        }
        public static bool GetPlayerReady(int i)
        {
            return ready[i];
        }

        public static float RemainingTime()
        {
            return timer;
        }

        public static bool GetCountJustStarted() {
            return (timer < 3.0f && oldTimer >= 3.0f && ready[0] && ready[1]);
        }

      internal static bool GetCountingDown()
      {
         return (timer < 3.0f);
      }

        public static bool GetEveryoneReadyToStart() {
            // True once the countdown has gone below zero, after about three seconds with both
            // players staying ready.
            return timer < 0;
        }
        public static void Update(float delta)
        {
            oldTimer = timer;
           
                bool serverReady = ready[0];
                bool clientReady = ready[1];
           
            if (serverReady && clientReady)
            {
                timer -= delta;
            }
        }


        #region Sync

        public static void SetReady( bool b , int i ) {
            if (netPlay)
            {
                if (NetGame.IsSessionValid())
                {
                }
            }
            else
            {
                ready[ i ] = b;
            }
            if (!b)
            {
                timer = 3.0f;
            }
        }

        #endregion

    }
}
