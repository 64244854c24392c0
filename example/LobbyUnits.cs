// Lobby pages and their editor settings for the Units jobs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;
using static Lobby;

public static class LobbyUnits
{
	// the team tab page holds the team editor and the unit list; the unit pages share one right-hand view
	public static readonly KeyValuePair<string, Type>[] Pages = {
		Lobby.P("/teampage/", typeof(TabPage)),
		Lobby.P("/editteampage/", typeof(EditTeamPage)),
		Lobby.P("/teamunitlistpage/", typeof(TeamUnitListPage)),
		Lobby.P("/changeteammatepage/", typeof(SelectListPage)),
		Lobby.P("/unitslistpage/", typeof(SelectListPage)),
		Lobby.P("/lockedunitspage/", typeof(SelectListPage)),
		Lobby.P("/dismissunitpage/", typeof(SelectListPage)),
		Lobby.P("/useexpbookpage/", typeof(SelectListPage)),
		Lobby.P("/teamrightpage/", typeof(SwitchContentPage)),
		Lobby.P("/unitdetailpage/", typeof(UnitDetailPage)),
		Lobby.P("/forteam/", typeof(TabPage)),
		Lobby.P("/forlibrary/", typeof(TabPage)),
		Lobby.P("/unitdetailstatus/", typeof(UIFramePage)),
		Lobby.P("/unitupgradepage/", typeof(UpgradePage)),
		Lobby.P("/expbookupgradepage/", typeof(UpgradePage)),
		Lobby.P("/skillupgradepage/", typeof(UpgradePage)),
		Lobby.P("/transferpage/", typeof(TransferPage)),
		Lobby.P("/equipskillpage/", typeof(EquipSkillPage)),
		Lobby.P("/spellpage/", typeof(SpellPage)),
	};

	// prefab paths whose component is not named by their last segment
	public static void Register()
	{
		Prefabs.ByPath["UI/Prefab/NewUI/UnitCard"] = typeof(UnitsCard);
		Prefabs.ByPath["UI/Prefab/ui2/CharCard"] = typeof(UnitCard);
		Prefabs.With[typeof(UnitCard)] = new[] { typeof(UISelectorNode) };
		Prefabs.ByPath["UISelectorSkill.cardPrefab"] = typeof(SkillCard);
		Prefabs.With[typeof(SkillCard)] = new[] { typeof(UISelectorNode) };
		// the model that units without one fall back to is the avatar body
		Func<string, Type, Object> next = Host.PrefabProvider;
		Host.PrefabProvider = (path, type) => {
			Object o = next(path, type);
			if (path == "Unit/3003")
				((GameObject)o).AddComponent<AvatarConfig>();
			// a unit card's tap selects the node beside it, the one its selector listens to
			if (path == "UI/Prefab/ui2/CharCard")
			{
				UnitCard card = ((GameObject)o).GetComponent<UnitCard>();
				FieldInfo node = typeof(UnitCard).GetField("node", BindingFlags.Instance | BindingFlags.NonPublic);
				node.SetValue(card, Unset((UISelectorNode)node.GetValue(card), card.GetComponent<UISelectorNode>()));
			}
			return o;
		};
	}

	// "Team" / "State/Team"
	public static void Team()
	{
		SceneBuilder b = Scenes.Builder(typeof(TeamMode), typeof(ButtonSFX));
		// the status view belongs to the team's selector
		b.Done(() => {
			TeamMode team = b.Find<TeamMode>();
			UISelectorChar selector = team.charSelector;
			UIStatusView status = selector.statusView;
			status.parent = Unset(status.parent, selector);
			status.StoryGroup.Detail.gameObject.AddComponent<BoxCollider>();
			// the selector, the status view and its skill picker stand side by side, saved closed: each opens as another closes
			status.transform.parent = status.skillPanel.transform.parent = team.transform;
			foreach (UIView v in new UIView[] { selector, status, status.skillPanel })
				v.gameObject.SetActive(false);
			// the hint boxes are panels, saved closed
			foreach (TipsHintBox tip in new[] { status.ClassDetail, status.PSkillDetail })
			{
				tip.gameObject.AddComponent<UIPanel>();
				tip.gameObject.SetActive(false);
			}
			// the greeting's name and line stand in its bubble
			team.popup_Name.transform.parent = team.popup_Msg.transform.parent = team.popup_Root.transform;
			// the main menu's units button leaves the menu for the selector; the portrait speaks; back returns to the lobby
			UIButton units = new GameObject("UnitsButton").AddComponent<UIButton>();
			units.transform.parent = team.mainMenu.transform;
			units.onClick.Add(new EventDelegate(() => team.mainMenu.SetActive(false)));
			units.onClick.Add(new EventDelegate(selector.Open));
			team.Face.gameObject.AddComponent<UIButton>().onClick.Add(new EventDelegate(team.CV));
			team.backButton.AddComponent<UIButton>().onClick.Add(new EventDelegate(() => Application.LoadLevel("Base")));
		});
	}

