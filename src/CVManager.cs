using UnityEngine;

// Unit voices on one AudioSource kept across scenes: <unit's CV path><event>_<index>.
public class CVManager : MonoBehaviour {

	static CVManager instance;

	AudioSource source;

	public static CVManager GetInstance () {
		if (instance == null) {
			GameObject go = new GameObject ("CVManager");
			DontDestroyOnLoad (go);
			instance = go.AddComponent<CVManager> ();
			instance.source = go.AddComponent<AudioSource> ();
			instance.source.volume = ClientData.instance.systemSetting.Volumn_CV / 100f;
		}
		return instance;
	}

	// A unit without a CV stays silent; a new voice cuts the one playing.
	public void PlayVoice (int unitID, SceneController.SpeakEvent speakEvent, int index) {
		UnitDataObject udo = ClientData.GetUnitData (unitID);
		string path = udo == null ? null : udo.GetCVPath ();
		if (path == null) {
			return;
		}
		source.Stop ();
		source.clip = AssetManager.GetInstance ().LoadAudioClip (path + speakEvent + "_" + index);
		source.Play ();
	}

	// The before-attack event has three lines to pick from, the others one.
	public void CVSpeak (SceneController.SpeakEvent speakEvent, Unit unit, string line = "") {
		if (unit == null) {
			return;
		}
		if (!string.IsNullOrEmpty (line)) {
			Debug.Log ("CV " + unit.UnitID + ": " + line);
		}
		PlayVoice (unit.UnitID, speakEvent, speakEvent == SceneController.SpeakEvent.beforeAttack ? Random.Range (0, 3) : 0);
	}

	public void SetVolume (float v) {
		source.volume = v;
	}
}
