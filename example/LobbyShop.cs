// Lobby pages and their editor settings for the Shop jobs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LobbyShop
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/gachacontentpage/", typeof(GachaContentPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
	}

	// the additive "Gacha" scene
	public static void Gacha() { Scenes.Build(typeof(UIGacha)); }

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
	}
}
