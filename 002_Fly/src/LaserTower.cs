/*
 * Runs a player-built laser tower that aims a beam, previews its path and fires it in a timed
 * charge, fire and cool cycle. Each frame Update traces two paths with SimulateLaserPath. The aim
 * path follows laserDir and is drawn as a faint guide. The firing path follows fireDir, a copy of
 * the aim taken when the active slot is triggered. A path runs in straight segments, bounces off
 * active enemy shields and stops at terrain or another object. UpdateLaserState advances the state
 * on timers, draws the beam and, while firing, calls DoDamageForLaser every quarter second.
 */
using System;
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Graphics;


namespace Fly
{
    class LaserTower : Structure
    {
        GEffect laserCharge;
        Sprite halo;

        Sprite rod;
        Sprite rodhighlight;

        /// <summary>
        /// The tower starts in Cooling, the only state in which ProcessInput lets the player turn
        /// the aim.
        /// </summary>
        public LaserState laserState = LaserState.Cooling;
        public enum LaserState
        {
            Charging,
            Fire,
            Cooling
        }

        
        /// <summary>
        /// Live aim, kept at unit length by ProcessInput. Its starting value is replaced in
        /// OnFirstUpdate according to the player.
        /// </summary>
        public Vector2 laserDir = new Vector2(1, 0);
        private Vector2 fireDir;
        /// <summary>
        /// Aim path points: entry 0 is the beam origin and beamEnd indexes the last point, so the
        /// path holds at most 7 segments. The fire* pair below holds the same data for the firing
        /// path.
        /// </summary>
        Vector2[] beamSegments = new Vector2[8];
        Vector2[] fireBeamSegments = new Vector2[8];
        int beamEnd = 0;
        int fireBeamEnd = 0;
        /// <summary>
        /// One sprite per aim-path segment for the guide, and one per firing-path segment for the
        /// beam itself. Both start at alpha 0 in the constructor, so nothing shows until an update
        /// raises them.
        /// </summary>
        Sprite[] beamUI = new Sprite[8];
        Sprite capUI = new Sprite();
        Sprite[] beamSpr = new Sprite[8];

        Sprite laserLight;

        /// <summary>
        /// Seconds since the last damage tick while firing. SetState sets it to 1, which is past
        /// the 0.25 threshold, so the first tick lands on the first Fire frame.
        /// </summary>
        float damageTimer = 0;
        override public bool IsType(int type) { if (type == CannonObjType.LaserTower) return true; return base.IsType(type); }
        float stateTimer = 0;

        /// <summary>
        /// Shields crossed by each path, refilled on every simulation. The fire list decides which
        /// shields absorb hits when firing ends.
        /// </summary>
        System.Collections.Generic.List<GameObj> shieldsIntersectedOnUI = new System.Collections.Generic.List<GameObj>(20);
        System.Collections.Generic.List<GameObj> shieldsIntersectedOnFire = new System.Collections.Generic.List<GameObj>(20);

        public LaserTower(Slot defSlot)
            : base(defSlot)
        {
            capUI.SetTexture("worldsectionflat");
            laserCharge = GEffect.LoadEffectFromFile("Content/Effects/lasercharge.txt", Game1.content);

            renderable = new Sprite("Buildings/LaserTower/Upgrade0/base_blue", Game1.content);
            renderable.Show();


            rod = new Sprite("Buildings/LaserTower/Upgrade0/top_blue");
            rod.Show();
            rodhighlight = new Sprite(rod);

            halo = new Sprite("Effects/graphics/shield");

            (renderable as Sprite).Origin = new Vector2(0.5f, 0.9f); ;
            BBox = renderable.BoundingBox; 

            for (int i = 0; i < beamUI.Length; ++i)
            {
                beamUI[i] = new Sprite();
                beamUI[i].Alpha = 0;
            }
            for (int i = 0; i < beamSpr.Length; ++i)
            {
                beamSpr[i] = new Sprite();
                beamSpr[i].Alpha = 0;
                beamSpr[i].Color = Color.White;
            }

            laserLight = new Sprite("Effects/graphics/blob");
        }

        public Vector2 GetLaserEnd()
        { return fireBeamSegments[fireBeamEnd]; }

