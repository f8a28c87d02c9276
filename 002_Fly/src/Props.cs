/*
 * Defines two kinds of level objects. Prop is a small sprite that marks itself for deletion when a
 * shot hits it. StaticProp is decoration configured through string property dictionaries:
 * SetProperties reads its keys, then reloads its particle effect and recomputes its box.
 * GatherProperties writes most of the same keys back. Each Update, StaticProp animates frames,
 * offsets itself for parallax against the camera, spins, and carries its effect along.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace Fly
{
    class Prop : GameObj
    {
        public override bool IsType(int type)
        {
            if (type == CannonObjType.Prop)
                return true;
            return base.IsType(type);
        }
        public Prop()
        {
            renderable = new Sprite("whitepixel");
            renderable.Z = 0.7f;
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.5f);
            renderable.Scale = (new Vector2(1, 1));

            renderable.Show();

            BBox = (renderable.BoundingBox);
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }

        public override void DoCollision(GameObj obj)
        {
            if(obj.IsType(CannonObjType.Shot))
            {
                // Deletion is only flagged here, and base collision handling still runs.
                Delete = true;
            }
            base.DoCollision(obj);
        }
    }

    class StaticProp : GameObj
    {
        private GEffect effect;


        private string effectName = "";
        /// <summary>
        /// The light is bound to this sprite; a dropOffFactor above 0 hides the sprite on every
        /// Update.
        /// </summary>
        private LightManager.Light light = new LightManager.Light();
        /// <summary>
        /// A value of -1 turns parallax off.
        /// </summary>
        private float parallax=-1;
        private float rotationSpeed = 0;

        private Vector2 effectOffset = new Vector2();

        public override bool IsType(int type)
        {
            if (type == CannonObjType.StaticProp)
                return true;
            return base.IsType(type);
        }

        /// <summary>
        /// Disposes any previous effect, loads a new one from Content/Effects when a name is set,
        /// then shows and starts it.
        /// </summary>
        public void RefreshEffect()
        {
            if (effect != null)
                effect.Dispose();

            if (effectName.Length > 0)
                effect = GEffect.LoadEffectFromFile("Content/Effects/" + effectName, Game1.content);

            if (effect != null)
            {
                effect.Show();
                effect.Start();
            }
        }

        public StaticProp()
        {
            renderable = new Sprite("whitepixel");
            renderable.Z = 0.7f;
            (renderable as Sprite).Origin = new Vector2(0.5f, 0.5f);
            renderable.Scale = (new Vector2(5, 5));

            renderable.Show();

            light.sprite = renderable as Sprite;

            light.dropOffFactor = -1;

            BBox = (renderable.BoundingBox);

            collsionInclude = new int[0];
        }

        public override void GatherProperties(ref Dictionary<string, string> props)
        {
            // Dictionary.Add throws on duplicate keys, so props must not already hold these names;
            // effectOffset is read by SetProperties but not written here.
            props.Add("parallax", parallax.ToString());
            props.Add("rotSpeed", rotationSpeed.ToString());
            props.Add("effectName", effectName);
            props.Add("lightDropOff", light.dropOffFactor.ToString());
            props.Add("NumFrames", (renderable as Sprite).NumOfFrames.ToString());
            props.Add("FPS", (renderable as Sprite).FPS.ToString());
            base.GatherProperties(ref props);
        }

        public override void SetProperties(Dictionary<string, string> props)
        {
            string val;
            // Missing keys leave the current values unchanged; NumFrames goes through int.Parse,
            // which throws on malformed text.
            if (props.TryGetValue("parallax", out val))
            {
                parallax = Utility.ParseFloat(val);
            }


            if (props.TryGetValue("rotSpeed", out val))
            {
                rotationSpeed = Utility.ParseFloat(val);
            }


            if (props.TryGetValue("effectName", out val))
            {
                effectName = val;
            }

            if (props.TryGetValue("effectOffset", out val))
            {
                float[] v = XMLHelper.ParseVector(val);
                effectOffset = new Vector2(v[0], v[1]);
            }

            if (props.TryGetValue("NumFrames", out val))
            {

                (renderable as Sprite).NumOfFrames = int.Parse(val);
            }
            if (props.TryGetValue("FPS", out val))
            {
                (renderable as Sprite).FPS = Utility.ParseFloat(val);
            }


            if (props.TryGetValue("lightDropOff", out val))
            {
                light.dropOffFactor = Utility.ParseFloat(val);
            }

            // The base properties are applied first, so the effect reload and the box use the
            // final position and sprite.
            base.SetProperties(props);

            RefreshEffect();

            // The sprite box is shifted by -Position, so BBox ends up relative to the prop's
            // position.
            BBox = MoreMath.Translate(renderable.BoundingBox, new Vector3(-Position, 0));
        }


        public override void Update(float delta)
        {
            // Frame animation runs only when FPS is above 0.
            if ((renderable as Sprite).FPS > 0)
            {
                (renderable as Sprite).PlayMode = Sprite.SpritePlayMode.Forward;
                (renderable as Sprite).Update(delta);
            }
            if (light.dropOffFactor > 0)
                renderable.Hide();
            base.Update(delta);

            if (parallax != -1)
            {
                Vector2 worldCenter = WorldManager.world.Renderable.Center;
                Vector2 cameraPosDiff = worldCenter - new Vector2(ViewContext.Active.camera.Center.X, ViewContext.Active.camera.Center.Y);

                // Parallax 1 gives factor 1-2/5 = 0.6, so a camera 100 units right of the world
                // center moves the sprite 60 right and half as much vertically; parallax 4 gives
                // 0, which leaves it fixed at Position.
                float parallaxFactor = 1 - (float)(parallax + 1) / 5f;

                renderable.Position = Position + new Vector2(-cameraPosDiff.X * parallaxFactor, cameraPosDiff.Y * parallaxFactor * 0.5f);
            }

            renderable.Rotation += rotationSpeed * delta;

            // With an effect loaded, the sprite is hidden and the effect takes its color, Z and
            // position plus effectOffset.
            if (effect != null)
            {
                effect.Position = renderable.Position + effectOffset;
                effect.ParticleTransform = true;
                effect.Z = base.Renderable.Z;
                effect.Color = renderable.Color;
                renderable.Visible = false;
            }
        }

        public override void Shutdown()
        {
            if (effect != null)
                effect.Dispose();
            effect = null;
            base.Shutdown();
        }
    }
}
