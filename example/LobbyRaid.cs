// Lobby pages and their editor settings for the Raid jobs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LobbyRaid
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/raidwaitingpage/", typeof(RaidWaitingPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
	}

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
	}
}
