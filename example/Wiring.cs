// The start plays the Unity editor's part: a scene's root objects get their components, and the
// serialized fields that the editor would have wired get fresh objects with those components.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public class SceneBuilder
{
	const int MaxDepth = 4;
	readonly List<GameObject> roots = new List<GameObject>();
	readonly List<KeyValuePair<Component, int>> made = new List<KeyValuePair<Component, int>>();
	readonly Dictionary<string, Component> named = new Dictionary<string, Component>();
	readonly HashSet<Type> unique = new HashSet<Type>();
	readonly bool template;

	public SceneBuilder(bool template = false) { this.template = template; }

	// A root object holding the component; it stays inactive until Done, as a scene that is still loading.
	public T Add<T>(string name = null) where T : Component { return (T)Add(typeof(T), name); }

	public Component Add(Type type, string name = null)
	{
		GameObject go = new GameObject(name ?? type.Name);
		go.SetActive(false);
		roots.Add(go);
		unique.Add(type);
		return Made(go.AddComponent(type), 0, name);
	}

	// A component on its own child object of a root, found by fields named like it.
	public T AddUnder<T>(Component parent, string name) where T : Component
	{
		GameObject go = new GameObject(name);
		go.transform.parent = parent.transform;
		return (T)Made(go.AddComponent(typeof(T)), 1, name);
	}

	public T Find<T>() where T : Component
	{
		return made.Select(m => m.Key).OfType<T>().FirstOrDefault();
	}

	public IEnumerable<T> All<T>() where T : Component
	{
		return made.Select(m => m.Key).OfType<T>();
	}

	// Wires every field of every component made, then activates the roots (Awake, OnEnable).
	public void Done(Action wired = null)
	{
		for (int i = 0; i < made.Count; i++)
			Wire(made[i].Key, made[i].Value);
		if (wired != null)
			wired();
		foreach (GameObject go in roots)
			go.SetActive(true);
	}

	Component Made(Component c, int depth, string name)
	{
		Type[] with;
		if (Prefabs.With.TryGetValue(c.GetType(), out with))
			foreach (Type w in with)
				if (c.GetComponent(w) == null)
					Made(c.gameObject.AddComponent(w), depth, null);
		made.Add(new KeyValuePair<Component, int>(c, depth));
		if (name != null)
			named[name] = c;
		return c;
	}

	void Wire(Component c, int depth)
	{
		for (Type t = c.GetType(); t != null && t.Namespace != "UnityEngine"; t = t.BaseType)
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
					continue;
				object v = Value(c, f, depth);
				if (v != null)
					f.SetValue(c, v);
			}
	}

	object Value(Component owner, FieldInfo f, int depth)
	{
		Type t = f.FieldType;
		object current = f.GetValue(owner);
		if (current != null && Plain(t))
			Fill(current);
		if (current is Object ? (Object)current : current != null)
			return null;
		if (t == typeof(string))
			return "";
		if (t.IsArray)
			return t.GetArrayRank() == 1 ? Array.CreateInstance(t.GetElementType(), 0) : null;
		if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			return Kept(t) ? Activator.CreateInstance(t) : null;
		if (f.IsDefined(typeof(HideInInspector), true) || depth >= MaxDepth)
			return null;
		if (t == typeof(GameObject))
		{
			if (f.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
				return Prefabs.Template(f.Name, Prefabs.ForField(owner.GetType(), f.Name));
			return Child(owner, f.Name).gameObject;
		}
		if (t == typeof(Transform))
			return Child(owner, f.Name);
		if (typeof(Component).IsAssignableFrom(t))
		{
			Component c;
			if (named.TryGetValue(f.Name, out c) && t.IsInstanceOfType(c))
				return c;
			Component[] same = made.Select(m => m.Key).Where(m => t.IsInstanceOfType(m)).ToArray();
			if (same.Length > 0 && (unique.Contains(same[0].GetType()) || typeof(UIFramePage).IsAssignableFrom(t) && same.Length == 1))
				return same[0];
			if (t.IsAbstract)
				return same.FirstOrDefault();
			// A prefab can't point into a scene: managers, pages and battle units stay unset in a template.
			if (template && (Singleton(t) || typeof(UIFramePage).IsAssignableFrom(t) || t == typeof(Unit)))
				return null;
			return Made(Child(owner, f.Name).gameObject.AddComponent(t), depth + 1, null);
		}
		if (Plain(t) && !t.IsAbstract && t.GetConstructor(Type.EmptyTypes) != null)
			return Fill(Activator.CreateInstance(t));
		return null;
	}

	// a [Serializable] class: Unity fills its strings and collections too
	static bool Plain(Type t)
	{
		return !t.IsValueType && t.IsSerializable && t != typeof(string) && !typeof(Object).IsAssignableFrom(t) && !typeof(IEnumerable).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t);
	}

	static object Fill(object o)
	{
		foreach (FieldInfo f in o.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			if (f.GetValue(o) == null)
			{
				if (f.FieldType == typeof(string))
					f.SetValue(o, "");
				else if (f.FieldType.IsArray)
					f.SetValue(o, Array.CreateInstance(f.FieldType.GetElementType(), 0));
				else if (f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && Kept(f.FieldType))
					f.SetValue(o, Activator.CreateInstance(f.FieldType));
			}
		return o;
	}

	// Unity's editor keeps a list of engine objects, plain values or [Serializable] classes; it leaves others null
	static bool Kept(Type list)
	{
		Type t = list.GetGenericArguments()[0];
		return typeof(Object).IsAssignableFrom(t) || t.IsSerializable && !t.IsGenericType;
	}

	static bool Singleton(Type t)
	{
		const BindingFlags all = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		return t.GetMethod("GetInstance", all, null, Type.EmptyTypes, null) != null
			|| new[] { "instance", "Instance", "ins" }.Any(n => t.GetField(n, all) != null || t.GetProperty(n, all) != null);
	}

	static Transform Child(Component owner, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = owner.transform;
		return go.transform;
	}
}

