/*
 * Runs a player's commander: a game object with health, two life states and per-frame movement
 * bookkeeping. Damage goes through the Life setter, which flashes an overlay sprite, gives the
 * owner special power and delays regeneration. Update heals the commander inside friendly
 * territory. On death it pays gold to the other player and switches to Resetting, then respawns at
 * the headquarters after a timer that grows with each death. Update also applies and decays
 * knockback in shotVel, records and clears the direction set through SetMoveDir or
 * SetMoveDirTowards, and clamps position to a scaled world box. OnFirstUpdate must run before the
 * Life setter or Update, because both use the overlay it creates.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    class Commander : GameObj
    {
        /// <summary>
        /// Alive is normal play; Resetting holds the commander at its headquarters until resetTimer
        /// runs out.
        /// </summary>
        public enum SubState
        {
            Alive,
            Resetting
        }

        /// <summary>
        /// Answers true for the commander type and passes every other type to GameObj, so type
        /// checks match the whole hierarchy.
        /// </summary>
        public override bool IsType(int type)
        {
            if (type == CannonObjType.Commander)
            {
                return ( true );
            }

            return base.IsType(type);
        }

        public BuffManager buffs = new BuffManager();
        public bool DoMovement = true;
        public bool DisableCannon = true;
        public bool AllowReset = true;

        /// <summary>
        /// Respawn delay in seconds for the next death. Each death adds one, and Reset sets it back
        /// to 5, which is below this initial 7.
        /// </summary>
        public float maxResetTime = 7;

        public Sprite buildingCarryImage;        
        public int playerID;

        protected World world;
        protected Sprite damageFlasher;
        protected float totalTime;
        /// <summary>
        /// The setter caps life at the static baseMaxLife, while respawn and Reset restore the
        /// per-instance maxLife.
        /// </summary>
        protected float life = baseMaxLife;
        public float maxLife = baseMaxLife;

        public static float baseMaxLife = 5;
        public float scaleMod = 1.0f;

        private Vector2 baseScale;
        protected SubState subState = SubState.Alive;

        /// <summary>
        /// Seconds left before regeneration may start; every hit sets it to 5.
        /// </summary>
        private float rechargeLifeTime = 0.0f;
        protected float resetTimer = 0.0f;
        /// <summary>
        /// Counts down each Update and is set to 2 on respawn. Life changes are ignored while it is
        /// zero or positive.
        /// </summary>
        protected float invulnerabilityTime = 0.0f;
        public Vector2 terrainColliderOffset = Vector2.Zero;
        
        protected float terrainPushStrength = 1.0f;
        public float lastPenetrationDepth = 0;
        public Vector2 lastNormal = Vector2.Zero;
        protected float lastLen = 0;
        public Vector2 lastMoveDir = Vector2.Zero;
        /// <summary>
        /// Knockback velocity that Update adds to position and then eases toward zero.
        /// </summary>
        public Vector2 shotVel = Vector2.Zero;

        List<GameObj> list = new List<GameObj>(100);

        /// <summary>
        /// Direction for the current frame only: Update copies it to lastMoveDir and then clears
        /// it, so a controller must set it again every frame.
        /// </summary>
        protected Vector2 moveDir = Vector2.Zero; 

        public Commander(int p)
        {
            world = WorldManager.world;
            playerID = p;
        }

        public override void OnFirstUpdate()
        {
            // Copies the commander's sprite to make the additive damage overlay; baseScale is
            // taken here as the target for scale easing.
            damageFlasher = new Sprite((renderable as Sprite));
            damageFlasher.Alpha = 0;
            baseScale = renderable.Scale;
            base.OnFirstUpdate();
        }

        public override void Shutdown()
        {
            if (damageFlasher != null)
            {
                damageFlasher.Hide();
            }

            base.Shutdown();
        }

        public SubState State { get { return subState; } }

        public float Life
        {

            get { return life; }
            // Any assignment, heals included, is dropped until invulnerabilityTime falls below
            // zero. A drop from 5 to 3 lights the overlay, shows a marker of 2, gives the owner
            // 0.5 special power and restarts the 5-second regeneration delay.
            set
            {
                if (invulnerabilityTime < 0)
                {
                    if (value < life)
                    {
                        damageFlasher.Alpha = 255;
                        DamageMarkerUI.Activate((int)(life - value), maxLife, renderable.Center);

                        if (Structure.PlayerMap.ContainsKey(this.playerID))
                        {
                            Structure.PlayerMap[this.playerID].AddSpecialPower((life - value) * 0.25f);
                        }

                        rechargeLifeTime = 5.0f;
                    }

                    life = value;

                    // The cap is the static baseMaxLife, not the per-instance maxLife.
                    if (life > baseMaxLife)
                    {
                        life = baseMaxLife;
                    }
                }
            }
        }

        public float pushRadiusMul = 1;
        public float maxSpeedMod = 1;
        public float shotDamageMod = 1;

        public override void Update(float delta)
        {
            base.Update(delta);
            totalTime += delta;
            invulnerabilityTime -= delta;

            Player p = null;
            Structure.PlayerMap.TryGetValue(this.playerID, out p);
            
            switch(subState)
            {
                case SubState.Alive:
                    {                        
                        rechargeLifeTime -= delta;
                        
                        // Healing goes through the Life setter at 2 per second, so it keeps the
                        // cap and invulnerability rule. It needs the owner to be registered and
                        // the position to be inside that player's territory.
                        if (rechargeLifeTime < 0 && p != null && p.IsInTerritory(this.Position))
                        {
                            this.Life += delta * 2.0f;
                        }

                        // Hidden while the owner has any structure selected other than the
                        // headquarters.
                        if (p != null && p.SelectedStructure != null && p.SelectedStructure.key != Structure.Key.HeadQuarters)
                        {
                            this.renderable.Alpha = 0;
                        }
                        else
                        {
                            this.renderable.Alpha = 255;
                        }

                        // Eases scale toward baseScale times scaleMod, covering a fraction
                        // delta*10 of the gap each frame.
                        renderable.Scale = Vector2.Lerp(renderable.Scale, baseScale * scaleMod, delta * 10);

                        if (life <= 0)
                        {
                            GEffect burstEffect = GEffect.LoadEffectFromFile("Content/Effects/buildingexplode.txt", Game1.content);
                            burstEffect.Position = this.renderable.Center;
                            burstEffect.Show();
                            burstEffect.Start();
                            burstEffect.Z = renderable.Z + 0.1f;
                            SoundMgr.PlaySound("Sound/replaceBuildingExplode");

                            // Two players are assumed: 0 maps to 1 and 1 maps to 0.
                            int otherP = (playerID + 1) % 2;
                            // With maxResetTime 7 this is 66. The opponent gains 66 gold at this
                            // position, and the owner loses 33 and gains 2.5 special power. Each
                            // death raises maxResetTime by one, so the next death pays 2 less and
                            // respawns 1 second later.
                            float val = (80) - (maxResetTime * 2);

                            if (Structure.PlayerMap.ContainsKey(otherP))
                            {
                                Structure.PlayerMap[otherP].AddGold(val, true, Position);
                            }
                            if (Structure.PlayerMap.ContainsKey(playerID))
                            {
                                Structure.PlayerMap[playerID].AddGold(-val * 0.5f);
                                Structure.PlayerMap[playerID].AddSpecialPower(baseMaxLife * 0.5f);
                            }

                            resetTimer = maxResetTime;
                            maxResetTime = maxResetTime + 1;
                            subState = SubState.Resetting;
                        }

                        break;
                    }
                case SubState.Resetting:
                    {
                        // Without AllowReset the timer is frozen and the commander stays in
                        // Resetting.
                        if (this.AllowReset)
                        {
                            resetTimer -= delta;

                            // PlayerMap is indexed directly, so the owner must be registered while
                            // resetting. The commander is pinned to the headquarters, or to the
                            // start position if no headquarters exists.
                            Vector2 pos = Structure.PlayerMap[playerID].StartPosition;
                            Structure s = Structure.PlayerMap[playerID].GetStructure(Structure.Key.HeadQuarters);

                            if (s != null)
                            {
                                pos = s.Position;
                            }

                            this.Position = pos;

                            if (resetTimer < 0)
                            {
                                subState = SubState.Alive;
                                // Restores maxLife directly, bypassing the setter and its
                                // baseMaxLife cap, and adds 2 seconds in which life changes are
                                // ignored.
                                life = maxLife;
                                invulnerabilityTime = 2.0f;
                            }
                        }
                        
                        break;
                    }
            }

            // Knockback applies in both states; each frame the Lerp removes a fraction delta*7 of
            // shotVel.
            this.Position = this.Position + shotVel * delta;
            shotVel = Vector2.Lerp(shotVel, Vector2.Zero, delta * 7);            

            damageFlasher.Visible = this.renderable.ShouldRender();
            damageFlasher.Position = renderable.Position;
            damageFlasher.BlendMode = BlendMode.Additive;

            // The overlay stays half lit during invulnerability; otherwise a hit flash fades out.
            if (invulnerabilityTime > 0)
            {
                damageFlasher.Alpha = 125;
            }
            else
            {
                damageFlasher.Alpha = (byte)MoreMath.Lerp(damageFlasher.Alpha, 0, delta * 8); 
            }

            damageFlasher.Z = renderable.Z + 0.01f;
            damageFlasher.DrawIterations = 15;

            // Read before moveDir is cleared, so these fields describe the frame that just ran.
            lastLen = moveDir.Length();

            lastMoveDir = moveDir;
            moveDir = Vector2.Zero;

            BoundingBox box = WorldManager.world.BBox;

            // In a campaign, players other than 0 are clamped to the world box scaled by 1.2;
            // everyone else uses a box scaled by 0.95. The Z factor stays 1, so only X and Y
            // change.
            if (GameState.Active is CampaignState && this.playerID != 0)
            {
                box = MoreMath.Scale(box, new Vector3(1.2f, 1.2f, 1.00f));
            }
            else
            {
                box = MoreMath.Scale(box, new Vector3(0.95f, 0.95f, 1.00f));
            }

            Position = MoreMath.ClampPointTo(Position, box);
        }

        /// <summary>
        /// Restores stats for a new round. Life is set directly, and invulnerabilityTime, scaleMod
        /// and shotVel are left unchanged.
        /// </summary>
        public void Reset()
        {
            subState = SubState.Alive;
            life = maxLife;
            pushRadiusMul = 1;
            maxResetTime = 5;
            maxSpeedMod = 1;
            shotDamageMod = 1;
            DisableCannon = true;
            AllowReset = true;
            buffs.Clear();
        }

        public override void OnFirstCollision(GameObj obj)
        {
            base.OnFirstCollision(obj);
        }

        public override void OnLastCollision(GameObj obj)
        {
            base.OnLastCollision(obj);
        }

        public Vector2 GetCollisionPosition()
        {
            return Position + terrainColliderOffset;
        }

        public override void DoCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Treasure))
            {
                // Treasure counts only while Alive and only after it has existed for more than
                // half a second. The integer form of its value is credited as gold, and the
                // treasure is marked for deletion.
                if (subState == SubState.Alive && (obj as Treasure).timeAlive > 0.5f)
                {
                    Structure.PlayerMap[playerID].AddGold((int)(obj as Treasure).Value, true, Position);
                    obj.Delete = true;
                    // Small treasure plays quieter with a raised pitch; other values play louder
                    // with a lowered pitch.
                    if ((obj as Treasure).Value == Treasure.ValueType.Small)
                    {
                        SoundMgr.PlaySound("Sound/clink", 0.35f, Game1.RandMinMax(0, 0.5f));
                    }
                    else
                    {
                        SoundMgr.PlaySound("Sound/clink", 0.45f, Game1.RandMinMax(-0.5f, 0));
                    }
                }
            }

            base.DoCollision(obj);
        }

        /// <summary>
        /// Produces no shot at this level; derived commanders override it.
        /// </summary>
        public virtual Shot Fire(Structure.Key k)
        {
            return null;
        }
        /// <summary>
        /// Zero vectors are ignored, so they cannot clear a direction already set this frame.
        /// </summary>
        internal void SetMoveDir(Vector2 m)
        {
            if (m.LengthSquared() > 0)
            {
                moveDir = m;
            }
        }

        /// <summary>
        /// Uses the normalized offset to the point; a commander already at the point gets a zero
        /// direction.
        /// </summary>
        public void SetMoveDirTowards(Vector2 pos)
        {
            Vector2 dir = pos - this.Position;
            if (dir.LengthSquared() > 0)
            {
                dir.Normalize();
            }
            this.moveDir = dir;
        }

        /// <summary>
        /// One fifth of the sprite width times pushRadiusMul; a width of 64 gives 12.8.
        /// </summary>
        internal float GetPushRadius()
        {
            return this.renderable.Size.X * 0.2f * pushRadiusMul;
        }
    }
}
