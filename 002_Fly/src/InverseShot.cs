/*
 * Defines a Shot subtype that also answers true for CannonObjType.InverseShot and sets
 * desiredTimeMod to 1 after base initialisation. All other behaviour is passed straight to Shot.
 */
using Microsoft.Xna.Framework;


namespace Fly
{
    class InverseShot : Shot
    {
		public override bool IsType(int type)
		{
			if (type == CannonObjType.InverseShot)
				return true;
			return base.IsType(type);
		}

        public InverseShot()
            : base()
        {
        }
        public override void Init()
        {
            base.Init();
            desiredTimeMod = 1f;
        }
        public override void Explode()
        {
            base.Explode();
        }

        public override void Update(float delta)
        {
            base.Update(delta);
        }
    }
}
