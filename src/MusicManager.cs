/*
 * Plays background music through one AudioSource that is created on first use and kept across
 * scenes. The volume heard is volume times level. volume glides toward targetVolume in Update at
 * volumeSpeed per second. level is the 0..1 fade that the Switching coroutine drives down and up
 * when play or stop changes the track. Each new switch stops the one running, so a fade starts
 * from whatever level the last one reached.
 */
using System.Collections;
using UnityEngine;

// Background music on one looping AudioSource kept across scenes; volume from the system setting.
public class MusicManager : MonoBehaviour {

	static MusicManager instance;

	AudioSource source;
	string current;
	float level = 1f;
	float volume, targetVolume, volumeSpeed;

	static MusicManager GetInstance () {
		if (instance == null) {
			GameObject go = new GameObject ("MusicPlayer");
			DontDestroyOnLoad (go);
			instance = go.AddComponent<MusicManager> ();
			instance.source = go.AddComponent<AudioSource> ();
			instance.volume = instance.targetVolume = ClientData.instance.systemSetting.Volumn_Background / 100f;
		}
		return instance;
	}

	void Update () {
		float step = volumeSpeed * Time.deltaTime;
		// Clamping the target into [volume-step, volume+step] moves volume at most one step per
		// frame. For example, going from 0.2 to 0.8 at 0.3 per second takes two seconds.
		volume = Mathf.Clamp (targetVolume, volume - step, volume + step);
		source.volume = volume * level;
	}

	public static GameObject getMusicPlayer () {
		return GetInstance ().gameObject;
	}

	// Fades the playing track out, then fades the new one in; the track already playing goes on.
	public static void play (string path, float fadeOut = 0f, float fadeIn = 0f) {
		MusicManager mm = GetInstance ();
		if (path == mm.current && mm.source.isPlaying) {
			return;
		}
		mm.current = path;
		mm.source.loop = true;
		mm.StopAllCoroutines ();
		mm.StartCoroutine (mm.Switching (path, fadeOut, fadeIn));
	}

	public static void stop (float fadeOut = 0f) {
		MusicManager mm = GetInstance ();
		mm.current = null;
		mm.StopAllCoroutines ();
		mm.StartCoroutine (mm.Switching (null, fadeOut, 0f));
	}

	public static void setLoop (bool loop) {
		GetInstance ().source.loop = loop;
	}

	public static void setVolume (float v, float fadeTime = 0f) {
		MusicManager mm = GetInstance ();
		mm.targetVolume = v;
		if (fadeTime <= 0f) {
			mm.volume = v;
		} else {
			mm.volumeSpeed = Mathf.Abs (v - mm.volume) / fadeTime;
		}
		mm.source.volume = mm.volume * mm.level;
	}

	IEnumerator Switching (string path, float fadeOut, float fadeIn) {
		// The fade-out is skipped when nothing is playing, so the first track starts without a
		// wait.
		IEnumerator e = Fading (0f, source.isPlaying ? fadeOut : 0f);
		while (e.MoveNext ()) {
			yield return e.Current;
		}
		source.Stop ();
		if (path == null) {
			yield break;
		}
		source.clip = AssetManager.GetInstance ().LoadAudioClip (path);
		source.Play ();
		e = Fading (1f, fadeIn);
		while (e.MoveNext ()) {
			yield return e.Current;
		}
	}

	IEnumerator Fading (float to, float time) {
		float from = level;
		for (float t = 0f; t < time; t += Time.deltaTime) {
			level = Mathf.Lerp (from, to, t / time);
			source.volume = volume * level;
			yield return null;
		}
		level = to;
		source.volume = volume * level;
	}
}
