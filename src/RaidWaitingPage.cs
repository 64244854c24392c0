/*
 * Runs the raid waiting-room screen. On open it fills quest labels from the cached room and the
 * quest tables, then reloads the room from the server and rebuilds the teammate cards. While the
 * page is enabled it listens for socket events: chat, unit selection, members joining or leaving,
 * buff purchases, kicks and stage start. Each event leads into a coroutine that calls the REST
 * server or sends a socket message through socketAct. The host keeps everyone in step: when a unit
 * is selected or a member joins or leaves, the host broadcasts, and each client that receives it
 * reloads the room through UpdateRaid. Only the host can start the stage; the startStage event
 * makes each receiving client create the stage, build co-op StageSettingData and load the Stage
 * scene.
 */
using UnityEngine;
using LitJson;
using System;
using System.Collections;
using System.Collections.Generic;

public class RaidWaitingPage : UIFramePage
{
	public TabPage rootTab;
	
	public GameObject ChatBoxPage;
	public GameObject PurchasePage;
	public GameObject ChooseCharPage;
	
	/// <summary>
	/// Card currently highlighted by SelectTarget. The previous card is deselected before a new one
	/// is stored, so this path highlights one card at a time.
	/// </summary>
	public UnitsCard ActiveSelectKick;
	
	public UILabel QuestNameLabel;
	public UIGrid TBGrid;
	/// <summary>
	/// Filled by UpdateTotalBuff with one card per buff id 1 to 3, indexed from 0. It therefore
	/// needs at least three entries.
	/// </summary>
	public List<RaidBuffCard> TotalBuff;
	public UILabel QuestRankPointLabel;
	public UILabel RecommandLvLabel;
	public UILabel APCostLabel;
	public UIButton EnterBtn;
	public UIButton KickBtn;
	public UISprite EnableEnterSprite;

	
	public UIGrid TeammateGrid;
	public GameObject TeammatePrefab;
	/// <summary>
	/// Rebuilt by UpdatingRaid after ClearList destroys the old cards. KickOutTeammate scans it for
	/// the card whose head is selected.
	/// </summary>
	public List<RaidAllyCard> teammateList;
	
	public UIInput ChatInputBox;
	public UIScrollView ChatScroll;
	public UIGrid ChatGrid;
	public GameObject RaidChatCardPrefab;
	public GameObject RaidChatMyCard;
	
	
	public UIScrollView UnitScroll;
	public UIGrid UnitGrid;
	public GameObject UnitPrefab;
	
	
	/// <summary>
	/// Indexed by position in the order ClientData.GetRaidBuffObject() yields entries. It needs at
	/// least as many cards as there are buff objects.
	/// </summary>
	public List<RaidBuffCard> PurchaseBuff;
	
	/// <summary>
	/// Oldest card first. SomeoneTalk removes from the front so that only the five newest remain.
	/// </summary>
	public List<RaidChatCard> chatCards = new List<RaidChatCard>();
	
	/// <summary>
	/// Last text sent from this client. SendChatMsg refuses to send an identical message twice in a
	/// row.
	/// </summary>
	private string lastChatMsg = string.Empty;

	
#region Unity method
	
	void Start()
	{
	}
	
	void Update()
	{
		// Buff counts depend on each buff's endTime compared with the current clock, so they are
		// recomputed every frame instead of only on server updates.
		UpdateTotalBuff();
	}
	
	/// <summary>
	/// Created once and kept across enables. OnDisable switches its handlers off with Enable(false)
	/// rather than discarding the object.
	/// </summary>
	private CustomAction socketAct;
	void OnEnable()
	{
		if(socketAct == null)
			socketAct = new CustomAction();
		
		socketAct.Enable(true);
		
		// These three connection events are registered on SocketUtil directly, not on socketAct,
		// so OnDisable must remove them with the same method delegates.
		SocketUtil.AddAction("disconnect", OnDisconnect);
		SocketUtil.AddAction("connectRoom", OnSomeoneConnect);
		SocketUtil.AddAction("disconnectRoom",OnSomeoneDisconnect);
		
		
		socketAct.Add("talk",
			delegate(SocketUtil.SocketResponse res){
			Debug.Log("talk:"+res.result);
			
			// The talk payload is a JSON object of strings. Both "UID" and "msg" are read without
			// a key check.
			var d = JsonMapper.ToObject<Dictionary<string,string>>(res.result);
			SomeoneTalk(d["UID"],d["msg"]);
		});
		
		socketAct.Add("selectUnit",  SomeoneSelectUnit);
		
		socketAct.Add("startStage", OnStartStage);

		socketAct.Add("broadcastSelectUnits", OnBroadcastSelectUnits);
		
		socketAct.Add("sendBuyCard", OnSomeoneBuyCard);
		
		socketAct.Add("kickUser", OnKickUser);
	}

	void OnDisable()
	{
		socketAct.Enable(false);
		
		SocketUtil.RemoveAction("disconnect", OnDisconnect);
		SocketUtil.RemoveAction("connectRoom", OnSomeoneConnect);
		SocketUtil.RemoveAction("disconnectRoom",OnSomeoneDisconnect);
	}
	
