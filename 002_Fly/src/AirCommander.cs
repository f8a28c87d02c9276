/*
 * Runs one player's flying commander each frame. It sums speed buffs, then steers a persistent
 * velocity from moveDir toward a speed cap that depends on whose territory the ship is over. It
 * pushes away from enemy structures and commanders, then passes the final velocity and position to
 * the airship, which does the drawing. It also owns a cannon, a chain that dangles a preview of
 * the structure being placed, a looping hum, and smoke and boost effects. Update repositions all
 * of these every frame and Shutdown releases them. Fire charges the player for normal shots and
 * adds recoil to shotVel.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    // the main players character, our king
    class AirCommander : Commander
    {

        /// <summary>
        /// Visual ship that Update drives every frame; UpdateAirshipFor shuts the current one down
        /// before replacing it.
        /// </summary>
        Airship airship;
        GEffect boostEffect;
        GEffect smokeEffect;
        TextSprite resetCounterSpr;
        Chain pickupChain;
        /// <summary>
        /// Looping sound that Update plays every frame, with its pitch and volume set during
        /// movement; Shutdown stops, disposes and nulls it, so Update must not run after Shutdown.
        /// </summary>
        SoundMgr.SoundInstance hum;
        public Cannon cannon;
        /// <summary>
        /// Static, so every instance shares it; it is the amount passed to AttemptBuy for each
        /// normal shot.
        /// </summary>
        public static float airshipShotCost=7;

        /// <summary>
        /// Kept across frames: integrated and capped only in the Alive state, and also handed to
        /// airship.Update to drive its animation.
        /// </summary>
        public Vector2 velocity;

        private bool sprint = false;
        public bool Sprint { get { return sprint; } set
        {
            // Only a false-to-true change plays the whoosh and puff, so setting true on every
            // frame while the key is held triggers them once.
            if (value != sprint)
            {
                if (value)
                {
                    SoundMgr.PlaySound("Sound/whoosh", 0.15f);
                    airship.Puff(1.3f, moveDir);
                }
            }
            
            sprint = value;
        } }

        /// <summary>
        /// Where the carried building preview sits; it persists between frames so the Lerp calls in
        /// Update ease it smoothly instead of snapping.
        /// </summary>
        private Vector2 carryPos;

        private void UpdateBuffs(float delta)
        {
            // Reset to 1 before summing, otherwise speed buffs would pile up across frames; two
            // Speed buffs of 0.2 and 0.3 give 1.5, which Update multiplies into maxSpeed.
            maxSpeedMod = 1;
            buffs.Update(delta);
            for (int i = 0; i < buffs.Count; i++)
            {
                Buff b = buffs.GetBuff(i);
                if (b.type == Buff.Type.Speed)
                {
                    maxSpeedMod += b.value;
                }
            }
        }


        /// <summary>
        /// Acceleration is applied per second along moveDir; the three caps are picked by territory
        /// in Update, and maxSpeedInTerritory also serves as the reference speed for hum pitch and
        /// airship animation.
        /// </summary>
        public float acceleration = 1500;
        public float maxSpeedInTerritory = 460;
        public float maxSpeedInNeutral = 380;
        public float maxSpeedInEnemy = 320;
        public AirCommander(int p, Airship _airship)
            : base(p)
        {            
            airship = _airship;

            // Placeholder sprite whose Size is copied from the airship each frame; the cannon,
            // chain hook and carry image are positioned from it.
            renderable = new Sprite("nopixel");

            renderable.Show();

            terrainColliderOffset = new Vector2(0, 18);

            // Collision box is 70% of the sprite box in X and Y.
            BBox = MoreMath.Scale(renderable.BoundingBox, new Vector3(0.7f, 0.7f, 1));

            resetCounterSpr = new TextSprite();
            resetCounterSpr.SetFont("SoupOfJustice25",Game1.content);
            resetCounterSpr.Show();

            // Player 1 gets red barrel art and every other player id gets blue.
            string color = "blue";
            if(p == 1)
                color = "red";

            string cannonBaseTexturePath = "Buildings/CannonTower/Upgrade0/barel";
            cannon = new Cannon(playerID, cannonBaseTexturePath + "1_" + color, cannonBaseTexturePath+"2_red", cannonBaseTexturePath+"3_" + color);
            // Placed just behind the commander's sprite in Z.
            cannon.Z = renderable.Z - 0.001f;
            cannon.ownerStructure = (this);
            // The cannon is updated by GOUpdater on its own; Shutdown marks it Delete rather than
            // updating it here.
            GOUpdater.Add(cannon);

            
            smokeEffect = GEffect.LoadEffectFromFile("Content/Effects/structureheavydamage.txt", Game1.content);

            buildingCarryImage = new Sprite();
            buildingCarryImage.Hide();

            // Length, particle count, box, anchor offset and particle size are all set before
            // BuildChain is called.
            pickupChain = new Chain();
            pickupChain.Length = 65;
            pickupChain.NumParticles = 11;
            pickupChain.BBox = new BoundingBox(new Vector3(-50, -10, 0), new Vector3(50, 100, 0));
            pickupChain.AnchorOffset = (new Vector2(0, -50));
            pickupChain.ParticleSize = new Vector2(15, 15);
            pickupChain.Renderable.Color = Color.White;
            (pickupChain.Renderable as Sprite).SetTexture("MiscArt/chain_link");
            pickupChain.BuildChain();
            GOUpdater.Add(pickupChain);

            hum = SoundMgr.GetInstance("Sound/airshipHum");

            boostEffect = GEffect.LoadEffectFromFile("Content/Effects/airshipboost.txt", Game1.content);
        }

        /// <summary>
        /// Without an explicit airship, a PrincessAirship for the same player is used.
        /// </summary>
        public AirCommander(int p)
            : this(p, new PrincessAirship(p))
        {
        }

        /// <summary>
        /// Amplitude of the preview's bob over a valid drop spot; it is re-rolled between 1 and 3
        /// every frame there, so the bob jitters.
        /// </summary>
        public float coeff = 2;
        //following variable used to enable or disable animations on airship
        public bool animate = true;
        public override void Update(float delta)
        {
            // Buffs go first so maxSpeedMod is current when the movement cap is computed below.
            UpdateBuffs(delta);

            Player owner, oppo;

            Structure.PlayerMap.TryGetValue(playerID, out owner);

            hum.Play();

            airship.animate = animate;

            // Picks the opponent as player 1, or player 0 if player 1 is the owner.
            Structure.PlayerMap.TryGetValue(1, out oppo);
            if (oppo == owner)
                Structure.PlayerMap.TryGetValue(0, out oppo);

            // The cannon is hidden while DisableCannon is set or while a structure slot is being
            // carried.
            if (DisableCannon || Structure.PlayerMap[playerID].slotToFire != null)
                cannon.Visible = false;
            else
                cannon.Visible = renderable.ShouldRender();

            renderable.Size = airship.renderable.Size;




            pickupChain.Renderable.Visible = renderable.ShouldRender();

            // With a structure selected the chain drops to just under the terrain base Z;
            // otherwise it sits just in front of the airship.
            if (owner != null && owner.SelectedStructure != null)
            {
                pickupChain.Renderable.Z = Terrain.BaseZ - 0.2f;
            }
            else
            {
                pickupChain.Renderable.Z = airship.renderable.Z + 0.00001f;
            }

            
            #region buildingpickup

            
            Vector2 chainEnd;
            Vector2 hookPos;
           
            // Carrying branch: the preview image hangs from the last chain particle.
            if (owner != null && owner.slotToFire != null)
            {
                buildingCarryImage.Visible = renderable.ShouldRender();
                

                buildingCarryImage.Z = pickupChain.Renderable.Z + 0.001f;
                chainEnd = pickupChain.GetParticlePosition(pickupChain.NumParticles - 1);
                // The direction runs from the chain end toward its anchor, and adding π/2 makes
                // the image hang along the chain; when the preview is above the anchor, the
                // direction is forced to (0,-1), which gives atan2(-1,0)+π/2 = 0 radians of
                // rotation.
                Vector2 dirToChainEnd = pickupChain.Position - chainEnd;
                dirToChainEnd.Normalize();
                if (carryPos.Y < pickupChain.Position.Y + 10)
                    dirToChainEnd = new Vector2(0, -1);
                float toDegrees =(float)Math.Atan2(dirToChainEnd.Y, dirToChainEnd.X) + (float)MoreMath.PI * 0.5f;

                bool valid = owner.IsPositionValidFor(owner.buildPos, owner.slotToFire);

                // Near a valid build spot (vertical gap under slotDropHeight), the preview eases
                // toward the spot, grows toward 0.9 scale and bobs; otherwise it trails under the
                // ship at 0.5 scale.
                if (valid && Math.Abs(owner.buildPos.Y - Position.Y) < Player.slotDropHeight)
                {
                    // Non-floating structures are offset by the image height along the chain
                    // direction; floating ones aim straight at buildPos.
                    Vector2 destPos = owner.buildPos + dirToChainEnd * buildingCarryImage.Size.Y;
                    if (Structure.IsFloating(owner.slotToFire.key))
                    {
                        destPos = owner.buildPos;
                    }
                    // The direction is recomputed from buildPos to the commander, so the rotation
                    // eases toward pointing the chain at the ship.
                    dirToChainEnd = Position - owner.buildPos;
                    dirToChainEnd.Normalize();

                    // The Lerp factor is delta times a rate; at 60 fps, delta*12 closes about 20%
                    // of the remaining gap per frame.
                    buildingCarryImage.Scale = Vector2.Lerp(buildingCarryImage.Scale, new Vector2(0.9f, 0.9f), delta * 12);
                    carryPos = Vector2.Lerp(carryPos, destPos, delta * 8);
                    hookPos = carryPos;
                    toDegrees = MoreMath.Lerp(toDegrees, (float)Math.Atan2(dirToChainEnd.Y, dirToChainEnd.X) + (float)MoreMath.PI * 0.5f, delta * 6);

                    // The bob is added after the Lerp, so the next frame's Lerp pulls it back and
                    // it oscillates around destPos.
                    carryPos.Y += (float)Math.Sin(totalTime * 15) * coeff;
                    coeff = Game1.RandMinMax(1, 3);
                }
                else
                {
                    // Eases fast (delta*32) toward a point 0.65 of the sprite height below its
                    // center.
                    carryPos = Vector2.Lerp(carryPos, renderable.Center + renderable.Size * new Vector2(0, 0.65f), delta * 32);

                    buildingCarryImage.Scale = Vector2.Lerp(buildingCarryImage.Scale, new Vector2(0.5f, 0.5f), delta * 12);


                    hookPos = carryPos;
                }
                buildingCarryImage.Rotation = MoreMath.Lerp(buildingCarryImage.Rotation, toDegrees, delta * 8f);

                pickupChain.HookTo(hookPos);
                // Floating structures rotate around their middle; the others rotate near their top
                // edge so they hang from the chain.
                if (Structure.IsFloating(owner.slotToFire.key))
                {
                    buildingCarryImage.Origin = new Vector2(0.5f, 0.5f);
                }
                else
                {
                    buildingCarryImage.Origin = new Vector2(0.5f, 0.1f);
                }
                buildingCarryImage.Position = chainEnd;
                pickupChain.Gravity = 500;

                    // The texture is refreshed every frame from the carried slot, for this
                    // player's id.
                    buildingCarryImage.SetTexture(Structure.PlayerMap[playerID].slotToFire.texture(playerID), Game1.content);
            }
            else
            {
                // With nothing carried, the chain hooks to a point left of and below center, and
                // the preview is hidden with zero size.
                pickupChain.HookTo(renderable.Center + renderable.Size * new Vector2(-0.2f, 0.3f));
                buildingCarryImage.Size = Vector2.Zero;
                buildingCarryImage.Hide();
            }
            #endregion
            cannon.baseScale = new Vector2(1.1f,1.1f);


            smokeEffect.Position = Position;
            smokeEffect.Scale = new Vector2(2.2f);
            smokeEffect.Z = base.Renderable.Z - 0.01f;
            smokeEffect.Show();

            // Smoke runs only while alive, below 35% of max life and with no structure selected
            // (or no owner).
            if ( maxLife * 0.35f > life && subState == SubState.Alive && ((owner != null && owner.SelectedStructure == null) || (owner == null)))
                smokeEffect.Start();
            else
                smokeEffect.Stop();


            switch (subState)
            {
                case SubState.Alive:

                    // Aims when the stick is pushed past 0.5 or is longer than last frame's
                    // lastLen, so letting go keeps the last aim.
                    if (moveDir.Length() > 0.5f || lastLen < moveDir.Length())
                        cannon.FireAngle = (float)Math.Atan2(moveDir.Y, moveDir.X);

                    // Puffs when movement starts from near rest: last frame's direction was under
                    // 0.1 long and this frame's is over 0.1.
                    if (Vector2.Dot(moveDir, lastMoveDir) < 0.2f && lastMoveDir.Length() < 0.1f && moveDir.Length() > 0.1)
                    {
                        airship.Puff(1.28f,moveDir);
                    }

                    #region movement
                    Vector2 dest = this.Position;
                    // With no input, velocity loses 25*delta of itself per frame, about 42% at 60
                    // fps.
                    if (moveDir.Length() < 0.01f)
                    {
                        velocity += -velocity * delta * 25;
                    }
                    else
                    {
                        velocity += moveDir * acceleration * delta;
                    }
                    // Input against the current velocity adds extra braking of 12*delta per frame.
                    if (Vector2.Dot(moveDir, velocity) < 0 && velocity.Length() > 1)
                    {
                        velocity += -velocity * delta * 12;
                    }

                    // Neutral is the default, own territory gives 460 and enemy gives 320; a spot
                    // inside both players' territory reverts to 380.
                    float maxSpeed = maxSpeedInNeutral;
                    if (owner != null)
                    {
                        if (owner.IsInTerritory(Position))
                        {
                            maxSpeed = maxSpeedInTerritory;
                        }
                        else if (oppo != null && oppo.IsInTerritory(Position))
                        {
                            maxSpeed = maxSpeedInEnemy;
                        }

                        if(owner.IsInTerritory(Position) && oppo != null && oppo.IsInTerritory(Position))
                            maxSpeed = maxSpeedInNeutral;
                    }

                    // Sprint doubles the cap, DoMovement off zeroes it, then buffs scale it: own
                    // territory, sprinting, with a +0.5 buff gives 460*2*1.5 = 1380.
                    if (Sprint)
                    {
                        maxSpeed *= 2;
                    }

                    if (!DoMovement)
                        maxSpeed = 0;

                    maxSpeed *= this.maxSpeedMod;

                    float curSpeed = velocity.Length();
                    // Rescales to maxSpeed while keeping direction; the small threshold avoids
                    // dividing by zero, and a zero cap stops the ship dead.
                    if (curSpeed > maxSpeed && curSpeed > 0.00001f)
                    {
                        velocity /= curSpeed;
                        velocity *= maxSpeed;
                    }

                    dest += velocity * delta;

                    // Uses the speed before capping, relative to the own-territory cap and clamped
                    // to 0..1.
                    float speedFactor = MoreMath.Clamp(curSpeed / maxSpeedInTerritory, 0, 1);

                    // The boost effect shows only above 90% of the current cap.
                    if (curSpeed > (float)maxSpeed * 0.9f)
                    {
                        boostEffect.Start();
                    }
                    else
                    {
                        boostEffect.Stop();
                    }


                    // Pitch rises from -0.5 at rest to 0 at speedFactor 1.
                    hum.Pitch = MoreMath.Clamp(MoreMath.Lerp(-0.5f, 0.0f, speedFactor), -1, 1);
                    // The hum is silent for AI-owned ships or when animate is off; otherwise
                    // volume eases toward 0.4 while there is input and toward 0 when idle.
                    if ((owner != null && owner.ai != null) || !animate)
                    {
                        hum.Volume = 0;
                    }
                    else
                        if (moveDir.Length() > 0)
                        {
                            hum.Volume = MoreMath.Lerp(hum.Volume, 0.4f, delta * 5);
                        }
                        else
                        {
                            hum.Volume = MoreMath.Lerp(hum.Volume, 0.0f, delta * 5);
                        }

                    #endregion
                    // Position changes from movement only in the Alive state.
                    Position = dest;

                    renderable.Z = Terrain.BaseZ + 0.13f;
                    resetCounterSpr.Hide();
                    break;
                case SubState.Resetting:
                    // Resetting swaps in the destroyed ship texture and lowers Z.
                    airship.renderable.SetTexture("Dirigible/dirigible_destroyed");
                    renderable.Z = Terrain.BaseZ + 0.02f;
                    break;
                default:
                    break;
            }
            #region collisions
            // Skips unowned gold mines (PlayerID -1) and anything that is not an enemy structure
            // or an enemy commander.
            for (int i = (0); i < colListLen; i++)
            {
                if ( colList[i].obj.IsType(CannonObjType.GoldMine) && (colList[i].obj as GoldMine).PlayerID == -1)
                    continue;
                if (!((colList[i].obj.IsType(CannonObjType.Structure) && (colList[i].obj as Structure).PlayerID != playerID)
                    || (colList[i].obj.IsType(CannonObjType.Commander) && (colList[i].obj as Commander).playerID != playerID)))
                    continue;


                Vector2 dist = (colList[i].obj.Renderable.Center - Position);

                DebugDraw.DrawLine(colList[i].obj.Renderable.Center, Position, Color.Yellow);


                // Pushes only when moving toward the other object.
                if (Vector2.Dot(moveDir, dist) > 0)
                {
                    float l = dist.Length();
                    // Clamping the distance at 5 keeps the later division from blowing up.
                    if (l < 5)
                        l = 5;
                    dist /= l;
                    float push = GetPushRadius();
                    // Overlap is push radius plus the other's width minus distance; with push 40,
                    // width 60 and distance 80, diff is 20, and each commander moves 20*delta
                    // apart, whereas against a structure only this commander moves, by 40*delta.
                    float diff = push + colList[i].obj.Renderable.Size.X  - l;
                    if (diff > 0)
                    {
                        if (colList[i].obj.IsType(CannonObjType.Commander) && (colList[i].obj as Commander).playerID != playerID)
                        {
                            Position += -dist * diff * delta;
                            colList[i].obj.Position += dist * diff * delta;
                        }
                        else
                        {
                            Position += -dist * diff * delta * 2;
                        }
                    }
                }


            }
            #endregion


            // Runs after movement and pushes so the base sees this frame's final position.
            base.Update(delta);

            float speedFac = MoreMath.Clamp(velocity.Length() / maxSpeedInTerritory, 0, 1);

            // The airship follows the commander's final position and velocity, with speed scaled
            // against the territory cap.
            airship.Update(delta, speedFac, velocity, Position, renderable.ShouldRender());

            // Human-controlled ships are raised to Z 0.75 while lastLen is positive and otherwise
            // sit just under the terrain base; AI ships sit lower still.
            if (Structure.GetPlayer(playerID) != null && Structure.GetPlayer(playerID).ai == null)
            {
                if (lastLen > 0)
                {
                    airship.renderable.Z = .75f;
                }
                else
                {
                    airship.renderable.Z = Terrain.BaseZ - .01f;
                }
            }
            else
            {
                airship.renderable.Z = Terrain.BaseZ - 0.15f;
            }



            // The chain anchor and cannon are placed after the airship update so they follow this
            // frame's position.
            pickupChain.Position = airship.renderable.Center + renderable.Size * new Vector2(0, 0.3f);
            

            cannon.Position = renderable.Center + new Vector2(0, renderable.Size.Y * 0.475f);

            #region debugcollisions
            
            DebugDraw.DrawBox(base.BBox, Color.Red);
            #endregion
            #region lowerBoost

            boostEffect.Z = airship.renderable.Z + 0.001f;
            boostEffect.Show();
            boostEffect.Scale = new Vector2(0.7f);
            boostEffect.ParticleTransform = true;
            // The boost sits at the ship's rear: a flipped sprite puts it on the left edge rotated
            // by π, otherwise on the right edge unrotated.
            if (airship.renderable.SpriteEffects == (SpriteEffects.FlipHorizontally))
            {
                boostEffect.Position = airship.renderable.Center + airship.renderable.Size * new Vector2(-0.5f, 0);
                boostEffect.Rotation = MoreMath.PI;
            }
            else
            {
                boostEffect.Position = airship.renderable.Center + airship.renderable.Size * new Vector2(0.5f, 0);
                boostEffect.Rotation = 0;
            }
            #endregion
        }

        /// <summary>
        /// updates the owner's airship.
        /// </summary>
        /// <param name="character">character whose airship it is</param>
        internal void UpdateAirshipFor(Character character)
        {
            // The old airship is shut down before the character's airship for this player replaces
            // it.
            airship.Shutdown();
            this.airship = character.GetAirship(playerID);
        }

        public override Shot Fire(Structure.Key k)
        {
            // While resetting, nothing fires and no money flash is shown.
            if(subState == SubState.Resetting)
                return null;

            Shot s = null;

            // A normal shot needs the cannon enabled and a successful purchase of airshipShotCost;
            // the shot's damage, life, trail and scale are then overridden to make it small and
            // short-lived.
            if(k == Structure.Key.NormalShot && !DisableCannon)
            {
                if (Structure.PlayerMap[playerID].AttemptBuy(airshipShotCost))
                {
                    s = cannon.Fire(1, k);
                    if (s != null)
                    {
                        s.Damage = 4 * shotDamageMod;
                        s.life = 0.75f;
                        s.trailName = "Content/Effects/smallshottrail.txt";
                        s.desiredTimeMod = 0.6f;
                        s.Renderable.Scale = new Vector2(0.5f, 0.5f);
                        s.initialTimeMod = 0.75f;
                    }
                }
            }
            else if(k != Structure.Key.NormalShot)
            {
                // Any other key aims the cannon at π/2 and fires at 0.9 with no charge.
                cannon.FireAngle = (float)Math.PI / 2f;
                s = cannon.Fire(0.9f, k);
            }

            // Recoil pushes shotVel 75 units opposite the fire direction; a null shot, whether
            // from a failed purchase or a disabled cannon, flashes the money display red.
            if (s != null)
            {
                Vector2 dir = new Vector2((float)Math.Cos(cannon.FireAngle), (float)Math.Sin(cannon.FireAngle));
                shotVel += -dir * 75;
            }else
            {
                Structure.PlayerMap[playerID].playerUI.FlashMoneyRed();
            }
            
            return s;
        }

        public override void Shutdown()
        {
            // Releases everything the constructor created; hum is nulled, so the object must not
            // be updated afterwards.
            airship.Shutdown();
            boostEffect.Dispose();
            hum.Stop();
            hum.Dispose();
            hum = null;
            pickupChain.Delete = true;
            buildingCarryImage.Hide();
            resetCounterSpr.Hide();
            smokeEffect.Dispose();
            cannon.Delete = true;
            base.Shutdown();
        }
    }
}
