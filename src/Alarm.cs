using System;
using System.Collections.Generic;

// Stands in for the device's local notification service: keeps the scheduled alarms in a list.
public static class Alarm {

	public class Entry {
		public string name;
		public string title;
		public string label;
		public DateTime fireTime;
	}

	public static List<Entry> alarms = new List<Entry> ();

	static bool _enable = true;

	// Turning alarms off drops the scheduled ones.
	public static bool enable {
		get { return _enable; }
		set {
			_enable = value;
			if (!value) {
				alarms.Clear ();
			}
		}
	}

	// An alarm of the same name is replaced; one due now or earlier is not kept.
	public static void StartAlarm (string name, string title, string label, int seconds) {
		alarms.RemoveAll (a => a.name == name);
		if (!_enable || seconds <= 0) {
			return;
		}
		Entry entry = new Entry ();
		entry.name = name;
		entry.title = title;
		entry.label = label;
		entry.fireTime = DateTime.Now.AddSeconds (seconds);
		alarms.Add (entry);
	}
}
