/*
 * Runs one player's gold purse display, a panel loaded from a UI layout and placed left or right
 * by player ID. NotifyGold takes a free entry from a pool of ten floating "+N"/"-N" texts, tints
 * the gold text and pushes older alerts down. Update then eases colours and scales back to rest
 * each frame, moves alerts under the gold text and frees faded ones. FlashMoneyRed,
 * FlashBuildingCount and SetGoldPerSec set a spike that Update lerps back. Hide and Show set a
 * visible flag that NotifyGold and the campaign panels check.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
	class PlayerUI
	{
        public UIElement playerUI;

		private Player player;
		private Sprite buildPopFlinger;

		private ContentManager content;

		private float lastGold = 0.0f;
        private float lastGoldPerSec = 0.0f;

        private Vector2 highPos;

        /// <summary>
        /// Fixed pool: when all ten are in use, a gold change shows no new alert.
        /// </summary>
        private CostAlert[] costAlerts = new CostAlert[10];

		public PlayerUI(ContentManager cm, Player p)
		{
            content = cm;
            playerUI = UIManager.Load("Content/UI/InGame/Purse", content, null);

			player = p;
            for (int i = 0; i < costAlerts.Length; i++)
            {
                costAlerts[i] = new CostAlert();
            }

			
			buildPopFlinger = new Sprite("UI/Global/building");
			buildPopFlinger.RenderMode = Culler.RenderMode.ScreenSpace;
			buildPopFlinger.Z = 0.85f;
		}

        public void NotifyGold(float diff)
        {
            // Changes while hidden make no alert and no sound.
            if (visible == false)
                return;
            
            // A zero change leaves every alert unchanged.
            if(diff != 0)
            {
                for (int i = 0; i < costAlerts.Length; i++)
                {
                    if (costAlerts[i].inUse == false)
                    {
                        costAlerts[i].inUse = true;
                        costAlerts[i].costAlert.Show();
                        costAlerts[i].costAlert.Alpha = 255;
                        // Larger amounts start bigger and settle bigger; a change of -150 starts
                        // at scale 2.1 and settles at 1.75.
                        costAlerts[i].costAlert.Scale = new Vector2(1.1f + Math.Abs(diff) / 150.0f);
                        costAlerts[i].baseScale = new Vector2(1.0f + Math.Abs(diff) / 200.0f);

                        System.Text.StringBuilder sb = new System.Text.StringBuilder(20);
                        if (diff > 0)
                            sb.Append("+");

                        // The cast truncates toward zero, so a gain of 2.7 shows "+2".
                        sb.Append((int)(diff));
                        costAlerts[i].costAlert.Text = sb.ToString();

                        if (diff < 0)
                        {
                            // This tint lasts only briefly, since Update eases the text colour
                            // back to white each frame.
                            playerUI.GetElementByName("text").TextColor = Color.Gold;
                            costAlerts[i].costAlert.Color = Color.Gold;
                            costAlerts[i].costAlert.DropShadowColor = Color.DarkRed;
                        }
                        else
                        {
                            playerUI.GetElementByName("text").TextColor = Color.Green;
                            costAlerts[i].costAlert.Color = Color.Green;
                            costAlerts[i].costAlert.DropShadowColor = Color.DarkGreen;
                        }

                        if (diff < 0)
                            player.PlaySound("Sound/chaching", MoreMath.Clamp(0.15f + Math.Abs(diff)/300.0f, 0, 1.0f), 0.33f, 0);

                            
                        break;
                    }
                }
                // Runs after the new alert is claimed, so the newest has order 1 and each older
                // one moves 30 pixels further down.
                for (int i = 0; i < costAlerts.Length; i++)
                {
                    if (costAlerts[i].inUse)
                        costAlerts[i].order += 1;
                }
            }

            
        }

		public void Update(float delta)
		{
			// Only IDs 0 and 1 are placed; any other ID keeps whatever position the panel had.
			if (player.ID == 0)
			{
                playerUI.ScreenPosition = new Vector2(10, 10);
            }

			if (player.ID == 1)
			{
                playerUI.ScreenPosition = new Vector2(790, 10);
            }

            // The speed panel shows only for player 0 in a campaign while visible, and the medal
            // only when the Efficiency element is itself visible.
            if (GameState.Active is CampaignState && player.ID == 0 && visible)
            {
                playerUI.GetElementByName("Speed").Show();
                if(playerUI.GetElementByName("Efficiency").Visible)
                    playerUI.GetElementByName("efficiencymedal").Show();
            }
            else
            {
                playerUI.GetElementByName("Speed").Hide();
                playerUI.GetElementByName("efficiencymedal").Hide();
            }


            // Makes the purse picture scale about its own position, so the flash grows in place.
            playerUI.GetElementByName("purse pic").ScaleOrigin = playerUI.GetElementByName("purse pic").ScreenPosition;

			Color c = playerUI.GetElementByName("purse pic").Color;
            c = Color.Lerp(c, Color.White, delta * 4.0f);

            playerUI.GetElementByName("purse pic").Color = c;
            // Overwrites the tints from NotifyGold and FlashMoneyRed, so they fade back to the
            // purse picture's colour as it returns to white.
            playerUI.GetElementByName("text").TextColor = c;
            playerUI.GetElementByName("mid").TextColor = c;

			playerUI.GetElementByName("purse pic").ScaleMod = Vector2.Lerp(playerUI.GetElementByName("purse pic").ScaleMod, Vector2.One, delta * 8.0f);

            // Efficiency is shown as a truncated percentage, so 0.876 reads "87".
            playerUI.GetElementByName("EfficiencyText").Text = ((int)(player.GetEfficiency() * 100)).ToString();
            // Below the threshold the medal turns transparent rather than hidden, so Show/Hide
            // above keeps controlling it.
            if (player.GetEfficiency() < Campaign.Script.EfficiencyStarThreshold)
            {
                playerUI.GetElementByName("efficiencymedal").Color = Color.Transparent;
            }
            else
            {
                playerUI.GetElementByName("efficiencymedal").Color = Color.White;
            }

            playerUI.GetElementByName("goldcount").TextScale = Vector2.Lerp(playerUI.GetElementByName("goldcount").TextScale, new Vector2(1), delta * 4.0f);
            for (int i = 0; i < costAlerts.Length; i++)
            {
                // Every alert is updated, free or not, and each sits at 30 pixels below the gold
                // text plus 30 per order step.
                costAlerts[i].Update(playerUI.GetElementByName("text").ScreenPosition + new Vector2(0, 30), delta);
            }

			lastGold = player.Gold;
		}

		/// <summary>
		/// A negative time is shown as overtime: red text, transparent medal and a minus sign, e.g.
		/// -75.4 gives "-01:15".
		/// </summary>
		public void SetCurrTime(float currTime)
		{
            playerUI.GetElementByName("SpeedText").TextColor = Color.White;
            playerUI.GetElementByName("speedmedal").Color = Color.White;
            bool negative = false;
            if(currTime < 0.0f)
            {
                currTime *= -1;
                playerUI.GetElementByName("SpeedText").TextColor = Color.Red;
                playerUI.GetElementByName("speedmedal").Color = Color.Transparent;
                negative = true;
            }

            
            int currMin = (int)(currTime / 60.0f);
            // Seconds are truncated, so 59.9 shows "00:59".
            int currSec = (int)(currTime - currMin * 60);
            if (!negative)
            {
                playerUI.GetElementByName("SpeedText").Text = currMin.ToString("D2") + ":" + currSec.ToString("D2");
            }
            else
            {
                playerUI.GetElementByName("SpeedText").Text = "-" + currMin.ToString("D2") + ":" + currSec.ToString("D2");
            }
		}

		public void SetGoldString(string goldString)
		{
            playerUI.GetElementByName("text").Text = goldString;
		}

        /// <summary>
        /// Unlike Hide, leaves the visible flag set, so a later NotifyGold can still show alerts.
        /// </summary>
        public void Shutdown()
		{
			for (int i = 0; i < costAlerts.Length; i++)
			{
				costAlerts[i].costAlert.Hide();
			}
            playerUI.Hide();
			buildPopFlinger.Hide();
		}

		public void FlashBuildingCount()
		{
            playerUI.GetElementByName("Pop").ScaleMod = new Vector2(1.3f);
		}

		/// <summary>
		/// Update eases the red back to the purse picture's colour and the 1.3 scale back to 1.
		/// </summary>
		public void FlashMoneyRed()
		{
            playerUI.GetElementByName("text").TextColor = Color.Red;
            playerUI.GetElementByName("mid").TextColor = Color.Red;
            playerUI.GetElementByName("purse pic").ScaleMod = new Vector2(1.3f);

			player.PlaySound("Sound/buzzer");
		}

        /// <summary>
        /// Checked by NotifyGold and by Update's campaign panel logic.
        /// </summary>
        bool visible = true;
        internal void Hide()
        {
            visible = false;
            playerUI.Hide();
            for (int i = 0; i < costAlerts.Length; i++)
            {
                costAlerts[i].costAlert.Hide();
            }
            buildPopFlinger.Hide();
        }

        /// <summary>
        /// Shows only the panel; alerts appear again when the next NotifyGold shows one.
        /// </summary>
        internal void Show()
        {
            visible = true;
            playerUI.Show();
        }

        internal void SetGoldPerSec(float g)
        {
            // The pop to text scale 2 happens only when the value changes, then Update eases it
            // back to 1; the text is truncated, so 3.9 reads "3".
            if (g != lastGoldPerSec)
            {
                lastGoldPerSec = g;
                playerUI.GetElementByName("goldcount").Text = ((int)(g)).ToString();
                playerUI.GetElementByName("goldcount").TextScale = new Vector2(2.0f);
            }
            
        }

		public void ShowBuildingFlinger(Vector2 worldSpacePos)
		{
		}


        /// <summary>
        /// A pooled floating text; inUse marks it taken and order sets how far below the gold text
        /// it settles.
        /// </summary>
        private class CostAlert
        {
            public bool inUse;
            public int order;
            public TextSprite costAlert;
            public Vector2 baseScale;

            public CostAlert()
            {
                costAlert = new TextSprite();
                costAlert.SetFont("SoupOfJustice25", Game1.content);
                costAlert.RenderMode = Culler.RenderMode.ScreenSpace;
                costAlert.Show();
                // Shown but fully transparent, so a free alert is invisible until NotifyGold sets
                // its alpha to 255.
                costAlert.Alpha = 0;
                costAlert.Z = 0.8f;
                costAlert.Color = Color.Gold;
                costAlert.DropShadowColor = Color.DarkRed;
                costAlert.DropShadowDist = 1.0f;
            }

            public void Update(Vector2 basePos, float delta)
            {
                // Fades by a fraction delta of the current alpha each frame; the byte cast
                // truncates, so alpha drops each frame until it is under 5, e.g. 4 becomes 3.
                costAlert.Alpha = (byte)(MoreMath.Lerp((float)costAlert.Alpha, 0.0f, delta));
                costAlert.Position = Vector2.Lerp(costAlert.Position, basePos + new Vector2(0, order * 30), delta * 10.0f);
                costAlert.Scale = Vector2.Lerp(costAlert.Scale, baseScale, delta * 5.0f);

                // Below 5 the alert counts as faded and returns to the pool with order reset.
                if (inUse == true && costAlert.Alpha < 5)
                {
                    order = 0;
                    inUse = false;
                }

            }
        }
        
	}
}
