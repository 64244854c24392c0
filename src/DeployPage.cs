/*
 * Prepares and launches one quest stage from the lobby. Setup records section, stage and
 * difficulty, fills the labels, works out the AP cost and reward icon, and decides whether the
 * quest uses teammates or an ally. OnOpen then selects the current team and clears the ally choice
 * only when Setup ran since the last open. Commit checks AP and either redirects to the backpack
 * or shop, or offers a supply-skill purchase before starting goStage. goStage may fetch a random
 * ally, asks the server for the stage, and loads the Stage scene. updateAllyList separately
 * refreshes the friend caches and the server time.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;

public class DeployPage : UIFramePage
{
	public ShareTeamListPage Teammates;			// init by prefab
	public SecondTabSwitcher TeamSwitcher;		// init by prefab

	public UILabel TopTitleLabel;				// init by prefab
	public UILabel sectionLabel;				// init by prefab
	public UILabel stageLabel;					// init by prefab
	public UILabel diffLabel;					// init by prefab
	public UISprite rewardSprite;				// init by prefab
	public RewardInfoTips riTips;				// init by prefab
	public UILabel recommandLvLabel;			// init by prefab
	public UILabel apCostLabel;					// init by prefab

	public DraggingUnitCard draggingUnitCard;	// init by prefab
	public QuestInfoPage questInfoPage;			// init by prefab

	public UIButton SupplyBtn;					// init by prefab

	/// <summary>
	/// Set in Setup when the quest has an ally slot with id -1. It gates the supply button and the
	/// supply offer in Commit, and keeps its previous value if Setup finds no quest.
	/// </summary>
	private bool hasTeammate;

	// Called by Setup().
	private bool setupFlag = false;  // Whether this page has been initialized with Setup().

	public int section;
	public int stage;
	public int difficulty;
	public bool isPvP;
	
	/// <summary>
	/// Stays -1 until SetTeamIdx is called.
	/// </summary>
	public int selectTeamIdx = -1;
	/// <summary>
	/// An id of -1 with an empty UID is the no-ally state that OnOpen restores after a fresh Setup.
	/// </summary>
	public int allyID = -1;
	private string allyUID = string.Empty;
	
	/// <summary>
	/// Written only by updateAllyList after a successful GetServerTime call, so it is 0 until then.
	/// </summary>
	private long serverSec;

	/// <summary>
	/// Maps a skill ID to the count to buy, as returned by CheckSkillPossessed. InitialSupplySkill
	/// copies its keys into supSkillIDList and sums their gold prices into supTotalCost.
	/// </summary>
	private Dictionary<int, int> supplySkillList;
	private List<int> supSkillIDList;
	private int supTotalCost;
	/// <summary>
	/// Both minimums are passed unchanged to CheckSkillPossessed and to the supply dialog.
	/// </summary>
	private int checkMinSkillNum = 10;
	private int supplyMinSkillNum = 10;
	/// <summary>
	/// False until the first Setup that finds a quest, so the teammate highlight can show only on
	/// that first Setup.
	/// </summary>
	private bool firstopen;
	/// <summary>
	/// Appended to "/backpackpage" or "/shoppage" when AP is short. Commit adds a leading slash if
	/// it is missing.
	/// </summary>
	private string notEnoughAPURL = "/item";
	/// <summary>
	/// Built in Setup and handed to the backpack page as its go-back URL.
	/// </summary>
	private string mySettingURL = string.Empty;
	/// <summary>
	/// Commit blocks entry while AP is below this value, so it stays 999 until Setup finds the
	/// quest.
	/// </summary>
	private int apCost = 999;  // Get a correct default value.
	/// <summary>
	/// Toggled by openQuest and closeQuest. OnClose uses it to close the info page if it is still
	/// open.
	/// </summary>
	private bool questInfoActive;

	void Start()
	{
		// Falls back to a SecondTabSwitcher on the same object, because OnOpen uses TeamSwitcher
		// without a null check.
		if (TeamSwitcher == null)	// Safe coding.
		{
			TeamSwitcher = GetComponent<SecondTabSwitcher>();
		}
	}

	void Update()
	{
	}

	public override void OnOpen(string[] param)
	{
		if (string.IsNullOrEmpty(notEnoughAPURL))
		{
			notEnoughAPURL = "/item";
		}
		// The page always opens on the user's current team.
		int teamIdx = ClientData.instance.UserData.teamCurrent;
		TeamSwitcher.refreshFirst = true;
		TeamSwitcher.SetTeamIdx(teamIdx);

		// Setup sets setupFlag, so a Setup followed by an open clears the previous ally. Reopening
		// without a new Setup keeps the chosen ally, because the flag is reset after base.OnOpen.
		if (setupFlag)
		{
			// Default value.
			SetAllyID(-1, string.Empty);
		}

		base.OnOpen(param);

		setupFlag = false;  // Clean up.
	}

	public override void OnClose()
	{
		// The quest info page is separate from this page, so it is closed first to avoid leaving
		// it open.
		if (questInfoActive)
		{
			closeQuest();
		}
		base.OnClose();
	}

	/// <summary>
	/// Returns true only when the QuestObject exists. Otherwise the stage labels, apCost and the
	/// reward icon keep their earlier values.
	/// </summary>
	public bool Setup(int sec, int sta, int diff, bool pvp)
	{
		// Just in case.
		bool ret = false;

		// Mark that this has been initialized.
		setupFlag = true;

		section = sec;
		stage = sta;
		difficulty = diff;
		isPvP = pvp;

		// Uses '#' before the difficulty. goStage builds its return URL with '+' instead.
		mySettingURL = "/questpage/" + section + "/" + stage + "#" + difficulty;

		QuestGroupObject questGroup = QuestGroupObject.GetQuestArea(section);
		if (questGroup != null)
		{
			TopTitleLabel.text = LanguageLoader.GetInstance ().GetCaption(questGroup.name);
		}
		if (sectionLabel != null && questGroup != null)
		{
			sectionLabel.text = LanguageLoader.GetInstance().GetCaption(questGroup.name);
		}

		QuestObject questObj = QuestObject.GetQuestObject(stage, section);
		if (questObj != null)
		{
			int apCostValue = questObj.cost;
			// Matches an active "stageApMul" event for this stage. An empty stage list matches
			// every stage. A region entry equal to section matches the whole region when its id
			// list is empty, and otherwise only the listed stages. The first entry whose region
			// matches decides the result, and later entries are not checked.
			ClientData.ActivityDataObject activityData = ClientData.instance.GetActivityDataObject(delegate(ClientData.ActivityDataObject data) {
				if (data.type == "stageApMul")
				{
					if (data.stage.Count == 0)
					{
						return true;
					}
					foreach(ClientData.ActivityDataObject.SatgeObject so in data.stage)
					{
						if (so.region == section)
						{
							if (so.ids.Count == 0)
							{
								return true;
							}
							foreach(int chkStage in so.ids)
							{
								if (chkStage == stage)
								{
									return true;
								}
							}
							return false;
						}
					}
				}
				return false;
			});
			if (activityData != null)
			{
				// The multiplier is per thousand and integer division truncates. Cost 12 with
				// value 500 gives 12*500/1000 = 6, while cost 1 with value 500 gives 0, which the
				// next check raises to 1.
				apCostValue = apCostValue * activityData.value / 1000;
			}

			if (apCostValue < 1)
			{
				apCostValue = 1;
			}
			apCostLabel.text = string.Format(Caption.Get("ConsumeAP_n"), apCostValue);
			apCost = apCostValue;

			if (stageLabel != null)
			{
				stageLabel.text = LanguageLoader.GetInstance().GetCaption(questObj.name);
			}

			// 00217061: 介面介面-關卡選擇關：簡易模式介面 {{ 
			Vector3 lPos = riTips.transform.localPosition;
			// The difficulty label appears only when the quest has more than one first-reward set,
			// and the tip sits at y -10 with it or -20 without it. With no diffLabel, the tip
			// position is written back unchanged.
			if (diffLabel != null && questObj.firstRewards.Count > 1)
			{
				diffLabel.text = Caption.Get("QuestDiff_" + difficulty);
				lPos.y = -10f;
			}
			else if (diffLabel != null)
			{
				diffLabel.text = string.Empty;
				lPos.y = -20f;
			}
			riTips.gameObject.transform.localPosition = lPos;
			// }} 00217061: 介面介面-關卡選擇關：簡易模式介面 

			RewardInfo reward = ClientData.GetRewardInfo(questObj.firstRewards[difficulty]);
			// A reward counts only if its content is non-empty. A passed quest shows its chest, an
			// unpassed one shows the explanation icon, and reward details can be viewed only after
			// passing.
			bool hasReward = reward != null && reward.content != null && reward.content.Count > 0;
			bool isPassed = ClientData.instance.UserData.QuestPassed(section, stage, difficulty);
			if (hasReward && isPassed)
			{
				rewardSprite.spriteName = QuestStageCard.GetChestByQuest(true, section, stage, difficulty);
			}
			else if (hasReward)
			{
				rewardSprite.spriteName = "icon_explanation01";
			}
			else
			{
				rewardSprite.spriteName = string.Empty;
			}
			riTips.canWatchInfo = isPassed;

			// When the level list does not cover this difficulty, the label keeps its previous
			// text.
			if (questObj.levels != null && difficulty < questObj.levels.Count)
			{
				recommandLvLabel.text = questObj.levels[difficulty].ToString();
			}
			ret = true;

			// In the quest's allies list, id -1 marks a teammate slot and id -2 marks an ally
			// slot.
			hasTeammate = questObj.allies.Exists(uSlot => uSlot.id == -1);
			Teammates.SetTeammateUsgae(hasTeammate);

			bool hasAlly = questObj.allies.Exists(uslot => uslot.id == -2);
			Teammates.SetAllyUsage(hasAlly);

			if (Teammates.shiningState != null)
			{
				Teammates.shiningState.gameObject.SetActive(hasTeammate && !firstopen);
				firstopen = true;
			}
		}
		if (SupplyBtn != null)
		{
			SupplyBtn.gameObject.SetActive(hasTeammate);
		}

		// Clearing the ally caches here keeps goStage from reusing the ally from a previous quest.
		ClientData.instance.allyUserCache = null;
		ClientData.instance.allyAvatarCache = null;

		return ret;
	}

	public void SetTeamIdx(int idx)
	{
		selectTeamIdx = idx;
		if (Teammates != null)
		{
			Teammates.RefreshCards(selectTeamIdx);
		}
	}

	/// <summary>
	/// Plays the button sound, then compares current AP with apCost. When AP is short, it shows an
	/// error and redirects: to the backpack when the user has a potion, or to the shop otherwise.
	/// In both cases the quest page is closed first.
	/// </summary>
	public void Commit()
	{
		ButtonSFX.ins.Open();
		int num = ClientData.instance.UserData.GetAP();
		if (num < apCost)
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("NotEnoughAP"), null);
			// Ensures the path joins as "/backpackpage/item" rather than "/backpackpageitem".
			if (notEnoughAPURL[0] != '/')
			{
				notEnoughAPURL = "/" + notEnoughAPURL;
			}
			if (ClientData.instance.HasPotion())
			{
				UIFrameManager.CloseURL("/questpage");
				UIFramePage pageFromURL = UIFrameManager.GetPageFromURL("/backpackitempage");
				BackpackPage backpackPage = ((pageFromURL != null) ? pageFromURL.GetComponent<BackpackPage>() : null);
				if (backpackPage != null)
				{
					backpackPage.SetGobackURL(mySettingURL);
				}
				UIFrameManager.GoURL("/backpackpage" + notEnoughAPURL);
				return;
			}
			UIFrameManager.CloseURL("/questpage");
			UIFrameManager.GoURL("/shoppage" + notEnoughAPURL);
			return;
		}
		else
		{
			InitialSupplySkill();
			// Offers supplies only when skills are missing, the lobby still allows asking, the
			// quest uses teammates, and gold covers the total. Otherwise it goes straight to the
			// stage. The three callbacks buy and then continue, continue without buying, or just
			// record the do-not-ask choice.
			if (supplySkillList != null && supplySkillList.Count > 0 && BaseLobbyMode.instance.CanAskSupplySkill() && hasTeammate &&
				ClientData.instance.UserData.gold >= supTotalCost)
			{
				// supplySkill
				BaseLobbyMode.instance.OpenSupplySkill(checkMinSkillNum, supplyMinSkillNum,
					supSkillIDList, supTotalCost, true, Caption.Get("DeployUnit"),
					delegate(GameObject go)
					{
						// don't ask again supply skill
						CheckDontAskSupply( go );

						BuySkills(go);
					},
					delegate(GameObject go)
					{
						// don't ask again supply skill
						CheckDontAskSupply( go );

						GoStage(go);
					},
					delegate(GameObject go)
					{
						// don't ask again supply skill
						CheckDontAskSupply( go );
					}
				);
			}
			else
			{
				// player have no teammate 
				GoStage(null);
			}
		}
	}

	// don't ask again supply skill
	void CheckDontAskSupply(GameObject go)
	{
		// Records do-not-ask only when the tick box is visible and ticked.
		SupplySkillsPage page = go.GetComponent<SupplySkillsPage>();
		if (page != null && page.CheckTicksSprite.gameObject.activeSelf && page.GetTickCheck())
			BaseLobbyMode.instance.SetDontAskSupplySkill();
	}

	private void GoStage(GameObject go)
	{
		// Runs goStage on the shared CoroutineHub rather than on this page. The go argument is
		// ignored.
		CoroutineHub.GetInstance().StartCoroutine(goStage());
	}

	/// <summary>
	/// The manual supply button opens the same dialog without the deploy caption. Only the buy
	/// callback is given.
	/// </summary>
	public void SupplySkills()
	{
		ButtonSFX.ins.Open();
		InitialSupplySkill();
		BaseLobbyMode.instance.OpenSupplySkill(checkMinSkillNum, supplyMinSkillNum,
			supSkillIDList, supTotalCost, false, string.Empty, BuySkills,
			null, null);
	}

	void BuySkills(GameObject go)
	{
		// Gold is checked again at purchase time, because SupplySkills opens the dialog without
		// checking it.
		if (ClientData.instance.UserData.gold < supTotalCost)
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_NotEnough_gold"), null);
			return;
		}
		List<Dictionary<string,object>> reqUpdate = new List<Dictionary<string,object>>();
		// Each missing skill becomes one purchase entry of type 1 with its ID and count.
		foreach(KeyValuePair<int, int> it in supplySkillList)
		{
			Dictionary<string, object> param = new Dictionary<string, object>();
			param.Add("type", 1);
			param.Add("ID", it.Key);
			param.Add("count", it.Value);
			reqUpdate.Add(param);
		}
		CoroutineHub.GetInstance().StopCoroutine("BuyStuffs");
		CoroutineHub.GetInstance().StartCoroutine(
			BaseLobbyMode.instance.BuyStuffs( reqUpdate,new Action(delegate()
			{
				// Refreshes the team cards after the purchase. The success message then receives
				// GoStage as its callback.
				if (Teammates != null)
				{
					Teammates.RefreshCards(ClientData.instance.UserData.teamCurrent);
				}
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Success"), Caption.Get("SupplySuccess"), GoStage, null);
			}))
		);
	}

	/// <summary>
	/// Rebuilds the supply data from the current inventory. Only gold-priced shop items add to the
	/// total. For example, 3 of a skill at 50 gold adds 150. A skill with no shop entry still adds
	/// its ID but adds no cost.
	/// </summary>
	private void InitialSupplySkill()
	{
		if (supSkillIDList == null)
		{
			supSkillIDList = new List<int>();
		}
		else
		{
			supSkillIDList.Clear();
		}
		supplySkillList = ClientData.instance.UserData.CheckSkillPossessed(checkMinSkillNum, supplyMinSkillNum);
		if (supplySkillList == null || supplySkillList.Count == 0)
		{
			return;
		}
		supTotalCost = 0;
		foreach(KeyValuePair<int, int> it in supplySkillList)
		{
			supSkillIDList.Add(it.Key);
			ClientData.ShopItem item = ClientData.instance.GetShopContent(ShopItemType.Skill, it.Key);
			if (item != null)
			{
				if (item.currency == GameCurrency.Gold)
					supTotalCost += item.price * it.Value;
			}
		}
	}

	/// <summary>
	/// Toggles the quest info page open or closed.
	/// </summary>
	public void goQuestInfo()
	{
		if (questInfoActive == false)
		{
			openQuest();
		}
		else
		{
			closeQuest();
		}
	}

	/// <summary>
	/// Teammates is set to questInfoActive before the flag flips. This hides the team list when the
	/// info page opens, and closeQuest shows it again.
	/// </summary>
	private void openQuest()
	{
		questInfoPage.Setup(this,section,stage,difficulty);
		BaseLobbyMode.instance.OpenQuestInfoPage();

		if (Teammates != null)
		{
			Teammates.gameObject.SetActive(questInfoActive);
		}
		questInfoActive = true;

	}
	private void closeQuest()
	{
		BaseLobbyMode.instance.CloseQuestInfoPage();

		if (Teammates != null)
		{
			Teammates.gameObject.SetActive(questInfoActive);
		}
		questInfoActive = false;
	}

	/// <summary>
	/// Shows the loading page, builds the units each user brings, and may fetch a random ally
	/// first. It then calls CreateStage and either loads the Stage scene or reports the error.
	/// </summary>
	private IEnumerator goStage()
	{
		// Show the Loading GUI.
		BaseLobbyMode.instance.OpenLoadingPage();

		IEnumerator enu;
		ServerResponseObject SRO;
		Dictionary<string, int[]> userUnits = new Dictionary<string, int[]>();
		// The user's own team is keyed by their UID.
		userUnits[ClientData.instance.UserData.UID] = ClientData.instance.UserData.GetTeamList(-1).ToArray();
		if (ClientData.instance.allyUserCache != null)
		{
			List<int> allyTeamList = ClientData.instance.allyUserCache.GetTeamList(-1);
			// A friend ally contributes only the first unit of their team list.
			if (QuestPassData.allyIsFriend && allyTeamList != null && allyTeamList.Count > 0)
			{
				string id = QuestPassData.allyUID;
				userUnits[id] = new int[] { allyTeamList[0] };
			}
		}

		Dictionary<string, object> param2 = null;
		// A random ally is requested only when the ally is not a friend and the match is not PvP.
		// The result fills allyUserCache, QuestPassData.allyUID and the ally avatar cache.
		if (!QuestPassData.allyIsFriend && !isPvP)
		{
			param2 = new Dictionary<string, object>();
			SRO = new ServerResponseObject();
			param2.Add("UID", ClientData.instance.UserData.UID);
			param2.Add("friends", ClientData.instance.UserData.friends);
			enu = ServerUtil.RESTCall("RandomAlly", param2, SRO);
			while (enu.MoveNext())
			{
				yield return enu.Current;
			}

			Debug.Log(SRO.Result);
			if (!SRO.IsFailed && !string.IsNullOrEmpty(SRO.Result))
			{
				ClientData.instance.allyUserCache = JsonMapper.ToObject<UserDataObject>(SRO.Result);
				QuestPassData.allyUID = ClientData.instance.allyUserCache.UID;
				List<string> plist = new List<string>();
				plist.Add(QuestPassData.allyUID);
				enu = ClientData.instance.FetchAvatar(plist, delegate(List<AvatarObject> ao)
				{	// success
					ClientData.instance.allyAvatarCache = null;
					if ((ao == null) || (ao.Count == 0))
					{
						return;
					}
					ClientData.instance.allyAvatarCache = ao[0];
				}, null);
				while (enu.MoveNext())
				{
					yield return enu.Current;
				}
			}
		}

		// This return URL separates the difficulty with '+'.
		BaseLobbyMode.backQuestURL = "/questpage/" + section + "/" + stage + "+" + difficulty;
		param2 = new Dictionary<string, object>();
		param2.Add("UID", ClientData.instance.UserData.UID);
		param2.Add("region", section);
		param2.Add("questID", stage);
		param2.Add("difficulty", difficulty);		
		param2.Add("userUnits", userUnits);
		if (isPvP)
		{
			// The PvP opponent is the ranking entry currently selected in ClientData.
			string uid = ClientData.instance.PvPRankingDataList[ClientData.instance.PvPRankingObjIndex].UID;
			param2.Add("enemyUID", uid);
		}

		SRO = new ServerResponseObject();
		enu = ServerUtil.RESTCall("CreateStage", param2, SRO);
		// The first step is yielded on its own and the loop drains the rest, so every step of the
		// call is yielded.
		if (enu.MoveNext())
		{
			yield return enu.Current;
		}

		while (enu.MoveNext())
		{
			yield return enu.Current;
		}

		// failed
		if (SRO.IsFailed)
		{
			// A failed call waits two seconds and reloads the UISystem scene without showing a
			// message.
			Debug.LogWarning("CreateStage Failed!");
			yield return new WaitForSeconds(2f);

			Application.LoadLevel("UISystem");
		}
		else
		{
			// These two known results show translated errors and end the coroutine, leaving the
			// user on this page.
			if (SRO.Result == "not_enough_ap" ||
				SRO.Result == "incorrect_time")
			{
				Debug.Log(SRO.Result);
				yield return new WaitForSeconds(2f);
				BaseLobbyMode.instance.CloseLoadingPage();

				string errorMsgKey = "NotEnoughAP";
				if (SRO.Result == "incorrect_time")
				{
					errorMsgKey = "error_errorIncorrectTime";
				}
				BaseLobbyMode.instance.OpenMsg(Caption.Get ("Error"), Caption.Get(errorMsgKey), delegate(GameObject go) {});
				yield break;
			}
			else if (!SRO.Result.StartsWith("{"))
			{
				// Any other result that is not a JSON object is used as a caption key for the
				// error text.
				string msg = Caption.Get(SRO.Result);

				yield return new WaitForSeconds(2f);
				BaseLobbyMode.instance.CloseLoadingPage();
				BaseLobbyMode.instance.OpenMsg(Caption.Get ("Error"), msg, delegate(GameObject go) {});
				yield break;
			}


			// The alarm is updated with the negated stage cost.
			ClientData.instance.stageCache = JsonMapper.ToObject<StageCache> (SRO.Result); 
			BaseLobbyMode.instance.UpdateAlarm(-ClientData.instance.stageCache.cost);

			// load
			MusicManager.stop(0.0f);

			// QuestPassData is the static handoff to the Stage scene. The area name and opened
			// chests are reset for the new run.
			QuestPassData.StageID = stage;
			QuestPassData.AreaName = string.Empty;
			QuestPassData.AreaID = section;
			QuestPassData.OpenedChest = 0;
			QuestPassData.IsPvP = isPvP;
			QuestPassData.difficulty = difficulty;
			Application.LoadLevel("Stage");
		}
		yield break;
	}

	/// <summary>
	/// Stores the ally and refreshes the ally card. GetAllyID reads the same pair back.
	/// </summary>
	public void SetAllyID(int ID, string UID)
	{
		allyID = ID;
		allyUID = UID;

		if (Teammates != null)
		{
			Teammates.RefreshAlly(allyID, allyUID);
		}
	}

	public void GetAllyID(out int gID, out string gUID)
	{
		gID = allyID;
		gUID = allyUID;
	}

	/// <summary>
	/// Restarts the friend refresh coroutine on this page.
	/// </summary>
	public void UpdateAllyList()
	{
		StopCoroutine("updateAllyList");
		StartCoroutine(updateAllyList());
	}

	/// <summary>
	/// Fetches user data for friends, skipping friendIgnoreArr, then their avatars, then the server
	/// time. Each step is driven to completion in that order behind the connecting page. An empty
	/// or null fetch result leaves its cache null.
	/// </summary>
	private IEnumerator updateAllyList()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		// allies informatio (units)
		IEnumerator enu = ClientData.instance.FetchUserData(ClientData.instance.UserData.friends,
			delegate(List<UserDataObject> udo)
			{	// success
				ClientData.instance.friendUserDataCache = null;
				if ((udo == null) || (udo.Count == 0))
				{
					return;
				}

				ClientData.instance.friendUserDataCache = udo;
			}, null, ManageFriendsPage.friendIgnoreArr);
		// Each friend fetch is driven to completion, yielding every step.
		while (enu.MoveNext())
		{
			yield return enu.Current;
		}

		// allies informatio (avatars)
		IEnumerator enu2 = ClientData.instance.FetchAvatar(ClientData.instance.UserData.friends,
			delegate(List<AvatarObject> ao)
			{	// success
				ClientData.instance.friendAvatarCache = null;
				if ((ao == null) || (ao.Count == 0))
				{
					return;
				}

				ClientData.instance.friendAvatarCache = ao;
			}, null);
		while (enu2.MoveNext())
		{
			yield return enu2.Current;
		}

		// Get Server Time
		Dictionary<string, object> param = new Dictionary<string, object>();
		ServerResponseObject SRO = new ServerResponseObject();
		enu = ServerUtil.RESTCall("GetServerTime", param, SRO);
		while (enu.MoveNext())
		{
			yield return enu.Current;
		}

		// On failure, serverSec keeps its previous value.
		if (!SRO.IsFailed)
		{
			serverSec = long.Parse(SRO.Result.ToString());
		}

		BaseLobbyMode.instance.CloseConnectingPage();
		yield break;
	}

	/// <summary>
	/// Returns the last fetched server time, or 0 if none has been fetched.
	/// </summary>
	public long GetServerTime()
	{
		return serverSec;
	}
}
