// Stand-in for HOTween v1 (Holoville.HOTween): tweens a named field or property of a target on the engine's clock.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Holoville.HOTween.Plugins;

namespace Holoville.HOTween
{
	/// <summary>
	/// Only part of HOTween's ease types are listed; the library also offers quart, quint, circ,
	/// elastic and bounce eases, among others.
	/// </summary>
	public enum EaseType
	{
		Linear, EaseInQuad, EaseOutQuad, EaseInOutQuad, EaseInCubic, EaseOutCubic,
		EaseInExpo, EaseOutExpo, EaseInOutExpo, EaseOutSine, EaseInOutSine, EaseInBack, EaseOutBack,
	}

	public class TweenParms
	{
		internal List<KeyValuePair<string, object>> props = new List<KeyValuePair<string, object>>();
		internal EaseType ease = EaseType.EaseOutQuad;
		internal float delay;
		internal Action onComplete;

		// endVal is the value to reach, or a PlugVector3X/Y/Z that moves one axis.
		public TweenParms Prop(string p, object endVal) { props.Add(new KeyValuePair<string, object>(p, endVal)); return this; }
		public TweenParms Ease(EaseType e) { ease = e; return this; }
		public TweenParms Delay(float d) { delay = d; return this; }
		public TweenParms OnComplete(Action c) { onComplete = c; return this; }
	}

	public class Tweener
	{
		class Prop
		{
			public PropertyInfo pi;
			public FieldInfo fi;
			public object start, end;
			public ABSTweenPlugin plug;
		}

		internal object target;
		float duration, elapsed, delay;
		EaseType ease;
		Action onComplete;
		List<Prop> props = new List<Prop>();
		bool started;

		public bool isComplete { get; private set; }

		internal Tweener(object target, float duration, TweenParms p)
		{
			this.target = target;
			this.duration = duration;
			ease = p.ease;
			delay = p.delay;
			onComplete = p.onComplete;
			Type t = target.GetType();
			foreach (KeyValuePair<string, object> kv in p.props)
			{
				Prop pr = new Prop();
				pr.pi = t.GetProperty(kv.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (pr.pi == null) pr.fi = t.GetField(kv.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				pr.plug = kv.Value as ABSTweenPlugin;
				pr.end = kv.Value;
				if (pr.pi != null || pr.fi != null) props.Add(pr);
				else Debug.LogWarning("HOTween: " + t.Name + " has no property " + kv.Key + ", left out of the tween");
			}
		}

		// Returns false once the tween is over.
		internal bool Update(float dt)
		{
			if (isComplete) return false;
			UnityEngine.Object uo = target as UnityEngine.Object;
			if ((object)uo != null && !uo) { isComplete = true; return false; }
			if (delay > 0f)
			{
				delay -= dt;
				if (delay > 0f) return true;
				dt = -delay;
			}
			if (!started)
			{
				started = true;
				foreach (Prop p in props)
				{
					p.start = Get(p);
					if (p.plug != null) p.start = p.plug.Start(p.start);
					else p.end = Match(p.end, p.start);
				}
			}
			elapsed += dt;
			float t = duration > 0f ? Math.Min(elapsed / duration, 1f) : 1f;
			float e = Eased(ease, t);
			foreach (Prop p in props)
			{
				if (p.plug != null) Set(p, p.plug.Apply(Get(p), (float)p.start, e));
				else Set(p, Lerp(p.start, p.end, e));
			}
			if (t < 1f) return true;
			isComplete = true;
			if (onComplete != null) onComplete();
			return false;
		}

		object Get(Prop p) { return p.pi != null ? p.pi.GetValue(target, null) : p.fi.GetValue(target); }

		void Set(Prop p, object v)
		{
			if (p.pi != null) p.pi.SetValue(target, v, null);
			else p.fi.SetValue(target, v);
		}

		static object Match(object end, object like)
		{
			if (like is float) return System.Convert.ToSingle(end);
			return end;
		}

		static float L(float a, float b, float t) { return a + (b - a) * t; }

		static object Lerp(object a, object b, float t)
		{
			if (a is float) return L((float)a, (float)b, t);
			if (a is Vector3) { Vector3 x = (Vector3)a, y = (Vector3)b; return new Vector3(L(x.x, y.x, t), L(x.y, y.y, t), L(x.z, y.z, t)); }
			if (a is Vector2) { Vector2 x = (Vector2)a, y = (Vector2)b; return new Vector2(L(x.x, y.x, t), L(x.y, y.y, t)); }
			if (a is Quaternion)
			{
				Quaternion x = (Quaternion)a, y = (Quaternion)b;
				float s = x.x * y.x + x.y * y.y + x.z * y.z + x.w * y.w < 0f ? -1f : 1f;
				float qx = L(x.x, s * y.x, t), qy = L(x.y, s * y.y, t), qz = L(x.z, s * y.z, t), qw = L(x.w, s * y.w, t);
				float n = (float)Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
				return new Quaternion(qx / n, qy / n, qz / n, qw / n);
			}
			// A value of any other type, such as a Color or an int, keeps its start value and
			// jumps to the end only when the tween finishes, unlike HOTween, whose plugins also
			// interpolate colours and other number types.
			return t < 1f ? a : b;
		}

		static float Eased(EaseType e, float t)
		{
			const float c1 = 1.70158f, c3 = c1 + 1f;
			switch (e)
			{
				case EaseType.EaseInQuad: return t * t;
				case EaseType.EaseOutQuad: return t * (2f - t);
				case EaseType.EaseInOutQuad: return t < 0.5f ? 2f * t * t : 1f - 2f * (1f - t) * (1f - t);
				case EaseType.EaseInCubic: return t * t * t;
				case EaseType.EaseOutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
				case EaseType.EaseInExpo: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
				case EaseType.EaseOutExpo: return t >= 1f ? 1f : 1f - (float)Math.Pow(2, -10 * t);
				case EaseType.EaseInOutExpo:
					if (t <= 0f || t >= 1f) return t;
					return t < 0.5f ? (float)Math.Pow(2, 20 * t - 10) / 2f : (2f - (float)Math.Pow(2, -20 * t + 10)) / 2f;
				case EaseType.EaseOutSine: return (float)Math.Sin(t * Math.PI / 2);
				case EaseType.EaseInOutSine: return (float)(1 - Math.Cos(t * Math.PI)) / 2f;
				case EaseType.EaseInBack: return c3 * t * t * t - c1 * t * t;
				case EaseType.EaseOutBack: return 1f + c3 * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
				default: return t;
			}
		}
	}

	public class HOTween
	{
		static List<Tweener> tweens = new List<Tweener>();
		static Runner runner;

		public static Tweener To(object target, float duration, TweenParms p)
		{
			if (runner == null)
			{
				GameObject go = new GameObject("HOTween");
				UnityEngine.Object.DontDestroyOnLoad(go);
				runner = go.AddComponent<Runner>();
			}
			Tweener tw = new Tweener(target, duration, p);
			tweens.Add(tw);
			return tw;
		}

		// Ends the target's tweens where they stand; returns how many were running.
		public static int Kill(object target) { return tweens.RemoveAll(tw => tw.target == target); }

		public static bool IsTweening(object target) { return tweens.Exists(tw => tw.target == target && !tw.isComplete); }

		// Advances every tween once a frame.
		class Runner : MonoBehaviour
		{
			void Update()
			{
				foreach (Tweener tw in tweens.ToArray())
					if (!tw.Update(Time.deltaTime)) tweens.Remove(tw);
			}
		}
	}
}
