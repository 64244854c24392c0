// Brings a test into the lobby as a returning player: the seed account's local cache as the title
// scene would have saved it, then the "UISystem" scene logs in again, enters and runs its event queue.
using System.IO;
using LitJson;
using UnityEngine;
using Xunit;

public static class LobbySetup
{
	public const string UID = "100001";

	public static bool IsOpen(string url)
	{
		UIFramePage page = UIFrameManager.GetPageFromURL(url);
		return page != null && page.gameObject.activeInHierarchy;
	}

	// Logs in again and waits for the home page; with closeEvents the daily reward page and the
	// notice are closed as the player would, and the queue is committed.
	public static void EnterLobby(Play p, bool closeEvents = true)
	{
		LocalDataCacheObject cache = new LocalDataCacheObject { seqID = UID, deviceID = SystemInfo.deviceUniqueIdentifier, publicID = "" };
		File.WriteAllText(Path.Combine(p.Dir, "userDataCache"), JsonMapper.ToJson(cache));
		Host.LoadScene("UISystem");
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
}
