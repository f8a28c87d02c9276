/*
 * Spawns a debris sprite with one of five random textures, lets PhysicsObj make it fall and
 * bounce, and trails smoke behind it. Unlike the base object, it collides, tests terrain on every
 * frame and never expires through life. The smoke shrinks over the first four seconds and starts
 * fading after three.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;
namespace Fly
{
    class Wreckage : PhysicsObj
    {
        private GEffect lightDamage;
        public float timeAlive = 0;
        public Color desiredColor;
        public override bool IsType(int type)
        {
            if (type == CannonObjType.Wreckage)
                return true;
            return base.IsType(type);
        }
        public Wreckage()
        {
            string texName = "Buildings/Debris/debris1_neutral1";
            // Rand.Next() is never negative, so % 5 yields 0 to 4, and each value picks one of the
            // textures.
            int textype = Game1.Rand.Next() % 5;
            if (textype == 0)
                texName = "Buildings/Debris/debris1_neutral1";
            if (textype == 1)
                texName = "Buildings/Debris/debris1_neutral2";
            if (textype == 2)
                texName = "Buildings/Debris/debris2_neutral";
            if (textype == 3)
                texName = "Buildings/Debris/debris3_neutral1";
            if (textype == 4)
                texName = "Buildings/Debris/debris3_neutral2";
            
            renderable = new Sprite(texName);
            renderable.Z = Terrain.BaseZ - 0.00001f;
            renderable.Color = Color.White;
            renderable.Show();
            NoCollide = false;

            lightDamage = GEffect.LoadEffectFromFile("Content/Effects/wreckagesmoke.txt", Game1.content);
            lightDamage.Z = renderable.Z - 0.001f;
            lightDamage.Start();
            lightDamage.Show();

            BBox = renderable.BoundingBox;
            updateEveryNFrame = 1;
            desiredColor = new Color(255, 255, 255, 0);
            // Starting at float.MaxValue keeps the base countdown from ever reaching the fade or
            // deletion thresholds.
            life = float.MaxValue;
        }
        public override void Update(float delta)
        {
            timeAlive += delta;
            if (timeAlive > 3.0f)
            {
                // After 3 s the smoke tint eases toward desiredColor, which defaults to fully
                // transparent white.
                lightDamage.Color = Color.Lerp(lightDamage.Color, desiredColor, delta);
            }
            DebugDraw.DrawBox(renderable.BoundingBox, Color.Red);
            // Smoke scale goes from size/50 down to size/100 as timeAlive runs from 0 to 4 s: a
            // piece whose size vector is 100 long starts at 2 and settles at 1.
            float maxScale = renderable.Size.Length() / 50;
            float minScale = renderable.Size.Length() / 100;

            lightDamage.Scale = new Vector2(MoreMath.Lerp(maxScale, minScale, MoreMath.Clamp(timeAlive * 0.25f, 0, 1)));

            lightDamage.Z = renderable.Z - 0.01f;
            lightDamage.Position = Position;
            base.Update(delta);
        }
        public override void Shutdown()
        {
            lightDamage.Stop();
            lightDamage.Hide();
            lightDamage.Release();

            base.Shutdown();
        }
    }
}
