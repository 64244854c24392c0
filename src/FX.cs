/*
 * Fades RenderSettings.ambientLight through one runner object, made on first use, whose Update
 * lerps each channel toward a target. The normal colour is taken only on a darken that follows a
 * light, so a second darken still dims to DarkLevel of it.
 */
using UnityEngine;

// Dims the scene's ambient light for skills and brings it back, over the given seconds.
public class FX : MonoBehaviour {

	public static float DarkLevel = 0.35f;

	static FX runner;
	static Color normalLight;
	static bool isDark;

	Color from;
	Color to;
	float time;
	float elapsed;

	public static void DarkScene(float time)
	{
		if (!isDark)
			normalLight = RenderSettings.ambientLight;
		isDark = true;
		Fade(new Color(normalLight.r * DarkLevel, normalLight.g * DarkLevel, normalLight.b * DarkLevel, normalLight.a), time);
	}

	public static void LightScene(float time)
	{
		if (!isDark)
			return;
		isDark = false;
		Fade(normalLight, time);
	}

	static void Fade(Color target, float time)
	{
		if (runner == null)
			runner = new GameObject("FX").AddComponent<FX>();
		runner.from = RenderSettings.ambientLight;
		runner.to = target;
		runner.time = time;
		runner.elapsed = 0;
		runner.enabled = true;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		// A time of 0 or less jumps straight to the target on the next frame.
		float t = time > 0 ? Mathf.Clamp01(elapsed / time) : 1f;
		RenderSettings.ambientLight = new Color(Mathf.Lerp(from.r, to.r, t), Mathf.Lerp(from.g, to.g, t), Mathf.Lerp(from.b, to.b, t), Mathf.Lerp(from.a, to.a, t));
		if (t >= 1f)
			enabled = false;
	}
}
