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
		Lobby.P("/supplyskillspage/", typeof(SupplySkillsPage)),
		Lobby.P("/gachacontentpage/", typeof(GachaContentPage)),
		Lobby.P("/questpage/", typeof(TabPage)),
		Lobby.P("/questInfo/", typeof(QuestInfoPage)),
		Lobby.P("/rewardinfopage/", typeof(RewardInfoPage)),
		Lobby.P("/backpackpage/", typeof(BackpackPage)),
		Lobby.P("/unitdetailpage/", typeof(UnitDetailPage)),
		Lobby.P("/equipskillpage/", typeof(EquipSkillPage)),
		Lobby.P("/raidwaitingpage/", typeof(RaidWaitingPage)),
	};

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
	}
}
