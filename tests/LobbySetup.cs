// Brings a test into the lobby as a returning player: the seed account's local cache as the title
// scene would have saved it, then the "UISystem" scene logs in again, enters and runs its event queue.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

public static class LobbySetup
{
	public const string UID = "100001";

	// the seed player as the server stand-in has saved it
	public static JsonData Account(Play p) { return p.State()["accounts"][UID]; }

	public static JsonData User(Play p) { return Account(p)["user"]; }

	public static bool IsOpen(string url)
	{
		UIFramePage page = UIFrameManager.GetPageFromURL(url);
		return page != null && page.gameObject.activeInHierarchy;
	}

	// the seed account's local cache as the title scene saves it
	public static void SaveCache(Play p)
	{
		LocalDataCacheObject cache = new LocalDataCacheObject { seqID = UID, deviceID = SystemInfo.deviceUniqueIdentifier, publicID = "" };
		File.WriteAllText(Path.Combine(p.Dir, "userDataCache"), JsonMapper.ToJson(cache));
	}

	// another player signs up through the game's own server calls, in a session of its own
	// and may ask the seed player to be friends
	public static string OtherPlayer(string name, string invite = null)
	{
		ServerUtil.Session mine = ServerUtil.session;
		ServerUtil.session = new ServerUtil.Session();
		string uid = (string)JsonMapper.ToObject(Play.Rest("GetFreeAcountID", "UID", "none", "deviceID", name, "platform", "test"))["newID"];
		Play.Rest("Login", "UID", uid, "password", name);
		Play.Rest("CreateAvatar", "UID", uid, "name", name, "gender", 0);
		if (invite != null)
			Play.Rest("Invite", "UID", uid, "owner", uid, "target", UID, "message", invite);
		ServerUtil.session = mine;
		return uid;
	}

	// Logs in again and waits for the home page; with closeEvents the daily reward page and the
	// notice are closed as the player would, and the queue is committed.
	public static void EnterLobby(Play p, bool closeEvents = true)
	{
		SaveCache(p);
		// a fresh start: no quest page left to return to from an earlier test's stage
		BaseLobbyMode.backQuestURL = string.Empty;
		p.Do("load UISystem");
		Assert.True(p.Until(() => ClientData.instance.UserData != null && ClientData.instance.AvatarData != null && IsOpen("/homepage/"), 60),
			"the lobby did not enter:\n" + string.Join("\n", p.Errors));
		if (!closeEvents)
			return;
		Assert.True(p.Until(() => {
			if (IsOpen("/dailyrewardpage/"))
				p.Do("press DailyRewardClose");
			if (IsOpen("/lobbynoticemsg/"))
				p.Do("press OKButton");
			return ClientData.instance.UserData.eventQueue.Count == 0 && !IsOpen("/connecting/") && !IsOpen("/dailyrewardpage/");
		}, 60), "the lobby's events did not end:\n" + string.Join("\n", p.Errors));
		p.Wait(2);
		if (IsOpen("/lobbynoticemsg/"))
			p.Do("press OKButton");
	}

	// the legacy lobby "Base", once the player is in: the daily reward's box hides the icons until it is closed
	public static void EnterBase(Play p)
	{
		SaveCache(p);
		p.Do("load Base");
		Assert.True(p.Until(() => Play.Shows(Caption.Get("DailyRewardTitle")), 30), string.Join("\n", p.Errors));
		p.Do("press OKButton");
		p.Wait(1);
	}
}