	/// <summary>
	/// Looks up the current raid quest whose area and quest IDs match raidCache. If none matches,
	/// the quest labels keep their previous text. In either case it clears old chat, starts a room
	/// reload and shows the chat tab.
	/// </summary>
	public override void OnOpen (string[] param)
	{
		rootTab.showTab = false;
		
		base.OnOpen (param);
			
		var raidData = ClientData.instance.raidCache;
		var allQuest = QuestGroupObject.GetCurrentRaidQuest();
		int area = 0;
		QuestObject tgtquest = null;
		foreach(var kp in allQuest)
		{
			int ar = kp.Key.Key;
			int qid = kp.Key.Value;
			var quest = kp.Value;
			if(raidData.areaID == ar && raidData.questID == qid)
			{
				tgtquest = quest;
				area = ar;
				break;
			}
		}
		
		if(tgtquest != null)
		{
			// Shows the caption of the quest name, then on a second line the part of roomUID after
			// its first seven characters.
			QuestNameLabel.text = Caption.Get(tgtquest.name) + 
				"\n(#"
				+ ClientData.instance.raidCache.roomUID.Substring(7) 
				+ ")";
			
			// The first entry of levels is shown as the recommended level. StartingRaid also uses
			// it as the level of every enemy.
			RecommandLvLabel.text = tgtquest.levels[0].ToString();
			
			APCostLabel.text = string.Format(Caption.Get("APCost"),tgtquest.cost);
			
			RaidDataObject[] raidData2 = ClientData.instance.raidDataList[area];
			foreach(RaidDataObject rd in raidData2)
			{
				if(rd.id == tgtquest.id)
				{
					// Only the host's score is scaled by hostBonus in thousandths, using integer
					// math. For example, basePoint 500 and hostBonus 1200 give 500*1200/1000 =
					// 600, and 333 with 1500 gives 499 because the result is truncated. The loop
					// does not break, so the last matching record sets the label.
					int score = rd.basePoint;
					if(raidData.hostID == ClientData.instance.UserData.UID)
						score = (score * rd.hostBonus / 1000);
					
					QuestRankPointLabel.text = score.ToString();
				}
			}
		}
		
		// Clearing chat first keeps cards from an earlier room off the new one.
		ClearChat();
		UpdateRaid();
		openChatBox();
	}
	
	/// <summary>
	/// Leaving the page also closes the socket connection. OnKickUser calls this when the local
	/// user is the one kicked.
	/// </summary>
	public override void OnClose ()
	{
		Debug.Log("Onclose Raid");
		
		rootTab.showTab = true;
		
		base.OnClose();
		Clear();
		
		SocketUtil.Close();
	}
	
#endregion
	
	/// <summary>
	/// The three sub-pages are mutually exclusive. Each open method hides the other two before
	/// showing its own.
	/// </summary>
	public void openChatBox()
	{
		ButtonSFX.ins.Open();
		
		PurchasePage.SetActive(false);
		ChooseCharPage.SetActive(false);
		ChatBoxPage.SetActive(true);
	}
	
	/// <summary>
	/// Shows the purchase tab, then loads buff data from the server and fills PurchaseBuff in
	/// OpeningPurchasePage.
	/// </summary>
	public void openPurchasePage()
	{
		ButtonSFX.ins.Open();
		
		ChatBoxPage.SetActive(false);
		ChooseCharPage.SetActive(false);
		PurchasePage.SetActive(true);
		StopCoroutine("OpeningPurchasePage");
		StartCoroutine(OpeningPurchasePage());
	}
	
	public void openCharPage()
	{
		PurchasePage.SetActive(false);
		ChatBoxPage.SetActive(false);
		ChooseCharPage.SetActive(true);
		
		// The SelectListPage is opened again each time the character tab is shown. Its selection
		// later comes back through SelectUnit.
		SelectListPage charPageScr = ChooseCharPage.GetComponent<SelectListPage>();
		charPageScr.Open();
	}

	public void SendChatMsg()
	{
		ButtonSFX.ins.Ok();
		
		string str = ChatInputBox.value;
		// The input is cleared before validation, so rejected text is not kept in the box.
		ChatInputBox.value = string.Empty;
		
		if(string.IsNullOrEmpty(str))
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"),Caption.Get("SnsErr_WordCountMin"));
		else if(str == lastChatMsg)
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"),Caption.Get("SnsErr_SameContent"));
		else
		{
			// lastChatMsg is updated before the socket call finishes, so a repeat of this text is
			// refused even if sending it fails.
			lastChatMsg = str;
			StopCoroutine("Talking");
			StartCoroutine(Talking(ClientData.instance.UserData.UID,str));
		}
	}
	
	public void EnterIntoStage()
	{
		ButtonSFX.ins.Open();
		StopCoroutine("EnteringIntoStage");
		StartCoroutine(EnteringIntoStage());
	}
	
	/// <summary>
	/// Highlights the clicked teammate's head card. If that card belongs to the local user, the
	/// unit-choice page also opens. A null head highlights nothing and opens nothing.
	/// </summary>
	public void SelectTarget(RaidAllyCard target)
	{
		ButtonSFX.ins.Open();
		
		UnitsCard head = target.Head;
		if(head != null)
		{
			if(ActiveSelectKick != null)
				ActiveSelectKick.SelectCard(false);
			
			ActiveSelectKick = head;
			head.SelectCard(true);
		}
			
		if(head != null && head.UID == ClientData.instance.UserData.UID)
			openCharPage();
	}
	
