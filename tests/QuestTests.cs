/*
 * End-to-end checks of the quest flows. Each test builds its own Play, which gives it fresh game
 * statics, copied resources and a game server on its own port. The test then drives the real pages
 * through typed commands, direct handler calls and frame waits. Results are read from client
 * statics such as QuestPassData and GlobalStates, from LobbySetup's view of the user, or from the
 * server's saved state via Play.State. OpenDeploy is the shared path from the lobby to a stage's
 * deploy page. Some tests first seed server progress with Play.Rest, before the lobby loads it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

public class QuestTests
{
	// the lobby's quest button, area 1, its first stage (at a difficulty if given), and that stage's deploy page
	static DeployPage OpenDeploy(Play p, string difficulty = null)
	{
		// Each wait below assigns the component it finds inside the condition, so the same Until
		// both waits for the page and captures it. The short waits after that let a few frames run
		// before the card's handlers are called.
		LobbySetup.EnterLobby(p);
		UIFrameManager.GoURL("/questpage/");
		QuestSectionCard area = null;
		Assert.True(p.Until(() => (area = p.Find<QuestSectionCard>()) != null, 10));
		p.Wait(0.2f);
		area.EnterSection();
		area.myButton.OnIconClick();
		QuestStageCard stage = null;
		Assert.True(p.Until(() => (stage = p.Find<QuestStageCard>()) != null, 10));
		p.Wait(0.2f);
		stage.SelectStage();
		// The difficulty is a QuestStagePage method name, so "SelectHard" runs "call
		// QuestStagePage.SelectHard". A null difficulty leaves the page's default difficulty.
		if (difficulty != null)
			p.Do("call QuestStagePage." + difficulty);
		QuestStagePage page = p.Find<QuestStagePage>();
		// The deploy page appears only after both GoStage and the go button's click have run, and
		// the wait below is bounded at 10 seconds.
		page.GoStage();
		page.goStageButton.OnIconClick();
		DeployPage deploy = null;
		Assert.True(p.Until(() => (deploy = p.Find<DeployPage>()) != null, 10));
		return deploy;
	}

	[Fact]
	public void ChoosingAStageAndDifficultyOpensItsDeployPageAndQuestInfo()
	{
		using (Play p = new Play())
		{
			// Hard on area 1, stage 1 is expected to show the label 困難 and, on the quest info
			// page, a turn limit of 15.
			DeployPage deploy = OpenDeploy(p, "SelectHard");
			Assert.Equal(1, deploy.section);
			Assert.Equal(1, deploy.stage);
			Assert.Equal("困難", deploy.diffLabel.text);
			deploy.goQuestInfo();
			p.Wait(0.5f);
			Assert.Equal("15", p.Find<QuestInfoPage>().Turnlabel.text);
			p.NoErrors();
		}
	}

	[Fact]
	public void AfterStageOneTheNextStageButtonOpensStageTwoAndStageOneIsMarkedClearedWithItsStory()
	{
		using (Play p = new Play())
		{
			// The server is seeded before the lobby is entered. The stage is created with this
			// player's units 0 and 2001, then committed as won at areaProgress 1 on difficulty 0.
			// The lobby therefore already offers 01-02 as the next stage.
			Dictionary<string, int[]> units = new Dictionary<string, int[]> { { LobbySetup.UID, new[] { 0, 2001 } } };
			Play.Rest("CreateStage", "UID", LobbySetup.UID, "region", 1, "questID", 1, "difficulty", 0, "userUnits", units);
			Play.Rest("CommitBattleResult", "UID", LobbySetup.UID, "result", "true", "areaID", 1, "areaProgress", 1, "difficulty", 0);
			LobbySetup.EnterLobby(p);
			Assert.True(Play.Shows("01-02"));
			p.Do("press NewNextStage");
			QuestStagePage page = null;
			Assert.True(p.Until(() => (page = p.Find<QuestStagePage>()) != null && page.ActiveStageCard != null, 10), string.Join("\n", p.Errors));
			Assert.Equal(2, page.StageID);
			p.Do("call QuestStageCard[stage=1].SelectStage");
			// The expected sprite name comes from the game's own QuestStageCard helper rather than
			// a literal, so the test follows whatever that helper picks.
			Assert.Equal(QuestStageCard.GetChestByQuest(true, 1, 1, 0), page.rewardSprite[0].spriteName);
			p.Do("press EventLogBtn");
			Assert.True(p.Until(() => Play.Shows("村外的森林裡出現了可疑的身影"), 10), string.Join("\n", p.Errors));
			p.NoErrors();
		}
	}

	[Fact]
	public void DeployingStartsTheStageAndTakesItsAPHalvedByTheRunningActivity()
	{
		using (Play p = new Play())
		{
			DeployPage deploy = OpenDeploy(p);
			// The AP read back from the server after the stage starts is 18. AP is stored as a
			// string, so it is parsed as a float and cast, which truncates any fraction.
			Assert.Equal("消耗AP：2", deploy.apCostLabel.text);
			deploy.Commit();
			Assert.True(p.Until(() => p.Find<StageMode>() != null, 20), string.Join("\n", p.Errors));
			Assert.Equal(1, QuestPassData.AreaID);
			Assert.Equal(1, QuestPassData.StageID);
			Assert.Equal(18, (int)float.Parse((string)LobbySetup.User(p)["AP"]));
			p.NoErrors();
		}
	}

	[Fact]
	public void DeployingTheSecondTeamRestocksItsSkillForGoldAndStartsTheStage()
	{
		using (Play p = new Play())
		{
			DeployPage deploy = OpenDeploy(p);
			// Switching to team index 1 routes Commit through the skill supply page instead of
			// straight into the stage. The one-second wait lets the team change take effect before
			// Commit.
			deploy.SetTeamIdx(1);
			p.Wait(1);
			deploy.Commit();
			Assert.True(p.Until(() => LobbySetup.IsOpen("/supplyskillspage/"), 10), string.Join("\n", p.Errors));
			p.Do("call SupplySkillsPage.OnYesCallback");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("SupplySuccess")), 10), string.Join("\n", p.Errors));
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => p.Find<StageMode>() != null, 20), string.Join("\n", p.Errors));
			// Confirming the supply leaves 4500 gold on the server and restocks that skill entry
			// to 10.
			Assert.Equal(4500, (int)LobbySetup.User(p)["gold"]);
			Assert.Equal(10, (int)LobbySetup.User(p)["skills"][1]["num"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void AFriendPickedAsAllyJoinsTheStage()
	{
		using (Play p = new Play())
		{
			string friend = LobbySetup.OtherPlayer("盟友", "交個朋友");
			DeployPage deploy = OpenDeploy(p);
			// The friendship is accepted through this client's own session. UpdateUserData then
			// refreshes ClientData, so the ally list can include the friend before the ally button
			// is pressed.
			Play.Rest("ReplyNewFriend", "reply", "accept", "target", friend);
			BaseLobbyMode.instance.StartCoroutine(BaseLobbyMode.instance.UpdateUserData());
			Assert.True(p.Until(() => ClientData.instance.UserData.friends.Contains(friend), 10));
			deploy.Teammates.allyButton.OnIconClick();
			UnitsCard card = null;
			Assert.True(p.Until(() => (card = Program.Active<UnitsCard>().FirstOrDefault(c => c.UID == friend)) != null, 10), string.Join("\n", p.Errors));
			p.Do("call SelectAllyPage.SetAllyID UnitsCard[UID=" + friend + "]");
			p.Wait(1);
			deploy.Commit();
			Assert.True(p.Until(() => p.Find<StageMode>() != null, 20), string.Join("\n", p.Errors));
			JsonData units = LobbySetup.User(p)["stageCache"]["userUnits"];
			// The ally's unit in the stage cache must equal the first unit of the friend's team t0
			// as the server saved it.
			Assert.Equal((int)p.State()["accounts"][friend]["user"]["team"]["t0"][0], (int)units[friend][0]);
			// back in the lobby, the friend cools down on the next pick
			OpenDeploy(p).Teammates.allyButton.OnIconClick();
			Assert.True(p.Until(() => (card = Program.Active<UnitsCard>().FirstOrDefault(c => c.UID == friend)) != null, 10), string.Join("\n", p.Errors));
			Assert.True(card.isCoolDown);
			p.NoErrors();
		}
	}

	[Fact]
	public void WithoutEnoughAPDeployingSendsThePlayerToTheirPotions()
	{
		using (Play p = new Play())
		{
			DeployPage deploy = OpenDeploy(p);
			// Only the client's copy of AP is lowered to "1", below the cost of 2. The expected
			// result is the backpack page with the NotEnoughAP caption and no stage.
			ClientData.instance.UserData.AP = "1";
			deploy.Commit();
			p.Wait(1);
			Assert.True(UIFrameManager.GetPageFromURL("/backpackpage/").gameObject.activeSelf);
			Assert.True(Play.Shows(Caption.Get("NotEnoughAP")));
			Assert.Null(p.Find<StageMode>());
			p.NoErrors();
		}
	}

	/// <summary>
	/// Both prologue paths must end in the tutorial stage: the tutorial flag set and area and stage
	/// both 0.
	/// </summary>
	static void TutorialStageLoads(Play p)
	{
		Assert.True(p.Until(() => p.Find<StageMode>() != null, 20), string.Join("\n", p.Errors));
		Assert.True(GlobalStates.tutorial);
		Assert.Equal(0, QuestPassData.AreaID);
		Assert.Equal(0, QuestPassData.StageID);
		p.NoErrors();
	}

	[Fact]
	public void ANewDeviceAnsweringYesStartsThePrologue()
	{
		using (Play p = new Play())
		{
			// These are set to non-prologue values first, so the 0, 0 and true checked afterwards
			// must come from the prologue start itself.
			QuestPassData.AreaID = -1;
			GlobalStates.tutorial = false;
			p.Do("load 0");
			Assert.True(p.Until(() => p.Find<InitMode>() != null && p.Find<InitMode>().TouchObject.activeSelf, 30));
			p.Do("call InitMode.Go");
			p.Do("call MessageBox.OnYesCallback");
			TutorialStageLoads(p);
		}
	}

	[Fact]
	public void TheTitleTutorialButtonStartsThePrologue()
	{
		using (Play p = new Play())
		{
			p.Do("load 0");
			Assert.True(p.Until(() => p.Find<InitMode>() != null && p.Find<InitMode>().TouchObject.activeSelf, 30));
			p.Do("call InitMode.Go");
			// Answering No leads to the title screen instead, whose tutorial button is tested
			// next.
			p.Do("call MessageBox.OnNoCallback");
			Assert.True(p.Until(() => p.Find<TitleMode>() != null, 10));
			p.Wait(1);
			// The area is reset only after the title has loaded, so the 0 asserted later comes
			// from GoToTutorial.
			QuestPassData.AreaID = -1;
			p.Do("call TitleMode.GoToTutorial");
			TutorialStageLoads(p);
		}
	}

	// the legacy lobby's PvP icon, once the player is in, and the panel with its list fetched
	static PVPSelectorPanel OpenPvP(Play p)
	{
		LobbySetup.EnterBase(p);
		p.Do("press icon_pvp");
		PVPSelectorPanel pvp = LobbyMode.instance.PVPPanel;
		Assert.True(p.Until(() => pvp.scoreText.text == "1000", 10), string.Join("\n", p.Errors));
		return pvp;
	}

	[Fact]
	public void ThePvPPanelListsOpponentsAndShowsTheScore()
	{
		using (Play p = new Play())
		{
			LobbySetup.OtherPlayer("對手");
			OpenPvP(p);
			p.Wait(1);
			// Only one other account exists, so exactly one opponent card with that name is
			// expected.
			Assert.Equal(new[] { "對手" }, Program.Active<PVPObject>().Select(c => c.NameLabel.text));
			p.NoErrors();
		}
	}

	[Fact]
	public void ChoosingAnOpponentStartsAPvPStageAgainstTheirTeamAndItsResultMovesTheScore()
	{
		using (Play p = new Play())
		{
			string foe = LobbySetup.OtherPlayer("對手");
			OpenPvP(p).Cards.Find(c => c.NameLabel.text == "對手").onClick();
			p.Do("call MessageBox.OnYesCallback");
			Assert.True(p.Until(Play.Started, 30), string.Join("\n", p.Errors));
			Assert.True(QuestPassData.IsPvP);
			Assert.Equal(foe, (string)LobbySetup.User(p)["stageCache"]["enemyUID"]);
			// The foe's current team is looked up by its index: teamCurrent 0 gives the key "t0".
			// Its unit IDs must match the enemy units on the board, in the same order.
			JsonData user = p.State()["accounts"][foe]["user"], team = user["team"]["t" + user["teamCurrent"]];
			List<int> ids = SceneController.GetInstance().Units.FindAll(u => u.Team == (int)GameState.Turn.Enemy).ConvertAll(u => u.UnitID);
			Assert.Equal(team.Count, ids.Count);
			for (int i = 0; i < ids.Count; i++)
				Assert.Equal((int)team[i], ids[i]);
			// a retreat loses the match: the score drops by 1
			p.Do("call StageMode.Exit");
			p.Do("call MessageBox.OnYesCallback");
			Assert.True(p.Until(() => p.Find<BaseLobbyMode>() != null, 20), string.Join("\n", p.Errors));
			// After the retreat, the score falls from 1000 to 999, and 1000 is kept as the old
			// score.
			Assert.Equal(999, (int)LobbySetup.Account(p)["pvp"]["score"]);
			Assert.Equal(1000, (int)LobbySetup.Account(p)["pvp"]["oldScore"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheBaseLobbysQuestPanelStartsTheChosenStageAndDifficultyWithThePlayersTeam()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterBase(p);
			p.Do("press icon_quest");
			Assert.True(p.Until(() => p.Find<QuestAreaInfo>() != null, 10), string.Join("\n", p.Errors));
			p.Do("press QuestAreaInfo");
			Assert.Equal("2 AP", p.Find<QuestInfo>().CostLabel.text);
			p.Do("call QuestInfo[StageID=1].GoStage");
			p.Do("call QuestDiffPanel.SelectNormal");
			Assert.Equal("普通", p.Find<QuestDiffPanel>().DiffLabel.text);
			p.Do("call QuestDiffPanel.GoStage");
			Assert.True(p.Until(() => p.Find<StageMode>() != null, 20), string.Join("\n", p.Errors));
			// Normal difficulty is expected to show 普通 and to be stored as difficulty 1.
			Assert.Equal(1, QuestPassData.difficulty);
			JsonData user = LobbySetup.User(p), team = user["team"]["t" + user["teamCurrent"]];
			// The cached stage units are compared to the player's current team as JSON text, so
			// both order and content must match.
			Assert.Equal(team.ToJson(), user["stageCache"]["userUnits"][LobbySetup.UID].ToJson());
			Assert.Equal(18, (int)float.Parse((string)user["AP"]));
			p.NoErrors();
		}
	}
}
