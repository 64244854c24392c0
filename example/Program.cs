// The start: plays the Unity host. It hands the engine stand-in the scene table, opens scene 0 and runs
// the frame loop, with typed lines standing in for the touch screen:
//   call <Component>.<Method> [args...]   calls a public method of an active component (a button's handler)
//   press <object name>                   presses the UIButton on that object
//   type <object name> <text>             types text into the UIInput on that object
//   show                                  prints what the screen shows: open pages and active labels
//   wait [seconds]                        lets frames pass (one second if no number)
//   quit                                  ends, as does the end of input
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
				UIButton button = Active<UIButton>().First(b => b.name == words[1]);
				button.Press();
				return "> pressed " + words[1];
			case "type":
				UIInput field = Active<UIInput>().First(i => i.name == words[1]);
				field.value = line.Substring(line.IndexOf(words[1], 5) + words[1].Length).Trim();
				return "> " + words[1] + " = " + field.value;
			case "call":
				return "> " + Call(words[1], words.Skip(2).ToArray());
		}
		return "? call, press, type, show, wait, quit";
	}

	public static object Call(string target, string[] args)
	{
		int dot = target.LastIndexOf('.');
		string typeName = target.Substring(0, dot), method = target.Substring(dot + 1);
		MonoBehaviour mb = Active<MonoBehaviour>().First(m => m.GetType().Name == typeName);
		MethodInfo m = mb.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
			.First(x => x.Name == method && x.GetParameters().Count(p => !p.IsOptional) <= args.Length && x.GetParameters().Length >= args.Length);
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
		if (type.IsEnum)
			return Enum.Parse(type, text);
		if (!type.IsValueType && text == "null")
			return null;
		return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
	}

	public static System.Collections.Generic.IEnumerable<T> Active<T>() where T : Component
	{
		return Host.AllObjects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<T>());
	}

	public static string Show()
	{
		string pages = string.Join(" ", Active<UIFramePage>().Select(p => p.URL));
		string labels = string.Join(" | ", Active<UILabel>().Select(l => l.text).Where(t => !string.IsNullOrEmpty(t)));
		return "scene objects: " + string.Join(" ", Host.AllObjects.Where(g => g.transform.parent == null && g.activeSelf).Select(g => g.name))
			+ "\npages: " + pages + "\nlabels: " + labels;
	}
}
