/*
 * Keeps one side's match state: gold, owned structures and units, territory, the slot bought but
 * not yet placed, and the cursor and UI sprites that show all of this. Each frame Update runs the
 * AI, skill tree and character, pins the default territory to the ground under the start position,
 * picks the owned structure nearest the cursor, recomputes buildPos through UpdateBuildPos,
 * animates the cursor, ticker and AoE ring, and refreshes income, selling progress and the
 * territory bounds. Input comes through ProcessInput for movement and handleGamepadButtonDown/Up
 * for selecting, buying, building, selling and upgrading. A slot is paid for in TryBuySlot and
 * held in slotToFire until FireBuilderShot places it at buildPos, which IsPositionValidFor,
 * IsOpenBuildPosition, IsInTerritory and GetBuildingInPosition must accept first. Dropping a held
 * slot through SellSlotBack, TryBuySlot or selecting the HQ refunds its cost, and Reset and
 * Shutdown delete everything the player owns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;



namespace Fly
{
	/// <summary>
	/// One side of the match, either human-driven through the input handlers or driven by an AI
	/// when ai is set; most input handlers return at once when ai is non-null.
	/// </summary>
	class Player
	{
		#region Fields

		/// <summary>
		/// Bar shown above a structure while it is being sold, filled by UpdateProgressUI from
		/// demolishTime.
		/// </summary>
		UIBar progressBar;
		/// <summary>
		/// Tint chosen in the constructor from the player id; it also colours the outpost AoE ring.
		/// </summary>
		Color color;
		/// <summary>
		/// Slot definitions from Slot.GetSlotSet, searched by name and by key; Reset puts every
		/// costMod back to 1.
		/// </summary>
		public List<Slot> actionSlots;
		/// <summary>
		/// Entries may be null; InAvailableSlots skips them.
		/// </summary>
		public List<Slot> availableSlots = new List<Slot>();
		public PlayerUI playerUI;
		public BuildUI buildUI;
		public ContourUI contourUI;
		/// <summary>
		/// Ring drawn at buildPos while a floating structure is held, sized to show that
		/// structure's reach.
		/// </summary>
		Sprite aoeRing;

        public int ID;

		World world;

		/// <summary>
		/// Cooldown meter drawn at the cursor; its frame is chosen from the cooldown fraction of
		/// the highlighted structure.
		/// </summary>
		Sprite ticker;
		Sprite progressBack;
		TextSprite progressText;
		Sprite cursor;
        /// <summary>
        /// Created lazily on the first Update as a looping sound; Reset silences and stops it.
        /// </summary>
        SoundMgr.SoundInstance tickerSnd = null;
		
		/// <summary>
		/// Territory that Update moves each frame to the ground below the start position;
		/// InitTerritory recreates it when it is missing or marked for deletion.
		/// </summary>
		public Territory defaultTerritory;
		public StructureUI structureUI;
		/// <summary>
		/// Mouse world position saved when a structure is selected with the keyboard and restored
		/// when that selection ends, so the pointer returns to where it was.
		/// </summary>
		Vector2 outsideMousePos;
		private Structure selectedStructure = null;
		public Commander commander;
		public Structure HQ;
		Structure highlightedStructure;
		/// <summary>
		/// Extra radius added to every territory circle in the build validity checks.
		/// </summary>
		public static float territoryCheckTolerance = 15f;
		/// <summary>
		/// Largest vertical gap between the commander and buildPos at which TryBuild will fire a
		/// structure.
		/// </summary>
		public static float slotDropHeight = 250f;
		public static int MaxSlots = 5;
		
		/// <summary>
		/// Four arm sprites spun around the cursor; the array length is the loop bound everywhere.
		/// </summary>
		private Sprite[] cursorArms = new Sprite[4];
		
		/// <summary>
		/// Owned structures, stored as GameObj; the GetStructure overloads cast entries back to
		/// Structure.
		/// </summary>
		List<GameObj> structures = new List<GameObj>(1);
		public List<GameObj> Units = new List<GameObj>();
		
		float maxUpgradeTime = 1.0f;
		/// <summary>
		/// Capped at 1000 by AddSpecialPower; GetSpecialPowerPercent divides by that same 1000.
		/// </summary>
		float specialPower = 0f;
		/// <summary>
		/// Starting gold; AttemptBuy refuses any purchase that would make it negative and AddGold
		/// clamps it at 0.
		/// </summary>
		private float gold = 45;

		/// <summary>
		/// buildPos from the previous frame; a jump of more than 10 units plays the highlight sound
		/// in Update.
		/// </summary>
		Vector2 lastBuildPos;
		
		/// <summary>
		/// Coin sprites that fly from a world point to the purse icon when gold is added with
		/// notification.
		/// </summary>
		FlingerUI goldFlinger;
		float flashTime = 0f;
		float totalTime = 0f;

        public bool PlaySounds = true;

		/// <summary>
		/// Income figure rebuilt from scratch every frame by UpdateGoldPerSec.
		/// </summary>
		float goldPer5s = 0f;
		
		/// <summary>
		/// Cleared at the start of every UpdateProgressUI and set again only while a highlighted
		/// structure is being sold.
		/// </summary>
		bool upgradeProgressVisible = false;
		public float minTX = 0; //these are set and relative to any _visible_ territory markers. they contain the min and max box area. useful for the sieger, which may want to stay in a certain area on the map
		public float minTY = 0;
		public float maxTX = 0;
		public float maxTY = 0;
		float prevGold; //compare this to gold to update the UI visually
		public float contourMinX;
		public float contourMaxX;
		
		InputDevice inputDevice;
		/// <summary>
		/// Rebuilt every Update from the commander position plus an offset; the highlight search
		/// tests against it.
		/// </summary>
		Vector2 cursorPos;
		/// <summary>
		/// Accumulated stick direction, kept at length 1 or less; it pushes the cursor ahead of the
		/// commander.
		/// </summary>
		Vector2 selectDir = new Vector2(0, 0); 
		Vector2 lastMoveDir; //for controller control
		/// <summary>
		/// Mouse world position from ProcessInput; the keyboard cursor arms are placed here.
		/// </summary>
		Vector2 mouseDest;

		public float unitLifeMod = 1f;
		public float unitSpeedMod = 1f;
		public float unitAttackMod = 1f;

		public float AutoGoldMod = 1.0f;

		public bool siegerAttacking = true;
		public bool AllowBuilding = true;
		public bool AllowSelling = true;
		public bool AllowUpgrading = true;
		public float moneySpent = 0;

		/// <summary>
		/// Slot already paid for but not yet placed; any path that clears it without building gives
		/// the cost back.
		/// </summary>
		public Slot slotToFire = null;
		/// <summary>
		/// Where the held slot would be built; both components at float.MaxValue mean
		/// UpdateBuildPos found no ground, and TryBuild returns at once on that value.
		/// </summary>
		public Vector2 buildPos;
		
		/// <summary>
		/// Set when A is pressed over a demolishable structure, cleared when A is released or when
		/// the sale completes after one second.
		/// </summary>
		bool demolishing = false;
		float demolishTime = 0;
		
		bool uiVisible = true;
		/// <summary>
		/// Gates commander.SetMoveDir in ProcessInput; Update sets it true every frame for a
		/// human-driven player.
		/// </summary>
		bool updateMove = true;
		private bool inputEnabled = true;

		public AI ai = null; //may be null!

		private Character character;
		/// <summary>
		/// Replacing the character shuts the old one down first; a non-null new character also
		/// refreshes the commander's airship, which requires commander to be an AirCommander.
		/// </summary>
		public Character Character
		{
			get { return character; }
			set
			{
				if ( character != null )
				{
					character.Shutdown();
				}
				character = value;
				if ( commander != null  && character != null )
				{
					( commander as AirCommander ).UpdateAirshipFor( character );
				}
			}
		}
		
		#endregion
		
		/// <summary>
		/// Builds sprites, the coin flinger pool of 50, slots and UI objects, then the default
		/// territory; the UI objects receive this player, so fields such as color and world are set
		/// before them.
		/// </summary>
		public Player(int id, ContentManager content, World w)
		{
			ticker = new Sprite("UI/Meter/meter");
			cursor = new Sprite("Effects/graphics/blob");
			
			for(int a = 0; a < cursorArms.Length; a++)
				cursorArms[a] = new Sprite("Effects/graphics/cursor_arm");
			
			goldFlinger = new FlingerUI();
			
			goldFlinger.InitFlingers(50);

            ID = id;
			color = Color.White;
			// Player 0 gets a blue tint and player 1 an orange one; any other id keeps white.
			if(id == 0)
				color = new Color(100, 150, 255);
			if(id == 1)
				color = new Color(255, 150, 100);
			
			world = w;
			
			progressBar = new UIBar( Color.Red, false );
			actionSlots = Slot.GetSlotSet();
			aoeRing = new Sprite("Effects/graphics/shield", Game1.content);
			
			contourUI = new ContourUI( content, this );
			
			playerUI = new PlayerUI( content, this );
			buildUI = new BuildUI(content, this);
			structureUI = new StructureUI(this);
			
			// defaultTerritory is still null here, so this always creates a fresh territory.
			InitTerritory();

			
			
			progressText = new TextSprite();
			progressText.SetFont("SoupOfJustice25", content);
			
			progressBack = new Sprite();
			progressBack.SetTexture("UI/Global/selling_text_bg");
		}

		public Color Color
		{
			get { return color; }
		}

		/// <summary>
		/// Linear search; the first slot with a matching name wins and null is returned when none
		/// matches.
		/// </summary>
		public Slot FindSlotByName(string name)
		{
			for(int a = 0; a < actionSlots.Count; a++)
			{
				if(actionSlots[a].name == name)
					return actionSlots[a];
			}
			return null;
		}

		/// <summary>
		/// Same search as FindSlotByName but on the structure key.
		/// </summary>
		internal Slot FindSlotByKey(Structure.Key key)
		{
			for(int a = 0; a < actionSlots.Count; a++)
			{
				if(actionSlots[a].key == key)
					return actionSlots[a];
			}
			return null;
		}

		/// <summary>
		/// Index of the first non-null available slot with key k, or -1 when none matches.
		/// </summary>
		public int InAvailableSlots(Structure.Key k)
		{
			for(int a = 0; a < availableSlots.Count; a++)
			{
				if(availableSlots[a] != null && availableSlots[a].key == k)
					return a;
			}
			return -1;
		}
		
		/// <summary>
		/// Only creates a territory when none exists or the current one is flagged Delete, so
		/// repeated calls do not stack territories; Radius is set straight to FinalRadius so it
		/// starts at full size.
		/// </summary>
		public void InitTerritory()
		{
			if(defaultTerritory == null || defaultTerritory.Delete)
			{
				defaultTerritory = new Territory();
				defaultTerritory.Radius = defaultTerritory.FinalRadius;
				
				GOUpdater.Add(defaultTerritory);
			}
		}

		/// <summary>
		/// Runs only when the value actually changes: the old structure is deselected (unless
		/// already deleted) and the keyboard mouse restored, then the new one is selected, the
		/// mouse saved, the name/cost UI refreshed and a sound played.
		/// </summary>
		public Structure SelectedStructure {
			get { return selectedStructure; }
			set {
				if( selectedStructure != value ){
					if( selectedStructure != null && !selectedStructure.Delete )
					{
						selectedStructure.Deselect();
						if( InputDevice == InputDevice.Keyboard )
						{
							Game1.input.SetMouseWorldPos( outsideMousePos );
						}
					}
					selectedStructure = value;
					if( selectedStructure != null ){
						if( InputDevice == InputDevice.Keyboard )
						{
							outsideMousePos = Game1.input.GetMouseWorldPos();
						}
						selectedStructure.Select();
						structureUI.updateNameCostUI();
                        this.PlaySound( "Sound/Floomp", 0.8f, 0f, 0f );

						//this should actually function like picking up a building
						if ( selectedStructure.key == Structure.Key.HeadQuarters && slotToFire != null )
						{
							AddGold(slotToFire.GetCost());
                            this.PlaySound("Sound/unpick", 0.5f, 0, 0);
							slotToFire = null;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Returns the first owned structure with key k, or null.
		/// </summary>
		public Structure GetStructure(Structure.Key k)
		{
			Structure s = null;
			for(int a = 0; a < structures.Count; a++)
			{
				if(GetStructure(a).key == k)
					return GetStructure(a);
			}
			return s;
		}
		
		/// <summary>
		/// Matches when the structure's category flags contain c; structures without a definition
		/// slot are skipped.
		/// </summary>
		public Structure GetStructure(SlotDef.Category c) //better to always do enum lookups than casted classname lookups
		{
			Structure s = null;
			for(int a = 0; a < structures.Count; a++)
			{
				if(GetStructure(a).DefinitionSlot != null && GetStructure(a).DefinitionSlot.category.HasFlag( c ))
					return GetStructure(a);
			}
			return s;
		}
		
		/// <summary>
		/// Compares squared distances, which keeps the same ordering as real distances without a
		/// square root; null when no structure has key k.
		/// </summary>
		public Structure GetNearestStructureTo(Vector2 p, Structure.Key k)
		{
			Structure s = null;
			float closestDist = float.MaxValue;
			for(int a = 0; a < structures.Count; a++)
			{
				if(GetStructure(a).key == k)
				{
					float dist = Vector2.DistanceSquared(structures[a].Position, p);
					if(dist < closestDist)
					{
						s = GetStructure(a);
						closestDist = dist;
					}
				}
			}
			return s;
		}
		
		public List<GameObj> Structures {
			get { return structures; }
		}
		
		/// <summary>
		/// Uses an as cast, so an entry that is not a Structure comes back as null.
		/// </summary>
		public Structure GetStructure(int i)
		{
			return structures[i] as Structure;
		}
		
		public bool IsUIVisible
		{
			get { return uiVisible; }
		}
		
		/// <summary>
		/// Adding an HQ also makes it the HQ reference, so the latest HQ added wins.
		/// </summary>
		public void AddStructure(Structure structure)
		{
			//don't add duplicates
			if(structures.Contains(structure))
				return;
			
			structures.Add(structure);
			if(structure.key == Structure.Key.HeadQuarters)
				HQ = structure;
		}
		
		/// <summary>
		/// Counts units whose IsType accepts t.
		/// </summary>
		public int NumUnits(int t)
		{
			int num = 0;
			for(int a = 0; a < Units.Count; a++)
			{
				if(Units[a].IsType((int)t))
					num++;
			}
			return num;
		}
		
		/// <summary>
		/// 500 special power gives 0.5.
		/// </summary>
		public float GetSpecialPowerPercent()
		{
			float maxSpecialPower = 1000f;
			return specialPower / maxSpecialPower;
		}
		
		/// <summary>
		/// Adds s and clamps the total to 1000; a negative s is not clamped.
		/// </summary>
		public void AddSpecialPower(float s)
		{
			specialPower += s;
			float maxSpecialPower = 1000f;
			if(specialPower > maxSpecialPower)
				specialPower = maxSpecialPower;
		}

		/// <summary>
		/// Does nothing unless a slot is held. Outposts and reload balloons snap to a grid cell
		/// near the commander; every other structure goes on the terrain found by casting along +Y
		/// below the commander.
		/// </summary>
		void UpdateBuildPos()
		{
			if ( slotToFire != null )
			{
				//your starting point will either be directly under the blimp, or, if you are building an outpost, directly lateral
				buildPos = new Vector2(float.MaxValue, float.MaxValue);
				
				if ( slotToFire.key == Structure.Key.Outpost || slotToFire.key == Structure.Key.ReloadBalloon)
				{
					Vector2 pos = commander.Position;
					
					// If X snaps to a multiple of buildWidth, the half-cell shift below yields the
					// middle of the cell holding the commander: with buildWidth 100 and commander
					// X 130 the snap is 100, below 130, so 50 is added to give 150; at X 170 the
					// snap is 200, above 170, so 50 is subtracted, also 150.
					pos.X = MoreMath.RoundToNearest(pos.X, ContourUI.buildWidth);
					pos.Y = MoreMath.RoundToNearest(pos.Y, ContourUI.buildWidth);
					// Y is moved 1.5 cells along +Y before its own half-cell shift, so the spot
					// sits off the commander rather than on it.
					pos += new Vector2(0, ContourUI.buildWidth * 1.5f);
					
					if(pos.X > commander.Position.X)
						pos.X -= ContourUI.buildWidth * 0.5f;
					else
						pos.X += ContourUI.buildWidth * 0.5f;
					
					if(pos.Y > commander.Position.Y)
						pos.Y -= ContourUI.buildWidth * 0.5f;
					else
						pos.Y += ContourUI.buildWidth * 0.5f;
					
					buildPos = pos;
					// Debug marker only: five rings of radius 0 to 8.
					for(int a = 0; a < 5; a++)
						DebugDraw.DrawCircle(buildPos, a * 2, Color.Green);
				}
				else
				{
					// The cast starts 60 units along +Y from the commander, with X moved to a cell
					// middle the same way as in the floating branch.
					Vector2 castStart = commander.Position + new Vector2(0, 60);
					castStart.X = MoreMath.RoundToNearest(castStart.X, ContourUI.buildWidth);
					
					if(castStart.X > commander.Position.X)
						castStart.X -= ContourUI.buildWidth * 0.5f;
					else
						castStart.X += ContourUI.buildWidth * 0.5f;
					
					DebugDraw.DrawCircle(castStart, 5, Color.Red);
					
					float millage = float.MaxValue;
					Vector2 contact = Vector2.Zero;
					DebugDraw.DrawLine(castStart, castStart + new Vector2(0, 1024), Color.White);
					
					// The 1024-unit cast is split into 128-unit pieces, 8 in all; every hit is
					// kept if it is closer to the commander than earlier ones, and with no hit
					// buildPos stays at the float.MaxValue marker.
					float num = 128;
					Vector2 pos = castStart;
					
					for(int a = 0; a < (1024 / num); a++)
					{
						bool hit = Terrain.LinearCast(pos, pos + new Vector2(0, num), out contact);
						if(hit)
						{
							float dist = Vector2.DistanceSquared(contact, commander.Position);
							if(dist < millage)
							{
								buildPos = contact;
								millage = dist;
							}
						}
						pos += new Vector2(0, num);
					}
					//if you are building this kind of structure, then check for close gold deposits and build on them if they are close, we are in an edge case here with x coverage, but not on the percent of x coverage
					if(slotToFire != null && slotToFire.key == Structure.Key.MineCamp)
					{
						List<GameObj> goldDeps = GOUpdater.GetAllObjsByType(CannonObjType.GoldDeposit);
						for(int a = 0; a < goldDeps.Count; a++)
						{
							if(Math.Abs(goldDeps[a].Position.X - buildPos.X) < ContourUI.buildWidth * 0.25f)
							{
								if(commander.Position.Y < goldDeps[a].Renderable.Center.Y && buildPos.Y > goldDeps[a].Renderable.Center.Y)
								{
									buildPos.Y = goldDeps[a].Renderable.Center.Y;
									buildPos.X = goldDeps[a].Renderable.Center.X;
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Frame delta stored by Update.
		/// </summary>
		float lastDelta;
		public Skilltree skillTree = null;
		
		/// <summary>
		/// Order matters: AI, skills and character run first, the cursor and highlight are computed
		/// before the cursor sprites use them, buildPos is refreshed before the build feedback
		/// tests it, and income, progress and territory bounds come last.
		/// </summary>
		public void Update(float delta)
		{
            if ( tickerSnd == null )
            {
                tickerSnd = SoundMgr.GetInstance( @"Sound/ticker" );
                tickerSnd.IsLooped = true;
            }
			
			goldFlinger.Update(delta);
			
			if ( ai != null )
			{
				ai.UpdateStrategy( delta );
			}
			
			if ( skillTree != null )
			{
				skillTree.UpdateSkills(delta);
			}
			
			if ( Character != null )
			{
				Character.Update( this, delta );
			}
			// The default territory follows the first terrain contact within 1024 units along +Y
			// from the start position, so it stays on the ground as the terrain changes.
			lastDelta = delta;
			defaultTerritory.PlayerID = ID;
			Vector2 startPosition = Vector2.Zero;
			Terrain.LinearCastAccurate( StartPosition, StartPosition + new Vector2(0, 1024), out startPosition );
			defaultTerritory.Position = startPosition;

			buildUI.Update(delta);
			playerUI.Update(delta);
			
			totalTime += delta;
			
			if( commander != null )
				cursorPos = commander.Position;
			
			// Human-driven only: selectDir grows by the last stick direction times 7 per second
			// and is clamped to length 1; with direction (1,0) and delta 0.1 it goes 0.7, then
			// 1.4, which is normalized back to 1.
			if( commander != null && ai == null )
			{
				selectDir += lastMoveDir * delta * 7;
				updateMove = true;

				if(selectDir.LengthSquared() > 1)
					selectDir.Normalize();
				
				//move it up higher so you can see a little
				if(slotToFire != null && !Structure.IsFloating(slotToFire.key))
					cursorPos += new Vector2(0, 50);
				else
					cursorPos += selectDir * commander.Renderable.Size.X * 0.3f;
				
				if(slotToFire != null)
					updateMove = true;
			}
			// The structure UI is hidden while a sale is in progress.
			if(uiVisible && !demolishing)
				structureUI.Visible = true;
			else
				structureUI.Visible = false;
			structureUI.Update(delta);
			
			// A new highlight is only searched for while nothing is selected.
			if(SelectedStructure == null)
			{
				if(commander != null)
					commander.scaleMod = 1;
				
				if(uiVisible)
				{
					buildUI.Visible = false;
				}
				
				//see if the mouse is near any structures
				Structure oldUnderStructure = highlightedStructure;
				highlightedStructure = null;
				
				if ( commander != null ) 
				{
					GameObj nearestStructure = null;
					// A 60 by 60 box around the cursor is tested against each structure's box.
					BoundingBox cursorTestBox = new BoundingBox( new Vector3( cursorPos, 0 ) + new Vector3( -30, -30, 0 ), new Vector3( cursorPos, 0 ) + new Vector3( 30, 30, 0 ) );
					float closestDist = float.MaxValue;
					
					foreach( GameObj curStructure in Structures ) {
						// Only this player's own selectable structures are candidates.
						if( ( curStructure as Structure ).Selectable && ( curStructure as Structure ).PlayerID == ID )
						{
							BoundingBox bbox = curStructure.BBox;
							float width = bbox.Max.X - bbox.Min.X;
							float height = bbox.Max.Y - bbox.Min.Y;
							
							float pWidth = ContourUI.buildWidth * 1.15f;
							float pHeight = ContourUI.buildWidth * 2.5f;
							
							// Structures with zero width are skipped, which also keeps the scale
							// division below from dividing by zero.
							if ( !( width <= 0 ) )
							{
								// Small boxes are enlarged to about 1.15 cells wide and 2.5 cells
								// high: a 50-wide box with buildWidth 100 gives xScale 2.3.
								float xScale = pWidth / width;
								float yScale = pHeight / height;
								
								if(slotToFire != null) //don't let structure selection happen as a result of placing a new structure
								{
									// Factors of 0.9 never pass the greater-than-1 test, so while
									// a slot is held each box keeps its real size.
									xScale = .9f;
									yScale = .9f;
								}
								if ( xScale > 1 || yScale > 1 )
								{
									bbox = MoreMath.Scale( bbox, new Vector3( xScale, yScale, 1 ) );
								}

								if ( curStructure is Headquarters && slotToFire == null )
								{
									// With no slot held the HQ box is widened 2 times and
									// heightened 1.4 times, making the HQ easy to pick.
									bbox = MoreMath.Scale( bbox, new Vector3( 2, 1.4f, 1 ) );
								}

								// Among overlapping structures the one whose centre is closest to
								// the cursor wins.
								float dist = Vector2.DistanceSquared( cursorPos, curStructure.Renderable.Center );
								if ( bbox.Contains( cursorTestBox ) != ContainmentType.Disjoint && dist < closestDist )
								{
                                    DebugDraw.DrawCircle(curStructure.Position, 50, Color.Yellow);
									closestDist = dist;
									nearestStructure = curStructure;
								}
							}
						}
					}



					// Only fully built non-prop structures qualify, and while a slot is held a
					// structure is highlighted only when the build spot is invalid or the player
					// is AI-driven, so a valid placement takes priority over highlighting.
					if(nearestStructure != null && ( nearestStructure as Structure ).FullyBuilt && !( nearestStructure is PropBuilding ) )
					{
                        if( ( nearestStructure as Structure ).GetPlayer() == this || ( nearestStructure as Structure ).PlayerID == -1)
						{
							if( slotToFire == null || !IsPositionValidFor(buildPos, slotToFire) || ai != null )
							{
								highlightedStructure = nearestStructure as Structure;
							}
						}
					}
				}
				
				// Sound and UI refresh happen once, when the highlight moves to a new structure,
				// not every frame.
				if(highlightedStructure != null && oldUnderStructure != highlightedStructure)
				{
                    if(this.PlaySounds)
                    {
                        this.PlaySound( "Sound/airshiphighlight", 0.3f, 0.5f, 0 );
                        if (structureUI != null )
                            structureUI.updateNameCostUI();
					}
				}
			}

			
			ticker.Position = cursor.Position;
			ticker.NumOfFrames = 16;
			ticker.Hide();
			ticker.Color = new Color(0, 0, 0, 200);
			ticker.Z = cursor.Z + 0.0001f;
			
			if(SelectedStructure != null && !SelectedStructure.IsReady)
			{
				// Lerp by delta times 10 moves about a sixth of the way per frame at 60 frames per
				// second.
				ticker.Scale = Vector2.Lerp(ticker.Scale, new Vector2(1.8f), delta * 10);
				float perc = highlightedStructure.CurrCoolDownTime / highlightedStructure.CoolDownTime;
				// The cooldown fraction picks one of 16 frames: 0.5 gives frame 8.
				ticker.CurrFrame = (int)(perc * ticker.NumOfFrames);
			}
			else
			{
				ticker.Scale = Vector2.Lerp(ticker.Scale, Vector2.Zero, delta * 10);
			}
			
			// Three cursor states: on a highlighted structure (green when ready, white or red
			// while cooling down), at a valid build spot (translucent green, 30 above buildPos),
			// or shrinking to nothing behind the terrain.
			if(highlightedStructure != null)
			{
				cursor.Z = highlightedStructure.Renderable.Z - .005f;
				cursor.Position = highlightedStructure.Renderable.Center;
				if(highlightedStructure.IsReady)
				{
					cursor.Color = new Color(100, 255, 100);
					cursor.Scale = Vector2.Lerp(cursor.Scale, new Vector2(5.35f), delta * 10);
				}
				else
				{
					cursor.Color = Color.White;
					if(SelectedStructure != null)
						cursor.Color = new Color(255, 100, 100);
					cursor.Scale = Vector2.Lerp(cursor.Scale, new Vector2(2.4f), delta * 10);
				}
			}
			else if(slotToFire != null && IsPositionValidFor(buildPos, slotToFire))
			{
				cursor.Scale = Vector2.Lerp(cursor.Scale, new Vector2(3.0f), delta * 10);
				cursor.Position = buildPos + new Vector2(0, -30);
				cursor.Color = new Color(100, 255, 100, 100);
			}
			else
			{
				cursor.Z = Terrain.BaseZ - .2f;
				cursor.Scale = Vector2.Lerp(cursor.Scale, new Vector2(0, 0), delta * 10);
			}
			
			// Arms converge on the selected structure's centre; otherwise they spin 90 degrees
			// apart at 2 radians per second, at the mouse for keyboard and hidden for gamepad.
			int numArms = cursorArms.Length;
			for(int a = 0; a < numArms; a++)
			{
				cursorArms[a].Color = new Color(255, 255, 255, 255);
				cursorArms[a].BlendMode = BlendMode.Additive;
				cursorArms[a].Origin = new Vector2(.95f, .95f);
				if(SelectedStructure != null)
				{
					cursorArms[a].Scale = Vector2.Lerp(cursorArms[a].Scale, new Vector2(1.5f), delta * 10);
					cursorArms[a].Z = cursor.Z + 0.0001f;
					cursorArms[a].Position = Vector2.Lerp(cursorArms[a].Position, SelectedStructure.Renderable.Center, delta * 10);
				}
				else
				{
					if ( inputDevice == InputDevice.Keyboard )
					{
						cursorArms[a].Position = mouseDest;
						cursorArms[a].Scale = Vector2.Lerp( cursorArms[a].Scale, new Vector2( .75f, .75f ), delta * 10 );
					}
					else
					{
						cursorArms[a].Position = cursorPos;
						cursorArms[a].Scale = Vector2.Zero;
					}
					cursorArms[a].Rotation = a * MoreMath.PI * .5f + totalTime * 2;
				}
				// Gamepad players holding a slot get no arms.
				if ( slotToFire != null && inputDevice != InputDevice.Keyboard )
				{
					cursorArms[a].Scale = Vector2.Zero;
				}
			}
			// The selected structure takes input each frame; the build menu is shown only when the
			// HQ is selected and the UI is visible, and a structure that can no longer be selected
			// is dropped.
			if(SelectedStructure != null && highlightedStructure != null)
			{
				SelectedStructure.ProcessInput();
				if(uiVisible && SelectedStructure.key != Structure.Key.HeadQuarters)
					buildUI.Visible = false;
				else if(!uiVisible)
					buildUI.Visible = false;
				else
					buildUI.Visible = true;
				
				if ( !SelectedStructure.CanSelect() )
					SelectedStructure = null;
			}
            else if (commander != null)
			{
				// buildPos is only refreshed when no selection is being handled, so it keeps its
				// last value while a structure is selected.
				UpdateBuildPos();
			}

			//update money display if value changed
			if( Gold != prevGold )
			{
				
				StringBuilder goldBuild = new StringBuilder(20, 20);
				goldBuild.Append( (int)Gold );
				
				
				playerUI.SetGoldString( goldBuild.ToString() );
				
				prevGold = gold;
			}
			
			contourUI.Update(delta);
			// Build feedback runs only while building is allowed and a slot is held.
			if(AllowBuilding && slotToFire != null)
			{
                bool valid = IsPositionValidFor(buildPos, slotToFire);
				// Moving the spot more than 10 units (squared distance 100) onto a valid
				// non-outpost spot plays a sound and sets the commander's coeff to 2.
				if(Vector2.DistanceSquared(lastBuildPos, buildPos) > 10 * 10)
				{
					if(valid && slotToFire.key != Structure.Key.Outpost)
					{
						//play a sound if we've moved to a new position	
                        this.PlaySound("Sound/buildinghighlight", 0.25f, 1, 0);
						(commander as AirCommander).coeff = 2;
						
					}
				}
				lastBuildPos = buildPos;
				if(uiVisible)
					contourUI.Visible = true;
				flashTime += delta;
				
				if(!IsInTerritory(buildPos) && flashTime > .75f && highlightedStructure == null)
					flashTime = 0;
				
				DebugDraw.DrawCircle(buildPos, 10, Color.White);
			}
			else
			{
				contourUI.Visible = false;
			}
			
			// The AoE ring shows only for floating structures.
			if(AllowBuilding && slotToFire != null && Structure.IsFloating(slotToFire.key))
			{
				
				aoeRing.Show();
				aoeRing.Z = Terrain.BaseZ - 0.2f;
				aoeRing.Position = buildPos;
				
				aoeRing.SetTexture("largecircle");
				
				aoeRing.Alpha = (byte)MoreMath.Lerp(aoeRing.Alpha, 100, delta * 5);
				
				// The ring grows only when nothing is selected, the UI is visible, buildPos is
				// within 15 of own territory and not within 5 of the other player's; (ID + 1) % 2
				// maps 0 to 1 and 1 to 0.
				if(SelectedStructure == null && uiVisible && IsInTerritory(buildPos, 15) && !IsInTerritory(aoeRing.Position, (this.ID + 1) % 2, 5))
				{
					
					if(slotToFire.key == Structure.Key.Outpost)
					{
						aoeRing.Color = new Color((int)color.R, (int)color.G, (int)color.B, (int)aoeRing.Alpha);
						// An outpost ring spans the diameter of a territory marker and uses the
						// player tint.
						aoeRing.Size = Vector2.Lerp(aoeRing.Size, new Vector2(TerritoryMarker.FinalRadius * 2), delta * 20);
						
					}
					if(slotToFire.key == Structure.Key.ReloadBalloon)
					{
						aoeRing.Color = new Color(255, 255, 100, (int)aoeRing.Alpha);
						// A reload balloon ring is yellow with a diameter of 5 cells.
						aoeRing.Size = Vector2.Lerp(aoeRing.Size, new Vector2(ContourUI.buildWidth * 2.5f * 2), delta * 20);
						
					}
					
				}
				else
				{
					aoeRing.Size = Vector2.Lerp(aoeRing.Size, new Vector2(0, 0), delta * 20);
				}
			}
			else
			{
				// Fades slowly toward 0 when no floating slot is held.
				aoeRing.Alpha = (byte)MoreMath.Lerp(aoeRing.Alpha, 0, delta);
			}
			
			UpdateGoldPerSec(delta);
			UpdateProgressUI(delta);

			UpdateTerritoryBox();
		}

		/// <summary>
		/// Returns goldPer5s as last computed by UpdateGoldPerSec.
		/// </summary>
		public float GetGoldPerSec()
		{
			return goldPer5s;
		}

		/// <summary>
		/// Base 5, plus each gold mine's value truncated to a whole number, plus 3 plus level for
		/// each bank: a mine worth 4.7 and a level 2 bank give 5 + 4 + 5 = 14, and the UI is given
		/// 14 / 4 = 3.5.
		/// </summary>
		void UpdateGoldPerSec( float delta )
		{
			goldPer5s = 5;

			foreach( GameObj go in Structures )
			{
				if( go is GoldMine )
				{
					goldPer5s += ( int ) ( go as GoldMine ).value;
				}

				if( go is Bank )
				{
					goldPer5s += 3 + ( go as Structure ).Level;
				}
			}

			playerUI.SetGoldPerSec( goldPer5s / 4 );
		}
		
		/// <summary>
		/// Reapplies sprite styling every frame, advances the selling timer and shows or hides the
		/// progress widgets.
		/// </summary>
		void UpdateProgressUI(float delta)
		{
			progressText.RenderMode = Culler.RenderMode.ScreenSpace;
			progressText.Origin = new Vector2(.5f, .5f);
			progressText.Color = Color.White;
			progressText.DropShadowDist = 2.0f;
			progressText.Z = 0.1f;
			progressBack.Z = 0f;
			progressBack.RenderMode = Culler.RenderMode.ScreenSpace;
			progressBack.Scale = new Vector2(1.0f, 1.0f);
			progressBack.Origin = new Vector2(.5f, .5f);
			progressText.DropShadowColor = Color.Black;
			progressBar.SetBaseSize(new Vector2(70, 18));
			upgradeProgressVisible = false;
			progressBar.Update(delta);
			// Selling only advances while a structure is highlighted; once demolishTime passes 1
			// second the structure is demolished and the HQ cooldown is filled back to its full
			// time.
			if(demolishing && AllowSelling)
			{
				progressText.Text = "Selling";
				if(highlightedStructure != null)
				{
					upgradeProgressVisible = true;
					progressText.Position = ViewContext.Active.camera.WorldToScreen(highlightedStructure.Renderable.Position) + new Vector2(0, 30);
					progressBack.Position = progressText.Position;
					demolishTime += delta;
					progressBar.SetColor(new Color(255, 0, 0));
					progressBar.SetPosition(highlightedStructure.Renderable.Position + new Vector2(0, 78));
					progressBar.SetPercent(demolishTime, 1);
					if(demolishTime > 1)
					{
						demolishing = false;
						highlightedStructure.Demolish();
						if(HQ != null)
							HQ.currCoolDownTime = HQ.CoolDownTime;
					}
				}
			}
			// The structure whose upgrade progress is reset is the selected one, else the
			// highlighted one.
			Structure bar = null;
			if(selectedStructure != null)
				bar = selectedStructure;
			else if(highlightedStructure != null)
				bar = highlightedStructure;
			
			if(upgradeProgressVisible)
			{
				progressBar.Visible = true;
				progressText.Show();
				progressBack.Show();
			}
			else
			{
				// -1000 is passed as the progress whenever the progress widgets are hidden.
				if(bar != null)
					bar.SetUpgradeProgress(-1000, maxUpgradeTime);
				
				progressBar.Visible = false;
				progressText.Hide();
				progressBack.Hide();
			}
		}
			
		/// <summary>
		/// Starts the box as the start point and widens it to the bounding boxes of every territory
		/// owned by this player: a start at (0,0) and one territory spanning x 100 to 300 give
		/// minTX 0 and maxTX 300.
		/// </summary>
		void UpdateTerritoryBox() //keeps track of the main area that you own
		{
			minTX = StartPosition.X;
			minTY = StartPosition.Y;
			
			maxTX = StartPosition.X;
			maxTY = StartPosition.Y;
			
			List<GameObj> territories = GOUpdater.GetAllObjsByType( CannonObjType.Territory );
			
			for ( int i = 0; i < territories.Count; i++ )
			{
				Territory t = territories[i] as Territory;
				if ( t.PlayerID == ID )
				{
					if ( minTX > t.Renderable.BoundingBox.Min.X )
						minTX = t.Renderable.BoundingBox.Min.X;
					if ( minTY > t.Renderable.BoundingBox.Min.Y )
						minTY = t.Renderable.BoundingBox.Min.Y;
					
					if ( maxTX < t.Renderable.BoundingBox.Max.X )
						maxTX = t.Renderable.BoundingBox.Max.X;
					if ( maxTY < t.Renderable.BoundingBox.Max.Y )
						maxTY = t.Renderable.BoundingBox.Max.Y;
				}
				
			}
		}
		
		/// <summary>
		/// Uses a tolerance of 2 units on top of each territory radius.
		/// </summary>
		public bool IsInTerritory( Vector2 pos )
		{
			return IsInTerritory( pos, ID, 2 );
		}
		
		public bool IsInTerritory( Vector2 pos, float radius )
		{
			return IsInTerritory( pos, ID, radius );
		}
		
		/// <summary>
		/// True when pos lies within territory radius plus radius of any territory owned by id;
		/// squared distances are compared, so with radius 200 and tolerance 15 a point 210 away is
		/// inside.
		/// </summary>
		public bool IsInTerritory( Vector2 pos, int id, float radius )
		{									  
			List<GameObj> allTerritoryMarkers = GOUpdater.GetAllObjsByType( CannonObjType.Territory );
			
			for( int a = 0; a < allTerritoryMarkers.Count; a++ )
			{
				Territory t = allTerritoryMarkers[a] as Territory;
				if ( t.PlayerID == id )
				{
					float radius2 = t.Radius + radius;
					if ( Vector2.DistanceSquared( t.Renderable.Center, pos ) < radius2 * radius2 )
				    {
				    	return true;
				    }
				}

			}
			return false;									
		}
		
		public InputDevice InputDevice
		{
			get { return inputDevice; }
            set {inputDevice = value;}
		}
		
		public float Gold
		{
			get { return gold; }
			set	{ gold = value; }
		}
		
		public bool AttemptBuy(float val)
		{
			return AttemptBuy(val, true);
		}
		/// <summary>
		/// Spending exactly all gold is allowed: 45 gold buys a cost of 45 and leaves 0. moneySpent
		/// grows even when notify is false, while the UI and BattleRecorder hear of it only when
		/// notify is true.
		/// </summary>
		public bool AttemptBuy(float val, bool notify)
		{
			if(gold - val < 0)
				return false;
			
			moneySpent += val;
			gold -= val;
			
			if ( notify == true )
			{
				playerUI.NotifyGold( -val );
				BattleRecorder.AddMoneySpent( val, ID );
			}
			
			return true;
		}

		/// <summary>
		/// Adds gold without any UI feedback.
		/// </summary>
		public void AddGold( float val )
		{
			AddGold(val, false, Vector2.Zero);
		}
        //the position to fling from
		public void AddGold(float val, bool notify, Vector2 p)
		{
			// Coins are flung only with notify and a visible UI.
			gold += val;
			if ( notify == true && uiVisible )
			{
				playerUI.NotifyGold( val );
				
				// Value is split into big coin sprites worth 3 and single coins for the remainder:
				// 10 gives 3 big and 1 small.
				int numFlingersOfEachGroup = (int)val / 3;
				int smallOnes = (int)val - numFlingersOfEachGroup * 3;
				for( int a = 0; a < numFlingersOfEachGroup; a++ )
				{
					goldFlinger.AddFlinger("UI/Global/coins", p, playerUI.playerUI.GetElementByName("purse pic").Sprite.Center, new Vector2(26, 22), .0001f);
				}
				
				for( int a = 0; a < smallOnes; a++)
				{
					goldFlinger.AddFlinger("UI/Global/coin", p, playerUI.playerUI.GetElementByName("purse pic").Sprite.Center, new Vector2(26, 15), .0001f);
				}
			}
			// Clamping afterwards means a negative val can never leave gold below 0.
			if ( gold < 0 )
				gold = 0;
				
		}
		
		/// <summary>
		/// Clearing the selection first lets the setter deselect the structure before it leaves the
		/// list.
		/// </summary>
		public void RemoveStructure(Structure structure)
		{
			if ( SelectedStructure == structure )
				SelectedStructure = null;
			
			structures.Remove(structure);
		}
		
		/// <summary>
		/// Same test AttemptBuy uses, without spending.
		/// </summary>
		public bool CanBuy(float val)
		{
			return gold - val >= 0;
		}

		/// <summary>
		/// Queried from the world on every access.
		/// </summary>
		public Vector2 StartPosition { 
			get { return world.getStartPosition( ID ); }
		}

		/// <summary>
		/// Reset runs before defaultTerritory is nulled because Reset writes the territory's
		/// radius; AI is dropped first so ai.Reset is not called.
		/// </summary>
		public void Shutdown()
		{
			progressBar.Shutdown();
			progressText.Hide();
			progressBack.Hide();
			ShutdownAI();

			goldFlinger.Shutdown();
			
			aoeRing.Hide();
			
			playerUI.Shutdown();
			buildUI.Shutdown();
			contourUI.Shutdown();
			
			Reset();
			defaultTerritory.Delete = true;
			defaultTerritory = null;
			if ( commander != null )
				commander.Delete = true;
			structureUI.Shutdown();
			
			cursor.Hide();
			for(int a = 0; a < cursorArms.Length; a++)
				cursorArms[a].Hide();
		}

		/// <summary>
		/// Returns the player to a fresh round: flags on, held slot dropped, cost modifiers and
		/// AutoGoldMod back to 1, special power 0, default territory radius 200.
		/// </summary>
		public void Reset()
		{
            if (tickerSnd != null)
            {
                tickerSnd.Volume = 0;
                tickerSnd.Stop();
            }
			InputEnabled = true;
				
			AllowUpgrading = true;
			AllowBuilding = true;
			AllowSelling = true;
			
			siegerAttacking = true;
			
			slotToFire = null;
			buildUI.selectedSlot = 0;
			for(int a = 0; a < actionSlots.Count; a ++)
				actionSlots[a].costMod = 1;

			if ( commander != null )
			{
				commander.Reset();
				( commander as AirCommander ).animate = true;
				( commander as AirCommander ).Sprint = false;
			}
			
			specialPower = 0f;
			
			AutoGoldMod = 1;
			
			// Owned structures are flagged Delete before the list is cleared, and HQ is cleared
			// with them.
			for ( int i = 0; i < structures.Count; i++ ) structures[ i ].Delete = true;
			structures.Clear();
			HQ = null;
			
			// Shots, bridges, physics objects, prop buildings, shields and massive missiles are
			// fetched by type from GOUpdater, so every such object is deleted whatever its owner.
			List<GameObj> shots = GOUpdater.GetAllObjsByType( CannonObjType.Shot );
			for(int a = 0; a < shots.Count; a++)
				shots[a].Delete = true;
			
			List<GameObj> bridges = GOUpdater.GetAllObjsByType( CannonObjType.Bridge );
			for(int a = 0; a < bridges.Count; a++)
				bridges[a].Delete = true;
			
			bridges = GOUpdater.GetAllObjsByType( CannonObjType.PhysicsObj );
			
			for(int a = 0; a < bridges.Count; a++)
				bridges[a].Delete = true;
			bridges = GOUpdater.GetAllObjsByType( CannonObjType.PropBuilding );
			for(int a = 0; a < bridges.Count; a++)
				bridges[a].Delete = true;
			bridges = GOUpdater.GetAllObjsByType( CannonObjType.Shield );
			for(int a = 0; a < bridges.Count; a++)
				bridges[a].Delete = true;
			bridges = GOUpdater.GetAllObjsByType( CannonObjType.MassiveMissile );
			for(int a = 0; a < bridges.Count; a++)
				bridges[a].Delete = true;
			
			for(int a = 0; a < Units.Count; a++)
				Units[a].Delete = true;
			Units.Clear();
			
			defaultTerritory.Radius = 200;
			defaultTerritory.FinalRadius = 200;
			
			if ( ai != null )
			{
				ai.Reset();
			}
		}
		
		#region AI Stuff
		
		/// <summary>
		/// Tests a 40-wide box from 5 units before testpos to 25 after it along Y; more than 30
		/// percent terrain coverage counts as ground.
		/// </summary>
		public bool GetGroundBuildCoverage( Vector2 testpos )
		{
			BoundingBox box = new BoundingBox( new Vector3(testpos - new Vector2(20, 5), 0), new Vector3(testpos + new Vector2(20, 25), 0) );
			
			if ( Terrain.GetCoverage( box ) > 0.3f ) return true;
			
			return false;
		}

		/// <summary>
		/// Every spot must be inside own territory with the tolerance. Floating structures need
		/// empty air and no floating structure there; ground structures need empty terrain 10 units
		/// toward -Y, no blocking structure, and gold deposit rules by key.
		/// </summary>
		public bool IsOpenBuildPosition( Vector2 testpos, Slot s )
		{
			if(!IsInTerritory(testpos, territoryCheckTolerance))
				return false;
			//ground check
			if(s != null && Structure.IsFloating(s.key)) //if it is a flying structure then don't check the map below 
			{
				if(Terrain.PointHit(testpos))
					return false;
				if(GetBuildingInPosition(testpos, s.key) != null)
					return false;
			}
			else
			{if(Terrain.PointHit(testpos + new Vector2(0, -10)))
					return false;
				
				// A mine camp is blocked only by another mine camp; other ground structures are
				// blocked by any ground structure.
				if(s != null && s.key == Structure.Key.MineCamp)
				{
					Structure existing = GetBuildingInPosition(testpos, s.key) as Structure;
					//dont place a minecamp on top of another minecamp
					if(existing != null && existing.key == Structure.Key.MineCamp)
						return false;
				}
				else
				{
					Structure.Key k = Structure.Key.None;
					if(s != null)
						k = s.key;
					if(GetBuildingInPosition(testpos, k) != null)
						return false;
				}
				
				//minecamp check. don't build a building at a certain distance from a mine. otherwise it will occlude the mine
				bool goldDepInGround = false;
				bool minedepnearby = false;
				
				List<GameObj> depos = GOUpdater.GetAllObjsByType( CannonObjType.GoldDeposit );
				// Only the first deposit within 0.75 cells is considered, because the loop breaks
				// on it.
				for(int a = 0; a < depos.Count; a++)
				{
					if(Vector2.Distance(depos[a].Position, testpos) < ContourUI.buildWidth * .75f)
					{
						DebugDraw.DrawLine(testpos, depos[a].Renderable.Center, Color.White);
						goldDepInGround = ( depos[a] as GoldDeposit ).InGround;
						minedepnearby = true;
						break;
						
					}
				}
				
				// A bank is rejected only when the ground is thin and the nearby deposit is in the
				// ground; a mine camp needs a nearby deposit whose InGround is false; anything
				// else needs ground coverage and no deposit nearby.
				if(s != null && (s.key == Structure.Key.MineCamp || s.key == Structure.Key.Bank))
				{
					if(s.key == Structure.Key.Bank)
					{
						if(!GetGroundBuildCoverage( testpos ))
						{
							if(goldDepInGround)
								return false;
						}
					}
					else
					{	//can't build there
						//you also cannot build on an exposed goldmine
						if(!minedepnearby || goldDepInGround)
							return false;
					}
				}
				else
				{
					if ( !GetGroundBuildCoverage( testpos ) )
						return false;
					
					if(minedepnearby)
						return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Rejects spots inside the other player's territory, then applies the open position rules.
		/// </summary>
		public bool IsPositionValidFor( Vector2 testpos, Slot s )
		{

			DebugDraw.DrawCircle(testpos, 5, Color.Red);
			//territory check
			if(IsInTerritory(testpos, (this.ID + 1) % 2, territoryCheckTolerance))
				return false;
			
			return IsOpenBuildPosition( testpos, s );
		}

        internal GameObj GetBuildingInPosition(Vector2 pos)
        {
            return GetBuildingInPosition(pos, Structure.Key.None);
        }

        /// <summary>
        /// Tests a 10-wide box reaching 55 units toward -Y and 5 toward +Y from pos. Mines are
        /// ignored, and only structures on the same side of the floating test as the candidate key
        /// count; among overlapping, non-deleted ones the closest centre wins.
        /// </summary>
        internal GameObj GetBuildingInPosition(Vector2 pos, Structure.Key potentialStructureKey)
		{
			BoundingBox cursorTestBox 
                = new BoundingBox(new Vector3( pos, 0 ) + new Vector3( -5, -55, 0 ), new Vector3( pos, 0 ) + new Vector3( 5, 5, 0 ));
			GameObj hit = null;
			float closestDist = float.MaxValue;
			
			bool isFloating = Structure.IsFloating(potentialStructureKey);
			
			List<GameObj> structures = GOUpdater.GetAllObjsByType( CannonObjType.Structure );
			
			for(int a = 0; a < structures.Count; a++)
			{
                if (structures[a] as Mine != null) continue;

				if(isFloating && !Structure.IsFloating((structures[a] as Structure).key ))
					continue;
				
				if(!isFloating && Structure.IsFloating((structures[a] as Structure).key ))
					continue;
				if ( !structures[a].Delete )
				{
					float dist = Vector2.DistanceSquared(pos, structures[a].Renderable.Center);
					if(dist < closestDist)
						if ( structures[a].BBox.Contains( cursorTestBox ) != ContainmentType.Disjoint )
						{
							closestDist = dist;
							hit = structures[a];
						}
				}
			}
			
			return hit;
		}

        private class CustomComparison : Comparer<Structure>
        {

            /// <summary>
            /// Orders by Position.X ascending; equal X compares as 0.
            /// </summary>
            public override int Compare(Structure x, Structure y)
            {
                if (x.Position.X > y.Position.X)
                    return 1;

                else if (x.Position.X < y.Position.X)
                    return -1;

                else
                    return 0;
            }
        }
        /// <summary>
        /// Silent when PlaySounds is false; FireBuilderShot calls SoundMgr.PlaySound directly, so
        /// its impact sound does not go through this check.
        /// </summary>
        public void PlaySound( string sound, float volume, float pitch = 0f, float pan = 0f )
        {
            if ( this.PlaySounds )
                SoundMgr.PlaySound( sound, volume, pitch, pan );
        }
        public void PlaySound( string sound )
        {
            this.PlaySound( sound, 1f, 0f, 0f );
        }
        /// <summary>
        /// With a slot held, builds it at buildPos with effects and returns true, and the slot is
        /// cleared even when BuildFromSlot gives null; with none held it flashes the money display
        /// and returns false.
        /// </summary>
        public bool FireBuilderShot()
        {
			if ( slotToFire != null )
			{
				Game1.input.SetVibration( this.InputDevice, 0.3f, 0.3f, .2f );
				SoundMgr.PlaySound( "Sound/replaceImpact", 0.5f, 0f - 0.2f, 0f );
				GameObj go = Structure.BuildFromSlot( slotToFire, ID );
				
				if ( go != null )
				{
					AddStructure( go as Structure );

					go.Position = buildPos;
                    Vector2 hitNormal = Terrain.Normal(buildPos, 10);
                    (go as Structure).BuildingRotation = MoreMath.AngleBetweenNormalized(hitNormal, new Vector2(-1, 0)) - MathHelper.PiOver2;
					
					// With the ShieldOnBuild buff active, a full-circle shield slightly wider than
					// a cell is centred on the new building and deletes itself once broken.
					if (commander != null && commander.buffs.IsBuffActive(Buff.Type.ShieldOnBuild))
					{
						Shield s = new Shield(this.ID);
                        s.UpdateAngleSpread(MoreMath.PI * 2f, 1);
						s.SetPlayerID(this.ID);
						s.radius = ContourUI.buildWidth * 1.1f;
                        s.Position = go.Renderable.Center;
						GOUpdater.Add(s);
						s.Restart();
						s.DeleteOnBroken = true;
					}

					GOUpdater.Add( go );
					GEffect build = GEffect.LoadEffectFromFile("Content/Effects/build.txt", Game1.content);
					build.Z = Terrain.BaseZ + .1f;
					build.Position = this.buildPos;
					build.Show();
					build.Scale = new Vector2(.75f, .75f);
					build.Start();
					build.Release();
					
					
					TerrainLandBlaster.AddDestruction( buildPos, 1, 60, ID );
					
					ViewContext.Active.camera.Shake(.125f, 10);
					// 20 debris pieces of size 8 to 16 spread from just above buildPos.
					for ( int i = 0; i < 20; i++ )
					{
						float size = (float)Game1.Rand.NextDouble() * 8 + 8;
						Vector2 dir = new Vector2( (float)Game1.Rand.NextDouble() - .5f, (float)Game1.Rand.NextDouble() - .5f );
						dir *= 50 + (float)Game1.Rand.NextDouble() * size * 50;
						byte v = (byte)(Game1.RandMinMax(0, 1) * 50);
						DebrisManager.AddDebris( buildPos + new Vector2( 0, -10 ), dir, size, new Color( v, v, v, (byte)255 ) );
					}
				}
				slotToFire = null;
				
				
				
				return true;
			}
			
			playerUI.FlashMoneyRed();
			slotToFire = null;

			return false;
        }


		/// <summary>
		/// Fires only when a ground spot was found, the spot is valid and the commander is less
		/// than slotDropHeight away vertically; otherwise it flashes the territories involved,
		/// flashes the contour spots and buzzes.
		/// </summary>
		void TryBuild()
		{
			if(buildPos == new Vector2(float.MaxValue, float.MaxValue))
				return;
			if(AllowBuilding && slotToFire != null)
			{
				string name = buildUI.SelectedSlotName;
				Slot test = FindSlotByName(name);
				if(IsPositionValidFor(buildPos, slotToFire) && Math.Abs(commander.Position.Y - buildPos.Y) < slotDropHeight)
				{
					FireBuilderShot();
					return;
				}
				//see if we are building outside the territory, flash that territory
				if( !IsInTerritory(commander.Position))
				{
					FlashTerritories();
				}
				// The other player's id is (ID + 1) % 2, looked up in Structure.PlayerMap.
				int enemy = (ID + 1) % 2;
				
				if(Structure.PlayerMap.ContainsKey(enemy))
				{
					Player otherPlayer = Structure.PlayerMap[enemy];
					
					if( otherPlayer.IsInTerritory(commander.Position) )
						otherPlayer.FlashTerritories();
				}
				contourUI.FlashSpots();
				this.PlaySound("Sound/buzzer");
			}
		}
		
		public void FlashTerritories()
		{
			List<GameObj> territories = GOUpdater.GetAllObjsByType( CannonObjType.Territory );
			
			for( int a = 0; a < territories.Count; a++ )
			{
				if( ( territories[ a ] as Territory ).PlayerID == ID )
				{
					( territories[ a ] as Territory ).Flash();
				}
			}
		}

		/// <summary>
		/// A slot already held is refunded first, so switching slots never charges twice; if the
		/// new purchase fails no slot is held afterwards.
		/// </summary>
		public bool TryBuySlot(Slot s)
		{
			if(slotToFire != null)
			{
				AddGold(slotToFire.GetCost());
                this.PlaySound("Sound/unpick", 0.5f, 0, 0);
				slotToFire = null;
			}
			
			if(AttemptBuy(s.GetCost()))
			{
				slotToFire = s;
				return true;
			}
			else
				return false;
		}
		
		//setting the flags =off this will deactiviate what would happen with a raw gamepad input
		internal void handleGamepadButtonDown(Buttons button)
		{
			if(!inputEnabled || ai != null)
				return;
			
			if(button == Buttons.B)
			{
				if(SelectedStructure != null)
				{
					SelectedStructure = null;
				}
				else if(slotToFire != null)
				{
					SellSlotBack();
				}
				
			}
			if ( SelectedStructure == null )
			{
				if ( button == Buttons.X ) //build
				{
					if ( highlightedStructure != null && highlightedStructure.DefinitionSlot != null )
					{
						if ( highlightedStructure.CanSelect() )
						{
							if ( highlightedStructure.IsReady )
							{
								SelectedStructure = highlightedStructure;
							}
							else
							{
								this.PlaySound("Sound/buzzer");
								highlightedStructure.coolDownUI.Flash();
							}
						}
						else{
							this.PlaySound("Sound/buzzer");
						
						}
					}
					else if ( slotToFire != null )
					{
						if ( slotToFire.key != Structure.Key.Outpost )
						{
							// Non-outpost slots go through TryBuild and its range and validity
							// checks.
							TryBuild();
						}
						// fire an outpost
						else if ( IsPositionValidFor( buildPos, slotToFire ) )
						{
							// An outpost is built straight at buildPos and added to GOUpdater,
							// without AddStructure or the build effects.
							Structure o = Structure.BuildFromSlot( FindSlotByKey( Structure.Key.Outpost ), ID );
							o.Position = buildPos;
							GOUpdater.Add( o );
							
							slotToFire = null;
						}
						else
						{
							contourUI.FlashSpots();
							this.PlaySound("Sound/buzzer");
						}

					}
					else 
					{
						this.PlaySound("Sound/buzzer");
					}
				}

				else if ( button == Buttons.A ) //demo
				{
					if ( slotToFire != null )
					{
						SellSlotBack();
					}
					else if ( highlightedStructure != null && AllowSelling && highlightedStructure.allowDemolish )
					{
						// Selling starts here but only completes if A stays held for more than a
						// second, since handleGamepadButtonUp clears it.
						demolishing = true;
					}
				}
				else if ( button == Buttons.Y ) //upgrade
				{
					if ( AllowUpgrading && highlightedStructure != null && !highlightedStructure.UpgradesComplete() && CanBuy( highlightedStructure.DefinitionSlot.GetCost( highlightedStructure.Level + 1 ) ) )
					{
						highlightedStructure.Upgrade();
						structureUI.updateNameCostUI();
					}
				}
			}
			else
			{
                // With the HQ selected, the shoulders, D-pad and right stick cycle the build menu,
                // and X buys the chosen slot and activates the HQ.
                if (selectedStructure.key == Structure.Key.HeadQuarters)
                {
                    if (button == Buttons.DPadRight || button == Buttons.RightThumbstickDown || button == Buttons.LeftShoulder)
                        buildUI.AdvanceSelection(1);
                    if (button == Buttons.DPadLeft || button == Buttons.RightThumbstickUp || button == Buttons.RightShoulder)
                        buildUI.AdvanceSelection(-1);
                    if (button == Buttons.X)
                    {
                        Slot selectedSlot = FindSlotByName(buildUI.SelectedSlotName);
                        if (TryBuySlot(selectedSlot))
                        {
                            // On activation the selection ends and the commander gets a shot
                            // velocity of -400 along Y; if activation fails the bought slot stays
                            // held.
                            if (selectedStructure.TryActivate())
                            {
                                SelectedStructure = null;
                                playerUI.ShowBuildingFlinger(commander.Position);
                                commander.shotVel = new Vector2(0, -400);
                            }
                        }
                        else
                        {
                            playerUI.FlashMoneyRed();
                        }
                    }

                }
                else if( button == Buttons.X)
                {
                    // Other structures activate only when ready; a failed activation keeps them
                    // selected.
                    if(selectedStructure.IsReady)
                    {
                        if(selectedStructure.TryActivate())
                        {
                            if(selectedStructure.key == Structure.Key.HeadQuarters)
                            {
                                if(slotToFire != null)
                                {
                                    SelectedStructure = null;
                                }
                            }
                            else
                                SelectedStructure = null;
                        }
                    }
                    else
                    {
                        this.PlaySound("Sound/buzzer");
                        selectedStructure.coolDownUI.Flash();
                    }
                }
                else
                {
                    selectedStructure.handleButtonDown(button);
                }

                // A always ends the selection, after any handling above.
                if(button == Buttons.A) //quit while you're ahead
                {
                    SelectedStructure = null;
                    this.PlaySound("Sound/Floomp", .8f, -1f, 0f );
                }
                if ( button == Buttons.Y )
				{
					if ( AllowUpgrading && !selectedStructure.UpgradesComplete() && CanBuy( selectedStructure.DefinitionSlot.GetCost( selectedStructure.Level + 1 ) ) )
					{
						selectedStructure.Upgrade();
						structureUI.updateNameCostUI();
					}
				}
			}
		}
		/// <summary>
		/// Needs a held slot and a commander; the refund flings coins from the commander and the HQ
		/// cooldown is filled back to its full time.
		/// </summary>
		private void SellSlotBack()
		{
			AddGold(slotToFire.GetCost(), true, commander.Position);
            this.PlaySound("Sound/clink", 0.45f, Game1.RandMinMax(-0.5f, 0), 0);
			slotToFire = null;
			if(HQ != null)
				HQ.currCoolDownTime = HQ.CoolDownTime;
		}
		
		public Structure HighlightedStructure {
			get { return highlightedStructure; }
		}
		
		/// <summary>
		/// Also shuts down the coin flinger, so coins in flight disappear.
		/// </summary>
		internal void HideAllUI()
		{
			uiVisible = false;
			playerUI.Hide();
			buildUI.Visible = false;
			goldFlinger.Shutdown();
			structureUI.Visible = false;
			HideSelectors();
		}
		
		internal void ShowAllUI()
		{
			uiVisible = true;
			playerUI.Show();
			buildUI.Visible = true;
			structureUI.Visible = true;
			ShowSelectors();
		}
		
		internal void HideSelectors()
		{
			cursor.Hide();
			for(int a = 0; a < cursorArms.Length; a++)
				cursorArms[a].Hide();
		}
		
		internal void ShowSelectors()
		{
			cursor.Show();
			for(int a = 0; a < cursorArms.Length; a++)
				cursorArms[a].Show();
		}

		/// <summary>
		/// Keyboard players steer the build menu with the mouse; movement is handled only when
		/// nothing is selected.
		/// </summary>
		internal void ProcessInput()
		{
			
			if(!inputEnabled || ai != null)
				return;
			if(buildUI.Visible && inputDevice == InputDevice.Keyboard)
				buildUI.SetSelection(Game1.input.GetMousePos());
			
			if ( SelectedStructure == null && commander != null )
			{
				Vector2 prevDir = commander.Position;
				Vector2 newDir = Vector2.Zero;
				//use mouse move, or controller stick moving to determine commander motion
				if(ai == null)
				{
					if ( inputDevice == InputDevice.Keyboard )
					{
						mouseDest = Game1.input.GetMouseWorldPos();
						// The direction is measured from a point 80 units along +Y from the
						// commander; within 45 units it is zeroed as a dead zone, otherwise it is
						// normalized to length 1.
						newDir = mouseDest - (commander.Position + new Vector2(0, 80));
						float mag = newDir.Length();
						//prevent the commander from flying directly on top of the mouse, which results in weird stuff
						if ( mag > 45)
							newDir /= mag;
						else
							newDir = Vector2.Zero;
					}
					else
					{
						newDir = Game1.input.GetLeftStickDir( inputDevice );
						// The stick's Y is flipped to match world Y.
						newDir.Y = newDir.Y * -1;
					}
		
					// Stored for Update, which turns it into selectDir for the cursor offset.
					lastMoveDir = newDir;
					if(updateMove)
						commander.SetMoveDir( newDir );
					
					DebugDraw.DrawLine( prevDir, prevDir + new Vector2( 0, -100 ), Color.Blue );
				}
			}
		}

		/// <summary>
		/// Releasing A cancels a sale in progress and resets its timer; releasing the left stick
		/// ends sprint.
		/// </summary>
		internal void handleGamepadButtonUp(Buttons b)
		{
			if ( !InputEnabled || ai != null )
				return;
			if(b == Buttons.A)
			{
				demolishing = false;
				demolishTime = 0;
			}
			if(b == Buttons.LeftStick) //sprint doesn't make sense, but a speed boost would
			{
				( commander as AirCommander ).Sprint = false;
			}
		}

		internal void ShutdownAI()
		{
			ai = null;
		}

		public bool InputEnabled {
			get { return inputEnabled; }
			set { inputEnabled = value; }
		}
		
		
		/// <summary>
		/// Averages GetEfficiency over owned structures other than gold deposits, the HQ and
		/// territory markers: 0.5 and 1.0 give 0.75, and 0 is returned when none qualify.
		/// </summary>
		internal float GetEfficiency()
		{
			float structures = 0f;
			float effics = 0f;
			for(int a = 0; a < Structures.Count; a++)
			{
				Structure s = Structures[a] as Structure;
				if ( !s.IsType( CannonObjType.GoldDeposit ) && !( s is Headquarters ) && !( s is TerritoryMarker ) )
				{
					effics += s.GetEfficiency();
					structures++;
				}
					
			}
			if(structures > 0)
			{
				effics /= structures;
				return effics;
			}
			return 0;
		}
		#endregion
	}
}
