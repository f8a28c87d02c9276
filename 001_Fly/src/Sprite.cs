/*
 * Caches textures by content-relative name and draws sprites that show either a whole texture or
 * one cell of a sprite sheet. The image is divided into a grid whose columns are frames and whose
 * rows are animations. TextureMgr loads and shares textures, LoadSpriteSheets registers named
 * cells read from .ss files, and SetTexture resolves a name against those cells first and
 * TextureMgr second. The source rectangle, bounding box and frame timer all derive from the
 * texture size, grid counts, origin and scale, so the setters recompute them whenever one of these
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using System.IO;

namespace Fly
{
    /// <summary>
    /// Shares one texture per name; every access to the map holds mapLock.
    /// </summary>
    public static class TextureMgr
    {
        static Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        static object mapLock = new object();

        public static void LoadAllTextures()
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(TSContentMgr.content.RootDirectory);
            if (!directoryInfo.Exists)
            {
                throw new DirectoryNotFoundException();
            }

            FileInfo[] files = directoryInfo.GetFiles("*.xnb*", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; ++i)
            {
                // Any exception for one file, including Add finding a key that is already present,
                // is swallowed and the scan continues with the next file.
                try
                {
                    var file = files[i];
                    int index = file.FullName.IndexOf("Content" + Path.DirectorySeparatorChar);
                    StringBuilder name = new StringBuilder(512);
                    name.Append(file.FullName);
                    name.Remove(0, index + ("Content" + Path.DirectorySeparatorChar).Length);
                    name.Replace(".xnb", "");

                    // Load the resource and store it off in a lookup.
                    var texture = TSContentMgr.LoadTexture(name.ToString());
                    
                    if (texture != null)
                    {
                        lock (mapLock)
                        {
                            textures.Add(name.ToString(), texture);

                            // Replace all backslashes with forward slashes.
                            name.Replace('\\', '/');
                            textures.Add(name.ToString(), texture);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Returns the cached texture, or loads it through TSContentMgr on first request. Whatever
        /// LoadTexture returns is stored, so a null result is returned again on later calls without
        /// a new load.
        /// </summary>
        public static Texture2D GetTexture(string name)
        {
            lock (mapLock)
            {
                // Check to see if the resource already exists in the lookup and if so, get it.
                Texture2D tex = null;
                if (textures.TryGetValue(name, out tex) == false)
                {
                    // Load the resource using the combined path.  Since no reference exists, one will be returned.
                    tex = TSContentMgr.LoadTexture(name);

                    if (textures.ContainsKey(name) == false)
                    {
                        // Put it in the lookup.
                        textures.Add(name, tex);
                    }
                }

                return tex;
            }
        }

    }

	public class Sprite : Renderable
	{
        /// <summary>
        /// One named cell of a sprite sheet: its parent texture and its pixel rectangle.
        /// </summary>
        class SpriteSheetEntry
        {
            public Texture2D sheetTexture;
            public int x;
            public int y;
            public int width;
            public int height;
        }

        /// <summary>
        /// Keyed by cell name without extension, in both slash forms. SetTexture checks this lookup
        /// before TextureMgr, so LoadSpriteSheets must run first for sheet names to resolve to
        /// cells.
        /// </summary>
        private static Dictionary<string, SpriteSheetEntry> spriteSheetLookup = new Dictionary<string, SpriteSheetEntry>();

		/// <summary>
		/// The pixel size of the area split into frames and animations, which is either the whole
		/// texture or one sheet cell.
		/// </summary>
		public int textureWidth = 1;
		public int textureHeight = 1;

		private string textureName = "";
		/// <summary>
		/// The hash of the name last passed to SetTexture, or -1 after a direct Texture assignment;
		/// SetTexture skips all work when the hashes match.
		/// </summary>
		private int textureID = -1;

		private Texture2D texture;

		/// <summary>
		/// The source rectangle of the current frame within the texture.
		/// </summary>
		private Rectangle textureRect = new Rectangle(0,0,1,1);

		/// <summary>
		/// The pivot as a fraction of one frame; (0.5, 0.5) centers the bounding box on the
		/// position.
		/// </summary>
		private Vector2 origin = new Vector2(0.5f, 0.5f);

		private int numFrames   = 1;
		private int numAnimations = 1;

		public enum SpritePlayMode { Forward, Reverse, PingPong};

		private bool playingForward = true;

		private SpritePlayMode playMode = SpritePlayMode.Forward;

		/// <summary>
		/// The top-left of the sheet cell, added to the frame and row offsets so the grid stays
		/// inside the cell.
		/// </summary>
		private float origTexX = 0.0f;
		private float origTexY = 0.0f;

		private SpriteEffects spriteEffects = SpriteEffects.None;

		private int drawIterations = 1;

		/// <summary>
		/// Returns null when no file exists at name.
		/// </summary>
		public static Texture2D TextureFromFile(string name, GraphicsDevice device)
		{
			if (File.Exists(name))
			{
				FileStream fs = new FileStream(name, FileMode.Open);
				Texture2D tex = Texture2D.FromStream(device, fs);
				fs.Close();
				fs.Dispose();
				return tex;
			}

			return null;
		}

		public Sprite()
			: base()
		{
		}

		// Copy Constructor
		public Sprite(Sprite s)
			:base()
		{
			textureID           = s.textureID;
			texture             = s.texture;
			origTexX            = s.origTexX;
			origTexY            = s.origTexY;
			numAnimations       = s.numAnimations;
			numFrames           = s.numFrames;
			origin              = s.origin; 
			playingForward      = s.playingForward;
			playMode            = s.playMode;
			textureRect         = s.textureRect;
			textureWidth        = s.textureWidth;
			textureHeight       = s.textureHeight;
			textureName         = s.textureName;
			spriteEffects		= s.spriteEffects;
			fps					= s.fps;
			frameTimer			= s.frameTimer;
			currAnimation		= s.currAnimation;

			// Base-class state is copied last, through CopyFrom.
			CopyFrom(s);
		}

		public Sprite(Texture2D tex)
			: this(tex, 1.0f)
		{
		}

		public Sprite(Texture2D tex, float z)
			:base()
		{
			this.Texture = tex;
			this.Z = z;
		}

		public Sprite(string name)
			:base()
		{
			SetTexture(name);
			this.Z = 1.0f;
        }

        public Sprite(string name, ContentManager content)
            : base()
        {
            SetTexture(name, content);
            this.Z = 1.0f;
        }

		public SpritePlayMode PlayMode
		{
			set
			{
				playMode = value;
			}
		}

		/// <summary>
		/// Reports one frame's scaled size: a 256-pixel-wide texture with 4 frames at scale 1 gives
		/// width 64. The setter solves for scale instead, so setting width 128 there gives scale.X
		/// 2. For height, textureHeight / NumOfAnimations is integer division, so 100 pixels over 3
		/// rows counts as 33. With no texture the setter does nothing.
		/// </summary>
		public override Vector2 Size
		{
			get
			{
				return new Vector2(textureWidth * scale.X / numFrames, textureHeight * scale.Y / numAnimations);
			}

			set
			{
				if (Texture != null)
				{
					scale.X = value.X * NumOfFrames / textureWidth;
					scale.Y = value.Y / (textureHeight / NumOfAnimations);
					RecalcBBox();
				}
			}
		}

		public Rectangle TextureRect
		{
			get
			{
				return textureRect;
			}

			set
			{
				textureRect = value;
			}
		}

		public Vector2 Origin
		{
			get
			{
				return origin;
			}
			set
			{
				origin = value;
				RecalcBBox();
			}
		}

		public SpriteEffects SpriteEffects
		{
			get
			{
				return spriteEffects;
			}
			set
			{
				spriteEffects = value;
			}
		}

		/// <summary>
		/// Assigning resets the source rectangle to the first frame cell and recomputes the box.
		/// textureID becomes -1 even for null, so the next SetTexture call with any name reloads.
		/// </summary>
		public Texture2D Texture
		{
			get
			{
				return texture;
			}
			set
			{
				texture = value;
				if (texture != null)
				{
					textureWidth = texture.Width;
					textureHeight = texture.Height;
					textureRect.X = 0;
					textureRect.Y = 0;
					textureRect.Width = texture.Width / numFrames;
					textureRect.Height = texture.Height / numAnimations;
					RecalcBBox();
				}
				textureID = -1;
			}
		}

        /// <summary>
        /// Reads every .ss file directly inside the content root. A file named X.png.ss describes
        /// cells of the texture X, and each line reads name,x,y,width,height. The cell key is the
        /// name up to its last dot; a key already added in its written form makes Add throw, while
        /// the slash form is simply overwritten.
        /// </summary>
        public static void LoadSpriteSheets(ContentManager content)
        {
            DirectoryInfo directoryInfo = new DirectoryInfo(content.RootDirectory);
            if (!directoryInfo.Exists)
            {
                throw new DirectoryNotFoundException();
            }
            FileInfo[] files = directoryInfo.GetFiles("*.ss");
            for (int i = 0; i < files.Length; i++)
            {
                int index = files[i].FullName.IndexOf("Content" + Path.DirectorySeparatorChar);
                var filename = files[i].FullName;
                filename = filename.Remove(0, index);

                Stream stream = TitleContainer.OpenStream(filename);
                StreamReader sr = new StreamReader(stream);

                    // Uses the file name alone, without its folder, so the parent texture is
                    // looked up by that bare name.
                    index = files[i].Name.LastIndexOf(".png.ss");
                    string otherStr = files[i].Name.Substring(0, index);

                    // Obtain the parent texture
                    Texture2D texture = TextureMgr.GetTexture(otherStr);

                while (sr.EndOfStream == false)
                {
                    string line = sr.ReadLine();

                    var lineSpaceSplit = line.Split(',');

                    SpriteSheetEntry entry = new SpriteSheetEntry();
                    entry.sheetTexture = texture;

                    entry.x = int.Parse(lineSpaceSplit[1]);
                    entry.y = int.Parse(lineSpaceSplit[2]);
                    entry.width = int.Parse(lineSpaceSplit[3]);
                    entry.height = int.Parse(lineSpaceSplit[4]);

                    index = lineSpaceSplit[0].LastIndexOf('.');
                    var sub = lineSpaceSplit[0].Substring(0, index);
                    spriteSheetLookup.Add(sub, entry);

                    // Put also with a different slash.
                    sub = sub.Replace('\\', '/');
                    spriteSheetLookup[sub] = entry;

                }

                sr.Close();
                sr.Dispose();

                stream.Close();
                stream.Dispose();
            }
        }

		public void SetTexture(string name)
		{
            SetTexture(name, TSContentMgr.content);
		}

        /// <summary>
        /// A sheet cell takes precedence over a standalone texture of the same name.
        /// </summary>
        public void SetTexture(string name, ContentManager content)
        {
            int hash = name.GetHashCode();
            if (textureID != hash)
            {
                SpriteSheetEntry entry;
                if (spriteSheetLookup.TryGetValue(name, out entry) == false)
                {
                    // Loads the texture
                    Texture = TextureMgr.GetTexture(name);
                    origTexX = 0.0f;
                    origTexY = 0.0f;
                }
                else
                {
                    Texture        = entry.sheetTexture;
                    TextureRect    = new Rectangle(entry.x, entry.y, entry.width, entry.height);
                    textureWidth   = entry.width;
                    textureHeight  = entry.height;
                    origTexX       = entry.x;
                    origTexY       = entry.y;

                    // Re-running these setters recomputes the source rectangle size from the cell
                    // dimensions just set, after the Texture assignment sized it from the whole
                    // sheet.
                    NumOfAnimations = NumOfAnimations;
                    NumOfFrames     = NumOfFrames;
                }

                RecalcBBox();

                textureName = name;
                textureID = hash;
            }
        }

		/// <summary>
		/// Uses the same hash check. textureID is set after the Texture assignment because that
		/// setter resets it to -1.
		/// </summary>
		public void SetTexture(string name, Texture2D texture)
		{
			int hash = name.GetHashCode();
			if (textureID != hash)
			{
				Texture     = texture;
				textureName = name;
				textureID   = hash;
			}
		}

		public string TextureName
		{
			get
			{
				return textureName;
			}
		}

		public int TextureID
		{
			get
			{
				return textureID;
			}
		}

		/// <summary>
		/// Values below 1 become 1. Frame width is textureWidth / numFrames in whole pixels, so 256
		/// over 3 gives 85.
		/// </summary>
		public int NumOfFrames
		{
			set
			{
                numFrames = value;

				// Safety check against 0 frames, makes the rect not render
				if (numFrames < 1)
					numFrames = 1;

				textureRect.Width = textureWidth / numFrames;

				RecalcBBox();
			}
			get
			{
				return numFrames;
			}
		}

		/// <summary>
		/// Clamped the same way as NumOfFrames; row height is textureHeight / numAnimations in
		/// whole pixels.
		/// </summary>
		public int NumOfAnimations
		{
			set
			{
				numAnimations = value;

				// Safety check against 0 animations, makes the rect not render
				if (numAnimations < 1)
					numAnimations = 1;

				textureRect.Height = textureHeight / numAnimations;

				RecalcBBox();
			}
			get
			{
				return numAnimations;
			}
		}

		private float fps = 0.0f;
		private float frameTimer = 0.0f;
		public float FPS
		{
			get
			{
				return fps;
			}
			set
			{
				fps = value;
			}
		}

		private int currAnimation = 0;
		private int currFrame = 0;

		/// <summary>
		/// Steps one frame whenever more than 1/fps of delta has accumulated, then zeroes the
		/// timer, so any leftover time is dropped; at fps 10 the frame changes after more than 0.1.
		/// An fps of 0 or less disables animation.
		/// </summary>
		public override void Update(float delta)
		{
			if (fps > 0)
			{
				frameTimer += delta;
				if ((1.0f / fps) < frameTimer)
				{
					frameTimer = 0.0f;
					switch(playMode)
					{
                        case SpritePlayMode.Forward:
                            CurrFrame++;
                            break;
                        case SpritePlayMode.Reverse:
                            CurrFrame--;
                            break;
                        case SpritePlayMode.PingPong:
                            if (playingForward)
							{
								CurrFrame++;
							}
							else
							{
								CurrFrame--;
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// The box spans one scaled frame placed around the origin fraction: a 64-pixel frame with
		/// origin 0.5, scale 1 and pos.X 100 spans 68 to 132. Frame size uses integer division
		/// before the float conversion. Without a texture the old box is kept.
		/// </summary>
		public override void RecalcBBox()
		{
            if (texture != null)
            {
                float iWidth = textureWidth / this.numFrames;
                float iHeight = textureHeight / this.numAnimations;

                bBox.Max.X = (-origin.X * iWidth) * scale.X + pos.X + iWidth * scale.X;
                bBox.Max.Y = (-origin.Y * iHeight) * scale.Y + pos.Y + iHeight * scale.Y;
                bBox.Max.Z = 0.0f;

                bBox.Min.X = (-origin.X * iWidth) * scale.X + pos.X;
                bBox.Min.Y = (-origin.Y * iHeight) * scale.Y + pos.Y;
                bBox.Min.Z = 0.0f;
            }
		}

		public override void Render(Renderer renderer)
		{
			renderer.Render(this);
		}
			
		public int DrawIterations
		{
			get
			{
				return drawIterations;
			}
			set
			{
				drawIterations = value;
			}
		}

		/// <summary>
		/// Ignores unchanged or out-of-range rows. Otherwise it moves the source rectangle to that
		/// row inside the cell and restarts at frame 0.
		/// </summary>
		public int CurrAnimation
		{
			set
			{
				if ((currAnimation != value) && (value >= 0 && value < NumOfAnimations)) 
				{
					currAnimation = value;

					textureRect.Y = (int)origTexY + textureRect.Height * currAnimation;

					CurrFrame = 0;

					frameTimer = 0.0f;
				}
			}
			get
			{
				return currAnimation;
			}
		}

		public void resetAnimation()
		{
			CurrFrame = 0;
			frameTimer = 0.0f;
		}

		/// <summary>
		/// Forward and Reverse wrap around: with 4 frames, 4 becomes 0 and -1 becomes 3. PingPong
		/// clamps and flips direction, so after frame 3 the next step stays on 3 before moving to
		/// 2. The source rectangle then moves to the resulting column.
		/// </summary>
		public int CurrFrame
		{
			set
			{
				currFrame = value;

				switch (playMode)
				{
                    case SpritePlayMode.Forward:
                    case SpritePlayMode.Reverse:
                        if (currFrame < 0)
                        {
                            currFrame = NumOfFrames - 1;
                        }
                        else if (currFrame >= NumOfFrames)
                        {
                            currFrame = 0;
                        }
                        break;
                    case SpritePlayMode.PingPong:
                        if (currFrame < 0)
                        {
                            currFrame = 0;
                            playingForward = true;
                        }
                        else if (currFrame >= NumOfFrames)
                        {
                            currFrame = NumOfFrames - 1;
                            playingForward = false;
                        }
                        break;
				}

				textureRect.X = (int)origTexX + textureRect.Width * currFrame;

				frameTimer = 0.0f;
			}
			get
			{
				return currFrame;
			}
		}
        
		public override bool ShouldRender()
		{		
			// If no texture is set...don't render.
			if ( Texture == null )
			{
				return false;
			}

			return base.ShouldRender();
		}    
	}
}
