/*
 * Drives a unit detail page that shows one unit's card, stats, passive skill, class text, back
 * story and limit-break story cards, and lets the player step through units, lock, dismiss or open
 * quests. OnOpen picks a section URL from the open parameters, and Setup then fills every panel
 * for one unit id; GoToNext, GoToPrevious, RefreshPage and Refresh call Setup or the card's own
 * Setup again for a new or updated unit. activeURL set in OnOpen decides library versus team
 * behaviour in later calls. Dismissal is a chain of two confirm dialogs followed by a server
 * coroutine, and one static model viewer is shared by every instance of the page.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitDetailPage : UIFramePage
{
	/// <summary>
	/// Static, so it is created once by the first Setup and then reused for every unit and every
	/// instance of this page; ToggleShowModelImg relies on Setup having created it first.
	/// </summary>
	private static ModelViewer modelViewer = null;
	public int unitID = 0;
	public UnitsCard unit;

	/// <summary>
	/// Section URL such as "/forlibrary/" or "/forteam/"; OnClose resets it to empty, and lock,
	/// skill selection and next/previous all branch on it.
	/// </summary>
	public string activeURL;

	public GameObject defaultState;
	public EquipSkillPage equipSkill;
	public ButtonController BackLibraryButton;
	public ButtonController BackTeamButton;
	public ButtonController GoEquipSkillBtn;

	public UIButton PromotionBtn;
	public UISprite PromotionEnableSprite;
	public UIButton DismissBtn;
	public UIButton GoBranchBtn;
	public UISprite QuestSprite;

	public TabPage libTabPage;
	public TabPage teamTabpage;

	public GameObject LockBtnGO;
	public UILabel StateLabel;

	public PSkillInfoObj PSkillObj;
	public UILabel ClassInfoLabel;
	public UILabel backStoryLabel;

	public UIScrollView storyScroll;
	public UIGrid storyGrid;
	public GameObject guildLineObj;

	public GameObject[] LimitStoryCard;
	public UIScrollView LimitStoryScroll;
	public UIGrid LimitStoryGrid;

	public UILabel SwitchModelLabel;
	public GameObject modelViewerPrefab;
	public Camera uiCam;
	public UIWidget modelFrame;

	public UIButton PrevBtn, NextBtn;

	/// <summary>
	/// True while the 3D model is shown in place of the unit sprite; it persists across units, so
	/// Setup reapplies it.
	/// </summary>
	bool showModelNotImg = false;
	/// <summary>
	/// Guards Dismissing so that repeated confirmations start only one server request.
	/// </summary>
	bool dismissing = false;
	bool showLocker = false;

	/// <summary>
	/// KP reward text shown in both dismissal dialogs; it keeps its old value when the unit has no
	/// UnitObject.
	/// </summary>
	string saleKPPrice = "1";
	UnitCardType infoType = UnitCardType.fulldetail;
	/// <summary>
	/// Set by Setup from its levelOne argument and reused by RefreshPage, Refresh and next/previous
	/// navigation.
	/// </summary>
	bool isLib = true;

	void Awake ()
	{
		// Falls back to the first UnitsCard under this object when none was assigned.
		if (unit == null)
			unit = GetComponentInChildren<UnitsCard> ();
	}

	// Use this for initialization
	void Start ()
	{
	}

	// Update is called once per frame
	void Update ()
	{
	}

	public override void OnOpen (string[] param)
	{
		// The third open parameter names the section, so "forteam" becomes "/forteam/"; without
		// it, activeURL keeps its previous value and only the default status panel is opened.
		if (param.Length > 2 && !string.IsNullOrEmpty (param [2])) {
			activeURL = "/" + param [2] + "/";
			UIFrameManager.GoURL(activeURL);
		} else {
			UIFrameManager.GoURL("/unitdetailstatus/");
			defaultState.SetActive (true);
		}

		// This local variable shadows the field, so opening the page does not change the library
		// flag that Setup stores.
		bool isLib = activeURL.Equals ("/forlibrary/");
		if (isLib) {
			libTabPage.openTabB ();
			RefreshStory ();
		} else if (activeURL.Equals ("/forteam/")) {
			teamTabpage.openTabA ();
		}

		// Previous and next buttons appear only when the default status panel is hidden.
		NextPrevBtnOpen (!defaultState.activeSelf);

		SetPromotion ();
		
		base.OnOpen (param);

		ClosePSkillInfo ();
		CloseClassInfo ();

		if (storyScroll != null) {
			storyScroll.ResetPosition ();
		}

		// Only the team section shows the lock toggle; LockThisUnit checks the same flag.
		showLocker = activeURL.Equals ("/forteam/");
		if (unit != null) {
			unit.ShowLocked(showLocker);
			unit.CloseNoUseAtLibrary(isLib);
		}
	}

	public void RefreshPage() {
		Setup (unitID, UnitCardType.fulldetail, this.isLib);
	}

	public override void OnClose ()
	{
		// Undoes OnOpen: a section URL is closed; otherwise the default panel that OnOpen showed
		// is hidden.
		if(!string.IsNullOrEmpty(activeURL)) {
			UIFrameManager.CloseURL(activeURL);
		} else {
			defaultState.SetActive(false);
		}
		activeURL = string.Empty;
		
		base.OnClose ();
	}

	public void Close ()
	{
		ButtonSFX.ins.Close ();
		UIFrameManager.CloseURL (URL);
	}

	/// <summary>
	/// Swaps between the 3D model and the 2D sprite, keeping exactly one of them active.
	/// </summary>
	public void ToggleShowModelImg ()
	{
		ButtonSFX.ins.Ok ();
		showModelNotImg = !showModelNotImg;

		modelViewer.SetVisibility (showModelNotImg);
		unit.unitSprite.gameObject.SetActive (!showModelNotImg);

		if (SwitchModelLabel != null) {
			SwitchModelLabel.text = showModelNotImg ? Caption.Get ("SwitchImage") : Caption.Get ("SwitchModel");
		}
	}

	public void NextPrevBtnOpen(bool open){
		NextBtn.gameObject.SetActive (open);
		PrevBtn.gameObject.SetActive (open);
	}

	/// <summary>
	/// levelOne doubles as the library flag: when true and the unit is in the library, the stats
	/// shown are those of the max-level object for its limit rather than the owned unit.
	/// </summary>
	public void Setup (int id, UnitCardType type, bool levelOne = false)
	{
		if (unit == null){
			return;
		}

		unitID = id;
		unit.Setup (id, type, levelOne);

		unit.unitSprite.gameObject.SetActive (!showModelNotImg);

		// Uses Contains here, so any URL starting with "/forteam" shows the lock.
		showLocker = activeURL.Contains ("/forteam");
		if (unit != null) {
			unit.ShowLocked(showLocker);
		}

		// The viewer is parented under the unit card and starts hidden; visibility is then set
		// from showModelNotImg for the current unit.
		if (modelViewer == null) {
			var go = GameObject.Instantiate (modelViewerPrefab) as GameObject;
			go.transform.parent = unit.transform;
			modelViewer = go.GetComponent<ModelViewer> ();
			modelViewer.SetupCamera (uiCam, modelFrame);
			modelViewer.SetVisibility (false);
		}
		if (modelViewer != null) {
			modelViewer.Setup (unitID);
			modelViewer.SetVisibility (showModelNotImg);
		}

		infoType = type;
		this.isLib = levelOne;

		// limit station index 
			
		var unitLib = ClientData.instance.UserData.unitsLibrary.Find (ulo => ulo.id == id);
		// -1 hides every limit story card. For example, a library maxLimit of 2 activates cards 0,
		// 1 and 2 in the loop below. The player's main unit always stays at -1.
		int maxLimitStation = -1;
		if (unitLib != null && !UnitDataObject.IsMyMainUnit(unitID)) {
			maxLimitStation = unitLib.maxLimit;
		}

		UnitObject uo;
		if (levelOne && unitLib != null) {
			uo = UnitsCard.GetLvMaxUnitObjectByLimit (unitID, unitLib.maxLimit);
			StateLabel.text = "Lv." + uo.lv + " 時的能力值";
		} else {
			uo = ClientData.instance.UserData.units.Find (x => x.id == unitID);
			StateLabel.text = Caption.Get("UnitState");
		}

		if (uo != null) {
			saleKPPrice = uo.GetKP().ToString();
			unit.SetAbility (uo);
		}

		var ud = ClientData.GetUnitData (unitID);
		if (ud != null) {
			int passiveskill = ud.passiveSkill;
			PSkillObj.Setup(passiveskill);
			ClosePSkillInfo ();

			RefreshStory ();

			ClassInfoLabel.text =  Caption.Get("class_info_"+ud._class);
		}



		// No event file at limit 1 means the unit has no limit stories, so all cards are hidden.
		string cutIn = LobbyMode.CheckGachaEventFile(id, 1);
		if (string.IsNullOrEmpty(cutIn)) {
			maxLimitStation = -1;
		}

		// The scroll is reset before and after the grid reposition so the list starts at the top
		// with the new card count.
		LimitStoryScroll.ResetPosition ();
		for (int i = LimitStoryCard.Length - 1; i >= 0; i--) {
			LimitStoryCard [i].gameObject.SetActive (i <= maxLimitStation);
		}
		LimitStoryGrid.Reposition ();
		LimitStoryScroll.ResetPosition ();

		SetPromotion ();

		// An owned, dismissable unit can be dismissed only while unlocked; in every other case the
		// button simply follows CanDismiss.
		bool candismiss = UnitDataObject.CanDismiss(unitID);
		if (candismiss && uo != null) {
			SetDismiss (!uo.locked);
		} else {
			SetDismiss (candismiss);
		}

		LockBtnGO.SetActive (UnitDataObject.CanDismiss (unitID));

		SetBranch ();
	}

	public void RefreshSaleKP(UnitObject uo) {
		if (uo != null) {
			saleKPPrice = uo.GetKP ().ToString ();
		}
	}

	/// <summary>
	/// Sizes the ruled lines under the story text. With a label height of 250 and a cell height of
	/// 40, integer division gives 6 lines: missing lines are created, the first 6 are shown, and
	/// any extras are destroyed.
	/// </summary>
	private void RefreshStory ()
	{
		if (backStoryLabel != null) {
			if (storyScroll != null) {
				storyScroll.ResetPosition ();
			}

			backStoryLabel.text = Story.Instance.getUnitStory (unitID);
			backStoryLabel.ResizeCollider ();

			int count = backStoryLabel.height / (int)storyGrid.cellHeight;
			List<UnityEngine.Transform> list = storyGrid.GetChildList ();
			if (list != null) {
				if (count - list.Count > 0) {
					this.CreateGuildLine (count - list.Count);
				}
			}

			list = storyGrid.GetChildList();
			for(int i=0; i<list.Count; i++){
				list [i].gameObject.SetActive (i < count);
				// Unity's Destroy is deferred to the end of the frame, so the children are hidden
				// first and disappear from the grid immediately.
				if (!list [i].gameObject.activeSelf) {
					GameObject.Destroy (list [i].gameObject);
				}
			}

			storyGrid.repositionNow = true;
			if (storyScroll != null) {
				storyScroll.ResetPosition ();
			}
		}
	}

	/// <summary>
	/// Each copy of guildLineObj is added to the grid and its local transform is reset so the grid
	/// controls its placement.
	/// </summary>
	private void CreateGuildLine(int createCount) {
		for (int i = 0; i < createCount; i++) {
			var go = GameObject.Instantiate (guildLineObj) as GameObject;
			storyGrid.AddChild (go.transform, false);
			go.SetActive (true);
			MiscUtilities.ResetLocalTransformation(go.transform);
		}
	}

	public void OpenPSkillInfo ()
	{
		PSkillObj.gameObject.SetActive (true);
		ButtonSFX.ins.Open ();
		// Schedules deactivate-then-activate pairs at roughly 0.02 s steps from 0.1 s to 0.2 s, so
		// the panel's OnEnable runs several times after it opens.
		for (float i = 0.1f; i <= 0.2f; i += 0.02f) {
			CoroutineHub.GetInstance ().StartCoroutine (
                MiscUtilities.DelayedLambda0Arg(i, () => {
					PSkillObj.gameObject.SetActive (false);
					PSkillObj.gameObject.SetActive (true);
		}));
		}
	}

	public void ClosePSkillInfo ()
	{
		PSkillObj.gameObject.SetActive (false);
		ButtonSFX.ins.Close ();
	}

	public void OpenClassInfo ()
	{
		ClassInfoLabel.gameObject.SetActive (true);
		ButtonSFX.ins.Open ();
	}

	public void CloseClassInfo ()
	{
		ClassInfoLabel.gameObject.SetActive (false);
		ButtonSFX.ins.Close ();
	}

	public void SelectSkill()
	{
		// Skill equipping is only offered from the team section.
		if(!activeURL.Contains("team")) {
			return;
		}
		equipSkill.SetFixedUnit (unitID);
		GoEquipSkillBtn.OnIconClick ();
	}

	/// <summary>
	/// First of two confirmations. Accept leads to AcceptingDismiss, which waits 0.3 s before it
	/// shows the second dialog.
	/// </summary>
	public void Dismiss ()
	{
		ButtonSFX.ins.Ok ();
		BaseLobbyMode.instance.OpenMsg (
			Caption.Get ("TeamDismissTitle"), Caption.Get ("TeamDismissCaption") + "\n" +
            Caption.Get("TeamDismissReward", new string[] { this.saleKPPrice, Caption.Get("Karma")}), 
            new MessagePage.Callback (AcceptDismiss), new MessagePage.Callback (CancelDismiss));
	}

	void CancelDismiss (GameObject go)
	{
	}

	void AcceptDismiss (GameObject go)
	{
		this.StartCoroutine(this.AcceptingDismiss());
	}

	IEnumerator AcceptingDismiss()
	{
		yield return new WaitForSeconds(0.3f);
		BaseLobbyMode.instance.OpenMsg (Caption.Get ("TeamDismissTitle"), Caption.Get ("TeamDismissDoubleCaption") + "\n" +
            Caption.Get ("TeamDismissReward", new string[]{this.saleKPPrice, Caption.Get("Karma")}), 
            new MessagePage.Callback (DoubleAcceptDismiss), new MessagePage.Callback (CancelDismiss));
	}

	void DoubleAcceptDismiss (GameObject go)
	{
		// Runs on CoroutineHub rather than on this page, so it does not depend on this page's
		// coroutines.
		CoroutineHub.GetInstance().StartCoroutine(Dismissing());
	}

	/// <summary>
	/// Order matters: pending team data is committed, the server dismisses the unit, and user data
	/// is reloaded, each step finishing before the next begins. On failure an error dialog reloads
	/// scene 0; on success the page closes and the team URL opens.
	/// </summary>
	IEnumerator Dismissing ()
	{
		if (dismissing) {
			yield break;
		}
		dismissing = true;

		BaseLobbyMode.instance.OpenConnectingPage();

		var commitingTeam = BaseLobbyMode.instance.CommitTeamDataBackground();
		while (commitingTeam.MoveNext()) {
			yield return commitingTeam.Current;
		}

		var param = new Dictionary<string, object>();
		var response = new ServerResponseObject();
		param.Add("unitId", unitID);
		var e = ServerUtil.RESTCall("Dismiss", param, response);
		while(e.MoveNext()) {
			yield return e.Current;
		}

		e = BaseLobbyMode.instance.UpdateUserData();
		while (e.MoveNext()) {
			yield return e.Current;
		}

		nonParamFunc clearFunc = new nonParamFunc ( () => {
			Close ();
			UIFrameManager.GoURL (BackTeamButton.goURL);
			BaseLobbyMode.instance.CloseConnectingPage ();
		} );

		if (response.IsFailed) {
			var code = response.Result;
			BaseLobbyMode.instance.OpenMsg (Caption.Get ("Error"), Caption.Get ("error_WithCode", new string[]{code}), new MessagePage.Callback ((GameObject go) => {
				Application.LoadLevel(0);
			}));
			yield break;
		}

		clearFunc();
		dismissing = false;
	}

	/// <summary>
	/// Builds the ordered id list lazily from user data if the list page has not sorted it yet,
	/// then moves to the following id through MiscUtilities.WrapInt. Afterwards it unloads unused
	/// assets left by the previous unit.
	/// </summary>
	public void GoToNext ()
	{
		ButtonSFX.ins.Click();

		List<int> sortedUnitID = null;
		if (activeURL.Equals ("/forlibrary/")) {
			if (UnitLibraryPage.sortedUnitIDLib == null) {
				UnitLibraryPage.sortedUnitIDLib = new List<int> ();
			
				var unitsLibrary = ClientData.instance.UserData.unitsLibrary;
				for (int i = 0; i < unitsLibrary.Count; i++) {
					UnitLibraryPage.sortedUnitIDLib.Add (unitsLibrary [i].id);
				}
			}
			sortedUnitID = UnitLibraryPage.sortedUnitIDLib;
	
		} else if (activeURL.Equals ("/forteam/")) {
			if (SelectListPage.sortedUnitID == null) {
				SelectListPage.sortedUnitID = new List<int> ();
			
				foreach (UnitObject uo in ClientData.instance.UserData.units) {
					SelectListPage.sortedUnitID.Add (uo.id);
				}
			}
		
			sortedUnitID = SelectListPage.sortedUnitID;
		}



		if (sortedUnitID == null) {
			Debug.LogWarning ("!!");
			return;
		}

		int index = sortedUnitID.FindIndex (id => id == unitID);
		if (index < 0) {
			Debug.LogWarning ("!!");
			return;
		}

		// For example, a 5-id list with the current unit at index 4 asks WrapInt for index 5 with
		// count 5.
		index = MiscUtilities.WrapInt (index + 1, sortedUnitID.Count, 0);

		Setup (sortedUnitID [index], infoType, isLib);

		Debug.LogWarning ("Unload resources");
		Resources.UnloadUnusedAssets ();
	}

	/// <summary>
	/// Mirrors GoToNext but moves to the preceding id.
	/// </summary>
	public void GoToPrevious ()
	{
		ButtonSFX.ins.Click();

		List<int> sortedUnitID = null;
		if (activeURL.Equals ("/forlibrary/")) {
			if (UnitLibraryPage.sortedUnitIDLib == null) {
				UnitLibraryPage.sortedUnitIDLib = new List<int> ();

				var unitsLibrary = ClientData.instance.UserData.unitsLibrary;
				for (int i = 0; i < unitsLibrary.Count; i++) {
					UnitLibraryPage.sortedUnitIDLib.Add (unitsLibrary [i].id);
				}
			}
			sortedUnitID = UnitLibraryPage.sortedUnitIDLib;

		} else if (activeURL.Equals ("/forteam/")) {
			if (SelectListPage.sortedUnitID == null) {
				SelectListPage.sortedUnitID = new List<int> ();

				foreach (UnitObject uo in ClientData.instance.UserData.units) {
					SelectListPage.sortedUnitID.Add (uo.id);
				}
			}

			sortedUnitID = SelectListPage.sortedUnitID;
		}



		if (sortedUnitID == null) {
			Debug.LogWarning ("!!");
			return;
		}

		int index = sortedUnitID.FindIndex (id => id == unitID);
		if (index < 0) {
			Debug.LogWarning ("!!");
			return;
		}

		index = MiscUtilities.WrapInt (index - 1, sortedUnitID.Count, 0);

		Setup (sortedUnitID [index], infoType, isLib);

		Debug.LogWarning ("Unload resources");
		Resources.UnloadUnusedAssets ();
	}

	/// <summary>
	/// Updates the card and the dismiss button locally first, then sends the new lock state for
	/// this single unit to the server.
	/// </summary>
	public void LockThisUnit ()
	{
		if (!showLocker || unit == null) {
			return;
		}
		var uo = ClientData.instance.GetUnit (unitID);
		if (uo == null) {
			return;
		}
		// opposite locked state
		bool isLocked = !uo.locked;
		unit.LockThisCard (isLocked);
		SetDismiss (!isLocked);
		List<int> idlist = new List<int> ();
		idlist.Add (unitID);
		StopCoroutine ("lockedunits");
		StartCoroutine (BaseLobbyMode.instance.lockedunits (idlist, isLocked, () => {}));
	}

	float lastTime = -2f;

	/// <summary>
	/// Throttles voice playback to one call per 2 real-time seconds; lastTime starts at -2, so the
	/// first tap plays. The event is fixed to beforeAttack, so a random line from 0 to 2 is chosen,
	/// since the int Range upper bound is exclusive.
	/// </summary>
	public void playUnitCV ()
	{
		if (Time.realtimeSinceStartup - lastTime <= 2f) {
			return;
		}

		lastTime = Time.realtimeSinceStartup;
		var e = SceneController.SpeakEvent.beforeAttack;
		int r = 0;
		if (e == SceneController.SpeakEvent.beforeAttack) {
			r = UnityEngine.Random.Range(0, 3);
		}
		CVManager.GetInstance().PlayVoice(this.unitID, e, r);
	}

	public void GoBranchQuest() {
		ButtonSFX.ins.Open();
		UIFrameManager.GoURL ("/questpage/" + unitID.ToString ());
		UIFrameManager.CloseURL (URL);
	}

	public void PlayGachaEvent (GameObject target)
	{
		ButtonSFX.ins.Open();
		if (LimitStoryCard == null) {
			return;
		}

		// The limit index comes from the clicked object's name, so "Card_3" gives 3; the index
		// must be in range and its card must be active.
		int unlockLimit = int.Parse (target.name.Substring ("Card_".Length));
		if (unlockLimit < 0 || unlockLimit >= LimitStoryCard.Length || !LimitStoryCard[unlockLimit].gameObject.activeSelf) {
			return;
		}

		// The event is played over the image view, so the model is switched off first.
		if (showModelNotImg) {
			ToggleShowModelImg();
		}

		StartCoroutine (PlayEvent (unitID, unlockLimit));
	}

	/// <summary>
	/// Rebuilds the card with the stored type and refreshes the KP price. In library mode the price
	/// uses the level-one object, whereas Setup uses the max-level one.
	/// </summary>
	public void Refresh ()
	{
		if (unit == null) {
			return;
		}

		unit.Setup (unitID, infoType, isLib);
		var ul = ClientData.instance.UserData.unitsLibrary.Find (input => input.id == unitID);
		UnitObject uo;
		if (isLib && ul != null) {
			uo = UnitsCard.GetLvOneUnitObject (unitID, ul.maxLimit);
		} else {
			uo = ClientData.instance.UserData.units.Find(x => x.id == unitID);
		}

		if (uo == null) {
			return;
		}

		saleKPPrice = uo.GetKP().ToString();
	}

	IEnumerator PlayEvent (int id, int limit)
	{
		string filePath = LobbyMode.CheckGachaEventFile (id, limit);
		if (string.IsNullOrEmpty (filePath)) {
			yield break;
		}

		var go = GameObject.Instantiate (Resources.Load ("UI/Prefab/EventMode")) as GameObject;
		BaseLobbyMode.InitialEventMode (go, null);
		var em = go.GetComponent<EventMode> ();
		em.gameObject.SetActive (true);

		em.Load (filePath);

		// Unity compares destroyed objects equal to null, so this waits until the event mode
		// destroys its component, then removes the prefab instance and restarts the lobby music.
		while (em != null) {
			yield return null;
		}

		if (go != null) {
			go.SetActive (false);
			GameObject.Destroy (go);
		}

		MusicManager.play ("BGM/SystemLobby/base", 1f, 1f);
	}

	/// <summary>
	/// The promotion button is enabled only when a promotion entry exists; the overlay sprite shows
	/// while it is disabled.
	/// </summary>
	public void SetPromotion ()
	{
		if (PromotionBtn != null) {
			PromotionBtn.enabled = ClientData.GetPromotionObject (unitID) != null;
			PromotionEnableSprite.gameObject.SetActive (!PromotionBtn.enabled);
		}
	}

	public void SetDismiss (bool canDismiss)
	{
		if (DismissBtn != null) {
			DismissBtn.isEnabled = canDismiss;
		}
	}

	public void SetBranch() {
		if (GoBranchBtn != null) {
			// Ids of 5000 and above, like the main unit, get no quest button or badge.
			if(UnitDataObject.IsMyMainUnit(unitID) || unitID > 4999) { // 隱藏自己與特殊角色無任務
				QuestSprite.gameObject.SetActive (false);
				GoBranchBtn.isEnabled = false;
			} else {
				QuestObject[] quests = QuestObject.GetQuestObjects(unitID);

				int totalQuest = quests == null ? 0 : quests.Length;
				Dictionary<string, int> progress = ClientData.instance.UserData.questProgress;
				int passedQuest = 0;
				if(progress != null && progress.ContainsKey(unitID.ToString())) {
					passedQuest = progress[unitID.ToString()];
				}

				// The badge shows while quests remain, for example 5 quests with 3 passed; the
				// button is enabled whenever the quest array exists, even when it is empty.
				QuestSprite.gameObject.SetActive ((totalQuest - passedQuest) > 0);
				GoBranchBtn.isEnabled = quests != null;
			}
		}
	}

	/// <summary>
	/// Signature of the success callback built in Dismissing.
	/// </summary>
	private delegate void nonParamFunc();
}
