/*
 * Creates a temporary frozen zone that disables nearby enemy structures and draws an icy splash
 * around itself. The constructor builds a circle sprite at zero size plus a random set of radial
 * ice arms. OnFirstUpdate runs once the position is set: it finds the other player's structures
 * within reach, disables them for Duration seconds, and covers up to sixteen of them with ice
 * chunks. Update grows the circle, fades it near the end, keeps the chunks on their structures and
 * fades the arms after the first second. Once Duration has passed, Update flags the object for
 * deletion, and Shutdown hides every arm and chunk sprite.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Fly
{
    // Summoned by FrostShot.
    internal class FrostArea : GameObj
    {
        /// <summary>
        /// Player index of the caster. The enemy side is taken as (owner + 1) % 2, so owner 0
        /// targets 1 and owner 1 targets 0.
        /// </summary>
        public int owner;
        /// <summary>
        /// Seconds the area lasts; it is also the length of the Disable buff it applies. FrostShot
        /// overwrites this default of 7 before adding the area.
        /// </summary>
        public float Duration = 7f;
        private float radius;
        private List<Structure> frozenStructs = new List<Structure>(30);
        private FrostArea.Arm[] arms;
        /// <summary>
        /// Fixed pool of chunk sprites, one per frozen structure, which caps the covered structures
        /// at sixteen.
        /// </summary>
        private Sprite[] iceChunks = new Sprite[16];
        /// <summary>
        /// Number of chunks in use. It stays equal to frozenStructs.Count, so index i of one list
        /// matches index i of the other.
        /// </summary>
        private int count;
        private float currDuration;

        public FrostArea(float r)
        {
            this.radius = r;
            this.renderable = new Sprite("Effects/graphics/shield");
            this.renderable.Z = Terrain.BaseZ - 0.2f;
            this.renderable.Size = Vector2.Zero;
            this.renderable.Show();
            for (int index = 0; index < this.iceChunks.Length; ++index)
            {
                this.iceChunks[index] = new Sprite("MiscArt/icechunk");
            }
            // The mini-arm count scales with the radius: with r = 175, baseMiniArms is 3, so
            // numMiniArms is drawn around 2 to 4 and shared by every arm.
            int baseMiniArms = (int)r / 50;
            int numArms = Game1.RandMinMax(5, 7);
            int numMiniArms = Game1.RandMinMax(baseMiniArms - 1, baseMiniArms + 1);
            float miniArmSize = Game1.RandMinMax(this.radius * 0.6f, this.radius * 0.8f);
            float armThickness = Game1.RandMinMax(20, 30);
            float miniArmThickness = Game1.RandMinMax(armThickness * 0.8f, armThickness * 1.8f);
            // Arms are spaced evenly around the circle, for example 60 degrees apart with six
            // arms. All of them are turned by one shared random offset of up to pi.
            float armSpacing = MathHelper.TwoPi / numArms;
            float miniArmAngle = Game1.RandMinMax(1f, 1.5f);
            this.arms = new FrostArea.Arm[numArms];
            float rotationOffset = Game1.RandMinMax(0.0f, MathHelper.Pi);
            for (int index = 0; index < numArms; ++index)
            {
                this.arms[index] = new FrostArea.Arm(numMiniArms, miniArmSize, this.radius, armThickness, miniArmThickness, miniArmAngle);
                this.arms[index].sprite.Rotation = armSpacing * index + rotationOffset;
                // Placed just above the circle sprite in Z so the arms layer over it.
                this.arms[index].sprite.Z = this.renderable.Z + 0.001f;
            }
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            // This search runs here rather than in the constructor because FrostShot assigns
            // Position only after constructing the area.
            List<GameObj> structures = Structure.GetPlayer((this.owner + 1) % 2).Structures;
            for (int index = 0; index < structures.Count; ++index)
            {
                Structure component = structures[index] as Structure;
                if (!(component is TerritoryMarker))
                {
                    // A structure counts as hit when its center lies within 1.05 times the radius
                    // plus 0.55 of its width. For a radius of 175 and a structure 100 wide, the
                    // reach is 183.75 + 55 = 238.75.
                    float areaReach = 1.05f * this.radius;
                    float halfWidth = component.Renderable.Size.X * 0.55f;
                    float r = areaReach + halfWidth;
                    if (Vector2.DistanceSquared(component.Renderable.Center, this.renderable.Center) < r * r)
                    {
                        component.buffs.TryAddBuff(-1f, Buff.Type.Disable, Buff.Owner.None, this.Duration, this);
                        // Structures past the sixteenth are still disabled, but they get no ice
                        // chunk and are not tracked.
                        if (this.count >= this.iceChunks.Length)
                            continue;
                        this.frozenStructs.Add(component);
                        this.iceChunks[this.count].Show();
                        this.iceChunks[this.count].Size = component.Renderable.Size * 1.5f;
                        this.iceChunks[this.count].Z = component.Renderable.Z + 0.19f;
                        this.iceChunks[this.count].Origin = new Vector2(0.5f, 0.9f);
                        ++this.count;
                    }
                }
            }
            // 175 is also the upper clamp used by the fade in Update.
            this.renderable.Alpha = 175;
        }

        public override void Update(float delta)
        {
            // Eases toward the full diameter; with delta at 1/60, each frame closes half of the
            // remaining gap.
            this.renderable.Size = Vector2.Lerp(this.renderable.Size, new Vector2(this.radius * 2f), delta * 30f);
            this.currDuration += delta;
            // Once less than a second remains, alpha drops by 255 per second from 175, so it
            // reaches zero about 0.69 seconds later and is clamped there.
            if (this.currDuration > this.Duration - 1f)
            {
                float faded = MoreMath.Clamp(this.renderable.Alpha - byte.MaxValue * delta, 0.0f, 175f);
                this.renderable.Alpha = (byte)faded;
            }
            for (int index = 0; index < this.frozenStructs.Count; ++index)
                this.iceChunks[index].Position = this.frozenStructs[index].Position;
            for (int index = 0; index < this.iceChunks.Length; ++index)
            {
                // Chunks stay 80 more opaque than the circle, capped at 255. At circle alpha 175
                // they are fully opaque, and when the circle reaches 0 they sit at 80.
                float chunkAlpha = this.renderable.Alpha + 80f;
                if (chunkAlpha > byte.MaxValue)
                    chunkAlpha = byte.MaxValue;
                this.iceChunks[index].Alpha = (byte)chunkAlpha;
            }
            for (int index = 0; index < this.arms.Length; ++index)
            {
                byte targetAlpha = 200;
                // The arm target alpha holds at 200 for the first second, then lerps linearly to 0
                // over the next second. For example, at currDuration 1.5 the target is 100.
                if (this.currDuration > 1f)
                {
                    float fade = this.currDuration - 1f;
                    if (fade > 1f)
                        fade = 1f;
                    else if (fade < 0f)
                        fade = 0.0f;
                    targetAlpha = (byte)MoreMath.Lerp(200f, 0.0f, fade);
                }
                this.arms[index].Update(delta, base.Position, targetAlpha);
            }
            // The breaking sound plays and removal is flagged once the elapsed time exceeds
            // Duration.
            if (this.currDuration > this.Duration)
            {
                SoundMgr.PlaySound("Sound/icebreak", 0.35f, 0.0f, 0.0f);
                this.Delete = true;
            }
            base.Update(delta);
        }

        public override void Shutdown()
        {
            for (int index = 0; index < this.arms.Length; ++index)
                this.arms[index].Shutdown();
            for (int index = 0; index < this.iceChunks.Length; ++index)
                this.iceChunks[index].Hide();
            base.Shutdown();
        }
        /// <summary>
        /// One radial ice shard with mirrored pairs of smaller side shards. It grows out from the
        /// area's center and lays its side shards along its current length every update.
        /// </summary>
        private class Arm
        {
            public Sprite sprite;
            private float angleSpread;
            private int numMiniArms;
            private float miniArmSize;
            private float armLength;
            private float armThickness;
            private float miniArmThickness;
            private Sprite[] miniArms;

            public Arm(int _numMiniArms, float _miniArmSize, float _armLength,
                float _armThickness, float _miniArmThickness, float _angleSpread)
            {
                this.numMiniArms = _numMiniArms;
                this.miniArmSize = _miniArmSize;
                this.armLength = _armLength;
                this.armThickness = _armThickness;
                this.miniArmThickness = _miniArmThickness;
                this.angleSpread = _angleSpread;
                this.sprite = new Sprite("MiscArt/iceshard");
                this.sprite.Show();
                this.sprite.Size = Vector2.Zero;
                this.sprite.Origin = new Vector2(0.0f, 0.5f);
                this.sprite.Alpha = 0;
                // Side shards come in pairs, one on each side of the arm, so the array holds two
                // per requested mini arm.
                this.miniArms = new Sprite[_numMiniArms * 2];
                for (int index = 0; index < this.miniArms.Length; ++index)
                {
                    this.miniArms[index] = new Sprite("MiscArt/iceshard");
                    this.miniArms[index].Origin = new Vector2(0.0f, 0.5f);
                    this.miniArms[index].Size = Vector2.Zero;
                    this.miniArms[index].Alpha = 0;
                    this.miniArms[index].Show();
                }
            }

            public void Update(float delta, Vector2 position, byte targetAlpha)
            {
                // Alpha eases toward the target at delta * 40 per update, so fades lag slightly
                // behind the target set by FrostArea.
                this.sprite.Alpha = (byte)MoreMath.Lerp(this.sprite.Alpha, targetAlpha, delta * 40f);
                this.sprite.BlendMode = BlendMode.AlphaBlend;
                this.sprite.Position = position;
                this.sprite.Size = Vector2.Lerp(this.sprite.Size, new Vector2(this.armLength, this.armThickness), delta * 20f);
                bool grown = false;
                // The arm counts as grown once its size is within 10 units (squared distance 100)
                // of the target. Until then, the side shards are driven toward zero size.
                if (Vector2.DistanceSquared(this.sprite.Size, new Vector2(this.armLength, this.armThickness)) < 100f)
                    grown = true;
                Vector2 dir = new Vector2((float)System.Math.Cos(this.sprite.Rotation), (float)System.Math.Sin(this.sprite.Rotation));
                int pair = 0;
                int numPairs = this.miniArms.Length / 2;
                for (int index = 0; index < this.miniArms.Length; index += 2)
                {
                    // Side shards shrink toward the tip, never below 0.3. With 3 pairs the scales
                    // are 1, 0.67 and 0.33.
                    float scale = 1f - (float)pair / numPairs;
                    if (scale < 0.3f)
                        scale = 0.3f;
                    Vector2 miniSize = new Vector2(this.miniArmSize * scale, this.miniArmThickness * scale);
                    if (!grown)
                        miniSize = Vector2.Zero;
                    // Inner pairs grow faster: with 3 pairs the rates are 1.5, 1 and 0.5 times
                    // delta.
                    float rate = delta * 0.5f * (numPairs - pair);
                    // Pairs sit at even steps along the arm's current length. With 3 pairs they
                    // sit at 1/4, 2/4 and 3/4 of it.
                    this.miniArms[index].Position = this.sprite.Position + dir * (pair + 1) * (this.sprite.Size.X / (numPairs + 1));
                    // The two shards of a pair angle to either side of the arm by angleSpread
                    // radians.
                    this.miniArms[index].Rotation = this.sprite.Rotation + this.angleSpread;
                    this.miniArms[index].Size = Vector2.Lerp(this.miniArms[index].Size, miniSize, rate);
                    this.miniArms[index + 1].Position = this.sprite.Position + dir * (pair + 1) * (this.sprite.Size.X / (numPairs + 1));
                    this.miniArms[index + 1].Rotation = this.sprite.Rotation - this.angleSpread;
                    this.miniArms[index + 1].Size = Vector2.Lerp(this.miniArms[index].Size, miniSize, rate);
                    ++pair;
                }
                // Side shards copy the arm's depth, blend mode and alpha, so they fade together
                // with it.
                for (int index = 0; index < this.miniArms.Length; ++index)
                {
                    this.miniArms[index].Z = this.sprite.Z;
                    this.miniArms[index].BlendMode = this.sprite.BlendMode;
                    this.miniArms[index].Alpha = this.sprite.Alpha;
                    DebugDraw.DrawCircle(this.miniArms[index].Position, 5f, Color.Red);
                }
            }

            public void Shutdown()
            {
                this.sprite.Hide();
                for (int index = 0; index < this.miniArms.Length; ++index)
                    this.miniArms[index].Hide();
            }
        }
    }
}
