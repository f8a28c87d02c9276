/*
 * Plays a particle effect loaded by name at this object's position and can pulse it on and off.
 * Set EffectName and then call RefreshEffect to load and start the effect. Update keeps the effect
 * on the object's position and depth, and when both OnTime and OffTime are positive it alternates
 * running for OnTime seconds and stopping for OffTime seconds. Shutdown stops and releases the
 * effect.
 */
using Microsoft.Xna.Framework;

namespace Fly
{
    class EffectObj : GameObj
    {
        private GEffect effect;
        public override bool IsType(int type)
        {
            if (type == CannonObjType.Effect)
                return true;

            return base.IsType(type);
        }
        string effectName = "";

        float onTime;
        float offTime;
        float currOnTime;
        float currOffTime;
        public EffectObj()
        {
            // A white pixel scaled 50× gives the object a visible body and the bounding box that
            // is copied into BBox.
            renderable = new Sprite("whitepixel");
            renderable.Z = .7f;
            renderable.Scale = new Vector2(50);
            base.BBox = renderable.BoundingBox;
        }

        public string EffectName
        {
            get { return effectName; }
            set
            {
                effectName = value;
            }
        }

        /// <summary>
        /// Any previous effect is stopped and released before the next one is loaded from
        /// Content/Effects; a freshly loaded effect begins a full on phase.
        /// </summary>
        public void RefreshEffect()
        {
            if (effect != null)
            {
                effect.Stop();
                effect.Release();
            }

            effect = GEffect.LoadEffectFromFile("Content/Effects/" + effectName, Game1.content);

            if (effect != null)
            {
                currOnTime = onTime;
                currOffTime = 0;
                effect.Show();
                effect.Start();
            }
        }

        public float OnTime
        {
            get { return onTime; }
            set { onTime = value; }
        }

        public float OffTime
        {
            get { return offTime; }
            set { offTime = value; }
        }



        public override void Update(float delta)
        {
            if (effect != null)
            {
                effect.Position = Position;
                effect.Z = Renderable.Z;

                // If either time is zero or negative, the effect simply runs nonstop. With on 2
                // and off 1, currOnTime counts 2 seconds down past 0, the effect stops and
                // currOffTime becomes 1; the second block then counts that down and restarts the
                // effect with currOnTime set to 2.
                if (onTime > 0 && offTime > 0)
                {
                    if (currOffTime <= 0)
                    {
                        currOnTime -= delta;

                        if (currOnTime < 0)
                        {
                            effect.Stop();
                           
                            currOffTime = offTime;
                        }
                    }


                    if (currOnTime <= 0)
                    {
                        currOffTime -= delta;

                        if (currOffTime < 0)
                        {
                            effect.Start();
                           
                            currOnTime = onTime;
                        }
                    }
                }
            }


            base.Update(delta);
        }

        public override void Shutdown()
        {
            if (effect != null)
            {
                effect.Stop();
                effect.Release();
            }
            base.Shutdown();
        }
    }
}
