extern alias server;
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

public class RulesTests
{
	static void Data()
	{
		ClientData.instance.SetupMasterData();
		LanguageLoader.GetInstance().InitLanguageFile();
	}

	[Fact]
	public void UnitLevelFollowsTheExpCurveAndStatsGrowByTalent()
	{
		using (Play p = new Play(false))
		{
			Data();
			// unit 0 uses exp column 1: 50 to level 2, then 100 more to level 3
			UnitObject u = new UnitObject { id = 0 };
			Assert.Equal(1, u.GetLevel(49));
			Assert.Equal(2, u.GetLevel(50));
			Assert.Equal(2, u.GetLevel(149));
			Assert.Equal(3, u.GetLevel(150));
			Assert.Equal(100, u.GetExpGapToNextLv(2));
			Assert.Equal(90, u.GetLevel(int.MaxValue));
			// type B: 10% at level 0 rising in a line to all at 90; type A trails it by lv * sin(3 lv deg)
			u.exp = u.GetLevelExp(45);
			Assert.Equal(70 + 45 * 630 / 90, u.GetAttack());
			UnitObject a = new UnitObject { id = 2001 };
			a.exp = a.GetLevelExp(30);
			Assert.Equal(85 + 30 * 765 / 90 - 30, a.GetAttack());
		}
	}

	[Fact]
	public void SkillLevelFollowsItsRareColumnUpToMaxLevel()
	{
		using (Play p = new Play(false))
		{
			Data();
			// skill 1 is rare 1: 20 exp to level 2, 40 more to level 3, max level 10
			SkillObject s = new SkillObject { id = 1 };
			Assert.Equal(1, s.GetLevel(19));
			Assert.Equal(2, s.GetLevel(20));
			Assert.Equal(3, s.GetLevel(60));
			Assert.Equal(60, s.GetExpGapToNextLv(3));
			Assert.Equal(10, s.GetLevel(int.MaxValue));
		}
	}

	[Fact]
	public void ApIsTruncatedAndCappedByTheMainUnitsLevel()
	{
		using (Play p = new Play(false))
		{
			Data();
			UnitObject main = new UnitObject { id = 0 };
			main.exp = main.GetLevelExp(4);
			UserDataObject ud = new UserDataObject { AP = "12.7", units = new List<UnitObject> { new UnitObject { id = 2001, exp = 100000 }, main } };
			Assert.Equal(12, ud.GetAP());
			ud.AddAP(1);
			Assert.Equal(13, ud.GetAP());
			Assert.Equal(ClientData.GetLevelInfo(4).apLimit, ud.GetAPMax());
		}
	}

