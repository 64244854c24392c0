using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// Gift box page: it fetches the player's gift list from the server, shows one card per gift in a
/// scrolling grid, and lets the player claim one gift, claim all gifts, or dismiss a unit gift for
/// a reward, refreshing the list and user data after each.
/// </summary>
public class GiftContentPage : UIFramePage
{
    /// <summary>
    /// Static, so every instance shares it; it is only used as the denominator of the cap label,
    /// for example "37/100".
    /// </summary>
    public static int giftMaxCount = 100;

    public SwitchContentPage RightPage;
    public GameObject ActiveSelectCard;
    public UIScrollView TheScroll;
    public UIGrid TheGrid;
    public GameObject giftCardPrefab;
    public UILabel GiftCapLabel;
    /// <summary>
    /// Set in openList from the cached list's count and shown by UpdateGiftCap.
    /// </summary>
    private int giftCount = 0;
    /// <summary>
    /// Created on first use in clearList; holds every card instantiated by openList so the next
    /// rebuild or OnClose can destroy them.
    /// </summary>
    private List<GameObject> CardList;

    /// <summary>
    /// -1 means no list has loaded yet; the first updateGiftList turns it into 0, and later loads
    /// store the new gift count. ReceiveGift and DismissGiftUnit set it to 0 before their request,
    /// so the reload that follows stores the count after the gift is gone. openList then uses the
    /// value to pick a scroll mode.
    /// </summary>
    private int newLength = -1;
    /// <summary>
    /// Index, in the cached list, of the gift last claimed or dismissed; it stays 0 when that gift
    /// is not found.
    /// </summary>
    private int cardPosition = 0;
    /// <summary>
    /// Scroll view local position captured when a gift is acted on, so openList can scroll back
    /// near it after rebuilding.
    /// </summary>
    private Vector3 lastPosition;
    /// <summary>
    /// The gift being claimed or dismissed, shared between the click handler and its coroutine;
    /// cleared after a successful claim or dismissal.
    /// </summary>
    private GiftsListsObject tempGiftObj;

	void Start () 
    {
	}
	
	void Update () {
	    
	}

    /// <summary>
    /// Opens the gift sub-page on the right panel, then starts the list refresh before running the
    /// base open logic.
    /// </summary>
    public override void OnOpen(string[] param)
    {
        // Open page.
        if (RightPage != null)
        {
            UIFrameManager.GoURL(RightPage.URL + "gift/");
            RightPage.SetupPortraitAndGossip(2048, Caption.Get("GiftCap_Hint"));
        }
		
        UpdateGiftList();
        base.OnOpen(param);
    }

    /// <summary>
    /// Closes the right panel's URL, destroys all cards and drops the selected card before the base
    /// close logic runs.
    /// </summary>
    public override void OnClose()
    {
        if (RightPage != null)
        {
            UIFrameManager.CloseURL(RightPage.URL);
        }
        this.clearList();
        ActiveSelectCard = null;

        base.OnClose();
    }

