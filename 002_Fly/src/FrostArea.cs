using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Fly
{
    // Summoned by FrostShot.
    internal class FrostArea : GameObj
    {
        public int owner;
        public float Duration = 7f;
        private float radius;
        private List<Fly.Structure> frozenStructs = new List<Fly.Structure>(30);
        private FrostArea.Arm[] arms;
        private Sprite[] iceChunks = new Sprite[16];
        private int count;
        private float currDuration;

        public FrostArea(float r)
        {
            this.radius = r;
            this.renderable = (Fly.Renderable)new Sprite("Effects/graphics/shield");
            this.renderable.Z = Terrain.BaseZ - 0.2f;
            this.renderable.Size = Vector2.Zero;
            this.renderable.Show();
            for (int index = 0; index < this.iceChunks.Length; ++index)
            {
                this.iceChunks[index] = new Sprite("MiscArt/icechunk");
            }
            // One mini-arm pair per 50 units of radius, plus or minus one; for example a radius of
            // 175 gives 3, so the count is 2 to 4.
            int num1 = (int)r / 50;
            int num2 = Game1.RandMinMax(5, 7);
            int num3 = Game1.RandMinMax(num1 - 1, num1 + 1);
            float r1 = this.radius;
            float _armLength = Game1.RandMinMax(r1 * 0.6f, r1 * 0.8f);
            float num4 = Game1.RandMinMax(20, 30);
            float _miniArmSize = Game1.RandMinMax(num4 * 0.8f, num4 * 1.8f);
            // The arms are spaced evenly around a full turn. The random offset below rotates the
            // whole star, so two areas rarely look the same.
            float angleSpread = 6.28318548f / (float)num2;
            float num5 = Game1.RandMinMax(1f, 1.5f);
            this.arms = new FrostArea.Arm[num2];
            float num6 = Game1.RandMinMax(0.0f, 3.14159274f);
            for (int index = 0; index < num2; ++index)
            {
                // Each arm's mini-arm count comes from the first argument, and the Arm class
                // allocates twice that many sprites for them.
                this.arms[index] = new FrostArea.Arm(num3, _armLength, r1, num4, _miniArmSize, num5);
                ((Renderable)this.arms[index].sprite).Rotation = (float)((double)angleSpread * (double)index + (double)num6);
                ((Renderable)this.arms[index].sprite).Z = this.renderable.Z + 0.001f;
            }
        }

        public override void OnFirstUpdate()
        {
            base.OnFirstUpdate();
            // Only structures of the other player are frozen. For two players, (owner + 1) % 2
            // maps 0 to 1 and 1 to 0, so owner must be set before the first update.
            List<GameObj> structures = Fly.Structure.GetPlayer((this.owner + 1) % 2).Structures;
            for (int index = 0; index < structures.Count; ++index)
            {
                Fly.Structure component = structures[index] as Fly.Structure;
                // Territory markers are never disabled or given an ice chunk.
                if (!(component is TerritoryMarker))
                {
                    float num1 = 1.05f * this.radius;
                    double num2 = (double)component.Renderable.Size.X * 0.550000011920929;
                    // The reach is a little past the visible radius plus about half the
                    // structure's width. For example, radius 175 and width 100 gives 183.75 + 55 =
                    // 238.75.
                    float r = num1 + (float)num2;
                    // Comparing squared distances avoids a square root. A structure exactly on the
                    // edge is not frozen.
                    if ((double)Vector2.DistanceSquared(component.Renderable.Center, this.renderable.Center) < (double)r * (double)r)
                    {
                        // The disable buff lasts exactly as long as the area, so the ice and the
                        // disable end together.
                        component.buffs.TryAddBuff(-1f, Buff.Type.Disable, Buff.Owner.None, (float)this.Duration, (GameObj)this);
                        if (this.count >= this.iceChunks.Length)
                            continue;
                        // frozenStructs and iceChunks share an index, so the chunk at position i
                        // always follows structure i.
                        this.frozenStructs.Add(component);
                        ((Renderable)this.iceChunks[this.count]).Show();
                        ((Renderable)this.iceChunks[this.count]).Size = component.Renderable.Size * 1.5f;
                        ((Renderable)this.iceChunks[this.count]).Z = component.Renderable.Z + 0.19f;
                        // A low origin sits the chunk on the structure's base rather than centring
                        // it.
                        this.iceChunks[this.count].Origin = new Vector2(0.5f, 0.9f);
                        ++this.count;
                    }
                }
            }
            // 175 is the resting alpha. The fade in Update clamps to this same ceiling.
            this.renderable.Alpha = (byte)175;
        }

        public override void Update(float delta)
        {
            Sprite renderable = (Sprite)this.renderable;
            ((Renderable)renderable).Size = Vector2.Lerp(((Renderable)renderable).Size, new Vector2(this.radius * 2f), delta * 30f);
            this.currDuration += delta;
            // The fade only starts in the final second. Losing 255 alpha per second from 175
            // reaches zero in about 0.69 seconds.
            if ((double)this.currDuration > (double)this.Duration - 1.0)
            {
                float a = (float)((Renderable)renderable).Alpha;
                float num1 = MoreMath.Clamp(a - (float)byte.MaxValue * delta, 0.0f, 175f);
                ((Renderable)this.renderable).Alpha = (byte)num1;
            }
            for (int index = 0; index < this.frozenStructs.Count; ++index)
                ((Renderable)this.iceChunks[index]).Position = this.frozenStructs[index].Position;
            for (int index = 0; index < this.iceChunks.Length; ++index)
            {
                // Chunks stay 80 alpha brighter than the disc, capped at 255. At 175 they are
                // fully opaque, and when the disc reaches 0 they stay at 80.
                float num = (float)(int)((Renderable)this.renderable).Alpha + 80f;
                if ((double)num > (double)byte.MaxValue)
                    num = (float)byte.MaxValue;
                ((Renderable)this.iceChunks[index]).Alpha = (byte)num;
            }
            for (int index = 0; index < this.arms.Length; ++index)
            {
                byte targetAlpha = 200;
                // Arms hold alpha 200 for the first second, then fade linearly to 0 over the next
                // second.
                if ((double)this.currDuration > 1.0)
                {
                    float _val = this.currDuration - 1f;
                    if ((double)_val > 1.0)
                        _val = 1f;
                    else if ((double)_val < 0.0)
                        _val = 0.0f;
                    targetAlpha = (byte)MoreMath.Lerp(200f, 0.0f, _val);
                }
                this.arms[index].Update(delta, base.Position, targetAlpha);
            }
            // Removal happens only after Duration has fully passed, which is after the final fade
            // second.
            if ((double)this.currDuration > (double)this.Duration)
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
                ((Renderable)this.iceChunks[index]).Hide();
            base.Shutdown();
        }
        /// <summary>
        /// One shard radiating from the centre, with pairs of smaller shards branching off it at
        /// mirrored angles.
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
                ((Renderable)this.sprite).Show();
                ((Renderable)this.sprite).Size = Vector2.Zero;
                this.sprite.Origin = new Vector2(0.0f, 0.5f);
                ((Renderable)this.sprite).Alpha = (byte)0;
                // Two sprites per mini-arm, one for each side of the main shard.
                this.miniArms = new Sprite[_numMiniArms * 2];
                for (int index = 0; index < this.miniArms.Length; ++index)
                {
                    this.miniArms[index] = new Sprite("MiscArt/iceshard");
                    this.miniArms[index].Origin = new Vector2(0.0f, 0.5f);
                    ((Renderable)this.miniArms[index]).Size = Vector2.Zero;
                    ((Renderable)this.miniArms[index]).Alpha = (byte)0;
                    ((Renderable)this.miniArms[index]).Show();
                }
            }

            public void Update(float delta, Vector2 position, byte targetAlpha)
            {
                ((Renderable)this.sprite).Alpha = (byte)MoreMath.Lerp((float)((Renderable)this.sprite).Alpha, (float)targetAlpha, delta * 40f);
                ((Renderable)this.sprite).BlendMode = BlendMode.AlphaBlend;
                ((Renderable)this.sprite).Position = position;
                ((Renderable)this.sprite).Size = Vector2.Lerp(((Renderable)this.sprite).Size, new Vector2(this.armLength, this.armThickness), delta * 20f);
                bool flag = false;
                // Mini-arms stay at zero size until the main shard is within 10 units of its
                // target size (100 is 10 squared).
                if ((double)Vector2.DistanceSquared(((Renderable)this.sprite).Size, new Vector2(this.armLength, this.armThickness)) < 100.0)
                    flag = true;
                Vector2 vector2 = new Vector2((float)System.Math.Cos((double)((Renderable)this.sprite).Rotation), (float)System.Math.Sin((double)((Renderable)this.sprite).Rotation));
                int num1 = 0;
                int num2 = this.miniArms.Length / 2;
                for (int index = 0; index < this.miniArms.Length; index += 2)
                {
                    // Each pair farther out is smaller, with a floor of 30 percent. With 3 pairs
                    // the scales are 1, 0.67 and 0.33.
                    float num3 = 1f - (float)num1 / (float)num2;
                    if ((double)num3 < 0.300000011920929)
                        num3 = 0.3f;
                    Vector2 vector2_1 = new Vector2(this.miniArmSize * num3, this.miniArmThickness * num3);
                    if (!flag)
                        vector2_1 = Vector2.Zero;
                    // Inner pairs grow faster. With 3 pairs the rates are delta times 1.5, 1.0 and
                    // 0.5.
                    double num4 = (double)delta * 0.5;
                    double num5 = (double)(num2 - num1);
                    float num6 = (float)(num4 * num5);
                    ((Renderable)this.miniArms[index]).Position = ((Renderable)this.sprite).Position + vector2 * (float)(num1 + 1) * ((float)((Renderable)this.sprite).Size.X / (float)(num2 + 1));
                    ((Renderable)this.miniArms[index]).Rotation = ((Renderable)this.sprite).Rotation + this.angleSpread;
                    ((Renderable)this.miniArms[index]).Size = Vector2.Lerp(((Renderable)this.miniArms[index]).Size, vector2_1, num6);
                    ((Renderable)this.miniArms[index + 1]).Position = ((Renderable)this.sprite).Position + vector2 * (float)(num1 + 1) * ((float)((Renderable)this.sprite).Size.X / (float)(num2 + 1));
                    ((Renderable)this.miniArms[index + 1]).Rotation = ((Renderable)this.sprite).Rotation - this.angleSpread;
                    ((Renderable)this.miniArms[index + 1]).Size = Vector2.Lerp(((Renderable)this.miniArms[index]).Size, vector2_1, num6);
                    ++num1;
                }
                // Depth, blend and alpha are copied from the main shard, so the arm's fade also
                // fades its branches.
                for (int index = 0; index < this.miniArms.Length; ++index)
                {
                    ((Renderable)this.miniArms[index]).Z = ((Renderable)this.sprite).Z;
                    ((Renderable)this.miniArms[index]).BlendMode = ((Renderable)this.sprite).BlendMode;
                    ((Renderable)this.miniArms[index]).Alpha = ((Renderable)this.sprite).Alpha;
                    DebugDraw.DrawCircle(((Renderable)this.miniArms[index]).Position, 5f, Color.Red);
                }
            }

            public void Shutdown()
            {
                ((Renderable)this.sprite).Hide();
                for (int index = 0; index < this.miniArms.Length; ++index)
                    ((Renderable)this.miniArms[index]).Hide();
            }
        }
    }
}
