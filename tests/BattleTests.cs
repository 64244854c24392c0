using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

public class BattleTests
{
	// The seed player's data from the server, and a stage created as DeployPage does, then "Stage" unless the test loads it.
	static void EnterStage(Play p, int area, int stage, int difficulty = 0, bool begin = true)
	{
		ClientData.instance.UserData = JsonMapper.ToObject<UserDataObject>(Play.Rest("GetUserData", "UID", LobbySetup.UID));
		ClientData.instance.AvatarData = JsonMapper.ToObject<AvatarObject>(Play.Rest("GetAvatarData", "UID", LobbySetup.UID));
		Dictionary<string, int[]> units = new Dictionary<string, int[]> { { LobbySetup.UID, ClientData.instance.UserData.GetTeamList().ToArray() } };
		ClientData.instance.stageCache = JsonMapper.ToObject<StageCache>(Play.Rest("CreateStage", "UID", LobbySetup.UID, "region", area, "questID", stage, "difficulty", difficulty, "userUnits", units));
		QuestPassData.AreaID = area;
		QuestPassData.StageID = stage;
		QuestPassData.difficulty = difficulty;
		QuestPassData.OpenedChest = 0;
		if (begin)
			Begin(p);
	}

	static void Begin(Play p)
	{
		p.Stage();
		p.Wait(3);
	}

	// The lobby's quest page, its first area and stage, deployed as the start types it; its story plays on the first visit.
	static void DeployStage(Play p, bool story)
	{
		foreach (string line in new[] { "call UIFrameManager.GoURL /questpage/", "wait 3", "call QuestSectionCard.EnterSection", "call myButton.OnIconClick",
			"wait 2", "call QuestStageCard[stage=1].SelectStage", "call QuestStagePage.GoStage", "call goStageButton.OnIconClick", "wait 2", "call DeployPage.Commit", "wait 10" })
			p.Do(line);
		if (story)
			p.Do("call EventMode.Skip");
		p.Do("wait 5");
	}

	// Continue on the result screen, once it shows
	static void Continue(Play p)
	{
		Assert.True(p.Until(() => p.Find<UIBattleResult>() != null && p.Find<UIBattleResult>().ContinueButton.activeSelf, 20), string.Join("\n", p.Errors));
		p.Do("call UIBattleResult.ContinueShowExp");
	}

	// Continue until the result screen shows what is awaited: a chest opened in the battle shows its item first
	static void ContinueTo(Play p, System.Func<bool> shows)
	{
		for (int i = 0; i < 3 && !shows(); i++)
		{
			Continue(p);
			p.Until(shows, 20);
		}
		Assert.True(shows(), string.Join("\n", p.Errors));
	}

	// The player's units fight under auto play from the given random table until the stage ends.
	static string AutoBattle(Play p, int seed)
	{
		BattleLogic.InitRTable(seed, 2000);
		p.Do("call SceneController.SwitchAutoPlay true");
		Assert.True(p.Until(() => p.Find<StageClearPanel>() != null, 900), string.Join("\n", p.Errors));
		return Board();
	}

