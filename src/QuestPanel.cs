/*
 * Runs the lobby quest browser in two levels. openList fills the grid with area cards for the
 * current tab, and openQuestList replaces them with a title card plus one QuestInfo card per
 * visible stage of one area. Tab buttons go through selectedPage, which clears both card lists and
 * highlights the chosen tab before openList rebuilds. backToCurrentTab reopens the current tab's
 * area list, and Close destroys all cards and forgets the owned unit ids gathered in OnEnable.
 */
using UnityEngine;
using System.Collections.Generic;

public class QuestPanel : LobbyPanel
{
	public enum QuestTab
	{
		MAIN,
		BRANCH,
		IRREGULAR
	}

	private QuestTab currentPage = QuestTab.MAIN;
	
	public GameObject QuestCardPrefab;
	public GameObject AreaTitlePrefab;
	public GameObject QuestAreaCardPrefab;
	
	public QuestDiffPanel diffcultyPanel;

	public SpringPanel sp;
	public UIGrid		Grid;
	public UIScrollView scrollViewUI;

	public UIButton mainBtn;
	public UIButton branchBtn;
	public UIButton irregularBtn;

	private QuestTitleInfo			TitleCards;
	private List<QuestInfo>			Cards = new List<QuestInfo>();
	private List<QuestAreaInfo>		AreaLists = new List<QuestAreaInfo>();

	/// <summary>
	/// Ids of the player's units; the branch tab shows an area only when its group id equals one of
	/// them.
	/// </summary>
	private List<int> memberIds = new List<int>();


	private void selectedPage(QuestTab tab)
	{
		clearAreaList();
		clearQuestList();

		currentPage = tab;
		
		// Every tab label is dimmed to half alpha, then only the selected tab's label is restored
		// to full.
		mainBtn.GetComponentInChildren<UILabel>().alpha = 0.5f;
		branchBtn.GetComponentInChildren<UILabel>().alpha = 0.5f;
		irregularBtn.GetComponentInChildren<UILabel>().alpha = 0.5f;

		switch(tab)
		{
		case QuestTab.MAIN:
			mainBtn.GetComponentInChildren<UILabel>().alpha = 1.0f;
			break;

		case QuestTab.BRANCH:
			branchBtn.GetComponentInChildren<UILabel>().alpha = 1.0f;
			break;

		case QuestTab.IRREGULAR:
			irregularBtn.GetComponentInChildren<UILabel>().alpha = 1.0f;
			break;

		}

		Grid.repositionNow = true;

	}

