using System.Collections.Generic;
using UnityEngine;
using LitJson;

public class SystemConfig {

	static SystemConfig _instance;

	// Settings from Resources/SystemConfig.txt, a flat JSON object of strings, read on first use.
	public static SystemConfig instance {
		get {
			if (_instance == null) {
				_instance = new SystemConfig ();
			}
			return _instance;
		}
	}

	public Dictionary<string, string> global;

	SystemConfig () {
		TextAsset config = Resources.Load ("SystemConfig") as TextAsset;
		global = JsonMapper.ToObject<Dictionary<string, string>> (config.text);
	}
}
