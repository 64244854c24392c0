/*
 * Runs a chat screen that lists recent posts for a numbered room from 1 to 999, or for a direct
 * conversation with one target user, lets the player post with a cooldown, and sends friend
 * requests from a post's card. Opening the page runs updateRoom, which marks "newPost" events as
 * seen on the server, drops them from the local event queue, fetches posts, waits for assets to
 * preload and rebuilds the cards through Gen and GenCard. ChangeRoom picks room or conversation
 * mode and passes to CommitRoom, which saves a new room on the server before SetupChatRoom reopens
 * the first tab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ChatRoomPage : UIFramePage 
{
	/// <summary>
	/// Friend-request target set by SendMakeFriendRequest and read by adding; being static, it is
	/// shared by every instance of this page.
	/// </summary>
	public static string TargetUID = string.Empty ;

	public UIScrollView TheScroll;
	public UIGrid TheGrid;
	public GameObject ChatCardPrefab;
	public GameObject ChatMyCard;
	public UIInput InputBox;
    public UILabel RoomNumber;

    public TabPage tab;

	/// <summary>
	/// Posts from the last Fetch, parsed from JSON; Gen walks it from the last entry backwards.
	/// </summary>
	public ChatPostObject[] PostCache;
	/// <summary>
	/// Null means room chat; otherwise Fetch and PostComment send this UID as "target" with room
	/// -1.
	/// </summary>
	string CurrentTargetUID;
	/// <summary>
	/// Cap on the cards Gen builds: with 150 posts only indexes 149 down to 50 get a card.
	/// </summary>
	public static int MaxChatCard = 100;

	public List<FriendCard> Cards;

	/// <summary>
	/// Minimum seconds between two accepted posts, checked in CheckCanComment.
	/// </summary>
	public static double commentGap = 30;

	/// <summary>
	/// Starts at DateTime's default minimum, so the first post always passes the gap check; it only
	/// moves forward on an accepted post.
	/// </summary>
	System.DateTime lastCommentTime;

    void Start()
    {
        if(RoomNumber != null)
        {
            RoomNumber.text = Caption.Get("Room") + ClientData.instance.UserData.room.ToString();
        }
        // The room-change dialog is looked up once by its URL; AskChangeRoom logs an error and
        // does nothing if it is still missing.
        if(AskRoomPage == null)
        {
            UIFramePage page = UIFrameManager.GetPageFromURL("/askchangeroommsg");
            AskRoomPage = page.GetComponent<MessagePage>();
        }
    }

	void Update()
	{
	}
	

	public override void OnOpen (string[] param)
	{
		// Every open refetches the posts for the current room or conversation.
		UpdateRoom();
		base.OnOpen (param);
	}
	
	public override void OnClose ()
	{
		base.OnClose ();
	}
	
	MessagePage AskRoomPage = null;
	public void AskChangeRoom()
	{
        if (AskRoomPage == null)
        {
            Debug.LogError("message page is missing.");
            return;
        }

        // The dialog is prefilled with the saved room; on confirm, empty input falls back to room
        // 10, and int.Parse throws on text that is not a whole number.
        AskRoomPage.Setup(Caption.Get("ChangeRoom"), Caption.Get("ChangeRoom_Tips"),
            (GameObject go) =>
            {
                MessagePage page = go.GetComponent<MessagePage>();
                string newRoomID = page.InputBox.value;
                ChangeRoom(int.Parse(string.IsNullOrEmpty(newRoomID) ? "10" : newRoomID));
            },
            null,
            ClientData.instance.UserData.room.ToString(),
            true);
	}


    /// <summary>
    /// A room below 1 with a target UID switches to a direct conversation labelled with the title;
    /// anything else is room chat, where a room outside 1..999 (say 1200) shows an error and falls
    /// back to the saved room. CommitRoom runs on the shared CoroutineHub rather than on this
    /// component.
    /// </summary>
    public void ChangeRoom(int room , string title = "" , string currentTargetUID = null )
	{
        if(room < 1 && !string.IsNullOrEmpty(currentTargetUID))
        {
            CurrentTargetUID = currentTargetUID;
            RoomNumber.text = title;
        }
        else
        {
            CurrentTargetUID = null;
            if(room < 1 || room > 999)
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("ChangeRoom_Tips"));
                room = ClientData.instance.UserData.room;
            }
            RoomNumber.text = Caption.Get("Room") + room.ToString();
        }
		CoroutineHub.GetInstance().StartCoroutine (CommitRoom (room));
	}
	
	IEnumerator CommitRoom (int room)
	{
		// The server is only called for a valid room that differs from the saved one; conversation
		// mode (room below 1) or an unchanged room goes straight to SetupChatRoom.
		if (room > 0 && room <= 999 && ClientData.instance.UserData.room != room )
		{
			Dictionary<string,object> param = new Dictionary<string, object>();
			param.Add ("room" , room );
			ServerResponseObject sro = new ServerResponseObject ();
			IEnumerator call = ServerUtil.RESTCall("CommitRoom", param , sro);
			while (call.MoveNext())
			{
				yield return call.Current;
			}
			// On failure the saved room stays as it was and the tabs are not reset.
			if( sro.IsFailed)
			{
				BaseLobbyMode.instance.OpenMsg("Error" , sro.Result );
			}
			else
			{
				ClientData.instance.UserData.room = room;
				SetupChatRoom();
			}
		}
		else
		{
			SetupChatRoom();
		}
	}
	
	public void SetupChatRoom()
	{
        // Expects at least three tabs: it closes tabs 1 and 2, then opens the first tab and
        // navigates to its URL.
        if(tab.AllTabs == null || tab.AllTabs[0] == null) return;
        if (tab.AllTabs[1] != null)
        {
            UIFrameManager.CloseURL(tab.AllTabs[1].URL);
        }
            

        if (tab.AllTabs[2] != null)
        {
            UIFrameManager.CloseURL(tab.AllTabs[2].URL);
        }

        tab.openTabA();
        UIFrameManager.GoURL(tab.ActiveTab.URL);
	}
	

	public void SendMsg()
	{
		ButtonSFX.ins.Click ();

		if( !CheckCanComment() )
		{
			return;
		}

		// The text is captured before the input is cleared; restarting "posting" by name cancels a
		// post still in flight.
		postMessage = InputBox.label.text;
        InputBox.value = string.Empty;
		StopCoroutine ("posting");
		StartCoroutine ("posting");
	}

	/// <summary>
	/// Collects every failure into one message, so empty input sent 10 seconds after a post shows
	/// both the word-count and the time-limit text. Rejected attempts do not move lastCommentTime,
	/// so they do not restart the wait.
	/// </summary>
	public bool CheckCanComment()
	{
		if(InputBox == null )
		{
			return false;
		}

		bool canComment = true;
		string tipComment = string.Empty;
		if(string.IsNullOrEmpty(InputBox.value ) || InputBox.value.Length < 1)
		{
			canComment = false;
			tipComment = Caption.Get("SnsErr_WordCountMin");
		}
		else if ( InputBox.value.Length > InputBox.characterLimit )
		{
			canComment = false;
			tipComment = Caption.Get("SnsErr_WordCountMax");
		}

        System.DateTime now = System.DateTime.Now;

        // Elapsed time comes from the local clock's ticks, so changing the device clock shifts the
        // cooldown.
        long elapsedTicks = now.Ticks - lastCommentTime.Ticks;
        System.TimeSpan elapsedSpan = new System.TimeSpan(elapsedTicks);

        if (elapsedSpan.TotalSeconds < ChatRoomPage.commentGap)
		{
			canComment = false;
			tipComment += "\n" + Caption.Get("SnsErr_TimeLimit");
		}

		if(!canComment)
		{
            BaseLobbyMode.instance.OpenMsg(Caption.Get("SnsErr_Title") , tipComment);
		}
		else
		{
			lastCommentTime = now;
		}
		return canComment;
	}


	public MessagePage.Callback doneCallback;
	/// <summary>
	/// Ignores objects without a FriendCard and the player's own cards; an existing friend gets an
	/// error instead of a request.
	/// </summary>
	public void MakeFriend(GameObject go)
	{
        FriendCard fc = go.GetComponent<FriendCard>();

		if(fc == null )
		{
			return;
		}

        if (fc.UID.Equals(ClientData.instance.UserData.UID))
        {
            return;
        }

		ButtonSFX.ins.Click ();

        if (ClientData.instance.UserData.friends.Contains(fc.UID))
		{//With friendship
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), string.Format(Caption.Get("WithFriendship"), fc.FriendNameLabel.text));
			return;
		}

		SendMakeFriendRequest(fc.UID, fc.FriendNameLabel.text, fc.Lv);
	}

    public void SendMakeFriendRequest(string fUID, string fName, int fLV)
    {
        // Kept in the static field because the dialog's confirm callback, SendFriendRequest, takes
        // only the dialog object.
        TargetUID = fUID;

        BaseLobbyMode.instance.OpenInputMsg(string.Format(Caption.Get("AddFriendTip"), fName, fLV), Caption.Get("AddFriendTitle"), SendFriendRequest, doneCallback, Caption.Get("AddFriendPosting"), 30, true);
    }

    public void SendFriendRequest(GameObject go)
    {
        MessagePage page = go.GetComponent<MessagePage>();
        if(page == null)
        {
            Debug.LogWarning("Wrong type. MessagePage is missing");
            return;
        }

        // Falls back to the default request text when the dialog has no input box.
        string giveMsg = page.InputBox != null ? page.InputBox.label.text : Caption.Get("AddFriendPosting");

        StopCoroutine("adding");
        // Started by name so that StopCoroutine("adding") can cancel an earlier request still in
        // flight.
        StartCoroutine("adding", giveMsg);
    }
    IEnumerator adding (string giveMsg = "" )
	{
		// Nothing is sent while no target has been chosen.
		if ( string.IsNullOrEmpty(TargetUID ) )
		{
			yield break ;
		}
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("owner", ClientData.instance.LocalDataCache.seqID);
        param.Add("target", TargetUID);
        param.Add("message", giveMsg);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator call = ServerUtil.RESTCall("Invite", param, SRO);
        while (call.MoveNext())
        {
            yield return call.Current;
        }
        BaseLobbyMode.instance.CloseConnectingPage();
        
        if (SRO.IsFailed)
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Net_Error"), Caption.Get("Cant_Send_Msg"), doneCallback);
        }
        else
        {
            string ResultCode = SRO.Result;
            // Result "2" means the target is the player, "1" means a request is already waiting;
            // any other result is treated as sent. Every non-failed result then refreshes the
            // room.
            if (ResultCode == "2")
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("CanNotBefriendSelf"), doneCallback);
            }
            else if (ResultCode == "1")
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("BefriendWaitForReply"), doneCallback);
            }
            else
            {
                Debug.Log(ResultCode);
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("FriendRequestSent"), doneCallback);
            }
            UpdateRoom();
        }
    }

	public void UpdateRoom ()
	{
		StopCoroutine ("updateRoom");
		StartCoroutine ("updateRoom");
	}

	/// <summary>
	/// Two phases in order: commit the "newPost" event and clear it locally, then fetch and display
	/// posts. A failed commit is only logged and the fetch still runs.
	/// </summary>
	IEnumerator updateRoom ()
	{
        BaseLobbyMode.instance.OpenConnectingPage();
		{
			Dictionary<string,object> param = new Dictionary<string, object>();
			param.Add ("UID", ClientData.instance.LocalDataCache.seqID);
			string[] eventNames = new string[] {"newPost"};
			param.Add ("eventNames" , eventNames);


			ServerResponseObject SRO = new ServerResponseObject ();
			IEnumerator call = ServerUtil.RESTCall("CommitEvent", param , SRO);
			while (call.MoveNext())
			{
				yield return call.Current;
			}
			if (SRO.IsFailed)
			{
				Debug.Log ("CommitEvent Background Is Faulted!");
			}
			else
			{
				// Rebuilds the queue with every event except "newPost", so only those seen events
				// are dropped.
				List<EventQueueObject> oldQueue = ClientData.instance.UserData.eventQueue;
				ClientData.instance.UserData.eventQueue = new List<EventQueueObject> ();

				foreach( EventQueueObject eventObj in oldQueue )
				{
					if( eventObj.type != "newPost")
					{
						ClientData.instance.UserData.eventQueue.Add ( eventObj );
					}
				}

		        ClientFlag.Set("newPost", 1);
		    }
		}
        
        {
			Dictionary<string,object> param = new Dictionary<string, object>();
            // Room chat fetches by room number; a conversation fetches with room -1 and the target
            // UID.
            if (CurrentTargetUID == null)
            {
                param.Add("room", ClientData.instance.UserData.room);
            }
            else
            {
                param.Add("room", -1);
                param.Add("target", CurrentTargetUID);
            }

			ServerResponseObject sro = new ServerResponseObject ();
			IEnumerator call = ServerUtil.RESTCall("Fetch", param, sro);
			while (call.MoveNext())
			{
				yield return call.Current;
			}
			if (sro.IsFailed)
			{
                BaseLobbyMode.instance.CloseConnectingPage();
				// On a failed fetch the existing cards and PostCache are left as they were.
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), string.Empty);
			}
			else
			{
                string SROresult = sro.Result;

                Debug.Log(SROresult);
				PostCache = LitJson.JsonMapper.ToObject<ChatPostObject[]> ( SROresult );


				
				
                // Preloading runs on the hub while this loop polls it each frame. The progress
                // window opens only while a download is partly done and no window is showing, and
                // the loop ends once DoneLoading reports true.
                CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadSNSChatRoom(PostCache));
                while (true)
				{
					yield return null ;
					float downloadProgress = AssetManager.GetInstance().GetDLProgress();
					if(downloadProgress >0 && downloadProgress<1&&!BaseLobbyMode.instance.isWindowOpen())
					{
						BaseLobbyMode.instance.OpenWindowPage(
                            Caption.Get ("pre_download_data"),
                            string.Empty );
					}
					BaseLobbyMode.instance.SetWindowProgress( downloadProgress);
                    BaseLobbyMode.instance.SetWindowMsg( AssetManager.GetInstance().GetPreDownloadNumString());
					if(AssetManager.GetInstance().DoneLoading())
						break;
				}
                yield return null;
                // Cards are built one frame after loading ends, and the window is closed one frame
                // later.
                Gen();
                yield return null;

                if (BaseLobbyMode.instance.isWindowOpen())
                {
                    BaseLobbyMode.instance.SetWindowProgress(1.0f);
                    BaseLobbyMode.instance.CloseWindowPage();
                }
                BaseLobbyMode.instance.CloseConnectingPage();
			}
		}
	}

	/// <summary>
	/// Destroys every existing card, then builds up to MaxChatCard cards from the newest post down.
	/// The player's own posts use the ChatMyCard template and others use ChatCardPrefab. Each card
	/// is named by its post index.
	/// </summary>
	public void Gen()
	{
        if (TheScroll != null)
        {
		TheScroll.ResetPosition();
        }
		if( Cards == null)
		{
			Cards = new List<FriendCard>();
		}
		foreach( FriendCard card in Cards)
		{
			Destroy( card.gameObject );
		}
		Cards.Clear ();

		int pcSize = PostCache.Length;
		for (int i = pcSize - 1 ; i >= 0;i--)
		{
			if(i < pcSize - MaxChatCard)
			{
				break;
			}
			GameObject newChatCard ;
			if( PostCache[i].userID.Equals( ClientData.instance.UserData.UID ) )
			{
				newChatCard = GenCard ( ChatMyCard );
			}
			else
			{
				newChatCard = GenCard ( ChatCardPrefab );
			}
			newChatCard.name = i.ToString ();
			FriendCard card = newChatCard.GetComponent<FriendCard>();
			card.Setup (PostCache [i]);
			Cards.Add ( card );
		}
		// Tells the grid to lay out its new children.
		TheGrid.repositionNow = true;
        if (TheScroll != null)
        {
        TheScroll.ResetPosition();
    }
	}
	/// <summary>
	/// Clones a template under the grid, resets its local transform and activates it, since the
	/// templates may be inactive.
	/// </summary>
	public GameObject GenCard(GameObject cardType)
	{
		GameObject p =  Instantiate (cardType) as GameObject;
		TheGrid.AddChild (p.transform);
		MiscUtilities.ResetLocalTransformation( p.transform );
		p.SetActive (true);
		return p;
	}



	string postMessage = "";
	/// <summary>
	/// Sends the text captured by SendMsg with the room or target, the main unit's level, avatar
	/// and team. On success it drives updateRoom inline, so the connecting page stays up until the
	/// refresh ends.
	/// </summary>
	IEnumerator posting ()
	{
        BaseLobbyMode.instance.OpenConnectingPage();
		Dictionary<string,object> param = new Dictionary<string, object>();
		param.Add ("userID", ClientData.instance.LocalDataCache.seqID);
		param.Add ("msg" , postMessage);
		param.Add ("name", ClientData.instance.AvatarData.name);
        if (CurrentTargetUID != null)
        {
            param.Add("target", CurrentTargetUID);
            param.Add("room", -1);
        }
        else
        {
            param.Add("room", ClientData.instance.UserData.room);
        }
        UnitObject myMainUnit = ClientData.instance.UserData.units.Find(
                                    (UnitObject UO) =>
                                    {
                                        return UnitDataObject.IsMyMainUnit(UO.id);
                                    }
        );

        param.Add("lv", myMainUnit.lv);
		param.Add ("avatarInfo" , ClientData.instance.AvatarData );
		param.Add ("team" , ClientData.instance.UserData.GetTeamList () );

		ServerResponseObject SRO = new ServerResponseObject ();
		IEnumerator call = ServerUtil.RESTCall("PostComment", param, SRO);
		while (call.MoveNext())
		{
			yield return call.Current;
		}
		if (SRO.IsFailed)
		{
            BaseLobbyMode.instance.CloseConnectingPage();
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Net_Error"), Caption.Get("Cant_Send_Msg"));
		}
		else
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Send_Msg"), Caption.Get("PostSuc"));
			// Stepping updateRoom inline rather than through UpdateRoom makes this coroutine wait
			// for the refresh before closing the connecting page.
			IEnumerator refresh = updateRoom ();
			while (refresh.MoveNext())
			{
				yield return null;
			}
            BaseLobbyMode.instance.CloseConnectingPage();
		}
	}
}