	public void KickOutTeammate()
	{
		ButtonSFX.ins.Click();
		
		Debug.LogWarning("fake kick out");
		
		// Only the host can kick. For other users the button does nothing.
		if(ClientData.instance.raidCache.hostID != ClientData.instance.UserData.UID)
			return;
		
		// Kicks the first teammate whose head card is selected, and only that one.
		foreach(RaidAllyCard ally in teammateList)
		{
			if(ally.Head.isSelect)
			{
				StopCoroutine("KickingUser");
				StartCoroutine(KickingUser(ally.UID));
				break;
			}
		}
	}
	
	public void openChatList()
	{
	}
	
	public void RefreshChatList()
	{
	}
	
	public void openSelectUnitList()
	{
	}
	
	public void clearSelectUnitList()
	{
	}
	
	/// <summary>
	/// Callback from the unit list. It sends the selection to the server and the room, then returns
	/// to the chat tab.
	/// </summary>
	public void SelectUnit(UnitsCard uc)
	{
		Debug.Log("Wait page select " + uc.name);
		StartSelectUnit(uc.unitID);
		
		openChatBox();
	}
	
	void StartSelectUnit(int unitID)
	{
		Debug.Log("StartSelectUnit");
		StopCoroutine("SelectingUnit");
		StartCoroutine(SelectingUnit(unitID));
	}
	
	/// <summary>
	/// Two steps in order. First the REST call UseRoomUnit records the choice on the server. Only
	/// if that succeeds is a socket selectUnit message sent, so the host can tell the others to
	/// refresh.
	/// </summary>
	IEnumerator SelectingUnit(int unitID)
	{
		Dictionary<string,object> param1 = new Dictionary<string, object>();
		
		ServerResponseObject sro1 = new ServerResponseObject();
		IEnumerator e1 = ServerUtil.RESTCall("UseRoomUnit",param1,sro1);
			
		// The entries are added to the same dictionary instance passed to RESTCall, before that
		// enumerator is first stepped.
		param1.Add("unitID", unitID);
		param1.Add("roomUID", ClientData.instance.raidCache.roomUID);
		while(e1.MoveNext())
			yield return e1.Current;
		
		Debug.Log("UseRoomUnit : "+sro1.Result);
		
		// Success means the call did not fail and returned an empty result. A failed call shows
		// ConnectRaidFail and returns to the raid page. A non-empty result is used as a caption
		// key for the error text, and the user stays on the page.
		if(!sro1.IsFailed && string.IsNullOrEmpty(sro1.Result))
		{
		}
		else
		{
			if(sro1.IsFailed)
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get("ConnectRaidFail",sro1.Result), delegate(GameObject go) {
					GoBackPage();
				});
			else
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get(sro1.Result), delegate(GameObject go) {
				});
			
