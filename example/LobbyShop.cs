// Lobby pages and their editor settings for the Shop jobs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LobbyShop
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
	};

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
	}
}
