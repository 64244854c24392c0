/*
 * Lists raid rooms for one raid quest and joins a room chosen from the list, found by ID, or
 * picked automatically. OnOpen collects the current raid quests into raidPairList and points
 * raidPairListPickIndex at the entry GetMostOKRaidQuest returns; FilterRaidList steps through the
 * others. Each refresh makes sure the region's raid data is cached, asks the server for that
 * quest's rooms into raidRooms, caches the hosts' user data and avatars in ClientData and builds
 * one RaidCard per room. Joining stores the room in ClientData.instance.raidCache, then
 * JoiningRaid joins on the server, connects the raid socket, reloads the room and opens the raid
 * waiting page.
 */
using LitJson;

using UnityEngine;

using System.Collections;
using System.Collections.Generic;
using App=MiscUtilities;

public class RaidSearchPage : UIFramePage
{
	public TabPage RootTabPage;
	public UIScrollView TheScroll;
	public UIGrid TheGrid;
	public GameObject RaidCardPrefab;
	public UIInput InputRoomBox;
	public UILabel DiffLabel;
	
	private List<RaidCard> raidList;
	/// <summary>
	/// Rooms from the last ListRooms query or room search; JoinRaid and JoiningAuto look rooms up
	/// here.
	/// </summary>
	public SocketUtil.RoomObject[] raidRooms;
	
	/// <summary>
	/// Entries keyed by area ID then quest ID, in the order GetCurrentRaidQuest gives them;
	/// raidPairListPickIndex selects the one being listed.
	/// </summary>
	private List<KeyValuePair<KeyValuePair<int, int>, QuestObject>> raidPairList; //0 ~ max
	private int raidPairListPickIndex = -1;
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public override void OnOpen (string[] param)
	{
		
		raidPairList = new List<KeyValuePair<KeyValuePair<int, int>, QuestObject>>();
		
		var rq = QuestGroupObject.GetCurrentRaidQuest();
		var rqok = QuestGroupObject.GetMostOKRaidQuest();
		int i = 0;
		
		foreach( KeyValuePair<KeyValuePair<int, int>, QuestObject> entry in rq)
		{
			//both index and kv.Value will be processed after player click UI button
			raidPairList.Add( entry );
			// Both area ID and quest ID must match for this entry to become the default pick.
			if(entry.Key.Key == rqok.Key.Key && entry.Key.Value == rqok.Key.Value )
			{
				raidPairListPickIndex = i;
			}
			i++;
		}
		openList();
		
		base.OnOpen (param);
	}
	
	public override void OnClose ()
	{
		clearList();
		// Closing the page shows the root tab bar again.
		RootTabPage.showTab = true;
		base.OnClose ();
	}
	
	public void ResetScroll()
	{
		if(TheScroll != null)
		{
			TheScroll.ResetPosition();
		}
	}
	
	public void SearchRoom()
	{
		ButtonSFX.ins.Ok();
		string inputString = string.Empty;
		inputString = InputRoomBox.value;
		
		if(string.IsNullOrEmpty(inputString))
		{
			return;
		}
		
		
		// Room UIDs carry a "RoomUID" prefix, so a typed ID "123" is looked up as "RoomUID123".
		string lobbyID = "RoomUID" + inputString;
		StopCoroutine("SearchingRoom");
		StartCoroutine(SearchingRoom(lobbyID));
	}
	
	public void AutoJoin()
	{
		ButtonSFX.ins.Ok();
		StopCoroutine("JoiningAuto");
		StartCoroutine("JoiningAuto");
	}
	
	
	public void EnterWaitingRoom(RaidCard roomInfo)
	{
		ButtonSFX.ins.Ok();
		JoinRaid("RoomUID" + roomInfo.roomID );
		
	}
	public void RefreshRaidList()
	{
		ButtonSFX.ins.Ok();
		
		openList();
	}
	public void FilterRaidList()
	{
		ButtonSFX.ins.Ok();
		
		// Cycles with wrap-around: with three quests, index 2 moves on to 0.
		raidPairListPickIndex ++;
		if(raidPairListPickIndex >= raidPairList.Count)
		{
			raidPairListPickIndex = 0;
		}
		UpdateFilterLabel();
		
		openList();
	}
	public void UpdateFilterLabel()
	{
		// The caption key is built from the index, so index 1 uses "QuestDiff_1".
		DiffLabel.text = Caption.Get("QuestDiff_"+raidPairListPickIndex);
	}
	
