/*
 * Drives a lobby social panel that shows one of two views as cards under a single UIGrid: chat
 * posts for a numbered room or a private thread, or a list of friends and invitations. ChangeRoom
 * sets the title and target, then CommitRoom saves a new room on the server and UpdateRoom fetches
 * the posts again. Posting sends a comment and also ends in UpdateRoom. Fetched posts land in
 * PostCache, assets are preloaded, and then Gen rebuilds the cards. Both views share the Cards
 * list and the grid, so each rebuild destroys whatever cards the previous view left.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SNSPanel : MonoBehaviour {
	
	public GameObject ChatObjectPrefab;
	public GameObject FriendObjectPrefab;

	/// <summary>
	/// Last fetched posts, replaced whole by each successful Fetch and read by Gen, which uses its
	/// Length, so it must be set before Gen runs.
	/// </summary>
	public ChatPostObject[] PostCache;
	/// <summary>
	/// Holds both chat and friend cards; every rebuild destroys and clears it, so a card not added
	/// here would survive a change of view.
	/// </summary>
	public List<SNSCardObject> Cards;

	public UIGrid Grid;
	public SpringPanel SpringPanel;
	
	public PostInputPanel PostInputPanel;
	public AddFriendPanel addFriendPanel;
	public ChangeRoomPanel ChangeRoomPanel;
	
	public UILabel RoomNumber;
	
	/// <summary>
	/// Null means the public room view; non-null means a private thread with that user, and both
	/// updateRoom and posting then send room -1 plus this target.
	/// </summary>
	private string CurrentTargetUID;
	
	public void OpenChangeRoom()
	{
		SystemSFX.GetInstance().Play("SFX/System/tip");
		this.ChangeRoomPanel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// A negative room selects the private thread with currentTargetUID and shows the given title.
	/// A non-negative room shows the localized room caption plus its number, for example room 3
	/// gives the Room caption followed by 3, and clears the target.
	/// </summary>
	public void ChangeRoom(int room, string title = "", string currentTargetUID = null)
	{		
		if (room < 0)
		{
			CurrentTargetUID = currentTargetUID;
			RoomNumber.text = title;
		}
		else
		{
			RoomNumber.text = Caption.Get("Room") + room.ToString();
			CurrentTargetUID = null;
		}
		StartCoroutine(CommitRoom(room));
	}
	
	/// <summary>
	/// Only a real change of room is sent to the server; negative rooms and the current room go
	/// straight to UpdateRoom. On failure the stored room keeps its old value but posts and the
	/// guild view are still refreshed, so the list shows the old room.
	/// </summary>
	IEnumerator CommitRoom(int room)
	{
		Debug.Log("Commit Room");
		//Commit
		if (room < 0 || ClientData.instance.UserData.room == room)
		{
			UpdateRoom();
			yield break;
		}
		
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("room", room);
		ServerResponseObject sro = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("CommitRoom", param, sro));
		if (sro.IsFailed)
		{
			LobbyMode.instance.MessageBox.Show("Error", sro.Result);
		}
		else
		{
			ClientData.instance.UserData.room = room;
		}
		
		UpdateRoom();
		LobbyMode.instance.RefreshGuild();
	}
	
	/// <summary>
	/// Parents a new chat card under the grid and resets its scale to 1, because setting the parent
	/// keeps world scale. The face is built from the avatar fields when an avatar is given,
	/// otherwise from the id alone. The card is added to Cards so the next rebuild removes it.
	/// </summary>
	public ChatObject GenCard(int id, AvatarObject ao = null)
	{
		GameObject ins = Instantiate(ChatObjectPrefab) as GameObject;
        ins.transform.parent = Grid.transform;
		ins.transform.localScale = new Vector3(1f, 1f, 1f);
		ChatObject co = ins.GetComponent<ChatObject>();
		co.parent = this;
		co.ao = ao;
        
		if (ao != null)
		{
			co.Face.Setup(ao.gender,ao.faceID,ao.hairID,ao.eyesColorID,ao.hairColorID,ao.skinColorID);
		}
		else
		{
			co.Face.Setup(id);
		}
		
		Cards.Add(co);
        return co;
	}
	
	/// <summary>
	/// Springs the scroll view to a fixed offset near the top; it is called after every change to
	/// the card set so the list starts from its first card.
	/// </summary>
	public void ResetScrollPostion()
	{
        SpringPanel.target = new Vector3(0f, -32f, 0f);
        SpringPanel.enabled = true;
	}
	
	/// <summary>
	/// Rebuilds the chat view from PostCache in post order, one card per post, after destroying all
	/// existing cards.
	/// </summary>
	public void Gen()
	{
		if (Cards == null)
		{
			Cards = new List<SNSCardObject>();
		}
		
		foreach(SNSCardObject ins in Cards)
		{
			Destroy(ins.gameObject);
		}
		Cards.Clear();
		
		int count = PostCache.Length;
		
		for(int i=0; i<count; i++)
		{
            ChatObject co;
			// Posts whose first team id is below 2000 pass their avatar data so the face is drawn
			// from it; others draw the face from that id alone.
			if (PostCache[i].team[0] < 2000)
				co = GenCard(PostCache[i].team[0], PostCache[i].avatarInfo);
			else
				co = GenCard(PostCache[i].team[0]);
			co.Name.text = PostCache[i].name;
            co.Msg.text = PostCache[i].msg;
            System.DateTime createDate = new System.DateTime();
            // createdAt must parse as a date; a malformed value makes Parse throw and stops the
            // rebuild partway through.
            createDate = System.DateTime.Parse(PostCache[i].createdAt);
			co.Lv = PostCache[i].lv;
			co.UID = PostCache[i].userID;
			// Shows the abbreviated month and day followed by the short time, both in the current
			// culture.
			co.Date.text = string.Format("{0:MMM d}", createDate) + " " + string.Format("{0:t}", createDate);
            // Naming cards by index keeps them in post order, since UIGrid sorts children by name.
            // Indices are zero-padded to the same width so the string order matches the numeric order.
            co.gameObject.name = i.ToString().PadLeft(count.ToString().Length, '0');
		}
		// The grid lays out its children on its next update, once all cards are in place.
		Grid.repositionNow = true;
		ResetScrollPostion();
	}
	
	/// <summary>
	/// Stops any running refresh before starting a new one, so only the latest refresh fills
	/// PostCache; stopping by name works because the coroutine is also started by name.
	/// </summary>
	public void UpdateRoom()
	{
		StopCoroutine("updateRoom");
		StartCoroutine("updateRoom");
	}
	
	/// <summary>
	/// First marks newPost events as seen on the server; whether that succeeds or not, it then
	/// fetches the posts for the room or private target.
	/// </summary>
	IEnumerator updateRoom()
	{
		LobbyMode.instance.LoadingPanel.Show();
		
		Dictionary<string, object> param = new Dictionary<string, object>();
		
		//CommitEvent
		string[] eventNames = new string[]
		{
			"newPost"
		};
		param.Add("UID", ClientData.instance.LocalDataCache.seqID);
		param.Add("eventNames", eventNames);
		ServerResponseObject SRO = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("CommitEvent", param, SRO));
		if (SRO.IsFailed)
		{
			Debug.Log("CommitEvent Background Is Faulted!");
		}
		else
		{
			// On success the local event queue is rebuilt without newPost entries, keeping every
			// other event type, and the newPost flag is set.
			List<EventQueueObject> changeList = ClientData.instance.UserData.eventQueue;
			ClientData.instance.UserData.eventQueue = new List<EventQueueObject>();
			foreach(EventQueueObject eventObj in changeList)
			{
				if (eventObj.type != "newPost")
				{
					ClientData.instance.UserData.eventQueue.Add(eventObj);
				}
			}
			
			ClientFlag.Set("newPost", 1);
			
			Debug.Log("CommitEvent Background OK!");
		}
		
		param = new Dictionary<string, object>();
		
		if (CurrentTargetUID == null)
		{
			param.Add("room", ClientData.instance.UserData.room);
		}
		else
		{
			param.Add("room", -1);
			param.Add("target", CurrentTargetUID);
		}
		
		ServerResponseObject sro = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("Fetch", param, sro));
		if (sro.IsFailed)
		{
			// A failed fetch leaves PostCache and the existing cards as they were.
			LobbyMode.instance.MessageBox.Show("Error", string.Empty);
			LobbyMode.instance.LoadingPanel.Close();
		}
		else
		{
			string result = sro.Result;
			Debug.Log(result);
			LobbyMode.instance.LoadingPanel.Close();
			// PostCache is replaced before PreLoadSNSPanel receives this panel, and Gen runs only
			// after loading reports done.
			PostCache = LitJson.JsonMapper.ToObject<ChatPostObject[]>(result);
			
			CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadSNSPanel(this));
			LobbyMode.instance.UpdateWindowObject.Message(Caption.Get("pre_download_data"), -1f);
			LobbyMode.instance.UpdateWindowObject.Open();
			// Polls every 0.1 s until the asset manager reports done, updating the progress
			// message each time; there is no time limit on this loop.
			while (true)
			{
				yield return new WaitForSeconds(0.1f);
				if (AssetManager.GetInstance().DoneLoading()) break;
				LobbyMode.instance.UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), -1f);
			}
			
			yield return new WaitForSeconds(0.2f);
			Gen();
			yield return new WaitForSeconds(0.3f);
			LobbyMode.instance.UpdateWindowObject.Close();
		}
	}
	
	private string postMessage;
	/// <summary>
	/// The message goes into a field because the coroutine is started by name without arguments; a
	/// second Post stops the running send and starts over with the new text.
	/// </summary>
	public void Post(string msg)
	{
		postMessage = msg;
		StopCoroutine("posting");
		StartCoroutine("posting");
	}
	
	public void OpenInputBox()
	{
		this.PostInputPanel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Breaks right after removing, so the foreach never continues over the modified list.
	/// </summary>
	public void RemoveCard(SNSCardObject ins)
	{
		foreach(SNSCardObject info in Cards)
		{
			if (ins == info)
			{
				Destroy(info.gameObject);
				Cards.Remove(ins);
				Grid.repositionNow = true;
				ResetScrollPostion();
				break;
			}
		}
	}
	
	/// <summary>
	/// Deactivates the card but keeps it in Cards, so it is still destroyed on the next rebuild.
	/// </summary>
	public void HideCard(SNSCardObject ins)
	{
		foreach(SNSCardObject info in Cards)
		{
			if (ins == info)
			{
				info.gameObject.SetActive(false);
				Grid.repositionNow = true;
				ResetScrollPostion();
				break;
			}
		}
	}
	
	/// <summary>
	/// Sends the message with either the room or the private target, the main unit's level, the
	/// avatar data and the team, then refreshes the posts on success.
	/// </summary>
	IEnumerator posting()
	{
		LobbyMode.instance.LoadingPanel.Show();
		
		Dictionary<string, object> param = new Dictionary<string, object>();

		param.Add("userID", ClientData.instance.LocalDataCache.seqID);
		param.Add("msg", postMessage);
		param.Add("name", ClientData.instance.AvatarData.name);
		if (CurrentTargetUID != null)
		{
			//Private
			param.Add("target", CurrentTargetUID);
			param.Add("room", -1);
		}
		else
		{
			//Public
			param.Add("room", ClientData.instance.UserData.room);
		}
		
		// Find returns null when no unit passes IsMyMainUnit, so this expects the player to own a
		// main unit before posting.
		UnitObject SwordOne = ClientData.instance.UserData.units.Find(UO => UnitDataObject.IsMyMainUnit(UO.id));
		param.Add("lv", SwordOne.lv);
		
		param.Add("avatarInfo", ClientData.instance.AvatarData);
		param.Add("team", ClientData.instance.UserData.GetTeamList(-1));
		
		ServerResponseObject SRO = new ServerResponseObject();
		yield return StartCoroutine(ServerUtil.RESTCall("PostComment", param, SRO));
		if (SRO.IsFailed)
		{
			LobbyMode.instance.MessageBox.Show(Caption.Get("Net_Error"), Caption.Get("Cant_Send_Msg"));
			LobbyMode.instance.LoadingPanel.Close();
		}
		else
		{
			LobbyMode.instance.LoadingPanel.Close();
			LobbyMode.instance.MessageBox.Show(Caption.Get("Send_Msg"), Caption.Get("PostSuc"));
			UpdateRoom();
		}
	}
	
	/// <summary>
	/// Each time the panel is shown it resets to the public room view and refreshes it.
	/// </summary>
	void OnEnable()
	{
		CurrentTargetUID = null;
		UpdateRoom();
		
		RoomNumber.text = Caption.Get("Room") + ClientData.instance.UserData.room.ToString();
		addFriendPanel.isLobbyMode = true;
	}
	
	public void OpenFriendList()
	{
		SystemSFX.GetInstance().Play("SFX/System/tip");
		UpdateFriendList();
	}
	
	/// <summary>
	/// Same restart pattern as UpdateRoom: only the latest friend list build keeps running.
	/// </summary>
	public void UpdateFriendList()
	{
		StopCoroutine("updateFriendList");
		StartCoroutine("updateFriendList");
	}
	
	/// <summary>
	/// Builds one ID list with invitation senders first and current friends after them, fetches
	/// user data and avatars for all of them, then makes one friend card per ID.
	/// </summary>
	IEnumerator checkNewFriend()
	{
		Dictionary<string, object> param = new Dictionary<string, object>();

		ServerResponseObject SRO = new ServerResponseObject();	
		yield return StartCoroutine(ServerUtil.RESTCall("CheckInvitation", param, SRO));
		if (SRO.IsFailed)
		{
			Debug.Log("checkNewFriend Failed");
			yield break;
		}
		else
		{
			string result = SRO.Result;
			Debug.Log("checkNewFriend :" + result);
			InvitationObject[] invitations = LitJson.JsonMapper.ToObject<InvitationObject[]>(result);

			List<string> queryIDList = new List<string>();
			
			int count = invitations.Length;
			for (int i=0; i<count; i++)
			{
				queryIDList.Add(invitations[i].owner);
			}
			
			count = ClientData.instance.UserData.friends.Count;
			Debug.Log("Friend Couunt:" + count);
			for (int i=0; i<count; i++)
			{
				queryIDList.Add(ClientData.instance.UserData.friends[i]);
			}
			
			// With neither invitations nor friends there is nothing to fetch and no card is made.
			if (queryIDList.Count == 0)
				yield break;
			
			// Each fetch is advanced by hand: both take their first step before either is drained,
			// then each is run to its end in turn.
			IEnumerator fetchUserData = ClientData.instance.FetchUserData(queryIDList, ManageFriendsPage.friendIgnoreArr);
			if (fetchUserData.MoveNext())
				yield return fetchUserData.Current;
			ServerResponseObject sro = new ServerResponseObject();
			IEnumerator fetchAvatar = ClientData.instance.FetchAvatar(queryIDList, sro);
			if (fetchAvatar.MoveNext())
				yield return fetchAvatar.Current;
			
			while (fetchUserData.MoveNext())
				yield return fetchUserData.Current;
			while (fetchAvatar.MoveNext())
				yield return fetchAvatar.Current;
			
			for (int i=0; i<queryIDList.Count; i++)
			{
				UserDataObject uo = ClientData.instance.GetUserDataWithUID(queryIDList[i]);
				AvatarObject ao = ClientData.instance.GetAvatarWithUID(queryIDList[i]);
				
				// IDs without a team list are skipped and get no card.
				List<int> team = uo.GetTeamList(-1);
				if (team == null)
					continue;
				
				FriendObject fo;
				
				// When the lead unit is a main unit the card draws the avatar face, otherwise the
				// face of that unit id.
				if (UnitDataObject.IsMyMainUnit(team[0]))
				{
					fo = FriendGenCard(team[0], ao);
				}
				else
				{
					fo = FriendGenCard(team[0]);
				}
				
				// Level comes from the unit matching the lead id; with no match Lv keeps its
				// previous value.
				foreach(UnitObject unitObj in uo.units)
				{
					if (unitObj.id == team[0])
					{
						fo.Lv = unitObj.lv;
					}
				}
				
				fo.AvatarName = ao.name;
				
				// IDs not yet in the friend list are pending invitations and get accept and reject
				// buttons with the invitation text. Because invitations come first in queryIDList,
				// index i here matches invitations[i].
				if (!ClientData.instance.UserData.friends.Contains(queryIDList[i]))
				{
					fo.Name.text = Caption.Get("From") + ao.name + Caption.Get("Request");
					fo.UID = queryIDList[i];
					
					fo.parent = this;
					
					fo.LeftLabel.text = invitations[i].message;
					fo.RightLabel.text = string.Empty;
					
					fo.AcceptButton.gameObject.SetActive(true);
					fo.RejectButton.gameObject.SetActive(true);
					fo.ChannelButton.gameObject.SetActive(false);
					fo.DeleteButton.gameObject.SetActive(false);
				}
				else
				{
					// For example level 12 gives "Lv.12 " followed by the avatar name.
					fo.Name.text = "Lv." + fo.Lv.ToString() + " " + ao.name;
					fo.UID = queryIDList[i];
					fo.parent = this;
					
					fo.LeftLabel.text = string.Empty;
					fo.RightLabel.text = string.Empty;
					
					fo.AcceptButton.gameObject.SetActive(false);
					fo.RejectButton.gameObject.SetActive(false);
					fo.ChannelButton.gameObject.SetActive(true);
					fo.DeleteButton.gameObject.SetActive(true);
				}
			}
		}
		
		yield break;
	}
	
	/// <summary>
	/// Clears the shared cards, refreshes user data so the friend list is current, builds the
	/// friend cards, and repositions the grid once at the end.
	/// </summary>
	IEnumerator updateFriendList()
	{
		LobbyMode.instance.LoadingPanel.Show();
		if (Cards == null)
		{
			Cards = new List<SNSCardObject>();
		}
		
		foreach(SNSCardObject ins in Cards)
		{
			Destroy(ins.gameObject);
		}
		Cards.Clear();
		yield return StartCoroutine(LobbyMode.instance.UpdateUserData());
		yield return StartCoroutine(checkNewFriend());

		Grid.repositionNow = true;
		ResetScrollPostion();
		
		LobbyMode.instance.LoadingPanel.Close();
	}
	
	/// <summary>
	/// Same as GenCard but for friend cards, and it leaves parent unset; checkNewFriend assigns it.
	/// </summary>
	public FriendObject FriendGenCard(int id, AvatarObject ao = null)
	{
		GameObject ins = Instantiate(FriendObjectPrefab) as GameObject;
        ins.transform.parent = Grid.transform;
		ins.transform.localScale = new Vector3(1f, 1f, 1f);
		FriendObject co = ins.GetComponent<FriendObject>();
		
		co.ao = ao;
        
		if (ao != null)
		{
			co.Face.Setup(ao.gender,ao.faceID,ao.hairID,ao.eyesColorID,ao.hairColorID,ao.skinColorID);
		}
		else
		{
			co.Face.Setup(id);
		}
		
		Cards.Add(co);
        return co;
	}
	
	public void Close()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		
        this.gameObject.SetActive(false);
		LobbyMode.instance.CloseMsgBox(null);
	}
	
	void Update()
	{
		
	}
	
	public void AddFriendPopup()
	{
		addFriendPanel.gameObject.SetActive(true);
	}
}
