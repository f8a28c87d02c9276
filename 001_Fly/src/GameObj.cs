/*
 * Defines the base game object that GOUpdater manages: its position and box, deletion flag,
 * optional renderable, contact tracking and string property serialisation. Setting Position
 * recomputes the world-space box from the local box and moves the renderable. GOUpdater calls
 * DoCollision for each colliding pair before calling Update. DoCollision fires OnFirstCollision
 * for new contacts, and Update fires OnLastCollision for contacts not refreshed since its previous
 * call. GatherProperties and SetProperties turn the object's state into string pairs and back,
 * which CopyPropertiesTo uses to clone state.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace Fly
{
	/// <summary>
	/// Any (-2) and Nothing (-1) lie outside the non-negative type indices that GOUpdater iterates.
	/// </summary>
	public static class GameObjType
	{
		public static int Any = -2;
	    public static int Nothing = -1; 
	}
	
	public class GameObj
	{
		public string ClassName = "";
		private int id = -1;
		
		/// <summary>
		/// Shared by all objects; GOUpdater runs every matching entry for each colliding pair.
		/// </summary>
		public static List<CollisionEntry> collisionHandlers = new List<CollisionEntry>(10); 
		public class CollisionEntry
		{
			public int objA;
			public int objB;
			public CollisionHandler handler;
			public CollisionEntry(int a, int b, CollisionHandler h)
			{
				objA = a;
				objB = b;
				handler = h;
			}
		}
		
		public int ID
		{
			get
			{
				return(id);
			}
			set
			{
				id = value;
			}
		}
		
		/// <summary>
		/// The base object matches only GameObjType.Any, so it joins no per-type list in GOUpdater.
		/// </summary>
		public virtual bool IsType(int type)
		{
			return(type == GameObjType.Any);
		}
		private bool deleteMe;
		public bool Delete
		{
			set
			{
				deleteMe = value;
			}
			get
			{
				return(deleteMe);
			}
		}
		protected Renderable renderable;
		public Renderable Renderable
		{
			set
			{
				renderable = value;
			}
			get
			{
				return(renderable);
			}
		}
		
		private Vector2 pos;
		public Vector2 BBoxOffset
		{
			get
			{
				// The local box's minimum corner, which is its offset from Position.
				return(new Vector2(bBox.Min.X, bBox.Min.Y));
			}
		}
		
		public Vector2 Center
		{
			get
			{
				Vector3 center = (BBox.Min + BBox.Max) * 0.5f;
				return(new Vector2(center.X, center.Y));
			}
			set
			{
				// Example with the default 64x128 box at offset (0,0): setting Center to (100,100)
				// gives Position (68,36), and the box then spans (68,36) to (132,164).
				Position = value - BBoxOffset - (Size / 2);
			}
		}
		
		public Vector2 Size
		{
			get
			{
				return(new Vector2(bBox.Max.X - bBox.Min.X, bBox.Max.Y - bBox.Min.Y));
			}
		}
		
		
		public Vector2 Position
		{
			set
			{
				pos = value;
				RecalcPublicBBox();
				
				if(renderable != null)
				{					
					renderable.Position = value;
				}
			}
			get
			{
				return(pos);
			}
		}

		/// <summary>
		/// Local box relative to Position. Writing this field directly does not call
		/// RecalcPublicBBox, so BBox reflects the change only after Position or BBox is next set.
		/// </summary>
		protected BoundingBox bBox = new BoundingBox(new Vector3(0, 0, 0), new Vector3(64, 128, 0));
		/// <summary>
		/// Until Position or BBox is assigned, this is a zero box.
		/// </summary>
		private BoundingBox publicBBox;
		
		protected struct ColEntry
		{
			public bool stale;
			public GameObj obj;
		}
		/// <summary>
		/// Current contacts; only the first colListLen entries are valid, and capacity is 24.
		/// </summary>
		protected ColEntry[] colList = new ColEntry[24]; 
		protected List<GOComponent> gameComponents = new List<GOComponent>();
		
		private bool inited;
		private bool firstUpdate = true;
		
		protected float lastDelta;
		
		private bool noCollide;
		
		protected int colListLen = 0;
		
		public virtual void Init()
		{
			inited = true;
			firstUpdate = true;
		}
		
		public virtual void Shutdown()
		{
			inited = false;
			
			if(renderable != null)
			{
				renderable.Hide();
			}
		}

		public void PreUpdate(float delta)
		{
			if(firstUpdate)
			{
				OnFirstUpdate();
				firstUpdate = false;
			}
		}
		
		public virtual void Update(float delta)
		{
			lastDelta = delta;
			// Each call marks refreshed contacts stale. A contact still stale from the previous
			// call was not refreshed by DoCollision in between, so it is removed, firing
			// OnLastCollision unless the other object is being deleted.
			for(int i = 0; i < colListLen; i++)
			{
				if(colList[i].stale || colList[i].obj.Delete)
				{
					if(!colList[i].obj.Delete)
					{
						OnLastCollision(colList[i].obj);
					}
					// The last contact fills the removed entry's slot.
					colList[i] = colList[colListLen-1];
					colList[colListLen-1].obj = null;
					colListLen--;
				}
				else
				{
					colList[i].stale = true;
				}
			}
		}
		
		public GameObj()
		{
			if(renderable != null)
			{
				renderable.Show();
				renderable.Position = this.Position;
			}
		}
		
		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so props must not already hold any of these
		/// keys.
		/// </summary>
		public virtual void GatherProperties(ref Dictionary<string, string> props)
		{
			if(this.Renderable != null)
			{
				props.Add("Scale", this.Renderable.Scale.ToString());
				props.Add("Rotation", this.Renderable.Rotation.ToString());
				props.Add("Z", this.Renderable.Z.ToString());
				props.Add("Color", this.Renderable.Color.ToVector4().ToString());
				// These two lines apply only when the renderable is a Sprite.
				if(this.Renderable is Sprite)
				{
					props.Add("Texture", (this.Renderable as Sprite).TextureName.ToString());
				    props.Add("Origin", (this.Renderable as Sprite).Origin.ToString());
				}
			}
			
			props.Add("ID", ID.ToString());			
			props.Add("Position", Position.ToString());
			
		}
		
		/// <summary>
		/// Routes a single key and value through SetProperties.
		/// </summary>
		public virtual void SetProperty(string key, string value)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict.Add(key, value);
			SetProperties(dict);
		}
		
		/// <summary>
		/// Keys are applied in a fixed order regardless of dictionary order. Most branches require
		/// a renderable, and the Texture and Origin branches require it to be a Sprite.
		/// </summary>
		public virtual void SetProperties(Dictionary<string, string> props)
		{
			string value;
			if(props.TryGetValue("Texture", out value))
			{
					if(value.Length > 0)
					{
						(this.Renderable as Sprite).SetTexture(value);
					}
				// Position is set to zero and then restored, so the renderable's Position setter
				// runs after the texture change even though the final value is unchanged.
				Vector2 PosCopy = renderable.Position;
				renderable.Position = Vector2.Zero;
				renderable.Position = PosCopy;
			}
			
			if(props.TryGetValue("Scale", out value))
			{
				bool worked = false;
				float[] vec = XMLHelper.ParseVector(value, out worked);
				// Values that fail to parse are ignored.
				if(worked)
				{
					renderable.Scale = new Vector2(vec[0], vec[1]);
				} 
			}
			
			if(props.TryGetValue("Size", out value))
			{
				bool worked = false;
				float[] vec = XMLHelper.ParseVector(value, out worked);
				if(worked)
				{
					renderable.Size = new Vector2(vec[0], vec[1]);
				} 
			}
			
			if(props.TryGetValue("Position", out value))
			{
				bool worked = false;
				float[] vec = XMLHelper.ParseVector(value, out worked);
				if(worked)
				{
					Position = new Vector2(vec[0], vec[1]);
				}
			}
			
			if(props.TryGetValue("Origin", out value))
			{
				bool worked = false;
				float[] vec = XMLHelper.ParseVector(value, out worked);
				if(worked)
				{
					(this.renderable as Sprite).Origin = new Vector2(vec[0], vec[1]);
				}
			}
			
			if(props.TryGetValue("Color", out value))
			{
				bool worked = false;
				float[] vec = XMLHelper.ParseVector(value, out worked);
				if(worked)
				{
					renderable.Color = new Color(vec[0], vec[1], vec[2], vec[3]);
				}
			}
			
			if(props.TryGetValue("Z", out value))
			{
				this.Renderable.Z = Utility.ParseFloat(value);
			}
			
			if(props.TryGetValue("Rotation", out value))
			{
				this.Renderable.Rotation = Utility.ParseFloat(value);
			}
			
			// ID is handled last and re-registered in GOUpdater's ID map. int.Parse throws on a
			// non-integer value.
			if(props.TryGetValue("ID", out value))
			{
				ID = int.Parse(value.ToString());
				GOUpdater.RefreshGoIDMapFor(this);
			}
		}		
		
		/// <summary>
		/// Clones through strings, so only what GatherProperties writes is copied. That includes
		/// ID, so newObj also takes over this object's ID map entry.
		/// </summary>
		public void CopyPropertiesTo(GameObj newObj)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			GatherProperties(ref dict);
			newObj.SetProperties(dict);
		}

		
		void RecalcPublicBBox()
		{
			// World box equals the local box shifted by Position, with Z kept at 0.
			publicBBox = new BoundingBox(new Vector3(bBox.Min.X+Position.X, bBox.Min.Y+Position.Y, 0), new Vector3(bBox.Max.X+Position.X, bBox.Max.Y+Position.Y, 0));
		}
		
		public BoundingBox BBox
		{
			get
			{
				return(publicBBox);
			}
			set
			{
				bBox = value;
				RecalcPublicBBox();
			}
		}
		
		public bool NoCollide
		{
			set
			{
				noCollide = value;
			}
			get
			{
				return(noCollide);
			}
		}
		
		/// <summary>
		/// A known contact is only refreshed. A new contact fires OnFirstCollision and is stored,
		/// unless 24 contacts are already held, in which case it is ignored.
		/// </summary>
		public virtual void DoCollision(GameObj obj)
		{
			bool noEntry = false;
			for(int i=0; i<colListLen; i++)
			{
				if(obj == colList[i].obj)
				{
					noEntry = true;
					colList[i].stale = false;
					break;
				}
			}
			
			if(!noEntry)
			{
				if(colListLen < 24)
				{
					OnFirstCollision(obj);
					colList[colListLen].stale = false;
					colList[colListLen].obj = obj;
					colListLen++;
				}
			}
		}
		
		public delegate void CollisionHandler(GameObj a, GameObj b);
		
		public virtual void OnFirstCollision(GameObj obj)
		{
		}
		
		public virtual void OnLastCollision(GameObj obj)
		{
		}
		
		/// <summary>
		/// A null include list accepts every object; otherwise obj must match at least one listed
		/// type.
		/// </summary>
		public bool ValidCollide(GameObj obj)
		{
			if(collsionInclude == null)
			{
				return(true);
			}
			else
			{
				for(int i=0; i<collsionInclude.Length; i++)
				{
					if(obj.IsType(collsionInclude[i]))
						return true;
				}
				return false;
			}
		}
		
		protected int[] collsionInclude = null;

		public virtual void OnFirstUpdate()
		{
		}
		
		public virtual void ProcessPacket(PacketReader packetReader)
		{
		}
		
		/// <summary>
		/// Linear search returning the first component with the given ID, or null when none
		/// matches.
		/// </summary>
		public GOComponent GetComponent(int id)
		{
			for(int i = 0; i < gameComponents.Count; i++)
			{
				if(gameComponents[i].ID == id)
				{
					return(gameComponents[i]);
				}
			}
			return(null);
		}
		
		public virtual void WriteSyncPacket(PacketWriter writer)
		{
		}
	}
}