	[Fact]
	public void AWonStageShowsItsRewardsTheServerGivesOnceAndReturnsToTheQuestPage()
	{
		using (Play p = new Play())
		{
			string ally = LobbySetup.OtherPlayer("路人");
			LobbySetup.EnterLobby(p);
			DeployStage(p, true);
			Assert.True(SceneController.GetInstance().Units.Count >= 6);
			AutoBattle(p, 1234);
			Assert.True(p.Find<StageClearPanel>().IsWon);
			Assert.False(p.Find<StageClearPanel>().stageFailWindow.activeSelf);
			// Continue: the first-clear reward, the exp cards (50 doubled with no deaths, over 4), the friend request
			Continue(p);
			Assert.True(p.Until(() => Play.Shows(Caption.Get("FirstCompleteRewardCaption")) && Play.Shows("金幣x500"), 10));
			ContinueTo(p, () => Program.Active<UIAddExpCard>().Count(c => c.ShowAddExpLabel.text == "25") == 4);
			ContinueTo(p, () => p.Find<AddFriendPanel>() != null);
			p.Do("call AddFriendPanel.Send");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("FriendRequestSent")), 10), string.Join("\n", p.Errors));
			p.Do("call MessageBox.OnOkCallback");
			Assert.True(p.Until(() => LobbySetup.IsOpen("/questpage/"), 30), string.Join("\n", p.Errors));
			JsonData user = LobbySetup.User(p);
			Assert.Equal(1, (int)user["wins"]);
			Assert.Equal(6000, (int)user["gold"]);
			// the page shows the AP the server holds
			Assert.Equal((int)float.Parse((string)user["AP"]) + " / 20", p.Find<TopStatePage>().APLabel.text);
			Assert.Equal(1, (int)user["questProgress"]["1"]);
			// the turn bonus: within 5 turns, an AP potion
			Assert.Contains(user["items"].Cast<JsonData>(), i => (int)i["id"] == 0 && (int)i["num"] == 1);
			foreach (JsonData id in user["team"]["t0"])
				Assert.Contains(user["units"].Cast<JsonData>(), u => (int)u["id"] == (int)id && (int)u["exp"] == 25);
			Assert.Contains(p.State()["invitations"].Cast<JsonData>(), i => (string)i["owner"] == LobbySetup.UID && (string)i["target"] == ally);
			// a second win of the stage: no first-clear reward
			DeployStage(p, false);
			AutoBattle(p, 1234);
			Continue(p);
			Assert.True(p.Until(() => Program.Active<UIAddExpCard>().Any(), 10));
			Assert.False(Play.Shows(Caption.Get("FirstCompleteRewardCaption")));
			ContinueTo(p, () => p.Find<AddFriendPanel>() != null);
			p.Do("call AddFriendPanel.Cancel");
			Assert.True(p.Until(() => LobbySetup.IsOpen("/questpage/"), 30), string.Join("\n", p.Errors));
			Assert.Equal(2, (int)LobbySetup.User(p)["wins"]);
			Assert.Equal(6000, (int)LobbySetup.User(p)["gold"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void ALostStageIsRetriedForAGemOrQuit()
	{
		using (Play p = new Play())
		{
			EnterStage(p, 1, 1, 2);
			AutoBattle(p, 1);
			StageClearPanel clear = p.Find<StageClearPanel>();
			Assert.False(clear.IsWon);
			Assert.True(p.Until(() => Play.Shows("花費1個寶石即可重新挑戰。"), 10));
			p.Do("call StageClearPanel.Retry null");
			p.Do("wait 10");
			p.Do("call EventMode.Skip");
			p.Do("wait 5");
			Assert.Equal(1, SceneController.GetInstance().gameState.TurnCount);
			Assert.Equal(49, (int)LobbySetup.User(p)["gem"]);
			Assert.Equal(18, (int)float.Parse((string)LobbySetup.User(p)["AP"]));
			AutoBattle(p, 1);
			Assert.True(p.Until(() => Play.Shows("花費1個寶石即可重新挑戰。"), 10));
			p.Do("call StageClearPanel.Quit null");
			Assert.True(p.Until(() => p.Find<BaseLobbyMode>() != null, 20), string.Join("\n", p.Errors));
			Assert.Equal(2, (int)LobbySetup.User(p)["loses"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheSameSeedGivesTheSameBattle()
	{
		string first;
		using (Play p = new Play())
		{
			EnterStage(p, 1, 1);
			first = AutoBattle(p, 777);
		}
		using (Play p = new Play())
		{
			EnterStage(p, 1, 1);
			Assert.Equal(first, AutoBattle(p, 777));
		}
	}

	[Fact]
	public void RetreatIsCommittedAsALoss()
	{
		using (Play p = new Play())
		{
			EnterStage(p, 1, 1, 0, false);
			p.Do("load Stage");
			Assert.True(p.Until(() => p.Find<EventMode>() != null, 30), string.Join("\n", p.Errors));
			p.Do("call EventMode.Skip");
			// the player retreats while the stage's opening menu is up
			Assert.True(p.Until(() => p.Find<QuestMenu>() != null, 30), string.Join("\n", p.Errors));
			p.Do("call StageMode.Exit");
			p.Do("call MessageBox.OnYesCallback");
			Assert.True(p.Until(() => p.Find<BaseLobbyMode>() != null, 20), string.Join("\n", p.Errors));
			Assert.Equal(1, (int)LobbySetup.User(p)["loses"]);
			Assert.Equal("", LocalFileHandler.instance.Load("RC_TacticsSave"));
			p.NoErrors();
		}
	}

	[Fact]
	public void InterruptedBattleContinuesFromItsSave()
	{
		using (Play p = new Play())
		{
			EnterStage(p, 1, 1, 2);
			BattleLogic.InitRTable(1, 2000);
			string first = LocalFileHandler.instance.Load("RC_TacticsSave");
			p.Do("call ActionList.EndTurn");
			// the enemies act, one of the player's units falls; the new turn is saved
			Assert.True(p.Until(() => LocalFileHandler.instance.Load("RC_TacticsSave") != first, 120), string.Join("\n", p.Errors));
			Assert.Contains(SceneController.GetInstance().DeadUnits, u => u.Team == 0);
			string before = Board();
			Assert.StartsWith("2 ", before);
			// the game starts again; the title finds the save of this stage and resumes it
			p.Do("load 0");
			string save = LocalFileHandler.instance.Load("RC_TacticsSave");
			Assert.StartsWith(ClientData.instance.stageCache.id + "\n", save);
			ClientData.instance.saveString = save.Substring(save.IndexOf("\n") + 1);
			Begin(p);
			Assert.Equal(before, Board());
			// the fallen unit stays off the board and out of the thumbnail bar
			Assert.Equal(SceneController.GetInstance().Units.Count(u => u.Team == 0), Program.Active<BattleThumbnail>().Count());
			Assert.DoesNotContain(Program.Active<Unit>(), u => u.HP <= 0);
			p.NoErrors();
		}
	}

	[Fact]
	public void TutorialBattleEndsInTheOpening()
	{
		using (Play p = new Play())
		{
			GlobalStates.tutorial = true;
			QuestPassData.AreaID = 0;
			QuestPassData.StageID = 0;
			try
			{
				Begin(p);
				AutoBattle(p, 5);
				// the prologue's closing story, then the title
				Assert.True(p.Until(() => p.Find<EventMode>() != null, 30), string.Join("\n", p.Errors));
				p.Do("call EventMode.Skip");
				Assert.True(p.Until(() => p.Find<TitleMode>() != null, 30), string.Join("\n", p.Errors));
			}
			finally
			{
				GlobalStates.tutorial = false;
			}
			p.NoErrors();
		}
	}

	[Fact]
	public void PlayerMovesAUnitAndAttacksByTouch()
	{
		using (Play p = new Play())
		{
			EnterStage(p, 1, 1);
			BattleLogic.InitRTable(1, 2000);
			SceneController sc = SceneController.GetInstance();
			StageInputHandler input = StageInputHandler.GetInstance();
			// the archer: a tap on its thumbnail selects it, a second tap lets it go
			Unit unit = sc.Units.Find(u => u.Team == 0 && u.UnitID == 2003);
			p.Do("call BattleThumbnail[unitID=2003].OnClicked");
			p.Wait(0.5f);
			Assert.Equal(unit, input.FocusedUnit);
			p.Do("call BattleThumbnail[unitID=2003].OnClicked");
			p.Wait(0.5f);
			Assert.Equal(StageInputHandler.StageInputStates.InitialState, input.debugState);
			// a tap on its cell focuses it, a tap on a free cell in its range moves it there
			p.Do("press " + MapContainer.GetInstance().GetGrid(unit.gridPos).name);
			p.Wait(0.5f);
			Assert.Equal(StageInputHandler.StageInputStates.FocusTeamMemberState, input.debugState);
			p.Do("press Cell_3_3");
			Assert.True(p.Until(() => unit.gridPos == new Point(3, 3), 10), unit.gridPos + " " + input.debugState);
			// its skill's button, tapped again, takes the skill back
			p.Do("press ActionButton[Actions=Skill]");
			p.Wait(0.5f);
			Assert.Equal(StageInputHandler.StageInputStates.SelectSkillTargetState, input.debugState);
			p.Do("press ActionButton[Actions=Skill]");
			p.Wait(0.5f);
			Assert.Equal(StageInputHandler.StageInputStates.FocusTeamMemberState, input.debugState);
			// taps on an enemy's cell: its skill, the target, then the attack
			Unit enemy = sc.GetUnit(new Point(5, 4));
			int hp = enemy.HP;
			for (int i = 0; i < 3; i++)
			{
				p.Wait(1);
				p.Do("press Cell_5_4");
			}
			Assert.True(p.Until(() => enemy.HP < hp, 10), input.debugState.ToString());
			// auto play takes over for the rest of the battle
			p.Do("call SceneController.SwitchAutoPlay true");
			Assert.True(p.Until(() => p.Find<StageClearPanel>() != null, 900), string.Join("\n", p.Errors));
			p.NoErrors();
		}
	}

	static string Board()
	{
		SceneController sc = SceneController.GetInstance();
		return sc.gameState.TurnCount + " " + string.Join(",", sc.Units.ConvertAll(u => u.name + ":" + u.Team + ":" + u.HP + "@" + u.gridPos));
	}

	[Fact]
	public void Stage13IsWonBySurvivingItsTurns()
	{
		using (Play p = new Play())
		{
			EnterStage(p, 1, 3);
			BattleLogic.InitRTable(1234, 2000);
			p.Do("call StageMode.OpenMenu");
			Assert.Equal("3回合內撐過所有回合", p.Find<QuestMenu>().winCondText.text);
			p.Do("call StageMode.CloseMenu");
			SceneController sc = SceneController.GetInstance();
			for (int turn = 2; turn <= 4; turn++)
			{
				p.Do("call ActionList.EndTurn");
				Assert.True(p.Until(() => sc.gameState.TurnCount == turn, 120), string.Join("\n", p.Errors));
			}
			Assert.True(p.Until(() => p.Find<StageClearPanel>() != null, 10));
			Assert.True(p.Find<StageClearPanel>().IsWon);
			Assert.Equal(4, sc.CountUnitsOfTeam(Unit.Faction.Enemy));
			p.NoErrors();
		}
	}

	[Fact]
	public void AUnitSteppingOnAChestOpensIt()
	{
		using (Play p = new Play())
		{
			// this seed puts stage 1-1's chest beside the archer
			UnityEngine.Random.seed = 2;
			EnterStage(p, 1, 1);
			Assert.NotNull(GameObject.Find("Chest_2_2"));
			Unit archer = SceneController.GetInstance().GetUnit(new Point(1, 2));
			p.Do("press Cell_1_2");
			p.Wait(0.5f);
			p.Do("press Cell_2_2");
			Assert.True(p.Until(() => archer.gridPos == new Point(2, 2), 10));
			p.Do("call ActionList.Stay");
			Assert.Null(GameObject.Find("Chest_2_2"));
			AutoBattle(p, 1234);
			Assert.True(p.Until(() => Play.Shows(Caption.Get("StageOpenedChest")), 10));
			// Continue: the first-clear reward, the chest's item, the exp cards, then the result goes to the server
			for (int i = 0; i < 4; i++)
				Continue(p);
			Assert.True(p.Until(() => (int)LobbySetup.User(p)["wins"] == 1, 20), string.Join("\n", p.Errors));
			// the chest's two books of experience join the seed player's three
			Assert.Contains(LobbySetup.User(p)["items"].Cast<JsonData>(), i => (int)i["id"] == 14 && (int)i["num"] == 5);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheBuffViewsListTheFocusedUnitsBuffsAndEveryBuff()
	{
		using (Play p = new Play())
		{
			// the karma shop's healer takes the archer's place in the team; her blessing raises an ally's attack and defence
			LobbySetup.EnterLobby(p);
			foreach (string line in new[] { "call UIFrameManager.GoURL /shoppage/karma", "wait 3", "call EventMode.Skip", "call PurchaseThingsPage.SelectCard UnitsCard[unitID=2005]",
				"call ShopContent.CommitPurchse", "call MessagePage.OnYesCallback", "wait 3", "call UIGacha.Back", "wait 2", "call UIFrameManager.CloseURL /homepage/", "call UIFrameManager.GoURL /teampage/",
				"wait 5", "call EditTeamPage.SelectTeammate UnitsCard[unitID=2003]", "call UIFrameManager.GoURL /changeteammatepage/", "wait 2", "call UnitsCard[unitID=2005].onClick", "wait 2" })
				p.Do(line);
			DeployStage(p, true);
			// she blesses the lancer beside her, then a tap focuses the lancer; the whole list holds every buff of the game
			foreach (string line in new[] { "press Cell_1_2", "wait 1", "press ActionButton#2", "wait 1", "press Cell_1_1", "wait 1", "press Cell_1_1", "wait 10", "press Cell_1_1", "wait 1" })
				p.Do(line);
			p.Do("call StageMode.OpenUnitBuffView");
			Assert.Equal(new[] { "攻擊提升", "防禦提升" }, Program.Active<BuffViewItem>().Select(b => b.nameLabel.text));
			p.Do("call StageMode.CloseBuffView");
			p.Wait(1);
			p.Do("call StageMode.OpenTotalBuffView");
			Assert.Equal(Enumerable.Range(0, Buff.protoBuffs.Count).Select(b => Caption.Get("Buff_Name_" + b)), Program.Active<BuffViewItem>().Select(b => b.nameLabel.text));
			p.NoErrors();
		}
	}
}