			yield break;
		}
		
		var param = new Dictionary<string, string>();
		param.Add("UID",ClientData.instance.UserData.UID);
		param.Add("unitID",unitID.ToString());
		
		var sro = new SocketUtil.SocketResponse();
		IEnumerator e = socketAct.Call("selectUnit", param, sro);
		
		while(e.MoveNext())
			yield return e.Current;
	}
	
	void BroadcastSelectUnits()
	{
		Debug.Log("BroadcastSelectUnits");
		StopCoroutine("BroadcastingSelectUnits");
		StartCoroutine(BroadcastingSelectUnits());
	}
	
	/// <summary>
	/// Sends an empty broadcastSelectUnits message. Receivers handle it in OnBroadcastSelectUnits
	/// by reloading the whole room from the server.
	/// </summary>
	IEnumerator BroadcastingSelectUnits()
	{
		var param = new Dictionary<string, string>();
		
		var sro = new SocketUtil.SocketResponse();
		IEnumerator e = socketAct.Call("broadcastSelectUnits", param, sro);
		
		while(e.MoveNext())
			yield return e.Current;
	}
	
	/// <summary>
	/// Shape of the connectRoom and disconnectRoom payloads. Only UID is read here.
	/// </summary>
	public class ConnectRes
	{
		public string UID;
		public string[] UIDList;
	}
	
	void OnBroadcastSelectUnits(SocketUtil.SocketResponse sro)
	{
		var d = JsonMapper.ToObject<Dictionary<string,string>>(sro.result);

		Debug.Log("OnBroadcastSelectUnits");
		
		// The payload is parsed, but the refresh uses only the server's room state.
		UpdateRaid();
	}
	
	/// <summary>
	/// Runs on every client, but only the host goes on. Any member's selection makes the host
	/// broadcast, so all clients reload the room. int.Parse throws if "unitID" is not numeric.
	/// </summary>
	void SomeoneSelectUnit(SocketUtil.SocketResponse sro)
	{
		Debug.Log("SomeoneSelectUnit");
		// only host need process
		if(ClientData.instance.UserData.UID != ClientData.instance.raidCache.hostID)
			return;
		
		var d = JsonMapper.ToObject<Dictionary<string,string>>(sro.result);
		string UID = d["UID"];
		int unitID = int.Parse(d["unitID"]);
		
		BroadcastSelectUnits();
	}
	
	/// <summary>
	/// Only the host can start, and only with exactly four members; otherwise an error message is
	/// shown. The host then sends startStage with a seed and size, and every receiver builds the
	/// stage from them in OnStartStage.
	/// </summary>
	IEnumerator EnteringIntoStage()
	{
		var raidData = ClientData.instance.raidCache;
		
		// only host can start
		if(raidData.hostID != ClientData.instance.UserData.UID)
			yield break;
		
		// check member
		if(raidData.member.Count != 4)
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get("RaidMemberNotEnough"));
			yield break;
		}
		
		BaseLobbyMode.instance.OpenConnectingPage();
		
		DateTime dt = System.DateTime.Now;
		// Example: at 12.345 seconds past the minute, on day 15, seed = 345*10 + 12 = 3462 and
		// size = 2000 + 15 = 2015. The seed ranges from 0 to 10049.
		int seed = dt.Millisecond*10 + dt.Second;
		int size = 2000 + dt.Day;
		
		var param = new Dictionary<string, string>();
		param.Add("UID",raidData.hostID);
		param.Add("seed",seed.ToString());
		param.Add("size",size.ToString());
		
		var sro = new SocketUtil.SocketResponse();
		IEnumerator e = socketAct.Call("startStage", param, sro);
		
		while(e.MoveNext())
			yield return e.Current;
		
		yield break;
	}
	
	/// <summary>
	/// Reads UID, seed and size from the payload. int.Parse throws on non-numeric values.
	/// StartingRaid runs on CoroutineHub instead of this page because Unity stops a behaviour's
	/// coroutines when its GameObject is deactivated, and the flow ends in a scene load.
	/// </summary>
	void OnStartStage(SocketUtil.SocketResponse sro)
	{
		
		var d = JsonMapper.ToObject<Dictionary<string,string>>(sro.result);
		
		string UID = d["UID"];
		int seed = int.Parse(d["seed"]);
		int size = int.Parse(d["size"]);
				
		CoroutineHub.GetInstance().StopCoroutine("StartingRaid");
		CoroutineHub.GetInstance().StartCoroutine(StartingRaid(seed,size));
	}

	/// <summary>
	/// Reloads the room, asks the server to create the stage, and builds QuestPassData.multiData
	/// from the quest layout and the room's player order. It then fetches each player's data and
	/// avatar, bakes them into units and player entries, and loads the Stage scene. A failure at
	/// GetRoom or CreateStage stops the flow early.
	/// </summary>
	IEnumerator StartingRaid(int seed, int size)
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		Debug.Log("StartingRaid");
		
		// get room
		{
			var param = new Dictionary<string, object>();
			param.Add("roomUID",ClientData.instance.raidCache.roomUID);
			param.Add("UID",ClientData.instance.UserData.UID);
			
			ServerResponseObject sro = new ServerResponseObject();
			IEnumerator e = ServerUtil.RESTCall("GetRoom",param,sro);
			while(e.MoveNext())
				yield return e.Current;
			
			Debug.Log("GetRoom:"+sro.Result);
			
			if(!sro.IsFailed && !string.IsNullOrEmpty(sro.Result))
			{
				ClientData.instance.raidCache = JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
			}
			else
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get("ConnectRaidFail",sro.Result), delegate(GameObject go) {
					GoBackPage();
				});
				
				yield break;
			}
		}
		
		var raidData = ClientData.instance.raidCache;
		
		// create stage
		{
			// Maps each member UID to a one-element array holding the unit that member chose.
			var userUnits = new Dictionary<string, object>();
			foreach(var raidChoose in raidData.usedUnits)
				userUnits.Add(raidChoose.Key, new int[]{raidChoose.Value});
				
			var param = new Dictionary<string, object>();
			param.Add("UID",ClientData.instance.UserData.UID);
			
			param.Add("region", raidData.areaID);
			param.Add("questID", raidData.questID);
			param.Add("difficulty", 0);
			
			param.Add("hostID",raidData.hostID);
			param.Add("roomUID",raidData.roomUID);
			
			param.Add("userUnits", userUnits);
			
			ServerResponseObject SRO = new ServerResponseObject();
			IEnumerator e = ServerUtil.RESTCall("CreateStage", param, SRO);
			if(e.MoveNext()) yield return e.Current;
			while(e.MoveNext()) yield return e.Current;
			
			// On failure this waits two seconds, loads the lobby scene and ends the coroutine.
			if(SRO.IsFailed)
			{
				Debug.LogWarning("CreateStage Failed!");
				
				yield return new WaitForSeconds(2);
				
				Application.LoadLevel("UISystem");
				yield break;
			}
			else if (SRO.Result == "not_enough_ap" || SRO.Result == "incorrect_time"){
				Debug.Log(SRO.Result);
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("NotEnoughAP"));
				yield break;
			}
			
			StageCache stageCache = JsonMapper.ToObject<StageCache>(SRO.Result);
			
			// The stage cost is passed as a negative amount, so UpdateAlarm lowers its value by
			// the cost.
			BaseLobbyMode.instance.UpdateAlarm(-stageCache.cost);
		}
		
		// init stage data
		QuestObject questData = QuestObject.GetQuestObject(raidData.questID, raidData.areaID);
		
		// Counts every ally slot, including the AI slots filled below. A sequence longer than this
		// only logs a warning, and the extra UIDs get no unit.
		int playerSlotCount = 0;
		foreach(var us in questData.allies)
			playerSlotCount++;
		
		SocketUtil.RoomObject roomdata = raidData;
		var uids = roomdata.sequence;
		
		if(uids.Count > playerSlotCount)
		{
			Debug.LogWarning("Too many players!");
		}
		
		QuestPassData.IsCoOp = true;
		
		QuestPassData.multiData = new StageSettingData();
		StageSettingData settingData = QuestPassData.multiData;
		
		settingData.areaID = raidData.areaID;
		settingData.stageID = raidData.questID;
		
		settingData.randTableSeed = seed;
		settingData.randTableSize = size;
		
		// One player entry per UID, in room sequence order. This is the same order in which player
		// slots are assigned below.
		for(int i=0;i<uids.Count;i++)
		{
			settingData.playerData.Add(new MultiPlayUserData());
			settingData.playerData[settingData.playerData.Count-1].UID = uids[i];
		}
		
		settingData.units.Clear();
			
		int unitInitIdx = 0;
		
		int enemyCount = questData.enemys.Count;
		
		// Enemies come first. Each is on team 3, owned by "AI", with HP -1 and level levels[0].
		// initIdx keeps counting into the allies: with 3 enemies they get 0 to 2 and the first
		// ally gets 3.
		for(int i=0;i<questData.enemys.Count;i++)
		{
			settingData.units.Add(new UnitSaveData());
			settingData.units[i].ID = questData.enemys[i].id;
			settingData.units[i].team = 3;
			settingData.units[i].gridPos = new Point(questData.enemys[i].x, questData.enemys[i].y);
			settingData.units[i].height = questData.GetRawHeight(questData.enemys[i].x, questData.enemys[i].y);
			settingData.units[i].eularAngle = new float[]{0,SceneController.RotationFromDir(questData.enemys[i].dir),0};
			settingData.units[i].HP = -1;
			settingData.units[i].Lv = questData.levels[0];
			
			settingData.units[i].aiType = questData.enemys[i].aiType;

			settingData.units[i].ownerUID = ("AI");
			
			settingData.units[i].initIdx = unitInitIdx++;
		}
		
		int playerUIDIdx = -1;
		
		for(int i=0;i<questData.allies.Count;i++)
		{
			settingData.units.Add(new UnitSaveData());
			
			int idx = settingData.units.Count - 1;
			
			// A negative ally team is clamped to 0.
			settingData.units[idx].team =  questData.allies[i].team < 0 ?  0 : questData.allies[i].team;
			settingData.units[idx].gridPos = new Point(questData.allies[i].x, questData.allies[i].y);
			settingData.units[idx].height = questData.GetRawHeight(questData.allies[i].x, questData.allies[i].y);
			settingData.units[idx].eularAngle = new float[]{0,SceneController.RotationFromDir(questData.allies[i].dir),0};
			
			settingData.units[idx].initIdx = unitInitIdx++;
			
			// Allies with id 2000 or above stay AI units with that ID. Lower ids are player slots,
			// filled from uids in order. When the UIDs run out, that placeholder is removed and
			// the loop stops, so later allies are dropped too. For example, allies [player,
			// player, 2005, player] with two UIDs keep two player units and the AI, but not the
			// fourth.
			if(questData.allies[i].id >= 2000)
			{
				settingData.units[idx].ID = questData.allies[i].id;
				settingData.units[idx].ownerUID = ("AI");
			}
			else
			{
				playerUIDIdx++;
				if(playerUIDIdx >= uids.Count)
				{
					settingData.units.RemoveAt(idx);
					break;
				}
				
				settingData.units[idx].ownerUID = (uids[playerUIDIdx]);
			}

		}
		
		// Collects the UIDs that actually received a slot, in unit order.
		List<string> playerUIDs = new List<string>();
		for(int i=0;i<settingData.units.Count;i++)
		{
			if(settingData.units[i].IsAI())
				continue;
			
			playerUIDs.Add(settingData.units[i].ownerUID);
		}
		
		{
			// The callbacks replace the caches only when a non-empty list comes back. Otherwise
			// the lists from the last UpdatingRaid stay in place, so the null check below catches
			// only caches that were never filled.
			IEnumerator e = ClientData.instance.FetchUserData(playerUIDs,
				delegate(List<UserDataObject> udo){
					if(udo == null || udo.Count == 0)
						return;
					
					ClientData.instance.raidUserDataCache = udo;
						
					foreach(var i in ClientData.instance.raidUserDataCache)
						Debug.Log("UID:"+i.UID);
				}
					,null,ManageFriendsPage.friendIgnoreArr);
			while(e.MoveNext()) yield return e.Current;
			
			e = ClientData.instance.FetchAvatar(playerUIDs,
				delegate(List<AvatarObject> ao){
					if(ao == null || ao.Count == 0)
						return;
					
				ClientData.instance.raidAvatarCache = ao;
				},null);
			
			while(e.MoveNext()) yield return e.Current;
		}
		
		if(ClientData.instance.raidUserDataCache == null || ClientData.instance.raidAvatarCache == null)
		{
			Debug.LogWarning("Failed to get player data or avatar data!");
			yield break;
		}
		
		// For each player-owned unit this finds that user's data and avatar, skipping the unit if
		// either is missing. usedUnits[UID] throws if the user has no chosen unit. The unit and
		// the matching player entry are both baked from the same user data and unit ID.
		for(int i=0;i<settingData.units.Count;i++)
		{
			if(settingData.units[i].IsAI()) continue;
			
			string UID = settingData.units[i].ownerUID;
			
			int idxUD = ClientData.instance.raidUserDataCache.FindIndex(delegate(UserDataObject udo) {
				return udo.UID == UID;
			});
			int idxAO = ClientData.instance.raidAvatarCache.FindIndex(delegate(AvatarObject ao) {
				return ao.UID == settingData.units[i].ownerUID;
			});
			
			if(idxUD < 0 || idxAO < 0)
			{
				Debug.LogWarning("User data or avatar data of " +settingData.units[i].ownerUID+ " not found");
				continue;
			}
			
			int unitID = raidData.usedUnits[UID];
			
			UserDataObject userData = ClientData.instance.raidUserDataCache[idxUD];
			UnitObject uo = userData.GetUnitObjByID(unitID);
			AvatarObject avatarObject = ClientData.instance.raidAvatarCache[idxAO];
			
			settingData.units[i].BakeFromUserData(userData,unitID);
			
			// ownerUID came from uids, which also built playerData, so a matching entry exists.
			int idxMPUD = settingData.playerData.FindIndex(delegate(MultiPlayUserData mpud) {
				return mpud.UID == settingData.units[i].ownerUID;
			});
			
			settingData.playerData[idxMPUD].avatarData = avatarObject;
			
			settingData.playerData[idxMPUD].BakeFromUserData(userData,unitID);
		}
		
		Application.LoadLevel("Stage");
	}
	
	IEnumerator Talking(string UID, string context)
	{
		Debug.Log("talking "+UID+":"+context);
		
		var param = new Dictionary<string, string>();
		param.Add("UID",UID);
		param.Add("msg",context);
		
		var sro = new SocketUtil.SocketResponse();
		IEnumerator e = socketAct.Call("talk", param, sro);
		
		while(e.MoveNext())
			yield return e.Current;
			
		Debug.Log("talk done"+ sro.result);
	}
	
	/// <summary>
	/// Messages from the local user use the RaidChatMyCard template. A card is set up only if the
	/// sender has an entry in usedUnits; otherwise it is added unset. After adding, the list is
	/// trimmed from the front to the five newest cards.
	/// </summary>
	void SomeoneTalk(string UID, string context)
	{
		Debug.Log(UID+ " talk "+context);
		
		ChatScroll.ResetPosition();
		
		GameObject go = null;
		if(UID == ClientData.instance.UserData.UID)
			go = Instantiate(RaidChatMyCard) as GameObject;
		else
			go = Instantiate(RaidChatCardPrefab) as GameObject;
		
		go.SetActive(true);
		ChatGrid.AddChild(go.transform);
		go.transform.ResetLocalTransformation();
		
		RaidChatCard rcc = go.GetComponent<RaidChatCard>();
		chatCards.Add(rcc);
		
		var usedUnit = ClientData.instance.raidCache.usedUnits;
		if(usedUnit.ContainsKey(UID))
			rcc.Setup(usedUnit[UID],UID,context);
		
		while(chatCards.Count > 5)
		{
			RaidChatCard rcc2 = chatCards[0];
			chatCards.Remove(rcc2);
			
			GameObject.Destroy(rcc2.gameObject);
			
			Debug.Log("delete chat card");
		}
		
		// The grid is repositioned and the scroll reset after the trim, so the layout reflects the
		// final set of cards.
		ChatGrid.repositionNow = true;
		ChatScroll.ResetPosition();
	}
	
	void ClearChat()
	{
		while(chatCards.Count > 0)
		{
			RaidChatCard rcc = chatCards[0];
			chatCards.Remove(rcc);
			GameObject.Destroy(rcc.gameObject);
		}
	}
	
	void Clear()
	{
	}
	
	/// <summary>
	/// Closes this page's URL, then opens the raid list page.
	/// </summary>
	void GoBackPage()
	{
		UIFrameManager.CloseURL(this.URL);
		UIFrameManager.GoURL("/raidpage/");
	}
	
	void OnDisconnect(SocketUtil.SocketResponse res)
	{
		Debug.Log("OnDisconnect");
		// Ignores the disconnect when this page is not active, so a hidden page does not navigate.
		if(gameObject.activeSelf == false)
			return;
		
		GoBackPage();
	}
	
	/// <summary>
	/// Reloads the room for the new member. The host also broadcasts, so other clients reload too.
	/// </summary>
	void OnSomeoneConnect(SocketUtil.SocketResponse res)
	{
		Debug.Log("Someone connect ,res" + res.result);
		
		ConnectRes connect = JsonMapper.ToObject<ConnectRes>(res.result);
		UpdateRaid();
		
		if(ClientData.instance.raidCache.hostID == ClientData.instance.UserData.UID)
			BroadcastSelectUnits();
	}
	
	void OnSomeoneDisconnect(SocketUtil.SocketResponse res)
	{
		Debug.Log("Someone disconnect " + res.result.ToString());
		
		ConnectRes connect = JsonMapper.ToObject<ConnectRes>(res.result);

		// Updates the local cache before the server reload: the leaver is removed from member and
		// sequence, and the first remaining UID becomes host. sequence must not be empty here, or
		// indexing throws. The new host then broadcasts.
		SocketUtil.RoomObject room = ClientData.instance.raidCache;
		room.member.Remove(connect.UID);
		room.sequence.Remove(connect.UID);
		room.hostID = room.sequence[0];
		UpdateRaid();
		
		if(ClientData.instance.raidCache.hostID == ClientData.instance.UserData.UID)
			BroadcastSelectUnits();
	}
	
	void UpdateRaid()
	{
		Debug.Log("UpdateRaid");
		StopCoroutine("UpdatingRaid");
		StartCoroutine(UpdatingRaid());
	}
	/// <summary>
	/// Reloads the room with GetRoom. A failed call shows ConnectRaidFail and an empty result shows
	/// error_RoomNotFound; both then return to the raid page. On success it sets the host-only
	/// buttons, then fetches buffs, user data and avatars for every member, and rebuilds one
	/// teammate card per usedUnits entry.
	/// </summary>
	IEnumerator UpdatingRaid()
	{
		Debug.Log("UpdatingRaid");
		
		// load room cache
		var param = new Dictionary<string, object>();
		param.Add("roomUID",ClientData.instance.raidCache.roomUID);
		param.Add("UID",ClientData.instance.UserData.UID);
		
		ServerResponseObject sro = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetRoom",param,sro);
		while(e.MoveNext())
			yield return e.Current;
		
		Debug.Log("GetRoom:"+sro.Result);
		
		if(!sro.IsFailed && !string.IsNullOrEmpty(sro.Result))
		{
			ClientData.instance.raidCache = JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
		}
		else
		{
			if(sro.IsFailed)
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get("ConnectRaidFail",sro.Result), delegate(GameObject go) {
					GoBackPage();
				});
			else
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),Caption.Get("error_RoomNotFound"), delegate(GameObject go) {
					GoBackPage();
				});
			
			BaseLobbyMode.instance.CloseConnectingPage();
			yield break;
		}
		
		SocketUtil.RoomObject roomData = ClientData.instance.raidCache;
		
		// The Enter button is enabled and the Kick button shown only when the local user is the
		// host.
		SetEnterBtn(roomData.hostID.Equals(ClientData.instance.UserData.UID));
		KickBtn.gameObject.SetActive(roomData.hostID.Equals(ClientData.instance.UserData.UID));
		
		// get raid buffs of all members
		List<string> memberIDArr = new List<string>();
		foreach(KeyValuePair<string,SocketUtil.RoomMember> mem in roomData.member)
			memberIDArr.Add(mem.Key);
		
		e = UpdatingRaidBuffArr( memberIDArr.ToArray() );
		while(e.MoveNext())
			yield return e.Current;
		
		// get all player data
		e = ClientData.instance.FetchUserData(memberIDArr,
			delegate(List<UserDataObject> userDataList){
				// Unlike StartingRaid, these callbacks null the caches first, so an empty or null
				// result leaves them null.
				ClientData.instance.raidUserDataCache = null;
					
				if(userDataList == null || userDataList.Count == 0)
				{
					return;
				}
				
				ClientData.instance.raidUserDataCache = userDataList;
		},null,ManageFriendsPage.friendIgnoreArr);
		while(e.MoveNext())
			yield return e.Current;
		
		e = ClientData.instance.FetchAvatar(memberIDArr,
			delegate(List<AvatarObject> avatarDataList){
				ClientData.instance.raidAvatarCache = null;
					
				if(avatarDataList == null || avatarDataList.Count == 0)
				{
					return;
				}
				
				ClientData.instance.raidAvatarCache = avatarDataList;
			},null);
		while(e.MoveNext())
			yield return e.Current;
		
		List<int> ids = new List<int>();
		
		Dictionary<string, int> raidChooseUnits  = ClientData.instance.raidCache.usedUnits;
		foreach(KeyValuePair<string, int> entry in raidChooseUnits)
			if(!ids.Contains(entry.Value))
				ids.Add(entry.Value);
		
		ClearList();
		// update list
		foreach(KeyValuePair<string, int> unitChoosed in raidChooseUnits)
		{
			string UID = unitChoosed.Key;
			int unitID = unitChoosed.Value;
			
			GameObject go = Instantiate(TeammatePrefab) as GameObject;
			TeammateGrid.AddChild(go.transform);
			go.transform.ResetLocalTransformation();
			
			go.SetActive(true);
			
			RaidAllyCard tmCard = go.GetComponent<RaidAllyCard>();
			teammateList.Add(tmCard);
			
			// The second Setup argument marks the card belonging to the local user.
			if(UID == ClientData.instance.UserData.UID)
			{
				tmCard.Setup(unitID,true, UID);
			}
			else
			{
				tmCard.Setup(unitID,false, UID);
			}
		}
		TeammateGrid.repositionNow = true;
	}
	
	void ClearList()
	{
		foreach(var a in teammateList)
			Destroy(a.gameObject);
		
		teammateList.Clear();
	}
	
	/// <summary>
	/// Loads the buff list, then fills PurchaseBuff by position. Inactive buffs hide their card;
	/// active ones are set up and wired to OnBuyCard.
	/// </summary>
	IEnumerator OpeningPurchasePage()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		{
			//get all raid data
			IEnumerator e = ClientData.UpdatingRaidBuffList();
			while(e.MoveNext())
				yield return e.Current;
		}
		
		int buffCardIdx = 0;
		foreach(RaidBuffObject raidBuffData in ClientData.GetRaidBuffObject())
		{
			RaidBuffCard buffCard = PurchaseBuff[buffCardIdx++];
			
			if(raidBuffData.Active == false)
			{
				buffCard.gameObject.SetActive(false);
				continue;
			}
			
			buffCard.gameObject.SetActive(true);
			
			buffCard.Setup(raidBuffData.id,true, true);
			
			buffCard.onBuyCard = OnBuyCard;
		}
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	/// <summary>
	/// On failure the previous raidBuffInfoCaches is kept. Either way it ends non-null, so
	/// UpdateTotalBuff takes the counting path rather than clearing.
	/// </summary>
	IEnumerator UpdatingRaidBuffArr( string[] uidarr)
	{
		var param = new Dictionary<string, object>();
		param.Add("UIDArr",uidarr);

		ServerResponseObject sro = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetRaidBuffArr",param,sro);
		while(e.MoveNext())
			yield return e.Current;
		
		if(sro.IsFailed)
		{
		}
		else
		{
			ClientData.instance.raidBuffInfoCaches = JsonMapper.ToObject<List<RaidBuffCache>>(sro.Result);
		}
		
		if(ClientData.instance.raidBuffInfoCaches == null)
			ClientData.instance.raidBuffInfoCaches = new List<RaidBuffCache>();
	}
	
	IEnumerator KickingUser(string UID)
	{
		var param = new Dictionary<string, string>();
		param.Add("UID",UID);
		
		var sro = new SocketUtil.SocketResponse();
		IEnumerator e = socketAct.Call("kickUser", param, sro);
		
		while(e.MoveNext())
			yield return e.Current;
	}
	
	/// <summary>
	/// If the kicked UID is in the avatar cache, shows a message naming that user. If it is the
	/// local user, the page closes, which also closes the socket.
	/// </summary>
	void OnKickUser(SocketUtil.SocketResponse res)
	{
		var d = JsonMapper.ToObject<Dictionary<string,string>>(res.result);
		
		string UID = d["UID"];
		
		foreach(AvatarObject ao in ClientData.instance.raidAvatarCache)
		{
			if(ao.UID == UID)
				BaseLobbyMode.instance.OpenMsg(Caption.Get("KickOut"),Caption.Get("KickOutUser",ao.name));
		}
		
		if(UID == ClientData.instance.UserData.UID)
			OnClose();
		
		Debug.Log("kick "+UID);
	}
	
	void OnBuyCard()
	{
		StopCoroutine("SendingBuyCard");
		StartCoroutine(SendingBuyCard());
	}
	
	/// <summary>
	/// Any member's purchase makes this client reload the buffs of every current member.
	/// </summary>
	void OnSomeoneBuyCard(SocketUtil.SocketResponse res)
	{
		StopCoroutine("UpdatingRaidBuffArr");
		
		var roomData = ClientData.instance.raidCache;
		
		List<string> memberIDArr = new List<string>();
		foreach(KeyValuePair<string,SocketUtil.RoomMember> mem in roomData.member)
			memberIDArr.Add(mem.Key);
		
		StartCoroutine(UpdatingRaidBuffArr( memberIDArr.ToArray() ));
	}
	
	/// <summary>
	/// Sends only the buyer's UID. Clients that receive sendBuyCard refresh buffs in
	/// OnSomeoneBuyCard.
	/// </summary>
	IEnumerator SendingBuyCard()
	{
		// update raid buff
		{
			var param = new Dictionary<string, string>();
			param.Add("UID",ClientData.instance.UserData.UID);
			
			var sro = new SocketUtil.SocketResponse();
			IEnumerator e = socketAct.Call("sendBuyCard", param, sro);
			
			while(e.MoveNext())
				yield return e.Current;
		}
		
		yield break;
	}
	
	/// <summary>
	/// Counts the unexpired buffs of each id across all members, then shows one card per id. For
	/// example, member A with buff 1 active and buff 2 expired, plus member B with buff 1 active,
	/// gives counts 1:2, 2:0, 3:0. Only ids 1 to 3 are keys, so any other id throws
	/// KeyNotFoundException. A null cache clears the cards instead.
	/// </summary>
	public void UpdateTotalBuff()
	{
		List<RaidBuffCache> cache = ClientData.instance.raidBuffInfoCaches;
		if(cache != null)
		{
			DateTime nt = System.DateTime.Now;
			
			Dictionary<int,int> raidBuffDict = new Dictionary<int, int>();
			for(int i=1;i<=3;i++)
				raidBuffDict[i] = 0;
			
			foreach(RaidBuffCache rbc in cache)
			{
				if(rbc.raidBuffs == null)
					continue;
				foreach(RaidBuff rb in rbc.raidBuffs)
				{
					if(rb.endTime < nt)
						continue;
					
					raidBuffDict[rb.id]++;
				}
			}
			
			int idx = 0;
			foreach(KeyValuePair<int,int> kp in raidBuffDict)
			{
				int id = kp.Key;
				int count = kp.Value;
				
				RaidBuffObject rbo = ClientData.GetRaidBuffObject(id);
				RaidBuffCard rbc = TotalBuff[idx];
				if(rbc == null)
					continue;
				
				// Cards are filled in the order the dictionary enumerates its keys. Visibility
				// follows the buff's Active flag, even when the count is zero.
				rbc.gameObject.SetActive(rbo.Active);
				rbc.Setup(id, count);
				
				idx ++;
			}
			
			TBGrid.repositionNow = true;
			
		}
		else
			ClearTotalBuff();
	}
	
	/// <summary>
	/// Resets every total-buff card with id -1.
	/// </summary>
	public void ClearTotalBuff()
	{
		foreach(RaidBuffCard rbc in TotalBuff)
			rbc.Setup(-1,false,false);
	}
	
	/// <summary>
	/// When disabled, the button is paired with a visible EnableEnterSprite. If either reference is
	/// unset, neither is changed.
	/// </summary>
	public void SetEnterBtn(bool active)
	{
		if(EnterBtn != null && EnableEnterSprite != null)
		{
			EnterBtn.isEnabled = active;
			EnableEnterSprite.gameObject.SetActive(!active);
		}
	}
}
