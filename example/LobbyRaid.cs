// Lobby pages and their editor settings for the Raid jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class LobbyRaid
{
	// the raid tab hosts create, search and info; the waiting room goes back to the tab
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/raidpage/", typeof(TabPage)),
		Lobby.P("/raidcreatepage/", typeof(RaidCreatePage)),
		Lobby.P("/raidsearchpage/", typeof(RaidSearchPage)),
		Lobby.P("/raidinfopage/", typeof(RaidInfoPage)),
		Lobby.P("/raidwaitingpage/", typeof(RaidWaitingPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
		Prefabs.ByPath["BaseLobbyMode.socketIoPrefab"] = Prefabs.ByPath["LobbyMode.socketIoPrefab"] = typeof(SocketIO.SocketIOComponent);
		Prefabs.ByPath["RaidWaitingPage.TeammatePrefab"] = typeof(RaidAllyCard);
	}

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
		TabPage tab = Lobby.Page<TabPage>(b, "/raidpage/");
		RaidCreatePage create = b.Find<RaidCreatePage>();
		RaidSearchPage search = b.Find<RaidSearchPage>();
		RaidInfoPage info = b.Find<RaidInfoPage>();
		RaidWaitingPage wait = b.Find<RaidWaitingPage>();
		tab.ActiveTab = null;
		tab.AllTabs = new List<UIFramePage> { create, search, info };
		create.RootTabPage = search.RootTabPage = wait.rootTab = tab;
		// set at run time from the cards
		UnityEngine.Object.DestroyImmediate(create.choosedBoss.gameObject);
		UnityEngine.Object.DestroyImmediate(wait.ActiveSelectKick.gameObject);
		// one card per raid buff (ids 1..3)
		info.purchaseBuffList = Cards(info, 3);
		wait.TotalBuff = Cards(wait.TBGrid, 3);
		wait.PurchaseBuff = Cards(wait.PurchasePage.transform, 3);
		wait.RaidChatMyCard = Prefabs.Template("RaidChatMyCard", typeof(RaidChatCard));
		// the player's own unit list: its cards report to the waiting room
		SceneBuilder s = new SceneBuilder(true);
		SelectListPage units = s.Add<SelectListPage>("ChooseCharPage");
		s.Done(() => {
			units.transform.parent = wait.transform;
			units.gameObject.AddComponent<UIPanel>();
			units.backButton = null;
			UnityEngine.Object.DestroyImmediate(units.LightTargetCard.gameObject);
			units.CardPrefab = Prefabs.Template("UnitsCard", typeof(UnitsCard));
			units.CardPrefab.GetComponent<UnitsCard>().parent = wait;
		});
		UnityEngine.Object.DestroyImmediate(wait.ChooseCharPage);
		wait.ChooseCharPage = units.gameObject;
	}

	static List<RaidBuffCard> Cards(Component parent, int n)
	{
		return Enumerable.Range(0, n).Select(i => Lobby.Made<RaidBuffCard>(parent)).ToList();
	}

	// the Base lobby's raid panel, wired before the scene wakes: saved closed, set up for the one raid the data holds (area 101, stage 1)
	public static void Base(LobbyMode l)
	{
		SceneBuilder s = new SceneBuilder(true);
		RaidPanel raid = s.Add<RaidPanel>("RaidPanel");
		s.Done(() => raid.transform.parent = l.transform);
		raid.gameObject.SetActive(false);
		raid.Setup(101, 1);
		UnityEngine.Object.DestroyImmediate(l.RaidPanel);
		l.RaidPanel = raid.gameObject;
		// a room or member card's panel is set by the panel that makes the card
		RaidHostObject host = raid.RaidHostObjectPrefab.GetComponent<RaidHostObject>();
		RaidMemberObject member = raid.RaidMemberObjectPrefab.GetComponent<RaidMemberObject>();
		host.parent = Lobby.Unset(host.parent);
		member.parent = Lobby.Unset(member.parent);
	}
}
