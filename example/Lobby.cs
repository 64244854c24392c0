// The "UISystem" lobby scene: the UIFrameManager's pages, each with the URL that the code routes to it.
// The page lists live beside the jobs that use them (LobbyCore, LobbyUnits, LobbyShop, LobbyQuest, LobbyRaid).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Lobby
{
	public static KeyValuePair<string, Type> P(string url, Type t) { return new KeyValuePair<string, Type>(url, t); }

	public static T Page<T>(SceneBuilder b, string url) where T : UIFramePage
	{
		return b.All<T>().First(p => p.URL == url);
	}

	// a copy of a prefab holding the component, wired as the editor would, under the parent
	public static T Made<T>(Component parent) where T : Component
	{
		GameObject go = (GameObject)UnityEngine.Object.Instantiate(Prefabs.Template(typeof(T).Name, typeof(T)));
		go.transform.parent = parent.transform;
		return go.GetComponent<T>();
	}

	// a field that the wiring filled with an object of its own, where the editor pointed it elsewhere or left it unset
	public static T Unset<T>(T made, T instead = null) where T : Component
	{
		UnityEngine.Object.DestroyImmediate(made.gameObject);
		return instead;
	}

	public static void Build(SceneBuilder b)
	{
		UIFrameManager manager = b.Find<UIFrameManager>();
		foreach (KeyValuePair<string, Type> p in LobbyCore.Pages.Concat(LobbyUnits.Pages).Concat(LobbyShop.Pages).Concat(LobbyQuest.Pages).Concat(LobbyRaid.Pages))
		{
			UIFramePage page = (UIFramePage)typeof(SceneBuilder).GetMethod("AddUnder").MakeGenericMethod(p.Value)
				.Invoke(b, new object[] { manager, p.Key.Trim('/').Replace("/", "_") });
			page.URL = p.Key;
		}
		b.Done(() => {
			manager.Pages = b.All<UIFramePage>().ToList();
			LobbyCore.Wired(b);
			LobbyUnits.Wired(b);
			LobbyShop.Wired(b);
			LobbyQuest.Wired(b);
			LobbyRaid.Wired(b);
		});
	}
}
