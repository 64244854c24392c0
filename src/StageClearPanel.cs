/*
 * Shows the end-of-battle banner for a win or a loss, then drives the rest of the stage exit. Show
 * plays music, freezes the table and unfolds the banner, then runs _show, which fills the battle
 * result window on a win or the fail window on a loss. Quit and Retry both lead to CommitResult,
 * which sends the outcome to the server and picks what comes next from the reply. LoadNextStage is
 * the shared exit: it fades out and loads a scene chosen from the area ID, the tutorial flag and
 * the revert flag. Coroutines are started on StageMode.instance, so Close deactivating this panel
 * does not stop them.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StageClearPanel : MonoBehaviour {

	public UILabel Label;
	public GameObject ClearObject;
	public GameObject FailObject;
	public UISprite BgSprite;
	public UILabel failCostLabel;
	public GameObject stageFailWindow;
	public AudioSource AS;
	
	/// <summary>
	/// Set by Show and read by every later step to choose between the win and the loss path.
	/// </summary>
	public bool IsWon = false;
	/// <summary>
	/// True only on the Retry path. It goes to the server as the "retry" field, and it makes
	/// LoadNextStage reload "Stage" instead of "UISystem". Quit and a server error reply reset it
	/// to false.
	/// </summary>
	public bool revert = false;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	#region Actions
	void OnEnable() 
	{
	}

	[ContextMenu("Show")]
	public void Show(bool isWon) {
		IsWon = isWon;
		gameObject.SetActive(true);
		
		if(!isWon) {
			MusicManager.play("BGM/SystemStage/gameover",1.0f,1.0f);
		} else {
			MusicManager.play("BGM/SystemStage/victory",1.0f,1.0f);
			MusicManager.setLoop(false);
		}
		
		FailObject.SetActive(!isWon);
		ClearObject.SetActive(isWon);
		
		SceneController.GetInstance().MainCamera.Zoom(SceneController.GetInstance().MainCamera.OriginalFoV+10);
		
		TableCreator.Freeze(true);
		
		Label.alpha = 1;
		// The banner and its background start flattened on Y and are tweened back to full height
		// below. The background opens at once, and the label follows after a 0.5 s delay.
		Label.transform.localScale = new Vector3(1,0,1);
		BgSprite.transform.localScale = new Vector3(1,0,1);
		
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
		parms.Prop("localScale",new Holoville.HOTween.Plugins.PlugVector3Y(1));
		parms.Delay(0.5f);
		Holoville.HOTween.HOTween.To(Label.transform,0.5f,parms);
		
		parms = new Holoville.HOTween.TweenParms();
		parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
		parms.Prop("localScale",new Holoville.HOTween.Plugins.PlugVector3Y(1));
		Holoville.HOTween.HOTween.To(BgSprite.transform,0.5f,parms);

		// A negative area ID skips the result screens. The save entry is overwritten and the scene
		// is left after 2 s.
		if(QuestPassData.AreaID < 0) {
			LocalFileHandler.instance.Save(string.Empty,"RC_TacticsSave");
			StageMode.instance.StartCoroutine(MiscUtilities.DelayedLambda0Arg(2.0f,()=>{
				LoadNextStage(null);
			}));
		} else StageMode.instance.StartCoroutine(_show());
	}
	
	public void Close() {
		gameObject.SetActive(false);
		stageFailWindow.SetActive(false);
	}

	/// <summary>
	/// Builds one line per opened chest from the first OpenedChest entries of the stage cache. With
	/// no opened chest it goes straight to Quit, with no message box.
	/// </summary>
	private void ChestReward(GameObject g)
	{
		var sb = new System.Text.StringBuilder();
		for(int i=0; i<QuestPassData.OpenedChest; ++i)
		{
			var it = ClientData.instance.stageCache.chest[i];
			if(it.type == "skill") sb.Append(LanguageLoader.GetInstance().GetCaption("Skill_" + it.value.ToString()));
			if(it.type == "items") sb.Append(LanguageLoader.GetInstance().GetCaption("Item_" + it.value.ToString()));
			sb.Append(" x " + it.amount);
			sb.Append("\n");
		}
		if(QuestPassData.OpenedChest == 0)
		{
			Quit(g);
			return;
		}

		StageMode.instance.StartCoroutine(_Next(sb.ToString()));
	}
	System.Collections.IEnumerator _Next(string msg)
	{
		// Waits 0.2 s before showing the message box, and the box's button leads to Quit.
		yield return new WaitForSeconds(0.2f);
		StageMode.instance.MsgBox.Show(Caption.Get("StageOpenedChest"),msg,Quit,false);
	}

	void OpenAddFriendPanel()
	{
		// TargetLv comes from the ally leader's level. doneCallback makes closing the panel
		// continue to LoadNextStage.
		if(StageMode.instance.addFriendPanel == null) return;
		
		StageMode.instance.addFriendPanel.isLobbyMode = false;
		StageMode.instance.addFriendPanel.TargetName = ClientData.instance.allyAvatarCache.name;
		StageMode.instance.addFriendPanel.TargetUID = QuestPassData.allyUID;
		StageMode.instance.addFriendPanel.TargetLv = ClientData.instance.allyUserCache.GetLeader ().lv;
		StageMode.instance.addFriendPanel.doneCallback = LoadNextStage;
		StageMode.instance.addFriendPanel.gameObject.SetActive (true);
	}

	public void Quit(GameObject g)
	{
		// deactivate 2D objects
		var t = StageMode.instance.StageUI.transform;
		// Hides every child of the single UI camera except the one named TransitionFade. StageUI
		// itself is then reactivated, because _show deactivated it.
		if(t.childCount != 1) 
		{
			Debug.LogError("UIRoot should only have one child (UICamera)!!");
		} else {
			t = t.GetChild(0);
			foreach(Transform tt in t)
			{
				if(tt.name != "TransitionFade")
					tt.gameObject.SetActive(false);
			}
		}
		StageMode.instance.StageUI.SetActive(true);
		revert = false;
		StageMode.instance.StartCoroutine(CommitingQuitResult());
	}
	
	/// <summary>
	/// Each nested enumerator is stepped by hand, so the commit finishes before the ending sequence
	/// starts. The commit is skipped in the tutorial and in co-op.
	/// </summary>
	System.Collections.IEnumerator CommitingQuitResult()
	{
		if(!GlobalStates.tutorial && !SceneController.GetInstance().IsCoOp) {
			var commit = CommitResult();
			while(commit.MoveNext()) yield return commit.Current;
		}
		var ending = EndingSequence();
		while(ending.MoveNext()) yield return ending.Current;
	}

	System.Collections.IEnumerator EndingSequence()
	{
		StageMode.instance.BattleResultUI.SetActive(false);
		
		if(IsWon || GlobalStates.tutorial) {
			var ev = EndingEvent();
			while(ev.MoveNext()) yield return ev.Current;
		}

		if(!IsWon || GlobalStates.tutorial) {
			LoadNextStage(null);
		} else {
			// The add-friend panel is offered only on a win outside PvP and co-op, when the ally
			// is not already a friend, has a UID and showed up. Every other case leaves through
			// LoadNextStage.
			var addMeMaybe = !QuestPassData.IsPvP 
					&& !SceneController.GetInstance().IsCoOp
					&& !QuestPassData.allyIsFriend 
					&& !string.IsNullOrEmpty(QuestPassData.allyUID)
					&& SceneController.GetInstance().allyShowedUp;
			if(addMeMaybe) {
				OpenAddFriendPanel();
			} else {
				LoadNextStage(null);
			}
		}
	}	

	System.Collections.IEnumerator EndingEvent()
	{
		var sc = SceneController.GetInstance();

		if(IsWon && !QuestPassData.IsPvP || GlobalStates.tutorial) {
			var clear = sc.ClearEvent();
			while(clear.MoveNext()) yield return clear.Current;
		}

		// Set whether or not the clear event ran, so it marks the end of this step even on a loss.
		sc.isClearEventEnd = true;
	}

	/// <summary>
	/// Turns off auto play and waits 1.75 s. It then collapses the background and fades the label,
	/// and waits 1.5 s more before hiding StageUI. In the tutorial or without user data it goes
	/// straight to Quit.
	/// </summary>
	System.Collections.IEnumerator _show()
	{
		SceneController.GetInstance().SwitchAutoPlay(false);
		yield return new WaitForSeconds(1.75f);

		StageMode.instance.BattleResultUI.SetActive(false);
		
		Holoville.HOTween.TweenParms parms = new Holoville.HOTween.TweenParms();
		parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
		parms.Prop("localScale",new Holoville.HOTween.Plugins.PlugVector3Y(0));
		parms.Delay(0.5f);
		Holoville.HOTween.HOTween.To(BgSprite.transform,0.5f,parms);
		
		parms = new Holoville.HOTween.TweenParms();
		parms.Ease(Holoville.HOTween.EaseType.EaseOutCubic);
		parms.Prop("alpha",0);
		Holoville.HOTween.HOTween.To(Label,0.55f,parms);
		
		UIBattleResult UIBR = StageMode.instance.BattleResultUI.GetComponent<UIBattleResult>();
		
		yield return new WaitForSeconds(1.5f);
		StageMode.instance.StageUI.SetActive(false);
		
		if(GlobalStates.tutorial || ClientData.instance.UserData == null) {
			Quit(null);
			yield break;
		}
		
		StageCache stageCahe = ClientData.instance.stageCache;
		
		SceneController sc = SceneController.GetInstance();
		// The result window's back button leads into Quit, and from there into the commit.
		UIBR.CBBack = Quit;
		UIBR.IsNoFirend = true;
		
		if(IsWon){
			// Win
			StageMode.instance.BattleResultUI.SetActive(true);

			var qo = sc.quest;
			string n = string.Empty;
			int i = 0;
			// Writes its caption into the captured n instead of returning it. The reward loop
			// reads n right after each call. An item with 2 gold gives the gold caption followed
			// by "   x 2".
			System.Action<DropItem> BuildRewardStr = (DropItem it)=>
			{
				n = string.Empty;
				if(it.type == "skill") n = Caption.Get("Skill_" + it.value.ToString());
				else if(it.type == "item") n = Caption.Get("Item_" + it.value.ToString());
				else if(it.type == "gold") n = Caption.Get("Gold");
				else if(it.type == "unit") n = Caption.Get("Unit_Treasure");
				n += "   x " + it.amount;
			};

			if(stageCahe == null)
			{
				Debug.LogError("Missing stage cache!!");
				UIBR.IncommingGold = 0;
				for(i=0; i<UIBR.LabelPickedItem.Length; ++i)
					UIBR.LabelPickedItem[i].text = string.Empty;

				for(i=0; i<UIBR.LabelRewardItem.Length; ++i)
					UIBR.LabelRewardItem[i].text = string.Empty;

				UIBR.expBonus = false;
				UIBR.IncommingExp = 0;
			} else {
				// reward
				UIBR.IncommingGold = stageCahe.gold;
				// Reward slots past the number of rewards are emptied and hidden.
				for(i=0; i<UIBR.LabelRewardItem.Length; ++i)
				{
					if(i>= stageCahe.reward.Count)
					{
						UIBR.LabelRewardItem[i].text = string.Empty;
						UIBR.RewardItemObject[i].gameObject.SetActive(false);
					} else {
						var it = stageCahe.reward[i];
						BuildRewardStr(it);
						UIBR.LabelRewardItem[i].text = n;
						UIBR.RewardItemObject[i].SetupData(it);
					}
				}

				// chest
				for(i=0; i< UIBR.LabelPickedItem.Length; ++i)
				{
					// Only slots below both the chest count and OpenedChest are filled. pickReward
					// and the chest sprite are overwritten on each pass, so the last qualifying
					// chest is the one shown.
					if(i >= stageCahe.chest.Count || i>= QuestPassData.OpenedChest)
						UIBR.LabelPickedItem[i].text = string.Empty;
					else
					{
						var it = stageCahe.chest[i];
						UIBR.LabelPickedItem[i].text = Caption.Get("StageOpenedChest");
						// Maps rarity to a sprite tier: 5 or more gives 3, 3 to 4 gives 2, and
						// anything lower gives 1. A rarity of 4 therefore shows "chest_2".
						int rare = stageCahe.chest[i].GetRarity();
						if(rare >= 5) rare = 3;
						else if(rare >= 3) rare = 2;
						else rare = 1;

						UIBR.pickReward = it;
						UIBR.pickRewardSprite.spriteName = "chest_" + rare.ToString();
						UIBR.pickRewardSprite.gameObject.SetActive(true);
					}
				}
				// Both bonus lists are indexed by difficulty. The index is checked against both
				// counts, and a threshold of 0 or less counts as no bonus. When the bonus is not
				// set or not earned, -5 is passed in place of a reward ID.
				if(qo.levelBonusThres != null && qo.levelBonusRewardIDs != null
					&& QuestPassData.difficulty < qo.levelBonusThres.Count
					&& QuestPassData.difficulty < qo.levelBonusRewardIDs.Count
					&& qo.levelBonusThres[QuestPassData.difficulty] > 0)
				{
					var teamUnitIDs = ClientData.instance.UserData.GetTeamList(-1);
					int levelThres = qo.levelBonusThres[QuestPassData.difficulty];
					bool noBonus = false;
					// One team unit above the level threshold is enough to lose the bonus. With
					// threshold 20, levels 18 and 21 give noBonus = true.
					noBonus = teamUnitIDs.Exists(
						id=>{
							int lv = ClientData.instance.UserData.GetUnitObjByID(id).GetLv();
							return lv > levelThres;
						});
					if(!noBonus)
					{
						Debug.LogWarning("Lv Bonus: " + qo.levelBonusRewardIDs[QuestPassData.difficulty]);
						UIBR.SetBonusReward(string.Format(Caption.Get("LevelBonusCondition_QC"),levelThres),
							qo.levelBonusRewardIDs[QuestPassData.difficulty]);
					} else {
						UIBR.SetBonusReward(string.Format(Caption.Get("LevelBonusCondition_QC"),levelThres),-5);
					}
				} else {
					UIBR.SetBonusReward(Caption.Get("NoLevelBonusCondition_QC"),-5);
				}

				if(qo.turnBonusThres != null && qo.turnBonusRewardIDs != null
					&& QuestPassData.difficulty < qo.turnBonusThres.Count
					&& QuestPassData.difficulty < qo.turnBonusRewardIDs.Count
					&& qo.turnBonusThres[QuestPassData.difficulty] > 0)
				{
					// The turn bonus is earned when TurnCount is at most the threshold. With
					// threshold 10, 10 turns earns it and 11 does not.
					bool noBonus = sc.gameState.TurnCount > qo.turnBonusThres[QuestPassData.difficulty];
					if(!noBonus)
					{
						Debug.LogWarning("Turn Bonus: " + qo.turnBonusRewardIDs[QuestPassData.difficulty]);
						UIBR.SetBonusReward(
							string.Format(Caption.Get("Turns_QC"), qo.turnBonusThres[QuestPassData.difficulty]) + Caption.Get("WipeEnemyInTurns_QC"),
							qo.turnBonusRewardIDs[QuestPassData.difficulty]);
					} else {
						UIBR.SetBonusReward(
							string.Format(Caption.Get("Turns_QC"), qo.turnBonusThres[QuestPassData.difficulty]) + Caption.Get("WipeEnemyInTurns_QC"),
							-5);
					}
				} else {
					UIBR.SetBonusReward(Caption.Get("NoTurns_QC"),-5);
				}
				var isAllAlive = sc.numNonEnemyDeath == 0;
				var allexp = 0;
				// allexp stays 0 when difficulty is outside qo.exps, even though the value taken
				// is stageCahe.exp.
				if(QuestPassData.difficulty >= qo.exps.Count)
					Debug.LogError("Bad exps array");
				else
					allexp = stageCahe.exp;

				UIBR.expBonus = false;
				if(isAllAlive)
				{
					// The experience is doubled when no non-enemy unit died and then split with
					// integer division across the team. For example, 300 exp doubles to 600, which
					// gives 200 each for three units.
					allexp *= 2;
					UIBR.expBonus = true;
				}

				UIBR.IncommingExp = allexp / ClientData.instance.UserData.GetTeamList(-1).Count;
			}
		} else {
			// lose
			StageMode.instance.StageUI.SetActive(true);
			
			if(QuestPassData.IsPvP){
				var defeatInfo = Caption.Get("StagePvPScoreLost");
				// Format is applied only to a non-empty caption.
				if(defeatInfo.Length > 0) defeatInfo = string.Format(defeatInfo,"1");
				StageMode.instance.MsgBox.Show(Caption.Get("Defeated"),defeatInfo,Quit,false);
			} else if(sc.IsCoOp) {
				Quit(null);
			} else {
				var defeatInfo = Caption.Get("StageFailedRetryCost3");
				if(defeatInfo.Length > 0) defeatInfo = string.Format(defeatInfo,Caption.Get("Gem"),"1");
				failCostLabel.text = defeatInfo;
				
				parms = new Holoville.HOTween.TweenParms();
				parms.Prop("alpha",0f);
				parms.Ease(Holoville.HOTween.EaseType.Linear);
				Holoville.HOTween.HOTween.To(stageFailWindow,0.35f,parms);

				BgSprite.gameObject.SetActive(false);
				stageFailWindow.SetActive(true);
				
				parms = new Holoville.HOTween.TweenParms();
				parms.Prop("alpha", 1f);
				parms.Ease(Holoville.HOTween.EaseType.Linear);
				Holoville.HOTween.HOTween.To(stageFailWindow,0.35f,parms);
				
				// The panel starts at 75% scale and springs to full size as the fail window
				// appears.
				transform.localScale = new Vector3(0.75f,0.75f,0.75f);
				
				parms = new Holoville.HOTween.TweenParms();
				parms.Prop("localScale", new Vector3(1,1,1));
				parms.Ease(Holoville.HOTween.EaseType.EaseOutExpo);
				Holoville.HOTween.HOTween.To(transform,0.35f,parms);
			}
		}
	}

	public void Retry(GameObject go) {
		// revert is set before CommitResult runs, so the request carries retry = "true". Close
		// runs first and hides both this panel and the fail window.
		revert = true;
		Close();
		StageMode.instance.StartCoroutine(CommitResult());
	}
	#endregion

	#region Helper
	/// <summary>
	/// Does nothing without user data. On a win it sends StageID as the cleared stage and records
	/// the higher of StageID and the stored progress as the area's progress locally.
	/// </summary>
	System.Collections.IEnumerator CommitResult()
	{
		if(ClientData.instance.UserData != null)
		{
			var param = new Dictionary<string,object>();
			param.Add("UID", ClientData.instance.UserData.UID);
			param.Add("openedCount",QuestPassData.OpenedChest);
			param.Add("skillLog",LitJson.JsonMapper.ToJson(
				ClientData.instance.UserData.skills));
			// result
			if(IsWon){
				param.Add("result","true");
				int areaProgress = 0;
				var progress = ClientData.instance.UserData.questProgress;
				if(progress == null) {
					progress = new Dictionary<string,int>();
					ClientData.instance.UserData.questProgress = progress;
				}
				// A missing area entry counts as progress 0. The entry is then removed and
				// re-added, so the stored value is replaced.
				if(!progress.TryGetValue(QuestPassData.AreaID.ToString(),out areaProgress))
				{
					areaProgress = 0;
				}

				areaProgress = Math.Max(areaProgress,QuestPassData.StageID);
				param.Add("areaID",QuestPassData.AreaID);
				param.Add("areaProgress",QuestPassData.StageID);

				progress.Remove(QuestPassData.AreaID.ToString());
				progress.Add(QuestPassData.AreaID.ToString(),areaProgress);
				ClientData.instance.UserData.questProgress = progress;
				param.Add("difficulty",QuestPassData.difficulty);
			} else {
				param.Add("result","false");
				param.Add("retry",revert?"true":"false");
			}

			param.Add("allyUID",QuestPassData.allyUID);
			param.Add("turnCount",SceneController.GetInstance().gameState.TurnCount);
			param.Add("numNonEnemyDeath",SceneController.GetInstance().numNonEnemyDeath);

			ServerResponseObject SRO = new ServerResponseObject();
			var call = ServerUtil.RESTCall("CommitBattleResult",param,SRO);
			while(call.MoveNext()) yield return call.Current;
			
			if(!SRO.IsFailed)
			{
				// An empty object reply changes nothing. An "error_" reply shows an error box that
				// ends in LoadNextStage. Any other reply is parsed as new user data. Outside co-op
				// that restarts the quest and exits early, which skips the save overwrites below.
				if(SRO.Result == "{}"){
					// no thing
				} else if(SRO.Result.StartsWith("error_")) {
					revert = false;
					LocalFileHandler.instance.Save(string.Empty,"RC_TacticsSave");
					LocalFileHandler.instance.Save(string.Empty,"RC_TacticsSaveKey");
					
					StageMode.instance.MsgBox.Show(Caption.Get("Error"),Caption.Get(SRO.Result),(GameObject g)=>{
						LoadNextStage(null);
					},false);
				} else {
					// new userdata
					ClientData.instance.UserData = LitJson.JsonMapper.ToObject<UserDataObject>(SRO.Result);
					if(!SceneController.GetInstance().IsCoOp)
					{
						SceneController.GetInstance().RestartQuest();
						yield break;
					} else {
						LoadNextStage(null);
					}
				}
				
				LocalFileHandler.instance.Save(string.Empty,"RC_TacticsSave");
				LocalFileHandler.instance.Save(string.Empty,"RC_TacticsSaveKey");
			} else {
				StageMode.instance.MsgBox.Show(Caption.Get("Error"),Caption.Get("errorConnectFail"),(GameObject g)=>{
					LoadNextStage(null);
				},false);
			}
		}
	}

	void LoadNextStage(GameObject go)
	{
		// The fade starts at once and the scene loads 1 s later. An area ID of 0 or less, or the
		// tutorial, goes to "Op". Otherwise quests for the area are force-loaded first.
		StageMode.instance.transition.FadeOut(false);
		StageMode.instance.StartCoroutine(MiscUtilities.DelayedLambda0Arg(1.0f,()=>{
			if(QuestPassData.AreaID <= 0 || GlobalStates.tutorial) {
				Application.LoadLevel("Op");
			} else if(revert) {
				QuestObject.ForceLoadQuests(QuestPassData.AreaID);
				Application.LoadLevel("Stage");
			} else {
				QuestObject.ForceLoadQuests(QuestPassData.AreaID);
				Application.LoadLevel("UISystem");
			}	
		}
		));
	}
	#endregion
}
