/*
 * Drives the lobby end to end: each test opens a Play, usually enters through
 * LobbySetup.EnterLobby, then acts with command strings given to p.Do (call, press, type, wait) or
 * with direct calls such as UIFrameManager.GoURL, and waits on conditions with p.Until. Checks
 * look at two sides: what the screen shows (Play.Shows, Program.Active, pages fetched with Page)
 * and the account the server saved, read through LobbySetup.Account and User. Files written into
 * p.Dir before entering, such as SystemSetting, set the state the lobby starts from. Each test
 * ends with p.NoErrors inside its using block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Linq;
using LitJson;
using UnityEngine;
using Xunit;

public class LobbyTests
{
	/// <summary>
	/// GetPageFromURL can give null (LobbySetup.IsOpen checks for that), and here the GetComponent
	/// call would then throw, so only URLs of pages that exist are passed; the URL may name a
	/// sub-page other than the one GoURL opened, as the library test does.
	/// </summary>
	static T Page<T>(string url) where T : UIFramePage
	{
		return UIFrameManager.GetPageFromURL(url).GetComponent<T>();
	}

	[Fact]
	public void EnteringTheLobbyShowsThePlayerAndPlacesTheTeam()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			// 5500 is the gold after the first daily reward, the same amount the daily reward test
			// reads from the saved account.
			Assert.True(Play.Shows("旅人") && Play.Shows("5500"));
			// at full AP the timer hides with its object
			Assert.False(Play.Shows("0:-"));
			// Four active FakeUnit objects must be placed, as many as the spots the legacy lobby
			// fills in its own test.
			Assert.Equal(4, Program.Active<FakeUnit>().Count());
			p.NoErrors();
		}
	}

	[Fact]
	public void TheFirstLoginOfADayGivesItsRewardThatTheDailyRewardPageLists()
	{
		using (Play p = new Play())
		{
			// With closeEvents false the daily reward page stays open, so its cards can be
			// counted; with true, EnterLobby would close it first.
			LobbySetup.EnterLobby(p, false);
			// The cards are filled in after the page opens, so the count is polled rather than
			// read once.
			Assert.True(p.Until(() => Program.Active<RewardCard>().Count() == 3, 30), string.Join("\n", p.Errors));
			Assert.True(Play.Shows("第1天") && Play.Shows("x500"));
			Assert.Equal(5500, (int)LobbySetup.User(p)["gold"]);
			// a second login the same day counts nothing
			Play.Rest("Login", "UID", LobbySetup.UID, "password", SystemInfo.deviceUniqueIdentifier);
			Assert.Equal(1, (int)LobbySetup.User(p)["loginRewardCounter"]);
			Assert.Equal(5500, (int)LobbySetup.User(p)["gold"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheLobbyEventsAreCommittedToTheServer()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			// Once EnterLobby has committed the queue, no dailyRewardCheck event is left in the
			// saved account.
			Assert.DoesNotContain(LobbySetup.Account(p)["user"]["eventQueue"].Cast<JsonData>(), e => (string)e["type"] == "dailyRewardCheck");
			Assert.True(BaseLobbyMode.instance.GiftChecker.gameObject.activeSelf);
			p.NoErrors();
		}
	}

	// a third of area 1's stage clears (stage 1 on its three difficulties, as the stage's result commits them)
	[Fact]
	public void AnAreasFirstThirdClearedShowsItsCompletionRewardInTheLobby()
	{
		using (Play p = new Play())
		{
			// Logging in directly gives the REST calls below a session before any scene loads;
			// each CreateStage and CommitBattleResult pair then clears area 1, stage 1 on one
			// difficulty without a battle.
			Play.Rest("Login", "UID", LobbySetup.UID, "password", SystemInfo.deviceUniqueIdentifier);
			for (int difficulty = 0; difficulty < 3; difficulty++)
			{
				Play.Rest("CreateStage", "UID", LobbySetup.UID, "region", 1, "questID", 1, "difficulty", difficulty, "userUnits", new System.Collections.Generic.Dictionary<string, int[]>());
				Play.Rest("CommitBattleResult", "UID", LobbySetup.UID, "result", "true", "areaID", 1, "areaProgress", 1, "difficulty", difficulty, "turnCount", 20, "numNonEnemyDeath", 1);
			}
			LobbySetup.EnterLobby(p, false);
			Assert.True(p.Until(() => LobbySetup.IsOpen("/dailyrewardpage/"), 30), string.Join("\n", p.Errors));
			p.Do("press DailyRewardClose");
			Assert.True(p.Until(() => Play.Shows("第1章完成度達到33%，獲得獎勵！"), 30), string.Join("\n", p.Errors));
			// The saved questComplete entry for area 1 is checked too, so the message alone can't
			// pass the test.
			Assert.Equal(10, (int)LobbySetup.User(p)["questComplete"]["1"][0]);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheServerNoticeShowsAfterTheDailyReward()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p, false);
			Assert.True(p.Until(() => LobbySetup.IsOpen("/dailyrewardpage/"), 30));
			// The notice waits behind the daily reward page and shows only after DailyRewardClose,
			// the order this test fixes.
			p.Do("press DailyRewardClose");
			Assert.True(p.Until(() => Play.Shows("歡迎來到測試伺服器。"), 30));
			p.NoErrors();
		}
	}

	/// <summary>
	/// True only while a story is open and its current text equals line exactly, so p.Until can
	/// poll it before the story starts.
	/// </summary>
	static bool Says(Play p, string line)
	{
		EventMode story = p.Find<EventMode>();
		return story != null && story.Text.text == line;
	}

	[Fact]
	public void OpeningTheBackpackFirstPlaysItsTutorialStory()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.GoURL("/backpackpage/");
			Assert.True(p.Until(() => Says(p, "持有的道具都收在背包裡。"), 30), string.Join("\n", p.Errors));
			p.Do("call EventMode.Next");
			Assert.True(p.Until(() => Says(p, "有不懂的地方隨時可以再來問我。"), 10));
			p.Do("call EventMode.Next");
			// The story has ended once no EventMode is found.
			Assert.True(p.Until(() => p.Find<EventMode>() == null, 30));
			p.NoErrors();
		}
	}

	[Fact]
	public void TheSettingsPageSavesTheVolumesAndTheMusicFollows()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.GoURL("/settingpage/");
			p.Wait(1);
			// Only the slider value is set here; ChangeBackgroundVolumn is then called on it, and
			// the 0.3 must come out as 30 in SystemSetting and as a music volume of 0.3, compared
			// to two decimal places.
			Page<SystemSettingPage>("/settingpage/").BGVolumn.value = 0.3f;
			p.Do("call SystemSettingPage.ChangeBackgroundVolumn");
			// the voice test speaks with unit 2015's voice
			p.Do("call SystemSettingPage.ForTestCVVolumn");
			Assert.Equal("stage_0", p.Find<CVManager>().GetComponent<AudioSource>().clip.name);
			p.Do("call SystemSettingPage.Close");
			// The SystemSetting file is read only after the page has closed and the home page
			// shows again.
			Assert.True(p.Until(() => LobbySetup.IsOpen("/homepage/") && !LobbySetup.IsOpen("/settingpage/"), 10));
			Assert.Equal(30, (int)JsonMapper.ToObject(File.ReadAllText(Path.Combine(p.Dir, "SystemSetting")))["Volumn_Background"]);
			Assert.Equal(0.3f, MusicManager.getMusicPlayer().GetComponent<AudioSource>().volume, 2);
			p.NoErrors();
		}
	}

	[Fact]
	public void ChangingTheAvatarNameSavesItOnTheServer()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.GoURL("/settingpage/");
			p.Wait(1);
			// ChangeAvatarName opens an input box; the typed name is sent with YesButton and must
			// reach the saved avatar before the screen is checked.
			p.Do("call SystemSettingPage.ChangeAvatarName");
			p.Do("type InputBoxTen 新名字");
			p.Do("press YesButton");
			Assert.True(p.Until(() => (string)LobbySetup.Account(p)["avatar"]["name"] == "新名字", 10));
			Assert.True(p.Until(() => Play.Shows("新名字"), 5));
			p.NoErrors();
		}
	}

	[Fact]
	public void TheLobbyMusicPlaysAtTheSavedVolume()
	{
		using (Play p = new Play())
		{
			// Written before entering, the file fixes the starting volumes: Volumn_Background 40
			// must give a music volume of 0.4.
			File.WriteAllText(Path.Combine(p.Dir, "SystemSetting"), "{\"Volumn_Background\":40,\"Volumn_System\":75,\"Volumn_CV\":50}");
			LobbySetup.EnterLobby(p);
			AudioSource music = MusicManager.getMusicPlayer().GetComponent<AudioSource>();
			Assert.True(music.isPlaying);
			Assert.Equal(0.4f, music.volume, 2);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheUnitLibraryShowsTheRecruitableUnits()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			// a male player's library holds the male main unit and not the female one
			ClientData.instance.AvatarData.gender = 1;
			UIFrameManager.GoURL("/librarypage/");
			UnitLibraryPage units = Page<UnitLibraryPage>("/unitlibrarypage/");
			// More than four active children in the grid show the cards have been laid out before
			// they are inspected.
			Assert.True(p.Until(() => units.gameObject.activeSelf && units.TheGrid.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf) > 4, 30), string.Join("\n", p.Errors));
			// an owned unit's card is known and opens its detail page in the library's view
			Assert.False(units.TheGrid.GetComponentsInChildren<UnitsCard>().First(c => c.unitID == 2004).IsNoShow);
			Assert.Equal(new[] { 1000 }, units.TheGrid.GetComponentsInChildren<UnitsCard>().Select(c => c.unitID).Where(UnitDataObject.IsMyMainUnit));
			p.Do("call UnitsCard[unitID=2004].onClick");
			// The click opens the detail page under /forlibrary/, and that page's unitID must be
			// the clicked 2004.
			Assert.True(p.Until(() => LobbySetup.IsOpen("/forlibrary/"), 5), string.Join("\n", p.Errors));
			Assert.Equal(2004, Page<UnitDetailPage>("/unitdetailpage/").unitID);
			p.NoErrors();
		}
	}

	[Fact]
	public void AnAPPotionIsRefusedAtFullAPAndRaisesItBelow()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			// The potion is reached from the AP bar's action, which must bring up the backpack
			// item page with item 1's card.
			p.Do("call TopStatePage.APPotionAction");
			BackpackPage items = Page<BackpackPage>("/backpackitempage/");
			Assert.True(p.Until(() => items.gameObject.activeSelf && Program.Active<ItemCard>().Any(c => c.itemID == 1), 10), string.Join("\n", p.Errors));
			p.Do("call BackpackPage.SelectCard ItemCard[itemID=1]");
			p.Do("call BackpackContent.UseItem ItemCard[itemID=1]");
			Assert.True(p.Until(() => LobbySetup.IsOpen("/nummessage/"), 5));
			p.Do("press YesButton");
			Assert.True(p.Until(() => Play.Shows("AP已滿，無法使用。"), 10), string.Join("\n", p.Errors));
			// items[0] is read as the potion's entry: a refused use leaves it at 3 and AP at 20.
			Assert.Equal(3, (int)LobbySetup.Account(p)["user"]["items"][0]["num"]);
			// AP is saved as a string, so it is compared as text here and parsed with float.Parse
			// below.
			Assert.Equal("20", (string)LobbySetup.Account(p)["user"]["AP"]);
			// a stage spends AP; then the potion is taken and fills it
			p.Do("press OKButton");
			// A stage created straight on the server lowers AP without a battle; spent keeps that
			// lower value, so the later check needs only AP to rise above it, not an exact amount.
			Play.Rest("CreateStage", "UID", LobbySetup.UID, "region", 1, "questID", 1, "difficulty", 0, "userUnits", new Dictionary<string, int[]>());
			float spent = float.Parse((string)LobbySetup.Account(p)["user"]["AP"]);
			p.Do("call BackpackContent.UseItem ItemCard[itemID=1]");
			Assert.True(p.Until(() => LobbySetup.IsOpen("/nummessage/"), 5));
			p.Do("press YesButton");
			// The count falling from 3 to 2 marks the use as done before AP is compared.
			Assert.True(p.Until(() => (int)LobbySetup.Account(p)["user"]["items"][0]["num"] == 2, 10), string.Join("\n", p.Errors));
			Assert.True(float.Parse((string)LobbySetup.Account(p)["user"]["AP"]) > spent);
			p.NoErrors();
		}
	}

	// the legacy 3D lobby: its own entry, the team on the lobby's spots, the daily reward box, the events committed
	[Fact]
	public void TheLegacyLobbyEntersShowsThePlayerAndRunsItsEvents()
	{
		using (Play p = new Play())
		{
			// Only the cache is written here, not EnterLobby, so the legacy lobby's daily reward
			// box is still up when the checks run.
			LobbySetup.SaveCache(p);
			p.Do("load Base");
			Assert.True(p.Until(() => Play.Shows("登入獎勵"), 30), string.Join("\n", p.Errors));
			// The legacy lobby writes the gold with a thousands separator, 5,500, where the home
			// page shows 5500.
			Assert.True(Play.Shows("旅人") && Play.Shows("5,500"));
			Assert.Equal(4, Program.Active<BasePositionMark>().Count(m => m.UnitObj != null));
			p.Do("press OKButton");
			// Pressing OK commits the daily reward event; dailyRewardCheck leaving the saved queue
			// shows it reached the server.
			Assert.True(p.Until(() => !LobbySetup.Account(p)["user"]["eventQueue"].Cast<JsonData>().Any(e => (string)e["type"] == "dailyRewardCheck"), 10), string.Join("\n", p.Errors));
			p.NoErrors();
		}
	}

	[Fact]
	public void TheHomePageShowsTheActivitiesAndOpensOnesDetails()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			Assert.True(Play.Shows("新手活動") && Play.Shows("歡迎來到測試伺服器！"));
			p.Do("call ActivityCard.OpenWebViewForMore");
			WebViewObject web = p.Find<WebViewObject>();
			// The address is built from the port the test server runs on; WebViewObject only
			// records the URL and visibility it is given, so both are checked as set.
			Assert.Equal("http://127.0.0.1:" + p.Port + "/board/activity_1", web.url);
			Assert.True(web.visibility);
			p.NoErrors();
		}
	}

	static SystemSettingPage OpenSettings(Play p)
	{
		// Both push flags start true so that SwitchPush has something to turn off; the file is
		// written before EnterLobby so the lobby starts from it.
		File.WriteAllText(Path.Combine(p.Dir, "SystemSetting"), "{\"Volumn_Background\":100,\"Volumn_System\":75,\"Volumn_CV\":50,\"isEnablePush\":true,\"isEnableLocalPush\":true}");
		LobbySetup.EnterLobby(p);
		UIFrameManager.GoURL("/settingpage/");
		p.Wait(1);
		return Page<SystemSettingPage>("/settingpage/");
	}

	[Fact]
	public void SwitchingThePushOffSavesItAndStopsTheAlarms()
	{
		using (Play p = new Play())
		{
			SystemSettingPage setting = OpenSettings(p);
			p.Do("call SystemSettingPage.SwitchPush");
			// The label must change to 關 and the connecting page close before the saved file is
			// read; both push flags and Alarm.enable must then be false.
			Assert.True(p.Until(() => setting.SwitchPushLabel.text == "關" && !LobbySetup.IsOpen("/connecting/"), 10), string.Join("\n", p.Errors));
			JsonData saved = JsonMapper.ToObject(File.ReadAllText(Path.Combine(p.Dir, "SystemSetting")));
			Assert.False((bool)saved["isEnablePush"]);
			Assert.False((bool)saved["isEnableLocalPush"]);
			Assert.False(Alarm.enable);
			p.Do("call SystemSettingPage.SwitchPush");
			// A second SwitchPush turns push back on: label 開 and Alarm.enable true.
			Assert.True(p.Until(() => setting.SwitchPushLabel.text == "開" && Alarm.enable, 10));
			p.NoErrors();
		}
	}

	/// <summary>
	/// Needs the settings page open: it opens the gift code box, types code into InputBoxTen and
	/// confirms with YesButton.
	/// </summary>
	static void EnterCode(Play p, string code)
	{
		p.Do("call SystemSettingPage.EnterSpecialGift");
		p.Do("type InputBoxTen " + code);
		p.Do("press YesButton");
	}

	/// <summary>
	/// True when the saved account's event queue holds any event of that type.
	/// </summary>
	static bool Queued(Play p, string type)
	{
		return LobbySetup.User(p)["eventQueue"].Cast<JsonData>().Any(e => (string)e["type"] == type);
	}

	// the code's gifts arrive once, and the gift hint lights on the next entry
	[Fact]
	public void AGiftCodeGivesItsGiftsOnceAndLightsTheGiftHint()
	{
		using (Play p = new Play())
		{
			LobbySetup.EnterLobby(p);
			UIFrameManager.GoURL("/giftpage/");
			// The gift page is visited first, and the newGift event must be gone from the queue
			// before the code is entered.
			Assert.True(p.Until(() => p.Find<GiftsCard>() != null && !Queued(p, "newGift"), 20), string.Join("\n", p.Errors));
			UIFrameManager.GoURL("/settingpage/");
			p.Wait(1);
			EnterCode(p, "WELCOME");
			Assert.True(p.Until(() => Play.Shows("成功"), 10), string.Join("\n", p.Errors));
			// WELCOME gives four gifts; a second entry of the same code shows the invalid-code
			// message and the count stays at four.
			Assert.Equal(4, LobbySetup.Account(p)["gifts"].Count);
			p.Do("press OKButton");
			EnterCode(p, "WELCOME");
			Assert.True(p.Until(() => Play.Shows("邀請碼無效。"), 10), string.Join("\n", p.Errors));
			Assert.Equal(4, LobbySetup.Account(p)["gifts"].Count);
			// A second EnterLobby in the same Play is the next entry, after which GiftChecker must
			// be active.
			LobbySetup.EnterLobby(p);
			Assert.True(BaseLobbyMode.instance.GiftChecker.gameObject.activeSelf);
			p.NoErrors();
		}
	}

	[Fact]
	public void TheTransferIDShownIsTheOneTheServerHolds()
	{
		using (Play p = new Play())
		{
			OpenSettings(p);
			p.Do("call SystemSettingPage.TransformAccount");
			// The server must hold a non-empty transferID before the dialog is checked, and the
			// dialog must show that same ID inside its [FF0303]…[-] markup.
			Assert.True(p.Until(() => Play.Shows("帳號移轉") && (string)LobbySetup.Account(p)["transferID"] != "", 10), string.Join("\n", p.Errors));
			Assert.True(Play.Shows("你的移轉碼：\n[FF0303]" + (string)LobbySetup.Account(p)["transferID"] + "[-]"));
			p.NoErrors();
		}
	}
}
