using System.Collections;
using UnityEngine;

// Stands in for the device's push notification service: Sync registers the push setting and
// keeps it; there is no device token here, so PushID stays as it is.
public class PushHelper {

	static PushHelper _instance;

	public static PushHelper instance {
		get {
			if (_instance == null) {
				_instance = new PushHelper ();
			}
			return _instance;
		}
	}

	public IEnumerator Sync () {
		ClientData.SystemSetting setting = ClientData.instance.systemSetting;
		yield return null;
		setting.isPushSetToServer = true;
		ClientData.instance.SaveSystemSetting ();
		Debug.Log ("Push " + (setting.isEnablePush ? "on" : "off"));
	}
}
