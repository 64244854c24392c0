// Stand-in for the Unity engine: objects, game objects, components, transforms and the script attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		int id = ++nextId;
		string mName = "";
		internal bool destroyed;

		public virtual string name { get { return mName; } set { mName = value; } }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || o == null && IsNull(this); }
		public override int GetHashCode() { return id; }
		internal void NewId() { id = ++nextId; }

		internal static bool IsNull(Object o) { return (object)o == null || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) { return IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object o) { Destroy(o, 0f); }
		public static void Destroy(Object o, float t) { if (!IsNull(o)) Host.destroyQueue.Add(new KeyValuePair<Object, float>(o, Time.time + t)); }
		public static void DestroyImmediate(Object o) { Host.DestroyNow(o); }
		/// <summary>
		/// allowDestroyingAssets is ignored here; Unity refuses to destroy an asset unless it is
		/// true.
		/// </summary>
		public static void DestroyImmediate(Object o, bool allowDestroyingAssets) { Host.DestroyNow(o); }

		public static void DontDestroyOnLoad(Object o)
		{
			GameObject g = o is Component ? ((Component)o).gameObject : o as GameObject;
			// For a child object this marks the whole root hierarchy, whereas Unity only accepts
			// root objects and logs a warning otherwise.
			if (g != null)
				g.transform.root.gameObject.keep = true;
		}

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		/// <summary>
		/// Only components are tested, so asking for typeof(GameObject) gives null here, whereas
		/// Unity can return a GameObject.
		/// </summary>
		public static Object FindObjectOfType(Type t)
		{
			foreach (GameObject g in Host.objects)
				if (g.live)
					foreach (Component c in g.comps)
						if (t.IsInstanceOfType(c))
							return c;
			return null;
		}

		public static T Instantiate<T>(T o) where T : Object { return (T)Host.Clone(o, null, null); }
		public static Object Instantiate(Object o) { return Host.Clone(o, null, null); }
		public static Object Instantiate(Object o, Vector3 position, Quaternion rotation) { return Host.Clone(o, position, rotation); }
	}

	public sealed class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal bool active = true, live, template, keep, dying;
		Transform mTransform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			template = Host.makingTemplates > 0;
			mTransform = new Transform();
			mTransform.go = this;
			comps.Add(mTransform);
			live = !template;
			Host.objects.Add(this);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return active; } }
		public int layer { get; set; }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = mTransform; t != null; t = t.parent)
					if (!t.go.active)
						return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (active == value || destroyed)
				return;
			active = value;
			Host.Refresh(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(className);
				if (t != null && typeof(Component).IsAssignableFrom(t))
					return AddComponent(t);
			}
			Debug.LogError("AddComponent asking for invalid class name '" + className + "'");
			return null;
		}

		public Component AddComponent(Type t)
		{
			foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
				if (r.type != null && GetComponent(r.type) == null)
					AddComponent(r.type);
			Component c = (Component)Activator.CreateInstance(t, true);
			c.go = this;
			comps.Add(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null)
			{
				Host.behaviours.Add(mb);
				if (live)
					Host.Activate(mb);
			}
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type t)
		{
			foreach (Component c in comps)
				if (t.IsInstanceOfType(c))
					return c;
			return null;
		}

		public T[] GetComponents<T>() { return comps.OfType<T>().ToArray(); }
		public T GetComponentInChildren<T>() { return (T)(object)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type t) { return Host.Tree(mTransform, false).SelectMany(g => g.comps).FirstOrDefault(c => t.IsInstanceOfType(c)); }
		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Host.Tree(mTransform, includeInactive).SelectMany(g => g.comps).OfType<T>().ToArray(); }

		public T GetComponentInParent<T>()
		{
			for (Transform t = mTransform; t != null; t = t.parent)
				if (t.go.activeInHierarchy)
					foreach (Component c in t.go.comps)
						if (c is T)
							return (T)(object)c;
			return default(T);
		}

		public void SendMessage(string methodName, object value)
		{
			bool found = false;
			foreach (Component c in comps.ToArray())
			{
				MethodInfo m = c is MonoBehaviour ? Host.FindMethod(c.GetType(), methodName, true) : null;
				if (m == null)
					continue;
				found = true;
				Host.Call(c, m, m.GetParameters().Length == 1 ? new object[] { value } : null);
			}
			if (!found)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public Animation animation { get { return GetComponent<Animation>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
			foreach (GameObject g in Host.objects)
			{
				if (!g.live || g.name != parts[0] || (name.StartsWith("/") && g.transform.parent != null))
					continue;
				Transform t = parts.Length > 1 ? g.transform.Find(parts[1]) : g.transform;
				if (t != null && t.go.live)
					return t.go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public Component GetComponent(Type t) { return go.GetComponent(t); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type t) { return go.GetComponentInChildren(t); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return go.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public void SendMessage(string methodName, object value) { go.SendMessage(methodName, value); }
		public Animation animation { get { return go.animation; } }
		public AudioSource audio { get { return go.audio; } }
		public Camera camera { get { return go.camera; } }
		public Renderer renderer { get { return go.renderer; } }
		public Collider collider { get { return go.collider; } }
		public Rigidbody rigidbody { get { return go.rigidbody; } }
	}

	public class Behaviour : Component
	{
		internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value)
					return;
				mEnabled = value;
				MonoBehaviour mb = this as MonoBehaviour;
				if (mb != null && go != null && go.live && mb.awoken)
					Host.SetEnabled(mb, value);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, onEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartRoutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Host.FindMethod(GetType(), methodName, true);
			if (m == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			IEnumerator e = m.Invoke(this, m.GetParameters().Length == 1 ? new object[] { value } : null) as IEnumerator;
			return e == null ? null : Host.StartRoutine(this, e, methodName);
		}

		public void StopCoroutine(string methodName) { Host.StopRoutines(this, c => c.method == methodName); }
		public void StopCoroutine(IEnumerator routine) { Host.StopRoutines(this, c => c.root == routine); }
		public void StopAllCoroutines() { Host.StopRoutines(this, c => true); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform mParent;
		internal List<Transform> children = new List<Transform>();
		Vector3 mPos, mScale = Vector3.one;
		Quaternion mRot = Quaternion.identity;

		internal Transform() { }

		public Vector3 localPosition { get { return mPos; } set { mPos = value; } }
		public Quaternion localRotation { get { return mRot; } set { mRot = value; } }
		public Vector3 localScale { get { return mScale; } set { mScale = value; } }

		public Vector3 position
		{
			get { return mParent == null ? mPos : mParent.TransformPoint(mPos); }
			set { mPos = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return mParent == null ? mRot : mParent.rotation * mRot; }
			set { mRot = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}

		public Vector3 lossyScale { get { return mParent == null ? mScale : Vector3.Scale(mParent.lossyScale, mScale); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p)
		{
			p = mRot * Vector3.Scale(mScale, p) + mPos;
			return mParent == null ? p : mParent.TransformPoint(p);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (mParent != null)
				p = mParent.InverseTransformPoint(p);
			p = Quaternion.Inverse(mRot) * (p - mPos);
			return new Vector3(mScale.x == 0 ? 0 : p.x / mScale.x, mScale.y == 0 ? 0 : p.y / mScale.y, mScale.z == 0 ? 0 : p.z / mScale.z);
		}

		public void Translate(Vector3 v) { position += rotation * v; }
		public void Rotate(Vector3 euler) { mRot = mRot * Quaternion.Euler(euler); }
		public void LookAt(Vector3 p) { if ((p - position).sqrMagnitude > 0) rotation = Quaternion.LookRotation(p - position); }

		public Transform parent { get { return mParent; } set { SetParent(value, true); } }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.mParent != null)
					t = t.mParent;
				return t;
			}
		}

		/// <summary>
		/// Private in this stub, while Unity exposes SetParent(Transform, bool) as a public method.
		/// </summary>
		void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == mParent)
				return;
			Vector3 pos = position, scale = lossyScale;
			Quaternion rot = rotation;
			if (mParent != null)
				mParent.children.Remove(this);
			mParent = p;
			if (p != null)
				p.children.Add(this);
			if (worldPositionStays)
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				mScale = new Vector3(ps.x == 0 ? scale.x : scale.x / ps.x, ps.y == 0 ? scale.y : scale.y / ps.y, ps.z == 0 ? scale.z : scale.z / ps.z);
			}
			Host.Refresh(go);
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }
		public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

		public Transform Find(string path)
		{
			Transform t = this;
			foreach (string part in path.Split('/'))
			{
				t = t.children.FirstOrDefault(c => c.name == part);
				if (t == null)
					return null;
			}
			return t;
		}

	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		/// <summary>
		/// The item name is dropped here; Unity keeps it to build the inspector's context menu.
		/// </summary>
		public ContextMenu(string itemName) { }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// This stub's attribute holds a single type, while Unity's RequireComponent can name up to
		/// three.
		/// </summary>
		public readonly Type type;
		public RequireComponent(Type requiredComponent) { type = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute
	{
		public AddComponentMenu(string menuName) { }
	}
}
