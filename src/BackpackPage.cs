/*
 * Lists the player's skills or items as cards in a scroll grid and pairs the list with a
 * right-hand detail page. OnOpen joins its URL parameters into one tab string for openList.
 * openList rebuilds the grid from user data, filtering by element tab and by an optional
 * '#'-separated ID list. Selecting a card deselects the previous one and sends its ID to the
 * detail page. Skill cards are ordered by renaming each object with a zero-padded sort index
 * before the grid repositions.
 */
using UnityEngine;
using System.Collections.Generic;

public class BackpackPage : UIFramePage {
	
	public UIFramePage		RootTabPage;
    public SwitchContentPage  RightPage;
    public SecondTabSwitcher TabSwitcher;
    public GameObject       ActiveSelectCard;
		
	public UIScrollView		TheScroll;
	public UIGrid			TheGrid;
    public GameObject       scPrefab;
    public GameObject       icPrefab;

    public ButtonController GoBackBtn;
	
	public UILabel			sortKeyLabel;
    public ButtonController sortBtn;
	
	/// <summary>
	/// Holds the cards created by openList. clearList destroys them and creates the list on first
	/// use, so clearList must run before any Add.
	/// </summary>
	List<GameObject> 	CardList;
	
	string 				GoBackURL	= string.Empty;

	void Start () {
		InitialSortKey();
	}
	
	void Update () {
	
	}
	
	void InitialSortKey()
	{
		// 如果系統原本沒有設定預設的排序方式，則設一個for使用匯入的資料
		if(string.IsNullOrEmpty(sortingKey))
		{
			sortingKey			= "Seniority";	// 預設由時間新到舊
			
			RefreshSortCap();
			if(sortKeyLabel!=null)
			{
				sortKeyLabel.text	= sortCap;
			}
		}
	}

	public BagSkillTab skillCurrentTab = BagSkillTab.NONE;
	
	/// <summary>
	/// The values are compared by cast with a skill's Element integer, so NONE (0) lists only
	/// skills whose element is 0.
	/// </summary>
	public enum BagSkillTab
	{
		NONE = 0,
		LIGHTT,
		DARKNESS,
		EARTH,
		WATER,
		FIRE,
		WIND
	}
	
	public void selectTabA () {skillCurrentTab = BagSkillTab.NONE;openList("backpackskillpage/none");}
	public void selectTabB () {skillCurrentTab = BagSkillTab.LIGHTT;openList("backpackskillpage/light");}
	public void selectTabC () {skillCurrentTab = BagSkillTab.DARKNESS;openList("backpackskillpage/darkness");}
	public void selectTabD () {skillCurrentTab = BagSkillTab.EARTH;openList("backpackskillpage/earth");}
	public void selectTabE () {skillCurrentTab = BagSkillTab.WATER;openList("backpackskillpage/water");}
	public void selectTabF () {skillCurrentTab = BagSkillTab.FIRE;openList("backpackskillpage/fire");}
	public void selectTabG () {skillCurrentTab = BagSkillTab.WIND;openList("backpackskillpage/wind");}

	public override void OnOpen (string[] param)
    {
        if(RightPage != null)
        {
            UIFrameManager.GoURL(RightPage.URL + "backpack/");
        }

		string content = string.Empty;
		
		// Parameters are concatenated without separators, so "backpackitempage" and "#12" become
		// "backpackitempage#12".
		foreach (string p in param)
			content += p;
		
		openList(content);

        if(RightPage != null)
            RightPage.SetupPortraits(2048);

        base.OnOpen(param);
	}
	
	public override void OnClose()
	{
	    if (RightPage != null)
	    {
	        UIFrameManager.CloseURL(RightPage.URL);
	    }
	    SetCard(false);
	    ActiveSelectCard = null;

	    clearList();
	    base.OnClose();
	}

