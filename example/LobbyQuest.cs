// Lobby pages and their editor settings for the Quest jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using static Lobby;

public static class LobbyQuest
{
	// the quest tab page routes to "/main" + "section/", "stage/", "deploy/"
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/questpage/", typeof(TabPage)),
		Lobby.P("/mainsection/", typeof(QuestSectionPage)),
		Lobby.P("/mainstage/", typeof(QuestStagePage)),
		Lobby.P("/maindeploy/", typeof(DeployPage)),
		Lobby.P("/questInfo/", typeof(QuestInfoPage)),
		Lobby.P("/selectallypage/", typeof(SelectAllyPage)),
		Lobby.P("/rewardinfopage/", typeof(RewardInfoPage)),
		Lobby.P("/supplyskillspage/", typeof(SupplySkillsPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
		Prefabs.ByPath["QuestPanel.QuestCardPrefab"] = typeof(QuestInfo);
		Prefabs.ByPath["QuestPanel.AreaTitlePrefab"] = typeof(QuestTitleInfo);
		Prefabs.ByPath["QuestPanel.QuestAreaCardPrefab"] = typeof(QuestAreaInfo);
	}

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
		TabPage quest = Page<TabPage>(b, "/questpage/");
		QuestSectionPage section = Page<QuestSectionPage>(b, "/mainsection/");
		QuestStagePage stage = Page<QuestStagePage>(b, "/mainstage/");
		DeployPage deploy = Page<DeployPage>(b, "/maindeploy/");
		quest.ActiveTab = null;
		quest.AllTabs = new List<UIFramePage> { section };

		section.questTab = QuestPanel.QuestTab.MAIN;
		section.CardPrefab = Prefabs.Template("QuestSectionCard", typeof(QuestSectionCard));
		section.CardPrefab.GetComponent<QuestSectionCard>().myButton.goURL = stage.URL;

		stage.CardPrefab = Prefabs.Template("QuestStageCard", typeof(QuestStageCard));
		QuestStageCard card = stage.CardPrefab.GetComponent<QuestStageCard>();
		card.DiffSprite = new List<UISprite> { Child<UISprite>(card), Child<UISprite>(card) };
		stage.diffSprite = Enumerable.Range(0, 3).Select(i => Child<UISprite>(stage)).ToArray();
		// a first-clear reward per difficulty, each with its chest
		stage.RewardObjList = Enumerable.Range(0, 3).Select(i => Child<UIButton>(stage.RewardGrid)).ToArray();
		stage.rewardSprite = stage.RewardObjList.Select(r => Child<UISprite>(r)).ToArray();
		stage.EventLogBtn.onClick.Add(new EventDelegate(stage.OpenEventLog));
		stage.goStageButton.goURL = deploy.URL;
		stage.goStageButton.location = stage;
		// set at run time from the cards
		Object.DestroyImmediate(stage.ActiveStageCard.gameObject);

		ShareTeamListPage team = deploy.Teammates;
		team.parent = deploy.gameObject;
		team.card = Enumerable.Range(0, 4).Select(i => Made<UnitsCard>(team.GridUI)).ToArray();
		Made<UnitsCard>(team.AllyPanel);
		team.allyButton.goURL = "/selectallypage/";
		team.allyButton.location = deploy;
		deploy.TeamSwitcher.switchTeam = team;
		deploy.TeamSwitcher.TabSprite = Enumerable.Range(0, 5).Select(i => Child<UISprite>(deploy.TeamSwitcher)).ToArray();

		QuestInfoPage info = Page<QuestInfoPage>(b, "/questInfo/");
		MapCellObject cell = info.mapCellObjPrefab.GetComponent<MapCellObject>();
		cell.cellPrefab = Child<UISprite>(cell).gameObject;
		cell.spriteNameList = new List<string> { "cell_move", "cell_enemy", "cell_player", "cell_neutral", "cell_block" };
		info.teammatesList = Enumerable.Range(0, 5).Select(i => Made<UnitsCard>(info.teammatesGrid)).ToList();

		SelectAllyPage ally = Page<SelectAllyPage>(b, "/selectallypage/");
		ally.goBackButton.goURL = deploy.URL;
		ally.goBackButton.location = ally;
		ally.customCard = Prefabs.Template("UnitsCard", typeof(UnitsCard));
		ally.SwitchTab.TabSprite = Enumerable.Range(0, 5).Select(i => Child<UISprite>(ally.SwitchTab)).ToArray();
	}

	static T Child<T>(Component parent) where T : Component
	{
		GameObject go = new GameObject(typeof(T).Name);
		go.transform.parent = parent.transform;
		return go.AddComponent<T>();
	}

	// the Base lobby's quest panel, wired before the scene wakes
	public static void Base(LobbyMode l)
	{
		QuestPanel quest = l.QuestPanel;
		quest.gameObject.AddComponent<UIPanel>();
		// the scene's one difficulty panel, which the quest panel, the shop and the next-stage button open, and its
		// ally list are saved closed; the list's panel is set when it opens
		QuestDiffPanel diff = quest.diffcultyPanel;
		diff.transform.parent = l.transform;
		l.itemPanel.DifficultyPanel = Unset(l.itemPanel.DifficultyPanel, diff);
		l.nextStageButton.DifficultyPanel = Unset(l.nextStageButton.DifficultyPanel, diff);
		diff.gameObject.SetActive(false);
		AllySelectPanel ally = diff.allyPanel;
		ally.gameObject.SetActive(false);
		ally.parent = Unset(ally.parent);
		// the tabs' captions dim and light up
		foreach (UIButton tab in new[] { quest.mainBtn, quest.branchBtn, quest.irregularBtn })
			Child<UILabel>(tab);
		// a card's panel is set by the panel that makes the card
		QuestInfo card = quest.QuestCardPrefab.GetComponent<QuestInfo>();
		QuestTitleInfo title = quest.AreaTitlePrefab.GetComponent<QuestTitleInfo>();
		QuestAreaInfo area = quest.QuestAreaCardPrefab.GetComponent<QuestAreaInfo>();
		card.theParent = Unset(card.theParent);
		title.theParent = Unset(title.theParent);
		area.theParent = Unset(area.theParent);
	}
}
