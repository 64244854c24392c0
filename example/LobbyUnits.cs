// Lobby pages and their editor settings for the Units jobs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LobbyUnits
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/unitdetailpage/", typeof(UnitDetailPage)),
		Lobby.P("/equipskillpage/", typeof(EquipSkillPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
	}

	// "Team" / "State/Team"
	public static void Team() { Scenes.Build(typeof(TeamMode), typeof(ButtonSFX)); }

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
	}
}