	public void openList()
	{
		// Old cards are destroyed before the fetch starts, so the grid stays empty while the
		// request runs.
		clearList();
		StopCoroutine("OpeningList");
		StartCoroutine(OpeningList());
	}
	
	public void clearList()
	{
		
		if(raidList == null)
		{
			raidList = new List<RaidCard>();
		}
		foreach(RaidCard Card in raidList)
		{
			Destroy(Card.gameObject);
		}
		raidList.Clear();
	}
	
	private IEnumerator OpeningList()
	{
		Debug.Log("OpeningList");
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// Key.Key is the area ID and Key.Value the quest ID passed on to QueryRaidRoom.
		var quest = raidPairList[ raidPairListPickIndex ];
		int regionId = quest.Key.Key ;
		
		// Region raid data is fetched only when raidDataList does not already hold it.
		if(!ClientData.instance.raidDataList.ContainsKey(regionId))
		{
			IEnumerator acquiring = ClientData.AcquireRaidData(regionId);
			while(acquiring.MoveNext())
			{
				yield return acquiring.Current;
			}
		}
		
		// Both callers query difficulty 0.
		IEnumerator querying = QueryRaidRoom(regionId, quest.Key.Value, 0);
		while(querying.MoveNext())
		{
			yield return querying.Current;
		}
		
		UpdateFilterLabel();
		UpdateRaidRooms();
		
		BaseLobbyMode.instance.CloseConnectingPage();
		Debug.Log("OpeningList Done");
	}
	
	private IEnumerator QueryRaidRoom(int areaID, int questID, int difficulty)
	{
		var queryParam = new Dictionary<string, System.Object>{
            { "areaID", areaID },
            { "questID", questID},
            { "difficulty", difficulty }
        };
		
		ServerResponseObject sro = new ServerResponseObject();
		IEnumerator step = ServerUtil.RESTCall("ListRooms", queryParam, sro);
		while(step.MoveNext())
		{
			yield return step.Current;
		}
		
		if(sro.IsFailed)
		{
			// When listing fails, closing the message reloads the first scene.
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
			Caption.Get ("ConnectRaidFail", sro.Result),
			(go)=>{ Application.LoadLevel(0); }//失敗
			);
			yield break;
		}
		Debug.Log("raid rooms :" + sro.Result);
		raidRooms = JsonMapper.ToObject<SocketUtil.RoomObject[]>(sro.Result);
		
		//+++抓取Host +++
		List<string> memberIDArr = new List<string>();
		
		foreach (var rm in raidRooms)
		{
			memberIDArr.Add(rm.hostID);
		}
		

		// Each callback clears its cache first, so an empty or null reply leaves the cache null
		// instead of holding data from an earlier query.
		step = ClientData.instance.FetchUserData(
			memberIDArr
			,
			(List<UserDataObject> userDataList)=>
			{
				ClientData.instance.raidUserDataCache = null;
				if(userDataList == null || userDataList.Count ==0)
				{
					return;
				}
				ClientData.instance.raidUserDataCache = userDataList;
			}
		,null
		,ManageFriendsPage.friendIgnoreArr);
		while(step.MoveNext())
		{
			yield return step.Current;
		}
		//+++抓取ＡＶＡＴＡＲ+++
		step = ClientData.instance.FetchAvatar(
			memberIDArr
			,
			(List<AvatarObject> avatarDataList)=>
			{
				ClientData.instance.raidAvatarCache = null;
				if(avatarDataList == null || avatarDataList.Count ==0)
				{
					return;
				}
				ClientData.instance.raidAvatarCache = avatarDataList;
			}
		,null
		);
		while(step.MoveNext())
		{
			yield return step.Current;
		}
		
		List<int> ids = GetHostsUnitIDs();
		
