/*
 * Builds a preview of one quest stage: the stage's terrain, blocked cells and unit positions, its
 * turn limit, its bonus conditions and the cards of the player's team and friend. A DeployPage
 * calls Setup, which looks up the stage, fills a pool of map cells that is reused from call to
 * call, and then fills the labels and teammate cards. OnOpen scrolls the map panel back to the
 * origin and lays the grid out again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class QuestInfoPage : UIFramePage
{
	internal DeployPage mParent;
	/// <summary>
	/// Cell pool kept across Setup calls. It only grows; cells beyond the current map's size are
	/// hidden, not destroyed.
	/// </summary>
	private List<MapCellObject> mapCellObjList = new List<MapCellObject>();

	public UILabel Turnlabel;
	public GameObject RewardObj;
	public UILabel LevelBonusLabel;
	public UILabel TurnBonusLabel;
	public UIPanel mapPanel;
	public UIGrid mapRoot;
	public GameObject mapCellObjPrefab;
	public UIGrid teammatesGrid;
	public List<UnitsCard> teammatesList;

	public override void OnOpen (string[] param)
	{
		mapPanel.transform.localPosition = Vector3.zero;
		mapPanel.clipOffset = Vector2.zero;

		mapRoot.Reposition();

		base.OnOpen(param);
	}

	public void Setup(DeployPage parent,int section, int stage, int diff)
	{
		mParent = parent;
		QuestObject[] allqo = QuestObject.GetQuestObjects(section);
		// stage is 1-based, so stage 3 reads allqo[2]. If the section has no quests, or the stage
		// is past its end, the page is left as it was.
		if(allqo == null || allqo.Length < stage )
		{
			return;
		}
		QuestObject qo = allqo[stage-1];

		//set up map
		mapRoot.maxPerLine = qo.height;

		// The grid wraps after qo.height cells, so cells are stored column by column and cell (x,
		// y) sits at x*height + y. For example, a map 4 wide and 3 high has 12 cells, and (2,1) is
		// at index 7.
		int maxCount = qo.height*qo.width;
		while(mapCellObjList.Count<maxCount)
		{
			GameObject go = Instantiate(mapCellObjPrefab) as GameObject;
			go.transform.parent = mapRoot.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			mapCellObjList.Add(go.GetComponent<MapCellObject>());
		}
		for(int m = 0; m < maxCount; m++)
		{
			mapCellObjList[m].height = qo.map[m];
			mapCellObjList[m].transform.localPosition = Vector3.zero;
			mapCellObjList[m].transform.localRotation = Quaternion.identity;
			mapCellObjList[m].transform.localScale = Vector3.one;
			// A map_element value above 49 marks a blocking cell; decor slots below can add more
			// blocks.
			mapCellObjList[m].isBlock = qo.map_element[m] > 49;
			mapCellObjList[m].charaID = 0;
		}
		// Leftover cells from a larger earlier map are zeroed and hidden.
		for(int m = maxCount; m < mapCellObjList.Count; m++)
		{
			mapCellObjList[m].height = 0;
			mapCellObjList[m].gameObject.SetActive(false);
		}

		foreach(QuestObject.PropSlot s in qo.map_decors)
		{
			if(s.block == 1)
			{
				mapCellObjList[s.x*qo.height+s.y].isBlock = true;
			}
		}
		foreach(QuestObject.UnitSlot s in qo.enemys)
		{
			mapCellObjList[s.x*qo.height+s.y].charaID = s.id;
			mapCellObjList[s.x*qo.height+s.y].isEnemy = true;
		}
		// Ally slots are encoded as charaID values: friend slots get -5, guest slots get -1, -2,
		// ... in the order they appear, and positive ids are the units themselves.
		int currentguestnum = 1;
		bool hasguest = false;
		bool hasFriend = false;
		foreach(QuestObject.UnitSlot s in qo.allies)
		{
			if(s.id == -2)
			{
				mapCellObjList[s.x*qo.height+s.y].charaID = -5;//friend(pvp)
				hasFriend = true;
			}
			else if(s.id == -1)
			{
				mapCellObjList[s.x*qo.height+s.y].charaID = -currentguestnum;
				currentguestnum ++;
				hasguest = true;
			}
			else if(s.id > 0)
			{
				mapCellObjList[s.x*qo.height+s.y].charaID = s.id;
				mapCellObjList[s.x*qo.height+s.y].isEnemy = false;
			}
			else
			{
				Debug.LogWarning("ally.id:" + s.id + " ????");
			}
		}
		// Create runs only after every field of every cell has been set, so each cell builds from
		// its final state.
		for(int m = 0; m < maxCount; m++)
		{
			mapCellObjList[m].Create();
		}

		//set up turn limit
		Turnlabel.text = qo.MaxTurn.ToString();

		//set up Bonus text
		List<int> levelbonusThres = qo.levelBonusThres;
		// diff indexes the threshold lists. A missing list, a list too short for diff, or a
		// threshold of 0 or less hides the label.
		bool hasLvBonus = (levelbonusThres != null)
			&&(diff<levelbonusThres.Count)
			&&(levelbonusThres[diff]>0);
		if(hasLvBonus)
		{
			LevelBonusLabel.text = string.Format(Caption.Get("LevelBonusCondition_QC"),
			                                     levelbonusThres[diff]);
		}
		LevelBonusLabel.gameObject.SetActive(hasLvBonus);
		List<int> turnbonusThres = qo.turnBonusThres;
		bool hasTurnBonus =(turnbonusThres != null)
			&&(diff<turnbonusThres.Count)
			&&(turnbonusThres[diff]>0);
		if(hasTurnBonus)
		{
			TurnBonusLabel.text = string.Format(Caption.Get("Turns_QC"), turnbonusThres[diff])
				+ Caption.Get("WipeEnemyInTurns_QC");
		}
		TurnBonusLabel.gameObject.SetActive(hasTurnBonus);
		RewardObj.SetActive(hasLvBonus || hasTurnBonus);

		//set up teammates
		List<int> allLeaderList = ClientData.instance.UserData.GetTeamList(-1);
		// The first four cards show the team leaders, and only when the stage has at least one
		// guest slot.
		for(int i = 0; i <= 3; i++)
		{
			teammatesList[i].gameObject.SetActive(i < allLeaderList.Count && hasguest);
			if(i < allLeaderList.Count && hasguest)
			{
				teammatesList[i].Setup(allLeaderList[i],UnitCardType.fulldetail,false,false,string.Empty,null);
				teammatesList[i].OpenIdentitySprite(allLeaderList[i] == ClientData.instance.UserData.GetLeader().id,"leader");
			}

		}
		int friendId = -1;
		string friendUID = string.Empty;
		mParent.GetAllyID(out friendId, out friendUID);
		// The last card is reused for the friend. It is shown only with a valid id and UID from
		// the parent and a friend slot on the map. Because this step runs after the leader loop,
		// it has the final say over that card.
		int tempIdx = teammatesList.Count - 1;
		if(teammatesList[tempIdx] != null)
		{
			teammatesList[tempIdx].gameObject.SetActive(friendId > -1 && !string.IsNullOrEmpty(friendUID) && hasFriend);
			if(friendId > -1 && !string.IsNullOrEmpty(friendUID) && hasFriend)
			{
				AvatarObject friendAvatar = ClientData.GetAvatarFromListWithUID(ClientData.instance.friendAvatarCache, friendUID);
				teammatesList[tempIdx].Setup(friendId,
				                             UnitCardType.fulldetail,false,false, friendUID, friendAvatar);
				teammatesList[tempIdx].ResetName(friendAvatar);
				teammatesList[tempIdx].OpenIdentitySprite(true,"friend");
			}
		}
	}
	
	void Start ()
	{

	}


	void Update ()
	{

	}
	

}
