/*
 * Builds the scrollable list of quest section cards for one quest tab, rebuilding it when the page
 * opens and destroying it when the page closes. openList walks the quest groups from last to
 * first. It keeps those whose id range fits the tab, whose prerequisite quests are fully cleared
 * and which have quests, and puts one card per kept group into the grid. A coroutine fills each
 * card's banner, downloading the image once per section id.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class QuestSectionPage : UIFramePage
{
	public QuestPanel.QuestTab questTab;
	
	private List<QuestSectionCard> SectionLists = new List<QuestSectionCard>();
	public GameObject CardPrefab;

	public UIScrollView TheScrollView;
	public UIGrid TheGrid;

	/// <summary>
	/// On the branch tab this holds the ids of the user's units, and a branch group is shown only
	/// when its group id equals one of them.
	/// </summary>
	public List<int> memberIds = new List<int>();
	private Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();

	void Start ()
	{
	}
	

	void Update ()
	{

	}

	public override void OnOpen (string[] param)
	{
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
		// Clearing first destroys the old cards and empties memberIds, so reopening the page does
		// not duplicate cards or unit ids.
		clearList ();
		
		//生成角色列表
		if(questTab ==QuestPanel.QuestTab.BRANCH )
		{
			foreach(UnitObject obj in ClientData.instance.UserData.units)
			{
				memberIds.Add(obj.id);
			}
		}
		
		//ref quest id list(多個key值)
		Dictionary<string, int> complete = ClientData.instance.UserData.questProgress;

		//reset scroll bar
		if(TheScrollView != null)
		{
			TheScrollView.ResetPosition();
		}


		// This is the index of the last group, since the loop below counts down to zero.
		int sectionCount = QuestGroupObject.GetQuestGroups ().Length - 1; 
		//倒敘才會讓新進的靠左(0,0)
		for(int num = sectionCount; num>=0; num--)
		{
			//for each sec
			QuestGroupObject obj = QuestGroupObject.GetQuestGroups()[num];
			
			if(questTab == QuestPanel.QuestTab.MAIN && obj.groupId > 1999)	continue;
			
			if(questTab == QuestPanel.QuestTab.BRANCH && (obj.groupId < 2000 || obj.groupId > 2999))  continue;

			if(questTab == QuestPanel.QuestTab.BRANCH && !memberIds.Contains(obj.groupId)  )  continue;

			if(questTab == QuestPanel.QuestTab.IRREGULAR && (obj.groupId < 5000 || !obj.IsQuestTimeOK()))  continue;

			if(obj.BossTag)continue;
			
			bool isUnlock = true;
			// A prerequisite counts as cleared only when its stored progress reaches the number of
			// quests under that id. With 3 quests and a progress of 2, the group stays hidden, and
			// a missing key counts as a progress of 0.
			foreach(int questID in obj.prevQuests)
			{
				int progress=0;
				if(complete!=null && complete.ContainsKey(questID.ToString()))
				{
					progress = complete[questID.ToString()];
				}
				QuestObject[] allqo = QuestObject.GetQuestObjects(questID);
				if(progress < allqo.Length)
				{
					isUnlock = false;
					break;
				}
			}
			if(!isUnlock)continue;

			if(obj.groupCondition==0)continue;
			QuestObject[] allqo2 = QuestObject.GetQuestObjects(obj.groupId);
			if(allqo2==null)continue;
			
			//real-all-create
			GameObject go = Instantiate(CardPrefab) as GameObject;
			TheGrid.AddChild(go.transform);
			MiscUtilities.ResetLocalTransformation(go.transform);
			
			QuestSectionCard sec = go.GetComponent<QuestSectionCard>();
			sec.SectionID = obj.groupId;
			sec.theParent = this;

			StartCoroutine(DownloadingTex(sec, obj.imgUrl));

			//add to room objects list
			SectionLists.Add(sec);
		}
		
		//reset grid
		TheGrid.repositionNow = true;
		
		//reset scroll bar
		if(TheScrollView != null)
		{
			TheScrollView.ResetPosition();
		}
	}

	IEnumerator DownloadingTex(QuestSectionCard temp,string url)
	{
		if(string.IsNullOrEmpty(url))yield break;

		// The cache is keyed by section id, not by URL, and clearList leaves it intact, so a
		// reopened page reuses textures without downloading them again.
		if(!images.ContainsKey(temp.SectionID.ToString()))
		{
			WWW downloader = new WWW(url);
			yield return downloader;
			Texture2D text = downloader.texture;
			images.Add(temp.SectionID.ToString(), text);
		}
		temp.mapTextureSource = images[temp.SectionID.ToString()];
		// The card may have started before the download ended, so its banner is filled here too.
		if (temp.MapTexture!=null)
			temp.MapTexture.mainTexture = temp.mapTextureSource;
		if (temp.MapBorderSprite!=null)
			temp.MapBorderSprite.gameObject.SetActive(temp.mapTextureSource==null);
	}

	public void clearList()
	{
		foreach(QuestSectionCard obj in SectionLists)
		{
			Destroy(obj.gameObject);
		}
		
		SectionLists.Clear();

		memberIds.Clear();
	}

	private static bool isQuestTimeOK(QuestGroupObject obj)
	{
		// A group with no time window is always open; otherwise the approximate server time must
		// fall inside the window.
		if(obj.time == null)
		{
			return true;
		}

		DateTime srvTime = ClientData.GetApproxServerTime(false);
		return obj.time.IsInTime(srvTime);
	}

}
