/*
 * Exercises unit, team, skill, spell and gift features from a lobby built by LobbySetup, driving
 * the UI with Play commands and UIFrameManager URLs and reading the results from the server's user
 * record through LobbySetup.User. OpenDetail reaches a unit's detail through the page-based lobby,
 * and PickInTeamScene reaches it through the Team scene. Yes confirms a single MessagePage prompt,
 * so flows that ask twice call it twice. Unit returns null for a missing unit, which the dismissal
 * tests assert. The expected numbers agree across tests: the dismissal tests expect 100 karma plus
 * the KP their prompt shows, and the promotion tests take 3000 gold.
 */
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

public class UnitsTests
{
	static JsonData Unit(Play p, int id)
	{
		// FirstOrDefault gives null when no unit has this id, so callers can assert that a unit is
		// gone.
		return LobbySetup.User(p)["units"].Cast<JsonData>().FirstOrDefault(u => (int)u["id"] == id);
	}

	// from the home page's team button to the team page, then the unit list tab and a tap on the unit's card
	static UnitDetailPage OpenDetail(Play p, int id)
	{
		LobbySetup.EnterLobby(p);
		UIFrameManager.CloseURL("/homepage/");
		UIFrameManager.GoURL("/teampage/");
		p.Wait(2);
		p.Do("call TabPage.openTabB");
		p.Wait(2);
		p.Do("call UnitsCard[unitID=" + id + "].onClick");
		p.Wait(1);
		UnitDetailPage detail = p.Find<UnitDetailPage>();
		// This confirms that the tapped card opened the requested unit's detail, not some other
		// unit's.
		Assert.Equal(id, detail.unitID);
		return detail;
	}

	static void Yes(Play p)
	{
		// Each call answers one prompt and then waits for the reply before the next step.
		p.Do("call MessagePage.OnYesCallback");
		p.Wait(1);
	}

