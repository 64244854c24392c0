using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LitJson;
using UnityEngine;
using Xunit;

public class RaidTests
{
	// the other member: an account of its own on the game server, spoken to over HTTP and socket.io
	// the way the game's ServerUtil, SocketUtil and CustomAction speak
	sealed class Member : IDisposable
	{
		// the placeholders of src/ServerUtil.cs (cryptKey, cryptIV) and src/SocketUtil.cs (key)
		const string CryptKey = "YOUR_CRYPT_KEY_PLACEHOLDER_0000", CryptIV = "YOUR_CRYPT_IV_00", SocketKey = "YOUR_SOCKET_CRYPT_KEY";
		readonly HttpClient http = new HttpClient();
		readonly ClientWebSocket ws = new ClientWebSocket();
		readonly int port;
		string sid, key;
		int ack;
		public string UID;
		// the stage's command batches that the room brought this member
		readonly List<PlayerCmdBatch> batches = new List<PlayerCmdBatch>();

		public Member(int port, string name)
		{
			this.port = port;
			JsonData session = JsonMapper.ToObject(DeEncode.Decrypt(Send("CreateSession", DeEncode.EncryptString("{}", CryptKey, CryptIV)), CryptKey, CryptIV));
			sid = Encoding.UTF8.GetString(Convert.FromBase64String((string)session["sessionID"]));
			key = (string)session["sessionKey"];
			UID = (string)JsonMapper.ToObject(Call("GetFreeAcountID", new Dictionary<string, object> { { "deviceID", name } }))["newID"];
			Call("Login", new Dictionary<string, object> { { "password", name } });
			Call("CreateAvatar", new Dictionary<string, object> { { "name", name }, { "gender", 0 } });
		}

		string Send(string fn, string param)
		{
			Dictionary<string, string> env = new Dictionary<string, string> { { "param", param } };
			if (sid != null)
				env["sessionID"] = sid;
			HttpResponseMessage r = http.PostAsync("http://127.0.0.1:" + port + "/" + fn, new StringContent(JsonMapper.ToJson(env))).Result;
			return (string)JsonMapper.ToObject(r.Content.ReadAsStringAsync().Result)["result"];
		}

		public string Call(string fn, Dictionary<string, object> param)
		{
			if (UID != null)
				param["UID"] = UID;
			string res = DeEncode.DecryptFast(Send(fn, DeEncode.EncryptFast(JsonMapper.ToJson(param), key)), key);
			return Encoding.UTF8.GetString(Convert.FromBase64String((string)JsonMapper.ToObject(res)["output"]));
		}

		// socket.io: the room token from the room's wait list, then the server's ack
		public void Connect(JsonData room)
		{
			ws.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/socket.io/?EIO=4&transport=websocket"), CancellationToken.None).Wait(5000);
			Emit("SendRoomToken", new Dictionary<string, string> { { "roomToken", (string)room["wait"][UID]["roomPass"] }, { "roomUID", (string)room["roomUID"] } });
			string p;
			while (!(p = Receive()).StartsWith("43"))
				;
			Task.Run(Listen);
		}

		// what the room says, unwrapped as CustomAction does; a stage command batch is kept
		void Listen()
		{
			while (ws.State == WebSocketState.Open)
			{
				byte[] buf = new byte[65536];
				string f;
				try { f = Encoding.UTF8.GetString(buf, 0, ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None).Result.Count); }
				catch (AggregateException) { return; }
				if (!f.StartsWith("42[\"talk\""))
					continue;
				JsonData talk = JsonMapper.ToObject(DeEncode.DecryptFast((string)JsonMapper.ToObject(f.Substring(2))[1]["res"], SocketKey));
				JsonData inner = JsonMapper.ToObject(Encoding.UTF8.GetString(Convert.FromBase64String((string)talk["msg"])));
				if ((string)inner["__DefinedType"] == "_cmd" && ((string)inner["msg"]).StartsWith("_CMd_"))
					lock (batches)
						batches.Add(JsonMapper.ToObject<PlayerCmdBatch>(((string)inner["msg"]).Substring(5)));
			}
		}

		public bool Got(Func<PlayerCmdBatch, bool> batch)
		{
			lock (batches)
				return batches.Any(batch);
		}

