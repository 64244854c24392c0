// Lobby pages and their editor settings for the Core jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using static Lobby;

public static class LobbyCore
{
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/homepage/", typeof(HomePage)),
		Lobby.P("/topstate/", typeof(TopStatePage)),
		Lobby.P("/message/", typeof(MessagePage)),
		Lobby.P("/nummessage/", typeof(MessagePage)),
		Lobby.P("/inputmessage/", typeof(MessagePage)),
		Lobby.P("/gachamessage/", typeof(MessagePage)),
		Lobby.P("/lobbynoticemsg/", typeof(MessagePage)),
		Lobby.P("/window/", typeof(WindowPage)),
		Lobby.P("/dailyrewardpage/", typeof(DailyRewardPage)),
		Lobby.P("/sortingpage/", typeof(UISortingPage)),
		Lobby.P("/settingpage/", typeof(SystemSettingPage)),
		// the backpack and library tabs share a right-hand view of their own
		Lobby.P("/backpackpage/", typeof(TabPage)),
		Lobby.P("/backpackskillpage/", typeof(BackpackPage)),
		Lobby.P("/backpackitempage/", typeof(BackpackPage)),
		Lobby.P("/librarypage/", typeof(TabPage)),
		Lobby.P("/unitlibrarypage/", typeof(UnitLibraryPage)),
		Lobby.P("/skilllibrarypage/", typeof(UnitLibraryPage)),
		Lobby.P("/itemrightpage/", typeof(SwitchContentPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
		Func<string, Type, Object> next = Host.PrefabProvider;
		Host.PrefabProvider = (path, type) => path.StartsWith("Unit/") && path.IndexOf('/', 5) < 0 ? Unit(path)
			: path == "UI/Prefab/EventMode" ? Story(next(path, type)) : next(path, type);
		Prefabs.ByPath["UI/Prefab/NewUI/UnitCard"] = typeof(UnitsCard);
		Prefabs.ByPath["PVPSelectorPanel.itemPrefab"] = typeof(PVPObject);
	}

	// a unit's model: it plays its animations
	static GameObject Unit(string path)
	{
		GameObject go = new GameObject(path.Substring(5));
		go.AddComponent<Animation>();
		return go;
	}

	// the story player's portraits are panels too; the speaker's name sits in a box of its own
	static Object Story(Object o)
	{
		EventMode em = ((GameObject)o).GetComponent<EventMode>();
		GameObject box = new GameObject("NameBox");
		box.transform.parent = em.transform;
		em.NameLabel.transform.parent = box.transform;
		em.FaceLeft.gameObject.AddComponent<UIPanel>();
		em.FaceRight.gameObject.AddComponent<UIPanel>();
		return o;
	}

	// the legacy 3D lobby "Base": unit spots at home and in the guild, the icon layer with its home and guild sets
	public static void Base()
	{
		SceneBuilder b = new SceneBuilder();
		BasePositionMark[] spots = Enumerable.Range(0, 8).Select(i => b.Add<BasePositionMark>("Spot" + i)).ToArray();
		LobbyMode l = b.Add<LobbyMode>();
		b.Add<ButtonSFX>();
		GameObject icons = new GameObject("Icons");
		icons.transform.parent = l.transform;
		// home: the player's own jobs; guild: where players meet (chat, friends, co-op)
		FlyingIconObject[] set = new[] { "icon_quest", "icon_team", "icon_pvp", "icon_shop", "icon_gift", "icon_sys", "icon_buygems", "icon_gacha" }
			.Select(id => Icon(icons, "Home", id)).Concat(new[] { "icon_sns", "icon_raid" }.Select(id => Icon(icons, "Guild", id))).ToArray();
		b.Done(() => {
			l.MainCamera.gameObject.AddComponent<Camera>();
			l.UICamera.gameObject.AddComponent<Camera>();
			// the panels and the next-stage button are saved closed
			foreach (Component c in new Component[] { l.TeamPanel, l.QuestPanel, l.SNSPanel, l.PVPPanel, l.itemPanel, l.giftPanel,
				l.BuyGemsPanel, l.SystemPanel, l.lotteryPanel, l.dailyRewardPanel, l.MessageBox, l.nextStageButton, l.LoadingPanel })
				c.gameObject.SetActive(false);
			l.LoadingPanel.gameObject.AddComponent<UIPanel>();
			l.RaidPanel.SetActive(false);
			// a PvP row's panel is set by the panel that makes the row
			PVPObject row = l.PVPPanel.itemPrefab.GetComponent<PVPObject>();
			row.parent = Unset(row.parent);
			l.CameraPositionBase = new[] { new Vector3(5, 8, -4) };
			l.CameraRotationBase = new[] { new Vector3(45, 0, 0) };
			l.CameraPositionGuild = new[] { new Vector3(-28, 8, -6) };
			l.CameraRotationGuild = new[] { new Vector3(45, 0, 0) };
			// the button that switches home and guild
			SwitchGuildButton guild = l.LobbySwitchGuildButton.gameObject.AddComponent<SwitchGuildButton>();
			guild.CaptionText = Part<UILabel>(guild.transform, "Caption");
			for (int i = 0; i < spots.Length; i++)
			{
				spots[i].UnitObj = null;
				spots[i].IsGuildSceneMaker = i >= 5;
			}
			foreach (FlyingIconObject f in set)
				f.Owner = null;
			MessageBox m = l.MessageBox;
			m.OKButton.onClick.Add(new EventDelegate(m.OnOkCallback));
			m.YesButton.onClick.Add(new EventDelegate(m.OnYesCallback));
			m.NoButton.onClick.Add(new EventDelegate(m.OnNoCallback));
			LobbyQuest.Base(l);
			LobbyShop.Base(l);
			LobbyShop.BaseSNS(l);
			LobbyRaid.Base(l);
		});
	}

	// a lobby icon in its set under the layer
	static FlyingIconObject Icon(GameObject layer, string set, string id)
	{
		Transform parent = layer.transform.Find(set);
		if (parent == null)
		{
			parent = new GameObject(set).transform;
			parent.parent = layer.transform;
		}
		FlyingIconObject f = Part<FlyingIconObject>(parent, id);
		f.ID = id;
		f.gameObject.AddComponent<UIButton>();
		Part<UISprite>(f.transform, "Icon");
		Part<UILabel>(f.transform, "Label");
		return f;
	}

	// a wired object of its own under the parent
	static T Part<T>(Transform parent, string name) where T : Component
	{
		SceneBuilder s = new SceneBuilder(true);
		T c = s.Add<T>(name);
		s.Done(() => c.transform.parent = parent);
		return c;
	}

	// a button on the page that closes it
	static void CloseButton(UIFramePage page, string name)
	{
		GameObject go = new GameObject(name);
		go.transform.parent = page.transform;
		ButtonController c = go.AddComponent<ButtonController>();
		c.location = page;
		go.AddComponent<UIButton>().onClick.Add(new EventDelegate(c.CloseSelf));
	}

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
		BaseLobbyMode lobby = b.Find<BaseLobbyMode>();
		lobby.MainCamera.gameObject.AddComponent<Camera>();
		lobby.UICamera.gameObject.AddComponent<Camera>();
		// the lobby's hints show themselves by the flags that its event queue sets (BaseLobbyMode.RunEvent)
		foreach (HintChecker hint in new[] { lobby.GiftChecker, lobby.PostChecker, lobby.LibChecker })
		{
			Object.Destroy(hint.target);
			hint.target = null;
		}
		lobby.GiftChecker.Key = "newGift";
		lobby.PostChecker.Key = "newPost";
		lobby.LibChecker.Key = "newLib";
		lobby.unitSpots = new Transform[5];
		for (int i = 0; i < lobby.unitSpots.Length; i++)
			lobby.unitSpots[i] = b.AddUnder<BasePositionMark>(lobby, "unitSpot" + i).transform;
		// pages are saved closed, each with its panel; the top bar stays open
		foreach (UIFramePage page in b.All<UIFramePage>())
		{
			if (page.GetComponent<UIPanel>() == null)
				page.gameObject.AddComponent<UIPanel>();
			page.gameObject.SetActive(page is TopStatePage);
		}
		b.Find<UIFrameManager>().HomepageURL = "/homepage/";
		// the AP timer hides with its object at full AP
		TopStatePage top = b.Find<TopStatePage>();
		top.APCounterLabel.transform.parent = top.APCounterObj.transform;
		HomePage home = Page<HomePage>(b, "/homepage/");
		home.positionURL = "/homepage/";
		home.marquee.gameObject.AddComponent<MarqueeLabel>();
		// the quick next-stage button on the home page
		NewNextStage next = Part<NewNextStage>(home.transform, "NewNextStage");
		next.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(next.Click));
		foreach (MessagePage m in b.All<MessagePage>())
		{
			m.OKButton.onClick.Add(new EventDelegate(m.OnOkCallback));
			m.YesButton.onClick.Add(new EventDelegate(m.OnYesCallback));
			m.NoButton.onClick.Add(new EventDelegate(m.OnNoCallback));
			m.InputBoxTen.AddComponent<UIInput>().label = m.InputBoxTen.AddComponent<UILabel>();
			m.InputBoxTweenty.AddComponent<UIInput>().label = m.InputBoxTweenty.AddComponent<UILabel>();
		}
		DailyRewardPage daily = b.Find<DailyRewardPage>();
		daily.RewardPrefab = Prefabs.Template("RewardCard", typeof(RewardCard));
		daily.BonusReward = Prefabs.Template("BonusReward", typeof(RewardCard));
		CloseButton(daily, "DailyRewardClose");
		daily.TipObj.gameObject.SetActive(false);