    public void SelectCard(GameObject target)
    {
        if (RightPage == null)
        {
            return;
        }

		ButtonSFX.ins.Ok();
        // Deselects the old card first, then stores and selects the new target; SetCard(true) also
        // loads the detail content for that card.
        SetCard(false);

        ActiveSelectCard = target;
        RightPage.SetDisplayObject(target);
		
		SetCard(true);
    }

    public void SetCard(bool open)
    {
        if (ActiveSelectCard == null)
        {
            return;
        }

        StuffsCard sc = ActiveSelectCard.GetComponent<StuffsCard>();
        ItemCard   ic = ActiveSelectCard.GetComponent<ItemCard>();

        if (sc != null)
        {
            sc.SelectCard(open);
            if(open)
            {
                RightPage.SetupBackpackContent(sc.skillID, ShopItemType.Skill, this);
            }
            
        }
        else if (ic != null)
        {
            ic.SelectCard(open);
            if (open)
            {
                RightPage.SetupBackpackContent(ic.itemID, ShopItemType.Item, this);
            }
        }
    }

	public void openList (string backpackTab)
	{
		clearList();
		
		if(TheScroll!=null)
			TheScroll.ResetPosition();
		
		if(backpackTab.Contains("backpackskillpage"))
		{
			foreach (SkillObject so in ClientData.instance.UserData.skillObjs)
			{
				//檢查過濾 若不在命令指定的ID中需過濾掉
				if(FilterID(backpackTab, so.id))
					continue;
				
				// Only skills whose element equals the current tab are added; for example, on the
				// fire tab (5) a skill with Element 5 is kept.
				if(Skill.GetSkill(so.id).Element == (int) skillCurrentTab)
				{
	                GameObject go = Instantiate(scPrefab) as GameObject;
					TheGrid.AddChild(go.transform);
					MiscUtilities.ResetLocalTransformation(go.transform);
					go.SetActive(true);
	
					CardList.Add(go);
					
	                StuffsCard cc = go.GetComponent<StuffsCard>();
	                cc.Setup(so.id, StuffCardType.OnlyIcon, true);
				}
			}
			// Skills are sorted right after creation; items keep the order of the user data list.
			SortSkill();
		}
		else if(backpackTab.Contains("backpackitempage"))
		{
			foreach (ObjectContainer oc in ClientData.instance.UserData.items)
			{
				//檢查過濾 若不在命令指定的ID中需過濾掉
				if(FilterID(backpackTab, oc.id))
					continue;
				
				if(oc.num<1)
					continue;
				
                GameObject go = Instantiate(icPrefab) as GameObject;
				TheGrid.AddChild(go.transform);
				MiscUtilities.ResetLocalTransformation(go.transform);
				go.SetActive(true);
				
				CardList.Add(go);
				
                ItemCard cc = go.GetComponent<ItemCard>();
                cc.Setup(oc.id, StuffCardType.OnlyIcon);
			}
		}

		TheGrid.repositionNow = true;
		
		if(TheScroll!=null)
			TheScroll.ResetPosition();
	} // ===============================================

    /// <summary>
    /// 解析傳入的列表字串，若有指定ID列表且其中不含此ID則回傳true
    /// </summary>
    public static bool FilterID(string content,int iID)
    {
		// Slashes are removed and the rest is split on '#'. The first piece is the tab name and
		// each later piece is an ID. For "backpackitempage/#12#13", ID 13 returns false (shown)
		// and ID 14 returns true (hidden). With no '#', nothing is hidden. A non-numeric piece
		// makes Convert.ToInt32 throw.
		string[]	 csp	= content.Replace("/",string.Empty).Split('#');
		bool 		 flag	= true;
		
		if(csp!=null && csp.Length>1)
		{
			int i=0;
			for(i=1; i<csp.Length; i++)
			{
				int ix = System.Convert.ToInt32(csp[i]);
				if(ix == iID)
				{
					flag = false;
					break;
				}
			}
		}else{
			flag	= false;
		}
        return flag;
    }
	
	public void clearList()
	{
		if(CardList==null)
			CardList	= new List<GameObject>();
		
		
		foreach (GameObject o in CardList)
			Destroy(o);
		
		CardList.Clear();
	}

