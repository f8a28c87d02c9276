/*
 * Scripts a campaign level in which the player frees a captured brother. Init sets up the opposing
 * AI and both players' gold, hides the local commander, and finds the actor airship, the engineer
 * actor and the chain anchor. UpdateIntro runs the opening dialogue. Each frame of play,
 * UpdateScript sets income rates, flies pooled background airships and adjusts ambience volume;
 * once the anchor is deleted, it plays the freeing lines while the camera follows the engineer.
 * After a local win the camera holds on the engineer until the last line ends, and Shutdown hides
 * the airships and removes both actors.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System;

namespace Fly.Campaign
{
	class FreeAirship : Script
	{
         /// <summary>
         /// One entry of the fixed background airship pool; inUse marks an entry that is currently
         /// flying.
         /// </summary>
         class Airship
        {
            public Sprite spr = new Sprite();
            public Vector2 velocity;
            public int layerID;
            public Vector2 endPos;
            public Vector2 pos;
            public Vector2 startPos;
            public bool inUse;
        }
        /// <summary>
        /// Pool of five entries, so at most five background airships fly at once.
        /// </summary>
        private Airship[] airships = new Airship[5];
		private GameObj anchor;
		private int currNumEnemyStructs;
		private GameObj engineerActor;
		private GameObj actorAirship;

        private List<GameObj> shotsFired = new List<GameObj>();
        private float pickupTimer = 1.0f;

        private SoundMgr.SoundInstance ambience;

        /// <summary>
        /// Running count of spawns, used to alternate the airship art and layer.
        /// </summary>
        int airshipCount = 0;
        float airshipSpawnTime = 0;
        bool beenInside = false;
        Vector2 airshipStartPos;
        public FreeAirship()
        {

            fastTime = 180;

        }

		public override void Init()
		{
			
			// Player 1's character is assigned before base.Init runs.
			Structure.PlayerMap[1].Character = CharacterSelectUI.GetCharacter("Minion");
            base.Init();


            ambience = SoundMgr.GetInstance("Sound/industrialambience");
            ambience.IsLooped = true;
            ambience.Play();

            Player local = Structure.PlayerMap[0];

            Structure.PlayerMap[1].ai.OpeningBookGoldTarget = 5.0f;
            Structure.PlayerMap[1].ai.EnableAggression = true;
            Structure.PlayerMap[1].ai.globalBehaviors.Add(new ActivateStructureBehavior(Structure.PlayerMap[1].ai));

            Structure.PlayerMap[1].Gold = 40.0f;
            local.Gold = 75.0f;
            local.AutoGoldMod = 0.0f;

            // Moves the local commander to the start, hides it, and bars it from firing and
            // resetting. Its ID becomes 11, and the ID map is refreshed so lookups by the new ID
            // find it.
            local.commander.Position = local.StartPosition;
            local.commander.DisableCannon = true;
            local.commander.AllowReset = false;
            local.commander.Renderable.Hide();
            local.commander.ID = 11;

            GOUpdater.RefreshGoIDMapFor(local.commander);

            // Baseline count of enemy structures, lowered in UpdateScript as they fall.
            currNumEnemyStructs = Structure.PlayerMap[1].Structures.Count;

            // Both actors are found by fixed object IDs in the loaded level.
            actorAirship = GOUpdater.GetObjByID(9);
            airshipStartPos = actorAirship.Position;
            engineerActor = GOUpdater.GetObjByID(10);
            engineerActor.Renderable.Scale = new Vector2(0.35f, 0.35f);

            ViewContext.Active.camera.SetCenter(new Vector2(1424, ViewContext.Active.camera.screenSize.Y));

            for (int i = 0; i < airships.Length; i++)
            {
                airships[i] = new Airship();
            }

            List<GameObj> structures = GOUpdater.GetAllObjsByType(CannonObjType.Structure);

            // Takes the first ChainAnchor among the structures; if there is none, anchor stays
            // null.
            for (int i = 0; i < structures.Count; i++)
			{
				
				if(structures[i] is ChainAnchor)
				{
					this.anchor = structures[i];
					break;
				}
				
			}

            

		}

        /// <summary>
        /// Tries to spawn one airship every five seconds, and moves every active airship each call.
        /// </summary>
        void UpdateAirships(float delta)
        {
            airshipSpawnTime -= delta;


            if (airshipSpawnTime < 0)
            {
                // The timer is reset before the search, so when all five entries are busy the next
                // attempt waits another five seconds.
                airshipSpawnTime = 5.0f;
                for (int i = 0; i < airships.Length; i++)
                {
                    if (!airships[i].inUse)
                    {

                        airshipCount++;
                        // Every third spawn (counts 1, 4, 7 and so on) uses the Dirg2 art on layer
                        // 2; the rest use Dirg3 on layer 1.
                        int v = airshipCount % 3;
                        if (v == 1)
                        {
                            airships[i].spr.SetTexture("Levels/FreeAirship/Dirg2");
                            airships[i].layerID = 2;
                        }
                        if (v == 2 || v == 0)
                        {
                            airships[i].spr.SetTexture("Levels/FreeAirship/Dirg3");
                            airships[i].layerID = 1;
                        }
                        airships[i].inUse = true;
                        // Ships start at the right edge, x = 2048, and head for a point at y =
                        // 800. Entries with an even index swap start and end, so they fly the
                        // other way.
                        airships[i].endPos = new Vector2(Game1.RandMinMax(100, 1400), 800);
                        airships[i].pos = new Vector2(2048, Game1.RandMinMax(-100, 300));
                        if (i % 2 == 0)
                        {
                            Vector2 temp = airships[i].endPos;
                            airships[i].endPos = airships[i].pos;
                            airships[i].pos = temp;
                        }
                        break;
                    }
                }
            }


            for (int i = 0; i < airships.Length; i++)
            {
                if (airships[i].inUse)
                {
                    // An airship is released once it is within 10 units of its goal (squared
                    // distance 100), though it still moves this frame.
                    if (Vector2.DistanceSquared(airships[i].endPos, airships[i].pos) < 100)
                    {
                        airships[i].inUse = false;
                    }

                    Vector2 direction = (airships[i].endPos - airships[i].pos);
                    direction.Normalize();
                    // Accelerates toward the goal at 10 units per second squared, with speed
                    // capped at 25 units per second.
                    airships[i].velocity += direction * 10 * delta;
                    if (airships[i].velocity.Length() > 25)
                    {
                        airships[i].velocity.Normalize();
                        airships[i].velocity *= 25;
                    }

                    // The sprite faces its direction of horizontal travel.
                    if (airships[i].velocity.X < 0)
                    {
                        airships[i].spr.SpriteEffects = SpriteEffects.None;
                    }
                    else
                    {
                        airships[i].spr.SpriteEffects = SpriteEffects.FlipHorizontally;
                    }
                    airships[i].spr.Show();
                    // Drawn just below its background layer's Z and offset by that layer's
                    // parallax factor.
                    airships[i].spr.Z = Game1.scenery.backgroundLayers[airships[i].layerID].Z - 0.001f;

                    airships[i].pos += airships[i].velocity * delta;
                    airships[i].spr.Position = airships[i].pos + Scenery.GetParallaxFactor(airships[i].layerID);

                    DebugDraw.DrawCircle(airships[i].spr.Position, 40, Color.White);
                }

            }
        }

        /// <summary>
        /// Stage 2 creates its three lines once. It highlights the engineer once the first line is
        /// done and advances to the next stage when the last one is done.
        /// </summary>
        protected override bool UpdateIntro(float delta)
        {
            Camera c = ViewContext.Active.camera;
            Player enemy = Structure.PlayerMap[1];
            Player local = Structure.PlayerMap[0];
            if (stage == 2)
            {
                if (arrive == null)
                {
                    exclamation = ingameScript.AddLineAtCurrTime(0, "I'll save you brother!", true, null, 1f);
                    arrive = ingameScript.AddLineAtCurrTime(0, "Take out his HQ!", true, brother);
                    cannonInstruct = ingameScript.AddLineAtCurrTime(0, "Excuse me, but I can't allow that!");
                }
                if (ingameScript.IsLineDone(exclamation))
                {
                    StartHighlightElement(engineerActor.Position, "Captured Brother!");
                }
                if (ingameScript.IsLineDone(cannonInstruct))
                {
                    EndHighlightElement();
                    NextStage();
                }

            }
            return base.UpdateIntro(delta);
        }

        InGameScript.Line arrive;
        InGameScript.Line exclamation;
        InGameScript.Line encourage;
        InGameScript.Line cannonInstruct;
        InGameScript.Line answer;
        InGameScript.Line freed;
        protected override void UpdateScript(float delta)
		{
			Camera c = ViewContext.Active.camera;
            Player enemy = Structure.PlayerMap[1];
            Player local = Structure.PlayerMap[0];      
            // Income rates are forced every frame: full for the local player and 0.75 for the
            // enemy.
            local.AutoGoldMod = 1.0f;
            enemy.AutoGoldMod = 0.75f;
            base.UpdateScript(delta);
            UpdateAirships(delta);

            // Volume rises with the commander's Y. Example: 0.15 at Y = 0 and 0.4 at Y = 512.
            ambience.Volume = 0.15f + (local.commander.Position.Y/1024f) * 0.5f;

            
            List<GameObj> cannons = GOUpdater.GetAllObjsByType(CannonObjType.CannonTower);
            
            for (int i = 0;i < cannons.Count;i++)
            {
				if((cannons[i] as Structure).IsReady)
				{
					GameObj go = cannons[i];
				}
			}
            
            // Distinct shots are collected only until two have been seen. beenInside is set once
            // the local player selects a structure during that window.
            if(shotsFired.Count < 2)
            {
				List<GameObj> shots = GOUpdater.GetAllObjsByType(CannonObjType.Shot);
				
				for(int i = 0;i < shots.Count;i++)
				{
					if(!shotsFired.Contains(shots[i]))
					{
						shotsFired.Add(shots[i]);
					}
				}
				
				var selected = Structure.PlayerMap[0].SelectedStructure;
				if(selected != null)
				{
					if(!beenInside)
					{
						beenInside = true;	
					}
				}
						
            }

            // Follows the enemy structure count downward only.
            if(currNumEnemyStructs > Structure.PlayerMap[1].Structures.Count)
            {
				currNumEnemyStructs = Structure.PlayerMap[1].Structures.Count;
			}
			
			// The freed line is added once, guarded by freed being null. A second line follows if
			// the enemy still has a cannon tower, shield tower or HQ.
			if(anchor.Delete && freed == null)
			{
				freed = ingameScript.AddLineAtCurrTime(0, "Thanks!", true, brother, 1f);

                if (Structure.PlayerMap[1].GetStructure(Structure.Key.CannonTower) != null
                    || Structure.PlayerMap[1].GetStructure(Structure.Key.ShieldTower) != null
                    || Structure.PlayerMap[1].GetStructure(Structure.Key.HeadQuarters) != null)
                    ingameScript.AddLineAtCurrTime(0, "Now destroy the rest of his buildings!", true, brother, 1f);
			}
			
			// The camera centres and zooms on the engineer until the thanks line finishes.
			if(freed != null && !ingameScript.IsLineDone(freed))
			{
				c.SetDesiredCenter(engineerActor.Position);
				c.SetDesiredZoom(1.1f);				
			}
			
			
			
			
		}
		
		public override void FirstUpdateOnWinner(Player winner)
		{
			base.FirstUpdateOnWinner(winner);
			
			Player local = Structure.PlayerMap[0];
			
			// On a local win, arrive is replaced by the final line so that UpdateAfterPlayerWin
			// waits for it.
			if(winner == local)
			{
				ingameScript.AddLineAtCurrTime(1.5f, "Thanks!", true, brother, 0f);
                arrive = ingameScript.AddLineAtCurrTime(1.5f, "I'll help you fight uncle!", true, brother, 0f);
            }
		}
        /// <summary>
        /// Returns true at once, adding no sequence after a loss.
        /// </summary>
        public override bool UpdateAfterPlayerLoss(float delta)
        {
            return true;
        }
		public override bool UpdateAfterPlayerWin(float delta)
		{
            Player local = Structure.PlayerMap[0];
            Player enemy = Structure.PlayerMap[1];

            // The enemy commander drifts diagonally at about 124 units per second.
            enemy.commander.Position += new Vector2(0.5f,-0.5f)*175*delta;

            Vector2 medpoint = (engineerActor.Position + local.commander.Position)*0.5f;

            goalShower.ClearGoal();
            HideArrow();
            ViewContext.Active.camera.SetDesiredCenter(engineerActor.Position + new Vector2(0,100));
            ViewContext.Active.camera.SetDesiredZoom(1.15f);

			// base.UpdateAfterPlayerWin is evaluated first, so it runs every frame. The sequence
			// ends only when it returns true and the arrive line is done.
			if(base.UpdateAfterPlayerWin(delta) && ingameScript.IsLineDone(arrive))
            {
                return true;
            }
            return false;
		}
        /// <summary>
        /// Hides the airships, stops the ambience, re-enables selling and deletes both actors
        /// before the base shutdown runs.
        /// </summary>
        public override void Shutdown()
        {
            for (int i = 0; i < airships.Length; i++)
            {
                airships[i].spr.Hide();
            }
            ambience.Stop();
            Structure.PlayerMap[0].AllowSelling = true;
            engineerActor.Delete = true;
            actorAirship.Delete = true;
            base.Shutdown();
        }

    }
}
