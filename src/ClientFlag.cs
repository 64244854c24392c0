using System.Collections.Generic;
using LitJson;

// Flags kept on the device in the local file "ClientFlag", a JSON object of strings.
public static class ClientFlag {

	const string FILE = "ClientFlag";

	static Dictionary<string, string> flags;

	static Dictionary<string, string> Flags {
		get {
			if (flags == null) {
				string text = LocalFileHandler.instance.Load (FILE);
				flags = text == string.Empty ? new Dictionary<string, string> () : JsonMapper.ToObject<Dictionary<string, string>> (text);
			}
			return flags;
		}
	}

	// An unknown key gives 0.
	public static int Get (string key) {
		string val = GetStr (key);
		return val == string.Empty ? 0 : int.Parse (val);
	}

	public static void Set (string key, int val) {
		SetStr (key, val.ToString ());
	}

	// An unknown key gives an empty string.
	public static string GetStr (string key) {
		string val;
		return Flags.TryGetValue (key, out val) ? val : string.Empty;
	}

	public static void SetStr (string key, string val) {
		Flags [key] = val;
		LocalFileHandler.instance.Save (JsonMapper.ToJson (flags), FILE);
	}
}
