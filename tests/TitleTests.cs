/*
 * Drives the title flow end to end through Play. Each test starts a fresh Play and, where a
 * returning device or a saved battle is needed, first writes the local files into p.Dir. It then
 * reaches the title and checks the server state from p.State(), the local userDataCache and the
 * live scene objects. Device has to run before ReachTitle(p, false), because ReachTitle asserts
 * that the prologue question appears only for a device with no local data. ToGenderChoice builds
 * on ReachTitle for a new device, and EntersLobby ends the login flows.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

public class TitleTests
{
	[Fact]
	public void ReturningPlayerLogsInWithANewSessionWhenTheServerForgotTheOld()
	{
		using (Play p = new Play())
		{
			Device(p, "100001");
			ReachTitle(p, false);
			// This is an ID the server does not hold, so login has to obtain a fresh session
			// rather than reuse it; the final assertion checks that it was replaced.
			ServerUtil.session.ID = "forgotten";
			p.Do("call TitleMode.OnClickLogin");
			EntersLobby(p);
			// The returning account must record this machine's identifier as its device.
			Assert.Equal(SystemInfo.deviceUniqueIdentifier, (string)p.State()["accounts"]["100001"]["deviceID"]);
			Assert.NotEqual("forgotten", ServerUtil.session.ID);
		}
	}

	[Fact]
	public void NewPlayerGetsAnAccountAcceptsTheTreatyAndChoosesAGender()
	{
		using (Play p = new Play())
		{
			ToGenderChoice(p);
			// The transfer test relies on account 100001 already existing on the server, so the
			// next new account is expected as 100002, both in the local cache and among the
			// server's accounts.
			Assert.Equal("100002", JsonMapper.ToObject(File.ReadAllText(Path.Combine(p.Dir, "userDataCache")))["seqID"].ToString());
			Assert.True(p.State()["accounts"].ContainsKey("100002"));
			p.NoErrors();
		}
	}

	[Fact]
	public void NewPlayerCreatesAnAvatarAndEntersTheLobbyWithItsCutsceneAndFirstDailyReward()
	{
		using (Play p = new Play())
		{
			TitleMode t = ToGenderChoice(p);
			p.Do("call TitleMode.CreateMaleAvatar");
			Assert.True(p.Until(() => t.CharGenUI.activeSelf, 10));
			p.Do("call TitleMode.ChangeHairStyle");
			p.Do("call TitleMode.ChangeSkinColor");
			p.Do("call TitleMode.GenerateAvatarName");
			// The generated name is read before the avatar is created, and it is later matched
			// against the server record and the lobby's greeting.
			string name = t.nameInput.value;
			p.Do("call TitleMode.CreateAvatar");
			EntersLobby(p);
			JsonData account = p.State()["accounts"]["100002"];
			Assert.Equal(name, (string)account["avatar"]["name"]);
			// Choosing CreateMaleAvatar is expected to store gender 1.
			Assert.Equal(1, (int)account["avatar"]["gender"]);
			Assert.Equal(1000, (int)account["user"]["units"][0]["id"]);
			// Gold is checked only after the three daily reward cards appear, since the reward is
			// expected to be credited by then.
			Assert.True(p.Until(() => Program.Active<RewardCard>().Count() == 3, 30), string.Join("\n", p.Errors));
			Assert.Equal(5500, (int)p.State()["accounts"]["100002"]["user"]["gold"]);
			p.Do("press DailyRewardClose");
			// The lobby's event text must open with the avatar's name, which shows the cutscene
			// ran after the reward window closed.
			Assert.True(p.Until(() => p.Find<EventMode>() != null && p.Find<EventMode>().Text.text == name + "，歡迎來到大廳。", 30), string.Join("\n", p.Errors));
			p.NoErrors();
		}
	}

	[Fact]
	public void AnInterruptedBattleResumesInTheStage()
	{
		using (Play p = new Play())
		{
			Device(p, "100001");
			ReachTitle(p, false);
			JsonData stage = JsonMapper.ToObject(Play.Rest("CreateStage", "region", 1, "questID", 1, "difficulty", 0, "userUnits", new Dictionary<string, int[]>()));
			// The save file holds the stage id on its first line and the saved battle after it; a
			// stage id of 42 gives "42\n{}", and login must then resume that stage with saveString
			// "{}".
			File.WriteAllText(Path.Combine(p.Dir, "RC_TacticsSave"), stage["id"] + "\n{}");
			p.Do("call TitleMode.OnClickLogin");
			Assert.True(p.Until(() => p.Find<StageMode>() != null, 20));
			Assert.True(p.Find<StageMode>().shouldContinue);
			Assert.Equal("{}", ClientData.instance.saveString);
			p.NoErrors();
		}
	}

	[Fact]
	public void AnotherDeviceTakesOverTheAccountWithItsTransferCode()
	{
		using (Play p = new Play())
		{
			// The device is new, with no cache, so the prologue question is asked and declined.
			ReachTitle(p, true);
			// Play.Rest asks the server directly for the existing account's code, bypassing the
			// UI.
			string code = Play.Rest("GetTransferID", "UID", "100001");
			p.Do("call TitleMode.OnClickTransferAccount");
			p.Do("type TransferInput " + code);
			p.Do("call TitleMode.OnClickSetTransferAccount");
			Assert.True(p.Until(() => Play.Shows(Caption.Get("TransferAccountDone")), 10));
			// The takeover rewrites the local cache to the transferred account's seqID.
			Assert.Equal("100001", JsonMapper.ToObject(File.ReadAllText(Path.Combine(p.Dir, "userDataCache")))["seqID"].ToString());
			p.NoErrors();
		}
	}

	[Fact]
	public void DownloadAllThenClearCacheEmptiesTheBattleSaveAndReloadsTheTitle()
	{
		using (Play p = new Play())
		{
			// A saved battle is written before the title loads, so that clearing the cache has
			// content to empty.
			File.WriteAllText(Path.Combine(p.Dir, "RC_TacticsSave"), "7\n{}");
			TitleMode t = ReachTitle(p, true);
			p.Do("call TitleMode.OnClickTestDownloadAll");
			// The update window must first open and then close, which shows the download ran to
			// its end.
			Assert.True(p.Until(() => t.UpdateWindowObject.gameObject.activeSelf, 5));
			Assert.True(p.Until(() => !t.UpdateWindowObject.gameObject.activeSelf, 30));
			Assert.Contains("Unit/_builtin/AvatarUnit_Male", AssetManager.GetInstance().GetDebugLog());
			p.Do("call TitleMode.OnClickClearCache");
			// Clearing leaves the save file present but empty, and this is checked before the
			// confirmation box is dismissed.
			Assert.Equal("", File.ReadAllText(Path.Combine(p.Dir, "RC_TacticsSave")));
			p.Do("call MessageBox.OnOkCallback");
			// Confirming reloads the title, so a TitleMode other than the earlier instance must
			// appear.
			Assert.True(p.Until(() => p.Find<TitleMode>() != null && p.Find<TitleMode>() != t, 5));
			p.NoErrors();
		}
	}

	// a device that has logged in to the account before
	static void Device(Play p, string uid)
	{
		// Writing the seqID and publicID as the uid, and the deviceID as this machine's
		// identifier, makes ReachTitle treat the device as known, so no prologue question appears.
		File.WriteAllText(Path.Combine(p.Dir, "userDataCache"), "{\"seqID\":\"" + uid + "\",\"deviceID\":\"" + SystemInfo.deviceUniqueIdentifier + "\",\"publicID\":\"" + uid + "\"}");
	}

	// From the logo to the title; a device with no local data is asked about the prologue and answers no.
	// The game's log handler takes the engine's one log callback, so errors are caught again here, while
	// the start and title run.
	static TitleMode ReachTitle(Play p, bool newDevice)
	{
		p.Do("load 0");
		Assert.True(p.Until(() => ClientData.instance.clientInfo != null && p.Find<InitMode>().TouchObject.activeSelf, 30));
		p.Do("call InitMode.Go");
		Assert.Equal(newDevice, p.Find<MessageBox>() != null);
		if (newDevice)
			p.Do("call MessageBox.OnNoCallback");
		Assert.True(p.Until(() => p.Find<TitleMode>() != null, 10));
		p.Wait(1);
		return p.Find<TitleMode>();
	}

	static TitleMode ToGenderChoice(Play p)
	{
		TitleMode t = ReachTitle(p, true);
		p.Do("call TitleMode.OnClickLogin");
		Assert.True(p.Until(() => t.TreatyPanel.gameObject.activeSelf, 10));
		// The treaty panel must show this text before its checkbox is set; OK is pressed only
		// after the box is ticked.
		Assert.True(Play.Shows("本遊戲為測試版本"));
		p.Do("call UserTreatyPanel.SetCheckBox");
		p.Do("call UserTreatyPanel.OnOkCallback");
		Assert.True(p.Until(() => t.SelectGender.activeSelf, 10));
		return t;
	}

	static void EntersLobby(Play p)
	{
		Assert.True(p.Until(() => p.Find<BaseLobbyMode>() != null, 20));
		// Errors are checked as soon as the lobby exists, so a failure during login is caught even
		// when the caller continues.
		p.NoErrors();
	}
}
