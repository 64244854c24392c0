/*
 * Friend search page. On open it fetches the user's invite code and a server-suggested friend
 * list, and SearchFriends replaces that list with results for a typed ID. Both paths turn a UID
 * list into cards through CreateNewList. It fetches user data and avatars, preloads leader units
 * and adds one FriendCard per user to TheGrid, tracked in searchList. isSuggest and hasResult
 * choose the title and empty-result text. Tapping a card stores TargetUID and opens an input box
 * whose confirmation sends the friend request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SearchFriendsPage : UIFramePage {
    public UIScrollView TheScroll = null;
    public UIGrid TheGrid = null;
    public GameObject CardPrefab = null;
    public UIInput searchFirendInput = null;

    /// <summary>
    /// Cards currently in the grid; clearSearchResultList creates the list on first use.
    /// </summary>
    private List<FriendCard> searchList = null;
    public UILabel ResultTitleLabel = null;
    public bool hasSearchResult = false;
    public UILabel NoneSearchResultLabel = null;

    public GameObject InvitationObj;
    public UILabel MyInviteCodeLabel;
    public UILabel UserIDLabel;
    public bool canUseInviteCode = true;

    /// <summary>
    /// Set by SendMakeFriendRequest and read later by adding, after the message box is confirmed;
    /// empty means nothing is sent.
    /// </summary>
    private string TargetUID = "";

    /// <summary>
    /// Last searched text, inserted into the no-result message.
    /// </summary>
    private string forAnsFUID = string.Empty;

    private bool isSuggest = false;
    private bool hasResult = false;
	// Use this for initialization
	void Start () {
        ClientData.MasterDataSwitcher md = ClientData.GetMasterData();
        // The invite code section is hidden when master data is missing or disallows invitations.
        openInviteCode(md!=null?md.canUseInvitation:false);

    }
	
	// Update is called once per frame
	void Update () {
	
	}

    public override void OnOpen(string[] param)
    {
        GetInviteCode();
        if(!string.IsNullOrEmpty(ClientData.instance.UserData.publicID))
        {
            UserIDLabel.text = ClientData.instance.UserData.publicID;
        }

        // Stopping by name first keeps a reopened page from running two suggestion fetches at
        // once.
        StopCoroutine("getSuggestFriends");
        StartCoroutine("getSuggestFriends");
        base.OnOpen(param);
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    void UpdateResultLabel()
    {
        ResultTitleLabel.text = isSuggest ? Caption.Get("RecommendedFriends_Title") : Caption.Get("SearchFriendResult");
        NoneSearchResultLabel.gameObject.SetActive(!hasResult);

        // Without a result the old cards are destroyed and the text shows the suggestion message
        // or names the searched term.
        if(!hasResult)
        {
            clearSearchResultList();
            NoneSearchResultLabel.text = isSuggest ? Caption.Get("NoneRecommendedFriendsResult") : string.Format(Caption.Get("NoneSearchFriendResult"), forAnsFUID);
        }
    }

    IEnumerator getSuggestFriends()
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        isSuggest = true;

        // The level sent to the server is that of the user's own main unit.
        UnitObject mainUO = ClientData.instance.UserData.units.Find(x => UnitDataObject.IsMyMainUnit(x.id));
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("level", mainUO.GetLv());

        ServerResponseObject SRO = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("SuggestFriends", param, SRO));
        // On failure the result label is updated and the connecting page closed.
        hasResult = !SRO.IsFailed;

        if(SRO.IsFailed)
        {
            UpdateResultLabel();
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }

        // The result is parsed as a JSON array of UID strings.
        List<string> UIDList = LitJson.JsonMapper.ToObject<List<string>>(SRO.Result);

        yield return StartCoroutine(CreateNewList(UIDList, true));

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    public void SearchFriends()
    {
        ButtonSFX.ins.Ok();
        StopCoroutine("searchFriend");
        // The current input text is the search term, and a search still running is stopped first.
        StartCoroutine("searchFriend", searchFirendInput.value);
    }

    IEnumerator searchFriend(string fUID)
    {
        isSuggest = false;
        BaseLobbyMode.instance.OpenConnectingPage();
        // Old cards are cleared before the request; on failure only a log line is written and the
        // labels keep their previous state.
        clearSearchResultList();
        forAnsFUID = fUID;

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("f0", fUID);

        ServerResponseObject sro = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("FetchUserUID", param, sro));

        if (sro.IsFailed)
        {
            Debug.Log("fail");
        }
        else
        {
            List<string> sList = LitJson.JsonMapper.ToObject<List<string>>(sro.Result);
            yield return StartCoroutine(CreateNewList(sList, false));
        }

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    IEnumerator CreateNewList(List<string> UIDList, bool isSuggest)
    {
        // Both fetches fill ClientData.FetchUserDataCache and FetchAvatarCache, which the rest of
        // this method reads.
        yield return StartCoroutine(ClientData.instance.FetchUserData(UIDList, ManageFriendsPage.friendIgnoreArr));
        yield return StartCoroutine(ClientData.instance.FetchAvatar(UIDList, new ServerResponseObject()));

        // An empty cache ends with the no-result text; the connecting page is closed here and
        // again by the caller after this returns.
        if (ClientData.instance.FetchUserDataCache == null || ClientData.instance.FetchUserDataCache.Length < 1)
        {
            hasResult = false;
            UpdateResultLabel();
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }

        // Leader unit ids are collected once each, skipping users without units and main-unit
        // leaders, and preloaded before any card is built.
        List<int> idToPreload = new List<int>();
        foreach (UserDataObject udo in ClientData.instance.FetchUserDataCache)
        {   //預下載
            if (udo.units == null || udo.units.Count < 1) continue;
            UnitObject uo = udo.GetLeader();

            if (uo == null || UnitDataObject.IsMyMainUnit(uo.id))
                continue;

            if (!idToPreload.Contains(uo.id)) idToPreload.Add(uo.id);
        }
        yield return StartCoroutine(AssetManager.GetInstance().PreLoadUnits(idToPreload));

        hasResult = true;
        // Cards from an earlier run are destroyed and the scroll reset before new cards are added.
        clearSearchResultList();
        if(TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
        foreach (UserDataObject udo in ClientData.instance.FetchUserDataCache)
        {
            // A user without units is skipped; the other users still get cards.
            if (udo.units == null || udo.units.Count < 1)
            {
                continue;
            }

            // hasResult is true here, so this only sets the title and hides the no-result label.
            UpdateResultLabel();

            AvatarObject ao = null;
            // The avatar is matched by UID, and ao stays null when the cache has no entry for this
            // user.
            foreach (AvatarObject AVO in ClientData.instance.FetchAvatarCache)
            {
                if (AVO.UID.Equals(udo.UID))
                {
                    ao = AVO;
                    break;
                }
            }

            FriendCard fc = CreateFreindCard();
            // A card whose Setup throws InvalidCastException is destroyed and never stays in
            // searchList.
            try
            {
                fc.Setup(udo.UID, ao, false, udo, string.Empty, true);
                searchList.Add(fc);
            }
            catch (System.InvalidCastException ex)
            {
                Debug.LogWarning("error: " + ex.ToString());
                searchList.Remove(fc);
                fc.gameObject.SetActive(false);
                Destroy(fc.gameObject);
            }
        }

        // The no-result text shows when every user lacked units or every card failed.
        if (searchList.Count < 1)
        {
            hasResult = false;
            UpdateResultLabel();
        }

        TheGrid.repositionNow = true;
        if(TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
        yield break;
    }

    public void MakeFriend(GameObject go)
    {
        ButtonSFX.ins.Ok();
        FriendCard fc = go.GetComponent<FriendCard>();

        // Missing cards and the user's own card are ignored.
        if(fc == null || fc.UID.Equals(ClientData.instance.UserData.UID))
        {
            return;
        }

        //因為創角的自動資料可能導致重複加好友發生Bug，所以加入檢查機制
        if(ClientData.instance.UserData.friends.Contains(fc.UID))
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), string.Format(Caption.Get("WithFriendship"), fc.FriendNameLabel.text), null);
            return;
        }

        SendMakeFriendRequest(fc.UID, fc.FriendNameLabel.text, fc.Lv);
    }

    public void SendMakeFriendRequest(string fUID, string fName, int fLV)
    {
        TargetUID = fUID;
        // SendFriendRequest runs when the box is confirmed and receives the box's GameObject.
        BaseLobbyMode.instance.OpenInputMsg(string.Format(
            Caption.Get("AddFriendTip"), fName, fLV),
            Caption.Get("AddFriendTitle"),
            SendFriendRequest, null,
            Caption.Get("AddFriendPosting"),
            30, true
        );
    }

    public void SendFriendRequest(GameObject go)
    {
        MessagePage mp = go.GetComponent<MessagePage>();
        if(mp == null)
        {
            Debug.LogWarning("Wrong type. MessagePage is missing");
            return;
        }

        // Uses the typed text when the box has an input field, otherwise the default posting
        // caption.
        string msg = (mp.InputBox != null) ? mp.InputBox.label.text : Caption.Get("AddFriendPosting");
        StopCoroutine("adding");
        StartCoroutine("adding", msg);
    }

    IEnumerator adding(string giveMsg = "")
    {
        // Nothing is sent until SendMakeFriendRequest has chosen a target.
        if(string.IsNullOrEmpty(TargetUID))
        {
            yield break;
        }

        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("owner", ClientData.instance.LocalDataCache.seqID);
        param.Add("target", TargetUID);
        param.Add("message", giveMsg);

        ServerResponseObject SRO = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("Invite", param, SRO));
        BaseLobbyMode.instance.CloseConnectingPage();

        if (SRO.IsFailed)
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Net_Error"),
                                            Caption.Get("Cant_Send_Msg"),
                                            null);
        }
        else
        {
            string result = SRO.Result;
            // Result "2" and "1" show the self-request and pending-request errors; any other
            // successful result counts as sent.
            if (result == "2")
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
                                               Caption.Get("CanNotBefriendSelf"),
                                               null);
            }
            else if (result == "1")
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
                                               Caption.Get("BefriendWaitForReply"),
                                               null);
            }
            else
            {
                Debug.Log(result);
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"),
                                               Caption.Get("FriendRequestSent"),
                                               null);
            }
        }
    }

    public void openInviteCode(bool open)
    {
        // Stores the flag and shows or hides the invitation block to match.
        canUseInviteCode = open;
        if(InvitationObj != null)
        {
            InvitationObj.SetActive(canUseInviteCode);
        }
    }

    public void GetInviteCode()
    {
        StopCoroutine("gettingInviteCode");
        StartCoroutine("gettingInviteCode");
    }

    IEnumerator gettingInviteCode()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();

        ServerResponseObject SRO = new ServerResponseObject();
        yield return StartCoroutine(ServerUtil.RESTCall("GetInviteCode", param, SRO));
        BaseLobbyMode.instance.CloseConnectingPage();

        if (SRO.IsFailed)
        {
            // On failure the label shows an error caption built with the raw result.
            MyInviteCodeLabel.text = Caption.Get("error_WithCode", SRO.Result);
        }
        else
        {
            MyInviteCodeLabel.text = SRO.Result;
        }
    }

    public void clearSearchResultList()
    {
        if(searchList == null)
        {
            searchList = new List<FriendCard>();
        }

        // Each card's GameObject is destroyed before the list is emptied.
        foreach(FriendCard fc in searchList)
        {
            Destroy(fc.gameObject);
        }

        searchList.Clear();
    }

    public FriendCard CreateFreindCard()
    {
        // The card is parented to the grid and its local transform reset; the grid isn't
        // repositioned here.
        GameObject go = Instantiate(CardPrefab) as GameObject;
        TheGrid.AddChild(go.transform);
        MiscUtilities.ResetLocalTransformation(go.transform);
        go.SetActive(true);
        return go.GetComponent<FriendCard>();
    }

    public void OpenInviteCodeHint()
    {
        BaseLobbyMode.instance.OpenMsg(Caption.Get("InviteCode"), Caption.Get("InviteCodeMsg_Base"), null);
    }
}