	[Fact]
	public void AUnitPutInTheSecondTeamIsCommitted()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.CloseURL("/homepage/");
			UIFrameManager.GoURL("/teampage/");
			p.Wait(2);
			EditTeamPage edit = p.Find<EditTeamPage>();
			// The second team (index 1) is edited, and its slot #2 is filled with unit 2001
			// through the change-teammate page.
			edit.TeamSwitcher.SetTeamIdx(1);
			p.Do("call EditTeamPage.SelectTeammate UnitsCard#2");
			UIFrameManager.GoURL("/changeteammatepage/");
			p.Wait(2);
			p.Do("call UnitsCard[unitID=2001].onClick");
			p.Wait(1);
			// The team is switched back to the first one before checking; t1 must then read
			// [0,2001], and teamCurrent 0 shows the switch reached the server.
			edit.TeamSwitcher.SetTeamIdx(0);
			p.Wait(1);
			Assert.Equal("[0,2001]", LobbySetup.User(p)["team"]["t1"].ToJson());
			Assert.Equal(0, (int)LobbySetup.User(p)["teamCurrent"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void DismissingAUnitFromItsDetailRemovesIt()
	{
		using (Play p = new Play())
		{
			OpenDetail(p, 2003);
			p.Do("call UnitDetailPage.Dismiss");
			// The prompt must show 40 KP before the two confirmations are given.
			Assert.True(Play.Shows("可獲得40 KP"));
			Yes(p);
			Yes(p);
			p.Wait(2);
			Assert.Null(Unit(p, 2003));
			// The expected 140 is the prompt's 40 KP on top of 100 karma. Unit 2003 leaves team
			// t0, which keeps 0, 2001 and 2002 in that order.
			Assert.Equal(140, (int)LobbySetup.User(p)["karma"]);
			Assert.Equal("[0,2001,2002]", LobbySetup.User(p)["team"]["t0"].ToJson());
			// After the dismissal, the unit list page is expected to be showing again.
			Assert.True(UIFrameManager.GetPageFromURL("/teamunitlistpage/").gameObject.activeSelf);
			p.NoErrors();
		}
	}

	[Fact]
	public void AnExpBookGivesTheUnitItsExp()
	{
		using (Play p = new Play())
		{
			OpenDetail(p, 2001);
			UIFrameManager.GoURL("/unitupgradepage/");
			p.Wait(1);
			// A single AmountUp step selects one book; the asserted 100 exp and 2 remaining of
			// item 14 are what that one book should give.
			p.Do("call UpgradeCard.AmountUp");
			p.Do("call UpgradePage.CommitUpgrade");
			p.Wait(2);
			Assert.Equal(100, (int)Unit(p, 2001)["exp"]);
			Assert.Equal(2, (int)LobbySetup.User(p)["items"].Cast<JsonData>().First(i => (int)i["id"] == 14)["num"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void PromotingTheMainUnitRaisesItsLimit()
	{
		using (Play p = new Play())
		{
			OpenDetail(p, 0);
			UIFrameManager.GoURL("/transferpage/");
			p.Wait(1);
			p.Do("call TransferPage.ClickPromotion");
			Yes(p);
			p.Wait(2);
			Assert.Equal(1, (int)Unit(p, 0)["limit"]);
			Assert.True(Play.Shows(Caption.Get("Transfer_Success")));
			// it took its crystal and gold; with no crystal left the next one is refused
			Assert.Equal(0, (int)LobbySetup.User(p)["items"].Cast<JsonData>().First(i => (int)i["id"] == 17)["num"]);
			// With the 3000 cost that the Team scene test subtracts, this expects 5500 gold before
			// the promotion.
			Assert.Equal(2500, (int)LobbySetup.User(p)["gold"]);
			p.Do("call TransferPage.ClickPromotion");
			// The second promotion is confirmed too, so the refusal must come from the server's
			// item check, and the limit stays at 1.
			Yes(p);
			p.Wait(2);
			Assert.True(Play.Shows("道具數量不足。"));
			Assert.Equal(1, (int)Unit(p, 0)["limit"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void ASkillPutInTheSecondSlotIsCommitted()
	{
		using (Play p = new Play())
		{
			OpenDetail(p, 0);
			p.Do("call UnitDetailPage.SelectSkill");
			p.Wait(1);
			EquipSkillPage equip = p.Find<EquipSkillPage>();
			// The element filter and the second slot are set before the choice, so the first card
			// in skillGrid is one offered for that slot.
			p.Do("call EquipSkillPage.SetSkillElem Elem_5");
			p.Do("call EquipSkillPage.SelectSlotTwo");
			StuffsCard skill = equip.skillGrid.GetComponentsInChildren<StuffsCard>().First();
			p.Do("call EquipSkillPage.ChangeSkill StuffsCard[skillID=" + skill.skillID + "]");
			p.Wait(1);
			Assert.Equal(skill.skillID, (int)Unit(p, 0)["skill2"]);
			// The skill must be equippable in the client's unit data as well as stored on the
			// server.
			Assert.True(ClientData.GetUnitData(0).CanEquipSkill(skill.skillID));
			p.NoErrors();
		}
	}

	[Fact]
	public void ASkillCardFromTheBackpackIsUpgradedWithAnItem()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.GoURL("/backpackpage/");
			// the backpack's first opening tells its tutorial story
			Assert.True(p.Until(() => p.Find<EventMode>() != null, 30), string.Join("\n", p.Errors));
			// The tutorial story is skipped, and the test then waits both for it to close and for
			// skill 1's card to show before selecting that card.
			p.Do("call EventMode.Skip");
			Assert.True(p.Until(() => p.Find<EventMode>() == null && Program.Active<StuffsCard>().Any(c => c.skillID == 1), 30), string.Join("\n", p.Errors));
			p.Do("call BackpackPage.SelectCard StuffsCard[skillID=1]");
			p.Wait(1);
			p.Do("call BackpackContent.UpgradeSkill");
			p.Wait(1);
			p.Do("call UpgradeCard.AmountUp");
			p.Do("call UpgradePage.CommitUpgrade");
			p.Wait(2);
			JsonData skill = LobbySetup.User(p)["skillObjs"].Cast<JsonData>().First(s => (int)s["id"] == 1);
			Assert.True((int)skill["exp"] > 0);
			// One AmountUp step is expected to use up item 3 entirely, leaving a count of 0.
			Assert.Equal(0, (int)LobbySetup.User(p)["items"].Cast<JsonData>().First(i => (int)i["id"] == 3)["num"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void ASpellHarvestedAtOnceCostsGemsAndGivesItsSkill()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.CloseURL("/homepage/");
			UIFrameManager.GoURL("/spellpage/");
			p.Wait(1);
			// All spells are collected first and their notice is dismissed; only then is the first
			// slot's info opened and harvested at once.
			p.Do("call SpellPage.RecieveAll");
			p.Wait(1);
			p.Do("call MessagePage.OnOkCallback");
			SpellPage spell = p.Find<SpellPage>();
			// openInfo is called directly on slot 0's object rather than through a Play command.
			spell.openInfo(spell.spellSlots[0].gameObject);
			p.Do("call SpellPage.InstantRecieve");
			Yes(p);
			p.Wait(1);
			// The gem balance and skill 1's count are both read back from the server's user record
			// after the confirmed harvest.
			Assert.Equal(44, (int)LobbySetup.User(p)["gem"]);
			Assert.Equal(6, (int)LobbySetup.User(p)["skills"].Cast<JsonData>().First(s => (int)s["id"] == 1)["num"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void LockingAUnitFromItsDetailLocksItOnTheServer()
	{
		using (Play p = new Play())
		{
			OpenDetail(p, 2002);
			p.Do("call UnitDetailPage.LockThisUnit");
			p.Wait(2);
			Assert.True((bool)Unit(p, 2002)["locked"]);
			// The lock must appear both on the server record and on the client's copy of the unit.
			Assert.True(ClientData.instance.GetUnit(2002).locked);
			p.NoErrors();
		}
	}

	[Fact]
	public void TeamSceneListsACardPerLibraryUnit()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			p.Do("load Team");
			TeamMode team = null;
			int n = ClientData.instance.UserData.unitsLibrary.Count;
			// team is assigned inside the condition so it stays available after the wait.
			// unitCards holds one card more than the library; with 4 library units, for example,
			// it needs 5 cards and the selector grid 5 children.
			Assert.True(p.Until(() => (team = p.Find<TeamMode>()) != null && team.unitCards != null && team.unitCards.Count == n + 1, 20), string.Join("\n", p.Errors));
			// After the first card is skipped, the remaining cards must follow the library's ids
			// in the same order.
			Assert.Equal(ClientData.instance.UserData.unitsLibrary.Select(u => u.id), team.unitCards.Skip(1).Select(c => c.unitID));
			Assert.Equal(n + 1, team.charSelector.grid.transform.childCount);
			p.Wait(1);
			p.NoErrors();
		}
	}

	// the legacy lobby's team icon, the Team scene's units button, and a tap on the unit's card in the selector
	static UIStatusView PickInTeamScene(Play p, int id)
	{
		LobbySetup.EnterBase(p);
		p.Do("press icon_team");
		Assert.True(p.Until(() => p.Find<TeamMode>() != null && p.Find<TeamMode>().unitCards.Count > 1, 20), string.Join("\n", p.Errors));
		p.Wait(1);
		p.Do("press UnitsButton");
		// The card is pressed and released a fifth of a second apart. The selector must then be
		// gone, so the status view found is the one the tap opened.
		p.Do("call UnitCard[unitID=" + id + "].OnPress true");
		p.Wait(0.2f);
		p.Do("call UnitCard[unitID=" + id + "].OnPress false");
		UIStatusView view = p.Find<UIStatusView>();
		Assert.Null(p.Find<UISelectorChar>());
		return view;
	}

	[Fact]
	public void TheTeamScenesStatusViewEquipsASkillSpeaksAndGoesBackToBase()
	{
		using (Play p = new Play())
		{
			UIStatusView view = PickInTeamScene(p, 2001);
			Assert.Equal(Caption.Get("title_2001") + " " + Caption.Get("unit_2001"), view.TitleName.text);
			p.Do("call UIStatusView.SelectSkillSlot2");
			// The second skill slot is expected to offer skills 1 and 3, in that order.
			Assert.Equal(new[] { 1, 3 }, Program.Active<SkillCard>().Select(c => c.skillID));
			p.Do("call UISelectorSkill.Select SkillCard[skillID=1]");
			p.Wait(1);
			Assert.Equal(Caption.Get("Skill_1"), view.Skill2.text);
			Assert.Equal(1, (int)Unit(p, 2001)["skill2"]);
			p.Do("press Face");
			// Pressing the face is expected to load this clip into the CVManager's AudioSource.
			Assert.Equal("stage_0", p.Find<CVManager>().GetComponent<AudioSource>().clip.name);
			p.Do("press backButton");
			Assert.True(p.Until(() => p.Find<LobbyMode>() != null, 10));
			p.NoErrors();
		}
	}

	[Fact]
	public void PromotingInTheTeamSceneTakesItsCrystalAndGoldAndIsRefusedWithout()
	{
		using (Play p = new Play())
		{
			PickInTeamScene(p, 0);
			// Gold is read before promoting, so the 3000 cost is checked against the balance at
			// that moment.
			int gold = (int)LobbySetup.User(p)["gold"];
			p.Do("call UIStatusView.ClickPromotion");
			// The test waits until the server reports limit 1, then checks that crystal 17 is used
			// up and 3000 gold is gone.
			Assert.True(p.Until(() => (int)Unit(p, 0)["limit"] == 1, 10), string.Join("\n", p.Errors));
			Assert.Equal(0, (int)LobbySetup.User(p)["items"].Cast<JsonData>().First(i => (int)i["id"] == 17)["num"]);
			Assert.Equal(gold - 3000, (int)LobbySetup.User(p)["gold"]);
			p.Do("call UIStatusView.ClickPromotion");
			// Without a crystal, the second promotion must leave both the limit and the gold
			// unchanged after the wait.
			p.Wait(3);
			Assert.Equal(1, (int)Unit(p, 0)["limit"]);
			Assert.Equal(gold - 3000, (int)LobbySetup.User(p)["gold"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void DismissingTheSelectedUnitsRemovesThem()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.CloseURL("/homepage/");
			UIFrameManager.GoURL("/dismissunitpage/");
			p.Wait(2);
			p.Do("call SelectListPage.SelectUnitIDs UnitsCard[unitID=2002]");
			p.Do("call SelectListPage.SelectUnitIDs UnitsCard[unitID=2003]");
			p.Do("call SelectListPage.DismissAll");
			// Two units are dismissed together, so the prompt shows 80 KP, which is twice the 40
			// of a single dismissal, and karma goes from 100 to 180.
			Assert.True(Play.Shows("可獲得80 KP"));
			Yes(p);
			Yes(p);
			p.Wait(2);
			Assert.Null(Unit(p, 2002));
			Assert.Null(Unit(p, 2003));
			// The dismissed units must also leave the client's own data, not only the server
			// record.
			Assert.Null(ClientData.instance.GetUnit(2003));
			Assert.Equal(180, (int)LobbySetup.User(p)["karma"]);
			Assert.Equal("[0,2001]", LobbySetup.User(p)["team"]["t0"].ToJson());
			p.NoErrors();
		}
	}

	[Fact]
	public void DismissingAGiftUnitGivesTheKPItsPageShows()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.GoURL("/giftpage/");
			// The test waits until gift g2's card shows and the connecting page has closed, so the
			// dismissal is not sent while a request is in flight.
			Assert.True(p.Until(() => Program.Active<GiftsCard>().Any(c => c.giftID == "g2") && !LobbySetup.IsOpen("/connecting/"), 20), string.Join("\n", p.Errors));
			p.Do("call GiftContentPage.Dismiss GiftsCard[giftID=g2]");
			Assert.True(Play.Shows("可獲得80 KP"));
			Yes(p);
			Yes(p);
			p.Wait(2);
			Assert.Equal(180, (int)LobbySetup.User(p)["karma"]);
			// Dismissing g2 is expected to leave exactly one gift on the account.
			Assert.Equal(1, LobbySetup.Account(p)["gifts"].Count);
			p.NoErrors();
		}
	}

	[Fact]
	public void ALyricIsFilledWithItsPageItem()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.CloseURL("/homepage/");
			UIFrameManager.GoURL("/spellpage/");
			p.Wait(1);
			p.Do("press UISpellSlot#2");
			UILyricSlot lyric = p.Find<UISpellInfo>().lyricSlots[1];
			// Pressing spell slot #2 opens its info, where the second lyric slot starts with its
			// label disabled.
			Assert.False(lyric.label.enabled);
			p.Do("press UILyricSlot#2");
			Yes(p);
			p.Wait(1);
			Assert.True(lyric.label.enabled);
			Assert.False(lyric.uncomplete.enabled);
			// Filling the lyric records item 18 in the first spellbook page's collections.
			Assert.Equal("[18]", LobbySetup.Account(p)["spellbook"]["pages"][0]["collections"].ToJson());
			p.NoErrors();
		}
	}
}
