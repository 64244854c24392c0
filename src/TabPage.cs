/*
 * Tab container page that owns a list of child pages and shows one at a time by navigating
 * UIFrameManager to that child's URL. OnOpen reads the param array, where param[1] names the page,
 * param[2] a stage ID or category and param[3] extra detail. From these it picks a tab and, for
 * quest links, checks the section and stage before opening the stage list or the deploy page.
 * LaunchPage starts a sync coroutine chosen by this page's URL, and FixedUpdate keeps the tab
 * buttons shown or hidden according to showTab.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class TabPage : UIFramePage 
{		
	[HideInInspector]
	public int ActiveIdx = -1;
	/// <summary>
	/// Extra path appended to the tab URL by SetActiveTab. It is set only while OnOpen handles a
	/// backpack or shop link and is cleared before OnOpen ends.
	/// </summary>
	private string actionStr = string.Empty;
	public bool showTab = true;

	public  UILabel TitleLabel;
	public UIButton[] Button;
	public UILabel QuestCountLabel;
	public UIFramePage ActiveTab;
	public List<UIFramePage> AllTabs;

	void Awake()
	{
	}

	void Start()
	{
		
	}

	void Update()
	{
		
	}
	
	void FixedUpdate()
	{
		// Runs every physics step. SetTabButtonState only calls SetActive on buttons whose state
		// differs, so repeated calls are cheap.
		SetTabButtonState( showTab );
	}
	
	public override void OnOpen (string[] param)
	{
		LaunchPage();
		UIFrameManager.GoURL("/bgpage" + URL);

		// Quest deep link. Unit IDs below 5000 are collected so that stage IDs matching an owned
		// unit can be routed to the branch tab.
		if (param.Length > 2 && param[1].Equals("questpage") && !string.IsNullOrEmpty(param[2]))
		{
			List<int> unitStageIDs = new List<int>();

			foreach (UnitObject unit in ClientData.instance.UserData.units)
			{
				if (unit.id >= 5000)
				{
					continue;
				}
				
				unitStageIDs.Add(unit.id);
			}

			int stageID = Convert.ToInt32(param[2]); 
			int idx = -1;
			int diff = -1;

			// Check if there are more details(idx, difficulty) for deploying
			if (param.Length > 3 && !string.IsNullOrEmpty(param[3]))
			{
				// param[3] may be "idx#diff" or "idx+diff". For "3#1", the '#' split gives
				// ["3","1"] and the '+' split has one element, so idx = 3 and diff = 1. For "3+1",
				// the '+' split has two elements, so idx = 3 from deploys[0] and diff = 1 from
				// deploys[1].
				string[] elements = param[3].Split('#');
				string[] deploys = param[3].Split('+');

				if (elements.Length > 0 && !string.IsNullOrEmpty(elements[0]) && deploys.Length == 1)
					idx = int.Parse(elements[0]);
				else
					if (deploys.Length > 1 && !string.IsNullOrEmpty(deploys[0]))	// declared deploy +idx #diff
						idx = int.Parse(deploys[0]);

				if (elements.Length > 1 && !string.IsNullOrEmpty(elements[1]))
					diff = int.Parse(elements[1]);
				else
					if (deploys.Length > 1 && !string.IsNullOrEmpty(deploys[1]))	// declared deploy
						diff = int.Parse(deploys[1]);

				// A diff of -1 fails IsValidStage's range check, so links to stage IDs below 5000
				// end on the stage list rather than the deploy page.
				if (stageID < 5000)			// If legal stage no skip difficulty check
					diff = -1;
			}

			string tabURL = string.Empty;

			// Check and set correct tab content
			if (stageID < 2000)
			{
				tabURL = "/main";
				openTabA();
			}
			else if (unitStageIDs.Contains(stageID))
			{
				tabURL = "/branch";
				openTabB();
			}
			else if (stageID >= 5000)
			{
				tabURL = "/irregular";
				openTabC();
			}

			if (!string.IsNullOrEmpty(tabURL))
			{
				// Check if the content is legal
				bool isValidSection = IsValidSection(tabURL, stageID);
				bool isValidStage   = IsValidStage(tabURL, stageID, idx, diff);

				// Pre-load
				SetupSection(tabURL + "stage/", stageID);

				if (isValidSection)
				{
					// Collapse other pages
					UIFrameManager.CloseURL(tabURL + "section/");

					if (isValidStage)
					{
						SetupStage(tabURL + "deploy/", stageID, idx, diff);
						UIFrameManager.GoURL(tabURL + "deploy/");
					}
					else
						UIFrameManager.GoURL(tabURL + "stage/");
				}
			}
		}
		else if (param.Length > 2 && !string.IsNullOrEmpty(param[2]))
		{
			// actionStr must be set before the openTab calls, because SetActiveTab appends it to
			// the tab URL.
			actionStr = (param.Length > 3) ? param[3] : string.Empty;

			if (param[1].Equals("backpackpage"))
			{
				if (param[2].Equals("item"))
					openTabB();
				else if (param[2].Equals("skill"))
					openTabA(); 
			}
			else if (param[1].Equals("shoppage"))
			{
				if (param[2].Equals("item"))
					openTabA();
				else if (param[2].Equals("skill"))
					openTabB();
				else if (param[2].Equals("karma"))
					openTabC();
				else if (param[2].Equals("gem"))
					openTabD();
			}
		}
		else if (param.Length > 2 && param[1].Equals("forteam"))
		{
			if (ActiveTab != null)
				UIFrameManager.GoURL(ActiveTab.URL);
			else
				SetActiveTab(0);

			UIFramePage detailPage = UIFrameManager.GetPageFromURL("/unitdetailpage/");
			UnitDetailPage dP = detailPage.GetComponent<UnitDetailPage>();

			if (dP != null)
			{
				if (QuestCountLabel != null)
					QuestCountLabel.gameObject.SetActive(false);
			}
		}
		else
		{
			// Reopens the last active tab, or the first tab if none has been shown yet.
			if (ActiveTab != null)
				UIFrameManager.GoURL(ActiveTab.URL);
			else
				SetActiveTab(0);
		}

		// Cleared so that later tab clicks do not reuse the deep-link suffix.
		actionStr = string.Empty;
		
		base.OnOpen (param);
	}

	public override void OnClose()
	{
		// Closes the active tab's URL and then every tab, so no child page stays open under a
		// closed container.
		if (ActiveTab != null)
			UIFrameManager.CloseURL(ActiveTab.URL);

		CloseAllTabs();

		base.OnClose();
	}

	public void openTabA()
	{
		SetActiveTab(0);
	}
	
	public void openTabB()
	{
		SetActiveTab(1);
	}

	public void openTabC()
	{
		SetActiveTab(2);
	}

	public void openTabD()
	{
		SetActiveTab(3);
	}

	public void openTabE()
	{
		SetActiveTab(4);
	}
	
	/// <summary>
	/// Does nothing for an index past AllTabs, for a null entry, or when that tab is already active
	/// and its page object is showing. This stops repeat clicks from reopening the page and
	/// replaying the sound.
	/// </summary>
	private void SetActiveTab(int idx)
	{
		// Avoid load null page
		UIFramePage page = null;

		if (ActiveTab != null)
			page = UIFrameManager.GetPageFromURL(ActiveTab.URL);

		if (AllTabs == null || idx >= AllTabs.Count || AllTabs[idx] == null ||
			(ActiveIdx == idx && page != null && page.gameObject.activeSelf))
			return;

		ButtonSFX.ins.Open();

		CloseAllTabs();	

		ActiveIdx = idx;
		ActiveTab = AllTabs[ActiveIdx];
		SetActiveTabSprite();
		
		// When the tab URL does not end with '/', a '/' is put before actionStr. With a URL of
		// "/x/item" and an actionStr of "abc", the target becomes "/x/item/abc".
		if (!ActiveTab.URL[ActiveTab.URL.Length - 1].Equals('/'))	//patching error
		{
			if (!string.IsNullOrEmpty(actionStr))
			{
				if (!actionStr[0].Equals('/'))
					actionStr = "/" + actionStr;
			}
		}

		UIFrameManager.GoURL(ActiveTab.URL + actionStr);
	}
	
	private void SetTabButtonState(bool state)
	{
		if ( Button == null ) { return; }
		
		foreach( UIButton button in Button) 
		{
			if( button.gameObject.activeInHierarchy == state ) { continue; }
			button.gameObject.SetActive(state);
		}
	}

	public void SetActiveTabSprite()
	{
		if ( Button == null ) { return; }
		// Also guards against ActiveIdx being past the end of Button.
		if ( ActiveIdx >= Button.Length || Button[ActiveIdx] == null ) { return; }
		
		for (int i = 0; i < Button.Length; i++)
		{
			UISprite bg = Button[i].GetComponentInChildren<UISprite>();

			if (bg == null) 
				continue;
			
			if (i == ActiveIdx)
				bg.spriteName = "button_02";
			else
			{
				bg.spriteName = "button_01";

				// HACK for SHOP page
				if (URL.Equals("/shoppage/") && i == 3)
					bg.spriteName = "button_04";
			}			
		}
	}

	private void CloseAllTabs()
	{
		if (AllTabs == null) return;

		for (int i = 0; i < AllTabs.Count; i++)
		{
			if (AllTabs[i] == null) 
				continue;
			
			UIFrameManager.CloseURL(AllTabs[i].URL);
		}
	}
		
	/// <summary>
	/// URLs that match none of these start no coroutine.
	/// </summary>
	public void LaunchPage()
	{
		if( URL.Equals("/questpage/") )
		{
			StartCoroutine(LaunchQuestPanel());
		}
		else if( URL.Equals("/teampage/") )
		{
			StartCoroutine(LaunchTeamPanel());
		}
		else if( URL.Equals("/giftpage/") )
		{
			StartCoroutine(LaunchGiftPanel());
		}			
		else if( URL.Equals("/snspage/") )
		{
			StartCoroutine(LaunchSNSPanel());
		}
		else if( URL.Equals("/raidpage/") )
		{
			StartCoroutine(LaunchRaidPanel());
		}
		else if( URL.Equals("/backpackpage/") )
		{
			StartCoroutine(LaunchBackPackPanel());
		}	
	}
	
	/// <summary>
	/// The inner UpdateActivity enumerator advances one step per frame, and its yielded values are
	/// dropped. After it finishes there is a fixed 0.6-second wait before the tutorial event fires.
	/// The other Launch coroutines follow the same pattern with their own event names.
	/// </summary>
	IEnumerator LaunchQuestPanel()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// sync some data
		IEnumerator sync = BaseLobbyMode.instance.UpdateActivity();
		while (sync.MoveNext())
			yield return null;

		yield return new WaitForSeconds(0.6f);
		BaseLobbyMode.instance.CloseConnectingPage();
		
		// Send Client Message
		BaseLobbyMode.instance.TriggerTutorialEvent("OpenQuest","Tut/Quest" ,BaseLobbyMode.instance.UICamera.transform);
	}

	IEnumerator LaunchTeamPanel()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// sync some data
		IEnumerator sync = BaseLobbyMode.instance.UpdateActivity();
		while (sync.MoveNext())
			yield return null;

		yield return new WaitForSeconds(0.6f);
		BaseLobbyMode.instance.CloseConnectingPage();

		// Send Client Message
		BaseLobbyMode.instance.TriggerTutorialEvent("OpenTeam_Group","Tut/Team_Group",BaseLobbyMode.instance.UICamera.transform);
	}

	IEnumerator LaunchGiftPanel()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// sync some data
		IEnumerator sync = BaseLobbyMode.instance.UpdateActivity();
		while (sync.MoveNext())
			yield return null;

		yield return new WaitForSeconds(0.6f);
		BaseLobbyMode.instance.CloseConnectingPage();

		// Send Client Message
		BaseLobbyMode.instance.TriggerTutorialEvent("OpenGiftPage","Tut/Gift",BaseLobbyMode.instance.UICamera.transform);
	}

	IEnumerator LaunchSNSPanel()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// sync some data
		IEnumerator sync = BaseLobbyMode.instance.UpdateActivity();
		while (sync.MoveNext())
			yield return null;

		yield return new WaitForSeconds(0.6f);
		BaseLobbyMode.instance.CloseConnectingPage();

		// Send Client Message
		BaseLobbyMode.instance.TriggerTutorialEvent("OpenSNSPage","Tut/SNS" ,BaseLobbyMode.instance.UICamera.transform);
	}
	
	IEnumerator LaunchRaidPanel()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// sync some data
		IEnumerator sync = BaseLobbyMode.instance.UpdateActivity();
		while (sync.MoveNext())
			yield return null;

		yield return new WaitForSeconds(0.6f);
		BaseLobbyMode.instance.CloseConnectingPage();

		// Send Client Message
		BaseLobbyMode.instance.TriggerTutorialEvent("OpenRaidPage","Tut/Raid",BaseLobbyMode.instance.UICamera.transform);
	}

	IEnumerator LaunchBackPackPanel()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// sync some data
		IEnumerator sync = BaseLobbyMode.instance.UpdateActivity();
		while (sync.MoveNext())
			yield return null;

		yield return new WaitForSeconds(0.6f);
		BaseLobbyMode.instance.CloseConnectingPage();

		// Send Client Message
		BaseLobbyMode.instance.TriggerTutorialEvent("OpenItemPage","Tut/Backpack",BaseLobbyMode.instance.UICamera.transform);
	}

	public bool IsValidSection(string targetURL, int sectionID)
	{
		QuestGroupObject qgo = QuestGroupObject.GetQuestArea (sectionID);

		// Check is the section is on the configuration
		if (qgo == null)
			return false;

		switch(targetURL)
		{
		case "/main":
			int mainquestProgess = -1;
			int mainquestProgress = -1;

			// Only the first out value is compared, and main sections count as reached while that
			// progress is at least the section ID.
			NewNextStage.GetProgress(out mainquestProgess, out mainquestProgress);
			return mainquestProgess >= sectionID;
		case "/branch":
			return ClientData.instance.UserData.units.Exists(x=> x.id == sectionID);
		case "/irregular":
			return sectionID >= 5000;
		default:
			break;
		}
		
		return false;
	}
	
	public bool IsValidStage(string targetURL, int secID, int staID, int diff)
	{
		QuestGroupObject qgo = QuestGroupObject.GetQuestArea (secID);
		
		// Check is the section is on the configuration
		if (qgo == null)
			return false;

		QuestObject q = QuestObject.GetQuestObject (staID, secID);

		// Rejects a missing quest and any diff outside 0 to levels.Count - 1, so a diff of -1
		// always fails before QuestPassed is checked.
		if ( q == null || diff >= q.levels.Count || diff < 0 )
			return false;

		return ClientData.instance.UserData.QuestPassed(secID, staID, diff);
	}

	/// <summary>
	/// Looks up the page at the URL and configures it only if it carries a QuestStagePage. Missing
	/// pages are ignored.
	/// </summary>
	public void SetupSection(string targetURL, int sectionID)
	{
		UIFramePage tg = UIFrameManager.GetPageFromURL(targetURL);
		QuestStagePage qsp = tg != null ? tg.GetComponent<QuestStagePage>() : null;
		
		if (qsp != null)
			qsp.SetSectionID(sectionID);
	}

	/// <summary>
	/// Configures the deploy page at the URL with the section, stage and difficulty. Pages without
	/// a DeployPage component are ignored.
	/// </summary>
	public void SetupStage(string targetURL, int secID, int staID, int diff)
	{
		UIFramePage tg = UIFrameManager.GetPageFromURL(targetURL);
		DeployPage dp = tg != null ? tg.GetComponent<DeployPage>() : null;
		
		if(dp != null)
			dp.Setup(secID, staID, diff, false);
	}
}