		// RaidWaitingPage's socket actions, wrapped by CustomAction into "talk"
		public void Custom(string type, Dictionary<string, string> param)
		{
			Dictionary<string, string> inner = new Dictionary<string, string>(param);
			inner["__DefinedType"] = type;
			param["msg"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonMapper.ToJson(inner)));
			Emit("talk", param);
		}

		// the unit this member takes into the room, stored and then announced as RaidWaitingPage.SelectingUnit does
		public void SelectUnit(string roomUID, int unitID)
		{
			Call("UseRoomUnit", new Dictionary<string, object> { { "unitID", unitID }, { "roomUID", roomUID } });
			Custom("selectUnit", new Dictionary<string, string> { { "UID", UID }, { "unitID", unitID.ToString() } });
		}

		void Emit(string ev, Dictionary<string, string> param)
		{
			string res = JsonMapper.ToJson(new Dictionary<string, string> { { "res", DeEncode.EncryptFast(JsonMapper.ToJson(param), SocketKey) } });
			byte[] b = Encoding.UTF8.GetBytes("42" + (++ack) + "[\"" + ev + "\"," + res + "]");
			ws.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Text, true, CancellationToken.None).Wait(5000);
		}

		string Receive()
		{
			byte[] buf = new byte[65536];
			Task<WebSocketReceiveResult> t = ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
			Assert.True(t.Wait(5000), "no socket reply");
			return Encoding.UTF8.GetString(buf, 0, t.Result.Count);
		}

		public void Dispose()
		{
			ws.Abort();
			http.Dispose();
		}
	}

	// the lobby, then the raid tab
	static void OpenRaidTab(Play p)
	{
		LobbySetup.EnterLobby(p);
		UIFrameManager.GoURL("/raidpage/");
	}

	// the game's waiting room lists the member with its unit, and shows what the member says
	static void MeetsInTheWaitingRoom(Play p, Member m)
	{
		RaidWaitingPage page = p.Find<RaidWaitingPage>();
		Assert.True(p.Until(() => page.teammateList.Any(c => c.UID == m.UID), 10), string.Join("\n", p.Errors));
		Assert.True(Play.Shows("Ally"));
		m.Custom("talk", new Dictionary<string, string> { { "UID", m.UID }, { "msg", "hello" } });
		Assert.True(p.Until(() => Play.Shows("hello"), 10), string.Join("\n", p.Errors));
		p.NoErrors();
	}

	// the raid tab's first boss, its room created, and the waiting room open
	static string CreateRoom(Play p)
	{
		OpenRaidTab(p);
		RaidBossCard boss = null;
		Assert.True(p.Until(() => (boss = p.Find<RaidBossCard>()) != null && !LobbySetup.IsOpen("/connecting/"), 10), string.Join("\n", p.Errors));
		p.Do("call RaidCreatePage.ChooseBoss RaidBossCard");
		p.Do("call RaidCreatePage.CreateRoom");
		Assert.True(p.Until(() => LobbySetup.IsOpen("/raidwaitingpage/") && !LobbySetup.IsOpen("/connecting/"), 20), string.Join("\n", p.Errors));
		return ClientData.instance.raidCache.roomUID;
	}

	// a member joins the game's room as a player would: connect, wait to be seen, then pick a unit
	static void Join(Play p, Member m, string roomUID)
	{
		m.Connect(JsonMapper.ToObject(m.Call("JoinRoom", new Dictionary<string, object> { { "roomUID", roomUID } })));
		Assert.True(p.Until(() => ClientData.instance.raidCache.member.ContainsKey(m.UID), 10), "connectRoom not handled");
		p.Wait(1);
		m.SelectUnit(roomUID, 0);
		Assert.True(p.Until(() => p.Find<RaidWaitingPage>().teammateList.Any(c => c.UID == m.UID), 10), string.Join("\n", p.Errors));
		p.Wait(1);
	}

	[Fact]
	public void CreatedRoomMeetsTheMemberWhoJoins()
	{
		using (Play p = new Play())
		using (Member m = new Member(p.Port, "Ally"))
		{
			Join(p, m, CreateRoom(p));
			// the host's raid points carry the host bonus (per mille)
			Assert.Equal("120", p.Find<RaidWaitingPage>().QuestRankPointLabel.text);
			MeetsInTheWaitingRoom(p, m);
		}
	}

	// a player's move and stay in the co-op stage: tap the unit, tap the cell beside it, stay
	static void MoveAndStay(Play p, Unit u)
	{
		p.Do("press Cell_" + u.gridPos.X + "_" + u.gridPos.Y);
		p.Wait(0.5f);
		p.Do("press Cell_" + (u.gridPos.X + 1) + "_" + u.gridPos.Y);
		p.Wait(2);
		p.Do("call ActionList.Stay");
	}

	[Fact]
	public void FullRoomStartsTheCoOpStageWhereAMembersMoveReachesTheHostsBoard()
	{
		using (Play p = new Play())
		using (Member a = new Member(p.Port, "A"), b = new Member(p.Port, "B"), c = new Member(p.Port, "C"))
		{
			string roomUID = CreateRoom(p);
			foreach (Member m in new[] { a, b, c })
				Join(p, m, roomUID);
			RaidWaitingPage page = p.Find<RaidWaitingPage>();
			p.Do("call RaidWaitingPage.openCharPage");
			UnitsCard mine = null;
			Assert.True(p.Until(() => (mine = Program.Active<UnitsCard>().FirstOrDefault(u => u.parent == page)) != null, 10), string.Join("\n", p.Errors));
			p.Wait(0.5f);
			mine.onClick();
			Assert.True(p.Until(() => page.teammateList.Count == 4 && ClientData.instance.raidCache.member.Count == 4, 10), string.Join("\n", p.Errors));
			p.Do("call RaidWaitingPage.EnterIntoStage");
			Assert.True(p.Until(() => p.Find<StageMode>() != null, 30), string.Join("\n", p.Errors));
			Assert.True(QuestPassData.IsCoOp);
			Assert.Equal(4, QuestPassData.multiData.playerData.Count);
			// the host pays the AP its waiting page showed, and the started room is no longer listed
			Assert.Equal(10, (int)float.Parse((string)LobbySetup.User(p)["AP"]));
			Assert.Equal("[]", Play.Rest("ListRooms", "areaID", 101, "questID", 1, "difficulty", 0));
			if (p.Until(() => p.Find<EventMode>() != null, 5))
				p.Do("call EventMode.Skip");
			Assert.True(p.Until(Play.Started, 30), string.Join("\n", p.Errors));
			// the host holds the token first; its move and stay hand it to the next player
			SceneController sc = SceneController.GetInstance();
			MultiplayController mp = MultiplayController.GetInstance();
			Unit own = sc.Units.Find(u => u.IsOwnUnitInCoOp());
			MoveAndStay(p, own);
			Assert.True(p.Until(() => mp.tokenHolderUID != LobbySetup.UID, 10), string.Join("\n", p.Errors));
			// its batch brings the others its move, then its stay
			Assert.True(p.Until(() => a.Got(h => h.from == LobbySetup.UID && h.cmds.Select(c => c.type).SequenceEqual(new[] { StageCommand.CommandType.Move,
				StageCommand.CommandType.Activated }) && h.cmds[0].subUnitIdx == own.initIdx && h.cmds[0].objCellX == own.gridPos.X), 10));
			// that member moves its unit one cell and stays: its batch moves the unit on the host's board
			Member next = new[] { a, b, c }.First(m => m.UID == mp.tokenHolderUID);
			Unit theirs = sc.Units.Find(u => u.ownerUID == next.UID);
			Point to = new Point(theirs.gridPos.X + 1, theirs.gridPos.Y);
			PlayerCmdBatch batch = new PlayerCmdBatch { from = next.UID, to = LobbySetup.UID, cmds = new List<StageCommand> {
				StageCommand.BakeMoveCommand(theirs.initIdx, ref to, 1), StageCommand.BakeActivatedCommand(theirs.initIdx, 1) } };
			next.Custom("_cmd", new Dictionary<string, string> { { "msg", "_CMd_" + JsonMapper.ToJson(batch) } });
			Assert.True(p.Until(() => theirs.gridPos == to && theirs.IsActived, 20), string.Join("\n", p.Errors));
			p.NoErrors();
		}
	}

	// the legacy lobby's raid panel: the room made there, the member who joins it, and the start that takes
	// each player's team leader into the co-op stage
	[Fact]
	public void LegacyRaidPanelStartsTheCoOpStage()
	{
		using (Play p = new Play())
		using (Member m = new Member(p.Port, "Ally"))
		{
			m.Call("CommitTeamData", new Dictionary<string, object> { { "team", "{\"t0\":[2001,0]}" }, { "teamCurrent", 0 } });
			LobbySetup.EnterBase(p);
			p.Do("press LobbySwitchGuildButton");
			p.Wait(2);
			p.Do("press icon_raid");
			p.Wait(2);
			p.Do("call RaidPanel.createNewRaid");
			Assert.True(p.Until(() => Play.Shows("Waiting") && !LobbyMode.instance.LoadingPanel.gameObject.activeSelf, 10), string.Join("\n", p.Errors));
			string roomUID = ClientData.instance.raidCache.roomUID;
			m.Connect(JsonMapper.ToObject(m.Call("JoinRoom", new Dictionary<string, object> { { "roomUID", roomUID } })));
			Assert.True(p.Until(() => Program.Active<RaidMemberObject>().Any(c => c.UID == m.UID), 10), string.Join("\n", p.Errors));
			p.Do("call RaidPanel.StartRaid");
			Assert.True(p.Until(() => p.Find<StageMode>() != null && Play.Shows("Ally"), 30), string.Join("\n", p.Errors));
			Assert.Equal(new[] { LobbySetup.UID + ":0", m.UID + ":2001" }, QuestPassData.multiData.units.Where(u => !u.IsAI()).Select(u => u.ownerUID + ":" + u.ID));
			Assert.True((bool)JsonMapper.ToObject(Play.Rest("GetRoom", "roomUID", roomUID))["start"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void SearchedRoomJoinsTheMemberWhoCreatedIt()
	{
		using (Play p = new Play())
		using (Member m = new Member(p.Port, "Ally"))
		{
			JsonData room = JsonMapper.ToObject(m.Call("CreateRoom", new Dictionary<string, object> { { "areaID", 101 }, { "questID", 1 }, { "difficulty", 0 } }));
			m.Connect(room);
			m.SelectUnit((string)room["roomUID"], 0);
			OpenRaidTab(p);
			p.Wait(1);
			UIFrameManager.GetPageFromURL("/raidpage/").GetComponent<TabPage>().openTabB();
			RaidCard card = null;
			Assert.True(p.Until(() => (card = p.Find<RaidCard>()) != null && !LobbySetup.IsOpen("/connecting/"), 10), string.Join("\n", p.Errors));
			p.Find<RaidSearchPage>().EnterWaitingRoom(card);
			Assert.True(p.Until(() => LobbySetup.IsOpen("/raidwaitingpage/"), 20), string.Join("\n", p.Errors));
			Assert.Equal(m.UID, ClientData.instance.raidCache.hostID);
			MeetsInTheWaitingRoom(p, m);
		}
	}

	[Fact]
	public void InfoTabShowsTheRaidRank()
	{
		using (Play p = new Play())
		{
			OpenRaidTab(p);
			p.Wait(1);
			UIFrameManager.GetPageFromURL("/raidpage/").GetComponent<TabPage>().openTabC();
			RaidInfoPage info = p.Find<RaidInfoPage>();
			Assert.True(p.Until(() => info.RankScoreLabel.text == "0\n#99999", 10), info.RankScoreLabel.text + string.Join("\n", p.Errors));
			p.NoErrors();
		}
	}

	[Fact]
	public void BoughtBuffIsPaidInGemsAndCountedInTheRoom()
	{
		using (Play p = new Play())
		{
			CreateRoom(p);
			RaidWaitingPage page = p.Find<RaidWaitingPage>();
			int gem = (int)LobbySetup.User(p)["gem"];
			p.Do("call RaidWaitingPage.openPurchasePage");
			RaidBuffCard card = page.PurchaseBuff[0];
			Assert.True(p.Until(() => card.PurchaseCountLabel.text == "0" && !LobbySetup.IsOpen("/connecting/"), 10), string.Join("\n", p.Errors));
			card.AmountUp();
			card.PurchaseBuff();
			p.Do("call MessagePage.OnYesCallback");
			Assert.True(p.Until(() => page.TotalBuff[0].BuffNumLabel.text == "1", 10), string.Join("\n", p.Errors));
			JsonData user = LobbySetup.User(p);
			Assert.Equal(gem - 10, (int)user["gem"]);
			p.NoErrors();
		}
	}

	[Fact]
	public void KickedMemberIsAnnounced()
	{
		using (Play p = new Play())
		using (Member m = new Member(p.Port, "Ally"))
		{
			Join(p, m, CreateRoom(p));
			p.Do("call RaidWaitingPage.SelectTarget RaidAllyCard[UID=" + m.UID + "]");
			p.Do("call RaidWaitingPage.KickOutTeammate");
			Assert.True(p.Until(() => Play.Shows("Ally已被請出房間。"), 10), string.Join("\n", p.Errors));
			// the kicked member's game leaves the room, and its card leaves the host's
			m.Dispose();
			Assert.True(p.Until(() => !p.Find<RaidWaitingPage>().teammateList.Any(c => c.UID == m.UID), 10), string.Join("\n", p.Errors));
			p.NoErrors();
		}
	}
}
