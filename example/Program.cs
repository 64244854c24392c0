// The start: plays the Unity host. It hands the engine stand-in the scene table, opens scene 0 and runs
// the frame loop, with typed lines standing in for the touch screen:
//   call <object>.<Method> [args...]      calls a method of that object's component (a button's handler);
//                                         an argument for a GameObject or Component is an object too
//   press <object>                        taps it: its UIButton, else what a touch sends to its components
//   type <object> <text>                  types text into the UIInput on that object
//   load <scene name or index>            loads that scene, as the editor's play button would
//   show                                  prints what the screen shows: open pages and active labels
//   wait [seconds]                        lets frames pass (one second if no number)
//   quit                                  ends, as does the end of input
// An object is "Name" or "Name#n": the n-th (from 1, in hierarchy order) active object of that name or
// holding a component of that type; or "Type[field=value]": the active component of that type whose field
// or property has that value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		Host.LoadScene(0);
		Run(Console.In, Console.Out);
		return 0;
	}

	public static void Run(System.IO.TextReader input, System.IO.TextWriter output)
	{
		string line;
		Host.RunFrames(1);
		while (!Host.QuitRequested && (line = input.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
				continue;
			if (line == "quit")
				break;
			try
			{
				output.WriteLine(Command(line));
			}
			catch (Exception e)
			{
				output.WriteLine("! " + (e.InnerException ?? e).Message);
			}
			Host.RunFrames(1);
		}
	}

	public static string Command(string line)
	{
		string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
		switch (words[0])
		{
			case "wait":
				float seconds = words.Length > 1 ? float.Parse(words[1], CultureInfo.InvariantCulture) : 1f;
				Host.RunFrames(Mathf.CeilToInt(seconds / Host.FrameTime));
				return "> " + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + "s";
			case "show":
				return Show();
			case "press":
				GameObject tapped = Named(words[1]);
				if (tapped.GetComponent<UIButton>() != null)
					tapped.GetComponent<UIButton>().Press();
				else
					Tap(tapped);
				return "> pressed " + words[1];
			case "type":
				UIInput field = Named(words[1]).GetComponent<UIInput>();
				field.value = line.Substring(line.IndexOf(words[1], 5) + words[1].Length).Trim();
				return "> " + words[1] + " = " + field.value;
			case "call":
				return "> " + Call(words[1], words.Skip(2).ToArray());
			case "load":
				int index;
				if (int.TryParse(words[1], out index))
					Host.LoadScene(index);
				else
					Host.LoadScene(words[1]);
				return "> loaded " + words[1];
		}
		return "? call, press, type, load, show, wait, quit";
	}

	public static object Call(string target, string[] args)
	{
		int dot = target.LastIndexOf('.');
		string objectName = target.Substring(0, dot), method = target.Substring(dot + 1);
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		Func<MethodInfo, bool> fits = x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length;
		MonoBehaviour[] on = Named(objectName).GetComponents<MonoBehaviour>();
		string typeName = Regex.Match(objectName, @"^\w+").Value;
		MonoBehaviour mb = on.FirstOrDefault(c => Is(c.GetType(), typeName)) ?? on.First(c => c.GetType().GetMethods(all).Any(fits));
		MethodInfo m = mb.GetType().GetMethods(all).First(fits);
		ParameterInfo[] ps = m.GetParameters();
		object[] values = ps.Select((p, i) => i < args.Length ? Parse(args[i], p.ParameterType) : p.DefaultValue).ToArray();
		object result = m.Invoke(m.IsStatic ? null : mb, values);
		if (result is IEnumerator)
		{
			mb.StartCoroutine((IEnumerator)result);
			return "started " + target;
		}
		return result ?? "done";
	}

	static object Parse(string text, Type type)
	{
		if (type == typeof(string))
			return text;
		if (type == typeof(GameObject) && text != "null")
			return Named(text);
		if (typeof(Component).IsAssignableFrom(type) && text != "null")
			return Named(text).GetComponent(type);
		if (type.IsEnum)
			return Enum.Parse(type, text);
		if (!type.IsValueType && text == "null")
			return null;
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	public static IEnumerable<T> Active<T>() where T : Component
	{
		return Host.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
	}

	// the active objects in hierarchy order: each root, then its children in order
	static IEnumerable<GameObject> Hierarchy()
	{
		return Host.AllObjects.Where(g => g.transform.parent == null).SelectMany(g => g.GetComponentsInChildren<Transform>()).Select(t => t.gameObject);
	}

	static bool Is(Type type, string name)
	{
		for (; type != null; type = type.BaseType)
			if (type.Name == name)
				return true;
		return false;
	}

	// an object as a typed line names it: Name, Name#n, or Type[field=value]
	public static GameObject Named(string text)
	{
		Match m = Regex.Match(text, @"^(\w+)\[(\w+)=(.*)\]$");
		if (m.Success)
			return Hierarchy().SelectMany(g => g.GetComponents<Component>()).First(c => Is(c.GetType(), m.Groups[1].Value)
				&& Convert.ToString(Member(c, m.Groups[2].Value), CultureInfo.InvariantCulture) == m.Groups[3].Value).gameObject;
		m = Regex.Match(text, @"^(.+?)(?:#(\d+))?$");
		string name = m.Groups[1].Value;
		int n = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 1;
		GameObject found = Hierarchy().Where(g => g.name == name || g.GetComponents<Component>().Any(c => Is(c.GetType(), name))).Skip(n - 1).FirstOrDefault();
		if (found == null)
			throw new ArgumentException("no active object " + text);
		return found;
	}

	static object Member(object o, string name)
	{
		const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
		FieldInfo f = o.GetType().GetField(name, all);
		return f != null ? f.GetValue(o) : o.GetType().GetProperty(name, all).GetValue(o);
	}

	// what a tap sends to the object's components: NGUI's press, release and click, Unity's mouse down and up
	static void Tap(GameObject go)
	{
		foreach (KeyValuePair<string, object> message in new[] { Message("OnPress", true), Message("OnPress", false), Message("OnClick", null),
			Message("OnMouseDown", null), Message("OnMouseUp", null), Message("OnMouseUpAsButton", null) })
			foreach (MonoBehaviour mb in go.GetComponents<MonoBehaviour>())
			{
				MethodInfo m = null;
				for (Type t = mb.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.FirstOrDefault(x => x.Name == message.Key && x.GetParameters().Length == (message.Value == null ? 0 : 1));
				if (m == null || !mb.enabled || !go.activeInHierarchy)
					continue;
				IEnumerator e = m.Invoke(mb, message.Value == null ? null : new[] { message.Value }) as IEnumerator;
				if (e != null)
					mb.StartCoroutine(e);
			}
	}

	static KeyValuePair<string, object> Message(string name, object value) { return new KeyValuePair<string, object>(name, value); }

	public static string Show()
	{
		string pages = string.Join(" ", Active<UIFramePage>().Select(p => p.URL));
		string labels = string.Join(" | ", Active<UILabel>().Select(l => l.text).Where(t => !string.IsNullOrEmpty(t)));
		return "scene objects: " + string.Join(" ", Host.AllObjects.Where(g => g.transform.parent == null && g.activeSelf).Select(g => g.name))
			+ "\npages: " + pages + "\nlabels: " + labels;
	}
}
