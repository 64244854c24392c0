// Lobby pages and their editor settings for the Quest jobs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class LobbyQuest
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/questpage/", typeof(TabPage)),
		Lobby.P("/questInfo/", typeof(QuestInfoPage)),
		Lobby.P("/rewardinfopage/", typeof(RewardInfoPage)),
		Lobby.P("/supplyskillspage/", typeof(SupplySkillsPage)),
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
