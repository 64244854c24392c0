// Stand-in for HOTween's plugins (Holoville.HOTween.Plugins): PlugVector3X/Y/Z tween one axis of a Vector3.
using UnityEngine;

namespace Holoville.HOTween.Plugins
{
	public abstract class ABSTweenPlugin
	{
		protected float endVal;
		protected ABSTweenPlugin(float endVal) { this.endVal = endVal; }
		protected abstract float Axis(Vector3 v);
		protected abstract Vector3 With(Vector3 v, float a);

		internal object Start(object current) { return Axis((Vector3)current); }
		// Only the plugin's axis changes; the other axes keep what other tweens give them.
		internal object Apply(object current, float start, float t) { return With((Vector3)current, start + (endVal - start) * t); }
	}

	public class PlugVector3X : ABSTweenPlugin
	{
		public PlugVector3X(float endVal) : base(endVal) { }
		protected override float Axis(Vector3 v) { return v.x; }
		protected override Vector3 With(Vector3 v, float a) { return new Vector3(a, v.y, v.z); }
	}

	public class PlugVector3Y : ABSTweenPlugin
	{
		public PlugVector3Y(float endVal) : base(endVal) { }
		protected override float Axis(Vector3 v) { return v.y; }
		protected override Vector3 With(Vector3 v, float a) { return new Vector3(v.x, a, v.z); }
	}

	public class PlugVector3Z : ABSTweenPlugin
	{
		public PlugVector3Z(float endVal) : base(endVal) { }
		protected override float Axis(Vector3 v) { return v.z; }
		protected override Vector3 With(Vector3 v, float a) { return new Vector3(v.x, v.y, a); }
	}
}
