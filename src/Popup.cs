using UnityEngine;
using System.Collections.Generic;

// Speech bubbles: a label kept over its speaker on screen for some seconds, then removed.
public class Popup : MonoBehaviour {

	// While set, or before Init has made the template, Show shows nothing.
	public static bool waitAndBlockPop = false;

	static Camera worldCamera;
	static Camera uiCamera;
	static int maxCount;
	static Popup template;
	static List<Popup> shown = new List<Popup>();

	public float Height = 2f;

	Transform speaker;
	float timeLeft;

	// Makes the bubble "Popup" under the UI camera that Show copies; at most maxPopups show at once.
	public static void Init(Camera world, Camera ui, int maxPopups)
	{
		worldCamera = world;
		uiCamera = ui;
		maxCount = maxPopups;
		shown.Clear();
		GameObject go = new GameObject("Popup");
		go.transform.parent = ui.transform;
		template = go.AddComponent<Popup>();
		go.AddComponent<UILabel>();
		go.SetActive(false);
	}

	// The oldest bubbles give way when too many show.
	public static void Show(string name, string msg, Transform speaker, Transform parent, int time)
	{
		if (waitAndBlockPop || template == null)
			return;
		shown.RemoveAll(p => p == null);
		while (shown.Count >= maxCount)
		{
			Destroy(shown[0].gameObject);
			shown.RemoveAt(0);
		}
		GameObject go = Instantiate(template.gameObject) as GameObject;
		go.name = "Popup_" + name;
		go.transform.parent = parent;
		go.GetComponent<UILabel>().text = name + "\n" + msg;
		Popup popup = go.GetComponent<Popup>();
		popup.speaker = speaker;
		popup.timeLeft = time;
		popup.Follow();
		go.SetActive(true);
		shown.Add(popup);
	}

	public static void ClearAll()
	{
		foreach (Popup p in shown)
		{
			if (p != null)
				Destroy(p.gameObject);
		}
		shown.Clear();
	}

	void Update()
	{
		timeLeft -= Time.deltaTime;
		if (timeLeft <= 0 || speaker == null)
		{
			Destroy(gameObject);
			return;
		}
		Follow();
	}

	void Follow()
	{
		Vector3 p = uiCamera.ScreenToWorldPoint(worldCamera.WorldToScreenPoint(speaker.position + Vector3.up * Height));
		p.z = 0;
		transform.position = p;
	}
}