        /// <summary>
        /// Freezes the current aim as the firing path, copying the direction, end index and points,
        /// then starts charging. The active slot can be triggered again later without disturbing
        /// the shot that is already charging.
        /// </summary>
        override public bool TryActivateActiveSlot()
        {
            fireDir = laserDir;
            fireBeamEnd = beamEnd;
            beamSegments.CopyTo(fireBeamSegments, 0);
            SetState(LaserState.Charging);

            currCoolDownTime = 0;
            return base.TryActivateActiveSlot();
        }

        /// <summary>
        /// Chooses red textures for player 1 and blue ones for player 0, for upgrade levels 0 to 2.
        /// Any other player or level keeps the current textures. The tower's slot is looked up
        /// again for the new owner.
        /// </summary>
        public override void SetPlayerID(int p)
        {
            base.SetPlayerID(p);
            if (p == 1)
            {
                if (level == 0)
                {
                    (renderable as Sprite).SetTexture("Buildings/LaserTower/Upgrade0/base_red");
                    rod.SetTexture("Buildings/LaserTower/Upgrade0/top_red");
                }
                if (level == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/LaserTower/Upgrade1/base_red");
                    rod.SetTexture("Buildings/LaserTower/Upgrade1/top_red");
                }
                if (level == 2)
                {
                    (renderable as Sprite).SetTexture("Buildings/LaserTower/Upgrade2/base_red");
                    rod.SetTexture("Buildings/LaserTower/Upgrade2/top_red");
                }
            }
            if (p == 0)
            {
                if (level == 0)
                {
                    (renderable as Sprite).SetTexture("Buildings/LaserTower/Upgrade0/base_blue");
                    rod.SetTexture("Buildings/LaserTower/Upgrade0/top_blue");
                }
                if (level == 1)
                {
                    (renderable as Sprite).SetTexture("Buildings/LaserTower/Upgrade1/base_blue");
                    rod.SetTexture("Buildings/LaserTower/Upgrade1/top_blue");
                }
                if (level == 2)
                {
                    (renderable as Sprite).SetTexture("Buildings/LaserTower/Upgrade2/base_blue");
                    rod.SetTexture("Buildings/LaserTower/Upgrade2/top_blue");
                }
            }



            slot = GetPlayer().FindSlotByKey(Key.Laser);
        }

        
        /// <summary>
        /// Tests one list of objects against a single ray and keeps only the closest hit.
        /// buildingDist, the next point, dir and the stop flag are all shared by reference across
        /// the three calls made for each segment, so a later list can replace an earlier list's hit
        /// only by being nearer.
        /// </summary>
        void TestLaserPathAgainstBuildings(System.Collections.Generic.List<GameObj> structs, Ray ray, ref float buildingDist, ref Vector2[] segments, int segmentIndex, ref Vector2 dir, ref bool stopOnBuilding, ref GameObj hitBuilding)
        {
            for (int i = 0; i < structs.Count; ++i)
            {
                // The laser passes through its own side's structures, missiles and shields.
                if (structs[i].IsType(CannonObjType.Structure) == true
                    && ((structs[i] as Structure)).GetPlayer() == GetPlayer())
                {
                    continue;
                }
                else if (structs[i].IsType(CannonObjType.MassiveMissile) == true
                    && ((structs[i] as MassiveMissile)).ownerID == playerID)
                {
                    continue;
                }
                else if (structs[i].IsType(CannonObjType.Shield) == true
                    && ((structs[i] as Shield)).Owner == playerID)
                {
                    continue;
                }


                if (structs[i].IsType(CannonObjType.Shield) == true)
                {
                    Shield shield = (structs[i] as Shield);
                    // An active shield reflects the beam instead of stopping it. The next path
                    // point becomes the contact point, the ray direction is replaced by the
                    // reflected one, and stopOnBuilding is cleared so tracing continues.
                    if (shield.IsActive() == true)
                    {
                        Vector2 reflectLoc;
                        Vector2 reflectDir;
                        float reflectDist = float.MaxValue;
                        if (shield.Intersects(ray, out reflectDist, out reflectLoc, out reflectDir))
                        {
                            if (reflectDist < buildingDist)
                            {
                                buildingDist = reflectDist;
                                segments[segmentIndex + 1] = reflectLoc;
                                dir = reflectDir;
                                stopOnBuilding = false;
                                hitBuilding = structs[i];
                            }
                        }
                    }
                }
                else
                {
                    float? d2 = structs[i].BBox.Intersects(ray);

                    if (d2.HasValue == true && (float)d2 < buildingDist)
                    {
                        // The stored distance is pushed half the object's width past the box face,
                        // so the beam ends inside the object. For example, d2 = 100 with Size.X =
                        // 40 stores 120 and places the point 120 units along the ray. Later
                        // objects are compared against this padded value.
                        buildingDist = (float)d2 + structs[i].Size.X * 0.5f;
                        stopOnBuilding = true;
                        Vector3 bLoc = ray.Position + ray.Direction * buildingDist;
                        segments[segmentIndex + 1] = new Vector2(bLoc.X, bLoc.Y);
                        hitBuilding = structs[i];
                    }
                }
            }
        }

