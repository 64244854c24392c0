// Stand-in for the Unity engine: the player loop (lifecycle messages, coroutines, clock, scenes), driven by the host program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal string method;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object wait;
		internal float resumeAt;
		internal int frame, tick;
		internal bool done;
	}

	public class AsyncOperation : YieldInstruction
	{
		/// <summary>
		/// Always done; Unity's is false until its load finishes.
		/// </summary>
		public bool isDone { get { return true; } }
	}

	public static class Time
	{
		internal static double now;
		internal static int frames;
		public static float time { get { return (float)now; } }
		/// <summary>
		/// Every frame lasts exactly FrameTime, and realtimeSinceStartup follows the same clock,
		/// where Unity measures real time; there is no time scale, so unscaled equals scaled.
		/// </summary>
		public static float deltaTime { get { return Host.FrameTime; } }
		public static float unscaledDeltaTime { get { return Host.FrameTime; } }
		public static float realtimeSinceStartup { get { return (float)now; } }
	}

	public static class Host
	{
		public static float FrameTime = 1f / 30f;
		public static bool QuitRequested;
		public static string ResourcesRoot = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static string PersistentDataPath = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
		public static Func<string, Type, Object> PrefabProvider;
		// the host's own view of the log, beside the one callback the game may register
		public static Application.LogCallback Log;

		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<Animation> animations = new List<Animation>();
		internal static List<KeyValuePair<Object, float>> destroyQueue = new List<KeyValuePair<Object, float>>();
		internal static List<KeyValuePair<object, bool>> levelQueue = new List<KeyValuePair<object, bool>>();
		internal static Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		internal static int makingTemplates, tick;
		static List<KeyValuePair<int, string>> sceneKeys = new List<KeyValuePair<int, string>>();
		static List<Action> sceneBuilds = new List<Action>();
		static Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

		public static IEnumerable<GameObject> AllObjects { get { return objects.Where(g => !g.destroyed && !g.transform.root.gameObject.template).ToArray(); } }

		public static void AddScene(int index, string name, Action build)
		{
			sceneKeys.Add(new KeyValuePair<int, string>(index, name));
			sceneBuilds.Add(build);
		}

		public static void LoadScene(int index) { Load(index, false); }
		public static void LoadScene(string name) { Load(name, false); }
		internal static int SceneCount { get { return sceneKeys.Count; } }

		public static void Frame()
		{
			tick++;
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.awoken && !mb.started && mb.mEnabled && mb.go.live && !mb.destroyed)
				{
					mb.started = true;
					Call(mb, FindMethod(mb.GetType(), "Start", false), null);
				}
			// FixedUpdate runs once each frame; Unity runs it on its own fixed step, zero or
			// several times per frame.
			Each("FixedUpdate");
			Each("Update");
			foreach (Animation a in animations.ToArray())
				if (a.destroyed || !a.Sample())
					animations.Remove(a);
			tick++;
			foreach (Coroutine c in routines.ToArray())
				if (!c.done && Ready(c, false))
					Step(c);
			Each("LateUpdate");
			tick++;
			foreach (Coroutine c in routines.ToArray())
				if (!c.done && Ready(c, true))
					Step(c);
			KeyValuePair<Object, float>[] due = destroyQueue.Where(d => d.Value <= Time.time).ToArray();
			destroyQueue.RemoveAll(d => d.Value <= Time.time);
			foreach (KeyValuePair<Object, float> d in due)
				DestroyNow(d.Key);
			KeyValuePair<object, bool>[] levels = levelQueue.ToArray();
			levelQueue.Clear();
			foreach (KeyValuePair<object, bool> l in levels)
				Load(l.Key, l.Value);
			routines.RemoveAll(c => c.done);
			Time.now += FrameTime;
			Time.frames++;
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n; i++)
				Frame();
		}

		public static bool RunUntil(Func<bool> done, int maxFrames)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (done())
					return true;
				Frame();
			}
			return done();
		}

		public static void Reset()
		{
			foreach (GameObject g in objects.ToArray())
				if (g.transform.parent == null)
					DestroyNow(g);
			objects.Clear();
			behaviours.Clear();
			routines.Clear();
			animations.Clear();
			destroyQueue.Clear();
			levelQueue.Clear();
			loaded.Clear();
			sceneKeys.Clear();
			sceneBuilds.Clear();
			Time.now = 0;
			Time.frames = 0;
			makingTemplates = 0;
			QuitRequested = false;
			Application.logCallback = null;
		}

		static void Each(string message)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
				if (mb.started && mb.mEnabled && mb.go.live && !mb.destroyed)
					Call(mb, FindMethod(mb.GetType(), message, false), null);
		}

		internal static void Load(object key, bool additive)
		{
			int i = sceneKeys.FindIndex(k => key is int ? k.Key == (int)key : k.Value == (string)key);
			if (i < 0)
			{
				Debug.LogError("Level '" + key + "' couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (!additive)
				foreach (GameObject g in objects.ToArray())
					if (!g.destroyed && g.transform.parent == null && !g.keep && !g.template)
						DestroyNow(g);
			try
			{
				sceneBuilds[i]();
			}
			catch (Exception e)
			{
				Debug.LogError(e);
			}
			// an additive level that the new scene asks for as it wakes is there before its first frame
			for (int k; !additive && (k = levelQueue.FindIndex(l => l.Value)) >= 0; )
			{
				object next = levelQueue[k].Key;
				levelQueue.RemoveAt(k);
				Load(next, true);
			}
		}

		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			var key = (type, name, withArg);
			MethodInfo m;
			if (methods.TryGetValue(key, out m))
				return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.Where(x => x.Name == name && (x.GetParameters().Length == 0 || withArg && x.GetParameters().Length == 1))
					.OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
			return methods[key] = m;
		}

		internal static void Call(Component c, MethodInfo m, object[] args)
		{
			if (m == null)
				return;
			try
			{
				// Any message that returns an enumerator, Update included, becomes a coroutine
				// here; Unity does not run Update as one.
				IEnumerator e = m.Invoke(c, args) as IEnumerator;
				if (e != null && c is MonoBehaviour)
					((MonoBehaviour)c).StartCoroutine(e);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogError(e.InnerException);
			}
		}

		static void Message(MonoBehaviour mb, string name) { Call(mb, FindMethod(mb.GetType(), name, false), null); }

		internal static void Activate(MonoBehaviour mb)
		{
			if (!mb.awoken)
			{
				mb.awoken = true;
				Message(mb, "Awake");
			}
			if (mb.mEnabled && !mb.onEnabled && mb.go.live && !mb.destroyed)
			{
				mb.onEnabled = true;
				Message(mb, "OnEnable");
			}
		}

		internal static void SetEnabled(MonoBehaviour mb, bool on)
		{
			if (on && !mb.onEnabled)
			{
				mb.onEnabled = true;
				Message(mb, "OnEnable");
			}
			else if (!on && mb.onEnabled)
			{
				mb.onEnabled = false;
				Message(mb, "OnDisable");
			}
		}

		internal static void Refresh(GameObject g)
		{
			Transform p = g.transform.parent;
			Refresh(g, p == null ? !g.template : p.go.live);
		}

		static void Refresh(GameObject g, bool parentLive)
		{
			bool now = parentLive && g.active && !g.dying;
			if (now == g.live)
				return;
			g.live = now;
			foreach (Component c in g.comps.ToArray())
			{
				if (c is Animation)
				{
					if (now)
						((Animation)c).Activated();
					else
						((Animation)c).Stop();
				}
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb == null || mb.destroyed)
					continue;
				if (now && g.live)
					Activate(mb);
				else if (!now)
				{
					SetEnabled(mb, false);
					StopRoutines(mb, r => true);
				}
			}
			foreach (Transform t in g.transform.children.ToArray())
				Refresh(t.go, g.live);
		}

		internal static IEnumerable<GameObject> Tree(Transform t, bool includeInactive)
		{
			if (!includeInactive && !t.go.activeInHierarchy)
				yield break;
			yield return t.go;
			foreach (Transform c in t.children.ToArray())
				foreach (GameObject g in Tree(c, includeInactive))
					yield return g;
		}

		internal static void DestroyNow(Object o)
		{
			if (Object.IsNull(o))
				return;
			GameObject g = o as GameObject;
			if (g != null)
			{
				g.dying = true;
				Refresh(g);
				List<GameObject> all = Tree(g.transform, true).ToList();
				foreach (GameObject x in all)
					foreach (Component c in x.comps.ToArray())
						Remove(c);
				foreach (GameObject x in all)
				{
					x.destroyed = true;
					objects.Remove(x);
				}
				if (g.transform.parent != null)
					g.transform.parent.children.Remove(g.transform);
				g.transform.mParent = null;
			}
			else if (o is Transform)
				Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
			else if (o is Component)
			{
				Component c = (Component)o;
				if (c is MonoBehaviour)
					SetEnabled((MonoBehaviour)c, false);
				Remove(c);
				c.go.comps.Remove(c);
			}
			else
				o.destroyed = true;
		}

		static void Remove(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !mb.destroyed)
			{
				if (mb.awoken)
					Message(mb, "OnDestroy");
				StopRoutines(mb, r => true);
				behaviours.Remove(mb);
			}
			c.destroyed = true;
		}

		internal static Coroutine StartRoutine(MonoBehaviour mb, IEnumerator e, string method)
		{
			if (!mb.go.live)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { owner = mb, root = e, method = method };
			c.stack.Push(e);
			routines.Add(c);
			Step(c);
			return c;
		}

		internal static void StopRoutines(MonoBehaviour mb, Func<Coroutine, bool> which)
		{
			foreach (Coroutine c in routines)
				if (c.owner == (object)mb && which(c))
					c.done = true;
		}

		static bool Ready(Coroutine c, bool endOfFrame)
		{
			if (c.wait is WaitForEndOfFrame)
				return endOfFrame && c.tick < tick;
			if (endOfFrame || c.frame >= Time.frames)
				return false;
			if (c.wait is WaitForSeconds)
				return Time.time >= c.resumeAt;
			if (c.wait is Coroutine)
				return ((Coroutine)c.wait).done;
			if (c.wait is WWW)
				return ((WWW)c.wait).isDone;
			if (c.wait is AsyncOperation)
				return ((AsyncOperation)c.wait).isDone;
			// Everything else, null and WaitForFixedUpdate included, resumes in the pass after
			// Update of a later frame; Unity resumes WaitForFixedUpdate right after FixedUpdate.
			return true;
		}

		static void Step(Coroutine c)
		{
			while (!c.done)
			{
				IEnumerator e = c.stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (Exception ex)
				{
					Debug.LogError(ex);
					c.done = true;
					return;
				}
				if (c.done)
					return;
				if (!more)
				{
					c.stack.Pop();
					if (c.stack.Count == 0)
						c.done = true;
					continue;
				}
				object y = e.Current;
				if (y is IEnumerator)
				{
					c.stack.Push((IEnumerator)y);
					continue;
				}
				c.wait = y;
				c.frame = Time.frames;
				c.tick = tick;
				if (y is WaitForSeconds)
					c.resumeAt = Time.time + ((WaitForSeconds)y).seconds;
				return;
			}
		}

		internal static Object Clone(Object o, Vector3? position, Quaternion? rotation)
		{
			if (Object.IsNull(o))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = o is Component ? ((Component)o).gameObject : o as GameObject;
			if (src == null)
			{
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(o, null);
				copy.name = o.name + "(Clone)";
				copy.NewId();
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			List<GameObject> made = new List<GameObject>();
			makingTemplates++;
			GameObject root;
			try
			{
				root = Copy(src, null, map, made);
			}
			finally
			{
				makingTemplates--;
			}
			foreach (KeyValuePair<Object, Object> p in map)
				if (p.Key is Component && !(p.Key is Transform))
					CopyFields(p.Key, p.Value, map, 0);
			root.name = src.name + "(Clone)";
			root.transform.localPosition = position ?? src.transform.position;
			root.transform.localRotation = rotation ?? src.transform.rotation;
			root.transform.localScale = src.transform.localScale;
			foreach (GameObject g in made)
				g.template = false;
			Refresh(root);
			return map[o];
		}

		static GameObject Copy(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
		{
			GameObject g = new GameObject(src.name);
			made.Add(g);
			map[src] = g;
			map[src.transform] = g.transform;
			g.active = src.active;
			g.transform.localPosition = src.transform.localPosition;
			g.transform.localRotation = src.transform.localRotation;
			g.transform.localScale = src.transform.localScale;
			if (parent != null)
			{
				g.transform.mParent = parent;
				parent.children.Add(g.transform);
			}
			foreach (Component c in src.comps)
				if (!(c is Transform))
				{
					Component n = (Component)Activator.CreateInstance(c.GetType(), true);
					n.go = g;
					g.comps.Add(n);
					if (n is MonoBehaviour)
						behaviours.Add((MonoBehaviour)n);
					map[c] = n;
				}
			foreach (Transform t in src.transform.children)
				Copy(t.go, g.transform, map, made);
			return g;
		}

		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
		{
			// Copies every instance field except delegates, private and non-serialized ones too,
			// along with lists and dictionaries; Unity's Instantiate copies only serialized fields
			// and leaves the rest at their initial values.
			for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (!typeof(Delegate).IsAssignableFrom(f.FieldType))
						f.SetValue(to, Remap(f.GetValue(from), map, depth));
			if (from is Behaviour)
				((Behaviour)to).mEnabled = ((Behaviour)from).mEnabled;
		}

		static object Remap(object v, Dictionary<Object, Object> map, int depth)
		{
			Object mapped;
			if (v is Object)
				return map.TryGetValue((Object)v, out mapped) ? mapped : v;
			if (v == null || v is string || depth > 7)
				return v;
			Type t = v.GetType();
			Array a = v as Array;
			if (a != null && a.Rank == 1)
			{
				Array n = (Array)a.Clone();
				if (!t.GetElementType().IsPrimitive)
					for (int i = 0; i < n.Length; i++)
						n.SetValue(Remap(n.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList n = (IList)Activator.CreateInstance(t);
				foreach (object x in (IList)v)
					n.Add(Remap(x, map, depth + 1));
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				IDictionary n = (IDictionary)Activator.CreateInstance(t);
				foreach (DictionaryEntry e in (IDictionary)v)
					n[Remap(e.Key, map, depth + 1)] = Remap(e.Value, map, depth + 1);
				return n;
			}
			if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !(v is Delegate) && t.Assembly != typeof(object).Assembly)
			{
				object n = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
				CopyFields(v, n, map, depth + 1);
				return n;
			}
			return v;
		}
	}
}
