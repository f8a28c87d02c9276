/*
 * Non-selectable decorative structure with a house texture that claims no territory. SetProperties
 * captures the scale applied by the base properties, and OnFirstUpdate reapplies it as both
 * current and final scale after base.OnFirstUpdate. Update rebuilds the bounding box from the
 * sprite size, centred on zero, each frame.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fly
{
	class PropBuilding : Structure
	{
		public override bool IsType(int type)
		{
			if (type == CannonObjType.PropBuilding) return true;
			return base.IsType(type);
		}
		public PropBuilding(Slot s)
			: base(s)
		{
			renderable = new Sprite();
			(renderable as Sprite).SetTexture("Buildings/Story/house0");
			(renderable as Sprite).Origin = new Vector2(0.5f, 0.9f);
			renderable.Show();
			BBox = renderable.BoundingBox;
			Selectable = false;
		}
		Vector2 scale;
		public override void SetProperties(Dictionary<string, string> props)
		{
			base.SetProperties(props);
			scale = renderable.Scale;
		}
		public override void OnFirstUpdate()
		{
			base.OnFirstUpdate();
			finalScale = scale;
			renderable.Scale = scale;

			territory.FinalRadius = 0;
		}
		public override void Update(float delta)
		{
			base.Update(delta);
			BBox = new BoundingBox(new Vector3(-renderable.Size * 0.5f, 0), new Vector3(renderable.Size * 0.5f, 0));
		}
	}
}
