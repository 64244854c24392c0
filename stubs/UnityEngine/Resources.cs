// Stand-in for the Unity engine: Resources.Load over a data folder, with placeholders for assets that are not there.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] data = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(data); } }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		public static Object Load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			Object o;
			if (Host.loaded.TryGetValue(key, out o) && o)
				return o;
			string file = Find(path + ".txt");
			if (type.IsAssignableFrom(typeof(TextAsset)) && file != null)
				return Host.loaded[key] = new TextAsset { name = Path.GetFileName(path), data = File.ReadAllBytes(file) };
			Host.makingTemplates++;
			try
			{
				o = Host.PrefabProvider == null ? null : Host.PrefabProvider(path, type);
				// A missing asset gives a new placeholder object in this stub, unlike Unity, whose
				// Resources.Load returns null when nothing is found at the path.
				if (o == null)
				{
					string name = path.Substring(path.LastIndexOf('/') + 1);
					if (type == typeof(Object) || type == typeof(GameObject))
						o = new GameObject(name);
					else if (typeof(Component).IsAssignableFrom(type))
						o = new GameObject(name).AddComponent(type);
					else
					{
						o = (Object)Activator.CreateInstance(type, true);
						o.name = name;
					}
				}
			}
			finally
			{
				Host.makingTemplates--;
			}
			return Host.loaded[key] = o;
		}

		// Unity's resource paths don't depend on letter case
		static string Find(string path)
		{
			string found = Host.ResourcesRoot;
			foreach (string part in path.Split('/'))
			{
				found = Directory.Exists(found) ? Directory.EnumerateFileSystemEntries(found)
					.FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase)) : null;
				if (found == null)
					return null;
			}
			return File.Exists(found) ? found : null;
		}

		/// <summary>
		/// Nothing is unloaded in this stub; Unity frees assets that are no longer referenced.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}
}
