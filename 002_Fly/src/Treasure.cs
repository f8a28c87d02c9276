/*
 * Defines a collectable coin pickup that physics moves unless it is being carried. Its value sets
 * its scale and texture, and GetGoldFor turns a value into gold. Each instance carries a Carryable
 * component and a sparkle effect that follows it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Fly
{
    public class Treasure : PhysicsObj
    {
        /// <summary>
        /// GetGoldFor returns 4.5 for Small, 8 for Large and 0 for either processed value.
        /// </summary>
        public enum ValueType
        {
            Small = 4,
            Large = 8,
            SmallProcessed = 6,
            LargeProcessed = 12,
        }
        public float timeAlive = 0;
        ValueType value = ValueType.Small;

        

        public override bool IsType(int type)
        {
            if (type == CannonObjType.Treasure)
            {
                return true;
            }
            return base.IsType(type);
        }
        public ValueType Value
        {
            get { return value; }
            // Resets the colour and applies the texture and scale for Small or Large, then
            // recomputes the box because the sprite bounds change. Processed values keep the
            // current texture and scale.
            set
            {
                this.value = value;
                
                renderable.Color = Color.White;
                if (this.value == ValueType.Large)
                {
                    renderable.Scale = new Vector2(1.25f, 1.25f);
                    (renderable as Sprite).SetTexture("UI/Global/coins_large");
                }
                if (this.value == ValueType.Small)
                {
                    (renderable as Sprite).SetTexture("UI/Global/coins_large");
                    renderable.Scale = new Vector2(1.10f, 1.10f) ;
                }
                UpdateBBox();
            }
        }
        static public float GetGoldFor(Treasure.ValueType v)
        {
            if (v == Treasure.ValueType.Small)
                return 4.5f;
            if(v == Treasure.ValueType.Large)
                return 8;
            return 0;
        }
        public Treasure()
        {
            
            (renderable as Sprite).SetTexture("UI/Global/coins");
            renderable.Scale = new Vector2(0.25f, 0.25f);
            renderable.Z = Terrain.BaseZ - 0.001f;
            renderable.Show();
            // Collides only with units and commanders.
            life = 30;
            collsionInclude = new int[2];
            collsionInclude[0] = CannonObjType.Unit;
            collsionInclude[1] = CannonObjType.Commander;
            base.NoCollide = false;
            // Each instance takes the next number from the shared counter, in creation order.
            tid = counter++;
            updateEveryNFrame = 1;
            UpdateBBox();
            // Carryable is the first component added here, and Update reads it back as component
            // 0.
            Carryable c = new Carryable(this);
            gameComponents.Add(c);

            sparkle = GEffect.LoadEffectFromFile("Content/Effects/sparkle_diamonds.txt", Game1.content);
           
        }
        /// <summary>
        /// Stores the sprite's bounds relative to the object's position.
        /// </summary>
        void UpdateBBox()
        {
            BoundingBox b = renderable.BoundingBox;
            b.Min -= new Vector3(this.Position,0);
            b.Max -= new Vector3(this.Position, 0);
            this.BBox = b;
        }
        static int counter = 0;
        int tid = 0;
        
        public override void Update(float delta)
        {
            timeAlive += delta;
            DebugDraw.DrawBox(BBox, Color.White);

            sparkle.Z = (renderable as Sprite).Z + 0.01f;
            sparkle.Show();
            sparkle.Scale = new Vector2(2,2);
            sparkle.Position = (renderable as Sprite).Center;
            Carryable c = (GetComponent(0) as Carryable);
            
            // Physics runs only while no carrier holds the treasure.
            if(c.carriedBy == null)
                base.Update(delta);

        }

        /// <summary>
        /// Hides and releases the sparkle before the base shutdown.
        /// </summary>
        public override void Shutdown()
        {
            sparkle.Hide();
            sparkle.Release();
            base.Shutdown();
        }
        GEffect sparkle;
        public object carriedBy = null;
    }
}