	[Fact]
	public void LobbyGivesOneApWhenTheCounterRunsOut()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UserDataObject ud = ClientData.instance.UserData;
			ud.AP = "3";
			BaseLobbyMode.instance.APCounter = 0.2f;
			p.Wait(0.5f);
			Assert.Equal(4, ud.GetAP());
		}
	}

	[Fact]
	public void PagesAreRoutedByTheFirstUrlSegment()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFramePage info = UIFrameManager.GetPageFromURL("/questInfo/1/2");
			Assert.IsType<QuestInfoPage>(info);
			Assert.Null(UIFrameManager.GetPageFromURL("questInfo/"));
			UIFrameManager.GoURL("/questInfo/1/2");
			Assert.True(info.gameObject.activeSelf);
			UIFrameManager.CloseURL("/questInfo/");
			Assert.False(info.gameObject.activeSelf);
		}
	}

	[Fact]
	public void CaptionFillsNumberedPlaceholders()
	{
		using (Play p = new Play(false))
		{
			Data();
			Assert.Equal("要以100鑽石延長俱樂部服務30天嗎？", Caption.Get("Club_AddServ_Msg", "30", "100鑽石"));
		}
	}

	[Fact]
	public void RestCallOpensTheEnvelopeAndRenewsAStaleSession()
	{
		using (Play p = new Play())
		{
			Assert.Equal(LobbySetup.UID, JsonMapper.ToObject<UserDataObject>(Play.Rest("GetUserData", "UID", LobbySetup.UID)).UID);
			ServerUtil.session.ID = "stale";
			Assert.Equal(LobbySetup.UID, JsonMapper.ToObject<UserDataObject>(Play.Rest("GetUserData", "UID", LobbySetup.UID)).UID);
			Assert.NotEqual("stale", ServerUtil.session.ID);
			p.NoErrors();
		}
	}

	[Fact]
	public void RecordedRepliesAreReplayedOffline()
	{
		using (Play p = new Play(false))
		{
			ServerRecorder.records = null;
			SystemConfig.instance.global["isRecordMode"] = "true";
			string live;
			using (server::GameServer.GameServerHost.Start(p.Port, Path.Combine(p.Dir, "state.json")))
				live = Play.Rest("GetUserData", "UID", LobbySetup.UID);
			SystemConfig.instance.global["isRecordMode"] = "false";
			Assert.Contains("GetUserData", File.ReadAllText(Path.Combine(p.Dir, ServerRecorder.FILE)));
			SystemConfig.instance.global["isOfflineState"] = "true";
			ServerRecorder.records = null;
			string replay = Play.Rest("GetUserData", "UID", LobbySetup.UID);
			SystemConfig.instance.global["isOfflineState"] = "false";
			Assert.Equal(live, replay);
		}
	}

	// The battle board of quest 1-1 once the "Stage" scene has started it, with units placed through SceneController.AddUnit.
	static SceneController Board(Play p, params int[] units)
	{
		Data();
		ClientData.instance.saveString = string.Empty;
		QuestPassData.AreaID = 1;
		QuestPassData.StageID = 1;
		QuestPassData.difficulty = 0;
		p.Stage();
		SceneController sc = SceneController.GetInstance();
		for (int i = 0; i < units.Length; i += 4)
			sc.AddUnit(units[i], units[i + 1], units[i + 2], 0, units[i + 3]);
		Assert.True(p.Until(() => sc.Units.TrueForAll(u => u.passiveSkills != null), 5), string.Join("\n", p.Errors));
		return sc;
	}

	// a table seed and index whose next rolls all pass their checks; the action sets the table there
	static Action Find(params Func<int, bool>[] rolls)
	{
		for (int seed = 1; seed < 1000; seed++)
		{
			BattleLogic.InitRTable(seed, 2000);
			for (int i = 0; i < 2000; i++)
			{
				BattleLogic.SetCurrentRndIdx(i);
				if (Array.TrueForAll(rolls, r => r(BattleLogic.GetRandRange(0, 1000))))
				{
					int s = seed, at = i;
					return () => { BattleLogic.InitRTable(s, 2000); BattleLogic.SetCurrentRndIdx(at); };
				}
			}
		}
		throw new Exception("no table gives these rolls");
	}

	[Fact]
	public void DamageTakesHeightElementAndClassBonuses()
	{
		using (Play p = new Play(false))
		{
			// 3002 (class 3, Wind) on the raised cell (2,2) attacks 3001 (class 1 whose predator is class 3, Fire) below
			SceneController sc = Board(p, 3002, 2, 2, 3, 3001, 2, 1, 0);
			Unit a = sc.Units[sc.Units.Count - 2], b = sc.Units[sc.Units.Count - 1];
			BattleLogic.BattleInfo info;
			int dmg = BattleLogic.ProbeResultValue(a, b, Skill.GetSkill(0), out info);
			Assert.Equal((int)((a.Attack - b.Deffence / 2) * 1.5f * 0.8f * 1.5f), dmg);
			Assert.Equal(BattleLogic.BattleInfo.TerrainBalance.Overcome, info.TerrainResult);
			Assert.Equal(BattleLogic.BattleInfo.ElementBalance.Vulner, info.ElementResult);
			Assert.Equal(BattleLogic.BattleInfo.ClassesBalance.Overcome, info.ClassesResult);
			// from below: no height bonus and no penalty either; the target has no class bonus over its attacker
			dmg = BattleLogic.ProbeResultValue(b, a, Skill.GetSkill(0), out info);
			Assert.Equal(BattleLogic.BattleInfo.TerrainBalance.Vulner, info.TerrainResult);
			Assert.Equal((int)((b.Attack - a.Deffence / 2) * 1.5f), dmg);
		}
	}

	[Fact]
	public void HitCriticalBlockAndCounterFollowTheRolls()
	{
		using (Play p = new Play(false))
		{
			SceneController sc = Board(p, 3002, 0, 0, 3, 3001, 1, 0, 0);
			Unit a = sc.Units[sc.Units.Count - 2], b = sc.Units[sc.Units.Count - 1];
			Skill skill = Skill.GetSkill(0);
			BattleLogic.BattleInfo probe;
			int dmg = BattleLogic.ProbeResultValue(a, b, skill, out probe);
			int hit = a.HitRate - b.Dodge + 950;
			// rolls in order: hit, critical, block, counter
			Action miss = Find(r => r >= hit);
			Action block = Find(r => r < hit, r => r >= a.Critical, r => r < b.Block);
			Action counter = Find(r => r < hit, r => r < a.Critical, r => r >= b.Block, r => r < b.CounterAtk);
			miss();
			Assert.Equal(BattleLogic.BattleInfo.BattleResult.Flee, BattleLogic.GetResult(a, b, skill).Result);
			block();
			BattleLogic.BattleInfo r1 = BattleLogic.GetResult(a, b, skill);
			Assert.Equal(BattleLogic.BattleInfo.BattleResult.Block, r1.Result);
			Assert.Equal(0, r1.Damage);
			counter();
			BattleLogic.BattleInfo r2 = BattleLogic.GetResult(a, b, skill);
			Assert.Equal(BattleLogic.BattleInfo.BattleResult.Counter, r2.Result);
			Assert.True(r2.IsCriticalHit);
			Assert.Equal(dmg * 2, r2.Damage);
			// the counter strike itself is never countered
			counter();
			Assert.Equal(BattleLogic.BattleInfo.BattleResult.Damage, BattleLogic.GetResult(a, b, skill, true).Result);
			// a counter passive (special code 0) that fires on half of the rolls makes the counter special on one roll
			b.passiveSkills = new PassiveSkill { property = new List<PassiveSkill.Effect> { new PassiveSkill.Effect {
				effectType = PassiveSkill.Type.Special, occurrence = 500, param = new List<int> { 0 } } } };
			Find(r => r < hit, r => r < a.Critical, r => r >= b.Block, r => r < b.CounterAtk, r => r < 500, r => r >= 500)();
			Assert.Equal(BattleLogic.BattleInfo.BattleResult.SpecialCounter, BattleLogic.GetResult(a, b, skill).Result);
		}
	}

	[Fact]
	public void BuffsAndPassivesScaleTheUnitsProperties()
	{
		using (Play p = new Play(false))
		{
			// 2001's passive raises its defence by 10%; buff 1 (DefUp) by 20% more, buff 2 (AtkDown) cuts attack to 80%
			SceneController sc = Board(p, 2001, 0, 0, 0, 3001, 1, 0, 3);
			Unit u = sc.Units[sc.Units.Count - 2], e = sc.Units[sc.Units.Count - 1];
			int def = u.GetRowProperty(Unit.Property.Deffence);
			Assert.Equal((int)(def * 1.1f), u.Deffence);
			BattleLogic.HandleBuff(u, u, 1);
			Assert.Equal((int)((int)(def * 1.2f) * 1.1f), u.Deffence);
			int atk = e.Attack;
			BattleLogic.HandleBuff(u, e, 2);
			Assert.Equal((int)(atk * 0.8f), e.Attack);
		}
	}

	[Fact]
	public void PassiveCutsTheDamageItsOwnerTakesWhenItFires()
	{
		using (Play p = new Play(false))
		{
			// 3004's passive: a skill an enemy uses on it deals 85% of its damage, on 30% of the rolls
			SceneController sc = Board(p, 3002, 0, 0, 3, 3004, 1, 0, 0);
			Unit a = sc.Units[sc.Units.Count - 2], b = sc.Units[sc.Units.Count - 1];
			Skill skill = Skill.GetSkill(0);
			BattleLogic.BattleInfo probe;
			// no matchup bonus on this flat ground; the preview leaves an uncertain passive out
			int plain = BattleLogic.ProbeResultValue(a, b, skill, out probe);
			Assert.Equal(a.Attack - b.Deffence / 2, plain);
			int hit = a.HitRate - b.Dodge + 950;
			// rolls in order: hit, passive, critical, block, counter
			Find(r => r < hit, r => r < 300, r => r >= a.Critical, r => r >= b.Block, r => r >= b.CounterAtk)();
			BattleLogic.BattleInfo cut = BattleLogic.GetResult(a, b, skill);
			Assert.Equal(BattleLogic.BattleInfo.BattleResult.Damage, cut.Result);
			Assert.Equal(3, cut.BPassiveSkillId);
			Assert.Equal((int)(plain * 0.85f), cut.Damage);
			Find(r => r < hit, r => r >= 300, r => r >= a.Critical, r => r >= b.Block, r => r >= b.CounterAtk)();
			Assert.Equal(plain, BattleLogic.GetResult(a, b, skill).Damage);
			// the preview of a heal on it rolls nothing, so the real results after it keep their rolls
			int at = BattleLogic.GetCurrentRndIdx();
			BattleLogic.ProbeResultValue(a, b, Skill.GetSkill(9), out probe);
			Assert.Equal(at, BattleLogic.GetCurrentRndIdx());
		}
	}

	[Fact]
	public void EnemyGoesForTheWeakestPlayerUnitInReach()
	{
		using (Play p = new Play(false))
		{
			// the enemy on (5,2) moves 4: it reaches both; the one beside it has its full HP
			SceneController sc = Board(p, 2001, 2, 3, 0, 2001, 4, 2, 0);
			Unit weak = sc.Units[sc.Units.Count - 2], enemy = sc.Units[0];
			Assert.Equal(new Point(5, 2), enemy.gridPos);
			weak.HP = weak.MaxHP / 3;
			// the enemies' turn, as SceneController.OtherTurns runs it
			sc.gameState.ChangeTuntWithoutAnim((int)GameState.Turn.Enemy);
			AI.currentNote = AI.enemyNote;
			sc.StartCoroutine(sc.MoveAIUnit(enemy));
			Assert.True(p.Until(() => enemy.IsActived && !EnemyAI.unitIsActing, 20), string.Join("\n", p.Errors));
			Assert.Equal(1, enemy.gridPos.ManhattanDistance(weak.gridPos));
			Assert.Equal(weak.gridPos, sc.gameState.CurrentTargetGrid.pos);
		}
	}

	[Fact]
	public void HealerMovesToHealTheMostInjuredAllyBeforeANearerOne()
	{
		using (Play p = new Play(false))
		{
			// the healer on (0,5) heals 3 cells away and moves 4; the ally beside it is lightly hurt, the one on (4,5) badly
			SceneController sc = Board(p, 2015, 0, 5, 0, 2001, 1, 4, 0, 2001, 4, 5, 0);
			Unit healer = sc.Units[sc.Units.Count - 3], near = sc.Units[sc.Units.Count - 2], far = sc.Units[sc.Units.Count - 1];
			near.HP = near.MaxHP * 8 / 10;
			far.HP = far.MaxHP * 3 / 10;
			AI.currentNote = AI.enemyNote;
			Assert.True(AI.ConditionShouldHeal(healer));
			Assert.Equal(far.gridPos, AI.currentNote.skillTarget);
			Assert.True(AI.currentNote.HasMoveTarget() && far.gridPos.ManhattanDistance(AI.currentNote.moveTo) <= 3);
		}
	}
}
