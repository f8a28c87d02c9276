/*
 * A balloon that accelerates right for owner 0 and left otherwise, carrying level + 1 bombs
 * beneath it. It releases one bomb over each enemy structure it passes, and never drops twice on
 * the same structure. It gains negative Y speed once it has no bombs left or terrain lies within
 * reach below, and it is removed after thirty seconds of life or when an opposing shot hits it.
 * The bombs are registered with the object updater in the constructor, and this object repositions
 * them each frame until they are released or deleted.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Fly
{
    internal class Bomber : GameObj
    {
        public float maxSpeed = 500;
        public float accel;
        Vector2 velocity;

        int owner;
        float life = 30;
        int level;
        BombShot[] bombs;
        GameObj[] targets;
        public Bomber(int o, int l)
        {
            level = l;
            owner = o;
            accel = 25;
            if (owner == 0)
            {
                renderable = new Sprite("Buildings/Bomber/balloon_red");
            }
            else
            {
                renderable = new Sprite("Buildings/Bomber/balloon_blue");
                accel *= -1;
            }
            renderable.Show();
            BBox = renderable.BoundingBox;
            // There is one bomb per level plus one. targets has the same length so each released
            // bomb can record the structure it was dropped on.
            bombs = new BombShot[level + 1];
            for (int i = 0; i < bombs.Length; i++)
            {
                bombs[i] = new BombShot();
                bombs[i].shotLevel = level;
                bombs[i].ownerStructure = this;
                bombs[i].Owner = owner;
                GOUpdater.Add(bombs[i]);
            }
            targets = new GameObj[bombs.Length];
            // This overwrites maxSpeed, so a constructed bomber ends up with 150 rather than the
            // field's initial 500.
            maxSpeed = 150;
        }

        public override void Update(float delta)
        {
            life -= delta;
            if (life < 0)
            {
                Delete = true;
            }
            DebugDraw.DrawBox(BBox, Color.Red);

            // Acceleration is horizontal only. The clamp caps the length of the whole velocity, so
            // vertical speed also eats into the horizontal limit.
            velocity.X += accel * delta;
            if (velocity.Length() > maxSpeed)
            {
                velocity.Normalize();
                velocity *= maxSpeed;
            }

            // Null slots mark bombs already released or deleted, and spawnedBombs counts them.
            // Held bombs hang in a row under the balloon, with slot i offset by (i - 1) thirds of
            // a bomb width: with three bombs they sit at -1/3, 0 and +1/3 widths.
            int spawnedBombs = 0;
            for (int i = 0; i < bombs.Length; i++)
            {
                if (bombs[i] != null)
                {
                    bombs[i].Position = Renderable.Center + new Vector2((i - 1) * bombs[i].Renderable.Size.X * .33f, renderable.Size.Y);
                    if (bombs[i].Delete == true)
                    {
                        bombs[i] = null;
                    }
                }
                else
                {
                    spawnedBombs++;
                }
            }

            // When every bomb is gone, or terrain is hit within 300 + 50·level below (400 at level
            // 2), the bomber keeps gaining negative Y speed. Otherwise its vertical speed is
            // zeroed so it holds height.
            Vector2 castPoint;
            if (spawnedBombs >= bombs.Length)
            {
                velocity.Y += -150 * delta;
            }
            else if (Terrain.LinearCast(Position, Position + new Vector2(0, 300 + (level * 50)), out castPoint))
            {
                velocity.Y += -150 * delta;
            }
            else
            {
                velocity.Y = 0;
            }


            Vector2 p = Position;
            p += velocity * delta;
            // A small sine bob driven by remaining life, added straight to the position rather
            // than to the velocity.
            p.Y += (float)Math.Sin(life * 10) * .5f;
            Position = p;



            if (spawnedBombs < bombs.Length)
            {
                // Picks the first enemy structure whose X lies strictly inside the bomber's box.
                Structure target = null;
                List<GameObj> list;
                list = GOUpdater.GetAllObjsByType(CannonObjType.Structure);
                for (int i = 0; i < list.Count; i++)
                {
                    Structure s = list[i] as Structure;
                    if (s.PlayerID != owner)
                    {
                        if (s.Position.X > BBox.Min.X && s.Position.X < BBox.Max.X)
                        {
                            target = s;
                            break;
                        }
                    }
                }

                // A structure already recorded in targets is dropped as a target, so each
                // structure gets at most one bomb.
                for (int i = 0; i < targets.Length; i++)
                {
                    if (targets[i] == target)
                    {
                        target = null;
                    }
                }
                
                if (target != null)
                {
                    // Releases only the first held bomb this frame. It records the target in the
                    // first free targets slot, gives the bomb a tenth of the bomber's horizontal
                    // speed and a -20 vertical push, and clears the slot so the bomb is no longer
                    // carried.
                    for (int i = 0; i < bombs.Length; i++)
                    {
                        if (bombs[i] != null)
                        {

                            for (int j = 0; j < targets.Length; j++)
                            {
                                if (targets[j] == null)
                                {
                                    targets[j] = target;
                                    break;
                                }
                            }
                            bombs[i].Velocity = new Vector2(velocity.X * .1f, -20);
                            bombs[i] = null;
                            break;
                        }
                    }
                }
            }

            base.Update(delta);
        }

        public override void DoCollision(GameObj obj)
        {
            // Only a shot from the other player destroys the bomber, and that shot explodes in the
            // same step.
            if (obj.IsType(CannonObjType.Shot))
            {
                Shot s = obj as Shot;
                if (s.Owner != owner)
                {
                    s.Explode();
                    Delete = true;
                }
            }
            base.DoCollision(obj);
        }
    }
}
