using UnityEngine;

// System sounds on a pool of AudioSources kept across scenes; volume from the system setting.
public class SystemSFX : MonoBehaviour {

	static SystemSFX instance;

	float volume, targetVolume, volumeSpeed;

	public static SystemSFX GetInstance () {
		if (instance == null) {
			GameObject go = new GameObject ("SystemSFX");
			DontDestroyOnLoad (go);
			instance = go.AddComponent<SystemSFX> ();
			instance.volume = instance.targetVolume = ClientData.instance.systemSetting.Volumn_System / 100f;
		}
		return instance;
	}

	void Update () {
		float step = volumeSpeed * Time.deltaTime;
		volume = Mathf.Clamp (targetVolume, volume - step, volume + step);
		foreach (AudioSource s in GetComponents<AudioSource> ()) {
			s.volume = volume;
		}
	}

	public void Play (string path) {
		Play (AssetManager.GetInstance ().LoadAudioClip (path));
	}

	// Plays on a free source of the pool, adding one when all are busy.
	public void Play (AudioClip clip) {
		AudioSource free = null;
		foreach (AudioSource s in GetComponents<AudioSource> ()) {
			if (!s.isPlaying) {
				free = s;
				break;
			}
		}
		if (free == null) {
			free = gameObject.AddComponent<AudioSource> ();
		}
		Play (free, clip);
	}

	public void Play (AudioSource source, AudioClip clip) {
		source.clip = clip;
		source.loop = false;
		source.volume = volume;
		source.Play ();
	}

	public void setSFXVolume (float v, float fadeTime = 0f) {
		targetVolume = v;
		if (fadeTime <= 0f) {
			volume = v;
		} else {
			volumeSpeed = Mathf.Abs (v - volume) / fadeTime;
		}
	}
}
