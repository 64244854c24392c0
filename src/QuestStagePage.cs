/*
 * Shows the stages of one section and the details of the selected stage: its recommended enemy
 * level for each difficulty, its first-clear rewards, and a button to replay the stage's events.
 * SetSectionID picks the section. openList builds a card for each stage that is reachable, and the
 * highest one becomes active through SetActiveStageCard. That method loads the stage's levels and
 * rewards through InitialDiffSprite before using them. The difficulty buttons call SetDiffSprite,
 * which updates the level label through Refresh. GoStage passes section, stage and difficulty to
 * the DeployPage found from goStageButton's URL.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class QuestStagePage : UIFramePage
{
	public QuestPanel.QuestTab questTab;
	
	private List<QuestStageCard> StageLists = new List<QuestStageCard>();
	public GameObject CardPrefab;
	
	public UIScrollView TheScrollView;
	public UIGrid TheGrid;
	
	public UILabel RecommandLvLabel;
	
	public ButtonController goStageButton;
	private DeployPage preparePage;

	public UILabel RewardTitleLabel;
	public GameObject FirstRewardObj;
	public UIGrid RewardGrid;

	/// <summary>
	/// Index into both diffSprite and enemyLevels; 0 is easy, 1 normal, 2 hard.
	/// </summary>
	public int DiffIdx = 0;
	
	public int SectionID = 1;
	public int StageID = 1;
	
	public UIButton[] RewardObjList;

	private List<int> enemyLevels;
	public UISprite[] diffSprite;
	public UISprite[] rewardSprite;
	public UILabel diff1Label;

	public QuestStageCard ActiveStageCard;

	public UILabel sectionLabel;
	public UnitsCard sectionUnit;

	public UIButton EventLogBtn;
	public bool PVP;

	/// <summary>
	/// True only while OnOpen builds the list, so the automatic SelectEasy plays no click sound.
	/// </summary>
	private bool isFirstTime;
	private List<int> firstRewards;
	private QuestObject thisQuestObj;

	private QuestObject EventQObj;


	void Start ()
	{
	}
	

	void Update ()
	{
		if(Input.GetKeyUp(KeyCode.A))
		{
			Reposition();
		}
	}

	public override void OnOpen (string[] param)
	{
		isFirstTime = true;

		openList ();
		
		base.OnOpen(param);
	}

	public override void OnClose ()
	{
		clearList ();

		base.OnClose();
	}
	
	public void openList()
	{
		//reset scroll bar
		if(TheScrollView != null)
		{
			TheScrollView.ResetPosition();
		}

		//generate stageList
		clearList ();

		//ref quests
		QuestObject[] allqo = QuestObject.GetQuestObjects(SectionID);
		Dictionary<string, int> complete = ClientData.instance.UserData.questProgress;

		// Highest cleared stage number of this section, or 0 if none is recorded.
		int lastQuest = 0;
		if(complete != null && complete.ContainsKey(SectionID.ToString()))
		{
			lastQuest = complete[SectionID.ToString()];
		}

		thisQuestObj = null;
		int tempMaxID = 0 ;
		for(int num=allqo.Length; num>0; num--)
		{
			if((thisQuestObj = QuestObject.GetQuestObject(num, SectionID))==null)continue;

			// A stage is listed if it is no more than one past the last cleared stage, or if it
			// has no prerequisite list or its first entry is negative. With lastQuest 2, stages 1
			// to 3 are listed, and stage 5 is listed only if its prevQuests[0] is below 0.
			if(num > lastQuest+1 &&
				thisQuestObj.prevQuests != null && thisQuestObj.prevQuests[0] >= 0)
			{
				continue;
			}
			//real-all-create
			GameObject go = Instantiate(CardPrefab) as GameObject;
			TheGrid.AddChild(go.transform);
			MiscUtilities.ResetLocalTransformation(go.transform);
			
			QuestStageCard sec = go.GetComponent<QuestStageCard>();
			sec.stage = num;
			sec.section = SectionID;
			sec.isPvP = false;
			sec.parent = this;

			QuestObject qo = QuestObject.GetQuestObject (num, SectionID);
			if(qo != null)
			{
				// Each first reward adds the rarity of its first item, for the card to display.
				sec.firstReward.Clear();
				for(int i = 0; i < qo.firstRewards.Count; i++)
				{
					RewardInfo info = ClientData.GetRewardInfo(qo.firstRewards[i]);
					if(info.content != null && info.content.Count > 0)
					{
						sec.firstReward.Add(info.content[0].GetRarity());
					}
				}
			}
			
			//渲染已通過碼
			Dictionary<string, int[]> completes = ClientData.instance.UserData.questComplete;
			// The clear record is indexed by stage number. A missing or zero entry gives
			// diffFinish 0.
			if(	completes !=null &&
				completes.ContainsKey(SectionID.ToString()) &&
				completes[SectionID.ToString()].Length>num &&
				completes[SectionID.ToString()][num] != 0)
			{
				sec.diffFinish = ClientData.instance.UserData.questComplete[SectionID.ToString()][num];
			}
			else
			{
				sec.diffFinish = 0;
			}
			StageLists.Add(sec);

			// num counts down, so the first card built holds the maximum, and only the highest
			// listed stage becomes active.
			if(num > tempMaxID)
			{
				tempMaxID = num;
				SetActiveStageCard(sec);
			}
		}
		
		//reset grid
		Reposition();
		
		//set DiffSprite
		SelectEasy();
		
		// If no page matches the URL, preparePage stays unset and GoStage does nothing.
		UIFramePage frame =UIFrameManager.GetPageFromURL(goStageButton.goURL);
		if( frame != null)
		{
			preparePage = frame.GetComponent<DeployPage>();
		}
		
		isFirstTime = false;
	}

	public void Reposition()
	{
		//reset grid
		TheGrid.repositionNow = true;
		TheGrid.Reposition();
		
		//reset scroll bar
		if(TheScrollView != null)
		{
			TheScrollView.ResetPosition();
		}
	}
	
	public void clearList()
	{
		foreach(QuestStageCard obj in StageLists)
		{
			Destroy(obj.gameObject);
		}
		
		StageLists.Clear();
	}

	public void SetDiffSprite(int idx)
	{
		if(!isFirstTime)
		{
			//play sound
			ButtonSFX.ins.Ok();
		}
		
		// An out-of-range idx is ignored, but by then the click sound has already played.
		if(diffSprite == null || idx >= diffSprite.Length || diffSprite.Length == 0)
		{
			return;
		}

		if(DiffIdx < diffSprite.Length)
		{
			diffSprite[DiffIdx].spriteName = "board_08";
		}
		DiffIdx = idx;
		
		diffSprite[DiffIdx].spriteName = "board_08_1";
		
		Refresh();
	}

	public void SelectEasy()
	{
		SetDiffSprite(0);
	}
	
	public void SelectNormal()
	{
		SetDiffSprite(1);
	}
	
	public void SelectHard()
	{
		SetDiffSprite(2);
	}

	public void SetActiveStageCard(QuestStageCard target)
	{
		if(ActiveStageCard != null)
		{
			ActiveStageCard.BGSprite.spriteName = "board_07";
		}
		ActiveStageCard = target;
		ActiveStageCard.BGSprite.spriteName = "board_07_1";
		//set new stage ID
		StageID = ActiveStageCard.stage;

		// This must run first: it guarantees firstRewards and enemyLevels are non-null with at
		// least one entry.
		InitialDiffSprite();

		bool questPassed = false;

		RewardTitleLabel.gameObject.SetActive(firstRewards.Count > 1);
		
		for(int i = 0; i < RewardObjList.Length; i++)
		{
			RewardObjList[i].gameObject.SetActive(i < firstRewards.Count);
			if(i >= firstRewards.Count) continue; 

			RewardInfo info = ClientData.GetRewardInfo(firstRewards[i]);
			bool hasContect = info != null && info.content != null && info.content.Count > 0;

			// Checked per reward index. If any of them has been passed, the event log button can
			// be shown.
			bool quest_Passed = ClientData.instance.UserData.QuestPassed(SectionID, StageID, i);
			if(quest_Passed)
			{
				questPassed = true;
			}

			// A passed reward shows its chest, an unclaimed one shows a question icon, and a
			// reward with no content shows nothing.
			if(hasContect && quest_Passed)
			{
				rewardSprite[i].spriteName = QuestStageCard.GetChestByQuest(true, SectionID, StageID, i);
			}
			else if(hasContect)
			{
				rewardSprite[i].spriteName = "icon_explanation01";
			}
			else
			{
				rewardSprite[i].spriteName = string.Empty;
			}

			//初回限定BP報酬，沒有拿過之前不顯示內容
			RewardInfoTips rift = RewardObjList[i].GetComponent<RewardInfoTips>();
			if(rift != null)
			{
				rift.canWatchInfo = quest_Passed;
			}
		}

		if(diff1Label != null)
		{
			 
			Vector3 tempPos = RewardGrid.transform.localPosition;
			// With one reward the difficulty label is hidden and the grid sits at y -40. Otherwise
			// the grid sits at y -30 and the label reappears one frame later.
			if(firstRewards.Count == 1)
			{
				diff1Label.gameObject.SetActive(false);
				tempPos.y = -40;
			}
			else
			{
				CoroutineHub.GetInstance().StartCoroutine(delayOpenDiffLabel());
				tempPos.y = -30;
			}
			RewardGrid.transform.localPosition = tempPos;
		}
		
		RewardGrid.repositionNow = true;
		
		//open event log button
		OpenEventLogBtn(questPassed);

		Refresh();
	}

	private IEnumerator delayOpenDiffLabel()
	{
		yield return null;
		diff1Label.gameObject.SetActive(true);
	}

	/// <summary>
	/// The section id doubles as the id for the head-only unit card. Returns true only when both
	/// the group and the label exist.
	/// </summary>
	public bool SetSectionID(int id)
	{
		SectionID = id;
		if(sectionUnit != null)
		{
			sectionUnit.Setup(id, UnitCardType.onlyhead, false, false, string.Empty, null);
		}
		QuestGroupObject obj = QuestGroupObject.GetQuestArea(SectionID);
		if(sectionLabel != null && obj != null)
		{
			sectionLabel.text = LanguageLoader.GetInstance().GetCaption(obj.name);
			return true;
		}

		return false;
	}

	public void Refresh()
	{
		//index should not out of range
		int lv=1;
		// InitialDiffSprite always leaves at least one level, so this fails mainly when the
		// difficulty chosen is past the stage's levels, for example Normal on a stage with one
		// level.
		if(enemyLevels == null || DiffIdx >= enemyLevels.Count || DiffIdx < 0)
		{
			Debug.LogError("WTF?!?!");
			return;
		}
		lv = enemyLevels[DiffIdx];//show lv till changing

		RecommandLvLabel.text = lv.ToString();
	}

	public void InitialDiffSprite()
	{
		// If the stage is not found, the lists from the previously selected stage are kept.
		thisQuestObj = QuestObject.GetQuestObject (StageID, SectionID);
		if (thisQuestObj != null)
		{
			enemyLevels = thisQuestObj.levels;
			firstRewards = thisQuestObj.firstRewards;
		}
		if(enemyLevels == null)
		{
			enemyLevels = new List<int>();
		}
		if(enemyLevels.Count == 0)
		{
			enemyLevels.Add(1);
		}
		
		if(firstRewards == null)
		{
			firstRewards = new List<int>();
		}
		if(firstRewards.Count == 0)
		{
			firstRewards.Add(0);
		}
	}

	public void GoStage()
	{
		if(preparePage == null)
		{
			return;
		}

		preparePage.Setup(SectionID,StageID,DiffIdx,PVP);
	}
	public void OpenEventLog()
	{
		if(EventQObj == null)return;
		
		// Stops any replay already running before starting a new one for the current stage.
		StopCoroutine("triggerEvent");
		StartCoroutine("triggerEvent", EventQObj.events);
	}
	
	private IEnumerator triggerEvent(List<QuestObject.Event> events)
	{
		if(events == null || events.Count == 0) yield break;
		
		// The connecting page stays up until every event has played.
		BaseLobbyMode.instance.OpenConnectingPage();
		foreach(QuestObject.Event mEvent in events)
		{
			if(mEvent == null || string.IsNullOrEmpty(mEvent.eventID)) continue;

			Debug.LogWarning("Event : "+ mEvent.eventID);

			// With asset bundles, the event's assets are preloaded while this loop polls each
			// frame. The progress window opens only while a download is partly done.
			if(SystemConfig.instance.global.ContainsKey("isUseAssetBundle") && SystemConfig.instance.global["isUseAssetBundle"]=="true")
			{
				CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadAllInEvent("Event/"+ mEvent.eventID, false));
				while(true)
				{
					yield return null;
					float progress = AssetManager.GetInstance().GetDLProgress();
					if(progress > 0 && progress < 1 && !BaseLobbyMode.instance.isWindowOpen())
					{
						BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"),string.Empty);
					}
					BaseLobbyMode.instance.SetWindowProgress(progress);
					BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
					if(AssetManager.GetInstance().DoneLoading())
					{
						break;
					}
				}
				if(BaseLobbyMode.instance.isWindowOpen())
				{
					BaseLobbyMode.instance.SetWindowProgress(1);
					BaseLobbyMode.instance.CloseWindowPage();
				}
			}
			
			GameObject go = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;
			BaseLobbyMode.InitialEventMode(go, null);
			EventMode em = go.GetComponent<EventMode>();
			em.Load (mEvent.eventID);

			// Waits until the EventMode component has been destroyed, then removes its object if
			// it is still there.
			while(em != null)
			{
				yield return null;
			}

			if(go != null)
			{
				go.SetActive(false);
				Destroy(go);
			}

		}
		
		MusicManager.play("BGM/SystemLobby/base", 1f, 1f);
		BaseLobbyMode.instance.CloseConnectingPage();
		yield return null;
	}
	
	private void OpenEventLogBtn(bool isQuestPassed)
	{
		if(EventLogBtn == null) return;

		// A stage with no passed reward always hides the button.
		if(!isQuestPassed)
		{
			EventLogBtn.gameObject.SetActive(isQuestPassed);
			return;
		}

		bool hasLog = false;
		EventQObj = QuestObject.GetQuestObject(StageID, SectionID);
		if(EventQObj != null && EventQObj.events != null && EventQObj.events.Count > 0)
		{
			// The button shows only if the first event's text asset can be loaded.
			TextAsset ta = AssetManager.GetInstance().LoadAsset("Event/"+ EventQObj.events[0].eventID + ".txt", null) as TextAsset;
			hasLog = ta != null;
		}

		EventLogBtn.gameObject.SetActive(hasLog);
	}
}