        public Vector2 GetEndOfLaserPath()
        {
            SimulateLaserPath(ref beamSegments, ref beamEnd, laserDir, ref shieldsIntersectedOnUI);
            return beamSegments[beamEnd];
        }
        /// <summary>
        /// Traces a path of up to 7 segments from the rod tip. Each step casts up to 2048 units
        /// against terrain and tests structures, shields and missiles. A nearer terrain hit ends
        /// the path there. A nearer object hit adds a segment and ends the path unless it was a
        /// shield, in which case the loop continues along the reflected dir. With no hit at all,
        /// the path ends after one 2048-unit reach.
        /// </summary>
        void SimulateLaserPath(ref Vector2[] segments, ref int segmentEnd, Vector2 dir, ref System.Collections.Generic.List<GameObj> shieldsIntersected)
        {
            // The origin is moved from the tower position along buildingNormal by 0.9 of the
            // sprite height, matching the base sprite's 0.9 vertical origin, so the beam starts at
            // the rod.
            Vector2 orig = Position + buildingNormal * renderable.Size.Y * -0.9f;

            DebugDraw.DrawCircle(orig, 5, Color.Blue);

            shieldsIntersected.Clear();
            segments[0] = orig;
            segmentEnd = 0;


            int i;
            Vector2 res = new Vector2();
            for (i = 0; i < segments.Length - 1; ++i)
            {
                float terrainDist = float.MaxValue;
                float buildingDist = float.MaxValue;

                
                if (Terrain.LinearCast(segments[i], segments[i] + dir * 2048, out res, null, 12, 12, false) == true)
                {

                    DebugDraw.DrawLine(segments[i], res, Color.Red);
                    terrainDist = Vector2.Distance(segments[i], res);
                }

                GameObj hitBuilding = null;
                Ray ray = new Ray(new Vector3(segments[i], 0), new Vector3(dir, 0));
                bool stopOnBuilding = true;
                TestLaserPathAgainstBuildings( GOUpdater.GetAllObjsByType(CannonObjType.Structure),ray, ref buildingDist, ref segments, i, ref dir, ref stopOnBuilding, ref hitBuilding);
                TestLaserPathAgainstBuildings(GOUpdater.GetAllObjsByType(CannonObjType.Shield), ray, ref buildingDist, ref segments, i, ref dir, ref stopOnBuilding, ref hitBuilding);
                TestLaserPathAgainstBuildings(GOUpdater.GetAllObjsByType(CannonObjType.MassiveMissile), ray, ref buildingDist, ref segments, i, ref dir, ref stopOnBuilding, ref hitBuilding);
                
                // A tie, including both distances still at float.MaxValue, falls through to the
                // final else branch.
                if (terrainDist < buildingDist)
                {
                    segments[i + 1] = res;
                    segmentEnd = i + 1;
                    break;
                }
                else if (buildingDist < terrainDist)
                {
                    if (hitBuilding is Shield)
                    {
                        shieldsIntersected.Add(hitBuilding);
                    }

                    // segments[i + 1] was already written by TestLaserPathAgainstBuildings, so
                    // only the count advances here.
                    ++segmentEnd;

                    if (stopOnBuilding == true)
                    {
                        break;
                    }
                    
                }
                else
                {
                    segments[i + 1] = segments[i] + dir * 2048;
                    ++segmentEnd;
                    break;
                }
            }

            // Ensures there is at least one segment so that code reading segments[segmentEnd - 1]
            // has a start point.
            if (segmentEnd == 0)
            {
                ++segmentEnd;
                segments[segmentEnd] = segments[0] + laserDir * 2048;

            }
        }



