/*
 * Runs a Unity/NGUI unit-picking page whose behaviour depends on its URL: team editing,
 * dismissing, locking, and using an item on a unit. Opening the page filters and sorts the
 * player's unit IDs. A coroutine then borrows shared card objects from BaseLobbyMode, putting
 * current team members in the teammate grid and the rest in the main grid, and names each card by
 * a zero-padded sort index. In single-pick mode a click edits the team list and navigates back. In
 * multi-pick mode clicks toggle cards into selectUnits for batch dismiss, lock or item actions,
 * which call the server and then rebuild the list. Sorting renames cards and records the shown
 * order in the static sortedUnitID, which every instance shares.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class SelectListPage : UIFramePage
{
	public GameObject CardPrefab;
	public UIScrollView TheScroll;
	public UIGrid TheGrid;
	public SwitchContentPage RightPage;
	public UnitsCard LightTargetCard;
	
	/// <summary>
	/// When true, card clicks toggle membership in selectUnits; when false, cards get cardBehavior
	/// as their button and SelectUnit replaces the single selection.
	/// </summary>
	[SerializeField]
	public bool multipleChecked = false;
	/// <summary>
	/// Cards currently picked; batch actions read unit IDs from it, and it is emptied after
	/// dismissing, when the lock callback runs, and on close.
	/// </summary>
	public List<UnitsCard> selectUnits;
	
	/// <summary>
	/// Every card placed in the current build, teammates included; PreOpen clears it before each
	/// rebuild.
	/// </summary>
	private List<UnitsCard> listCard;
	private List<ItemCard> itemCards;
	
	public ButtonController cardBehavior;
	public ButtonController backButton;
	public ButtonController UnitRemoveButton;
	
	public UIScrollView TeammateScroll;
	public UIGrid TeammateGrid;
	
	public UIScrollView ItemScroll;
	public UIGrid ItemGrid;
	public GameObject itemCardPrefab;
	
	// for switch teammate
	[SerializeField]
	public int originUnitID = -1;
	/// <summary>
	/// Team slot being edited; a value at or past the team list's end means the picked unit is
	/// appended rather than placed in a slot.
	/// </summary>
	public int teamIdx = 0;
	public int itemID = -1;
	
	/// <summary>
	/// Set in Open only when the back button's page has an EditTeamPage; while it is null,
	/// SelectUnit never edits the team.
	/// </summary>
	private EditTeamPage editTeamParent;

	public ButtonController sortBtn;
	public UILabel sortKeyLabel;
	
	// show locked/kp
	private bool showLocker = false;
	private bool showKP = false;
	private bool showLimit = false;
	
	// comparer 
	public static List<int> sortedUnitID = null;
	/// <summary>
	/// Returns false for unit IDs that PreOpen must leave out; a null FilteUnits keeps every unit.
	/// </summary>
	public delegate bool Filter(int unitID);
	public Filter FilteUnits = null;
	/// <summary>
	/// Set while AddCardsCoroutine runs; clearList resets it, which also makes a running coroutine
	/// stop adding list cards.
	/// </summary>
	private bool isAddingCard = false;
	
	private void Start()
	{
		InitialSortKey();
	}
	
	private void Update()
	{
	}
	
	private void InitialSortKey() 
	{
		// Only fills in a default when no key is set, so GetSortIndex can call this on every
		// comparison without overwriting a key the player chose.
		if (string.IsNullOrEmpty(sortingKey))
		{
			// default sorting comparer
			sortingKey = UserDataObject.PropStrReset();
			RefreshSortCap();
			
			if (sortKeyLabel != null) 
			{
				sortKeyLabel.text = sortCap;
			}
		}
	}
	
	public void Open()
	{
		selectUnits = new List<UnitsCard>();
		
		if (RightPage != null)
		{
			UIFrameManager.GoURL (RightPage.URL + "team/");
		}
		
		if (sortedUnitID == null) 
		{
			sortedUnitID = new List<int>();
		}
		
		if (listCard == null)
		{
			listCard = new List<UnitsCard>();
		}
		
		if (backButton != null)
		{
			// The page the back button leads to; pageRef must exist here, since GetComponent is
			// called on it without a check.
			UIFramePage pageRef = UIFrameManager.GetPageFromURL(backButton.goURL);
			editTeamParent = pageRef.GetComponent<EditTeamPage>();
		}
		
		// Page modes come from substrings of this page's URL; they decide which overlays each card
		// shows.
		showLocker = URL.Contains("/lockedunitspage");
		showKP = URL.Contains("/dismissunitpage");
		showLimit = URL.Contains("/usekeypage");
		
		PreOpen();
	}
	
	public void PreOpen()
	{
		// Rebuilds from scratch: collects the IDs of units passing FilteUnits, orders them by
		// GetSortIndex, then starts the card coroutine.
		listCard.Clear();
		
		List<int> IDList = new List<int>();
		
		List<UnitObject> units = ClientData.instance.UserData.units;
		
		foreach (UnitObject uo in units)
		{
			if (FilteUnits != null && !FilteUnits(uo.id)) 
			{
				continue;
			}
			
			IDList.Add(uo.id);
		}
		
		IDList.Sort((id1, id2)=>{
			int idx1 = GetSortIndex(id1);
			int idx2 = GetSortIndex(id2);
			return idx1.CompareTo(idx2);
		});
		
		// If an earlier AddCardsCoroutine is still running, the new one sees isAddingCard set,
		// logs a warning and exits without building.
		CoroutineHub.GetInstance().StopCoroutine("AddCardsCoroutine");
		CoroutineHub.GetInstance().StartCoroutine(AddCardsCoroutine(IDList, true));
		
		// item list
		if (showLimit)
		{
			// need item scroll and grid
			CoroutineHub.GetInstance().StopCoroutine("ShowItemList");
			CoroutineHub.GetInstance().StartCoroutine(ShowItemList());
		}
	}
	
	public override void OnOpen (string[] param)
	{
		Open ();
		base.OnOpen (param);
	}
	
	/// <summary>
	/// Cards are only deactivated by clearList, not destroyed, because they belong to
	/// BaseLobbyMode's shared card list.
	/// </summary>
	public override void OnClose ()
	{
		if (RightPage != null)
		{
			UIFrameManager.CloseURL(RightPage.URL);
		}
		
		LightTargetCard = null;
		
		clearList();		
		
		base.OnClose ();
	}
	
	private IEnumerator AddCardsCoroutine(List<int> list, bool sorted = false)
	{
		// Only one build may run at a time; a second start returns at once.
		if (isAddingCard)
		{
			Debug.LogWarning("!!!!!!!!!!!!!!!!!");
			yield break;
		}
		
		isAddingCard = true;
		BaseLobbyMode.instance.OpenConnectingPage();
		
		BaseLobbyMode.instance.ResetUnitCardsTrans();
		yield return null;
		
		ResetScrollView();

		List<int> teammates = ClientData.instance.UserData.GetTeamList(-1);
		
		// Team members go to their own grid first, so later filters can skip them in the main list
		// on pages that show the teammate grid.
		if (teammates != null && TeammateGrid != null)
		{
			// wait until unit card generate
			IEnumerator teammateLoading = BaseLobbyMode.instance.LoadCards(CheckNeedCreate(teammates));
			while (teammateLoading.MoveNext())
			{
				yield return teammateLoading.Current;
			}
			
			for (int i = 0; i < teammates.Count; i++)
			{
				// With sorted set, the name is the index padded to six digits, for example 3
				// becomes "000003", so names compare in the same order as their numbers.
				string customName = sorted ? string.Format("{0:000000}", i) : string.Empty;
				
				UnitsCard uc = AddCard(teammates[i], true, customName);
				
				InitialListCard(uc);
	
				uc.Setup(teammates[i], UnitCardType.onlyhead);
				
				uc.OpenIdentitySprite(teammates[i] == ClientData.instance.UserData.GetLeader().id, "leader");
				// show locked & kp
				uc.ShowLocked(showLocker);
				uc.OpenKPLabel(showKP);
				uc.OpenLimit(showLimit);
				
				// The unit being switched out is highlighted here and kept out of the main list
				// below.
				if (teammates[i] == originUnitID) 
				{
					LightTargetCard = uc;
					LightTargetCard.SelectCard(true);
				}
			}
			
			TeammateGrid.Reposition();
		}
		
		List<int> IDList = new List<int>();
		
		for (int i = 0; i < list.Count; i++)
		{
			// Stops early once clearList has reset isAddingCard, for example when the page closes
			// mid-build.
			if (!isAddingCard)
			{
				break;
			}
			
			// exclude from list
			if (list[i] == originUnitID)
			{
				continue;
			}
			
			// IDs with no unit object are skipped; the checks below drop units this page mode must
			// not offer, and IDList.Contains stops duplicates.
			UnitObject uo = ClientData.instance.GetUnit(list[i]);
			
			if (uo == null)
				continue;
			
			// dismiss : can not dismiss !!
			if (URL.Contains("/dismissunitpage") && (!UnitDataObject.CanDismiss(list[i]) || uo.locked))
			{
				continue;
			}

			// teammates
			if ((URL.Contains("/changeteammatepage") || URL.Contains("/useexpbookpage") || URL.Contains("/ownunitslistpage")) &&
				(teammates != null && teammates.Exists(x=>x==list[i])))
			{
				// Team members are already in the teammate grid, so these pages do not repeat them
				// in the main list.
				continue;
			}
			
			// locekd : no locked
			if (URL.Contains("/lockedunitspage") && !UnitDataObject.CanDismiss(list[i]))
			{
				continue;
			}
			
			// double check if exist
			if (IDList.Contains(list[i]))
			{
				continue;
			}
			
			IDList.Add(list[i]);
		}
		
		// Only IDs with no card in BaseLobbyMode.unitCards are created; AddCard later finds every
		// card by unit ID there.
		IEnumerator listLoading = BaseLobbyMode.instance.LoadCards(CheckNeedCreate(IDList));
		while (listLoading.MoveNext())
		{
			yield return listLoading.Current;
		}
		
		for (int i = 0; i < IDList.Count; i++)
		{
			// Yields one frame every twenty cards, at i = 4, 24, 44 and so on, to spread the setup
			// cost over frames.
			if (i % 20 == 4)
				yield return null;
			
			string customName = sorted ? string.Format("{0:000000}", i) : string.Empty;
			
			UnitsCard uc = AddCard(IDList[i], false, customName);
			
			InitialListCard(uc);
			uc.Setup(IDList[i], UnitCardType.onlyhead);
			// show lock & kp
			uc.ShowLocked(showLocker);
			uc.OpenKPLabel(showKP);
			uc.OpenLimit(showLimit);
		}
		
		TheGrid.Reposition();
		
		// SortUnit renames main-grid cards by the current key, overriding the loop-index names set
		// above, and refreshes sortedUnitID.
		SortUnit(); // default sorting
		
		// repos
		TheGrid.Reposition();
		ResetScrollView();
		
		
		isAddingCard = false;
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	/// <summary>
	/// Returns the IDs that have no entry yet in BaseLobbyMode.unitCards, keeping the input order;
	/// an empty input gives an empty list.
	/// </summary>
	public static List<int> CheckNeedCreate(List<int> IDList)
	{
		List<int> needCreateList = new List<int>();
		
		for (int i = 0; i < IDList.Count; i++)
		{
			if (BaseLobbyMode.instance.unitCards.Exists(x=>x.unitID == IDList[i]))
			{
				continue;
			}
			
			needCreateList.Add(IDList[i]);
		}
		
		return needCreateList;
	}
	
	private void InitialListCard(UnitsCard uc)
	{		
		// Cards take their parent from the prefab's UnitsCard when it has one, otherwise this page
		// receives their callbacks.
		UnitsCard uCardPrefab = CardPrefab.GetComponent<UnitsCard>();
		
		uc.parent = (uCardPrefab != null && uCardPrefab.parent != null) ? uCardPrefab.parent : this;
		uc.isMultiChose = multipleChecked;
		
		if (!multipleChecked)
		{
			uc.btnController = cardBehavior;
		}
	}
	
	// return card
	private UnitsCard AddCard(int id, bool isTeammateGrid, string customName = null)
	{
		// Reuses the shared card for this unit and returns null, with a warning, when none exists.
		UnitsCard cardRef = BaseLobbyMode.instance.unitCards.Find(uc=>uc.unitID == id);
		
		GameObject card = cardRef != null ? cardRef.gameObject : null;
		if (card == null)
		{
			Debug.LogWarning("Card id "+id+" not found");
			return null;
		}
		
		InitialCardSet(CardPrefab, card);
		
		// naming
		if (!string.IsNullOrEmpty(customName))
		{
			card.name = customName;
		}
		
		// The card is moved into this page's grid, falling back to TheGrid when no teammate grid
		// is set, and its local transform is reset.
		listCard.Add(cardRef);
		
		// teammate card
		if (isTeammateGrid && TeammateGrid != null)
		{
			TeammateGrid.AddChild(cardRef.transform, false);
		}
		else
		{
			TheGrid.AddChild(cardRef.transform, false);
		}
		
		MiscUtilities.ResetLocalTransformation(cardRef.transform);
		card.SetActive(true);
		
		return cardRef;
	}
	
	private void ResetScrollView() 
	{
		if (TheScroll != null)
		{
			TheScroll.ResetPosition();
		}
		
		if (TeammateScroll != null)
		{
			TeammateScroll.ResetPosition();
		}
	}
	
	/// <summary>
	/// Builds icon cards for item IDs 19 to 21 inclusive, three cards, in the item grid; it stops
	/// at the first prefab copy lacking ItemCard.
	/// </summary>
	private IEnumerator ShowItemList()
	{
		if (ItemScroll == null || ItemGrid == null)
		{
			yield break;
		}
		
		if (itemCards == null)
		{
			itemCards = new List<ItemCard>();
		}
		
		ItemScroll.ResetPosition();
		
		for (int iID = 19; iID <= 21; iID++)
		{
			GameObject go = Instantiate(itemCardPrefab) as GameObject;
			ItemCard ic = go.GetComponent<ItemCard>();
			
			if (ic == null)
			{
				Debug.LogWarning("!!!????");
				yield break;
				
			}
			
			ic.Setup(iID, StuffCardType.OnlyIcon);
			
			itemCards.Add(ic);
			
			ItemGrid.AddChild(go.transform, false);
			
			MiscUtilities.ResetLocalTransformation(go.transform);
			
			go.SetActive(true);
		}
		
		ItemGrid.repositionNow = true;
		ItemScroll.ResetPosition();
	}
	
	/// <summary>
	/// Unit cards are only hidden because they are shared, while item cards were instantiated by
	/// this page and so are destroyed.
	/// </summary>
	public void clearList()
	{    
		selectUnits.Clear();
		
		CloseAllObjAtGrid(TheGrid);
		CloseAllObjAtGrid(TeammateGrid);
		
		isAddingCard = false;
		
		// item card clean
		if (itemCards != null)
		{
			foreach (ItemCard ic in itemCards)
			{
				Destroy(ic.gameObject);
			}
			itemCards.Clear();
		}
	}
	
	private void CloseAllObjAtGrid(UIGrid tGrid)
	{
		if (tGrid == null)
		{
			return;
		}
		
		foreach (Transform trans in tGrid.transform)
		{
			trans.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Unlike AddCard, this instantiates a fresh card from CardPrefab; with isTeammate true,
	/// TeammateGrid must be set.
	/// </summary>
	public UnitsCard GenCard(int id, bool isTeammate)
	{
		GameObject go = Instantiate (CardPrefab) as GameObject;
		
		if (isTeammate)
		{
			TeammateGrid.AddChild(go.transform);
		}
		else
		{
			TheGrid.AddChild(go.transform);
		}

		MiscUtilities.ResetLocalTransformation(go.transform);
		
		go.SetActive (true);

		UnitsCard l = go.GetComponent<UnitsCard>();

		l.Setup (id, UnitCardType.onlyhead);
		
		
		InitialCardSet(CardPrefab, go);
		

		if (listCard == null)
		{
			listCard = new List<UnitsCard> ();
		}

		listCard.Add (l);

		return l;
	}
	
	// switch team
	public void SetSwitchTarget(int targetID, int targetTeamIdx)
	{
		// Sets which unit and slot SelectUnit will change; call it before the page opens so the
		// build can highlight and exclude that unit.
		originUnitID = targetID;
		teamIdx = targetTeamIdx;
	}
	
	public void SelectUnitIDs(UnitsCard target)
	{
		ButtonSFX.ins.Ok();
		
		if (target == null)
		{
			Debug.LogError("card miss.");
			return;
		}
		
		if (!multipleChecked)
		{
			Debug.LogWarning("not multiple checked");
			return;
		}
		
		// Toggles: a second click on the same card deselects it.
		if (selectUnits.Exists(x=>x==target))
		{
			target.SelectCard(false);
			selectUnits.Remove(target);
		}
		else
		{
			target.SelectCard(true);
			selectUnits.Add(target);
		}
	}
	
	public void SelectRaidUnit(UnitsCard target)
	{
	}
	
	/// <summary>
	/// Sums KP over the selected units; cards whose unit is no longer in user data add nothing, and
	/// an empty selection gives 0.
	/// </summary>
	private int GetSelectKP()
	{
		int result = 0;
		
		foreach(UnitsCard unitCard in selectUnits)
		{
			UnitObject uo = ClientData.instance.UserData.units.Find(x=>unitCard.unitID==x.id);
			
			if (uo == null) 
			{
				continue; // logical error
			}
			
			result += uo.GetKP();
		}
		
		return result;
	}
	
	/// <summary>
	/// Refuses when the selection is worth under 1 KP; otherwise it starts a two-step confirm: this
	/// dialog, then AcceptingDismiss, then Dismissing.
	/// </summary>
	public void DismissAll()
	{
		if (GetSelectKP() < 1)
		{
			ButtonSFX.ins.Cancel();
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("DismissUnit") + Caption.Get("error_NumCantBeZero"),null);
			return;
		}
		
		ButtonSFX.ins.Ok();
		BaseLobbyMode.instance.OpenMsg(LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"),
			LanguageLoader.GetInstance().GetCaption("TeamDismissCaption")+
			"\n"+Caption.Get("TeamDismissReward",GetSelectKP().ToString(),"KP"), 
			new MessagePage.Callback(AcceptDismiss),
			delegate(GameObject go) {});
	}

	void AcceptDismiss(GameObject o)
	{
		StopCoroutine("AcceptingDismiss");
		StartCoroutine("AcceptingDismiss");
	}

	IEnumerator AcceptingDismiss()
	{
		// Waits 0.3 seconds so the first dialog can close before the second confirmation opens.
		yield return new WaitForSeconds(0.3f);
		
		BaseLobbyMode.instance.OpenMsg(LanguageLoader.GetInstance().GetCaption("TeamDismissTitle"),
			LanguageLoader.GetInstance().GetCaption("TeamDismissDoubleCaption")+
			"\n"+Caption.Get("TeamDismissReward",GetSelectKP().ToString(), "KP"), 
			delegate(GameObject go) {StopCoroutine ("Dismissing"); StartCoroutine("Dismissing");},
			delegate(GameObject go) {});
	}
	
	IEnumerator Dismissing()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		List<int> unitIDArr = new List<int>();
		
		foreach (UnitsCard unit in selectUnits)
		{
			unitIDArr.Add(unit.unitID);
			// Cards are hidden before the server call, so they stay hidden even if the request
			// fails.
			unit.gameObject.SetActive(false);
		}
		
		Dictionary<string,object> param = new Dictionary<string, object>();
		ServerResponseObject response = new ServerResponseObject();
		param.Add("unitIDArr",unitIDArr);
		IEnumerator request = ServerUtil.RESTCall("DismissUnits",param,response);
		while (request.MoveNext())
		{
			yield return request.Current;
		}
		
		// Fresh user data must be loaded before PreOpen so the dismissed units are no longer
		// listed.
		request = BaseLobbyMode.instance.UpdateUserData();
		while (request.MoveNext())
		{
			yield return request.Current;
		}

		// update user ui about unit
		foreach (UnitsCard uc in selectUnits)
		{
			uc.SelectCard(false);
		}
		
		selectUnits.Clear();
		
		BaseLobbyMode.instance.CloseConnectingPage();
		
		PreOpen();
	}
	
	// remove from team
	public void RemoveFromTeam()
	{
		// Goes through SelectUnit with the remove-card ID, which lands in its not-found branch and
		// removes the slot at teamIdx.
		SelectUnit(UnitsCard.REMOVE_CARD_ID);
	}
	
	/// <summary>
	/// Edits the list from GetTeamList(-1) in place, then clicks the back button only if something
	/// changed.
	/// </summary>
	public void SelectUnit(int unitID)
	{
		if (backButton == null)
		{
			return;
		}
		
		bool isUpdate = false;
	
		if (editTeamParent != null)
		{		
			List<int> list = ClientData.instance.UserData.GetTeamList(-1);
			
			if (list == null)
				return;
			
			bool sameUnitDifRare = false;
			int realPosition = -1;
			UnitDataObject udo = ClientData.GetUnitData(unitID);
			if (udo != null)
			{
			    // Finds the picked unit in the team, or a member whose unit data has the same
			    // name; sameUnitDifRare tells the two apart, and without unit data realPosition
			    // stays -1.
			    realPosition = list.FindIndex(x =>
			    {
			        if (unitID == x)
			        {
			            sameUnitDifRare = false;
			            return true;
			        }
			        UnitDataObject udoCompare = ClientData.GetUnitData(x);
			        if (udoCompare == null || string.IsNullOrEmpty(udoCompare.name))
			            return false;
			        if (udoCompare.name.Equals(udo.name))
			        {
			            sameUnitDifRare = true;
			            return true;
			        }

			        return false;
			    });
			}

		    // The unit is not in the team: remove the slot, append when teamIdx is past the end
		    // and no member shares its name, or overwrite the slot.
		    if (realPosition < 0) // replace
			{		
				if (unitID == UnitsCard.REMOVE_CARD_ID)
				{
					isUpdate = RemoveFromIdx(teamIdx);
				}
				else if (teamIdx >= list.Count)
				{
					string unitName = ClientData.GetUnitData(unitID).name;
					bool nameDuplicate = false;
					foreach (int memberID in list)
					{
						if (ClientData.GetUnitData(memberID).name.Equals(unitName))
						{
							nameDuplicate = true;
							break;
						}
					}

					if (!nameDuplicate)
					{
						list.Add(unitID);
						isUpdate = true;
					}
					else
					{
						string unitCaption = Caption.Get("unit_" + unitID);
						BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"),
			Caption.Get("error_UnitNameDuplicate", unitCaption), null);
					}
				}
				else
				{
					list[teamIdx] = unitID;
					isUpdate = true;
				}
			}
			else if (teamIdx != realPosition)
			{				
				// The unit is elsewhere in the team. With teamIdx past the end it is copied to the
				// end and removed from its old slot; otherwise the two slots swap, for example
				// team [5,8,12], teamIdx 0, pick 12 gives [12,8,5].
				if (teamIdx >= list.Count)
				{
					list.Add(list[realPosition]);
					isUpdate = RemoveFromIdx(realPosition);
				}
				else
				{
					// A same-named member is first replaced by the picked unit, so the swap moves
					// the new unit into teamIdx.
					if (sameUnitDifRare)
					{
						list[realPosition] = unitID;
					}
                    int tmpID = list[teamIdx];
					list[teamIdx] = list[realPosition];
					list[realPosition] = tmpID;
					isUpdate = true;
				}
			}
			else // same position
			{
				// Picking the unit already in this slot changes nothing unless it is a same-named
				// unit with a different ID.
				if (realPosition == teamIdx)
				{
					if (sameUnitDifRare)
					{
						list[teamIdx]=unitID;
						isUpdate = true;
					}
				}
			}
			
		}
		else if (URL.Contains("/usekeypage/"))
		{
		}
		
		if (isUpdate)
		{
			backButton.OnIconClick();
		}
	}
	
	/// <summary>
	/// Single-pick mode: clears any previous selection and marks only this card, forcing its
	/// selector visible.
	/// </summary>
	public void SelectUnit(UnitsCard unitsCard)
	{
		Debug.Log("Select unit unitsCard");
		foreach(UnitsCard listUnit in selectUnits)
		{
			listUnit.SelectCard(false);
		}
		
		selectUnits.Clear();
		
		selectUnits.Add(unitsCard);
		unitsCard.SelectCard(true);
		if (unitsCard.selector.gameObject.activeSelf == false)
			unitsCard.selector.gameObject.SetActive(true);
		
	}
	
	
	/// <summary>
	/// Returns true only when a slot was removed; a team of one is never emptied but gets a warning
	/// instead, and an out-of-range index does nothing.
	/// </summary>
	public bool RemoveFromIdx(int idx)
	{
		List<int> teamArr = ClientData.instance.UserData.GetTeamList(-1);
		
		if (teamArr == null || teamArr.Count <= 0)
		{
			return false;
		}
		
		if (teamArr.Count == 1)
		{
			// warning : delete 2nd
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"),
				Caption.Get("TeamSizeCanNotBeZero"),
				null);
		}
		else if (idx >= 0 && idx < teamArr.Count)
		{
			teamArr.RemoveAt(idx);
			return true;
		}
		
		return false;
	}
	
	public void Sorting() 
	{
		// Works only when the sort button leads to the sorting page; SortUnit is passed as the
		// callback to apply the chosen key.
		if (sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL))
		{
			return;
		}
		
		BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, new SendBack(SortUnit));
		sortBtn.OnIconClick();
	}
	
	// sort function for sorting page
	public void SortUnit()
	{
		if (TheScroll != null) 
		{
			TheScroll.ResetPosition();
		}
		
		// An empty key only resets the scroll position; cards keep their current names and order.
		if (sortingKey == string.Empty) 
		{
			// only reset sorting idx
			return;
		}
		
		List<Transform> cards = TheGrid.GetChildList();
		
		foreach (Transform card in cards)
		{
			UnitsCard uc = card.GetComponent<UnitsCard>();
			
			// The switched-out unit is named with the remove-card index, 0, so it compares first
			// by name.
			if (originUnitID > -1 && uc.unitID == originUnitID)
			{
				uc.gameObject.name = string.Format("{0:000000}", GetSortIndex(UnitCard.REMOVE_CARD_ID));
			}
			else
			{
				int idx = GetSortIndex(uc.unitID);
				uc.gameObject.name = string.Format("{0:000000}", idx);
			}
		}
		
		TheGrid.Reposition();
		
		// Rebuilds the shared order: visible teammate cards first, then visible main-grid cards in
		// grid order.
		if (sortedUnitID != null)
		{
			sortedUnitID.Clear();
		}
		else
		{
			sortedUnitID = new List<int>();
		}
		
		// sorted list need to cache do team tab
		
		// get all unit in teammates first
		if (TeammateGrid != null)
		{
			cards = TeammateGrid.GetChildList();
			
			foreach (Transform card in cards)	
			{
				UnitsCard uc = card.GetComponent<UnitsCard>();
				
				if (uc == null)
				{
					continue;
				}
				
				if (uc.IsNoShow || !uc.gameObject.activeSelf)
				{
					continue;
				}
				
				sortedUnitID.Add(uc.unitID);
			}
		}
		
		// get unit who is showing
		cards = TheGrid.GetChildList();
		
		for (int i = 0; i < cards.Count; i++)
		{
			UnitsCard uc = cards[i].GetComponent<UnitsCard>();
			
			if (uc == null)
			{
				continue;
			}
			
			// Keep this 2 line: touch all widget can enable it directly
			if (uc.gameObject.activeSelf)
			{
				uc.gameObject.SetActive(false);
				uc.gameObject.SetActive(true);
			}
			
			if (uc.IsNoShow || !uc.gameObject.activeSelf)
			{
				continue;
			}
			
			sortedUnitID.Add(uc.unitID);
		}
		
		if (sortKeyLabel != null)
		{
			sortKeyLabel.text = sortCap;
		}
		
		
		
		
		// cull it!
		if (TheGrid.cullUnseen) {
			// Culling runs after the reposition so it sees the final card positions.
			TheGrid.CullContent();
		}
		if (TheScroll != null) {
			TheScroll.ResetPosition();
		}
	}
	
	// get deciding index by sorting
	private int GetSortIndex(int unitID)
	{
		// Lower results come first. The remove card gives 0. "ID" and "Seniority" give value plus
		// one, ascending; for example ID 42 gives i = 43, then 999956, and returns 43. Other keys
		// give 999998 minus the property, so larger properties come first; for example 10 gives
		// 999988.
		InitialSortKey();
		
		UserDataObject ud = ClientData.instance.UserData;
		int i = -1;
		
		if (unitID == UnitCard.REMOVE_CARD_ID)
		{
			i = 999999;
		}
		else
		{

			if (sortingKey.Equals("Seniority"))
			{
				i = ud.units.FindIndex(uo=>uo.id == unitID);
			}
			else if (sortingKey.Equals("ID"))
			{
				i = unitID;
			}
			else
			{
				UnitObject uo = ud.GetUnitObjByID(unitID);
				if (uo == null) 
				{
					Debug.LogWarning(unitID.ToString()+" !!!!!!!");
					return 999999;
				}
				    
				i = uo.GetPropertyByStr(sortingKey);
			}
			// Seniority is the unit's index in the user's unit list, so a unit missing from it
			// gives -1 here and 0 after this step.
			i++;

			if (sortingKey == "UnitElem" 
				|| sortingKey == "Seniority"
				|| sortingKey == "ID")
				i = 999999-i;
		}
		
		// WORKROUND : NGUI BUG
		return 999999 - i;
	}

    /// <summary>
    /// Set suitable BoxCollider, ButtonController, Rigidbody and Parent to result
    /// Warning : there're need to use UIPanel through code
    /// Reference : GameObject prefab Card
    /// </summary>
    /// <param name="refGO"></param>
    /// <param name="result"></param>
    /// <returns></returns>
	public static GameObject InitialCardSet(GameObject refGO, GameObject result)
	{
		// Set like prefab
		BoxCollider bc = refGO.GetComponent<BoxCollider>();
		// Copies the prefab's collider size and centre, then adds a kinematic rigidbody that
		// ignores gravity; existing components on result are reused, not replaced.
		if (bc != null)
		{
			BoxCollider bcResult = result.GetComponent<BoxCollider>();
			if (bcResult == null)
			{
				bcResult = result.AddComponent<BoxCollider>();
			}
			
			// Set Size and INFO
			bcResult.size = bc.size;
			bcResult.center = bc.center;
			
			Rigidbody rb = result.GetComponent<Rigidbody>();
			if (rb == null)
			{
				rb = result.AddComponent<Rigidbody>();
			}
			
			// FIELD
			rb.isKinematic = true;
			rb.useGravity = false;
		}
		
		// Copies the prefab's button target and location so reused cards respond like the prefab.
		ButtonController bctl = refGO.GetComponent<ButtonController>();
		if (bctl != null)
		{
			ButtonController bctlResult = result.GetComponent<ButtonController>();
			if (bctlResult == null)
			{
				bctlResult = result.AddComponent<ButtonController>();
			}
			
			bctlResult.goURL = bctl.goURL;
			bctlResult.location = bctl.location;
		}
		
		// Both objects must carry a UnitsCard whose unitSprite is set, since neither lookup is
		// checked before use.
		UIPanel panelRef = refGO.GetComponent<UnitsCard>().unitSprite.GetComponent<UIPanel>();
		UIPanel panelResult = result.GetComponent<UnitsCard>().unitSprite.GetComponent<UIPanel>();
		
		if (panelRef != null && panelResult != null)
		{
			panelResult.depth = panelRef.depth;
		}
			
		return result;
	}

    public void LockedAll()
    {
		LockUnits(true);
    }
	
	public void UnlockedAll()
	{
		LockUnits(false);
	}
	
	/// <summary>
	/// Card visuals update and deselect at once, while the server call runs in
	/// BaseLobbyMode.lockedunits, whose callback clears selectUnits afterwards.
	/// </summary>
	private void LockUnits(bool locked)
	{
		List<int> unitIDArr = new List<int>();
		
		foreach (UnitsCard unit in selectUnits)
		{
			unitIDArr.Add(unit.unitID);
			unit.LockThisCard(locked);
			unit.SelectCard(false);
		}
		
		StopCoroutine("lockedunits");
		StartCoroutine(BaseLobbyMode.instance.lockedunits(unitIDArr, locked, ()=>{selectUnits.Clear();}));
	}

    public void BreakUnitLimit()
    {
        // Exactly one selected unit is required; the confirm then runs BreakingLimit, which uses
        // one of item itemID on that unit and goes back.
        if (selectUnits.Count != 1)
        {
            BaseLobbyMode.instance.OpenMsg(LanguageLoader.GetInstance().GetCaption("Warning"),
                Caption.Get("error_NoSelectUnit"),
                delegate(GameObject go) { });
            return;
        }

        UnitsCard unit = selectUnits[0];
        int unitID = unit.unitID;

        BaseLobbyMode.instance.OpenMsg(LanguageLoader.GetInstance().GetCaption("Warning"),
                Caption.Get("ConfirmItemUseToUnitMsg", Caption.Get("unit_" + unitID), Caption.Get("Item_" + itemID)),
                delegate(GameObject go) { StartCoroutine(BreakingLimit()); },
                delegate(GameObject go) { });
    }

    IEnumerator BreakingLimit()
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        
        UnitsCard selectUnit = selectUnits[0];
        int unitID = selectUnit.unitID;
        
        IEnumerator usingItem = BaseLobbyMode.instance.UseItem(itemID, 1, unitID, -1);
        while (usingItem.MoveNext())
        {
            yield return usingItem.Current;
        }

        backButton.OnIconClick();

        BaseLobbyMode.instance.CloseConnectingPage();
    }
}
