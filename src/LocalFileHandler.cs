/*
 * A lazily created singleton that saves and loads whole text files by name under Unity's
 * persistent data path. Save overwrites the file, and Load checks that it exists first.
 */
using System.IO;
using UnityEngine;

public class LocalFileHandler {

	static LocalFileHandler _instance;

	public static LocalFileHandler instance {
		get {
			if (_instance == null) {
				_instance = new LocalFileHandler ();
			}
			return _instance;
		}
	}

	string GetPath (string fileName) {
		return Path.Combine (Application.persistentDataPath, fileName);
	}

	public void Save (string text, string fileName) {
		File.WriteAllText (GetPath (fileName), text);
	}

	// A file that isn't there loads as an empty string.
	public string Load (string fileName) {
		if (!FileExsist (fileName)) {
			return string.Empty;
		}
		return File.ReadAllText (GetPath (fileName));
	}

	public bool FileExsist (string fileName) {
		return File.Exists (GetPath (fileName));
	}
}