        public override void Update(float delta)
        {
            // Both paths are retraced every frame. The guide follows the live aim, and the firing
            // path follows moving shields and targets while its direction stays frozen.
            SimulateLaserPath(ref beamSegments, ref beamEnd, laserDir, ref shieldsIntersectedOnUI);
            SimulateLaserPath(ref fireBeamSegments, ref fireBeamEnd, fireDir, ref shieldsIntersectedOnFire);

            
            
            rod.Origin = new Vector2(0.25f, 0.5f);
            rod.Z = renderable.Z + 0.0001f;
            rod.Visible = renderable.ShouldRender();
            rod.Position = beamSegments[0];
            // The rod follows the player's aim while cooling and holds the frozen fire direction
            // during charge and fire.
            if (laserState == LaserState.Cooling)
            {
                rod.Rotation = (float)Math.Atan2(laserDir.Y, laserDir.X);
            }
            else
            {
                rod.Rotation = (float)Math.Atan2(fireDir.Y, fireDir.X);
            }
            

            rodhighlight.Origin = rod.Origin;
            rodhighlight.Visible = rod.Visible;
            rodhighlight.Z = rod.Z + 0.01f;
            rodhighlight.Position = rod.Position;
            rodhighlight.Rotation = rod.Rotation;

            // The UI and state are updated before base.Update, so both use the paths computed
            // above on the same frame.
            UpdateLaserUI(delta);
            UpdateLaserState(delta);

            base.Update(delta);
        }

        /// <summary>
        /// Lays out the aim guide. Each segment is a white pixel stretched to the segment's length,
        /// with the bottom-centre origin placed at the segment start. Because the sprite's height
        /// runs along the beam, Atan2 is turned by a quarter turn. Width grows 2 units per level,
        /// for example 8 + 2 * 2 = 12 at level 2.
        /// </summary>
        void UpdateLaserUI(float delta)
        {
            float size = 8 + level * 2;

            for (int i = 0; i < beamSegments.Length - 1; ++i)
            {

                Vector2 dir = beamSegments[i + 1] - beamSegments[i];
                float dist = dir.Length();

                dir /= dist;

                float rotation = (float)Math.Atan2(dir.Y, dir.X) + MoreMath.PI * 0.5f; ;

                beamUI[i].Position = beamSegments[i];
                beamUI[i].Origin = new Vector2(0.5f, 1.0f);
                beamUI[i].SetTexture("whitepixel");

                // The cap at the path's end copies rotation, depth and colour from the segment
                // before it.
                if (i == beamEnd)
                {
                    capUI.Position = beamUI[i].Position;
                    DebugDraw.DrawCircle(beamUI[i].Position, 10, Color.Red);
                    DebugDraw.DrawCircle(beamUI[i].Position, 100, Color.Red);

                    capUI.Rotation = beamUI[i-1].Rotation;
                    capUI.Z = beamUI[i-1].Z + 0.1f;
                    capUI.Origin = new Vector2(0.5f, 1.0f);
                    capUI.Color = beamUI[i-1].Color;
                    capUI.Size = new Vector2(size, 100);
                    capUI.Show();

                }

                beamUI[i].Size = new Vector2(size, dist);
                beamUI[i].Rotation = rotation;
                beamUI[i].Z = renderable.Z + 0.1f;

                beamUI[i].Show();

                // The guide fades toward 150 only on segments that belong to the path while the
                // tower is selected and cooling. Every other segment fades toward 0.
                if (selected == true && laserState == LaserState.Cooling && i < beamEnd)
                {
                    beamUI[i].Alpha = (byte)MoreMath.Lerp(beamUI[i].Alpha, 150, delta * 10f);
                }
                else
                {
                    beamUI[i].Alpha = (byte)MoreMath.Lerp(beamUI[i].Alpha, 0, delta * 10f);
                }

                // Alpha is saved before the colour is set and written back after, so the fade
                // survives whatever the colour assignment does to alpha. The red tint shows the
                // tower is not ready.
                byte alpha = beamUI[i].Alpha;
                if (IsReady == true)
                {
                    beamUI[i].Color = Color.White;
                }
                else
                {
                    beamUI[i].Color = new Color(255, 100, 100);
                }
                beamUI[i].Alpha = alpha;
            }


           
        }
        /// <summary>
        /// Effects fire only on a real change of state: a camera shake that grows by 3 per level on
        /// entering Fire, and the charge sound on entering Charging. Both timers are reset on every
        /// call, even when the state is unchanged.
        /// </summary>
        void SetState(LaserState ls)
        {
            if (laserState != ls )
            {
                if (ls == LaserState.Fire)
                {
                    ViewContext.Active.camera.Shake(0.125f, (7+level*3));
                }
                if (ls == LaserState.Charging)
                {
                    SoundMgr.PlaySound("Sound/lasercharge", 1, 0.1f - level * 0.15f, 0); 
                }
            }

            // Leaving Fire for Cooling charges each shield crossed by the firing path level + 1
            // absorbed hits, for example 3 at level 2.
            if (laserState == LaserState.Fire && ls == LaserState.Cooling)
            {
                for (int i = 0; i < shieldsIntersectedOnFire.Count; ++i)
                {
                    (shieldsIntersectedOnFire[i] as Shield).AbsorbHits(level + 1);
                }
            }

            laserState = ls;
            damageTimer = 1;
            stateTimer = 0;
        }

