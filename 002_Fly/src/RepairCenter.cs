/*
 * A structure that heals a friendly structure chosen through a target UI. Each Update gives the UI
 * the owner's structures and aims the repair arm at the current target. While healTimer is
 * positive, it adds life to the locked target and drives a heal effect, a trail travelling from
 * arm to target, and a beam sprite. TryActivateActiveSlot locks the UI's target and sets a heal
 * window of 60% of the slot cooldown. The slot's attack value is spread over that window as total
 * healing. Shutdown disposes or hides each helper the constructor created.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
        
namespace Fly
{
        internal class RepairCenter : Structure
        {
                public BuildingTargetUI targetUI;

                /// <summary>
                /// A blurred square sprite stretched into a beam from the repair arm to the target.
                /// </summary>
                private Sprite healLine;
            
                private GEffect healTrail;

                private Sprite repairArm;
                
                /// <summary>
                /// Reports the Repair type in addition to whatever the base structure reports.
                /// </summary>
                public override bool IsType(int type)
                {
                        if (type == CannonObjType.Repair) return true; 
                        return base.IsType(type);
                }

                /// <summary>
                /// Counts down to the next repair sound. Each reset to 0.75 also restarts the
                /// trail's travel.
                /// </summary>
                private float healSoundTime = 0;
                /// <summary>
                /// Healing seconds left; the heal branch in Update runs only while it is above
                /// zero.
                /// </summary>
                private float healTimer;
                private float maxHealTime;
                public RepairCenter(Slot definitionSlot)
                    : base(definitionSlot)
                {
                    // healEffect is declared further down; it is loaded first, before the sprite
                    // is built.
                    healEffect = GEffect.LoadEffectFromFile("Content/Effects/repair.txt", Game1.content);
            
                        renderable = new Sprite();
                        Sprite sprite = renderable as Sprite;
                        sprite.Origin = new Vector2(0.5f, 0.95f);
                        sprite.SetTexture("Buildings/Repair/Upgrade0/repair_whole_blue");

                        
                        
                        targetUI = new BuildingTargetUI();

                        healLine = new Sprite("Effects/graphics/squareblur");

                        // The bounding box is the sprite's bounds scaled by 0.7 in X and 0.95 in
                        // Y.
                        BBox = MoreMath.Scale(renderable.BoundingBox,new Vector3(0.7f,0.95f,1.0f));

                        sprite.Show();

                        healTrail = GEffect.LoadEffectFromFile("Content/Effects/healtrail.txt", Game1.content);
                        

                  

                        repairArm = new Sprite();
                        repairArm.Show();
                }

                public override void SetPlayerID(int p)
                {
                        base.SetPlayerID(p);

                        Sprite sprite = renderable as Sprite;
                        if (p == 0)
                        {
                                if (level == 0)
                                        sprite.SetTexture("Buildings/Repair/Upgrade0/repair_blue");
                                if (level == 1)
                                        sprite.SetTexture("Buildings/Repair/Upgrade1/repair_blue");
                                if (level == 2)
                                        sprite.SetTexture("Buildings/Repair/Upgrade2/repair_blue");
                        }
                        if (p == 1)
                        {
                                if (level == 0)
                                        sprite.SetTexture("Buildings/Repair/Upgrade0/repair_red");
                                if (level == 1)
                                        sprite.SetTexture("Buildings/Repair/Upgrade1/repair_red");
                                if (level == 2)
                                        sprite.SetTexture("Buildings/Repair/Upgrade2/repair_red");
                        }

                        if (level == 0)
                                repairArm.SetTexture("Buildings/Repair/Upgrade0/arm");
                        if (level == 1)
                                repairArm.SetTexture("Buildings/Repair/Upgrade1/arm");
                        if (level == 2)
                                repairArm.SetTexture("Buildings/Repair/Upgrade2/arm");

                        // The owning player's Repair slot replaces the constructor's slot.
                        // TryActivateActiveSlot reads its cooldown and attack values.
                        slot = GetPlayer().FindSlotByName("Repair");

                }
                

                public override void Update(float delta)
                {
                        // The final scale is forced to 0.7 on every frame.
                        finalScale = new Vector2(0.7f);
                        healTrail.Show();
                        
                        targetUI.Color = new Color(100, 255, 100, 225);
                        targetUI.Visible = selected;
                        // The candidate targets are the owner's structures, with this building
                        // passed as the one to ignore.
                        targetUI.objs = GetPlayer().Structures;
                        targetUI.ignore = this;

                        targetUI.Update(delta, renderable.Center, GetPlayer());

                        // While this building is selected, the target's life bar is forced to
                        // show. A target flagged for deletion zeroes healTimer.
                        if (targetUI.target != null)
                        {
                            if (selected)
                                (targetUI.target as Structure).overrideShowLifeBar = true;
                                    

                            if (targetUI.target != null)
                                if (targetUI.target.Delete)
                                    healTimer = 0;
                        }

                       
                        healLine.Show();
                        if (healTimer > 0)
                        {
                                // The repair sound replays every 0.75 s, and each replay shrinks
                                // the trail to zero so it grows again.
                                healSoundTime -= delta;
                                if (healSoundTime < 0)
                                {
                                        SoundMgr.PlaySound("Sound/repair", 1.0f, -0.25f, 0);
                                        healSoundTime = 0.75f;
                                        healTrail.Scale = Vector2.Zero;
                                }




                                // Zeroing healTimer ends healing from the next frame. The
                                // decrement below makes it negative, which still fails the > 0
                                // check.
                                if (targetToHeal.Delete)
                                        healTimer = 0;
                                Structure structToHeal = targetToHeal as Structure;
                                // Over a full window the added life equals the slot's attack.
                                // Attack 60 with a 10 s cooldown gives a 6 s window at 10 life per
                                // second.
                                structToHeal.Life += healRate*delta;

                                healTimer -= delta;

                                //Do healing stuff
                              
                                (targetToHeal as Structure).overrideShowLifeBar = true;

                                healEffect.Position = structToHeal.Position;
                                healEffect.Z = structToHeal.Renderable.Z + 0.10f;
                                healEffect.Scale = new Vector2(1.5f);
                                healEffect.Start();
                                healEffect.Show();

                                healTrail.Start();
                                float crossTime = 0.35f;
                                // t is 0 for most of each 0.75 s sound cycle. Once healSoundTime
                                // falls below 0.35 it rises to 1, so the trail flies from the arm
                                // to the target during the last 0.35 s before the next sound.
                                float t = MathHelper.Clamp(1 - healSoundTime / crossTime,0,1);
                                healTrail.Z = repairArm.Z - 0.01f;
                                healTrail.Position = Vector2.Lerp(repairArm.Position, structToHeal.Renderable.Center, t);
                                // The trail's scale eases toward 2 after being reset to zero.
                                healTrail.Scale = Vector2.Lerp(healTrail.Scale, new Vector2(2f),delta);

                                // The normalised direction gives the beam's angle, and len becomes
                                // its length.
                                Vector2 healVec = targetToHeal.Renderable.Center - repairArm.Position;
                                float len = healVec.Length();
                                healVec /= len;



                                healLine.Color = new Color(120, 255, 120, 175);
                                // With the origin at the left middle, the beam starts at the arm
                                // and extends len units along the angle at a height of 12. Its
                                // size eases toward that at rate 10 × delta.
                                healLine.Origin = new Vector2(0, 0.5f);

                                float angle = (float)Math.Atan2(healVec.Y, healVec.X);
                                healLine.Rotation = angle;
                                healLine.Position = repairArm.Position;
                                healLine.Size = Vector2.Lerp(healLine.Size, new Vector2(len,12), delta *10);
                                healLine.Z = repairArm.Z  - 0.05f;
                                healLine.Show();

                        }
                        else
                        {
                                // When not healing, the beam shrinks toward zero at the same rate
                                // and both effects are stopped.
                                healLine.Size = Vector2.Lerp(healLine.Size, Vector2.Zero, delta * 10);
                                healEffect.Stop();
                                healTrail.Stop();

                        }
                  

                        repairArm.Origin = new Vector2(0.2f, 0.5f);

                        repairArm.Scale = renderable.Scale;
                        // The arm is placed 0.9 of the sprite's height along -buildingNormal from
                        // the building's position.
                        repairArm.Position = renderable.Position - buildingNormal * renderable.Size.Y * 0.9f;
                        repairArm.Z = renderable.Z - 0.0001f;
                        repairArm.Visible = renderable.Visible;

                        if (targetUI.target != null)
                        {
                                // The arm aims from a point half the sprite's height in negative Y
                                // from the body's centre. Its rotation eases toward that angle at
                                // rate 10 × delta.
                                Vector2 normal = targetUI.target.Renderable.Center - (renderable.Center + new Vector2(0, -0.5f) * renderable.Size);
                                float angle = (float)Math.Atan2(normal.Y, normal.X);
                                repairArm.Rotation = MoreMath.Lerp(repairArm.Rotation, angle, delta * 10);

                        }





                        base.Update(delta);

                }

                GEffect healEffect;
                private GameObj targetToHeal;
                private float healRate;
                /// <summary>
                /// Without a UI target it returns false and leaves the heal state unchanged.
                /// Otherwise it locks that target, so later target changes in the UI do not
                /// redirect the current heal.
                /// </summary>
                public override bool TryActivateActiveSlot()
                {
         
                        if (targetUI.target == null)
                                return false;
                        targetToHeal = targetUI.target;
                        currCoolDownTime = 0;
                        this.maxHealTime = slot.GetCooldown()*0.6f;
                    healTimer = this.maxHealTime;
                    // Rate = attack / window, so the total healed equals the slot's attack for
                    // this level.
                    healRate = slot.GetAttack(level) / this.healTimer;
                    return base.TryActivateActiveSlot();
                }

                public override void Shutdown()
                {
                        repairArm.Hide();
                        healTrail.Dispose();
                        targetUI.Shutdown();
                        healLine.Hide();
                        healEffect.Dispose();
                        base.Shutdown();
                }

                /// <summary>
                /// The button goes to the target UI first, so it can change the selection, and then
                /// to the base structure.
                /// </summary>
                internal override void handleButtonDown(Buttons button)
                {
                        targetUI.handleButtonDown(button,GetPlayer());
                        base.handleButtonDown(button);
                }
                }
}
