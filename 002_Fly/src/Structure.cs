/*
 * Models a player-owned building that is constructed over time, cools down between activations,
 * can be upgraded and paid for, falls under gravity, takes damage and is destroyed. BuildFromSlot
 * creates the concrete subclass for a definition slot, then binds it to a player through the
 * static PlayerMap that every structure shares. After construction, Init starts the build and
 * OnFirstUpdate snaps the structure onto the terrain. Update then runs each frame for buffs,
 * cooldown, build progress, visuals, falling and death, and Shutdown releases the attached
 * sprites, effects and the player registration. TakeDamage and DoCollision feed damage in from
 * outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Fly
{
    /// <summary>
    /// Subclasses hook in through the virtual members: UpgradeStructureInternal runs after each
    /// level gain, TryActivateActiveSlot performs the paid action, and TakeDamage, SetPlayerID,
    /// Select and Deselect may be extended.
    /// </summary>
    class Structure : GameObj
    {
        /// <summary>
        /// BuildFromSlot constructs a structure for 19 of these values. Every other value,
        /// including None, makes it return null.
        /// </summary>
        public enum Key
        {
            None,
            Laser,
            SapperSchool,
            RepairCenter,
            Mine,
            CannonTower,
            MissileTower,
            InverseTower,
            CounterBattery,
            ShieldTower,
            DrillTower,
            DrillShot,
            NormalShot,
            FireworkShot,
            RollingShotTower,
            RollingShot,
            LargeShot,   
            FrostShot,
            DummyShot,
            ShieldShot,
            InverseShot,
            BomberPad,
            Bank,
            ThrowRope,
            HeadQuarters,
            FrostTower,
            MineCamp,
            LaserTower,
            SapperShot,
            Outpost,
            ReloadBalloon,
            MassiveMissile,
            MountainMaker,
            MakeMountainShot,
        }

        /// <summary>
        /// Copied from the definition slot in the constructor. Update, TakeDamage and the selection
        /// pulse compare it against HeadQuarters for special handling.
        /// </summary>
        public Key key = Key.None;

        /// <summary>
        /// Supplies the cooldown and activation cost. SetPlayerID replaces it with the same-named
        /// slot of the owning player, and a null slot makes CoolDownTime 0.
        /// </summary>
        protected Slot slot = null;
        protected int playerID = 0;
        /// <summary>
        /// Supplies life per level, the upgrade cost and the demolish value. SetPlayerID rebinds it
        /// by name just like slot.
        /// </summary>
        private Slot definitionSlot = null;

        /// <summary>
        /// Shared by every structure. Each lookup of an owner or enemy goes through this map by
        /// integer player id.
        /// </summary>
        static Dictionary<int, Player> playerMap = new Dictionary<int, Player>();

        public ClockUI coolDownUI;
        protected Sprite foundation;
        public UIBar lifeBar;
        public bool overrideShowLifeBar = false;
        public Territory territory;

        private Sprite buildSite = null;

        public Sprite selectionFlasher;
        public Sprite damageFlasher;

        /// <summary>
        /// Init sets it to 0.85. Construction grows the sprite's height from 0 up to this scale,
        /// and once the structure is built Update eases the scale back toward it.
        /// </summary>
        public Vector2 finalScale;
        /// <summary>
        /// Seconds of construction. Init halves it when the owner's commander has the
        /// ConstructionSpeed buff.
        /// </summary>
        protected float maxBuildTime = 4.0f;
        protected float buildTime = 0.0f;
        protected bool doneBuilding = false;

        /// <summary>
        /// Grows while the structure is airborne and is applied as damage on landing. Supported is
        /// true only while it is zero or less.
        /// </summary>
        float fallDamage = 0.0f;
        float fallMultiplier = 1.0f;
        float currGroundTimeTest = 0.0f;
        float groundTimeTest = 0.2f;

        protected float totalTime = 0.0f;

        protected float upgradeTime = 4.0f;
        /// <summary>
        /// -1000 is a resting value far below zero. IsUpgrading is true only while this is
        /// positive, and Deselect puts it back.
        /// </summary>
        float upgradeTimer = -1000.0f;

        float upgradeSoundTimer = 0.0f;

        float wiggleTime = 0.0f;

        /// <summary>
        /// Holds last frame's IsReady so that Update can detect the moment the structure becomes
        /// ready.
        /// </summary>
        bool wasReady = true;

        public bool Selectable = true;
        public bool DoGravity = true;
        public bool allowDemolish = true;

        protected float life = 10;
        protected float maxLife = 10;

        protected bool selected = false;
        protected float selectTime = 0.0f;

        float buildEffectTimer = 0.0f;

        public BuffManager buffs = new BuffManager();

        protected int level = 0;

        GEffect upgradeEffect = null;

        public float buildingRotation = 0;
        protected Vector2 buildingNormal = new Vector2(0,1);

        public bool destroyOnOverlap = true;

        /// <summary>
        /// The constructor fills one entry per array slot, and Update drives entry 0 as the
        /// heavy-damage effect.
        /// </summary>
        GEffect[] damageEffects = new GEffect[1];

        float damageSndTimer = 0.0f;

        /// <summary>
        /// -1 means nobody has damaged the structure yet. Landing damage is credited to this owner.
        /// </summary>
        int lastDamageGiver = -1;

        /// <summary>
        /// Number of damage flash pulses still to play. Update re-triggers the flasher each time it
        /// fades below alpha 25.
        /// </summary>
        int damageFlashes = 0;

        float burnDamageTimer = 0.0f;

        /// <summary>
        /// UpdateBuffs recomputes both modifiers every frame. timeMod scales how fast
        /// currCoolDownTime advances, and coolDownMod multiplies the slot cooldown.
        /// </summary>
        protected float timeMod = 1.0f;
        public float coolDownMod = 1.0f;
        /// <summary>
        /// The structure counts as ready whenever this exceeds CoolDownTime. Init rewinds it while
        /// building, and Upgrade or build completion set it to float.MaxValue.
        /// </summary>
        public float currCoolDownTime = 100.0f;

        /// <summary>
        /// Accumulates only while the structure is not ready. GetEfficiency divides it by
        /// totalTime.
        /// </summary>
        protected float activeTime = 0.0f;

        /// <summary>
        /// True only for the Outpost and ReloadBalloon keys.
        /// </summary>
        public static bool IsFloating(Key k)
        {
            return k == Key.Outpost || k == Key.ReloadBalloon;
        }

        /// <summary>
        /// Several keys share AttackTower. An unmatched key returns null without touching any
        /// player. SetPlayerID runs after construction so that the slots are rebound to that player
        /// and the structure is registered with it.
        /// </summary>
        public static Structure BuildFromSlot(Slot definitionSlot, int playerIndex)
        {
            Structure structure = null;
            switch (definitionSlot.key)
            {
                case Structure.Key.DrillTower:
                    structure = new DrillTower(definitionSlot);
                    break;
                case Structure.Key.MassiveMissile:
                    structure = new MassiveMissileBase(definitionSlot);
                    break;
                case Structure.Key.ReloadBalloon:
                    structure = new ReloadBalloon(definitionSlot);
                    break;
                case Structure.Key.FrostTower:
                    structure = new FrostTower(definitionSlot);
                    break;
                case Structure.Key.LaserTower:
                    structure = new LaserTower(definitionSlot);
                    break;
                case Structure.Key.Bank:
                    structure = new Bank(definitionSlot);
                    break;
                case Structure.Key.Outpost:
                    structure = new TerritoryMarker(definitionSlot);
                    break;
                case Structure.Key.MineCamp:
                    structure = new GoldMine(definitionSlot);
                    break;
                case Structure.Key.SapperSchool:
                    structure = new DemolisherCamp(definitionSlot);
                    break;
                case Structure.Key.RepairCenter:
                    structure = new RepairCenter(definitionSlot);
                    break;
                case Structure.Key.CannonTower:
                    structure = new AttackTower(definitionSlot);
                    break;
                case Structure.Key.MissileTower:
                    structure = new AttackTower(definitionSlot);
                    break;
                case Structure.Key.RollingShotTower:
                    structure = new AttackTower(definitionSlot);
                    break;
                case Structure.Key.ShieldTower:
                    structure = new ShieldTower(definitionSlot);
                    break;
                case Structure.Key.InverseTower:
                    structure = new AttackTower(definitionSlot);
                    break;
                case Structure.Key.Mine:
                    structure = new Mine(definitionSlot);
                    break;
                case Structure.Key.HeadQuarters:
                    structure = new Headquarters(definitionSlot);
                    break;
                case Structure.Key.BomberPad:
                    structure = new BomberPad(definitionSlot);
                    break;
                case Structure.Key.MountainMaker:
                    structure = new MountainMaker(definitionSlot);
                    break;
            }
            if (structure != null)
            {
                structure.SetPlayerID(playerIndex);
            }
            return structure;
        }

        /// <summary>
        /// Assigning here does not rebind the slot to the owner the way SetPlayerID does.
        /// </summary>
        public Slot ActiveSlot
        {
            get { return slot; }
            set { slot = value; }
        }

        public Player GetPlayer()
        {
            return GetPlayer(playerID);
        }

        /// <summary>
        /// Returns null when the id is not in PlayerMap.
        /// </summary>
        public static Player GetPlayer(int id)
        {
            Player player = null;
            Structure.PlayerMap.TryGetValue(id, out player);
            return player;
        }

        /// <summary>
        /// Assumes a two-player game: id 0 gives 1 and id 1 gives 0.
        /// </summary>
        public Player GetEnemyPlayer()
        {
            return GetPlayer((playerID + 1) % 2);
        }

        public static Dictionary<int, Player> PlayerMap
        {
            get { return Structure.playerMap; }
            set { Structure.playerMap = value; }
        }

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Structure)
            {
                return true;
            }
            return base.IsType(type);
        }

        public int PlayerID { get { return playerID;} }

        public Slot DefinitionSlot
        {
            get { return definitionSlot; }
        }
        /// <summary>
        /// The old player is read before playerID changes so that it can be unregistered. If the
        /// new id is missing from PlayerMap, only playerID changes: the slots keep their current
        /// instances and no player registers the structure.
        /// </summary>
        public virtual void SetPlayerID(int p)
        {
            Player oldPlayer = GetPlayer();

            playerID = p;
            Player player = null;
            PlayerMap.TryGetValue(p, out player);
            if (player != null)
            {
                if (definitionSlot != null)
                {
                    // Each player owns its own slot instances, so the definition is looked up
                    // again by name in the new owner's set.
                    definitionSlot = GetPlayer().FindSlotByName(definitionSlot.name);
                }
                if (slot != null)
                {
                    slot = GetPlayer().FindSlotByName(slot.name);
                }

                if (oldPlayer != null && oldPlayer != player)
                {
                    oldPlayer.RemoveStructure(this);
                }

                player.AddStructure(this);
            }
        }

        /// <summary>
        /// Life starts at the level-0 value from the definition slot. The territory is handed to
        /// GOUpdater at once, but its Radius is set to FinalRadius only by Init or by later code.
        /// </summary>
        public Structure(Slot defSlot)
        {

            lifeBar = new UIBar(new Color(50, 255, 50), true);
            foundation = new Sprite();

            if (defSlot != null)
            {
                key = defSlot.key;
                definitionSlot = defSlot;
            }

            for (int i = 0; i < damageEffects.Length; i++)
            {
                if (i == 0)
                {
                    damageEffects[i] = GEffect.LoadEffectFromFile("Content/Effects/structureheavydamage.txt", Game1.content);
                }
                if (i == 1)
                {
                    damageEffects[i] = GEffect.LoadEffectFromFile("Content/Effects/structureheavydamage.txt", Game1.content);
                }
                // Each effect is layered 0.01 further above Terrain.BaseZ per index, and it is
                // stopped and hidden until Update needs it.
                damageEffects[i].Z = Terrain.BaseZ + 0.1f + 0.01f * i;
                damageEffects[i].Stop();
                damageEffects[i].Hide();
            }

            if (defSlot != null)
            {
                life = defSlot.GetLife(level);
                maxLife = defSlot.GetLife(level);
            }

            coolDownUI = new ClockUI();
            territory = new Territory();
            territory.FinalRadius = ContourUI.buildWidth * 2.5f;
            GOUpdater.Add(territory);

            buildSite = new Sprite("Buildings/construction");
        }

        /// <summary>
        /// Upgrades are forced, so they skip cost and the FullyBuilt check, and they are applied
        /// before the PlayerID key is read. The count is clamped, so "5" yields 2 upgrades.
        /// int.Parse throws on non-numeric text.
        /// </summary>
        public override void SetProperties(Dictionary<string, string> props)
        {
            string s;
            if (props.TryGetValue("UpgradeLevel", out s))
            {
                int upgrades = MoreMath.Clamp(int.Parse(s), 0, MaxLevel());
                for (int i = 0; i < upgrades; i++)
                {
                    Upgrade(true);
                }
            }
            base.SetProperties(props);

            if (props.TryGetValue("PlayerID", out s))
            {
                SetPlayerID(int.Parse(s));
            }
        }

        /// <summary>
        /// Writes the two keys that SetProperties reads back. Dictionary.Add throws if either key
        /// is already present.
        /// </summary>
        public override void GatherProperties(ref Dictionary<string, string> props)
        {
            props.Add("UpgradeLevel", level.ToString());
            props.Add("PlayerID", playerID.ToString());
            base.GatherProperties(ref props);
        }

        /// <summary>
        /// Starts construction. A positive buildTime drops life to 40% of MaxLife and rewinds the
        /// cooldown by the build duration. A non-positive buildTime, which is only possible if it
        /// was set negative beforehand, finishes the build at once with the full territory radius.
        /// </summary>
        public override void Init()
        {
            finalScale = new Vector2(0.85f);
            if(GetPlayer() != null)
            {
                if (GetPlayer().commander != null)
                {
                    if (GetPlayer().commander.buffs.IsBuffActive(Buff.Type.ConstructionSpeed))
                    {
                        maxBuildTime *= 0.5f;
                    }
                }
            }

            buildTime = buildTime + maxBuildTime;
            if (buildTime > 0.0f)
            {
                life = MaxLife * 0.4f;
                currCoolDownTime = CoolDownTime - maxBuildTime;
            }
            else
            {
                doneBuilding = true;
                territory.Radius = territory.FinalRadius;
            }

            // The flashers are created only when no earlier code has supplied them.
            if (damageFlasher == null)
            {
                damageFlasher = new Sprite();
                damageFlasher.Show();
                damageFlasher.Alpha = 0;
            }
            if (selectionFlasher == null)
            {
                selectionFlasher = new Sprite();
                selectionFlasher.Show();
                selectionFlasher.Alpha = 0;
            }

            base.Init();
        }

        /// <summary>
        /// Assumes renderable is a Sprite, because the flashers copy its texture. The ray runs from
        /// 5 units above to 100 below so that a structure placed slightly off the ground lands on
        /// the surface.
        /// </summary>
        public override void OnFirstUpdate()
        {
            damageFlasher.SetTexture((renderable as Sprite).TextureName);
            selectionFlasher.SetTexture((renderable as Sprite).TextureName);

            if (GetPlayer() != null)
            {
                GetPlayer().AddStructure(this);
            }

            Vector2 colPoint = Vector2.Zero;
            if (DoGravity)
            {
                //move the structure down into the ground from outside
                if (Terrain.LinearCastAccurate(Position + new Vector2(0, -5), Position + new Vector2(0, 100), out colPoint))
                {
                    Position = colPoint;
                }
            }

            base.OnFirstUpdate();
        }

        public bool FullyBuilt
        {
            get { return doneBuilding; }
        }

        public bool Supported
        {
            get { return fallDamage <= 0.0f; }
        }

        /// <summary>
        /// The steps run in this order: buffs, cooldown and ready cue, upgrade effect, life bar,
        /// base update, build progress, tint, flashers, gravity, damage effects, foundation, and
        /// death.
        /// </summary>
        public override void Update(float delta)
        {
            // Runs first so that timeMod and coolDownMod are current before the cooldown advances.
            UpdateBuffs(delta);

        
            selectTime += delta;

            territory.PlayerID = playerID;
            territory.Position = Position;

            coolDownUI.Z = 0.8f;
            coolDownUI.SetPosition(Position - new Vector2(0f, renderable.Size.Y * 0.25f));


            // Bonus cooldown display applies only while the structure is cooling down after
            // construction and the match is not won.
            bool useBonusCooldown = true;
            if (IsReady == true || FullyBuilt == false || PlayingState.winConditionMet == true)
            {
                useBonusCooldown = false;
            }
            bool highlighted = false;
            if (GetPlayer() != null && GetPlayer().HighlightedStructure == this)
            {
                highlighted = true;
            }
            coolDownUI.Update(delta, playerID, currCoolDownTime, CoolDownTime, useBonusCooldown != false, highlighted);
            // A Disable buff makes timeMod 0, which freezes the cooldown.
            currCoolDownTime += delta * timeMod;
            // Fires once, on the frame the structure becomes ready. The cue is louder when the
            // player has this structure highlighted.
            if (IsReady && !wasReady && slot != null && GetPlayer() != null)
            {
                if (highlighted)
                {
                    this.GetPlayer().PlaySound("Sound/structureReady", 0.75f);
                }
                else
                {
                    this.GetPlayer().PlaySound("Sound/structureReady", 0.2f);
                }
                GEffect e = GEffect.LoadEffectFromFile("Content/Effects/structureready.txt", Game1.content);
                e.Z = renderable.Z - 0.0001f;
                e.Position = Position - new Vector2(0f, renderable.Size.Y * 0.25f);
                e.Scale = new Vector2(2.0f);
                e.Show();
                e.Start();
                e.Release();
            }
            // For one second after readiness, the selection flasher fades from 255 to 0. At 0.25 s
            // past CoolDownTime, for example, alpha is 191. Later steps in this frame may still
            // override it.
            if (currCoolDownTime > CoolDownTime)
            {
                if (currCoolDownTime < CoolDownTime + 1.0f)
                {
                    float flash = currCoolDownTime - CoolDownTime;
                    float flashAlpha = MoreMath.Lerp(255, 0, MoreMath.Clamp(flash, 0, 1));
                    selectionFlasher.Alpha = (byte)flashAlpha;
                }
            }
            wasReady = IsReady;

            upgradeTimer -= delta;

            upgradeSoundTimer -= delta;
            // The upgrade effect shows throughout construction and until 0.25 s after an upgrade
            // timer expires. The sound repeats every 0.125 s only after the build is done. Its
            // last argument ramps from -1 toward 0: with upgradeTime 4 and upgradeTimer 3 it is
            // -0.75.
            if (upgradeTimer > -0.25f || FullyBuilt == false)
            {
                if (upgradeSoundTimer < 0.0f && FullyBuilt)
                {
                    upgradeSoundTimer = 0.125f;
                    PlayerMap[playerID].PlaySound("Sound/territorygain", 1.0f, MoreMath.Clamp(-1.0f + ((upgradeTime - upgradeTimer) / upgradeTime), -1.0f, 1.0f));
                }
                if (upgradeEffect == null)
                {
                    // Loaded lazily once and then reused; Shutdown disposes it.
                    upgradeEffect = GEffect.LoadEffectFromFile("Content/Effects/upgrading", Game1.content);
                }
                upgradeEffect.Show();
                upgradeEffect.Start();
                if (FullyBuilt == false)
                {
                    upgradeEffect.Position = renderable.Center;
                }
                else
                {
                    upgradeEffect.Position = Position;
                }
                upgradeEffect.Z = Renderable.Z + 0.001f;
                // The effect grows with level, so level 2 gives a scale of 1.75.
                upgradeEffect.Scale = new Vector2(1.25f + (level * 0.25f));
            }
            else
            {
                if (upgradeEffect != null)
                {
                    upgradeEffect.Stop();
                    upgradeEffect.Hide();
                }
            }


            // Visibility is decided in layers: the per-frame override from Build, then selected,
            // highlighted or HQ, then a running progress animation. Leaving PlayingState is
            // checked last so that it always wins.
            lifeBar.Visible = overrideShowLifeBar;

            //lifebar & hack for render level
            renderable.Z = Terrain.BaseZ - 0.05f;
            if (GetPlayer() != null)
            {
                if (GetPlayer().SelectedStructure == this || GetPlayer().HighlightedStructure == this || this is Headquarters)
                {
                    renderable.Z = Terrain.BaseZ - 0.01f;
                    lifeBar.Visible = renderable.ShouldRender();
                }
            }
            if (lifeBar.IsProgressDone() == false)
            {
                lifeBar.Visible = renderable.ShouldRender();
            }
            if (!(GameState.Active is PlayingState))
            {
                lifeBar.Visible = false;
            }

            // Cleared each frame, so Build must set it again to keep the bar visible while
            // constructing.
            overrideShowLifeBar = false;
            lifeBar.SetBaseSize(new Vector2(50f, 18f));
            lifeBar.SetPercent(life, MaxLife);
            lifeBar.SetPosition(Position + new Vector2(0, 5));
            lifeBar.Update(delta);


            damageSndTimer -= delta;

            if (IsReady == false)
            {
                activeTime += delta;
            }

            totalTime += delta;

            base.Update(delta);
 
            buildSite.Position = renderable.Position;
            buildSite.Origin = (renderable as Sprite).Origin;
            buildSite.Z = renderable.Z + 0.01f;
            buildSite.Rotation = renderable.Rotation;
            buildSite.Scale = new Vector2(0.85f);

            buildEffectTimer += lastDelta;

            // Build decrements buildTime and adds life. The sprite height then follows progress:
            // with maxBuildTime 4 and buildTime 1, percent is 0.75 and the scale is (0.85,
            // 0.6375).
            if (buildTime > 0.0f && doneBuilding == false)
            {
                Build(delta);
                buildTime = MoreMath.Clamp(buildTime, 0.0f, maxBuildTime);

                float percent = MoreMath.Clamp(1.0f - (buildTime / maxBuildTime), 0.0f, 1.0f);

                renderable.Scale = Vector2.Lerp(new Vector2(finalScale.X, 0.0f), finalScale, percent);
                buildSite.Show();
            }
            else
            {
                buildSite.Hide();
                // Runs once when construction ends. Setting the cooldown to float.MaxValue makes
                // the structure ready immediately, whatever cooldown remained.
                if (doneBuilding == false)
                {
                    currCoolDownTime = float.MaxValue;
                    GEffect build =  GEffect.LoadEffectFromFile("Content/Effects/build.txt", Game1.content);
                    build.Z = buildSite.Z + 0.1f;
                    build.Position = buildSite.Center;
                    build.Show();
                    build.Scale = new Vector2(0.75f);
                    build.Start();
                    build.Release();

                    doneBuilding = true;
                }
            }

            // Ready structures drift toward black while upgrading and back to white otherwise. A
            // structure that is not ready is drawn flat grey.
            if (IsReady == true)
            {
                if (upgradeTimer > 0.0f)
                {
                    renderable.Color = Color.Lerp(renderable.Color, Color.Black, delta * 4f);
                }
                else
                {
                    renderable.Color = Color.Lerp(renderable.Color, Color.White, delta * 4f);
                }
            }
            else
            {
                renderable.Color = new Color(135, 135, 135, 255);
            }

            selectionFlasher.DrawIterations = 5;
            damageFlasher.DrawIterations = 9;
            // Each pulse relights the flasher after it fades, so N damage flashes produce N
            // visible blinks.
            if(damageFlashes > 0)
            {
                if (damageFlasher.Alpha < 25)
                {
                    damageFlashes--;
                    damageFlasher.Alpha = 255;
                }
            }

            float rot = 0f;
            // While wiggleTime lasts, a pulse-driven offset is added to the rotation. The rotation
            // eases toward the target at delta * 30 per frame.
            if (wiggleTime > 0.0f)
            {
                rot = (MoreMath.Pulse(totalTime * 20.0f) * 0.5f) - 0.25f;
                wiggleTime -= delta;
            }
            renderable.Rotation = MoreMath.Lerp(renderable.Rotation, buildingRotation + rot, delta * 30.0f);
            

            // The flasher copies the renderable's transform each frame so that its additive
            // overlay lines up exactly with the building.
            selectionFlasher.Alpha = (byte)MoreMath.Lerp(selectionFlasher.Alpha, 0, delta * 10);
            selectionFlasher.BlendMode = BlendMode.Additive;
            selectionFlasher.SetTexture((renderable as Sprite).TextureName);
            selectionFlasher.Z = renderable.Z + 0.00011f;
            selectionFlasher.Position = renderable.Position;
            selectionFlasher.Rotation = renderable.Rotation;
            selectionFlasher.SpriteEffects = (renderable as Sprite).SpriteEffects;
            selectionFlasher.Origin = (renderable as Sprite).Origin;
            selectionFlasher.Size = renderable.Size;
            if (GetPlayer() != null && GetPlayer().IsUIVisible == true)
            {
                selectionFlasher.Visible = renderable.ShouldRender();
            }
            else 
            {
                selectionFlasher.Visible = false;
            }

            // The damage flasher fades at delta * 15, faster than the selection flasher's delta *
            // 10.
            damageFlasher.Alpha = (byte)MoreMath.Lerp(damageFlasher.Alpha, 0, delta * 15);
            damageFlasher.BlendMode = BlendMode.Additive;
            damageFlasher.SetTexture((renderable as Sprite).TextureName);
            damageFlasher.Z = renderable.Z + 0.0001f;
            damageFlasher.Position = renderable.Position;
            damageFlasher.Rotation = renderable.Rotation;
            damageFlasher.SpriteEffects = (renderable as Sprite).SpriteEffects;
            damageFlasher.Origin = (renderable as Sprite).Origin;
            damageFlasher.Size = renderable.Size;
            damageFlasher.Visible = renderable.ShouldRender();

            // These alphas replace the fades above. A selected, ready structure is held at 100. A
            // highlighted one pulses between 140 and 200. An idle, ready, selectable non-HQ
            // structure pulses with sin * 200 clamped to 0..175, so it is dark for half of each
            // cycle.
            if (GetPlayer() != null && IsUpgrading() == false)
            {
                if (GetPlayer().SelectedStructure == this)
                {
                    if (IsReady)
                    {
                        selectionFlasher.Alpha = 100;
                    }
                    else
                    {
                        selectionFlasher.Alpha = 0;
                    }
                }
                else if (GetPlayer().HighlightedStructure == this)
                {
                    if (IsReady)
                    {
                        selectionFlasher.Alpha = (byte)(170.0 + Math.Sin(totalTime * 15.0f) * 30);
                    }
                    else
                    {
                        selectionFlasher.Alpha = 0;
                    }
                }
                else if (IsReady == true && Selectable == true && key != Key.HeadQuarters)
                {
                    selectionFlasher.Alpha = (byte)MoreMath.Clamp((float)Math.Sin(totalTime * 2.0f) * 200, 0f, 175f);
                }
            }


            // Player 1's buildings are drawn mirrored.
            if (playerID == 1)
            {
                (renderable as Sprite).SpriteEffects = SpriteEffects.FlipHorizontally;
            }

            Vector2 colPoint = Vector2.Zero;
            if (DoGravity)
            {

                // Nothing solid lies within 5 units below, so the structure falls at 120 units/s.
                // The multiplier gains 1 per second, so one second of falling accumulates about 15
                // fall damage.
                if (Terrain.LinearCast(Position, Position + new Vector2(0, 5), out colPoint) == false)
                {
                    Position += new Vector2(0, 120) * delta;
                    fallMultiplier += (delta * 1.0f);
                    fallDamage += (10.0f * delta * fallMultiplier);
                }
                else
                {
                    // Short drops below 1 damage, roughly a tenth of a second of falling, land
                    // silently. Otherwise the impact blasts the terrain with radius min(fallDamage
                    // * 3.5, 50): 15 damage gives 50. The building then tilts to the surface
                    // normal through the clamped BuildingRotation setter.
                    if (fallDamage > 1f)
                    {
                        TakeDamage(fallDamage, lastDamageGiver);

                        float scale = MoreMath.Clamp(fallDamage * 3.5f, 0f, 50f);

                        TerrainLandBlaster.AddDestruction(Position, scale, scale * 1.5f, playerID);

                        Vector2 normal = Terrain.Normal(colPoint, 10);
                        BuildingRotation = MoreMath.AngleBetweenNormalized(normal, new Vector2(-1, 0)) - MoreMath.PI * 0.5f;

                        GEffect build = GEffect.LoadEffectFromFile("Content/Effects/build.txt", Game1.content);
                        build.Z = renderable.Z + 0.1f;
                        build.Position = Position;
                        build.Show();
                        build.Start();
                        build.Release();
                    }
                    // Reset on every grounded frame, so damage only accumulates over one
                    // continuous fall.
                    fallMultiplier = 1.0f;
                    fallDamage = 0.0f;
                }
            }

            if (life > 0f)
            {
                int t = 0; 
                // Below 40% life the heavy-damage effect runs, and the camera shakes only on the
                // frame it starts. With BurnOnDamage active, the structure takes 2 damage every 5
                // seconds, credited to the enemy.
                if (life < MaxLife * 0.4f)
                {
                    if (damageEffects[t].IsStarted() == false)
                    {
                        ViewContext.Active.camera.Shake(0.25f, 5f);
                    }
                    damageEffects[t].Start();
                    damageEffects[t].Show();

                    if (buffs.IsBuffActive(Buff.Type.BurnOnDamage) == true)
                    {
                        burnDamageTimer += delta;
                        if (burnDamageTimer > 5.0f)
                        {
                            burnDamageTimer = 0.0f;
                            TakeDamage(2.0f, GetEnemyPlayer().ID);
                        }
                    }

                }
                else
                {
                    damageEffects[t].Stop();
                }
                float damageScale = 1.5f;
                if (key == Key.HeadQuarters)
                {
                    // Only the HQ's damage effect grows as it weakens: at 25% life the scale is
                    // 2.25.
                    damageScale += (1.0f - (life / MaxLife));
                }
                damageEffects[t].Scale = new Vector2(damageScale);
                damageEffects[t].Z = renderable.Z - 0.01f;
                damageEffects[t].Position = renderable.Center + new Vector2(0f, -renderable.Size.Y * 0.25f);
            }

            foundation.Visible = renderable.ShouldRender();
            foundation.Z = renderable.Z - 0.001f;
            foundation.Position = renderable.Center  + renderable.Size * new Vector2(0.0f, 0.6f);

            // The stand texture is chosen by sprite width: under 75 is small, 75 up to 150 is
            // normal, 150 and up is large. It is scaled to 95% of that width; at width 100 the
            // normal stand gets the scale 95 / textureWidth.
            float s = renderable.Size.X;
            foundation.SetTexture("Buildings/building_stand_sm");
            if (s >= 75.0f && s < 150.0f)
            {
                foundation.SetTexture("Buildings/building_stand");
            }
            else if (s >= 150.0f)
            {
                foundation.SetTexture("Buildings/building_stand_lg");
            }

            float foundationScale = renderable.Size.X * 0.95f / foundation.textureWidth;
            foundation.Scale = new Vector2(foundationScale);

            // Hiding the renderable makes this block run only once. The number of wreckage pieces
            // is 3 * (level + 1), so 9 at level 2.
            if (life <= 0f && renderable.Visible)
            {
                Delete = true;

                ViewContext.Active.camera.Shake(0.3f, 10f);

                //destruction effects
                renderable.Hide();
                StartEffectAt("Content/Effects/buildingexplode.txt", new Vector2(1.2f + level * 0.15f), 0.0f);
                for (int i = 0; i < damageEffects.Length; i++)
                {
                    damageEffects[i].Stop();
                }
                SoundMgr.PlaySound("Sound/replaceBuildingExplode", 1.0f, 0.1f, 0);

                for (int i = 0; i < 3 * (level + 1); i++)
                {
                    Wreckage w = new Wreckage();
                    w.Renderable.Z = renderable.Z + i * 0.001f;
                    w.Velocity = new Vector2(Game1.RandMinMax(-200, 200), -200);
                    w.Position = new Vector2(Game1.RandMinMax(renderable.BoundingBox.Min.X, renderable.BoundingBox.Max.X), Game1.RandMinMax(renderable.BoundingBox.Min.Y, renderable.BoundingBox.Max.Y));
                    w.Life = 15.0f;
                    GOUpdater.Add(w);
                }   
            }

            if (FullyBuilt)
            {
                renderable.Scale = Vector2.Lerp(renderable.Scale, finalScale, delta * 15f);
            }
        }

        /// <summary>
        /// The effect is placed at a random offset from Center, within ±40% of the width
        /// horizontally and 0 to 40% of the height vertically. The offset is returned so that
        /// callers can place related effects.
        /// </summary>
        protected Vector2 StartEffectAt(string name, Vector2 scale, float delay)
        {
            Vector2 offsetFromCenter = new Vector2(Game1.RandMinMax(-Size.X * 0.4f, Size.X * 0.4f), Game1.RandMinMax(-Size.Y * 0.0f, Size.Y * 0.4f));
            GEffect b = GEffect.LoadEffectFromFile(name, Game1.content);
            b.SetAllDelays(delay);
            b.Z = Terrain.BaseZ + 0.15f;
            b.Scale = scale;
            b.Position = Center + offsetFromCenter;
            b.Show();
            b.Start();
            b.Release();
            return offsetFromCenter;
        }

        /// <summary>
        /// Releases everything the constructor and Init attached: sprites hidden, territory flagged
        /// for deletion, effects disposed. It also unregisters the structure from its player if
        /// that id is still mapped.
        /// </summary>
        public override void Shutdown()
        {
            buildSite.Hide();
            foundation.Hide();
            territory.Delete = true;
            coolDownUI.Shutdown();
            if (upgradeEffect != null)
            {
                upgradeEffect.Dispose();
                upgradeEffect = null;
            }
            lifeBar.Shutdown();
            if (damageFlasher != null)
            {
                damageFlasher.Hide();
            }
            if (selectionFlasher != null)
            {
                selectionFlasher.Hide();
            }

            Player player;
            if (PlayerMap.TryGetValue(playerID, out player))
            {
                player.RemoveStructure(this);
            }

            for (int i = 0; i < damageEffects.Length; i++)
            {
                damageEffects[i].Dispose();
            }

            base.Shutdown();
        }

        /// <summary>
        /// Measures terrain under a box scaled to 0.65 of the width and 0.3 of the height, shifted
        /// down half the sprite height. When less than 30% of that box is covered, it calls
        /// AddDestruction around Position and plays the build effect only if the result is
        /// positive.
        /// </summary>
        public void EvaluateGroundStrength()
        {
            BoundingBox bbox = renderable.BoundingBox;
            bbox = MoreMath.Scale(bbox, new Vector3(0.65f, 0.3f, 1f));
            bbox.Min.Y += renderable.Size.Y * 0.5f;
            bbox.Max.Y += renderable.Size.Y * 0.5f;
            float cov = Terrain.GetCoverage(bbox);
            if (cov < 0.3f)
            {
                if (TerrainLandBlaster.AddDestruction(Position, base.Renderable.Size.X * 0.45f, base.Renderable.Size.X * 0.55f, playerID) > 0)
                {
                    GEffect build = GEffect.LoadEffectFromFile("Content/Effects/build.txt", Game1.content);
                    build.Z = renderable.Z + 0.1f;
                    build.Position = Position;
                    build.Show();
                    build.Start();
                    build.Release();
                }

            }
        }

        public bool Selected { get { return this.selected; } }

        /// <summary>
        /// Resetting upgradeTimer ends any upgrade tint, effect and activation block.
        /// </summary>
        public virtual void Deselect()
        {
            this.upgradeTimer = -1000.0f;
            this.selected = false;
        }

        public virtual string GetSlotName()
        {
            // Displays the level one-based, so level 0 reads as "<name> 1".
            return slot.name + " " + (level + 1);
        }

        /// <summary>
        /// Applies only to the unforced Upgrade path; a forced Upgrade(true) still raises the HQ.
        /// </summary>
        public bool UpgradesAllowed()
        {
            if (this is Headquarters)
            {
                return false;
            }
            return true;
        }

        public virtual void Select()
        {
            this.selectTime = 0.0f;
            this.selected = true;
        }

        public virtual bool TryActivateActiveSlot()
        {
            return true;
        }

        /// <summary>
        /// Life is added only while buildTime was still non-negative before this decrement. Across
        /// the build, 40% starting life plus 65% gained would reach 105%, and the Life setter caps
        /// it at MaxLife.
        /// </summary>
        public void Build(float delta)
        {
            if (buildTime >= 0f)
            {
                overrideShowLifeBar = true;
                Life += (MaxLife * 0.65f / maxBuildTime) * delta;

            }
            buildTime -= delta;
        }

        public virtual void ProcessInput()
        {
        }

        /// <summary>
        /// Refund value: 90% of the level-0 cost scaled by remaining life. A cost of 100 at half
        /// life gives 45.
        /// </summary>
        public float GetValue()
        {
            return definitionSlot.GetCost(0) * (life / MaxLife) * 0.9f;
        }

        /// <summary>
        /// The Delete check stops a second refund for a structure that is already being removed.
        /// </summary>
        public virtual void Demolish()
        {
            if (Delete == false && allowDemolish)
            {
                GetPlayer().AddGold(GetValue(), true, Position);

                GetPlayer().PlaySound("Sound/clink", 0.45f, Game1.RandMinMax(-0.5f, 0.0f));

                Delete = true;
            }
        }

        public virtual float GetActiveSLotCost()
        {
            return slot.GetCost(level);
        }

        /// <summary>
        /// A structure that is not ready buzzes and flashes its clock. A ready one activates only
        /// when built and not mid-upgrade. Payment is taken before TryActivateActiveSlot and
        /// refunded if that returns false. Every other path returns false without feedback.
        /// </summary>
        public bool TryActivate()
        {
            if (IsReady == false)
            {
                GetPlayer().PlaySound("Sound/buzzer");
                
                coolDownUI.Flash();
        
                return false;
            }
            if (FullyBuilt && upgradeTimer <= 0.0f)
            {
                if (PlayerMap[playerID].AttemptBuy(GetActiveSLotCost(), false))
                {
                    if (!TryActivateActiveSlot())
                    {
                        GetPlayer().AddGold(GetActiveSLotCost());
                    }
                    else
                    {
                        PlayerMap[playerID].playerUI.NotifyGold(-GetActiveSLotCost());
                        return true;
                    }
                }
                else
                {
                    GetPlayer().playerUI.FlashMoneyRed();
                }
            }
            return false;
        }

        /// <summary>
        /// The target parameter is not used; only the money display flashes.
        /// </summary>
        protected void FlashDeny(UIElement target)
        {
            this.GetPlayer().playerUI.FlashMoneyRed();
        }

        /// <summary>
        /// Levels therefore run from 0 to 2.
        /// </summary>
        public int MaxLevel()
        {
            return 2;
        }

        public bool UpgradesComplete()
        {
            return level == MaxLevel();
        }

        public int Level
        {
            get { return level; }
        }

        public bool IsUpgrading()
        {
            return this.upgradeTimer > 0.0f;
        }

        public bool Upgrade()
        {
            if (UpgradesAllowed())
            {
                return Upgrade(false);
            }
            return false;
        }

        /// <summary>
        /// A positive currTime stores the remaining time: maxTime 4 with currTime 1 leaves
        /// upgradeTimer at 3. A non-positive currTime is stored as-is, which never counts as
        /// upgrading.
        /// </summary>
        public void SetUpgradeProgress(float currTime, float maxTime)
        {
            if (currTime > 0)
            {
                upgradeTimer = maxTime - currTime;
                upgradeTime = maxTime;
            }
            else
            {
                upgradeTimer = currTime;
            }
        }

        /// <summary>
        /// The fill check runs before maxLife changes, so "at full health" means full under the old
        /// level. A partly damaged structure instead gains 5 life, capped at the new MaxLife.
        /// </summary>
        public bool Upgrade(bool force)
        {
            if (level >= MaxLevel()) return false;

            if (!FullyBuilt && !force) return false;

            bool doUpgrade = false;
            if (force)
            {
                doUpgrade = true;
            }
            else
            {
                // The price is the definition slot's cost for the next level.
                if (this.GetPlayer().AttemptBuy(definitionSlot.GetCost(level + 1)))
                {
                    doUpgrade = true;
                }
            }

            if (!doUpgrade)
            {
                this.GetPlayer().playerUI.FlashMoneyRed();
                return false;
            }
            
            if (!force)
            {
                SoundMgr.PlaySound("Sound/upgrade", 0.4f, 0.0f + (level * 0.5f), 0);

                GEffect upgrade = GEffect.LoadEffectFromFile("Content/Effects/upgrade.txt", Game1.content);
                upgrade.Position = Position;
                upgrade.Z = Renderable.Z + 0.01f;
                upgrade.Scale = new Vector2(1f + level * 0.25f);
                upgrade.Show();
                upgrade.Start();
                upgrade.Release();
            }

            bool fill = false;
            if (life == MaxLife || buffs.IsBuffActive(Buff.Type.HealthRefreshOnUpgrade))
            {
                fill = true;
            }
            level += 1;
            maxLife = definitionSlot.GetLife(level);
            if (fill)
            {
                life = MaxLife;
            }
            else
            {
                life = MoreMath.Clamp(life + 5, 0, MaxLife);
            }

            UpgradeStructureInternal();

            // Re-running SetPlayerID rebinds both slots to the owner's same-named instances and
            // re-adds the structure to that player.
            SetPlayerID(playerID);
            // A structure that was already ready stays ready, even though coolDownMod rises by
            // 0.075 per level.
            if (buffs.IsBuffActive(Buff.Type.RefreshOnUpgrade) || currCoolDownTime > CoolDownTime)
            {
                currCoolDownTime = float.MaxValue;
            }
            // The HQ is force-upgraded to match the highest building level. When the HQ itself
            // runs this, its level was already incremented, so the check fails and no recursion
            // follows.
            if (this.GetPlayer().HQ != null)
            {
                if (this.GetPlayer().HQ.level < level)
                {
                    this.GetPlayer().HQ.Upgrade(true);
                }
            }
            return true;
        }

        protected virtual void UpgradeStructureInternal()
        {
        }



        public float Life
        {
            get { return this.life; }
            // Only the upper bound is enforced; life may go negative.
            set
            {
                this.life = value;
                if (this.life > this.MaxLife)
                {
                    this.life = this.MaxLife;
                }
            }
        }

        /// <summary>
        /// Adds the HealthPerLevel buff once per level: base 100, a buff total of 10 and level 1
        /// give 120. The setter writes only the base value.
        /// </summary>
        public float MaxLife
        {
            get
            {
                float f = buffs.GetTotalBuff(Buff.Type.HealthPerLevel);
                return maxLife + (f * (level + 1));
            }
            set { maxLife = value; }
        }

        public bool CanSelect()
        {
            if (buffs.IsBuffActive(Buff.Type.Disable))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Rebuilt from scratch every frame, so an expired buff stops counting immediately. At
        /// level 2 with a 0.1 Cooldown buff, coolDownMod is 1.25, so a 10 s slot cooldown becomes
        /// 12.5 s.
        /// </summary>
        void UpdateBuffs(float delta)
        {
            buffs.Update(delta);

            timeMod = 1;
            coolDownMod = 1 + (0.075f * level);
            for (int i = 0; i < buffs.Count; i++)
            {
                Buff b = buffs.GetBuff(i);
                if (b.type == Buff.Type.Cooldown)
                {
                    coolDownMod += b.value;
                }
                if(b.type == Buff.Type.Speed)
                {
                    timeMod += b.value;
                }
            }

            if(buffs.IsBuffActive(Buff.Type.Disable))
            {
                timeMod = 0.0f;
            }
        }

        /// <summary>
        /// Clamped to ±0.06π, about ±0.19 radians. The normal is (0,1) rotated by the angle, so
        /// rotation 0 gives (0,1).
        /// </summary>
        public float BuildingRotation
        {
            set
            {
                buildingRotation = value;
                buildingRotation = MoreMath.Clamp(buildingRotation, -MoreMath.PI * 0.06f, MoreMath.PI * 0.06f);
                buildingNormal = new Vector2((float)Math.Cos(buildingRotation + MoreMath.PI * 0.5f), (float)Math.Sin(buildingRotation + MoreMath.PI * 0.5f));
            }
        }

        /// <summary>
        /// Same as BuildingRotation but without the clamp.
        /// </summary>
        public float BuildingRotationOverrideClamp
        {
            set
            {
                buildingRotation = value;
                buildingNormal = new Vector2((float)Math.Cos(buildingRotation + MoreMath.PI * 0.5f), (float)Math.Sin(buildingRotation + MoreMath.PI * 0.5f));
            }
        }

        public float CurrCoolDownTime
        {
            get { return currCoolDownTime; }
            set { currCoolDownTime = value; }
        }

        /// <summary>
        /// With no slot this is 0, so any positive currCoolDownTime counts as ready.
        /// </summary>
        public float CoolDownTime
        {
            get 
            {
                if (slot == null)
                {
                    return 0.0f;
                }
                return slot.GetCooldown() * coolDownMod; 
            }
        }

        public bool IsReady
        {
            get
            {
                return currCoolDownTime > CoolDownTime;
            }
        }

        /// <summary>
        /// Two live structures closer than 30 units, whose squared distance is under 900, cannot
        /// coexist when both allow overlap destruction. This one takes float.MaxValue damage
        /// credited to the other's owner. A falling structure first deals the other 5 damage.
        /// </summary>
        public override void DoCollision(GameObj obj)
        {
            if (obj.IsType(CannonObjType.Structure))
            {
                float dist = Vector2.DistanceSquared(obj.Position, Position);
                if (dist < 900.0f * 1.0f)
                {
                    if (((obj as Structure).Life > 0.0f) && Life > 0.0f && destroyOnOverlap && (obj as Structure).destroyOnOverlap)
                    {
                        if (fallDamage > 1.0f)
                        {
                            //if falling, give a small amount of bonus damage to push other structures off
                            (obj as Structure).TakeDamage(5.0f, playerID);
                        }
                        TakeDamage(float.MaxValue, (obj as Structure).playerID);
                    }
                }
            }
            base.DoCollision(obj);
        }

        /// <summary>
        /// Every call records the owner, including calls with non-positive damage.
        /// </summary>
        internal virtual void TakeDamage(float actualDamage, int owner)
        {
            lastDamageGiver = owner;
            if (actualDamage > 0.0f)
            {
                ViewContext.Active.camera.Shake(0.25f, 5f);
                // Gold for the enemy is computed before the 1.5x multiplier for unfinished
                // buildings, so that penalty yields no extra gold.
                actualDamage += buffs.GetTotalBuff(Buff.Type.ExtraDamageTaken);

                float dmgGold = buffs.GetTotalBuff(Buff.Type.DamageToGoldForEnemy);
                if (GetEnemyPlayer() != null && owner != -1)
                {
                    GetEnemyPlayer().AddGold(actualDamage * dmgGold, true, Position);
                }


                if (FullyBuilt == false)
                {
                    actualDamage *= 1.5f;
                }


                DamageMarkerUI.Activate((int)actualDamage, MaxLife, renderable.Center + new Vector2(0f, renderable.Size.Y * 0.25f));

                // The wiggle lasts 0.3 s times the fraction of MaxLife lost. The flash count is
                // clamp(1 + damage / 1.5, 2, 15), so 6 damage gives 5 flashes.
                wiggleTime = (actualDamage / MaxLife) * 0.3f;

                damageFlashes = (int)MoreMath.Clamp(1.0f + actualDamage / 1.5f, 2f, 15f);

                Player p = null;
                PlayerMap.TryGetValue(owner, out p);
                if (p != null)
                {
                    // Special power goes only to an attacker other than this structure's owner.
                    // Each hit adds 0.25× the damage, plus 1.5× on the HQ or 0.5×
                    // elsewhere.
                    if (owner != playerID && owner != -1)
                    {
                        p.AddSpecialPower(actualDamage * 0.25f);

                        if (key == Key.HeadQuarters)
                        {
                            p.AddSpecialPower(actualDamage * 1.5f);
                        }
                        else
                        {
                            p.AddSpecialPower(actualDamage * 0.5f);
                        }
                    }
                }

                // Despite the name, this holds absolute life. It is divided by MaxLife for the
                // bar.
                float priorLifePercent = life;
                life -= actualDamage;

                lifeBar.ShowProgressFrom(priorLifePercent / MaxLife);

                // Recorded once, on the hit that crosses zero. The killer is whichever of ids 0
                // and 1 is not the owner, regardless of who dealt the hit.
                if (Life <= 0.0f && priorLifePercent > 0)
                {
                    int killer = 0;
                    if(playerID == killer)
                    {
                        killer = 1;
                    }

                    if (!(this is TerritoryMarker))
                    {
                        BattleRecorder.AddStructureDestroyed(this, killer, playerID);
                    }
                    
                }

                // Limited to one impact sound per 0.25 s, with the volume set by the fraction of
                // MaxLife lost.
                if (damageSndTimer < 0.0f)
                {
                    SoundMgr.PlaySound("Sound/replaceImpact", MoreMath.Clamp(actualDamage / MaxLife, 0.0f, 1.0f), Game1.RandMinMax(-0.25f, 0.0f));
                    damageSndTimer = 0.25f;
                }

                // One debris piece per damage point, up to 30. Pieces past index 10 and past index
                // 15 multiply the force again and use a larger scale.
                int particles = MoreMath.Clamp((int)(actualDamage * 1.0f), 0, 30);
                for (int i = 0; i < particles; i++)
                {
                    Vector2 force = new Vector2((float)Game1.Rand.NextDouble() - 0.5f, -1.25f);
                    force *= 120.0f + ((float)Game1.Rand.NextDouble() * 50.0f);
                    float scale = 14.0f;
                    if (i > 10)
                    {
                        force *= 90.0f + ((float)Game1.Rand.NextDouble() * 30.0f);
                        scale = 22.0f;
                    }
                    if (i > 15)
                    {
                        force *= 60.0f + ((float)Game1.Rand.NextDouble() * 20.0f);
                        scale = 28.0f;
                    }

                    string debrisName = "Buildings/Debris/debris1_neutral1";
                    // Results 0 and 1 pick a texture matching the owner's playerID; 2 through 6
                    // pick neutral ones.
                    int ran = Game1.Rand.Next() % 7;
                    if (ran == 0)
                    {
                        if (playerID == 0)
                        {
                            debrisName = "Buildings/Debris/debris1_blue";
                        }
                        else
                        {
                            debrisName = "Buildings/Debris/debris1_red";
                        }

                    }
                    if (ran == 1)
                    {
                        if (playerID == 0)
                        {
                            debrisName = "Buildings/Debris/debris2_blue";
                        }
                        else
                        {
                            debrisName = "Buildings/Debris/debris2_red";
                        }
                    }
                    if (ran == 2)
                    {
                        debrisName = "Buildings/Debris/debris1_neutral1";
                    }
                    if (ran == 3)
                    {
                        debrisName = "Buildings/Debris/debris1_neutral2";
                    }
                    if (ran == 4)
                    {
                        debrisName = "Buildings/Debris/debris2_neutral";
                    }
                    if (ran == 5)
                    {
                        debrisName = "Buildings/Debris/debris3_neutral1";
                    }
                    if (ran == 6)
                    {
                        debrisName = "Buildings/Debris/debris3_neutral2";
                    }
                    Sprite s = DebrisManager.AddDebris(Position, force, new Vector2(scale), Color.White, 0.5f, debrisName);
                    s.Scale = new Vector2(0.7f);
                }
            }
        }

        internal virtual void handleButtonDown(Buttons button)
        {
        }

        /// <summary>
        /// By default the camera frames the sprite's bounds.
        /// </summary>
        internal virtual BoundingBox GetCameraBBox()
        {
            return renderable.BoundingBox;
        }

        /// <summary>
        /// The fraction of lifetime spent not ready, so 12 s cooling out of 30 s gives 0.4. Before
        /// any update, totalTime is 0 and the float division yields NaN.
        /// </summary>
        internal virtual float GetEfficiency()
        {
            return activeTime / totalTime;
        }
    }
}