        /// <summary>
        /// Drives the charge effect, glow and halo, sizes each firing-beam segment, switches states
        /// on timers and applies damage ticks.
        /// </summary>
        void UpdateLaserState(float delta)
        {
            laserCharge.Z = beamSpr[0].Z + 0.01f;
            // Places the charge effect three quarters of the rod's width along the fire direction
            // from the beam origin, near the rod tip.
            laserCharge.Position = beamSpr[0].Position + fireDir * rod.Size.X * 0.75f;
            laserCharge.Rotation = 0;
            laserCharge.Show();

            if (laserState != LaserState.Cooling)
            {
                laserCharge.Start();
            }
            else
            {
                laserCharge.Stop();    
            }

            laserLight.Position = laserCharge.Position;
            laserLight.Z = beamSpr[0].Z + 0.1f;
            laserLight.BlendMode = BlendMode.Additive;
            
            laserLight.Origin = new Vector2(0.7f, 0.5f);
            
            laserLight.Rotation = (float)Math.Atan2(fireDir.X, -fireDir.Y) + MoreMath.PI * 0.5f; ;
            laserLight.Size = new Vector2(100, beamSpr[0].Size.Y * 2.5f + 60);
            laserLight.Show();

            Color color = GetPlayer().Color;
            color.A = 200;

            // While active, the glow eases toward the player's colour at alpha 200. In Cooling it
            // fades to transparent white.
            if (laserState != LaserState.Cooling)
                laserLight.Color = Color.Lerp(laserLight.Color, color, delta * 2f);
            else
                laserLight.Color = Color.Lerp(laserLight.Color, new Color(255,255,255, 0), delta * 10f);


            halo.Show();
            halo.BlendMode = BlendMode.Additive;

            halo.Rotation += 50 * delta;
            if (laserState == LaserState.Charging)
            {
                
                // Charging takes about 3.33 seconds, since stateTimer * 0.3 reaches 1 at that
                // point. Over that time the halo shrinks from 100 + 15 * level to 45 + 2 * level
                // while the highlight brightens.
                float t = MoreMath.Clamp(stateTimer * 0.3f, 0, 1);
                rodhighlight.DrawIterations = 2;
                rodhighlight.BlendMode = BlendMode.Additive;
                
                rodhighlight.Alpha = (byte)MoreMath.Lerp(0, 255, t);

                halo.Alpha = (byte)MoreMath.Lerp(50, 255, t);

                halo.Size = Vector2.Lerp(new Vector2(100 + level*15), new Vector2(45 + level * 2), t);
                halo.Position = laserCharge.Position;
                halo.SetTexture("Effects/graphics/shield");
            }
            else
            {
                if (laserState == LaserState.Fire)
                {
                    
                    rodhighlight.Alpha = (byte)255;

                    // While firing, the halo flickers with a random size and alpha each frame.
                    halo.Size = new Vector2(Game1.RandMinMax(115 + level * 15, 155 + level * 15));
                    halo.SetTexture("Effects/graphics/blob");
                    halo.Alpha = (byte)Game1.RandMinMax(170, 225);
                }
                else
                {
                    rodhighlight.Alpha = (byte)MoreMath.Lerp(rodhighlight.Alpha, 0, delta * 10f);
                    halo.Size = Vector2.Lerp(halo.Size, Vector2.Zero, delta * 10f);
                }
            }

            stateTimer += delta;

            // Only the fireBeamEnd segments in use are drawn. Each is stretched from its start
            // point with a vertically centred origin and tinted by team.
            for (int i = 0; i < fireBeamEnd; ++i)
            {
                Vector2 dir = fireBeamSegments[i+1] - fireBeamSegments[i];
                float dist = dir.Length();

                dir /= dist;

                beamSpr[i].Position = fireBeamSegments[i];
                beamSpr[i].BlendMode = BlendMode.Subtract;
                beamSpr[i].Origin = new Vector2(0, 0.5f);


                if (playerID == 0)
                    beamSpr[i].SetTexture("Buildings/LaserTower/laserslice_blue");
                else
                    beamSpr[i].SetTexture("Buildings/LaserTower/laserslice_red");

                beamSpr[i].Rotation = (float)Math.Atan2(dir.Y, dir.X);
                beamSpr[i].Z = renderable.Z - 0.00001f;

                beamSpr[i].Show();
                beamSpr[i].BlendMode = BlendMode.Subtract;
                // The move to Fire is made inside this loop, so it depends on the firing path
                // having at least one segment, which SimulateLaserPath ensures.
                if (laserState == LaserState.Charging)
                {
                    
                    float t = MoreMath.Clamp(stateTimer * 0.3f, 0, 1);
                    beamSpr[i].Alpha = (byte)MoreMath.Cubp(100, 255, t);
                    beamSpr[i].Size = new Vector2(dist, MoreMath.Cubp(5, 18, t));

                    if (t >= 1)
                    {
                        SetState(LaserState.Fire);
                    }
                }
                else if (laserState == LaserState.Fire)
                {
                    beamSpr[i].Size = new Vector2(dist, 18 + level * 4 + Game1.RandMinMax(-5, 25));
                    // Fire lasts 0.75 + 0.375 * level seconds: 0.75 at level 0 and 1.5 at level 2.
                    if (stateTimer >= 0.75f + (level * 0.375f))
                    {
                        SetState(LaserState.Cooling);
                    }
                }
                else if (laserState == LaserState.Cooling)
                {
                    // After firing, the beam thins from 14 to 0 over a quarter second.
                    float t = MoreMath.Clamp(stateTimer * 4, 0, 1);
                    beamSpr[i].Size = new Vector2(dist, MoreMath.Lerp(14, 0, t));
               }
            }

            // Segment sprites past the end of the path are hidden.
            for (int i = fireBeamEnd; i < fireBeamSegments.Length; ++i)
            {
                beamSpr[i].Alpha = 0;
            }


            if (laserState == LaserState.Fire)
            {
                damageTimer += delta;
                if (damageTimer >= 0.25f)
                {
                    damageTimer = 0;
                    DoDamageForLaser();
                }
            }
        }

