/*
 * Owns every live game object, runs its per-frame update and detects collisions through a uniform
 * grid of sectors. Add registers an object in the ID map, in the per-type lists and in each grid
 * sector its box touches. Update first tests pairs that share a sector and dispatches handlers,
 * then removes objects flagged Delete and updates the rest, re-filing moved objects into sectors.
 * Deleted objects stay just past endOfArray in goList, where RequestRecycledObj can hand them out
 * again. Initialize builds the grid, and Shutdown clears all of this shared static state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace Fly
{
	public static class GOUpdater
	{
		/// <summary>
		/// Maps ID to object. An ID of -1 is never stored, and a later registration with the same
		/// ID replaces the earlier one.
		/// </summary>
		private static Dictionary<int, GameObj> goIdMap = new Dictionary<int, GameObj>();
		/// <summary>
		/// Maps a type index to the objects for which IsType returned true when they were added.
		/// </summary>
		private static Dictionary<int, List<GameObj>> typeMap = new Dictionary<int, List<GameObj>>();
		/// <summary>
		/// Bookkeeping for one goList slot. sectors holds the (x, y) grid coordinates of every
		/// sector the object is filed in, and lastPos and lastSize hold the values from the last
		/// re-filing.
		/// </summary>
		private struct GoListEntry
		{
			public List<Vector2> sectors;
			public int primarySectorX;
			public int primarySectorY;
		   	public GameObj obj;
			public Vector2 lastPos;
			public Vector2 lastSize;
		};
		
		/// <summary>
		/// Scans at most 200 slots starting at endOfArray, where Update parks deleted objects, and
		/// returns the first object of type t with Delete cleared. Its slot is set to null so the
		/// same object is not handed out twice. The object is then tracked nowhere here until it is
		/// passed to Add. Returns null when no match lies in range.
		/// </summary>
		public static GameObj RequestRecycledObj(int t)
		{
			int go_count = 200;
			for(int i=endOfArray; i<goList.Length; i++)
			{
				if(goList[i].obj != null)
				{
					if(goList[i].obj.IsType(t) == true)
					{
						goList[i].obj.Delete = false;
						GameObj toBeReturned = goList[i].obj;
						goList[i].obj = null;
						return toBeReturned;
					}
	 
				}
				go_count--;
				if(go_count <= 0)
					break;
			}
			return null;
		}
		
		/// <summary>
		/// Calls Shutdown on every stored object, including parked ones beyond endOfArray, then
		/// resets all slots and drops the grid. Initialize must run again before collidable objects
		/// are added or moved.
		/// </summary>
		public static void Shutdown()
		{
			goIdMap.Clear();
			typeMap.Clear();
			
			for (int i=0; i<goList.Length; i++)
			{
				goList[i].lastPos = Vector2.Zero;
				goList[i].lastSize = Vector2.Zero;
				if(goList[i].obj != null)
				{	
						goList[i].obj.Delete = true;
						goList[i].obj.Shutdown();
				}
				
				goList[i].obj = null;
				goList[i].primarySectorX = 0;
				goList[i].primarySectorY = 0;
				goList[i].sectors = null;
			}
			
			sectors = null;
			
			endOfArray = 0;
			sectorsX = 0;
		   	sectorsY = 0;
			GC.Collect ();
		}
		
		public static bool PauseCollisions = false;
		/// <summary>
		/// Holds the pairs already handled this frame, so a pair sharing several sectors collides
		/// once. Cleared at the start of each Update.
		/// </summary>
		private static HashSet<Tuple<GameObj, GameObj>> collidedPairs = new HashSet<Tuple<GameObj, GameObj>>();
		
		/// <summary>
		/// Sector counts are truncated. A 1000-wide world with 300-wide sectors gives 3 columns
		/// covering 900 units, so objects beyond that lie in no sector.
		/// </summary>
		public static void Initialize(Vector2 startPos, float sectorWidth, float sectorHeight, float worldWidth, float worldHeight)
		{
			sectorsX = (int)(worldWidth / sectorWidth);
			sectorsY = (int)(worldHeight / sectorHeight);
			
			sectorSize = new Vector2(sectorWidth, sectorHeight);
			
			sectors = new Sector[sectorsX*sectorsY];
			for(int i=0; i<sectorsX; i++)
			{
				for(int j=0; j<sectorsY; j++)
				{
					
					// Sectors are stored column by column with index i*sectorsY + j. In a 4x3
					// grid, sector (2, 1) is index 7.
					sectors[i*sectorsY+j].bBox = new BoundingBox(new Vector3(startPos.X + (i*sectorWidth), startPos.Y + (j*sectorHeight), 0),
						 														new Vector3(startPos.X + (i*sectorWidth)+sectorWidth, startPos.Y + (j*sectorHeight)+sectorHeight, 0));
					sectors[i*sectorsY+j].colList = new List<GameObj>(10);
				}
			}
		}
		
		public struct Sector
		{
			public List<GameObj> colList;
			public BoundingBox bBox;
		}
				
		/// <summary>
		/// Files the object into sector (sx, sy) when its box is not disjoint from the sector box,
		/// and records the coordinates in the entry. Separately, when the sector box reports the
		/// object's position point as contained, that sector becomes the primary one. Update uses
		/// the primary sector as the centre of its neighbour search.
		/// </summary>
		private static bool AttemptAddToSector(int entryIndex, int sx, int sy)
		{
			int sectorIndex = (sx*sectorsY+sy);
			
			if(sectors[sectorIndex].bBox.Contains(new Vector3(goList[entryIndex].obj.Position,0)) == ContainmentType.Contains)
			{
				goList[entryIndex].primarySectorX = sx;
				goList[entryIndex].primarySectorY = sy;
			}
				
			ContainmentType containment = sectors[sectorIndex].bBox.Contains(goList[entryIndex].obj.BBox);
			if(containment!=ContainmentType.Disjoint)
			{
				sectors[sectorIndex].colList.Add(goList[entryIndex].obj);
				goList[entryIndex].sectors.Add(new Vector2(sx, sy));
				return(true);
			}
			
			return(false);
		}
		
		/// <summary>
		/// Clears results, then fills it with undeleted objects of the given type, or of any type
		/// for GameObjType.Any, whose box is not disjoint from the circle. Only sectors the circle
		/// overlaps are searched. Because one object can sit in several sectors, results.Contains
		/// keeps each object only once.
		/// </summary>
		public static void GetGameObjsInRegion(Vector2 pos, float radius, int type, ref List<GameObj> results)
		{
			results.Clear();
			
			BoundingSphere bSphere = new BoundingSphere(new Vector3(pos, 0), radius);
	
			for(int i=0; i<sectorsX; i++)
			{	
				for(int j=0; j<sectorsY; j++)
				{
					int secIndex = i*sectorsY+j;
					ContainmentType containment = sectors[secIndex].bBox.Contains(bSphere);
					if(containment == ContainmentType.Contains || containment == ContainmentType.Intersects)
					{
						int count = sectors[secIndex].colList.Count;						
						for(int k=0; k<count; k++)
						{
							GameObj go = sectors[secIndex].colList[k];
							// Need to make sure that object is valid
							// and that an item doesn't exist twice in the list
							if(go.IsType(type) || type == GameObjType.Any)
							{
								if(!go.Delete && !results.Contains(go))
								{
									containment = bSphere.Contains(go.BBox);
									if(containment != ContainmentType.Disjoint)
									{
										results.Add(go);										
									}
								}
							}
						}	
					}
				}
			}			
		}
		
		
		public static GameObj GetObjByID(int ID)
		{
			GameObj result = null;
			if(goIdMap.TryGetValue(ID, out result))
			{
				return(result);
			}
			return null;
		}
		
		/// <summary>
		/// Returns the undeleted object of the given type, other than thisObj, that lies nearest
		/// pos by squared distance from its Position. A candidate must overlap the circle with its
		/// renderable's box if it has a renderable, and with BBox otherwise. Returns null when
		/// nothing qualifies.
		/// </summary>
		public static GameObj GetClosestObjInRegion(GameObj thisObj, Vector2 pos, float radius, int type)
		{
			GameObj result = null;
			float closest = float.MaxValue;
			
			BoundingSphere bSphere = new BoundingSphere(new Vector3(pos, 0), radius);
	
			for(int i=0; i<sectorsX; i++)
			{	
				for(int j=0; j<sectorsY; j++)
				{
					int secIndex = i*sectorsY+j;
					ContainmentType containment = sectors[secIndex].bBox.Contains(bSphere);
					if(containment != ContainmentType.Disjoint)
					{
						int count = sectors[i*sectorsY+j].colList.Count;						
						for(int k = 0; k < count; k++)
						{
							GameObj go = sectors[secIndex].colList[k];
							if(go.IsType(type) || type == GameObjType.Any)
							{
								if(!go.Delete && go != thisObj)
								{
									if(go.Renderable != null)
									{
										containment = bSphere.Contains(go.Renderable.BoundingBox);
									}
									else
									{
										containment = bSphere.Contains(go.BBox);
									}
									if(containment != ContainmentType.Disjoint)
									{
										float distance = Vector3.DistanceSquared(new Vector3(go.Position, 0), bSphere.Center);
										if(closest > distance)
										{
											closest = distance;
											result = go;
										}
									}
								}
							}
						}
					}
				}
			}
			return(result);
			
		}
		
		
		public static int NumObjTypes = 0;

		/// <summary>
		/// An object whose ID is -1 is left out of the map; otherwise the map entry for its ID is
		/// replaced with obj.
		/// </summary>
		public static void RefreshGoIDMapFor(GameObj obj)
		{
			if(obj.ID != -1)
			{
				if(goIdMap.ContainsKey(obj.ID))
				{
					goIdMap.Remove(obj.ID);
				}
				goIdMap.Add(obj.ID, obj);
			}
		}
		
		/// <summary>
		/// Throws once 10000 objects are live. NumObjTypes must already be set, since only type
		/// indices below it are checked for the type lists. Init runs before the object enters
		/// goList, and objects with NoCollide are not filed into sectors here.
		/// </summary>
		public static void Add(GameObj obj)
		{
			if(endOfArray >= 10000)
			{
				throw new Exception("CRAP");
			}
			RefreshGoIDMapFor(obj);
			
			for (int i = 0; i < NumObjTypes; i++)
			{
				if(obj.IsType(i))
				{
				    List<GameObj> list = null;
					if(!typeMap.TryGetValue(i, out list))
					{
						list = new List<GameObj>();
						typeMap.Add(i, list);
					}
					list.Add(obj);
				}
			}
			
			obj.Init();
			goList[endOfArray].obj = obj;
			goList[endOfArray].sectors = new List<Vector2>(4);
			goList[endOfArray].lastPos = obj.Position;
			goList[endOfArray].lastSize = obj.Size;
			if(!obj.NoCollide)
			{
				for(int i=0; i<sectorsX; i++)
				{	
					for(int j=0; j<sectorsY; j++)
					{	
						AttemptAddToSector(endOfArray, i, j);
					}
				}
			}
			
			
			endOfArray++;
			
		}
		
		/// <summary>
		/// Removes the object from every sector list it was filed in, then forgets those
		/// coordinates.
		/// </summary>
		private static void DetachFromSectors(int index)
		{
			for(int i=0; i<goList[index].sectors.Count; i++)
			{
				int sx = (int)goList[index].sectors[i].X;
				int sy = (int)goList[index].sectors[i].Y;
				sectors[sx*sectorsY+sy].colList.Remove(goList[index].obj);
			}
			goList[index].sectors.Clear();
		}
			
		/// <summary>
		/// Slots below endOfArray hold live objects; slots from endOfArray onward can hold deleted
		/// objects kept for RequestRecycledObj.
		/// </summary>
		private static GoListEntry[] goList = new GoListEntry[10000];
		private static int endOfArray = 0;
		
		private static Sector[] sectors = null;
		private static int sectorsX = 0;
		private static int sectorsY = 0;
		public static bool Paused = false;
		private static Vector2 sectorSize;
		
		/// <summary>
		/// A 2D overlap test on X and Y only; boxes that merely touch count as intersecting.
		/// </summary>
		public static bool Intersects(BoundingBox a, BoundingBox b)
		{
			if (b.Min.X > a.Max.X)
	            return false;
	
	        if (b.Max.X < a.Min.X)
	            return false;
	
	        if (b.Min.Y > a.Max.Y)
	            return false;
	
	        if (b.Max.Y < a.Min.Y)
	            return false;
	
	        return true;
		}
		
		/// <summary>
		/// Collision testing runs before the update pass, so GameObj.Update sees this frame's
		/// DoCollision calls when it ages its contact list.
		/// </summary>
		public static void Update(float delta)
		{
			int collisionTests = 0;
			collidedPairs.Clear();
			for(int i=0; i<sectorsX; i++)
			{	
				for(int j=0; j<sectorsY; j++)
				{
					int secIndex = i*sectorsY+j;
					int count = sectors[secIndex].colList.Count;						
	
					// Check for collisions in sector i, j
					for(int k = 0; k < count; k++)
					{
						GameObj gameObjK = sectors[secIndex].colList[k];
						// For each pair, only the k-side object's NoCollide flag and ValidCollide
						// list are consulted.
						if(!gameObjK.NoCollide && !gameObjK.Delete)
						{
							// Each pair is tested once per shared sector. A pair that shares two
							// sectors is handled only once per frame.
							for(int l = k+1; l < count; l++)
							{
								GameObj gameObjL = sectors[secIndex].colList[l];
								if(!gameObjL.Delete)
								{
									bool valid = gameObjK.ValidCollide(gameObjL);
									if(valid)
										collisionTests++;
									
									if(valid)
									{
										ContainmentType containment = gameObjK.BBox.Contains(sectors[secIndex].colList[l].BBox);
										// The reverse ordering is checked first, and HashSet.Add
										// returns false for a repeat, so each unordered pair
										// passes at most once per frame.
										if(containment != ContainmentType.Disjoint && !PauseCollisions
											&& !collidedPairs.Contains(Tuple.Create(gameObjL, gameObjK)) && collidedPairs.Add(Tuple.Create(gameObjK, gameObjL)))
										{
											// Every registered handler whose type pair matches
											// runs, in registration order.
											for(int n = 0; n < GameObj.collisionHandlers.Count; n++)
											{
												GameObj.CollisionEntry entry = GameObj.collisionHandlers[n];
												if(gameObjL.IsType(entry.objA) && gameObjK.IsType(entry.objB))
												{
													// Handlers are called with the objA match first
													// and the objB match second.
													entry.handler(gameObjL, gameObjK);
												}
												else if(gameObjL.IsType(entry.objB) && gameObjK.IsType(entry.objA))
												{
													entry.handler(gameObjK, gameObjL);
												}
											}
											// Both objects get DoCollision, which records or
											// refreshes the contact on each side.
											gameObjL.DoCollision(gameObjK);
											gameObjK.DoCollision(gameObjL);
										}
									}
								}
							}
						}
					}
				}
			}
			
			for (int i = 0; i < endOfArray; i++)
			{
				if(goList[i].obj.Delete)
				{
				   	// The ID entry is removed only if it still points at this object, so a newer
				   	// object that took over the same ID stays mapped.
				   	if(goIdMap.TryGetValue(goList[i].obj.ID, out var existingOwner))
					{
						if(existingOwner == goList[i].obj)
						{
							goIdMap.Remove(goList[i].obj.ID);
						}
					}
					
					DetachFromSectors(i);
					for(int j = 0; j < NumObjTypes; j++)
					{
						if(goList[i].obj.IsType(j))
						{	
							List<GameObj> list = null;
							if(!typeMap.TryGetValue(j, out list))
							{
								list = new List<GameObj>();
							}
							list.Remove(goList[i].obj);
						}
					}
					goList[i].obj.Shutdown();
					GameObj tempObj = goList[i].obj;
					// The last live entry moves into slot i, and the deleted object is parked in
					// the old last slot, just past the new endOfArray, for recycling. The i--
					// makes the loop process the moved-in entry next.
					goList[i] = goList[endOfArray-1];
					goList[endOfArray-1].obj = tempObj;
					endOfArray--;
					i--;
				}
				else
				{
					// Paused stops PreUpdate and Update, but sectors are still refreshed for
					// objects moved by other code.
					if(!Paused)
					{
						goList[i].obj.PreUpdate(delta);
						goList[i].obj.Update(delta);
					}
					
					// Only a changed position or size triggers re-filing.
					if(goList[i].obj.Position != goList[i].lastPos || goList[i].obj.Size != goList[i].lastSize)
					{
						if(!goList[i].obj.NoCollide)
						{
							goList[i].lastSize = goList[i].obj.Size;
							goList[i].lastPos = goList[i].obj.Position;
							
							int primarySectorX = goList[i].primarySectorX;
							int primarySectorY = goList[i].primarySectorY;

							DetachFromSectors(i);
							
							// Re-add myself to the known sectors
							Vector2 size = goList[i].obj.Size;
							bool succeed = false;
							
							bool didAny = false;
							// An object larger than a sector in either dimension can reach past
							// the 3x3 neighbourhood, so it goes straight to the full grid scan.
							if(size.X > sectorSize.X || size.Y > sectorSize.Y)
							{
								didAny = true;
							}
							else
							{
								// Tries the primary sector and its up to eight neighbours,
								// skipping any that fall off the grid edge. Example: primary (0,
								// 0) in a 3x3 grid tries (0,0), (0,1), (1,0) and (1,1).
								if(AttemptAddToSector(i, primarySectorX, primarySectorY))
									succeed = true;
								
								if(primarySectorY > 0)
									if(AttemptAddToSector(i, primarySectorX, primarySectorY-1))  //w
										succeed = true;
								
								if(primarySectorY < sectorsY-1)
									if(AttemptAddToSector(i, primarySectorX, primarySectorY+1))  //e
										succeed = true;
								
								if(primarySectorX > 0)
								{
									if(AttemptAddToSector(i, primarySectorX-1, primarySectorY))  //s
										succeed = true;
									if(primarySectorY > 0)
										if(AttemptAddToSector(i, primarySectorX-1, primarySectorY-1)) //sw
											succeed = true;
									
									if(primarySectorY < sectorsY-1)
										if(AttemptAddToSector(i, primarySectorX-1, primarySectorY+1)) //se
											succeed = true;
								}
								
								if(primarySectorX < sectorsX-1)
								{
									if(AttemptAddToSector(i, primarySectorX+1, primarySectorY)) //n
										succeed = true;
									
									if(primarySectorY > 0)
										if(AttemptAddToSector(i, primarySectorX+1, primarySectorY-1))
											succeed = true;
									
									if(primarySectorY < sectorsY-1)
										if(AttemptAddToSector(i, primarySectorX+1, primarySectorY+1))
											succeed = true;
								}
							}
						
							// Falls back to every sector when no neighbour accepted the object,
							// for example after a move of more than one sector.
							if(!succeed || didAny)
							{
								for(int j=0; j<sectorsX; j++)
								{	
									for(int k=0; k<sectorsY; k++)
									{
										if(AttemptAddToSector(i, j, k))
											succeed = true;
									}	
								}
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// A shared empty result returned for types that have no list.
		/// </summary>
		private static List<GameObj> emptyList = new List<GameObj>();
		
		/// <summary>
		/// Returns the internal list itself, not a copy. Callers see later additions and removals
		/// and should not modify it.
		/// </summary>
		public static List<GameObj> GetAllObjsByType(int objType)
		{
			List<GameObj> list = null;
			if(typeMap.TryGetValue(objType, out list))
			{
				return(list);
			}
			return(emptyList);
		}
	}
}
