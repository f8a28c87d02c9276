/*
 * Shows a cooldown as a number drawn over a meter sprite, with a ticker sprite whose frame follows
 * elapsed time. Callers set the anchor with SetPosition and call Update each frame. Update puts
 * the meter on the text and the ticker on the meter's center, so all three follow one position.
 * While counting, the pieces grow toward a target scale; when hidden or finished they shrink
 * toward zero. Flash starts a brief random jiggle.
 */
using Fly;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Fly
{
   public class ClockUI
   {
      public TextSprite cooldownSpr;
      public Sprite cooldownMeter;
      public Sprite cooldownTicker;
      public float Z = 0.5f;
      /// <summary>
      /// Seconds of jiggle left; Flash sets it to 0.2 and Update counts it down by delta.
      /// </summary>
      float jiggleTime = 0.0f;

      public ClockUI()
      {
         cooldownSpr = new TextSprite();
         cooldownSpr.SetFont("SoupOfJustice25", Game1.content);
         cooldownSpr.Origin = new Vector2(0.5f, 0.5f);
         cooldownSpr.DropShadowColor = Color.White;
         cooldownSpr.DropShadowDist = 1f;
         cooldownSpr.Color = Color.LightGray;

         cooldownMeter = new Sprite("UI/Meter/meter_cooldown", Game1.content);
         cooldownTicker = new Sprite("UI/Meter/meter", Game1.content);
      }

      public void Shutdown()
      {
         cooldownSpr.Hide();
         cooldownTicker.Hide();
         cooldownMeter.Hide();
      }

      public void SetPosition(Vector2 p)
      {
         cooldownSpr.Position = p;
      }

      // going in, animIndex==0 is for select anim, ==1 is for shelled anim.
      public void Update(float delta,
                          int    animIndex,
                          float  currTime,
                          float  maxTime,
                          bool   show,
                          bool   selected)
      {
         jiggleTime -= delta;
         // The random offset is added to the current position, so it builds up across frames
         // unless SetPosition resets the anchor first. With Flash's 0.2 and delta 1/60 this runs
         // for about 10 frames.
         if(jiggleTime > delta)
         {
            cooldownSpr.Position += new Vector2(Game1.RandMinMax(-5,5), Game1.RandMinMax(-5,5));
         }
         // only render this if it's supposed to, and if it's not maxed out yet.
         
         if(animIndex == 1)
         {
            cooldownSpr.Color = new Color(255, 50, 50, 255);
         }
         else
         {
            cooldownSpr.Color = new Color(50, 50, 255, 255);
         }
         

         cooldownMeter.Position = cooldownSpr.Position;

         if ( !show || currTime >= maxTime)
         {
            cooldownMeter.CurrFrame = 0;
            // A lerp factor of delta*8 closes a fixed share of the remaining gap each frame, about
            // 13% at 60 fps, so the pieces shrink smoothly instead of vanishing at once.
            cooldownMeter.Scale = Vector2.Lerp(cooldownMeter.Scale, Vector2.Zero, delta * 8.0f);
            cooldownSpr.Scale = Vector2.Lerp(cooldownSpr.Scale, Vector2.Zero, delta*8.0f);
            cooldownTicker.Scale = Vector2.Lerp(cooldownTicker.Scale, Vector2.Zero, delta*8.0f);
         }
         else
         {
            float scale = 1.25f;
            // During the first second of a cooldown the pieces aim for 1.75, then ease back down
            // to 1.25.
            if(currTime < 1.0f) scale = 1.75f;

            cooldownMeter.Scale = Vector2.Lerp(cooldownMeter.Scale, new Vector2(scale), delta * 5.0f);
            float rightX  = cooldownMeter.BoundingBox.Max.X;
            float leftX = cooldownMeter.BoundingBox.Min.X;
            
            cooldownSpr.Scale = Vector2.Lerp(cooldownSpr.Scale, new Vector2(scale), delta*5.0f);

            cooldownSpr.Show();
            cooldownMeter.Show();

            cooldownSpr.Z = Z + 0.01f;
            cooldownMeter.Z = Z;
            // Adding 1 before truncation shows the seconds left rounded up: maxTime 5 and currTime
            // 2.3 give 3.7 and the text "3", and the last partial second shows "1".
            float roundedCooldown = (maxTime - currTime) + 1;


            if (roundedCooldown > 1)
            {
               cooldownSpr.Text = ((int) roundedCooldown).ToString();
            }

            // The frame is the elapsed fraction times the frame count: currTime 2.5 of 5 with 16
            // frames gives frame 8.
            cooldownTicker.CurrFrame = (int) ((currTime / (maxTime)) * cooldownTicker.NumOfFrames);
            cooldownTicker.Scale = new Vector2(0.72f);
         }
         cooldownTicker.Show();
         //red and blue arrows
         cooldownTicker.Position = cooldownMeter.Center;
         cooldownTicker.Z = cooldownMeter.Z + 0.0001f;

         cooldownTicker.NumOfFrames = 16;
         
         

         cooldownTicker.Color = new Color(0, 0, 0, 200);

         DebugDraw.DrawBox(cooldownTicker.BoundingBox, Color.Red);
      }

      internal void Flash()
      {
         jiggleTime = 0.2f;
      }
   }
}
