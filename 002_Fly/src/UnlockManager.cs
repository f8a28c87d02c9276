/*
 * Shows newly unlocked buildings, pilots, misc items and notes one at a time in a shared pop-up.
 * AddUnlock queues an Unlock, and the first one queued becomes the current one. On each frame,
 * UnlockManager.Update runs only the current unlock: it fills the pop-up for that unlock's type
 * and scales it up from the screen center as the unlock's totalTime climbs from 0 to 1. NextUnlock
 * hides the current unlock and moves on, and after the last one it clears the queue. All unlocks
 * share one sparkle effect, which is loaded on first use and disposed when an unlock shuts down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class Unlock
    {
        /// <summary>
        /// A single effect shared by every Unlock. It is loaded lazily in the constructor and
        /// reloaded after Shutdown sets it to null.
        /// </summary>
        static GEffect sparkle;
        Vector2 initPos;
        public World.UnlockDef def;
        public bool Visible = false;
        /// <summary>
        /// Progress of the pop-in from 0 to 1. UnlockManager uses it as the pop-up scale and as the
        /// test for a fully shown unlock.
        /// </summary>
        public float totalTime;

        public Unlock(World.UnlockDef unlockDef, Vector2 ip)
        {
            initPos = ip;
            if (sparkle == null)
            {
                sparkle = GEffect.LoadEffectFromFile("Content/Effects/sparkleburst.txt", Game1.content);
            }
            def = unlockDef;
        }

        public void Update(float delta, Vector2 desiredPos)
        {
            if (Visible)
            {
                sparkle.Show();
                // Show and Start are called on every frame while the unlock is visible.
                sparkle.Start();

                // Climbs at 3 per second and stops at 1, so the pop-in takes a third of a second.
                totalTime += delta * 3f;
                if (totalTime > 1f)
                    totalTime = 1f;
            }
            else
            {
                sparkle.Stop();
            }
        }

        public void Shutdown()
        {
            // Disposes the shared effect and clears it so the next unlock loads a fresh one.
            if (sparkle != null)
            {
                sparkle.Dispose();
                sparkle = null;
            }
        }
    }
    static class UnlockManager
    {
        static List<Unlock> unlocks = new List<Unlock>();
        /// <summary>
        /// Loaded on the first AddUnlock and kept afterwards. Clear only hides it.
        /// </summary>
        static UIElement unlockUI;
        /// <summary>
        /// Index of the unlock being shown. It is meaningful only while unlocks is non-empty.
        /// </summary>
        static int current = 0;
        static Vector2 desiredPos;

        public static void AddUnlock(World.UnlockDef unlockDef, Vector2 initPos)
        {
            if(unlockUI == null)
            {
                unlockUI = UIManager.Load("Content/UI/unlockbuilding.xml", Game1.content, null, null);
            }
            Unlock u = new Unlock(unlockDef, initPos);

            unlocks.Add(u);

            // Only the first unlock in an empty queue is made visible at once. Later ones wait
            // until NextUnlock reaches them.
            if (unlocks.Count == 1)
            {
                unlocks[0].Visible = true;
                current = 0;
            }
        }


        public static void SetDesiredPos(Vector2 dp)
        {
            desiredPos = dp;
        }

        public static void Update(float delta)
        {
            // Only the current unlock writes into the shared UI on each frame.
            for (int i = 0; i < unlocks.Count; i++)
            {
                if (i != current)
                    continue;
                unlocks[i].Update(delta, desiredPos);
                unlockUI.Show();
                if (unlocks[i].def.unlockType == World.UnlockDef.UnlockType.Building || unlocks[i].def.unlockType == World.UnlockDef.UnlockType.Pilot || unlocks[i].def.unlockType == World.UnlockDef.UnlockType.Misc)
                {
                    unlockUI.GetElementByName("noteinfo").Hide();
                    unlockUI.GetElementByName("buildinginfo").Show();
                    if (unlocks[i].def.unlockType == World.UnlockDef.UnlockType.Building || unlocks[i].def.unlockType == World.UnlockDef.UnlockType.Misc)
                    {
                        // Building and misc images are shown at the texture's own pixel size.
                        Texture2D texture = TextureMgr.GetTexture(unlocks[i].def.texture);
                        unlockUI.GetElementByName("buildingimage").SetTexture(unlocks[i].def.texture);
                        unlockUI.GetElementByName("buildingimage").Size = new Vector2(texture.Width, texture.Height);
                        unlockUI.GetElementByName("buildingimage").Sprite.Origin = new Vector2(0.5f, 0.5f);
                        unlockUI.GetElementByName("buildingdesc").Text = unlocks[i].def.caption;
                        unlockUI.GetElementByName("buildingTitle").Text = unlocks[i].def.title;
                        unlockUI.GetElementByName("label").Text = "New Building!";
                    }
                    if (unlocks[i].def.unlockType == World.UnlockDef.UnlockType.Pilot)
                    {
                        // For pilots, the def's texture field names a character definition, whose
                        // texture is shown at half size.
                        string texName = CharacterDef.FindDefFor(unlocks[i].def.texture).texName;
                        Texture2D texture = TextureMgr.GetTexture(texName);
                        unlockUI.GetElementByName("buildingimage").SetTexture(texName);
                        unlockUI.GetElementByName("buildingimage").Size = new Vector2(texture.Width, texture.Height) * .5f;
                        unlockUI.GetElementByName("buildingimage").Sprite.Origin = new Vector2(0.5f, 0.5f);
                        unlockUI.GetElementByName("buildingdesc").Text = unlocks[i].def.caption;
                        unlockUI.GetElementByName("buildingTitle").Text = unlocks[i].def.title;
                        unlockUI.GetElementByName("label").Text = "New Pilot!";
                    }
                }
                if (unlocks[i].def.unlockType == World.UnlockDef.UnlockType.Note)
                {
                    unlockUI.GetElementByName("noteinfo").Show();
                    unlockUI.GetElementByName("buildinginfo").Hide();
                    unlockUI.GetElementByName("label").Text = "New Note!";
                    unlockUI.GetElementByName("notetext").Text = unlocks[i].def.caption;
                    unlockUI.GetElementByName("seal").SetTexture(unlocks[i].def.texture);
                }
                // The pop-up scale follows totalTime, for example 0.5 after a sixth of a second,
                // and grows around the screen center.
                unlockUI.ScaleMod = Vector2.Lerp(new Vector2(0, 0), new Vector2(1, 1), unlocks[i].totalTime);
                unlockUI.ScaleOrigin = ViewContext.Active.camera.halfScreenSize;
            }
        }

        public static bool IsUnlockShown()
        {
            // True once the current unlock has finished scaling in. The bounds checks make it
            // false when the queue is empty.
            return current < unlocks.Count && current >= 0 && unlocks[current].totalTime >= 1f;
        }

        public static bool UnlockActive()
        {
            return unlocks.Count > 0;
        }
        /// <summary>
        /// Indexes unlocks[current] directly, so it must only be called while UnlockActive is true.
        /// </summary>
        public static void NextUnlock()
        {
            unlocks[current].Visible = false;
            unlockUI.Hide();
            current++;
            // Moving past the last unlock resets the index and empties the queue, so UnlockActive
            // then returns false.
            if (current >= unlocks.Count)
            {
                current = 0;
                Clear();
                return;
            }
            unlocks[current].Visible = true;
        }

        public static void Clear()
        {
            // Because sparkle is shared, the first Shutdown disposes it and the rest find it null.
            // The next AddUnlock then loads a fresh copy.
            for (int i = 0; i < unlocks.Count; i++)
            {
                unlocks[i].Shutdown();
            }
            unlocks.Clear();
            if (unlockUI != null)
            {
                unlockUI.Hide();
            }

        }
    }
}
