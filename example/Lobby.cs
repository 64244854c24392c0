// The "UISystem" lobby scene: the UIFrameManager's pages, each with the URL that the code routes to it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class Lobby
{
	// page URL -> page class, as the lobby's GoURL/GetPageFromURL calls name them
	public static readonly KeyValuePair<string, Type>[] Pages = {
		P("/homepage/", typeof(HomePage)),
		P("/topstate/", typeof(TopStatePage)),
		P("/message/", typeof(MessagePage)),
		P("/nummessage/", typeof(MessagePage)),
		P("/inputmessage/", typeof(MessagePage)),
		P("/gachamessage/", typeof(MessagePage)),
		P("/window/", typeof(WindowPage)),
		P("/dailyrewardpage/", typeof(DailyRewardPage)),
		P("/sortingpage/", typeof(UISortingPage)),
		P("/supplyskillspage/", typeof(SupplySkillsPage)),
		P("/gachacontentpage/", typeof(GachaContentPage)),
		P("/questpage/", typeof(TabPage)),
		P("/questInfo/", typeof(QuestInfoPage)),
		P("/rewardinfopage/", typeof(RewardInfoPage)),
		P("/backpackpage/", typeof(BackpackPage)),
		P("/unitdetailpage/", typeof(UnitDetailPage)),
		P("/equipskillpage/", typeof(EquipSkillPage)),
		P("/raidwaitingpage/", typeof(RaidWaitingPage)),
	};

	static KeyValuePair<string, Type> P(string url, Type t) { return new KeyValuePair<string, Type>(url, t); }

	public static void Build(SceneBuilder b)
	{
		UIFrameManager manager = b.Find<UIFrameManager>();
		foreach (KeyValuePair<string, Type> p in Pages)
		{
			UIFramePage page = (UIFramePage)typeof(SceneBuilder).GetMethod("AddUnder").MakeGenericMethod(p.Value)
				.Invoke(b, new object[] { manager, p.Key.Trim('/').Replace("/", "_") });
			page.URL = p.Key;
		}
		b.Done(() => manager.Pages = b.All<UIFramePage>().ToList());
	}
}