// Prefabs are not written: Resources.Load of one, or an editor-wired prefab field, gives a template
// holding the game's component that the path or field names.
public static class Prefabs
{
	// Paths, or prefab fields as "Class.field", whose component is not named by their last segment.
	public static readonly Dictionary<string, Type> ByPath = new Dictionary<string, Type>();
	// Components that the editor put beside another on the same object (a panel under its fading page).
	public static readonly Dictionary<Type, Type[]> With = new Dictionary<Type, Type[]>();
	static readonly Dictionary<string, Func<GameObject>> pending = new Dictionary<string, Func<GameObject>>();

	public static Type ForField(Type owner, string field)
	{
		Type t;
		return ByPath.TryGetValue(owner.Name + "." + field, out t) ? t : TypeFor(field);
	}

	public static Type TypeFor(string name)
	{
		Type t;
		if (ByPath.TryGetValue(name, out t))
			return t;
		name = name.Substring(name.LastIndexOf('/') + 1);
		int dot = name.IndexOf('.');
		if (dot > 0)
			name = name.Substring(0, dot);
		name = name.Replace("Prefab", "").Replace("prefab", "").Replace("Obj", "Object");
		if (name.Length == 0)
			return null;
		name = char.ToUpperInvariant(name[0]) + name.Substring(1);
		foreach (string n in new[] { name, name.Replace("Object", "Obj"), name.Replace("ObjectObject", "Object") })
		{
			t = typeof(SceneController).Assembly.GetType(n);
			if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract)
				return t;
		}
		return null;
	}

	// A template object outside every scene: Instantiate copies it; it never runs itself.
	public static GameObject Template(string name, Type component)
	{
		string key = "\u0001" + name + "#" + pending.Count;
		pending[key] = () => Build(name, component);
		return (GameObject)Resources.Load(key, typeof(GameObject));
	}

	static readonly HashSet<Type> building = new HashSet<Type>();

	// a prefab that names itself (a card holding its own card prefab) gets a blank template inside
	static GameObject Build(string name, Type component)
	{
		if (component == null || !building.Add(component))
			return new GameObject(name);
		try
		{
			SceneBuilder b = new SceneBuilder(true);
			GameObject go = b.Add(component, name).gameObject;
			b.Done();
			return go;
		}
		finally
		{
			building.Remove(component);
		}
	}

	public static Object Provide(string path, Type type)
	{
		Func<GameObject> make;
		if (pending.TryGetValue(path, out make))
			return make();
		Type t = TypeFor(path);
		if (t == null || !(type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			return null;
		GameObject go = Build(path.Substring(path.LastIndexOf('/') + 1), t);
		return type == typeof(Object) || type == typeof(GameObject) ? (Object)go : go.GetComponent(type);
	}
}