    public void SetGobackURL(string backURL)
    {
        GoBackURL = backURL;
    }

    public void CheckGoBack()
    {
        if (!string.IsNullOrEmpty(GoBackURL))
        {
			ButtonSFX.ins.Open();
			
            // A stored return URL takes priority over the back button: this page closes, the
            // stored URL opens, and the stored URL is cleared so it is used only once.
            UIFrameManager.CloseURL(positionURL);
            UIFrameManager.GoURL(GoBackURL);

            GoBackURL = string.Empty;
        }
        else
        {
            GoBackBtn.OnIconClick();
        }
    }
	
    public void Sorting()
    {
        // Acts only when the sort button targets the sorting page URL; SortSkill is passed along
        // so the order is reapplied after a new key is chosen.
        if (sortBtn == null || !sortBtn.goURL.Contains(BaseLobbyMode.sortingPageURL))
        {
            return;
        }

        BaseLobbyMode.instance.OpenSortingPage(this, sortingKey, SortSkill);

        sortBtn.OnIconClick();        
    }

    void SortSkill()
    {
      
		if(TheScroll!=null)
			TheScroll.ResetPosition();
		
		if(string.IsNullOrEmpty(sortingKey))
		{
			InitialSortKey();
		}
		
		// Each skill card's GameObject name is set to its index padded to six digits. For example,
		// 42 becomes "000042", so the alphabetical order of the names matches their numeric order.
		foreach(Transform t in TheGrid.transform)
		{
			StuffsCard sc	= t.GetComponent<StuffsCard>();
			if(sc == null)
				continue;
			
			// 取出排序代號
			int sortIdx		= GetSkillSortIdx(sc.skillID, sortingKey);
			
			// 排序
			sc.gameObject.name = string.Format("{0:000000}", sortIdx);
		}
		
		if(sortKeyLabel!=null)
		{
			sortKeyLabel.text	= sortCap;
		}
		
		if(TheGrid.cullUnseen)
		TheGrid.CullContent();
		
		TheGrid.Reposition();
		
		if(TheScroll!=null)
			TheScroll.ResetPosition();
    }

	// 預設吃登錄的時間，由新至舊
	internal static int GetSkillSortIdx(int skillID, string sortingKey)
	{
		int		sortIdx;
		
        if (sortingKey.Equals("Seniority"))
        {
            sortIdx   = ClientData.instance.UserData.skillObjs.FindIndex(x => x.id == skillID);
        }
		else if(sortingKey.Equals("NumPossessed"))
		{
			sortIdx	  = ClientData.instance.GetSkillNum(skillID);
		}
        else if (sortingKey.Equals("Level"))
        {
			sortIdx   = ClientData.instance.GetSkill(skillID).GetLv();
        }
		else
		{
            // Sorting from skill master
            Skill theSkill = Skill.GetSkill(skillID);
            
            if (theSkill == null)
            {
                Debug.LogWarning(skillID.ToString() + " ?!!!!!");
                // Unknown skills get 999999, the largest six-digit index, so they sort after the
                // rest.
                return 999999;
            }
            
            sortIdx   = theSkill.GetPropertyByStr(sortingKey);
		}
		
		// Most keys end as 999999 minus (value+1), which puts higher values first. Seniority,
		// SkillType and ID are flipped twice and return value+1, which puts lower values first.
		// For example, level 10 gives 999988 and level 3 gives 999995, so level 10 is listed
		// first. Seniority index 0 gives 1 and comes before index 5, which gives 6.
		sortIdx 		= sortIdx + 1;
		// Higher property should be placed at the first part of the scroll view
		// The date is exceptional; earlier one should be on top
		if(sortingKey.Equals("Seniority") || sortingKey.Equals("SkillType") || sortingKey.Equals("ID")){
			sortIdx = 999999-sortIdx;
		}
		
		return 999999 - sortIdx;
	}
}