		yield break;
	}
	
	private List<int> GetHostsUnitIDs()
	{
		List<int> ids = new List<int>();
		foreach(var room in raidRooms)
		{
			string hostid = room.hostID;
			// raidUserDataCache is null when FetchUserData returned no users; such hosts are
			// skipped.
			if(ClientData.instance.raidUserDataCache == null) continue;
			UserDataObject u = ClientData.instance.raidUserDataCache.Find (
				(UserDataObject uo)=>{ return uo.UID == room.hostID;}
			);
			
			if(u == null) continue;
			// A host is skipped when its team list is null or empty; otherwise the first unit in
			// the list is kept, unless it is one of the player's own main units.
			if(u.GetTeamList(-1) == null) continue;
			if(u.GetTeamList(-1).Count <= 0) continue;
			int teamLeaderID = u.GetTeamList(-1)[0];
			
			if(!UnitDataObject.IsMyMainUnit (teamLeaderID))
			{
				ids.Add (teamLeaderID);
			}
		}
		
		return ids;
	}
	
	public void JoinRaid(string lobbyID)
	{
		
		// If no room has this UID, raidCache keeps its earlier value and JoiningRaid joins that
		// room.
		foreach(var room in raidRooms)
		{
			if(room.roomUID == lobbyID)
			{
				ClientData.instance.raidCache = room;
			}
		}
		StopCoroutine("JoiningRaid");
		StartCoroutine(JoiningRaid());
	}
	
	private void UpdateRaidRooms()
	{
		// No cards are built until some room list has been loaded.
		if(raidRooms == null)
		{
			return;
		}
		
		ResetScroll ();
		
		
		// Callers clear the old cards first; this only appends.
		foreach(var room in raidRooms)
		{
			GameObject gameObj = Instantiate(RaidCardPrefab) as GameObject;
			TheGrid.AddChild(gameObj.transform);
			App.ResetLocalTransformation(gameObj.transform);
			gameObj.SetActive(true);
			
			RaidCard rCard = gameObj.GetComponent<RaidCard>();
			rCard.Setup(room);
			
			raidList.Add(rCard);
		}
		
		ResetScroll ();
		TheGrid.repositionNow = true;
	}
	
	private IEnumerator JoiningRaid()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		
		// The room comes from raidCache as set by JoinRaid or JoiningAuto.
		SocketUtil.RoomObject room = ClientData.instance.raidCache;
		
		ServerResponseObject sro2 = new ServerResponseObject();
		
		var param2 = new Dictionary<string, System.Object>();
		Debug.Log("Join Raid "+room.roomUID);
		param2.Add ("roomUID", room.roomUID);
				
		IEnumerator joining = ServerUtil.RESTCall("JoinRoom", param2, sro2);
		while(joining.MoveNext())
		{
			yield return joining.Current;
		}

		if(sro2.IsFailed)
		{
			
			Debug.Log ("connect fail");
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
			Caption.Get ("ConnectRaidFail", sro2.Result),
			(go)=>{ }//失敗
			);
			
		}
		else
		{
			
			Debug.Log("roomRes" + sro2.Result);
			room = JsonMapper.ToObject<SocketUtil.RoomObject>(sro2.Result);
			
			// A successful call can still carry a refusal: any non-empty code is shown as the
			// error and the socket is not opened.
			if(room.code != string.Empty)
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
				Caption.Get ("ConnectRaidFail", room.code),
				(go)=>{}//失敗
				);
				
			}
			else
			{
				ClientData.instance.raidCache = room;
				
				SocketUtil.SocketResponse sockRes = new SocketUtil.SocketResponse();
				IEnumerator connecting = ConnectingRaid(room, sockRes);
				while(connecting.MoveNext())
				{
					yield return connecting.Current;
				}
				
				// A non-zero socket error means the connection failed; GetRoom is called only once
				// the socket is up.
				if(sockRes.error != 0 ) // connect failed
				{
					BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
					Caption.Get ("ConnectRaidFail", sockRes.error+""),
					(go)=>{ }//失敗
					);
				}
				else
				{
					ServerResponseObject sro = new ServerResponseObject();
					IEnumerator gettingRoom = GettingRoom(ClientData.instance.raidCache.roomUID, sro);
					while(gettingRoom.MoveNext())
					{
						yield return gettingRoom.Current;
					}
					
					Debug.Log("GettingRoom" + sro.Result);
					
					if(!sro.IsFailed && !string.IsNullOrEmpty(sro.Result))
					{
						// GetRoom's reply replaces raidCache before this page closes and the
						// waiting page opens.
						ClientData.instance.raidCache = JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
						
						UIFrameManager.CloseURL(URL);
					    UIFrameManager.GoURL("/raidwaitingpage/");
						
						
					}
					else
					{
						BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
						Caption.Get ("ConnectRaidFail", sro.Result),
						(go)=>{ }//失敗
						);
					}
				}
				
			}
		}
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	private IEnumerator ConnectingRaid(SocketUtil.RoomObject raidCache, SocketUtil.SocketResponse res)
	{
		IEnumerator connecting = SocketUtil.Connecting (raidCache, res);
		while(connecting.MoveNext())
		{
			yield return connecting.Current;
		}
	}
	
	/// <summary>
	/// Sends the player's UID along with the room UID; the caller reads the reply from sro.
	/// </summary>
	private IEnumerator GettingRoom(string roomUID, ServerResponseObject sro)
	{
		Debug.Log("GettingRoom:"+ roomUID);
		var param = new Dictionary<string, System.Object>()
		{
			{ "roomUID", roomUID },
			{ "UID", ClientData.instance.UserData.UID }
		};
		
		IEnumerator request = ServerUtil.RESTCall("GetRoom", param, sro);
		while(request.MoveNext())
		{
			yield return request.Current;
		}
	}
	
	private IEnumerator SearchingRoom(string roomUID)
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		ServerResponseObject sro = new ServerResponseObject();
		IEnumerator step = GettingRoom(roomUID,sro);
		while(step.MoveNext())
		{
			yield return step.Current;
		}
		
		Debug.Log("SearchingRoom:" + sro.Result);
		
		if(!sro.IsFailed && !string.IsNullOrEmpty(sro.Result))
		{
			var raidRoom = JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
			// The found room becomes the only entry in raidRooms, so picking it from the grid goes
			// through JoinRaid like any listed room.
			raidRooms = new SocketUtil.RoomObject[]{raidRoom};
			
			//+++抓取Host +++
			List<string> memberIDArr = new List<string>();
		
			foreach (var rm in raidRooms)
			{
				memberIDArr.Add(rm.hostID);
			}
			

			// Same host user data and avatar fetch as QueryRaidRoom, here for the single found
			// host.
			step = ClientData.instance.FetchUserData(
				memberIDArr
				,
				(List<UserDataObject> userDataList)=>
				{
					ClientData.instance.raidUserDataCache = null;
					if(userDataList == null || userDataList.Count ==0)
					{
						return;
					}
					ClientData.instance.raidUserDataCache = userDataList;
				}
			,null
			,ManageFriendsPage.friendIgnoreArr);
			while(step.MoveNext())
			{
				yield return step.Current;
			}
			//+++抓取ＡＶＡＴＡＲ+++
			step = ClientData.instance.FetchAvatar(
				memberIDArr
				,
				(List<AvatarObject> avatarDataList)=>
				{
					ClientData.instance.raidAvatarCache = null;
					if(avatarDataList == null || avatarDataList.Count ==0)
					{
						return;
					}
					ClientData.instance.raidAvatarCache = avatarDataList;
				}
			,null
			);
			while(step.MoveNext())
			{
				yield return step.Current;
			}
			
			// Cards are replaced only when the search succeeds, so a failed search leaves the
			// previous list showing.
			clearList();
			UpdateRaidRooms();
			
		}
		else
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
				Caption.Get ("ConnectRaidFail", sro.Result),
				(go)=>{ }//失敗
			);
		}
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	private IEnumerator JoiningAuto()
	{
		
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// Auto-join always uses the quest GetMostOKRaidQuest returns, not the one picked with
		// FilterRaidList.
		var quest = QuestGroupObject.GetMostOKRaidQuest();
		
		int regionId = quest.Key.Key ;
		if(!ClientData.instance.raidDataList.ContainsKey(regionId))
		{
			IEnumerator acquiring = ClientData.AcquireRaidData(regionId);
			while(acquiring.MoveNext())
			{
				yield return acquiring.Current;
			}
		}
		
		IEnumerator querying = QueryRaidRoom(regionId, quest.Key.Value, 0);
		while(querying.MoveNext())
		{
			yield return querying.Current;
		}
		
		SocketUtil.RoomObject randomRoom = null;
		// Picks the last room with fewer than 4 members; with member counts 4, 2, 3 the third room
		// is chosen.
		foreach(var room in raidRooms)
		{
			if(room.member.Count < 4)
			{
				randomRoom = room;
			}
		}
		
		if(randomRoom == null)
		{	
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
				Caption.Get ("RaidNotFound"),
				(go)=>{ }//失敗
			);
			
		}
		else
		{
			// Stored before JoiningRaid runs, because JoiningRaid reads the room from raidCache.
			ClientData.instance.raidCache = randomRoom;
		
			// Driven inline, so the connecting page is closed below only after the whole join flow
			// has finished.
			IEnumerator joining = JoiningRaid();
			while(joining.MoveNext())
			{
				yield return joining.Current;
			}
			
		}
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}
}