    /// <summary>
    /// Rebuilds the grid from ClientData.instance.giftslistsObj, so the cached list must be filled
    /// before this is called; updateGiftList does that.
    /// </summary>
    public void openList()
    {
        this.clearList();
        if (this.TheScroll != null)
        {
            this.TheScroll.ResetPosition();
        }
        foreach (GiftsListsObject glo in ClientData.instance.giftslistsObj)
        {
            GameObject cardObj = Instantiate(this.giftCardPrefab) as GameObject;
            cardObj.transform.parent = this.TheGrid.transform;
            cardObj.transform.ResetLocalTransformation();
            cardObj.SetActive(true);

            this.CardList.Add(cardObj);
            GiftsCard cardCom = cardObj.GetComponent<GiftsCard>();
            cardCom.Setup(glo);
        }

        this.giftCount = ClientData.instance.giftslistsObj.Count;

        // After a claim or dismissal, newLength is the new count. Example: 6 gifts, the one at
        // index 5 is claimed, the new count is 5, and 5 >= 4, so the view tweens to lastPosition.y
        // minus one cell height. With lastPosition.y 300.7 and a cell height of 120, that is
        // floor(180.7) = 180.
        if (newLength > 2 && cardPosition >= newLength - 1)
        {
            EnforceResetPosition(false, Mathf.FloorToInt(this.lastPosition.y - this.TheGrid.cellHeight), true);
        }
        else if (newLength > 2)
        {
            EnforceResetPosition(true, Mathf.FloorToInt(this.lastPosition.y), false);
        }
        else
        {
            EnforceResetPosition(false, -20, false);
        }
        // Asks the grid to lay out its new children on its next update.
        this.TheGrid.repositionNow = true;
        if (this.TheScroll != null)
        {
            this.TheScroll.ResetPosition();
        }

        // Refreshes the "count/max" label now that giftCount is current.
        UpdateGiftCap();
    }

    /// <summary>
    /// Safe to call before any list exists, because it creates CardList first. Unity's Destroy
    /// takes effect at the end of the frame, so the cards are only removed from the scene then.
    /// </summary>
    public void clearList()
    {
        if (CardList == null)
        {
            CardList = new List<GameObject>();
        }

        foreach (GameObject job in CardList)
        {
            Destroy(job);
        }
        CardList.Clear();
    }

    /// <summary>
    /// Stopping by name first keeps a second refresh from running alongside one started the same
    /// way.
    /// </summary>
    private void UpdateGiftList()
    {
        StopCoroutine("updateGiftList");
        StartCoroutine(updateGiftList(true));
    }

    /// <summary>
    /// Fetches the gift list, preloads the images of the unit gifts with a progress window,
    /// rebuilds the cards, then commits the "newGift" event. openConnectPage is false when the
    /// caller already shows the connecting page and will close it itself.
    /// </summary>
    public IEnumerator updateGiftList(bool openConnectPage)
    {
        if (openConnectPage)
        {
            BaseLobbyMode.instance.OpenConnectingPage();
        }

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);

        ServerResponseObject SRO = new ServerResponseObject();

        // The REST call is driven by hand, and each yielded value is passed up so Unity still
        // honours any waits inside it; SRO holds the outcome once the enumerator ends.
        IEnumerator e = ServerUtil.RESTCall("ListGifts", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        // On failure the previous cached list and the cards on screen are left as they were.
        if (SRO.IsFailed)
        {
            Debug.LogWarning("Failed to get gift list!!!");
            if (openConnectPage)
            {
                BaseLobbyMode.instance.CloseConnectingPage();
            }
            yield break;
        }

        // Replaces the cached list that openList, ReceiveGift and DismissGiftUnit read.
        ClientData.instance.giftslistsObj = LitJson.JsonMapper.ToObject<List<GiftsListsObject>>(SRO.Result);

        if (this.newLength == -1)
        {
            this.newLength = 0;
        }
        else
        {
            this.newLength = ClientData.instance.giftslistsObj.Count;
        }

        // Collects distinct unit ids from "unit" gifts only. For example, unit 7, unit 7 and item
        // 3 give [7].
        List<int> ids = new List<int>();
        foreach (GiftsListsObject glo in ClientData.instance.giftslistsObj)
        {
            if (!glo.gift.type.Equals("unit"))
            {
                continue;
            }

            if (ids.Contains(glo.gift.value))
            {
                continue;
            }
            ids.Add(glo.gift.value);
        }

        // The preload runs on the shared CoroutineHub, so stopping this component's coroutines
        // does not stop it.
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadUnitImages(ids));