        /// <summary>
        /// Tests the ray against the object's box and, if it is crossed within dist, applies this
        /// slot's attack for the current level. Structures credit the damage to this player. A
        /// crossing within dist reports true whichever type the object is.
        /// </summary>
        bool TryDamageObject(GameObj obj, Ray ray, float dist)
        {
            BoundingBox bbox = obj.BBox;
            
            float? rayDist = bbox.Intersects(ray);

            if (rayDist.HasValue && (float)rayDist < dist)
            {
                if (obj.IsType(CannonObjType.Structure) == true)
                    ((obj as Structure)).TakeDamage(slot.GetAttack(level), playerID);
                if (obj.IsType(CannonObjType.MassiveMissile) == true)
                    ((obj as MassiveMissile)).TakeDamage(slot.GetAttack(level));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Damage comes only from the last segment of the path, cast from its start sprite for the
        /// segment's length. Enemy structures are those of player (playerID + 1) % 2, so 0 hits 1
        /// and 1 hits 0. Enemy-owned massive missiles are tested as well.
        /// </summary>
        void DoDamageForLaser()
        {
            Vector2 dir = fireBeamSegments[beamEnd] - fireBeamSegments[beamEnd-1];
            float maxDist = dir.Length();

            dir /= maxDist;

            bool dirtyTerrain = false;

            //for now, just check the structures of the player you are shooting at
            Ray ray = new Ray(new Vector3(beamSpr[beamEnd-1].Position, 0), new Vector3(dir, 0));
            int other = (playerID + 1) % 2;
            System.Collections.Generic.List<GameObj> enemyStructs = Structure.PlayerMap[other].Structures;
            for (int i = 0; i < enemyStructs.Count; ++i)
            {
                if (TryDamageObject(enemyStructs[i], ray, maxDist) == true)
                {
                    dirtyTerrain = true;
                }
            }
            System.Collections.Generic.List<GameObj> enemyMissiles = GOUpdater.GetAllObjsByType(CannonObjType.MassiveMissile);
            for (int i = 0; i < enemyMissiles.Count; ++i)
            {
                if ((enemyMissiles[i] as MassiveMissile).ownerID != playerID)
                {
                    if (TryDamageObject(enemyMissiles[i], ray, maxDist) == true)
                    {
                        dirtyTerrain = true;
                    }
                }
            }

            // The body runs once and spawns a single impact effect at the beam's end.
            for (int i = 0; i < 1; ++i)
            {
                GEffect fx = GEffect.LoadEffectFromFile("Content/Effects/shotexplode2.txt", Game1.content);
                fx.Z = Terrain.BaseZ + 0.105f;
                fx.Position = fireBeamSegments[beamEnd];
                fx.Show();
                fx.Start();
                fx.Release();

                // Impact scale grows with level: 35 / 60 * 1.5 = 0.875 at level 0 and 55 / 60 *
                // 1.5 = 1.375 at level 2, clamped to 0.55 to 10.
                float mDist = 35 + level*10;
                float fScale = 1;
                if (mDist > 0)
                {
                    fScale = ((mDist / 60)) * 1.5f;
                }
                fx.Scale = new Vector2(MoreMath.Clamp(fScale, 0.55f, 10f));
                SoundMgr.PlaySound("Sound/shothit", 0.9f, Game1.RandMinMax(-0.5f, 0.5f));


            }

            // Terrain is carved at the beam's end with a radius of 35 + 10 * level and a second
            // value 1.25 times that. dirtyTerrain is set when any destruction occurs.
            if (TerrainLandBlaster.AddDestruction(fireBeamSegments[fireBeamEnd], 35 + level * 10, (35 + level * 10) * 1.25f, playerID) > 0)
                dirtyTerrain = true;

            SoundMgr.PlaySound("Sound/laserblast", 1, Game1.RandMinMax(-0.05f, 0f) - level * 0.1f);

            // The end point is pushed onward: to the next terrain hit within 512 units, or
            // otherwise 1024 units further along the beam.
            Vector2 res = new Vector2();
            if (Terrain.LinearCast(fireBeamSegments[beamEnd], fireBeamSegments[beamEnd] + dir * 512, out res, null, 12, 12, false) == true)
            {
                fireBeamSegments[beamEnd] = res;
            }
            else
            {
                fireBeamSegments[beamEnd] += dir * 1024;
            }

        }

        /// <summary>
        /// Player 0 starts aiming right and every other player left.
        /// </summary>
        public override void OnFirstUpdate()
        {
            if (playerID == 0)
                laserDir = new Vector2(1, 0);
            else
                laserDir = new Vector2(-1, 0);
            base.OnFirstUpdate();
        }
        /// <summary>
        /// Aim turns only while cooling. The stick's Y is negated, then the stick direction scaled
        /// by 2 * lastDelta is added and the result normalized, so the beam turns gradually. For
        /// example, aim (1, 0) with the stick at (0, 1) and delta 0.016 gives (1, -0.032) before
        /// normalizing.
        /// </summary>
        public override void ProcessInput()
        {
            if (laserState == LaserState.Cooling)
            {
                Vector2 rotDir = Vector2.Zero;
                rotDir = Game1.input.GetLeftStickDir(Structure.PlayerMap[playerID].InputDevice);
                rotDir.Y = -rotDir.Y;
                if (rotDir != Vector2.Zero)
                {
                    laserDir += rotDir * lastDelta * 2;
                    laserDir.Normalize();
                }

            }




            base.ProcessInput();
        }

        /// <summary>
        /// Hides every sprite this tower owns and disposes the charge effect before the base
        /// shutdown runs.
        /// </summary>
        public override void Shutdown()
        {
            laserLight.Hide();
            capUI.Hide();
            rod.Hide();
            halo.Hide();
            laserCharge.Dispose();
            rod.Hide();
            rodhighlight.Hide();

            for (int i = 0; i < beamSpr.Length; ++i)
            {
                beamSpr[i].Hide();
            }
            for (int i = 0; i < beamUI.Length; ++i)
            {
                beamUI[i].Hide();
            }
            base.Shutdown();
        }

    }
}