	public void backToCurrentTab()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		switch(currentPage)
		{
		case QuestTab.MAIN:
			openMainQuest();
			break;
			
		case QuestTab.BRANCH:
			openBranchQuest();
			break;
			
		case QuestTab.IRREGULAR:
			openIrregularQuest();
			break;			
		}
	}
	
	void Awake()
	{
		if(diffcultyPanel == null)
		{
			Debug.LogError("QuestDiffPanel not referred to!!");
		}
	}

	void OnEnable()
	{
		foreach (UnitObject obj in ClientData.instance.UserData.units)
		{
			memberIds.Add(obj.id);
		}

		if(sp)
		{
			sp.target = new Vector3(0, -8, 0);
			sp.enabled = true;
		}
		// If GetInstance finds no difficulty panel, the referenced one is switched on and straight
		// off again, so it has been active once before a quest card asks for it.
		if(QuestDiffPanel.GetInstance() == null)
		{

			diffcultyPanel.gameObject.SetActive(true);
			diffcultyPanel.gameObject.SetActive(false);	// to run start first
		}
	}
	
	public override void Close()
	{
		clearAreaList();
		clearQuestList();
		memberIds.Clear();
		base.Close ();
	}
	
	public void openQuestList (int areaId)
	{
		// Only area cards are cleared here; quest cards from an earlier area stay in Cards until
		// selectedPage or Close clears them.
		clearAreaList ();
		
		if (scrollViewUI != null)
			scrollViewUI.ResetPosition();
		
		GameObject card = Instantiate (AreaTitlePrefab) as GameObject;
		card.transform.parent = Grid.transform;
		card.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
		
		TitleCards					= card.GetComponent<QuestTitleInfo> ();
		TitleCards.theParent		= this;
		TitleCards.NameLabel.text	= string.Empty;
		TitleCards.ContentLabel.text= string.Empty;
		
		QuestObject[] Quests = QuestObject.GetQuestObjects (areaId);
		
		Dictionary<string, int> questProgress	= ClientData.instance.UserData.questProgress;
		int QuestProgress	= 0;
		// Progress is stored per area, keyed by the area id as a string; a missing entry counts as
		// zero stages cleared.
		if (questProgress != null && questProgress.ContainsKey(areaId.ToString()) )
			QuestProgress	= questProgress [areaId.ToString ()];
		
		QuestObject questObject	= null;
		// Stage ids are taken to run from 1 to the number of quests in the area, walked from
		// highest down, and a missing id is skipped. With progress 3, stages 1 to 4 are shown.
		// Stage 6 appears only if its prevQuests is null or starts with a negative id.
		for (int i = Quests.Length; i > 0; i --)
		{
			if ((questObject = QuestObject.GetQuestObject(i, areaId)) == null) continue;
			
			// Don't show the quest which do not satisfy condition.
			if (i > QuestProgress + 1 && questObject.prevQuests != null && questObject.prevQuests[0] >= 0) continue;
			
			card = Instantiate (QuestCardPrefab) as GameObject;
			card.transform.parent	= Grid.transform;
			card.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			
			QuestInfo info = card.GetComponent<QuestInfo> ();
			info.StageID	= i;
			info.AreaID		= areaId;
			info.AreaName	= string.Empty;
			info.isPvP		= false;
			
			Cards.Add (info);
		}
		
		
		Grid.repositionNow = true;
	}


	
	
	
	
		
	private void clearQuestList ()
	{
		if (TitleCards != null)
			Destroy (TitleCards.gameObject);
		
		foreach (QuestInfo card in Cards)
		{
			Destroy (card.gameObject);
		}
		
		Cards.Clear ();
	}
	
	private void clearAreaList ()
	{
		foreach (QuestAreaInfo card in AreaLists)
		{
			Destroy (card.gameObject);
		}
		
		AreaLists.Clear ();
	}
	
	
	
	
	
	
	
	
	public void openMainQuest()
	{
		if(currentPage != QuestTab.MAIN)
			SystemSFX.GetInstance().Play("SFX/System/ok");
		selectedPage(QuestTab.MAIN);
		openList();
	}
	
	
	public void openBranchQuest()
	{
		if(currentPage != QuestTab.BRANCH)
			SystemSFX.GetInstance().Play("SFX/System/ok");
		selectedPage(QuestTab.BRANCH);
		openList();
	}
	
	
	public void openIrregularQuest()
	{
		if(currentPage != QuestTab.IRREGULAR)
			SystemSFX.GetInstance().Play("SFX/System/ok");
		selectedPage(QuestTab.IRREGULAR);
		openList();
	}
	
	private static bool isQuestTimeOK(QuestGroupObject obj)
	{
		return obj.IsQuestTimeOK();
	}
	
	public void openList()
	{
		int showPriority	= 1;
		
		if (scrollViewUI != null)
			scrollViewUI.ResetPosition();
		
		Dictionary<string, int> questProgress	= ClientData.instance.UserData.questProgress;
		// Groups are walked from last to first. Main takes ids up to 1999, branch takes 2000 to
		// 2999 for owned units only, and irregular takes 4999 and above.
		int groupLength	= QuestGroupObject.GetQuestGroups().Length - 1;
		for (int i = groupLength; i >=0; i --)
		{
			QuestGroupObject	obj	= QuestGroupObject.GetQuestGroups()[i];
			switch(currentPage)
			{
			case QuestTab.MAIN:
				if(obj.groupId > 1999) continue;
				break;
				
			case QuestTab.BRANCH:
				if(obj.groupId < 2000 || obj.groupId > 2999) continue;
				if(!memberIds.Contains(obj.groupId)) continue;
				break;
				
			case QuestTab.IRREGULAR:
				if(obj.groupId < 4999) continue;
				break;
			}
			if(!isQuestTimeOK(obj)) continue;
			
			// determine if the area has opened or not.
			bool canOpenRegion	= true;
			// An area opens only when every prerequisite area is fully cleared, meaning its stored
			// progress is at least its number of quests; an empty prevQuests list opens it at
			// once.
			foreach (int prevQuestID in obj.prevQuests)
			{
				int regionProgress = 0;
				if (questProgress != null && questProgress.ContainsKey(prevQuestID.ToString()) )
					regionProgress = questProgress [prevQuestID.ToString ()];
				
				QuestObject[]	prevQuests	= QuestObject.GetQuestObjects(prevQuestID);
				if (regionProgress < prevQuests.Length)
				{
					canOpenRegion = false;
					break;
				}
			}
			if (!canOpenRegion)
			{
				showPriority ++;
				continue;
			}
			
			// Filter wich is not single player quests
			if (obj.groupCondition == 0) continue;
			
			// Groups with groupCondition 0 were skipped just above, so only the rest get an area
			// card, whose QuestAreaInfo is given the group id and this panel as parent.
			GameObject card	= Instantiate (QuestAreaCardPrefab) as GameObject;
			card.transform.parent	= Grid.transform;
			card.transform.localScale	= new Vector3 (1.0f, 1.0f, 1.0f);
			
			QuestAreaInfo info		= card.GetComponent<QuestAreaInfo> ();
			info.AreaID				= obj.groupId;
			info.theParent			= this;
			
			AreaLists.Add (info);
			showPriority ++;
		}		
		
		Grid.repositionNow = true;
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}
}