        // Polls once a frame. The progress window opens only while progress is strictly between 0
        // and 1 and no window is open, so if nothing needs downloading no window appears. The loop
        // ends only when DoneLoading reports true.
        while (true)
        {
            yield return null;
            float total = AssetManager.GetInstance().GetDLProgress();
            if (total > 0f && total < 1f && !BaseLobbyMode.instance.isWindowOpen())
            {
                BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
            }

            BaseLobbyMode.instance.SetWindowProgress(total);
            BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());

            if (AssetManager.GetInstance().DoneLoading())
            {
                break;
            }
        }

        // One more frame passes before the window is forced to 100% and closed.
        yield return null;
        if (BaseLobbyMode.instance.isWindowOpen())
        {
            BaseLobbyMode.instance.SetWindowProgress(1f);
            BaseLobbyMode.instance.CloseWindowPage();
        }

        // The cards are built only after the unit images have finished loading.
        this.openList();
        if (openConnectPage)
        {
            BaseLobbyMode.instance.CloseConnectingPage();
        }

        // The event commit also runs even when openConnectPage was false.
        IEnumerator e2 = BaseLobbyMode.instance.CommitEvent("newGift");
        while (e2.MoveNext())
        {
            yield return e2.Current;
        }

        yield return null;
    }

    /// <summary>
    /// Plays the confirm sound and restarts the claim-all coroutine.
    /// </summary>
    public void ReceiveAllGift()
    {
        ButtonSFX.ins.Ok();

        this.StopCoroutine("recevieAllGifts");
        this.StartCoroutine(recevieAllGifts());
    }

    /// <summary>
    /// Claims every gift at once, then in order reloads the list, snapshots the old units, reloads
    /// user data, queues the new units and preloads their assets. It closes the connecting page on
    /// each exit path.
    /// </summary>
    private IEnumerator recevieAllGifts()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetAllGifts", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("get all gift failed! [SRO]");
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }
        // A response that arrives but does not report "ok" is also treated as a failure.
        giftResult result = LitJson.JsonMapper.ToObject<giftResult>(SRO.Result);
        if (!result.result.Equals("ok"))
        {
            Debug.LogWarning("get all gift failed! [result]" + SRO.Result);
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }

        // Keeps the pre-claim list so the lobby can compare it with the reloaded one.
        BaseLobbyMode.instance.oldGiftList = ClientData.instance.giftslistsObj;

        this.StopCoroutine("updateGiftList");
        // Runs the reload inline and without its own connecting page, so this coroutine waits for
        // it and keeps ownership of the page.
        e = this.updateGiftList(false);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        // The copies are taken before UpdateUserData replaces the user data, so they hold the
        // state before the claim.
        BaseLobbyMode.instance.oldUnitLibrary = new List<UnitLibraryObj>(ClientData.instance.UserData.unitsLibrary);
        BaseLobbyMode.instance.oldUnits = new List<UnitObject>(ClientData.instance.UserData.units);

        e = BaseLobbyMode.instance.UpdateUserData();
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        // The unit queue is built before the preload, which reads BaseLobbyMode.instance.unitQueue
        // and limitCount.
        BaseLobbyMode.instance.UnitGiftQueue();
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRecevieAllGifts(BaseLobbyMode.instance.limitCount, BaseLobbyMode.instance.unitQueue));

        while (true)
        {
            
            // Polls every 0.08 seconds instead of every frame; the window rules are the same as in
            // updateGiftList.
            yield return new WaitForSeconds(0.08f);
            float total = AssetManager.GetInstance().GetDLProgress();
            if (total > 0f && total < 1f && !BaseLobbyMode.instance.isWindowOpen())
            {
                BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
            }

            BaseLobbyMode.instance.SetWindowProgress(total);
            BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());

            if (AssetManager.GetInstance().DoneLoading())
            {
                break;
            }
        }

        if (BaseLobbyMode.instance.isWindowOpen())
        {
            BaseLobbyMode.instance.SetWindowProgress(1f);
            BaseLobbyMode.instance.CloseWindowPage();
        }

        // Waits half a second after the progress window closes before closing the right panel's
        // display and running the unit queue check.
        yield return new WaitForSeconds(0.5f);
        this.RightPage.CloseDisplayObject();

        BaseLobbyMode.instance.CheckUnitQueue();

        BaseLobbyMode.instance.CloseConnectingPage();
        Debug.Log(" receive all gifts success~~!");
        yield return null;
    }

    /// <summary>
    /// Records the tapped gift and its list index, then starts the claim. If the giftID is not
    /// found, cardPosition stays 0 and lastPosition keeps its earlier value.
    /// </summary>
    public void ReceiveGift(GiftsCard target)
    {
        if (target == null)
        {
            return;
        }
        this.tempGiftObj = target.objData;
        ButtonSFX.ins.Ok();
        
        this.newLength = 0;

        this.cardPosition = 0;
        for (int index = 0; index < ClientData.instance.giftslistsObj.Count; index++)
        {
            if (ClientData.instance.giftslistsObj[index].giftID.Equals(this.tempGiftObj.giftID))
            {
                this.cardPosition = index;
                this.lastPosition = this.TheScroll.transform.localPosition;
                break;
            }
        }

        this.StopCoroutine("receiveGift");
        this.StartCoroutine(receiveGift());
    }

    /// <summary>
    /// Claims a single gift. If the server reports units that could not be added, it shows a
    /// message chosen by gift type and stops. Otherwise it refreshes the list and user data, and
    /// for unit gifts it preloads assets and starts the gacha display.
    /// </summary>
    private IEnumerator receiveGift()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Debug.Log("UID: " + ClientData.instance.UserData.UID + ", giftID: " + this.tempGiftObj.giftID);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("giftID", this.tempGiftObj.giftID);

        // Captured before the request, so the cap check below uses the unit count from before the
        // claim.
        int unitNum = ClientData.instance.UserData.units.Count;
        int unitCap = ClientData.instance.UserData.unitCap;
        
        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetGift", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("get gift failed! [SRO]");
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }
        giftResult thisResult = LitJson.JsonMapper.ToObject<giftResult>(SRO.Result);
        if (!thisResult.result.Equals("ok"))
        {
            Debug.LogWarning("get gift failed! [result]" + thisResult.result);
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }

        // For a unit the player does not yet own while the unit count equals the cap, the message
        // adds the too-many-units text. Other unit failures, skills and items each get their own
        // text, and any other type gets an empty caption.
        if (thisResult.unitAddFail.Count > 0)
        {
            string caption = string.Empty;
            if (tempGiftObj.gift.type.Equals("unit"))
            {
                if(ClientData.instance.GetUnit(tempGiftObj.gift.value) == null && unitNum == unitCap)
                {
                    caption = Caption.Get("ClaimGiftFailed") + "\n" + Caption.Get("error_unitBuyTooMuch");
                }
                else
                {
                    caption = Caption.Get("ClaimGiftFailedUnit");
                }
            }
            else if (this.tempGiftObj.gift.type.Equals("skill"))
            {
                caption = Caption.Get("ClaimGiftFailedSkill");
            }
            else if (this.tempGiftObj.gift.type.Equals("item"))
            {
                caption = Caption.Get("ClaimGiftFailedItem");
            }
            BaseLobbyMode.instance.CloseConnectingPage();
            BaseLobbyMode.instance.OpenMsg(Caption.Get("GiftBox"), caption, null);
            yield break;
        }
        
        // This refresh is started, not awaited, so it runs alongside the user data update below.
        this.StopCoroutine("updateGiftList");
        this.StartCoroutine(updateGiftList(false));

        BaseLobbyMode.instance.oldUnitLibrary = new List<UnitLibraryObj>(ClientData.instance.UserData.unitsLibrary);
        BaseLobbyMode.instance.oldUnits = new List<UnitObject>(ClientData.instance.UserData.units);

        e = BaseLobbyMode.instance.UpdateUserData();
        while (e.MoveNext())
        {
            yield return e.Current;
        }
        this.RightPage.CloseDisplayObject();

        // InitialGacha is told whether the unit was already in the library snapshot taken before
        // the update.
        if (tempGiftObj.gift.type.Equals("unit"))
        {
            CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRecevieGift(tempGiftObj.gift.value));
            while (true)
            {
                yield return new WaitForSeconds(0.08f);
                float total = AssetManager.GetInstance().GetDLProgress();
                if (total > 0f && total < 1f && !BaseLobbyMode.instance.isWindowOpen())
                {
                    BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
                }

                BaseLobbyMode.instance.SetWindowProgress(total);
                BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());

                if (AssetManager.GetInstance().DoneLoading())
                {
                    break;
                }
            }
            if (BaseLobbyMode.instance.isWindowOpen())
            {
                BaseLobbyMode.instance.SetWindowProgress(1f);
                BaseLobbyMode.instance.CloseWindowPage();
            }
            yield return new WaitForSeconds(0.5f);
            BaseLobbyMode.instance.InitialGacha(
                    tempGiftObj.gift.value,
                    BaseLobbyMode.instance.oldUnitLibrary.Exists(unitID => unitID.id == tempGiftObj.gift.value),
                    -1,
                    null);
        }

        // Clears the shared gift and library snapshot only on the success path.
        tempGiftObj = null;
        BaseLobbyMode.instance.oldUnitLibrary = null;
        
        Debug.Log(" recevie one gift success~~!");
        BaseLobbyMode.instance.CloseConnectingPage();
        yield return null;
    }

    /// <summary>
    /// Treats the gift's value as a unit id and shows the first confirmation with that unit's KP
    /// reward from GetKP(1, 0). Accepting calls AcceptDismiss.
    /// </summary>
    public void Dismiss(GiftsCard gsc)
    {
        ButtonSFX.ins.Ok();
        int id = gsc.objData.gift.value;
        tempGiftObj = gsc.objData;

        UnitDataObject saleObj = ClientData.GetUnitData(id);
        UnitDataObject dataObj = ClientData.GetUnitData(id);

        string saleKPPrice = dataObj.GetKP(1, 0).ToString();
        BaseLobbyMode.instance.OpenMsg(Caption.Get("TeamDismissTitle"), Caption.Get("TeamDismissCaption") + "\n" +
            string.Format(Caption.Get("TeamDismissReward"), saleKPPrice, Caption.Get("Karma")), new MessagePage.Callback(this.AcceptDismiss), null);
    }

    /// <summary>
    /// Started by name, so the StopCoroutine call with the same name can end an earlier run.
    /// </summary>
    public void AcceptDismiss(GameObject go)
    {
        StopCoroutine("AcceptingDismiss");
        StartCoroutine("AcceptingDismiss");
    }

    /// <summary>
    /// After 0.3 seconds, shows a second confirmation with the same reward; accepting it calls
    /// DismissGiftUnit. It reads tempGiftObj as set by Dismiss.
    /// </summary>
    IEnumerator AcceptingDismiss()
    {
        yield return new WaitForSeconds(0.3f);
        int unitID = tempGiftObj.gift.value;
        UnitDataObject dataObj = ClientData.GetUnitData(unitID);
        UnitDataObject saleObj = ClientData.GetUnitData(unitID);

        string saleKPPrice = saleObj.GetKP(1, 0).ToString();

        BaseLobbyMode.instance.OpenMsg(Caption.Get("TeamDismissTitle"), Caption.Get("TeamDismissDoubleCaption") + "\n" +
            string.Format(Caption.Get("TeamDismissReward"), saleKPPrice, Caption.Get("Karma")), new MessagePage.Callback(this.DismissGiftUnit), null);
    }

    /// <summary>
    /// Returns if no gift is pending. Otherwise it performs the same index and scroll capture as
    /// ReceiveGift before starting the dismiss request.
    /// </summary>
    public void DismissGiftUnit(GameObject go)
    {
        if (tempGiftObj == null)
        {
            return;
        }
        newLength = 0;

        this.cardPosition = 0;
        for (int index = 0; index < ClientData.instance.giftslistsObj.Count; index++)
        {
            if (ClientData.instance.giftslistsObj[index].giftID.Equals(this.tempGiftObj.giftID))
            {
                this.cardPosition = index;
                this.lastPosition = this.TheScroll.transform.localPosition;
                break;
            }
        }

        StopCoroutine("dismissGiftUnit");
        StartCoroutine("dismissGiftUnit");
    }

    /// <summary>
    /// Sends the dismiss request and closes the connecting page on every exit path; on success it
    /// starts a full refresh through updateAll.
    /// </summary>
    private IEnumerator dismissGiftUnit()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Debug.Log("UID: " + ClientData.instance.UserData.UID + ", giftID: " + tempGiftObj.giftID);
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("giftID", tempGiftObj.giftID);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("DismissGiftUnit", param, SRO);
        while (e.MoveNext())
        {
            yield return e.Current;
        }

        if (SRO.IsFailed)
        {
            Debug.LogWarning("dismiss one gift unit failed! [SRO]");
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }
        giftResult thisResult = LitJson.JsonMapper.ToObject<giftResult>(SRO.Result);
        if (!thisResult.result.Equals("ok"))
        {
            Debug.LogWarning("dismiss one gift unit failed! [result]" + thisResult.result);
            BaseLobbyMode.instance.CloseConnectingPage();
            yield break;
        }

        BaseLobbyMode.instance.CloseConnectingPage();
        // The connecting page closes first because updateAll reopens it through
        // updateGiftList(true).
        this.updateAll();

        tempGiftObj = null;
        Debug.Log("dismiss one gift unit success~~!");
        yield return null;
    }

    /// <summary>
    /// The list refresh and the user data refresh run as separate coroutines at the same time, and
    /// neither waits for the other.
    /// </summary>
    public void updateAll()
    {
        StopCoroutine("updateGiftList");
        StartCoroutine(updateGiftList(true));

        StartCoroutine(BaseLobbyMode.instance.UpdateUserData());
    }

    /// <summary>
    /// Moves the scroll view to a height. ResetPosition runs only when both flags are false, and
    /// bottomObj also repositions the grid at once. The transform and the panel's clipOffset are
    /// tweened in opposite directions, so the clipped area follows the view. For example, -20 gives
    /// a local y of -20 and a clip offset y of 20 over 0.5 seconds.
    /// </summary>
    private void EnforceResetPosition(bool donotMove, int finalPositionY = -20, bool bottomObj = false)
    {
        if (!donotMove && !bottomObj)
		{
            this.TheScroll.ResetPosition();
		}

        HOTween.To(this.TheScroll.transform, 0.5f,
            new TweenParms().Prop("localPosition", new Vector3(0f, (float)finalPositionY, 0f)).Ease(EaseType.EaseInQuad));
        HOTween.To(this.TheScroll.GetComponent<UIPanel>(), 0.5f,
            new TweenParms().Prop("clipOffset", new Vector2(0f, (float)(-(float)finalPositionY))).Ease(EaseType.EaseInQuad));

        if (!bottomObj)
        {
            this.TheGrid.repositionNow = true;
        }
        else
        {
            this.TheGrid.Reposition();
            this.TheGrid.repositionNow = true;
        }
    }

    /// <summary>
    /// Does nothing when no label is assigned. For example, 37 gifts show as "37/100".
    /// </summary>
    public void UpdateGiftCap()
    {
        if (GiftCapLabel == null)
        {
            return;
        }

        GiftCapLabel.text = giftCount.ToString() + "/" + giftMaxCount.ToString(); 
    }
}
