// Lobby pages and their editor settings for the Core jobs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LobbyCore
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/homepage/", typeof(HomePage)),
		Lobby.P("/topstate/", typeof(TopStatePage)),
		Lobby.P("/message/", typeof(MessagePage)),
		Lobby.P("/nummessage/", typeof(MessagePage)),
		Lobby.P("/inputmessage/", typeof(MessagePage)),
		Lobby.P("/gachamessage/", typeof(MessagePage)),
		Lobby.P("/window/", typeof(WindowPage)),
		Lobby.P("/dailyrewardpage/", typeof(DailyRewardPage)),
		Lobby.P("/sortingpage/", typeof(UISortingPage)),
		Lobby.P("/backpackpage/", typeof(BackpackPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
	}

	// the legacy 3D lobby "Base"
	public static void Base() { Scenes.Build(typeof(LobbyMode), typeof(ButtonSFX)); }

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
	}
}
