/*
 * Drives a friends-management page that lists either one block of the user's friends or the
 * pending friend requests as cards in a scrolling grid. Opening the page or switching tabs runs
 * updateFriendList, which fills queryIDList with a slice of the friend list or with the owners of
 * fetched invitations. OpenByIDList then fetches user data and avatars for those IDs, rebuilds the
 * cards and sorts them. Deleting, accepting, rejecting or rejecting all calls the server and then
 * reruns updateFriendList. Before that, SetCardPosition records where the affected card sat so the
 * scroll view can be tweened to a matching spot after the rebuild.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class ManageFriendsPage : UIFramePage {

    /// <summary>
    /// Passed as the second argument of every FetchUserData call made for the shown ID lists.
    /// </summary>
    public static string[] friendIgnoreArr = {"PVP", "Stage","Item","Skills","Gold","Gem","Friends","LotteryProbability"}; 
    public enum FriendTab{
        IsFriend,Request
    }
    public SwitchContentPage RightPage;
    /// <summary>
    /// Its selected index picks which block of displayRange friends is listed; tab objects are
    /// named "Tab_" followed by that index.
    /// </summary>
    public SecondTabSwitcher SwitchFirendList;
    public UIScrollView TheScroll;
    public UIGrid TheGrid;
    public GameObject FriendCardPrefab;
    public UILabel SortLabel;
    public UILabel FriendCapLabel;
    public ChatRoomPage chatRoom;
    public UILabel FriendTipLabel;
    public ButtonController sortBtn;
	public UIButton RejectAllBtn;
    /// <summary>
    /// Card whose leader unit is currently marked selected; SelectCard unmarks it before marking
    /// the next one.
    /// </summary>
    public FriendCard ActiveFriend;
    /// <summary>
    /// Cards created by the last rebuild; clearList destroys their GameObjects and empties the
    /// list.
    /// </summary>
    public List<FriendCard> Cards;
    
    /// <summary>
    /// 0 lists friends and 1 lists invitations, chosen in OnOpen from the page URL.
    /// </summary>
    int secondTab;
    /// <summary>
    /// -1 until the first list build, which sets it to 0; later builds set it to the number of
    /// queried IDs. OpenByIDList uses it to choose how the scroll view moves.
    /// </summary>
    int newLength = -1;
    /// <summary>
    /// Null while friends are listed; holds the parsed CheckInvitation result in request mode, and
    /// its nullness drives the RejectAll button and the empty-list tip text.
    /// </summary>
    InvitationObject[] invitations;
    /// <summary>
    /// Index in queryIDList of the card last deleted, accepted or rejected, with the scroll
    /// position at that moment in lastPosition.
    /// </summary>
    int cardPosition;
    Vector3 lastPosition;
    List<string> queryIDList;

    /// <summary>
    /// Friends shown per tab; with 45 friends, tabs 0, 1 and 2 hold indices 0-19, 20-39 and 40-44.
    /// </summary>
    int displayRange {
        get {
            return 20;
        }
    }

    void Start()
    {
        // Only fills in the Level key when no sorting key is set yet.
        if(string.IsNullOrEmpty(sortingKey))
        {
            sortingKey = "Level";
            RefreshSortCap();
            if(SortLabel != null)
                SortLabel.text = sortCap;
        }
    }

    void Update()
    {
        // Runs every frame, so the label follows friend count and cap changes without explicit
        // refreshes.
        UpdateFriendCap();
    }

    public override void OnOpen(string[] param) {
        if (RightPage != null)
            UIFrameManager.GoURL(RightPage.URL + "sns/");
        // Only this exact URL lists friends; any other URL opens the request list.
        if (URL == "/managefriendspage/")
            secondTab = 0;
        else
            secondTab = 1;

        RightPage.SetupPortraits(3000);
        // The list build starts before base.OnOpen runs.
        openFriendList();
        base.OnOpen (param);
    }

    public override void OnClose() {
        if (RightPage != null)
            UIFrameManager.CloseURL(RightPage.URL);
        base.OnClose();
    }

    void UpdateFriendCap()
    {
        if(FriendCapLabel != null)
            FriendCapLabel.text = ClientData.instance.UserData.friends.Count.ToString() + "/" + ClientData.instance.UserData.friendCap.ToString();
    }

    public void SetFriendList(GameObject tab) {
        // A tab named "Tab_2" gives idx 2; a non-numeric suffix makes int.Parse throw.
        string name = tab.name.Substring("Tab_".Length);
        int idx = int.Parse(name);
        // Clicking the already selected tab does nothing, so no rebuild or server call happens.
        if (SwitchFirendList.GetTabIdx() == idx) return;
        SwitchFirendList.selectTab_Idx(tab);
        openFriendList();
    }

    public void openFriendList() {
        StopCoroutine("updateFriendList");
        StartCoroutine(updateFriendList(true));
    }

    public void clearList() {

        // Creates the list on first use, so callers never see it null afterwards.
        if (Cards == null) Cards = new List<FriendCard>();
        foreach (FriendCard obj in Cards) {
            Destroy(obj.gameObject);
        }
        Cards.Clear();
    }

    /// <summary>
    /// Builds queryIDList for the current mode, then drives OpenByIDList inside this coroutine and
    /// closes the connecting page only if it opened it. Callers that already show a connecting page
    /// pass false.
    /// </summary>
    IEnumerator updateFriendList(bool needConnectingPage) {
        if (needConnectingPage)
            BaseLobbyMode.instance.OpenConnectingPage();
        queryIDList = new List<string>();
        invitations = null;
        if (secondTab == 0 && SwitchFirendList != null) {
            // Disables tabs past the last filled block: 45 friends gives 45/20+1 = 3, remainder 5,
            // so tabs from 3 on are disabled; 40 friends gives 3, remainder 0, so 2; 0 friends
            // gives 0.
            int disableIdx = ClientData.instance.UserData.friends.Count / displayRange + 1;
            if (ClientData.instance.UserData.friends.Count % displayRange == 0)
                disableIdx -= 1;
            SwitchFirendList.SetDisableStartIdx(disableIdx);
            for (int i = 0; i < ClientData.instance.UserData.friends.Count; ++i) {
                // Keeps indices in [tab*20, (tab+1)*20); tab 1 takes friends 20 to 39.
                if(i >= SwitchFirendList.GetTabIdx() * displayRange && i < (SwitchFirendList.GetTabIdx() + 1) * displayRange){
                    queryIDList.Add(ClientData.instance.UserData.friends[i]);
                }
            }
        } else if (secondTab == 1) {
            Dictionary<string, object> param = new Dictionary<string, object>();
            ServerResponseObject SRO = new ServerResponseObject();
            IEnumerator e2 = ServerUtil.RESTCall("CheckInvitation", param, SRO);
            while (e2.MoveNext()) yield return e2.Current;
            // On failure the old cards stay on screen and no rebuild happens.
            if (SRO.IsFailed){
                Debug.Log("checkNewFriend Failed");
                if (needConnectingPage)
                    BaseLobbyMode.instance.CloseConnectingPage();
                yield break;
            }
            // Owners are added in invitation order, so queryIDList[i] and invitations[i] refer to
            // the same request; OpenByIDList relies on this to attach messages.
            invitations = LitJson.JsonMapper.ToObject<InvitationObject[]>(SRO.Result);
            for (int i = 0; i < invitations.Length; ++i) {
                queryIDList.Add(invitations[i].owner);
            }
        }
        // The button is shown only after a successful invitation check.
        RejectAllBtn.gameObject.SetActive(invitations != null);
        if (newLength == -1)
            newLength = 0;
        else
            newLength = queryIDList.Count;

        IEnumerator re = OpenByIDList();
        while (re.MoveNext()) yield return re.Current;
        RightPage.CloseDisplayObject();
        if(needConnectingPage)
            BaseLobbyMode.instance.CloseConnectingPage();
    }
    /// <summary>
    /// Replaces all cards with ones for queryIDList, then sorts them and moves the scroll view
    /// toward where the removed card was.
    /// </summary>
    IEnumerator OpenByIDList() {
        clearList();
        // The tip shows only for an empty list, and its text depends on whether requests or
        // friends are listed.
        FriendTipLabel.gameObject.SetActive(queryIDList.Count == 0);
        if(invitations != null)
        {
            FriendTipLabel.text = Caption.Get("NoFriendRequestTips");
        }
        else
        {
            FriendTipLabel.text = Caption.Get("NoFriendTips");
        }
        if (queryIDList.Count == 0) yield break;
        IEnumerator e = ClientData.instance.FetchUserData(queryIDList, friendIgnoreArr);
        ServerResponseObject sro = new ServerResponseObject();
        IEnumerator e2 = ClientData.instance.FetchAvatar(queryIDList, sro);
        // Because || short-circuits, e2 is advanced only after e reports false; each pass yields
        // both Current values.
        while (e.MoveNext() || e2.MoveNext()){
            yield return e.Current;
            yield return e2.Current;
        }
        if (TheScroll != null)
            TheScroll.ResetPosition();
        Dictionary<string, string> DisplayMsgList = new Dictionary<string, string>();
        for (int i = 0; i < queryIDList.Count; ++i) {
            UserDataObject uo = ClientData.instance.GetUserDataWithUID(queryIDList[i]);
            AvatarObject ao = ClientData.instance.GetAvatarWithUID(queryIDList[i]);
            // IDs without fetched user data or avatar get no card.
            if (uo == null || ao == null) continue;
            FriendCard fc = FriendGenCard();
            // Keeps the invitation message for IDs that are not yet friends, using the matching
            // index and only the first entry per ID.
            if (!ClientData.instance.UserData.friends.Contains(queryIDList[i]) && invitations != null && i < invitations.Length &&
                invitations[i] != null && !DisplayMsgList.ContainsKey(queryIDList[i]))
                DisplayMsgList.Add(queryIDList[i], invitations[i].message);
            bool setupSuccess = fc.Setup(queryIDList[i], ao, true, uo, string.Empty);
            if (setupSuccess)
                Cards.Add(fc);
            else
                Debug.LogWarning("create fail: UID="+queryIDList[i]);
        }
        TheGrid.repositionNow = true;

        if (TheScroll != null)
            TheScroll.ResetPosition();

        // Example: with 5 IDs and the removed card at index 4, the first branch tweens to
        // lastPosition.y minus one cell height.
        if(newLength > 2 && cardPosition >= (newLength-1)) // 如果Sns取回來的List長度扣掉回應卡是 >2, 且刪除的那一張卡是在最底的卡, 則讓刪除的卡的位置抽開
            EnforceResetPosition(false, Mathf.FloorToInt(lastPosition.y - TheGrid.cellHeight), true);
        else if(newLength > 2) // 如果Sns取回來的List長度扣掉回應卡是 >2, 且刪除的那一張卡不是在最底的卡, 則讓剛剛刪除的那一張卡取代他 並將清單往上拉
            EnforceResetPosition(true, Mathf.FloorToInt(lastPosition.y));
        else
            EnforceResetPosition(false);

        // Messages are written after sorting because GetSortIndex overwrites each card's message
        // with the sort caption.
        SortUnit();
        for (int i = 0; i < Cards.Count; i++)
        {
            if (DisplayMsgList.ContainsKey(Cards[i].UID))
                Cards[i].RefreshMsg(DisplayMsgList[Cards[i].UID]);
        }
    }

    IEnumerator checkNewFriend() {
        clearList();
        Dictionary<string, object> param = new Dictionary<string, object>();
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("CheckInvitation", param, SRO);
        while (e.MoveNext()) yield return e.Current;
        if (SRO.IsFailed)
            Debug.Log("checkNewFriend Failed");
        else {
            string result = SRO.Result;
            invitations = LitJson.JsonMapper.ToObject<InvitationObject[]>(result);

            queryIDList = new List<string>();
            int count = invitations.Length;
            for (int i = 0; i < count; ++i) {
                queryIDList.Add(invitations[i].owner);
            }
            count = ClientData.instance.UserData.friends.Count;
            for (int i = 0; i < count; ++i) {
                queryIDList.Add(ClientData.instance.UserData.friends[i]);
            }

            if (queryIDList.Count == 0) yield break;
            e = ClientData.instance.FetchUserData(queryIDList, friendIgnoreArr);
            if (e.MoveNext()) yield return e.Current;
            ServerResponseObject sro = new ServerResponseObject();
            IEnumerator e2 = ClientData.instance.FetchAvatar(queryIDList, sro);
            if (e2.MoveNext()) yield return e2.Current;

            while (e.MoveNext()) yield return e.Current;
            while (e2.MoveNext()) yield return e2.Current;

            if (TheScroll != null)
                TheScroll.ResetPosition();

            for (int i = 0; i < queryIDList.Count; ++i) {
                UserDataObject uo = ClientData.instance.GetUserDataWithUID(queryIDList[i]);
                AvatarObject ao = ClientData.instance.GetAvatarWithUID(queryIDList[i]);
                if (uo == null || ao == null) continue;
                FriendCard fc = FriendGenCard();
                string DisplayMsg = string.Empty;
                // Invitation owners come first in queryIDList, so a non-friend at index i matches
                // invitations[i]; friend IDs follow and fail this check.
                if (!ClientData.instance.UserData.friends.Contains(queryIDList[i]))
                    DisplayMsg = invitations[i].message;
                bool createSuccess = fc.Setup(queryIDList[i], ao, false, uo, DisplayMsg);
                if (createSuccess)
                    Cards.Add(fc);
            }
            TheGrid.repositionNow = true;
            if (TheScroll != null)
                TheScroll.ResetPosition();
            SortUnit();
        }
    }

    /// <summary>
    /// Instantiates a card under the grid with a reset local transform; the caller decides whether
    /// to keep it in Cards.
    /// </summary>
    public FriendCard FriendGenCard() {
        GameObject FriendCardObj = Instantiate(FriendCardPrefab) as GameObject;
        TheGrid.AddChild(FriendCardObj.transform);
        FriendCardObj.transform.ResetLocalTransformation();
        FriendCardObj.SetActive(true);
        return FriendCardObj.GetComponent<FriendCard>();
    }
    
    public void DeleteFriend(GameObject friend) {
        ButtonSFX.ins.Cancel();
        FriendCard fc = friend.GetComponent<FriendCard>();
        // The position is recorded before the confirmation dialog so it is set when deleteFriend
        // rebuilds the list.
        SetCardPosition(fc);

        BaseLobbyMode.instance.OpenMsg(Caption.Get("DelFriendshipCaption"), string.Format(Caption.Get("DelFriendship"), fc.FriendNameLabel.text), delegate(GameObject go) {
            CoroutineHub.GetInstance().StartCoroutine(deleteFriend(fc.UID));
        }, null);
    }

    /// <summary>
    /// Whether the call fails or not, user data is refreshed and the list rebuilt so the view
    /// matches the server.
    /// </summary>
    IEnumerator deleteFriend(string UID) {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("target", UID);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("DeleteFriend", param, SRO);
        while (e.MoveNext()) yield return e.Current;
        if (SRO.IsFailed) {
            BaseLobbyMode.instance.OpenMsg("刪除好友", "刪除失敗", null);
        } else {
            string result = SRO.Result;
            Debug.Log(result);
        }
        IEnumerator e3 = BaseLobbyMode.instance.UpdateUserData();
        while (e3.MoveNext()) yield return e3.Current;
        // Passes false because this coroutine already holds the connecting page and closes it
        // afterwards.
        IEnumerator e2 = updateFriendList(false);
        while (e2.MoveNext()) yield return e2.Current;
        BaseLobbyMode.instance.CloseConnectingPage();
    }
    

    public void Sorting()
    {
        // Only proceeds when the sort button's URL points at the sorting page; SortUnit is handed
        // over as the callback.
        if (sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL))
            return;
        BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, SortUnit);
        sortBtn.OnIconClick();
    }

    /// <summary>
    /// Renames each grid child from its sort index, repositions the grid, then gives the shining
    /// effect to the first child only.
    /// </summary>
    public void SortUnit() {
        if (TheScroll != null)
            TheScroll.ResetPosition();

        foreach (Transform child in TheGrid.GetChildList()) {
            FriendCard unitsCard = child.GetComponent<FriendCard>();
            int index = GetSortIndex(unitsCard);
            // Six-digit padding makes text order match numeric order, e.g. index 42 becomes
            // "000042" and sorts before "000100".
            unitsCard.name = string.Format("{0:000000}", index);
        }
        if(SortLabel != null)
            SortLabel.text = sortCap;
        TheGrid.Reposition();
        if (TheGrid.cullUnseen)
            TheGrid.CullContent();

        List<Transform> children = TheGrid.GetChildList();
        for (int i = 0; i < children.Count; i++)
        {
            FriendCard fc = children[i].GetComponent<FriendCard>();
            if (fc == null)
                continue;
            fc.gameObject.SetActive(false);
            fc.gameObject.SetActive(true);
            // The effect is added on demand to the first child's selector and stopped on every
            // other child that has one.
            ShiningSprite shine = fc.LeaderUnit.selector.gameObject.GetComponent<ShiningSprite>();
            if (i == 0)
            {
                if(shine == null)
                    shine = fc.LeaderUnit.selector.gameObject.AddComponent<ShiningSprite>();
                shine.ShiningStarted = true;
                shine.Shining();
            }
            else
                if (shine != null)
                    shine.StopShining();
        }

        if (TheScroll != null)
            TheScroll.ResetPosition();
    }

    /// <summary>
    /// Returns a smaller index for cards that should come first. For Level 30, val becomes 31 and
    /// the index 999968; Level 50 gives 999948, so higher values lead. UnitElem and Seniority are
    /// flipped first, so Seniority 10 gives val 999988 and index 11, putting lower values first.
    /// </summary>
    int GetSortIndex(FriendCard fc) {

        UserDataObject uo = ClientData.instance.GetUserDataWithUID(fc.UID);
        UnitObject uniObj;
        // A main-unit leader is looked up by the main-unit test, any other leader by its unit id.
        if (UnitDataObject.IsMyMainUnit(fc.LeaderUnit.unitID))
            uniObj = uo.units.Find(unitobject => UnitDataObject.IsMyMainUnit(unitobject.id));
        else
            uniObj = uo.GetUnitObjByID(fc.LeaderUnit.unitID);
        if (uniObj == null)
        {
            Debug.LogError("what ???????");
            // Larger than the index of any card whose val is at least 1, so such cards sort after
            // those.
            return 999999;
        }

        int val = -1;
        if (sortingKey.Equals("ID"))
        {
            // Drops the first character of the UID, so "U123" gives 123; a non-numeric rest makes
            // int.Parse throw.
            val = int.Parse(fc.UID.Substring("U".Length));
        }
        else
        {
            val = uniObj.GetPropertyByStr(sortingKey);
        }
        val += 1;
        if (sortingKey.Equals("UnitElem") || sortingKey.Equals("Seniority"))
            val = 999999 - val;


        // The caption plus value is written into the card's message label, replacing any earlier
        // text.
        string display = sortCap + ": ";

        switch (sortingKey)
        {
            case "ID":
                display += fc.UID.Substring("U".Length);
                break;
            case "UnitElem":
                int elemIdx = uniObj.GetPropertyByStr(sortingKey);
                display += Caption.Get("Element_" + elemIdx);
                break;
            case "UnitClass":
                int classIdx = uniObj.GetPropertyByStr(sortingKey);
                display += Caption.Get("class_" + classIdx);
                break;
            case "MoveType":
                int moveIdx = uniObj.GetPropertyByStr(sortingKey);
                display += Caption.Get("MovingType_" + moveIdx);
                break;
            case "Rare":
                UnitDataObject uniData = ClientData.GetUnitData(uniObj.id);
                if (uniData != null)
                    for (int i = 0; i < uniData.rare; i++) display += "★";
                break;
            default:
                display += uniObj.GetPropertyByStr(sortingKey);
                break;
        }
        fc.RefreshMsg(display);
        return 999999 - val;
    }

    public void BuyFriendCap()
	{
        ButtonSFX.ins.Ok();
		// The confirmation dialog's OK callback is buyFriendCap.
		BaseLobbyMode.instance.OpenMsg(Caption.Get("buyFriendCap_title"), Caption.Get("buyFriendCap_Disc"),
																		BaseLobbyMode.instance.buyFriendCap,null);
	}

    public void SelectCard(GameObject go)
    {
        ButtonSFX.ins.Click();
        if(ActiveFriend != null)
            ActiveFriend.LeaderUnit.SelectCard(false);

        RightPage.SetDisplayObject(go);
        ActiveFriend = go.GetComponent<FriendCard>();
        ActiveFriend.LeaderUnit.SelectCard(true);

        // The message label may hold the sort caption or an invitation message, whichever was
        // written last.
        RightPage.SetupSnsContent(ActiveFriend.UID, ActiveFriend.MsgLabel != null ? ActiveFriend.MsgLabel.text : string.Empty);
    }

    public void ChatWitchThisGuy(GameObject go){
        ButtonSFX.ins.Ok();
        FriendCard fc = go.GetComponent<FriendCard>();
        if (fc == null || chatRoom == null) return;
        chatRoom.ChangeRoom(-1, fc.FriendNameLabel.text, fc.UID);
    }

    /// <summary>
    /// Records the card position first so the rebuild after the reply can move the scroll view.
    /// </summary>
    public void Accept(GameObject go) {
        ButtonSFX.ins.Ok();
        FriendCard fc = go.GetComponent<FriendCard>();
        if (fc == null) return;
        SetCardPosition (fc);
        StartCoroutine(ReplyFriend(fc, true));
    }
    
    public void Reject(GameObject go) {
        ButtonSFX.ins.Ok();
        FriendCard fc = go.GetComponent<FriendCard>();
        if (fc == null) return;
        SetCardPosition (fc);
        StartCoroutine(ReplyFriend(fc, false));
    }
    
    /// <summary>
    /// 共用兩個方法, 這個執行這兩個方法共有的東西, 像是開啟連線, 關閉等等
    /// </summary>
    IEnumerator ReplyFriend(FriendCard fc, bool isAccept) {
        BaseLobbyMode.instance.OpenConnectingPage();
        IEnumerator e = ans(isAccept, fc.UID);
        while (e.MoveNext()) yield return e.Current;
        IEnumerator e2 = updateFriendList(false);
        while (e2.MoveNext()) yield return e2.Current;
        RightPage.CloseDisplayObject();
        BaseLobbyMode.instance.CloseConnectingPage();
    }
    
    /// <summary>
    /// Sends a reply of accept or reject for the target UID. On a successful accept, user data is
    /// refreshed so the new friend is in the friend list before the rebuild.
    /// </summary>
    IEnumerator ans(bool isAccept, string UID) {
        Dictionary<string, object> param = new Dictionary<string, object>();
        if (isAccept) {
            param.Add("reply", "accept");
        } else {
            param.Add("reply", "reject");
        }
        param.Add("target", UID);
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("ReplyNewFriend", param, SRO);
        if (isAccept) {
            while (e.MoveNext())
                yield return e.Current;
            if (SRO.IsFailed) {
                // Closes the connecting page before the dialog; ReplyFriend closes it again after
                // the rebuild.
                BaseLobbyMode.instance.CloseConnectingPage();
                // Result "-3" and "-4" select their own captions; any other failure uses
                // FailFriendUnknownTarget.
                if (SRO.Result == "-3")
                    BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("FailFriendMyListFull"), null);
                else if (SRO.Result == "-4")
                    BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("FailFriendTargetListFull"), null);
                else
                    BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("FailFriendUnknownTarget"), null);
            } else {
                string result = SRO.Result;
                Debug.Log(result);
                e = BaseLobbyMode.instance.UpdateUserData();
                while (e.MoveNext())
                    yield return e.Current;
            }
        } else {
            while (e.MoveNext())
                yield return e.Current;
            if (SRO.IsFailed)
                BaseLobbyMode.instance.OpenMsg("Error", "?", null);
        }
    }

	public void RejectAll()
	{
        // With no invitations loaded, only a warning is shown and no server call is made.
        if (invitations == null || invitations.Length == 0)
        {
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"), Caption.Get("SnsRejectAllEmpty_Msg"), null);
            return;
        }
		StopCoroutine("rejectAll");
		StartCoroutine(rejectAll());
	}
	
	IEnumerator rejectAll()
	{
        BaseLobbyMode.instance.OpenConnectingPage();

		Dictionary<string, object> param = new Dictionary<string, object>();
		
		ServerResponseObject SRO = new ServerResponseObject();
		
        IEnumerator e = ServerUtil.RESTCall("RejectAllFriend", param, SRO);
        while (e.MoveNext()) yield return e.Current;
        // The page closes before any error dialog, and the list is rebuilt whether the call failed
        // or not.
        BaseLobbyMode.instance.CloseConnectingPage();
		if (SRO.IsFailed) 
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), string.Format(Caption.Get("error_WithCode"), SRO.Result), null);
		
        e = updateFriendList(true);
        while (e.MoveNext()) yield return e.Current;
        yield break;
	}

    /// <summary>
    /// Tweens the scroll view's local y to finalPositionY and its clipOffset y to minus that over
    /// 0.5 seconds; moving both by opposite amounts keeps the clipped area fixed on screen while
    /// the content shifts. With the default -20, position y becomes -20 and clipOffset y 20.
    /// </summary>
    void EnforceResetPosition(bool donotMove, int finalPositionY = -20, bool bottomObj = false)
    {
        // ResetPosition runs only when neither flag is set.
        if (!donotMove && !bottomObj)
            TheScroll.ResetPosition();
        HOTween.To(TheScroll.transform, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0f, finalPositionY, 0f)).Ease(EaseType.EaseInQuad));
        HOTween.To(TheScroll.GetComponent<UIPanel>(), 0.5f, new TweenParms().Prop("clipOffset", new Vector2(0f, -finalPositionY)).Ease(EaseType.EaseInQuad));
        if (!bottomObj)
            TheGrid.repositionNow = true;
        else
        {
            // For the bottom case the grid is repositioned at once as well as flagged.
            TheGrid.Reposition();
            TheGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// If fc's UID is not found, cardPosition stays 0 and lastPosition keeps its old value; with no
    /// list built yet nothing changes. newLength goes back to 0 here, and the next build replaces
    /// it with the new ID count.
    /// </summary>
    public void SetCardPosition(FriendCard fc) {
        if (queryIDList != null) {
            newLength = 0;
            cardPosition = 0;
            for (int i = 0; i < queryIDList.Count; i++) {
                if (queryIDList[i].Equals(fc.UID)) {
                    cardPosition = i;
                    lastPosition = TheScroll.transform.localPosition;
                    break;
                }
            }
        }
    }
}
