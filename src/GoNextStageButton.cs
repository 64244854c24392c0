/*
 * Finds the next stage from the user's quest progress and shows it as "area-stage" on the button.
 * If no valid next stage exists, the button hides itself. On click, it opens the difficulty panel
 * for that stage, or the not-enough-AP flow if the user's AP is below the stage cost.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoNextStageButton : MonoBehaviour 
{
    /* ----- Variables			----- */
	public UILabel		CaptionText;
	/// <summary>
	/// Switching it on and off once in OnEnable makes Unity run its Awake and OnEnable, when
	/// QuestDiffPanel.GetInstance still returns null.
	/// </summary>
	public QuestDiffPanel		DifficultyPanel;

	private int			AreaID;
	private int			StageID;

    /* ----- Reference Function	----- */
	private static GoNextStageButton	instance = null;		// singleton

	// Use this for initialization
	void Start () 
	{
		// The first instance to run Start is kept; later ones do not replace it.
		if(instance == null)
		{
			instance = this;
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	void OnEnable ()
	{
		if(QuestDiffPanel.GetInstance() == null)
		{
			DifficultyPanel.gameObject.SetActive(true);
			DifficultyPanel.gameObject.SetActive(false);
		}

		if(!GetLastStage())
		{
			gameObject.SetActive(false);
		}

		CaptionText.text = Caption.Get("GoNextStage") +" "+AreaID+"-"+StageID;
	}

	public static GoNextStageButton GetInstance()
	{
		return instance;
	}

	/// <summary>
	/// Reads area keys "1", "2", … in order and stops at the first gap. Example: {"1": 5, "2": 3}
	/// gives area 2, stage 4. If area 2 has only 3 quests, that becomes area 3, stage 1. It returns
	/// false if the area's quests or info are missing, if groupCondition is 0 or less, or if any
	/// prerequisite area id is higher than the chosen area.
	/// </summary>
	private bool GetLastStage ()
	{
		Dictionary<string, int> questProgressList = ClientData.instance.UserData.questProgress;
		int stageID = 0;
		if (questProgressList == null) {
			return false;		// not any progress
		}
		
		// checking for which is the last area user passed
		for (int i = 1; i <= questProgressList.Count; i++) {
			if (!questProgressList.TryGetValue (i.ToString (), out stageID)) {
				break;
			}
			
			AreaID = i;
			StageID = stageID + 1;
		}
		
		QuestObject[] questObjsInArea = QuestObject.GetQuestObjects (AreaID);
		if (questObjsInArea == null) {
			return false;
		}
		
		// next stage isn't in this area
		if (StageID > questObjsInArea.Length) {
			AreaID ++;
			StageID = 1;
		}
		
		//OK or NO
		QuestGroupObject areaInfo = QuestGroupObject.GetQuestArea (AreaID);
		if (null == areaInfo || areaInfo.groupCondition <= 0) {
			return false;
		}
		
		//check areaInfo.prevQuests
		if (areaInfo.prevQuests.Count > 0 && areaInfo.prevQuests.Exists(preQArea => preQArea > AreaID)){
			return false;
		}
		return true;
	}

	private void OnClick ()
	{
		GoNextStage();
	}

	private void GoNextStage ()
	{
		QuestObject thisQuestObj = QuestObject.GetQuestObject (StageID, AreaID);
		if (thisQuestObj == null) {
			Debug.LogWarning (" [go next stage button] get quset fail.");
			return;
		}
		int userAP = ClientData.instance.UserData.GetAP ();
		
		// The AP check uses the stage's cost from QuestObject.
		if (userAP - thisQuestObj.cost < 0) {
			LobbyMode.instance.handleNotEnoughAP (AreaID, StageID);
		} else {
			DifficultyPanel.gameObject.SetActive(true);
			DifficultyPanel.Setup(AreaID, StageID, false);
		}
	}
}
