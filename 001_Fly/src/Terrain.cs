/*
 * Keeps destructible 2D terrain in two matching forms: a byte array of alpha values per terrain
 * for CPU collision, and a render target that replays a queue of drawing operations for display.
 * AddTerrain loads an image, copies its alpha into the byte arrays, and queues a clear and a draw
 * of the image. StampTerrain and BlastLand change the bytes at once and queue matching operations.
 * Render later draws only the operations queued since its last call and resets opStart. Initialize
 * must run before Render, because Render uses the static device and renderer. Every static query
 * walks the shared terrains registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Fly
{
    /// <summary>
    /// One terrain image split into a square grid of chunks; static members act on every registered
    /// terrain.
    /// </summary>
    public class Terrain
    {
        /// <summary>
        /// Set only by Initialize; Render uses device and renderer, so it fails until Initialize
        /// has run.
        /// </summary>
        static ContentManager cMan;
        static GraphicsDevice device;

        static Renderer renderer;

        /// <summary>
        /// Created with PreserveContents, so texels drawn in earlier frames stay; this is why
        /// Render can replay only the operations added since opStart.
        /// </summary>
        RenderTarget2D renderTarget;
        /// <summary>
        /// Created on the first Render and then reused; it shows renderTarget at the terrain's
        /// position.
        /// </summary>
        Sprite terrainView;

        /// <summary>
        /// Registry that every static cast, collision, blast and render call iterates;
        /// AddTerrain(Terrain) keeps it free of duplicates.
        /// </summary>
        static List<Terrain> terrains = new List<Terrain>();

        /// <summary>
        /// Chunk i sits at grid column i % subdivs and row i / subdivs, offset by position;
        /// texelDatas[i] holds its texels.
        /// </summary>
        TerrainChunk[] m_terrainChuncks;
        /// <summary>
        /// One byte per texel, taken from the image alpha, row-major with stride chunkWidth. The
        /// solid threshold depends on the query: 255 for point hits and normals, above 200 for line
        /// casts, 200 or more for coverage.
        /// </summary>
        byte[][] texelDatas;
        static List<Color[]> renderData = new List<Color[]>();

        /// <summary>
        /// Depth given to terrainView when Render creates it.
        /// </summary>
        public static float BaseZ = 0.7f;

        /// <summary>
        /// Tint copied onto every terrainView by Update and exposed through the Color property.
        /// </summary>
        static Color color = Color.White;

        /// <summary>
        /// Holds -1 until AddTerrain sets it and again after Destroy; Destroy uses it to return
        /// early on a second call.
        /// </summary>
        private int subdivs = -1;
        public Texture2D texture;
        private Vector2 position;
        private BoundingBox bbox;
        private int chunkWidth;
        private int chunkHeight;

        /// <summary>
        /// Index of the first operation not yet drawn into renderTarget; Render moves it to
        /// operations.Count, and RefreshRenderTargets sets it back to 0.
        /// </summary>
        public int opStart;

        /// <summary>
        /// Queue of drawing steps in call order; later steps draw over earlier ones, so the order
        /// must match the changes made to texelDatas.
        /// </summary>
        List<Operation> operations = new List<Operation>(20);

        /// <summary>
        /// Stores the shared content manager, device and renderer used by every terrain.
        /// </summary>
        public static void Initialize(ContentManager cm, GraphicsDevice dev, Renderer re)
        {
            cMan = cm;
            device = dev;
            renderer = re;
        }

        /// <summary>
        /// Setting the position moves the collision data only; Render reads position on each call
        /// to place terrainView and to offset blast and stamp operations.
        /// </summary>
        public Vector2 Position
        {
			get
			{
				return position;
			}
			set
			{
				position = value;

                // bbox is rebuilt only once a texture exists, so its size always matches the
                // image.
                if (texture != null)
                {
                    bbox = new BoundingBox(new Vector3(position, 0), new Vector3(position + new Vector2(texture.Width, texture.Height), 0));
                }

                // Uses the same grid layout as AddTerrain: with chunks of 256 by 256 and subdivs
                // 2, chunk 3 goes to (256, 256) plus position.
                for (int i = 0; i < m_terrainChuncks.Length; i++)
                {
                    m_terrainChuncks[i].Position = new Vector2(((float)(i % subdivs) * chunkWidth), ((float)(i / subdivs) * chunkHeight));
                    m_terrainChuncks[i].Position += position;
                }
			}
		}

        public BoundingBox BBox { get { return bbox; } }

        /// <summary>
        /// Axis-aligned rectangle of one chunk at z = 0; setting Position refreshes its box, so the
        /// box always follows the chunk.
        /// </summary>
        class TerrainChunk
        {
            float width, height;
            Vector2 pos;
            BoundingBox box;

            public TerrainChunk(Vector2 p, int w, int h)
            {
                width = w;
                height = h;
                Position = p;
            }

            public Vector2 Position
            {
                get
                {
                    return pos;
                }
                set
                {
                    pos = value;
                    UpdateBBox();
                }
            }

            public BoundingBox BoundingBox
            {
                get
                {
                    return box;
                }
            }

            void UpdateBBox()
            {
                box = new BoundingBox(new Vector3(pos, 0), new Vector3(pos.X + width, pos.Y + height, 0));
            }
        }

        /// <summary>
        /// One recorded drawing step. pos is in world space and Render subtracts the terrain
        /// position from it; size is in pixels; origin is a fraction of the texture, and (0.5, 0.5)
        /// means its center.
        /// </summary>
        class Operation
        {
            public enum Type { Clear, AddLand, BlastLand, Stamp, StampAdditive };
            
            public Texture2D tex;

            public Vector2 pos, size;

            public float rotation;
            public Type t = Type.AddLand;
            public Vector2 origin = new Vector2(0.5f, 0.5f);
        }

        /// <summary>
        /// Adds a rotated image's alpha to every terrain. One shared StampAdditive operation is
        /// queued on each terrain for display, and then each stamp texel is mapped into world space
        /// and added to the byte of the chunk under it.
        /// </summary>
        public static void StampTerrain(string terrainImage, Vector2 pos, float rotation, Vector2 origin)
        {
            Texture2D tex = TextureMgr.GetTexture(terrainImage);

            Terrain.Operation op = new Operation();
            op.t = Terrain.Operation.Type.StampAdditive;
            op.pos = pos;
            op.rotation = rotation;
            op.tex = tex;
            op.origin = origin;

            // The stamp is drawn at its native pixel size, which matches the texel-by-texel update
            // below.
            op.size = new Vector2(tex.Width , tex.Height );

            // The same Operation object is added to every terrain; Render offsets it by each
            // terrain's own position.
            for (int k = 0; k < terrains.Count; k++)
            {
                terrains[k].operations.Add(op);
            }

            Color[] colorData = new Color[tex.Width * tex.Height];
            tex.GetData<Color>(colorData);

            float s,c;
            s = (float)System.Math.Sin(rotation);
            c = (float)System.Math.Cos(rotation);

            for (int y = 0; y < tex.Height; y++)
            {
                for (int x = 0; x < tex.Width; x++)
                {
                    // Only alpha drives collision, so a texel's color does not matter here.
                    byte blackness = colorData[y * tex.Width + x].A;                  

                    Vector2 relPos = new Vector2(x, y);

                    // Moves the pivot to the origin point before rotating. With a 64 by 64 texture
                    // and origin (0.5, 0.5), texel (0, 0) becomes (-32, -32).
                    relPos -= origin * new Vector2(tex.Width, tex.Height); // account for origin

                    // rotate around origin
                    relPos = new Vector2(relPos.X * c - relPos.Y * s, relPos.X * s + relPos.Y * c);

                    relPos += origin * new Vector2(tex.Width, tex.Height); // account for origin

                    // Places the origin point of the stamp at pos. With pos (100, 100) and no
                    // rotation, texel (0, 0) lands at world (68, 68).
                    Vector2 texelInWorld = (pos - (origin * new Vector2(tex.Width, tex.Height))) + relPos;
                    

                    for (int k = 0; k < terrains.Count; k++)
                    {
                        Terrain ter = terrains[k];

                        // The cast truncates toward zero, so an offset between -chunkWidth and 0
                        // still gives column 0; the lc < 0 test below rejects those texels.
                        int subc = (int)(texelInWorld.X - ter.position.X) / ter.chunkWidth;
                        int subr = (int)(texelInWorld.Y - ter.position.Y) / ter.chunkHeight;

                        // Texels outside this terrain's grid are skipped, so each terrain only
                        // takes the part of the stamp it covers.
                        if (subc < ter.subdivs && subr < ter.subdivs && subc >= 0 && subr >= 0)
                        {
                            // within a sub terrain
                            int chunkIndex = subr * ter.subdivs + subc;

                            TerrainChunk tc = ter.m_terrainChuncks[chunkIndex];

                            int lr = (int)(texelInWorld.Y - tc.Position.Y);
                            int lc = (int)(texelInWorld.X - tc.Position.X);

                            // Pins indices that fall on the far edge to the last row or column of
                            // the chunk.
                            if (lr >= ter.chunkHeight) lr = ter.chunkHeight - 1;
                            if (lc >= ter.chunkWidth) lc = ter.chunkWidth - 1;
                            if (lr < 0 || lc < 0) continue;

                            int localIndex = lc + lr * ter.chunkWidth;

                            byte b = ter.texelDatas[chunkIndex][localIndex];

                            // The sum saturates: an existing 100 plus a stamp alpha of 200 gives
                            // 255, which makes the texel fully solid for PointHit and Normal.
                            ter.texelDatas[chunkIndex][localIndex] = (byte)MoreMath.Clamp((float)blackness + (float)b, 0, 255);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Builds and registers a terrain from an image, with its top-left corner at pos. The
        /// returned terrain shows nothing until the next Render replays its queued Clear and
        /// AddLand.
        /// </summary>
        public static Terrain AddTerrain(string terrainImage, Vector2 pos, int subdivisions)
        {
            // The argument is replaced, so each terrain built here is a single chunk covering the
            // whole image; the grid code below still uses the general layout.
            subdivisions = 1;

            Texture2D tex = TextureMgr.GetTexture(terrainImage);                       

            Terrain t = new Terrain();
            t.subdivs = subdivisions;
            t.position = pos;


            Color[] colorData = new Color[tex.Width * tex.Height];
            tex.GetData<Color>(colorData);

             // Integer division drops any remainder, so an image size that is not a multiple of
             // subdivs leaves its last pixels out of the collision data.
             t.chunkWidth = tex.Width / t.subdivs;
             t.chunkHeight = tex.Height / t.subdivs;

            int width = t.chunkWidth;
            int height = t.chunkHeight;

            // One byte array per chunk, in the same order as m_terrainChuncks.
            t.texelDatas = new byte[t.subdivs*t.subdivs][];

            Color[] tempData = new Color[width];
            for (int i = 0; i < t.texelDatas.Length; i++)
            {
                t.texelDatas[i] = new byte[width * height];

                // copy chunk from source image into terrain data
                int localIndex = 0;
                for (int row = 0; row < height; row++)
                {
                    // Start of this chunk's row in the full image: the band of chunk rows above
                    // it, plus the row inside the chunk, plus the chunk's column offset. With a
                    // 256-wide image, subdivs 2 and 128-pixel chunks, chunk 3, row 5 starts at
                    // 1*256*128 + 5*256 + 128.
                    int baseColorIndex = (i / t.subdivs) * tex.Width * height;
                    baseColorIndex += (row * tex.Width) + ((i % t.subdivs) * width);

                    Array.Copy(colorData, baseColorIndex, tempData, 0, width);

                    for (int m = 0; m < width; m++)
                    {
                        // Keeps only alpha, packed row-major with stride width.
                        t.texelDatas[i][localIndex++] = tempData[m].A;
                    }
                }
            }

            // Same size as the whole image, and drawn in terrain-local coordinates by Render.
            t.renderTarget = TSContentMgr.CreateRenderTarget(tex.Width, tex.Height, RenderTargetUsage.PreserveContents);

            // Clear must come first because the render target keeps its contents; the AddLand that
            // follows draws the image at the target's top-left.
            Terrain.Operation op = new Operation();
            op.t = Terrain.Operation.Type.Clear; // clear initial data
            t.operations.Add(op);
            op = new Operation();
            op.t = Terrain.Operation.Type.AddLand; // apply terrain image
            op.tex = tex;
            t.operations.Add(op);


            t.texture = tex;

            t.m_terrainChuncks = new TerrainChunk[t.texelDatas.Length];
            for (int i = 0; i < t.m_terrainChuncks.Length; i++)
            {
                // Chunk placement uses the same formula as the Position setter.
                Vector2 chunkPos = new Vector2(((float)(i % t.subdivs) * width), ((float)(i / t.subdivs) * height));
                chunkPos += pos;
                t.m_terrainChuncks[i] = new TerrainChunk(chunkPos, width, height);
            }


            AddTerrain(t);

            // The whole-image box that the static queries use to skip this terrain cheaply.
            t.bbox = new BoundingBox(new Vector3(pos, 0), new Vector3(pos + new Vector2(tex.Width, tex.Height), 0));

            return t;
        }

        /// <summary>
        /// Drops this terrain's collision data and unregisters it. Unlike DestroyTerrain, it leaves
        /// terrainView visible and the operation queue intact.
        /// </summary>
        public void Destroy()
        {
            // The -1 marker makes a second call a no-op.
            if (subdivs == -1) return;

            for (int i = 0; i < m_terrainChuncks.Length; i++)
            {
                m_terrainChuncks[i] = null;
            }

            for (int i = 0; i < texelDatas.Length; i++)
            {
                texelDatas[i] = null;
            }
            texelDatas = null;
            subdivs = -1;
            terrains.Remove(this);
        }

        /// <summary>
        /// Outlines every chunk box of every terrain in red.
        /// </summary>
        public static void DebugDisplay()
        {
            for (int j = 0; j < terrains.Count; j++)
            {
                for (int i = 0; i < terrains[j].m_terrainChuncks.Length; i++)
                {
                    DebugDraw.DrawBox(terrains[j].m_terrainChuncks[i].BoundingBox,  Color.Red);
                }
            }
        }

        /// <summary>
        /// Copies the shared tint onto each terrain view that Render has already created.
        /// </summary>
        public static void Update(float delta)
        {
            foreach (Terrain ter in terrains)
            {
                if (ter.terrainView != null)
                {
                    ter.terrainView.Color = color;
                }
            }
        }

        /// <summary>
        /// For each terrain, binds its render target, draws the operations queued since opStart,
        /// then points terrainView at the result.
        /// </summary>
        public static void Render(ViewContext c)
        {
            ViewContext.Active = c;

            for (int k = 0; k < terrains.Count; k++)
            {
                Terrain t = terrains[k];

                // Drawing goes into the terrain's own target, so operation positions are made
                // local by subtracting t.position.
                device.SetRenderTarget(t.renderTarget);
                renderer.transform = Matrix.Identity;
                renderer.Begin(BlendState.NonPremultiplied);

                // Operations below opStart are already in the preserved target; replaying them
                // would draw them twice.
                for (int i = t.opStart; i < t.operations.Count; i++)
                {
                    if (t.operations[i].t == Terrain.Operation.Type.Clear)
                    {
                        // Fully transparent, so cleared areas show nothing and later draws start
                        // from an empty target.
                        device.Clear(new Color(0, 0, 0, 0));
                    }

                    if (t.operations[i].t == Terrain.Operation.Type.AddLand)
                    {
                        // The full image is drawn with a zero origin, so it fills the target from
                        // its top-left corner.
                        Sprite addTerrain = new Sprite(t.operations[i].tex);
                        addTerrain.Z = .5f;
                        addTerrain.Origin = Vector2.Zero;
                        addTerrain.RenderMode = Culler.RenderMode.ScreenSpace;
                        addTerrain.Render(renderer);
                    }

                    if (t.operations[i].t == Terrain.Operation.Type.BlastLand)
                    {
                        Sprite blastTerrain = new Sprite(t.operations[i].tex);
                        blastTerrain.Color = new Color(255, 255, 255, 255);
                        blastTerrain.Z = 1;
                        blastTerrain.BlendMode = BlendMode.Hole;
                        // The blast's world point is turned into target-local coordinates; the
                        // Hole blend mode is what erases the drawn land there.
                        blastTerrain.Position = t.operations[i].pos - t.position;
                            blastTerrain.Size = t.operations[i].size;
                        blastTerrain.RenderMode = Culler.RenderMode.ScreenSpace;
                        blastTerrain.Render(renderer);
                    }

                    if (t.operations[i].t == Terrain.Operation.Type.Stamp || t.operations[i].t == Terrain.Operation.Type.StampAdditive)
                    {
                        Sprite blastTerrain = new Sprite(t.operations[i].tex);
                        blastTerrain.Color = new Color(255, 255, 255, 255);
                        blastTerrain.Z = 1;
                        // Plain stamps use the Stamp blend mode, while additive stamps blend over
                        // the land like StampTerrain's byte sums.
                        if (t.operations[i].t == Terrain.Operation.Type.Stamp)
                        {
                            blastTerrain.BlendMode = BlendMode.Stamp;
                        }
                        if (t.operations[i].t == Terrain.Operation.Type.StampAdditive)
                        {
                            blastTerrain.BlendMode = BlendMode.AlphaBlend;
                        }
                        blastTerrain.Origin = t.operations[i].origin;
                        blastTerrain.Rotation = t.operations[i].rotation;
                        blastTerrain.Position = t.operations[i].pos - t.position;
                        blastTerrain.Size = t.operations[i].size;
                        blastTerrain.RenderMode = Culler.RenderMode.ScreenSpace;
                        blastTerrain.Render(renderer);
                    }
                }

                // Marks everything queued so far as drawn, so the next call starts after it.
                t.opStart = t.operations.Count;


                // The batch must end before the target is used as a texture below.
                renderer.End();

                // The view is created once, shown, and given BaseZ; later calls only refresh its
                // texture and position.
                if (t.terrainView == null)
                {
                    t.terrainView = new Sprite();
                    t.terrainView.Z = Terrain.BaseZ;
                    t.terrainView.Show();
                }
                t.terrainView.Texture = t.renderTarget;
                t.terrainView.Origin = Vector2.Zero;
                t.terrainView.Position = t.position;                
            }

            // Restores the back buffer as the render target.
            device.SetRenderTarget(null);
        }

        /// <summary>
        /// Carves a circle of radius rad out of every terrain and returns the total count of texels
        /// that were nonzero before.
        /// </summary>
        public static int BlastLand(Vector2 p, float rad, float blackRad)
        {
            int touched = 0;
            // A radius of zero or less queues nothing and changes no data.
            if (rad <= 0) return 0;

            foreach (Terrain t in terrains)
            {
                touched += t.BlastLandInternal(p, rad, blackRad);
            }

            return touched;
        }

        // Returns the number of terrain pixels destroyed
        private int BlastLandInternal(Vector2 pos, float blastRadius, float blackRad)
        {
            // Square bounding the blast circle, used to find chunks that may overlap it.
            BoundingBox blastBox = new BoundingBox(new Vector3(pos, 0) - new Vector3(blastRadius, blastRadius, 0), new Vector3(pos, 0) + new Vector3(blastRadius, blastRadius, 0));

            // Two operations are queued on this terrain even when the blast misses it: a hole the
            // size of the blast, then a shot mark of radius blackRad drawn over the edge.
            Operation op = new Operation();
            op.t = Terrain.Operation.Type.BlastLand;
            op.size = new Vector2(blastRadius * 2);
            op.tex = TextureMgr.GetTexture("destroyStamp");
            op.pos = pos;
            op.rotation = (float)pos.X;
            operations.Add(op);

            op = new Operation();
            op.t = Terrain.Operation.Type.Stamp;
            op.size = new Vector2(blackRad * 2);
            op.tex = TextureMgr.GetTexture("shotmark");
            op.pos = pos;
            operations.Add(op);


            // Comparing squared distances avoids a square root for each texel.
            float rsq = blastRadius * blastRadius;

            int alteredPixels = 0;

            // Loop over affected sub terrains
            for (int i = 0; i < m_terrainChuncks.Length; i++)
            {
                // Any overlap between the chunk and the blast square counts; chunks fully outside
                // are skipped.
                if (m_terrainChuncks[i].BoundingBox.Contains(blastBox) != ContainmentType.Disjoint)
                {
                    // Blast bounds in chunk-local texels. b comes from Min.Y, so it is the lower
                    // row index and t the upper one, used as an exclusive end.
                    int l = (int)(blastBox.Min.X - m_terrainChuncks[i].Position.X);
                    int r = (int)(blastBox.Max.X - m_terrainChuncks[i].Position.X);

                    int t = (int)(blastBox.Max.Y - m_terrainChuncks[i].Position.Y);
                    int b = (int)(blastBox.Min.Y - m_terrainChuncks[i].Position.Y);

                    // Clamping to [0, size] keeps the loops inside the chunk. For a chunk at (0,
                    // 0) and a blast at (10, 20) with radius 16, the box (-6, 4)-(26, 36) gives
                    // columns 0 to 25 and rows 4 to 35.
                    b = MoreMath.Clamp(b, 0, chunkHeight);
                    l = MoreMath.Clamp(l, 0, chunkWidth);

                    t = MoreMath.Clamp(t, 0, chunkHeight);
                    r = MoreMath.Clamp(r, 0, chunkWidth);

                    // An empty range after clamping means no texels of this chunk are in reach.
                    if (b != t && l != r)
                    {
                        byte[] tData = texelDatas[i];

                        // Loop over texture data in terrain that overlaps the blast
                        for (int row = b; row < t; row++)
                        {
                            int currY = (int)(m_terrainChuncks[i].Position.Y + row);

                            for (int col = l; col < r; col++)
                            {
                                int currX = (int)(m_terrainChuncks[i].Position.X + col);
                                float distsq;

                                // Each texel is tested by its integer corner in world space, so
                                // the carved shape is a circle of whole texels.
                                distsq = Vector2.DistanceSquared(new Vector2(currX, currY), pos);

                                int localIndex = row * chunkWidth + col;

                                if (distsq <= rsq)
                                {
                                    // Only texels that were not already empty are counted, so a
                                    // repeated blast at the same spot returns 0.
                                    if (tData[localIndex] != 0)
                                    {
                                        alteredPixels++;
                                    }
                                    tData[localIndex] = 0; // destroy texel
                                }
                            }
                        }
                    }
                }
            }

            return alteredPixels;
        }

        /// <summary>
        /// True only when the texel under p is fully solid (255). Points outside the grid or chunk
        /// return false.
        /// </summary>
        private bool PointHitInternal(Vector2 p)
        {
            // Truncation toward zero maps small negative offsets to row or column 0; the lr < 0 or
            // lc < 0 test below catches them.
            int subc = (int)(p.X -  position.X) / chunkWidth;
            int subr = (int)(p.Y - position.Y) / chunkHeight;

            if (subc >= subdivs || subr >= subdivs) return false;
            if (subc < 0 || subr < 0) return false;

            TerrainChunk tc = m_terrainChuncks[subr * subdivs + subc];

            int lr = (int)(p.Y - tc.Position.Y);
            int lc = (int)(p.X - tc.Position.X);

            // Pins indices on the far edge to the last row or column of the chunk.
            if (lr >= chunkHeight) lr = chunkHeight - 1;
            if (lc >= chunkWidth) lc = chunkWidth - 1;
            if (lr < 0 || lc < 0) return false;

            int localIndex = lc + lr * chunkWidth;

            // Bytes only go up to 255, so this tests for exactly 255: stamped or partly
            // transparent texels below that are not solid for point tests.
            if (texelDatas[subr * subdivs + subc][localIndex] >= 255)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Samples the segment at fractions of its length and refines on hits. Each find pass walks
        /// from 0 to 1 with a step that halves every pass: 0, 0.5, 1, then 0, 0.25, and so on. A
        /// solid sample uses up one accurate pass and steps back toward the start with half the
        /// step. The hit is returned when accuratePasses runs out, or when stepping back passes the
        /// start.
        /// </summary>
        private bool LineHit(Vector2 lineStart, Vector2 lineEnd, out Vector2 hitPos, int findPasses, int accuratePasses, bool invert)
        {
            hitPos = new Vector2(0, 0);

            int chunkWidth = this.chunkWidth;
            int chunkHeight = this.chunkHeight;

            Vector2 testVec = lineStart;

            // An ever-diminishing area used to hone in on exact collision point
            float lerpVal = 0;
            // The step is always a power-of-two fraction, so lerpVal lands exactly on 1.0 and the
            // test for the end of the segment is reliable.
            float lerpAmt = .5f;
            // Each miss moves forward, each pass halves the step, and each hit uses up an accurate
            // pass, so the loop ends when either count runs out.
            while (findPasses > 0)
            {
                TerrainChunk tc = null;

                int subc = (int)(testVec.X - position.X) / chunkWidth;
                int subr = (int)(testVec.Y - position.Y) / chunkHeight;

                int index = subr * subdivs + subc;

                // An out-of-grid column can still make an in-range index; the local bounds test
                // below is what rejects such samples.
                if (index >= 0 && index < m_terrainChuncks.Length)
                {
                    tc = m_terrainChuncks[index];
                }

                if (tc != null)
                {
                    int lr = (int)(testVec.Y - tc.Position.Y);
                    int lc = (int)(testVec.X - tc.Position.X);

                    // Samples outside the chunk count as empty and fall through to the stepping
                    // code.
                    if (lr >= 0 && lc >= 0 && lr < chunkHeight && lc < chunkWidth)
                    {
                        int localIndex = lc + lr * chunkWidth;

                        // Line casts treat bytes above 200 as solid; inverted casts look for the
                        // first byte of 200 or less.
                        bool val = texelDatas[index][localIndex] > 200;

                        if (invert)
                        {
                            val = texelDatas[index][localIndex] <= 200;
                        }

                        if (val)
                        {
                            // Each solid sample spends one accurate pass, so larger counts refine
                            // the hit point further.
                            accuratePasses--;

                            if (accuratePasses <= 0)
                            {
                                hitPos = testVec;

                                return true;
                            }
                            else
                            {
                                // Back up and try again with a smaller area
                                if (findPasses > 1)
                                {
                                    // With passes left, it backs up by five steps, clamped to the
                                    // start, so thin walls crossed between coarse samples are
                                    // found again with a finer step.
                                    lerpVal -= lerpAmt * 5;

                                    if (lerpVal < 0)
                                        lerpVal = 0;
                                }
                                else
                                {
                                    lerpVal -= lerpAmt;
                                }

                                // Only possible on the last find pass. With findPasses 1, a solid
                                // sample at lerpVal 0 gives -0.5 and returns lineStart as the hit.
                                if (lerpVal < 0)
                                {
                                    hitPos = testVec;

                                    return true;
                                }

                                // The finer step makes the following forward walk move toward the
                                // first solid point.
                                lerpAmt *= .5f;

                                // test new position
                                testVec = Vector2.Lerp(lineStart, lineEnd, lerpVal);

                                continue;
                            }
                        }
                    }
                }

                // Lin length isn't infinite -- seek end point
                if (lerpVal >= 1)
                {
                    // Start the next pass from the start of the segment with twice as many
                    // samples.
                    lerpVal = 0;
                    lerpAmt *= .5f;

                    findPasses--;
                }
                else
                {
                    // Moves one step forward along the segment.
                    lerpVal += lerpAmt;
                }


                // Lerp fraction 0 is lineStart and 1 is lineEnd.
                testVec = Vector2.Lerp(lineStart, lineEnd, lerpVal);
            }

            // No solid sample was found within findPasses passes.
            return false;
        }

        /// <summary>
        /// Estimates a surface direction at outPos: it sums the offsets from outPos to each fully
        /// solid texel within p texels and returns the negated unit vector, which points away from
        /// the solid mass. With no solid texels nearby it returns the zero vector.
        /// </summary>
        public static Vector2 Normal(Vector2 outPos, int p)
        {
            Vector2 normal = new Vector2(0, 0);

            // A radius below 1 would scan no texels.
            if (p < 1) p = 1;

            BoundingBox testBox = new BoundingBox(new Vector3(outPos - new Vector2(p, p), 0), new Vector3(outPos + new Vector2(p, p), 0));

            foreach (Terrain t in terrains)
            {
                // Only terrains whose box touches the test square are scanned; inside them every
                // chunk is tried, and the clamps below empty the ranges of chunks out of reach.
                if (t.bbox.Contains(testBox) != ContainmentType.Disjoint)
                {
                    for (int i = 0; i < t.m_terrainChuncks.Length; i++)
                    {
                        int chunkWidth = t.chunkWidth;

                        // outPos in this chunk's local row and column.
                        int r = (int)(outPos.Y - t.m_terrainChuncks[i].Position.Y);
                        int c = (int)(outPos.X - t.m_terrainChuncks[i].Position.X);

                        // Ranges run from c - p up to but not including c + p; with p = 2 and c =
                        // 10 that is columns 8 to 11.
                        int l = MoreMath.Clamp(c - p, 0, chunkWidth);
                        int ri = MoreMath.Clamp(c + p, 0, chunkWidth);

                        int top = MoreMath.Clamp(r - p, 0, t.chunkHeight);
                        int b = MoreMath.Clamp(r + p, 0, t.chunkHeight);

                        if (l != ri && top != b)
                        {

                            byte[] tdata = t.texelDatas[i];

                            for (int row = top; row < b; row++)
                            {
                                int rowIndex = row * chunkWidth;

                                for (int col = l; col < ri; col++)
                                {
                                    int localIndex = rowIndex + col;
                                    // Only fully solid texels count, the same rule as
                                    // PointHitInternal.
                                    if (tdata[localIndex] >= 255)
                                    {
                                        int relX = col - c;
                                        int relY = row - r;

                                        // Solid texels below and to the right pull the sum toward
                                        // positive X and Y, so the negated result points up and to
                                        // the left.
                                        normal += new Vector2(relX, relY);
                                    }
                                }
                            }

                        }
                    }
                }
            }

            float len = normal.Length();

            // Skips normalizing a near-zero sum, which avoids dividing by zero.
            if (len > .0001f)
                normal *= (1.0f / len);

            return -normal;
        }

        // Cast against all terrains avaliable
        // Use this -- both the others are just helper functions
        // Accurate version -- more accurate collision
        public static bool LinearCastAccurate(Vector2 start, Vector2 end, out Vector2 pos)
        {
            // Six find passes and ten accurate passes over all terrains.
            return LinearCast(start, end, out pos, null, 6, 10, false);
        }

        /// <summary>
        /// One find pass (samples at 0, 0.5 and 1) and six accurate passes; fast, but it can miss a
        /// thin wall between samples.
        /// </summary>
        public static bool LinearCast(Vector2 start, Vector2 end, out Vector2 pos)
        {
            return LinearCast(start, end, out pos, null, 1, 6, false);
        }

        // Inverted -- lines that pass through empty space return a collision, not lines that hit terrain pixels
        public static bool LinearCastInvertedAccurate(Vector2 start, Vector2 end, out Vector2 pos)
        {
            return LinearCast(start, end, out pos, null, 6, 10, true);
        }

        /// <summary>
        /// Inverted cast with the cheaper settings, stopping at the first sample of 200 or less.
        /// </summary>
        public static bool LinearCastInverted(Vector2 start, Vector2 end, out Vector2 pos)
        {
            return LinearCast(start, end, out pos, null, 1, 6, true);
        }

        // Ignores a given terrain
        // Finds collisions on everything but the excluded terrain
        // findPasses -- more passes will uncover steep angles that wouldn't be intersected elsewhere
        // accuratePasses -- More accurate collisions for thin walled terrain
        public static bool LinearCast(Vector2 start, Vector2 end, out Vector2 pos, Terrain ignore, int findPasses, int accuratePasses, bool invert)
        {
            // Casts against every registered terrain except ignore and keeps the hit nearest
            // start, measured by squared distance. pos is Vector2.Zero when nothing is hit.
            Vector2 outPos;
            Vector2 min = start;
            Vector2 max = start;

            if (min.X > end.X) min.X = end.X;
            if (min.Y > end.Y) min.Y = end.Y;
            if (max.X < end.X) max.X = end.X;
            if (max.Y < end.Y) max.Y = end.Y;

            // Bounds of the segment, used to skip terrains whose box it cannot touch.
            BoundingBox bbox = new BoundingBox(new Vector3(min, 0), new Vector3(max, 0));
            bool ret = false;
            pos = Vector2.Zero;
            float closest = float.MaxValue;
            foreach (Terrain t in terrains)
            {
                if (t == ignore)
                {
                    continue;
                }

                ContainmentType result = ContainmentType.Disjoint;
                // Any overlap counts; only disjoint terrains are skipped.
                t.bbox.Contains(ref bbox, out result);
                if (result == ContainmentType.Disjoint)
                {
                    continue;
                }

                if (t.LineHit(start, end, out outPos, findPasses, accuratePasses, invert))
                {
                    // Squared distance is enough for choosing the nearest hit.
                    float dist = Vector2.DistanceSquared(start, outPos);
                    if (dist < closest)
                    {
                        closest = dist;
                        pos = outPos;
                    }
                    ret = true;
                }
            }

            return ret;
        }

        /// <summary>
        /// Drops the collision data of every terrain, hides their views and empties the registry.
        /// </summary>
        public static void RemoveAll()
        {
            foreach (Terrain t in terrains)
            {
                for (int i = 0; i < t.m_terrainChuncks.Length; i++)
                {
                    t.m_terrainChuncks[i] = null;
                }
                t.m_terrainChuncks = null;
                t.texelDatas = null;
                if (t.terrainView != null)
                {
                    t.terrainView.Hide();
                }
            }
            terrains.Clear();
        }

        /// <summary>
        /// Union of the boxes of all registered terrains.
        /// </summary>
        public static BoundingBox BoundingBox
        {
            get 
            {
                // Needs at least one registered terrain; with an empty registry, reading index 0
                // throws.
                BoundingBox box = terrains[0].bbox;

                for (int i = 1; i < terrains.Count; i++)
                {
                    box = MoreMath.Add(box, terrains[i].bbox);
                }

                return box;
            }
        }

        /// <summary>
        /// Scans a 2r by 2r grid of points from the box's corner in 1-unit steps. Of the fully
        /// solid points within radius of pos, it keeps the nearest one, then derives the normal and
        /// penetration depth from it.
        /// </summary>
        public static bool PointCollide(Vector2 pos, float radius, out Vector2 normal, out float penetrationDepth)
        {
            normal = Vector2.Zero;
            penetrationDepth = 0;

            // Square around the circle, used both to skip terrains and as the start of the scan.
            BoundingBox testBox = new BoundingBox(new Vector3(pos, 0) - new Vector3(radius, radius, 0), new Vector3(pos, 0) + new Vector3(radius, radius, 0));

            bool hit = false;
            Vector2 closestPoint = Vector2.Zero;
            float closestPointDist = float.MaxValue;
            foreach (Terrain p in terrains)
            {
                if (p.bbox.Contains(testBox) == ContainmentType.Disjoint) continue;

                Vector2 step = new Vector2(testBox.Min.X, testBox.Min.Y);

                float rsq = radius * radius;

                // The loop bounds are compared as floats, so a radius of 2.5 gives 5 steps per
                // axis.
                for (int i = 0; i < radius * 2; i++)
                {
                    step.Y = testBox.Min.Y;
                    for (int j = 0; j < radius * 2; j++)
                    {
                        // A point counts only if it lies inside the circle and on a texel of
                        // exactly 255.
                        if (Vector2.DistanceSquared(step, pos) <= rsq && p.PointHitInternal(step))
                        {
                            hit = true;
                            float currDistSq = Vector2.DistanceSquared(step, pos);
                            if (currDistSq < closestPointDist)
                            {
                                closestPointDist = currDistSq;
                                closestPoint = step;
                            }
                        }

                        step.Y += 1;
                    }
                    step.X += 1;
                }
            }

            if(hit)
            {

                DebugDraw.DrawLine(closestPoint, pos, Color.Red);
                // The normal is sampled around the contact point with a window as wide as the
                // radius.
                normal = Terrain.Normal(closestPoint, (int)radius);
                // Depth is how far the nearest solid point sits inside the circle: a radius of 5
                // and a contact 3 units away give 2.
                penetrationDepth = radius - Vector2.Distance(closestPoint, pos);
            }

            return hit;
        }

        // terrain generated collision test, may wany to use this local to do advanced collision resolution using terrain
        public static bool PointCollide(Vector2 pos, float radius)
        {
            // Boolean form of the scan above: it returns on the first solid point inside the
            // circle. It has no box check, because PointHitInternal already returns false outside
            // each terrain.
            BoundingBox testBox = new BoundingBox(new Vector3(pos, 0) - new Vector3(radius, radius, 0), new Vector3(pos, 0) + new Vector3(radius, radius, 0));

            foreach (Terrain p in terrains)
            {
                float rsq = radius * radius;
                Vector2 step = new Vector2(testBox.Min.X, testBox.Min.Y);

                for (int i = 0; i < radius * 2; i++)
                {
                    step.Y = testBox.Min.Y;
                    for (int j = 0; j < radius * 2; j++)
                    {
                        float distsq;

                        distsq = Vector2.DistanceSquared(step, pos);

                        bool withinDist = false;

                        if (distsq <= rsq)
                            withinDist = true;

                        if (withinDist && p.PointHitInternal(step))
                        {
                            return true;
                        }

                        step.Y += 1;
                    }
                    step.X += 1;
                }
            }

            return false;
        }

        /// <summary>
        /// True if the point lies on a fully solid texel of any terrain.
        /// </summary>
        public static bool PointHit(Vector2 start)
        {
            foreach (Terrain p in terrains)
            {
                if (p.PointHitInternal(start))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes a terrain completely: it nulls its chunks and bytes, hides its view, empties its
        /// operation queue and unregisters it. A null argument does nothing.
        /// </summary>
        public static void DestroyTerrain(Terrain terrain)
        {
            if (terrain == null) return;

            Terrain t = terrain;

            for (int i = 0; i < t.m_terrainChuncks.Length; i++)
            {
                t.m_terrainChuncks[i] = null;
            }

            if (terrain.terrainView != null)
            {
                t.terrainView.Hide();
            }
            t.m_terrainChuncks = null;
            t.operations.Clear();
            t.texelDatas = null;
            
            terrains.Remove(terrain);
        }

        /// <summary>
        /// Registers a terrain once; adding it again has no effect.
        /// </summary>
        public static void AddTerrain(Terrain t)
        {
            if (!terrains.Contains(t))
            {
                terrains.Add(t);
            }
        }

        /// <summary>
        /// Fraction of the box area whose texels are 200 or more, summed over all terrains.
        /// Overlapping terrains are each counted, so the result can exceed 1. For example, 25
        /// covered texels in a 10 by 10 box give 0.25.
        /// </summary>
        static public float GetCoverage(BoundingBox box)
        {
            int alteredPixels = 0;
            // The area is truncated to an int. A box with no area gives 0, and the float division
            // then yields NaN or infinity instead of throwing.
            int totalPixels = (int)((box.Max.X - box.Min.X) * (box.Max.Y - box.Min.Y));

            // Loop over affected sub terrains
            for (int i = 0; i < terrains.Count; i++)
            {
                int covered = 0;
                int total = 0;
                terrains[i].GetCoverage(box, out covered, out total);

                alteredPixels += covered;
            }

            return (float)((float)alteredPixels / (float)totalPixels);
        }


        /// <summary>
        /// Counts texels inside the box that reach the coverage threshold, chunk by chunk, using
        /// the same clamped local bounds as BlastLandInternal.
        /// </summary>
        private void GetCoverage(BoundingBox box, out int covered, out int total)
        {
            covered = 0;
            total = 0;
            for (int i = 0; i < m_terrainChuncks.Length; i++)
            {
                int l = (int)(box.Min.X - m_terrainChuncks[i].Position.X);
                int r = (int)(box.Max.X - m_terrainChuncks[i].Position.X);

                int t = (int)(box.Max.Y - m_terrainChuncks[i].Position.Y);
                int b = (int)(box.Min.Y - m_terrainChuncks[i].Position.Y);

                b = MoreMath.Clamp(b, 0, chunkHeight);
                l = MoreMath.Clamp(l, 0, chunkWidth);

                t = MoreMath.Clamp(t, 0, chunkHeight);
                r = MoreMath.Clamp(r, 0, chunkWidth);

                if (b != t && l != r)
                {
                    byte[] tData = texelDatas[i];

                    // Loop over texture data in terrain that overlaps the box
                    for (int row = b; row < t; row++)
                    {
                        for (int col = l; col < r; col++)
                        {                            

                            int localIndex = row * chunkWidth + col;

                            // Coverage uses 200 or more, a lower bar than the 255 used by point
                            // tests.
                            if (tData[localIndex] >= 200)
                            {
                                covered++;
                            }
                            total++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tint shared by all terrains; Update copies it onto the terrain views.
        /// </summary>
        public static Color Color
        {
            get
            {
                return Terrain.color;
            }

            set
            {
                Terrain.color = value;
            }
        }

        /// <summary>
        /// With opStart at 0, the next Render replays every queued operation from the start,
        /// beginning with the initial Clear, which rebuilds each target from its full history.
        /// </summary>
        public static void RefreshRenderTargets()
        {
            for (int k = 0; k < terrains.Count; k++)
            {
                Terrain t = terrains[k];

                t.opStart = 0;
            }
        }
    }
}