	// after the fields are wired, before the scene wakes
	public static void Wired(SceneBuilder b)
	{
		// the pool of unit cards that the unit lists share
		b.Find<BaseLobbyMode>().PreloadTrans.gameObject.AddComponent<UIGrid>();
		SwitchContentPage right = Page<SwitchContentPage>(b, "/teamrightpage/");
		right.targetURL = new[] { "/team/" };
		right.targetContent = new[] { new GameObject("team") };
		right.targetContent[0].transform.parent = right.transform;
		right.StatusBase = Made<Portraits>(right).gameObject;

		EditTeamPage edit = Page<EditTeamPage>(b, "/editteampage/");
		TeamUnitListPage units = Page<TeamUnitListPage>(b, "/teamunitlistpage/");
		foreach (TabPage tab in new[] { "/teampage/", "/forteam/", "/forlibrary/" }.Select(u => Page<TabPage>(b, u)))
			tab.ActiveTab = null;
		Page<TabPage>(b, "/teampage/").AllTabs = new List<UIFramePage> { edit, units };
		edit.RightPage = units.RightPage = right;
		edit.UnitListPage = Page<SelectListPage>(b, "/changeteammatepage/");
		units.listPage = Page<SelectListPage>(b, "/unitslistpage/");
		ShareTeamListPage team = edit.Teammates;
		team.parent = edit.gameObject;
		team.card = Enumerable.Range(0, 5).Select(i => Made<UnitsCard>(team.GridUI)).ToArray();
		foreach (UnitsCard c in team.card)
			c.parent = edit;
		edit.TeamSwitcher.switchTeam = team;
		edit.TeamSwitcher.TabSprite = Enumerable.Range(0, 5).Select(i => Made<UISprite>(edit.TeamSwitcher)).ToArray();

		foreach (SelectListPage list in b.All<SelectListPage>().Where(p => p.URL != ""))
		{
			list.RightPage = right;
			list.CardPrefab = Prefabs.Template("UnitsCard", typeof(UnitsCard));
			list.backButton.goURL = list == edit.UnitListPage ? edit.URL : units.URL;
			list.backButton.location = list;
			list.multipleChecked = list.URL == "/lockedunitspage/" || list.URL == "/dismissunitpage/";
			list.cardBehavior.goURL = "/unitdetailpage/forteam/";
			list.cardBehavior.location = list;
			// set at run time from the cards
			UnityEngine.Object.DestroyImmediate(list.LightTargetCard.gameObject);
		}

		UnitDetailPage detail = Page<UnitDetailPage>(b, "/unitdetailpage/");
		detail.teamTabpage = Page<TabPage>(b, "/forteam/");
		detail.libTabPage = Page<TabPage>(b, "/forlibrary/");
		detail.BackTeamButton.goURL = units.URL;
		detail.GoEquipSkillBtn.goURL = "/equipskillpage/fixedunit/";
		detail.GoEquipSkillBtn.location = detail;

		foreach (UpgradePage up in b.All<UpgradePage>().Where(p => p.URL != ""))
		{
			up.MaterialCardPrefab = Prefabs.Template("UpgradeCard", typeof(UpgradeCard));
			up.MaterialCardPrefab.GetComponent<UpgradeCard>().parent = up;
			up.backStatus = up.URL == "/unitupgradepage/" ? detail.unit : null;
		}

		TransferPage transfer = Page<TransferPage>(b, "/transferpage/");
		transfer.backStatus = detail.unit;
		transfer.PromoteCardPrefab = Prefabs.Template("PromotionCard", typeof(PromotionCard));

		EquipSkillPage equip = Page<EquipSkillPage>(b, "/equipskillpage/");
		equip.unitCardPrefab = Prefabs.Template("UnitsCard", typeof(UnitsCard));
		equip.skillCardPrefab = Prefabs.Template("StuffsCard", typeof(StuffsCard));
		equip.skillCardPrefab.GetComponent<StuffsCard>().equipSkillPage = equip;
		equip.skillCards = Enumerable.Range(0, 3).Select(i => Made<StuffsCard>(equip)).ToList();
		// the element tabs pass themselves to SetSkillElem
		for (int i = 0; i < 7; i++)
			new GameObject("Elem_" + i).transform.parent = equip.SkillRoot.transform;

		SpellPage spell = Page<SpellPage>(b, "/spellpage/");
		spell.spellSlots = Enumerable.Range(0, 2).Select(i => Made<UISpellSlot>(spell.defaultList.transform)).ToArray();
		UISpellInfo info = Made<UISpellInfo>(spell.transform);
		info.lyricSlots = Enumerable.Range(0, 2).Select(i => Made<UILyricSlot>(info)).ToArray();
		spell.infoPage = info.gameObject;
		spell.infoPage.SetActive(false);
	}
}
