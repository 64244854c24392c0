/*
 * Builds the quest briefing text when the scene starts. The win line joins the turn limit with
 * every quest condition by " & ", and the lose line joins failure clauses by " or ". Up to two
 * challenge labels show the level and turn bonus thresholds for the chosen difficulty. It also
 * shows the count of item 9 and enables the autoplay-unlock buttons only when that count is above
 * zero, refreshing on every enable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

#pragma warning disable 219

public class QuestMenu : MonoBehaviour
{

	public UILabel winCondText;

	public GameObject challengeCondObject;
	public UILabel[] challengeCondText;

	public UILabel loseCondText;

	public UILabel scrollCountText;
	
	public UIButton[] autoplayUnlockBtns;

	public static QuestMenu instance;

	// Use this for initialization
	void Start ()
	{
		instance	= this;
		
		SceneController instScene	= SceneController.GetInstance();
		
		List<QuestConditionType> conditionTypes		= instScene.questConditions.conditionTypes;
		List<QuestConditionContent> conditions		= instScene.questConditions.conditions;

		// construct Quest condition text
		// win
		string	winCondTextTemp;
		string	condTemp	= string.Empty;
		bool	needTurnLimit	= true;
		int		turnLimit		= instScene.gameState.TurnLimit;
		Queue<string>	tempStr	= new Queue<string>();
		// A SurviveTurns condition supplies the turn limit from its first list value and drops the
		// separate turn-limit failure clause; otherwise gameState.TurnLimit is used.
		int index = conditionTypes.FindIndex(t => t == QuestConditionType.SurviveTurns);
		if(index >= 0) // if Survive Turns quest exists.
		{
			turnLimit		= conditions[index].list[0];
			needTurnLimit	= false;
		}
		for(int i = 0; i < conditionTypes.Count; i++)
		{
			// Each caption key is the condition's enum name plus "_QC"; Assassinate and DefendVIP
			// then append their target unit names, separated by commas.
			condTemp	= Caption.Get(conditionTypes[i] + "_QC");
			if(conditionTypes[i] == QuestConditionType.Assassinate || 
			   conditionTypes[i] == QuestConditionType.DefendVIP)
			{
				condTemp	+= Caption.GetUnitName(conditions[i].list[0]);
				int j = 1;
				while(j < conditions[i].list.Count)
					condTemp += ", " + Caption.GetUnitName(conditions[i].list[j++]);
			}
			tempStr.Enqueue(condTemp);
		}
		
		winCondTextTemp	= string.Format(Caption.Get("Turns_QC"), turnLimit);
		winCondText.text	= winCondTextTemp;
		// Dequeue throws on an empty queue, so at least one condition is expected here. The loop
		// below drains the queue before the lose clauses reuse it.
		winCondText.text += tempStr.Dequeue();
		while(tempStr.Count > 0)
			winCondText.text += " & " + tempStr.Dequeue();
		
		// lose
		winCondTextTemp	= string.Empty;
		if(needTurnLimit)
		   winCondTextTemp	= string.Format(Caption.Get("Turns_QC_Fail"), turnLimit);
		bool hasDefendSpotOrVip = false;
		for(int i = 0; i < conditionTypes.Count; i++)
		{
			if(conditionTypes[i] == QuestConditionType.DefendSpot || 
			   conditionTypes[i] == QuestConditionType.DefendVIP)
			{
				condTemp	= string.Empty;
				if(conditionTypes[i] == QuestConditionType.DefendVIP)
				{
					condTemp += Caption.GetUnitName(conditions[i].list[0]);
					int j = 1;
					while(j < conditions[i].list.Count)
						condTemp += ", " + Caption.GetUnitName(conditions[i].list[j++]);
					hasDefendSpotOrVip = true;
				}
				condTemp += Caption.Get(conditionTypes[i] + "_QC_Fail");
				tempStr.Enqueue(condTemp);
			}
		}
		// The generic QC_Fail clause is added unless a DefendVIP condition was seen. Example with
		// no SurviveTurns and one DefendSpot: the lose text becomes the turn-limit failure, then "
		// or " the DefendSpot clause, then " or " the generic clause.
		if(!hasDefendSpotOrVip)
			tempStr.Enqueue(Caption.Get("QC_Fail"));
		if(needTurnLimit)
			loseCondText.text	= string.Format(Caption.Get("Turns_QC_Fail"), turnLimit);
		else
			loseCondText.text	= tempStr.Dequeue();
		while(tempStr.Count > 0)
			loseCondText.text += " or " + tempStr.Dequeue();

		// Challenge Condition
		QuestObject Quest	= instScene.quest;
		int ccIndex			= 0;

		// Both challenge labels start hidden, so challengeCondText needs at least two entries;
		// ccIndex points at the next free label.
		challengeCondText[0].gameObject.SetActive(false);
		challengeCondText[1].gameObject.SetActive(false);

		// ex> LvBonusThres = [ -1, 20, 0 ] and QuestPassData.difficulty = 1; then LvBonusThreshold = 20;
		if(Quest.levelBonusThres != null && Quest.levelBonusRewardIDs != null && 
		   QuestPassData.difficulty < Quest.levelBonusThres.Count && 
		   QuestPassData.difficulty < Quest.levelBonusRewardIDs.Count &&
		   Quest.levelBonusThres[QuestPassData.difficulty] > 0)
		{
			int LvBonusThreshold = Quest.levelBonusThres[QuestPassData.difficulty];
			
			challengeCondText[ccIndex].text	= string.Format(Caption.Get("LevelBonusCondition_QC"), LvBonusThreshold);
			challengeCondText[ccIndex].gameObject.SetActive(true);
			ccIndex++;
		}

		// ex> TurnBonusThresholdPerLevel = [ -1, 3, 0 ] and QuestPassData.difficulty = 1; then TurnBonus = 3;
		if(Quest.turnBonusThres != null && Quest.turnBonusRewardIDs != null &&
		   QuestPassData.difficulty < Quest.turnBonusThres.Count && 
		   QuestPassData.difficulty < Quest.turnBonusRewardIDs.Count &&
		   Quest.turnBonusThres[QuestPassData.difficulty] > 0)
		{
			challengeCondText[ccIndex].text = string.Format(Caption.Get("Turns_QC"), Quest.turnBonusThres[QuestPassData.difficulty]) +
												Caption.Get("WipeEnemyInTurns_QC");
			challengeCondText[ccIndex].gameObject.SetActive(true);
			ccIndex++;
		}

		// With neither bonus active, the first label shows the None caption instead of staying
		// hidden.
		if(ccIndex == 0)
		{
			challengeCondText[ccIndex].text = Caption.Get("None");
			challengeCondText[ccIndex].gameObject.SetActive(true);
		}
	}

	public void SetScrollNumText()
	{
		int scrollNum = 0;

		if(ClientData.instance.UserData != null)
		{
			scrollCountText.gameObject.SetActive(true);
			
			// Item id 9 is the counted scroll. Its count is clamped to 0..99999 and stays 0 when
			// UserData or the item is missing, which disables every non-null autoplay-unlock
			// button.
			ObjectContainer scrollObj = ClientData.instance.UserData.items.Find(oc => oc.id == 9);
			if(scrollObj != null)
				scrollNum = Mathf.Clamp(scrollObj.num, 0, 99999);
		}

		scrollCountText.text = "x" + scrollNum.ToString();

		// Enable or disable button of autoplay unlock by scroll
		foreach(UIButton button in autoplayUnlockBtns)
		{
			if(button == null)
				continue;

			button.isEnabled = (scrollNum > 0);
		}
	}

	void OnEnable()
	{
		SetScrollNumText();
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