		SystemSettingPage setting = b.Find<SystemSettingPage>();
		setting.goBackButton.location = setting;
		setting.goBackButton.goURL = "/homepage/";
		setting.tempLibrary.gameObject.SetActive(false);

		SwitchContentPage right = Page<SwitchContentPage>(b, "/itemrightpage/");
		right.StatusBase = Part<Portraits>(right.transform, "StatusBase").gameObject;
		BackpackContent content = Part<BackpackContent>(right.transform, "backpack");
		content.SkillCardPrefab = Part<StuffsCard>(content.transform, "SkillCard").gameObject;
		content.ItemCardPrefab = Part<ItemCard>(content.transform, "ItemCard").gameObject;
		// the skill upgrade page upgrades the skill shown on the backpack's card
		Page<UpgradePage>(b, "/skillupgradepage/").UpgradeSkill = content.SkillCardPrefab.GetComponent<StuffsCard>();
		right.targetURL = new[] { "/backpack/", "/library/" };
		right.targetContent = new[] { content.gameObject, Part<LibraryContent>(right.transform, "library").gameObject };
		foreach (GameObject go in right.targetContent)
			go.SetActive(false);

		TabPage backpack = Page<TabPage>(b, "/backpackpage/");
		backpack.ActiveTab = null;
		backpack.AllTabs = new List<UIFramePage> { Page<BackpackPage>(b, "/backpackskillpage/"), Page<BackpackPage>(b, "/backpackitempage/") };
		foreach (BackpackPage p in b.All<BackpackPage>())
		{
			p.positionURL = p.URL;
			p.RootTabPage = backpack;
			p.RightPage = right;
			p.TabSwitcher.TabSprite = Enumerable.Range(0, 7).Select(i => Part<UISprite>(p.TabSwitcher.transform, "Tab_" + i)).ToArray();
			p.scPrefab = Prefabs.Template("StuffsCard", typeof(StuffsCard));
			p.icPrefab = Prefabs.Template("ItemCard", typeof(ItemCard));
			p.GoBackBtn.location = backpack;
		}
		content.Parent = Page<BackpackPage>(b, "/backpackitempage/");

		TabPage library = Page<TabPage>(b, "/librarypage/");
		UnitLibraryPage units = Page<UnitLibraryPage>(b, "/unitlibrarypage/"), skills = Page<UnitLibraryPage>(b, "/skilllibrarypage/");
		library.ActiveTab = null;
		library.AllTabs = new List<UIFramePage> { units, skills };
		foreach (UnitLibraryPage p in new[] { units, skills })
		{
			p.positionURL = p.URL;
			p.RootTabPage = library;
			p.RightPage = right;
			p.TabSwitcher.TabSprite = Enumerable.Range(0, 7).Select(i => Part<UISprite>(p.TabSwitcher.transform, "Tab_" + i)).ToArray();
		}
		units.scPrefab = null;
		units.ucPrefab = Prefabs.Template("UnitsCard", typeof(UnitsCard));
		units.cardBehavior.goURL = "/unitdetailpage/forlibrary/";
		units.cardBehavior.location = library;
		skills.ucPrefab = null;
		skills.scPrefab = Prefabs.Template("StuffsCard", typeof(StuffsCard));
	}
}
