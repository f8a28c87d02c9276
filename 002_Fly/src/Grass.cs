/*
 * Keeps a fixed pool of 300 grass pieces, each a front sprite plus a back sprite, and lays them on
 * terrain surfaces. A placement pass is StartPlace, then any number of Place calls over boxes,
 * then EndPlace to hide unused pieces. grassIndex counts the live pieces, and Blast and Update
 * touch only those. Blast tips grass away from an explosion and kills the nearest pieces, spawning
 * debris. Update eases pieces upright, fades dead ones, copies each front sprite onto its back,
 * and bends grass away from commanders and units.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    public static class Grass
    {
        /// <summary>
        /// GrassPiece is a struct, so fields are always changed through grasses[i] on the array
        /// element itself, never through a local copy.
        /// </summary>
        static GrassPiece[] grasses = new GrassPiece[300];
        /// <summary>
        /// Number of pieces placed in the current pass, which is also the next free slot.
        /// </summary>
        static int grassIndex = 0;

        public static void Init()
        {
            for (int i = 0; i < grasses.Length; ++i)
            {
                grasses[i].spr = new Sprite("Scenery/Meadow/grass01");
                grasses[i].back = new Sprite("Scenery/Meadow/grass01_back");

                // Neighbouring pieces alternate between two tiny Z offsets, and the back sprite
                // sits at BaseZ behind both.
                if (i % 2 == 0)
                {
                    grasses[i].spr.Z = Terrain.BaseZ + 0.00001f;
                }
                else
                {
                    grasses[i].spr.Z = Terrain.BaseZ + 0.00002f;
                }
                grasses[i].back.Z = Terrain.BaseZ;
                grasses[i].dead = false;
            }
        }

        /// <summary>
        /// Only the front sprites are retextured; the back sprites keep their own texture.
        /// </summary>
        public static void SetTexture(string tex)
        {
            for (int i = 0; i < grasses.Length; ++i)
            {
                grasses[i].spr.SetTexture(tex);
            }
        }

        public static void StartPlace()
        {
            grassIndex = 0;
        }

        /// <summary>
        /// Scans the box as a grid, with rows 75 apart and columns 7 apart, casting down 75 units
        /// from each point that is not inside terrain. A 140 × 150 box gives 2 rows × 20 columns,
        /// or 40 casts. A hit inside any structure's bounding box is skipped, and placing stops
        /// once all 300 pieces are used.
        /// </summary>
        public static void Place(BoundingBox box)
        {
            if (grassIndex >= grasses.Length)
            {
                return;
            }

            float spacing = 75;
            float spacingX = 7;

            float width = box.Max.X - box.Min.X;
            float height = box.Max.Y - box.Min.Y;

            List<GameObj> structures = GOUpdater.GetAllObjsByType(CannonObjType.Structure);

            Vector2 pos = Vector2.Zero;
            for (int i = 0; i < height / spacing; ++i)
            {
                for (int j = 0; j < width / spacingX; ++j)
                {
                    Vector2 cast1 = new Vector2(box.Min.X + j * spacingX, box.Min.Y + i * spacing);
                    Vector2 cast2 = cast1 + new Vector2(0, spacing);

                    if (!Terrain.PointHit(cast1) && Terrain.LinearCastAccurate(cast1, cast2, out pos))
                    {
                        bool hasStructure = false;
                        for (int k = 0; k < structures.Count; ++k)
                        {
                            if (structures[k].Renderable.BoundingBox.Contains(new Vector3(pos, 0)) != ContainmentType.Disjoint)
                            {
                                hasStructure = true;
                                break;
                            }
                        }

                        if (!hasStructure)
                        {
                            // Each piece gets a random horizontal flip.
                            if (Game1.Rand.Next() % 2 == 0)
                            {
                                grasses[grassIndex].spr.SpriteEffects = SpriteEffects.FlipHorizontally;
                            }
                            else
                            {
                                grasses[grassIndex].spr.SpriteEffects = SpriteEffects.None;
                            }

                            grasses[grassIndex].spr.Size = Vector2.Zero;

                            grasses[grassIndex].dead = false;
                            grasses[grassIndex].spr.Position = pos;
                            grasses[grassIndex].spr.Show();

                            ++grassIndex;
                            if (grassIndex >= grasses.Length)
                            {
                                return;
                            }
                        }
                    }
                }
            }
        }

        public static void EndPlace()
        {
            for (int i = grassIndex; i < grasses.Length; ++i)
            {
                grasses[i].spr.Hide();
            }
        }

        /// <summary>
        /// Pieces within 1.75 × radius are tipped 1 radian away from the blast (70 units for a
        /// radius of 40). Pieces within the radius are marked dead, and debris is spawned only the
        /// first time and only if the sprite would render.
        /// </summary>
        public static void Blast(Vector2 p, float radius)
        {
            float blastSpread = radius * 1.75f;

            for (int i = 0; i < grassIndex; ++i)
            {
                float distSqr = Vector2.DistanceSquared(p, grasses[i].spr.Position);
                if (distSqr < blastSpread * blastSpread)
                {
                    if (grasses[i].spr.Position.X > p.X)
                    {
                        grasses[i].spr.Rotation += 1.0f;
                    }
                    else
                    {
                        grasses[i].spr.Rotation += -1.0f;
                    }

                    if (distSqr < radius * radius)
                    {
                        if (!grasses[i].dead && grasses[i].spr.ShouldRender())
                        {
                            DebrisManager.AddDebris(grasses[i].spr.Center,
                                new Vector2(Game1.RandMinMax(-100, 100), Game1.RandMinMax(-150, -100)),
                                grasses[i].spr.Size,
                                grasses[i].spr.Color,
                                Terrain.BaseZ - 0.001f,
                                grasses[i].spr.TextureName);
                        }
                        grasses[i].dead = true;
                    }
                }
            }
        }

        public static void Update(float delta)
        {
            List<GameObj> commanders =
                GOUpdater.GetAllObjsByType(CannonObjType.Commander);

            for (int i = 0; i < grassIndex; ++i)
            {
                // Live pieces fade back to white quickly. Dead pieces shrink toward zero and fade
                // to transparent black, and they stay dead until the next Place.
                if (!grasses[i].dead)
                {
                    grasses[i].spr.Scale = Vector2.One;
                    grasses[i].spr.Color = Color.Lerp(grasses[i].spr.Color, Color.White, delta * 25.0f);
                }
                else
                {
                    grasses[i].spr.Scale = Vector2.Lerp(grasses[i].spr.Scale, Vector2.Zero, delta);
                    grasses[i].spr.Color = Color.Lerp(grasses[i].spr.Color, new Color(0, 0, 0, 0), delta * 5.0f);
                }

                // The pivot is set near the base, and rotation eases back toward 0 at a rate of
                // delta * 2.
                grasses[i].spr.Origin = new Vector2(0.5f, 0.75f);
                grasses[i].spr.Rotation = MoreMath.Lerp(grasses[i].spr.Rotation, 0, delta * 2.0f);

                // The back sprite copies the front sprite's transform, colour and visibility every
                // frame.
                grasses[i].back.Position = grasses[i].spr.Position;
                grasses[i].back.Rotation = grasses[i].spr.Rotation;
                grasses[i].back.Size = grasses[i].spr.Size;
                grasses[i].back.Origin = grasses[i].spr.Origin;
                grasses[i].back.Color = grasses[i].spr.Color;

                grasses[i].back.Visible = grasses[i].spr.Visible;
            }

            for (int i = 0; i < commanders.Count; ++i)
            {
                // Each commander's box is scaled 3.5×, and overlapping grass bends away from the
                // commander's side by speed over half the distance, with ±10% jitter. For example,
                // velocity 200 at 60 fps gives a moveSpeed of about 1.67, which at 50 units away
                // is about 0.067 rad per frame.
                BoundingBox scaledBox = MoreMath.Scale((commanders[i] as AirCommander).Renderable.BoundingBox, new Vector3(3.5f));
                float moveSpeed = delta * (commanders[i] as AirCommander).velocity.Length() / 2;

                DebugDraw.DrawBox(scaledBox, Color.Red);

                for (int j = 0; j < grassIndex; ++j)
                {
                    float offset = Game1.RandMinMax(0.9f, 1.1f);

                    if (scaledBox.Contains(grasses[j].spr.BoundingBox) != ContainmentType.Disjoint)
                    {
                        // Cap magnitude
                        float distance = Vector2.Distance(commanders[i].Position, grasses[j].spr.Position) * 0.5f;

                        if (commanders[i].Position.X > grasses[j].spr.Position.X)
                        {
                            grasses[j].spr.Rotation -= (moveSpeed / distance) * offset;
                        }
                        else
                        {
                            grasses[j].spr.Rotation += (moveSpeed / distance) * offset;
                        }
                    }

                    // Rotation is clamped to ±0.45π, but only inside the commander loop, so with
                    // no commanders there is no clamp.
                    grasses[j].spr.Rotation = MoreMath.Clamp(grasses[j].spr.Rotation, -MoreMath.PI * 0.45f, MoreMath.PI * 0.45f);
                }
            }

            List<GameObj> units = GOUpdater.GetAllObjsByType(CannonObjType.Unit);

            for (int i = 0; i < units.Count; ++i)
            {
                // Units use a box scaled 2.5× and a push of speed × 20, with no jitter and no
                // clamp in this loop.
                BoundingBox scaledBox = MoreMath.Scale(units[i].BBox, new Vector3(2.5f));
                float moveSpeed = delta * (units[i] as Unit).speed * 20;

                for (int j = 0; j < grassIndex; ++j)
                {
                    if (scaledBox.Contains(grasses[j].spr.BoundingBox) != ContainmentType.Disjoint)
                    {
                        // Cap magnitude
                        float distance = Vector2.Distance(units[i].Position, grasses[j].spr.Position) * 0.5f;

                        if (units[i].Position.X > grasses[j].spr.Position.X)
                        {
                            grasses[j].spr.Rotation -= moveSpeed / distance;
                        }
                        else
                        {
                            grasses[j].spr.Rotation += moveSpeed / distance;
                        }
                    }
                }
            }
        }

        public static void Clear()
        {
            // Checking the first sprite skips hiding when Init has not created the sprites yet.
            if (grasses[0].spr != null)
            {
                for (int i = 0; i < grasses.Length; ++i)
                {
                    grasses[i].spr.Hide();
                    grasses[i].back.Hide();
                }
            }
        }

        struct GrassPiece
        {
            public Sprite spr;
            public Sprite back;
            public bool dead;
        }
    }
}
