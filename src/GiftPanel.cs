/*
 * Shows the player's pending gifts as a scrolling list of cards and claims or dismisses them
 * through REST calls. updateGiftList fetches the list into ClientData, then loadGiftData rebuilds
 * the cards and scrolls the view. Claiming records the card's index and scroll offset first, so
 * the rebuilt list can land near the same place. Before a claim, the gift list and unit library
 * are snapshotted. After the claim they are compared with the refreshed data, so each newly gained
 * unit can be queued and shown through InitialGacha with the right "already owned" flag. When
 * isFakeData is set, the server is skipped.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System.Collections.Generic;
using System;
using Holoville.HOTween;

public class GiftPanel : MonoBehaviour 
{
	/// <summary>
	/// Live cards under itemGrid, in the same order as ClientData.instance.giftslistsObj; a card's
	/// indexInList is its position in that list.
	/// </summary>
	public List<GiftCard> giftCards;
	public GameObject itemPrefab;
	public UIGrid itemGrid;
	public UIScrollView scrollViewUI;
	/// <summary>
	/// When true, ReceiveGift and ReceiveAllGift take the fake coroutines, which make no server
	/// calls.
	/// </summary>
	public bool isFakeData;
	
	[HideInInspector]
	public GiftsListsObject 				tempGiftObj;
	[HideInInspector]
	public List<GiftsListsObject> 			oldGiftList;

	[HideInInspector]
	public Queue<int> 						unitQueue;
	[HideInInspector]
	public Dictionary<int, int> 			limitCount;

	/// <summary>
	/// -1 marks the first load after enabling; otherwise it holds the gift count after the last
	/// fetch, which picks the scroll behaviour in loadGiftData.
	/// </summary>
	private int newLength;
	/// <summary>
	/// Index of the card last claimed or dismissed.
	/// </summary>
	private int cardPosition;
	/// <summary>
	/// Scroll view localPosition saved when that card was acted on.
	/// </summary>
	private Vector3 lastPosition;

	[HideInInspector]
	public List<UnitLibraryObj> oldUnitLibrary;

	// Use this for initialization
	void Start () 
	{

	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	void OnEnable ()
	{
		// Resetting to -1 makes the next load scroll to the top instead of restoring a saved
		// position.
		newLength = -1;
		cardPosition = 0;
		UpdateGiftList();
	}

	private void UpdateGiftList ()
	{
		StopCoroutine("updateGiftList");
		StartCoroutine(updateGiftList());
	}

	/// <summary>
	/// Loads the gift list, rebuilds the cards, then commits the "newGift" event and sets the local
	/// newGift flag to 1. If the list call fails, the loading panel is closed and nothing else
	/// happens. ReceiveGift and recevieAllGifts also call this after a claim.
	/// </summary>
	public IEnumerator updateGiftList ()
	{
		LobbyMode.instance.LoadingPanel.Show();
		
		//param
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		
		//getListGifts
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("ListGifts", param, SRO);
		// Steps the REST call's enumerator by hand, so this coroutine yields what it yields and
		// continues only after SRO is filled.
		while(e.MoveNext())
		{
			yield return e.Current;
		}
		if(SRO.IsFailed)
		{
			Debug.LogWarning ("Failed to get gift list!!!");
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}
		ClientData.instance.giftslistsObj = JsonMapper.ToObject<List<GiftsListsObject>>(SRO.Result);
		
		// Example: on the first fetch after OnEnable, -1 becomes 0, which sends loadGiftData to
		// the plain reset. Later fetches store the count, such as 5 gifts leaving 5.
		if(newLength == -1)
		{
			newLength = 0;
		}
		else
		{
			newLength = ClientData.instance.giftslistsObj.Count;
		}

		loadGiftData();
		LobbyMode.instance.LoadingPanel.Close();

		// Runs after the list is shown, so a failure here only logs and leaves ClientFlag
		// "newGift" unset.
		string[] eventNames = new string[] { "newGift" };				// new gift
		param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("eventNames", eventNames);
		SRO = new ServerResponseObject();
		e = ServerUtil.RESTCall("CommitEvent", param, SRO);
		while(e.MoveNext())
		{
			yield return e.Current;
		}
		if (SRO.IsFailed)
		{
			Debug.LogWarning("Failed to get gift list!!!");
			yield break;
		}

		ClientFlag.Set("newGift", 1);	

		yield return null;
	}

	/// <summary>
	/// Destroys the old cards and makes one new card per gift, in list order. Unit gifts also get
	/// an active dismiss button. A gift with an unrecognised type keeps a blank card and logs an
	/// error.
	/// </summary>
	private void loadGiftData ()
	{
		clearGiftList();
		
		List<GiftsListsObject> gifts = ClientData.instance.giftslistsObj;
		int listLength = gifts.Count;
		
		for(int i = 0; i < listLength; i ++)
		{
			// GenGiftCard already appends the card to giftCards, so index i exists by the time it
			// is assigned here.
			giftCards[i] = GenGiftCard();
			giftCards[i].indexInList = i;
			giftCards[i].DismissBtn.SetActive (false);
			if(gifts[i].gift.type.Equals("item"))
			{
				giftCards[i].Item.text = Caption.Get("Item_"+gifts[i].gift.value);
			}
			else if(gifts[i].gift.type.Equals("skill"))
			{
				giftCards[i].Item.text = Caption.Get("Skill_"+gifts[i].gift.value);
			}
			else if(gifts[i].gift.type.Equals("gold"))
			{
				giftCards[i].Item.text = Caption.Get("Gold");
			}
			else if(gifts[i].gift.type.Equals("gem"))
			{
				giftCards[i].Item.text = Caption.Get("Gem");
			}
			else if(gifts[i].gift.type.Equals("unit"))
			{
				giftCards[i].DismissBtn.SetActive (true);
				giftCards[i].Item.text = Caption.Get("unit_"+gifts[i].gift.value);
			}
			else
			{
				Debug.LogError("this gift type can't find");
				continue;
			}
			giftCards[i].Amount.text = "x"+gifts[i].gift.amount;
			giftCards[i].Detail.text = gifts[i].message;
			giftCards[i].Title.text = gifts[i].from;
			giftCards[i].GiftCradDetail = gifts[i];
		}

		// Example: if 5 gifts remain and the acted-on card was at index 4 or later, the view moves
		// one cell up from the saved offset. With lastPosition.y 300 and cellHeight 100, it moves
		// to 200, and the grid is repositioned at once. With more than 2 gifts otherwise, it
		// returns to the saved offset. With 2 or fewer, or on the first load, it goes back to the
		// top.
		if(newLength > 2 && cardPosition >= (newLength - 1))
		{
			EnforceResetPosition(false, Mathf.FloorToInt(lastPosition.y - itemGrid.cellHeight), true);
		}
		else if(newLength > 2)
		{
			EnforceResetPosition(true, Mathf.FloorToInt(lastPosition.y), false);
		}
		else
		{
			EnforceResetPosition(false);
		}
	}

	/// <summary>
	/// Instantiates itemPrefab under itemGrid, resets its local transform, links the card back to
	/// this panel and appends it to giftCards.
	/// </summary>
	public GiftCard GenGiftCard ()
	{
		GameObject go = Instantiate(itemPrefab) as GameObject;
		go.transform.parent = itemGrid.transform;
		MiscUtilities.ResetLocalTransformation(go.transform);
		GiftCard card = go.GetComponent<GiftCard>();
		card.parent = this;
		giftCards.Add(card);
		return card;
	}

	public void ReceiveAllGift ()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		if(isFakeData)
		{
			StartCoroutine(fakeReceiveAll());
			return;
		}
		StopCoroutine("recevieAllGifts");
		StartCoroutine(recevieAllGifts());
	}

	/// <summary>
	/// Claims every gift on the server, then refreshes the gift list and user data, in this order.
	/// </summary>
	private IEnumerator recevieAllGifts ()
	{
		LobbyMode.instance.LoadingPanel.Show();
		
		//param
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		
		//Get
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetAllGifts", param, SRO);
		while(e.MoveNext())
		{
			yield return e.Current;
		}
		if(SRO.IsFailed)
		{
			Debug.LogWarning ("get all gift failed! [SRO]");
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}
		giftResult result = JsonMapper.ToObject<giftResult>(SRO.Result);
		if(!result.result.Equals("ok"))
		{
			Debug.LogWarning ("get all gift failed! [result]" + SRO.Result);
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}

		// Must be taken before updateGiftList replaces giftslistsObj, or no claimed gifts could be
		// found.
		oldGiftList = ClientData.instance.giftslistsObj;

		StopCoroutine("updateGiftList");
		e = updateGiftList();
		while(e.MoveNext())
		{
			yield return e.Current;
		}

		// Taken before UpdateUserData, so CheckUnitQueue can judge units as owned or not owned
		// before this claim.
		oldUnitLibrary = ClientData.instance.UserData.unitsLibrary;

		// 取得 user data 裏的 unitLibrary，判斷unit是否存在
		StopCoroutine("UpdateUserData");
		e = LobbyMode.instance.UpdateUserData();
		while(e.MoveNext())
		{
			yield return e.Current;
		}

		LobbyMode.instance.LoadingPanel.Close();

		UnitGiftQueue();

		// Asset preloading runs on CoroutineHub. This coroutine polls DoneLoading every 0.1 s and
		// updates the progress text until loading finishes.
		CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRecevieAllGifts(this));
		LobbyMode.instance.UpdateWindowObject.Message(Caption.Get("pre_download_data"), -1);
		LobbyMode.instance.UpdateWindowObject.Open();
		while (true) 
		{
			yield return new WaitForSeconds (0.1f);
			if (AssetManager.GetInstance().DoneLoading()) {
				break;
			}
			LobbyMode.instance.UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), -1);
		}
		LobbyMode.instance.UpdateWindowObject.Close();
		yield return new WaitForSeconds (0.5f);

		// Shows only the first queued unit; each later CheckUnitQueue call shows one more.
		CheckUnitQueue();

		Debug.Log(" receive all gifts success~~!");

		yield return null;
	}

	public void ReceiveGift ()
	{
		if(tempGiftObj == null)
		{
			return;
		}

		SystemSFX.GetInstance().Play("SFX/System/ok");
		// With newLength at 0, the next updateGiftList stores the new count, so loadGiftData can
		// restore the scroll position.
		newLength = 0;
		cardPosition = 0;
		// Finds the claimed gift's index by giftID; if it is not found, cardPosition stays 0 and
		// lastPosition keeps its old value.
		for(int i = 0; i < ClientData.instance.giftslistsObj.Count; i ++)
		{
			if(ClientData.instance.giftslistsObj[i].giftID.Equals(tempGiftObj.giftID))
			{
				cardPosition = i;
				lastPosition = scrollViewUI.transform.localPosition;
				break;
			}
		}

		if(isFakeData)
		{
			StartCoroutine(fakeReceive());
			return;
		}
		StopCoroutine("receiveGift");
		StartCoroutine(receiveGift());
	}

	/// <summary>
	/// Claims tempGiftObj. If the server reports units that failed to be added, a message chosen by
	/// gift type is shown and the claim stops.
	/// </summary>
	private IEnumerator receiveGift ()
	{
		LobbyMode.instance.LoadingPanel.Show();
		Debug.Log("UID: " + ClientData.instance.UserData.UID + ", giftID: " + tempGiftObj.giftID);
		//param
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("giftID", tempGiftObj.giftID);
		
		//GetGift
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("GetGift", param, SRO);
		while(e.MoveNext())
		{
			yield return e.Current;
		}
		if(SRO.IsFailed)
		{
			Debug.LogWarning ("get gift failed! [SRO]");
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}
		giftResult thisResult = JsonMapper.ToObject<giftResult>(SRO.Result);
		if(!thisResult.result.Equals("ok"))
		{
			Debug.LogWarning ("get gift failed! [result]" + thisResult.result);
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}
		if (0 < thisResult.unitAddFail.Count) {
			string caption = string.Empty;
			if(tempGiftObj.gift.type.Equals("unit")){
				caption = "ClaimGiftFailedUnit";
			}else if(tempGiftObj.gift.type.Equals("skill")){
				caption = "ClaimGiftFailedSkill";
			}else if(tempGiftObj.gift.type.Equals("item")){
				caption = "ClaimGiftFailedItem";
			}
			LobbyMode.instance.MessageBox.Show(Caption.Get("GiftBox"), Caption.Get(caption));
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}

		StopCoroutine("updateGiftList");
		// The list refresh is started, not awaited; it runs alongside UpdateUserData below.
		StartCoroutine(updateGiftList());
		
		oldUnitLibrary = ClientData.instance.UserData.unitsLibrary;
		
		// 取得 user data 裏的 unitLibrary，判斷unit是否存在
		StopCoroutine("UpdateUserData");
		e = LobbyMode.instance.UpdateUserData();
		while(e.MoveNext())
		{
			yield return e.Current;
		}

		LobbyMode.instance.LoadingPanel.Close();

		// Only unit gifts preload assets and open InitialGacha, with a flag for whether the unit
		// was in the library before the claim.
		if(tempGiftObj.gift.type.Equals("unit")) {
			CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRecevieGift(tempGiftObj.gift.value));
			LobbyMode.instance.UpdateWindowObject.Message(Caption.Get("pre_download_data"), -1);
			LobbyMode.instance.UpdateWindowObject.Open();
			while (true) {
				yield return new WaitForSeconds (0.1f);
				if (AssetManager.GetInstance().DoneLoading()) {
					break;
				}
				LobbyMode.instance.UpdateWindowObject.Message(AssetManager.GetInstance().GetPreDownloadNumString(), -1);
			}
			LobbyMode.instance.UpdateWindowObject.Close();
			yield return new WaitForSeconds (0.5f);

			LobbyMode.instance.InitialGacha(tempGiftObj.gift.value, oldUnitLibrary.Exists(unitID => unitID.id == tempGiftObj.gift.value), -1, null);
		}
		tempGiftObj = null;
		oldUnitLibrary = null;

		Debug.Log(" recevie one gift success~~!");
		
		yield return null;
	}

	public void DismissGiftUnit ()
	{
		if(tempGiftObj == null)
		{
			return;
		}
		
		SystemSFX.GetInstance().Play("SFX/System/ok");
		newLength = 0;
		cardPosition = 0;
		for(int i = 0; i < ClientData.instance.giftslistsObj.Count; i ++)
		{
			if(ClientData.instance.giftslistsObj[i].giftID.Equals(tempGiftObj.giftID))
			{
				cardPosition = i;
				lastPosition = scrollViewUI.transform.localPosition;
				break;
			}
		}
		
		StopCoroutine("dismissGiftUnit");
		// Started by name, so the StopCoroutine by name on the line above can stop an earlier run.
		StartCoroutine("dismissGiftUnit");
	}
	
	private IEnumerator dismissGiftUnit ()
	{
		LobbyMode.instance.LoadingPanel.Show();
		Debug.Log("UID: " + ClientData.instance.UserData.UID + ", giftID: " + tempGiftObj.giftID);
		//param
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("giftID", tempGiftObj.giftID);
		
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall("DismissGiftUnit", param, SRO);
		while(e.MoveNext())
		{
			yield return e.Current;
		}
		if(SRO.IsFailed)
		{
			Debug.LogWarning ("dismiss one gift unit failed! [SRO]");
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}
		giftResult thisResult = JsonMapper.ToObject<giftResult>(SRO.Result);
		if(!thisResult.result.Equals("ok"))
		{
			Debug.LogWarning ("dismiss one gift unit failed! [result]" + thisResult.result);
			LobbyMode.instance.LoadingPanel.Close();
			yield break;
		}

		LobbyMode.instance.LoadingPanel.Close();	
		// Starts the refreshes without waiting, so tempGiftObj is cleared before they finish.
		updateAll();

		tempGiftObj = null;
		
		Debug.Log("dismiss one gift unit success~~!");
		
		yield return null;
	}

	/// <summary>
	/// Starts a gift list refresh and a user data refresh side by side, without waiting for either.
	/// </summary>
	public void updateAll ()
	{
		StopCoroutine("updateGiftList");
		StartCoroutine(updateGiftList());
		
		StopCoroutine("UpdateUserData");
		StartCoroutine(LobbyMode.instance.UpdateUserData());
	}

	private void clearGiftList ()
	{
		foreach(GiftCard item in giftCards)
		{
			Destroy(item.gameObject);
		}
		
		// Destroy takes effect at the end of the frame, but clearing the list now makes giftCards
		// empty at once for the rebuild.
		giftCards.Clear();
	}

	public void Close ()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");

		clearGiftList();

		gameObject.SetActive(false);
		// Cards are destroyed before the panel is hidden, and OnEnable builds them again the next
		// time the panel opens.
		LobbyMode.instance.CloseMsgBox(null);
	}

	/// <summary>
	/// Moves the scroll view to finalPositionY over 0.5 s. It also tweens the UIPanel clipOffset to
	/// the opposite value, so the clip region follows the moved transform. ResetPosition runs first
	/// only when both flags are false. With bottomObj set, the grid is repositioned right away as
	/// well as next update.
	/// </summary>
	private void EnforceResetPosition(bool donotMove, int finalPositionY = -20, bool bottomObj = false)
	{
		if(!donotMove && !bottomObj)
		{
			scrollViewUI.ResetPosition();
		}		
		HOTween.To(scrollViewUI.transform, 0.5f, new TweenParms().Prop("localPosition" , new Vector3(0, finalPositionY, 0)).Ease(EaseType.EaseInQuad));
		HOTween.To(scrollViewUI.GetComponent<UIPanel>(), 0.5f, new TweenParms().Prop("clipOffset" , new Vector2(0, -finalPositionY)).Ease(EaseType.EaseInQuad));
		if(!bottomObj)
		{
			itemGrid.repositionNow = true;
		}
		else
		{
			itemGrid.Reposition();
			itemGrid.repositionNow = true;
		}
	}

	private IEnumerator fakeReceive ()
	{
		if(tempGiftObj.gift.type.Equals("unit"))
		{
			LobbyMode.instance.InitialGacha(tempGiftObj.gift.value, false);
		}
		tempGiftObj = null;

		Debug.Log(" recevie one fake gift");

		yield return null;
	}

	private IEnumerator fakeReceiveAll ()
	{
		oldGiftList = ClientData.instance.giftslistsObj;
		UnitGiftQueue();

		CheckUnitQueue();
		
		Debug.Log(" receive all fake gifts");
		
		yield return null;
	}
	
	/// <summary>
	/// Queues the unit id of every unit gift in oldGiftList whose giftID is missing from the
	/// current list, so only claimed unit gifts count. It then tallies them in limitCount. Example:
	/// claimed unit gifts for units 7, 7 and 3 give the queue [7, 7, 3] and limitCount {7: 2, 3:
	/// 1}.
	/// </summary>
	public void UnitGiftQueue ()
	{
		if (oldGiftList == null) {
			return;
		}
		
		unitQueue = new Queue<int> ();
		List<GiftsListsObject> gifts = ClientData.instance.giftslistsObj;
		
		for (int i = 0; i < oldGiftList.Count; i++) {
			if (!oldGiftList [i].gift.type.Equals ("unit")) {
				continue;
			}
			
			int enQueueValue = oldGiftList [i].gift.value;
			
			for (int j = 0; j < gifts.Count; j++) {
				if (!gifts [j].gift.type.Equals ("unit")) {
					continue;
				}
				
				if (oldGiftList [i].giftID.Equals (gifts [j].giftID)) {
					enQueueValue = -1;
					break;
				}
			}
			
			if (enQueueValue > -1) {
				unitQueue.Enqueue (enQueueValue);
			}
		}

		limitCount = new Dictionary<int, int> ();

		foreach (int unit in unitQueue) {
			if (!limitCount.ContainsKey (unit)) {
				limitCount.Add (unit, 1);
			} else {
				limitCount[unit] += 1;
			}
		}
	}
	
	/// <summary>
	/// Dequeues one unit and opens InitialGacha with it, passing whether it was owned before and
	/// how many of that unit are still pending, including this one. It then lowers that count. With
	/// no queued units, it does nothing.
	/// </summary>
	public void CheckUnitQueue ()
	{
		if (limitCount == null || unitQueue == null) {
			return;
		}

		bool unitGift = false;
		if(unitQueue.Count > 0)
		{
			int fifoUnit = unitQueue.Dequeue();
			if(oldUnitLibrary != null){
				unitGift = oldUnitLibrary.Exists(unitID => unitID.id == fifoUnit);
			}

			LobbyMode.instance.InitialGacha (fifoUnit, unitGift, limitCount [fifoUnit]);
			limitCount [fifoUnit]--;
		}
	}
}
