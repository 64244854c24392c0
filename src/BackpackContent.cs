/*
 * Shows the detail panel for one selected backpack entry, either a skill card or an item card, and
 * acts on it. SetupContent stores the selection, swaps which card prefab and stat panel are
 * visible, and sets the equip and use buttons from the entry's id. The skill actions go to other
 * pages, while UseItem either asks for a quantity and commits the use through a coroutine, or
 * opens a unit selection page. After a committed use, the panel refreshes from the stored
 * selection, or closes if none remain.
 */
using UnityEngine;
using System.Collections;

public class BackpackContent : MonoBehaviour {

    public BackpackPage 	Parent;
	public EquipSkillPage 	equipSkill;

    /// <summary>
    /// Kept so that Refresh can rebuild the panel with the same selection.
    /// </summary>
    private int             selectionID;
    private ShopItemType    selectionType;

    private GameObject      ActivePrefab;
    public GameObject       SkillCardPrefab;
    public GameObject       ItemCardPrefab;
    public GameObject       StuffStat;
    public GameObject       ItemStat;

	public UIButton			UseItemBtn;
	bool					canUseItem	= false;
	public UIButton			EquipSkillBtn;
	bool					canUseEquip	= false;
	/// <summary>
	/// Set when the quantity prompt opens and read by CommitUseItem; -1 means nothing is pending.
	/// </summary>
	int						useItemID	= -1;
	int						useCount	= -1;
	
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Hides the previously shown card before switching, so only one card prefab is active at a
    /// time. If the type is neither Skill nor Item, ActivePrefab keeps its old value.
    /// </summary>
    public void SetupContent(int id, ShopItemType type, BackpackPage parent)
    {
		if(ActivePrefab!=null)
		{
	        ActivePrefab.SetActive(false);
		}
        
        Parent  = parent;
        selectionID    = id;
        selectionType  = type;

        switch (selectionType)
        {
            case ShopItemType.Skill :
                ActivePrefab = SkillCardPrefab;
                RefreshSkillInfo();
                ItemStat.SetActive(false);
                StuffStat.SetActive(true);
                break;
            case ShopItemType.Item :
                ActivePrefab = ItemCardPrefab;
                RefreshItemInfo();
                ItemStat.SetActive(true);
                StuffStat.SetActive(false);
                break;
        }
		
		// 判斷是不是有技能
		canUseEquip				= ClientData.instance.GetSkillNum(id) > 0;
		EquipSkillBtn.isEnabled	= canUseEquip;
		
		
		// 判斷是不是星之鑰
		canUseItem				=	id<3 
									|| (id>=11 && id<=13) 
									|| isExpBook(id)
									|| IsStarKey(id);
		
		UseItemBtn.gameObject.SetActive(canUseItem);
		
		
        ActivePrefab.SetActive(true);
    }
	
	public void Refresh()
	{
		SetupContent(selectionID, selectionType, Parent);
	}

    public void RefreshSkillInfo()
    {
        StuffsCard sc = ActivePrefab.GetComponent<StuffsCard>();
        if (sc != null)
        {
            sc.Setup(selectionID, StuffCardType.ShortData, false);
        }
    }

    public void RefreshItemInfo()
    {
        ItemCard ic = ActivePrefab.GetComponent<ItemCard>();
        if (ic != null)
        {
            ic.Setup(selectionID, StuffCardType.ShortData);
        }
    }

    public void UpgradeSkill()
    {
        StuffsCard sc = ActivePrefab.GetComponent<StuffsCard>();
        if (sc == null)
        {
            return;
        }
		
		ButtonSFX.ins.Ok();
        UIFrameManager.GoURL("/skillupgradepage/");
        UIFrameManager.CloseURL("/backpackpage/");
    }

    public void EquipSkill()
    {
        StuffsCard sc = ActivePrefab.GetComponent<StuffsCard>();
        if (sc == null)
        {
            return;
        }
		
		ButtonSFX.ins.Ok();
        equipSkill.SetFixedSkill(sc.skillID);
        UIFrameManager.GoURL("/equipskillpage/fixedskill/");
        UIFrameManager.CloseURL("/backpackpage/");
    }
	
	public void UseItem(ItemCard item)
	{
		ButtonSFX.ins.Ok();
		
		ObjectContainer oc = ClientData.instance.UserData.items.Find( (ObjectContainer ooc)=>{
			return ooc.id == item.itemID;
		});
		
		// An id missing from the item list and a zero count both get the same out of items
		// warning.
		if(oc==null || oc.num<1)
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"),Caption.Get("error_OutOfItem"),null);
			return;
		}
		
		// Ids that are neither exp books nor star keys ask for a quantity, capped at the owned
		// count, and stay on this page.
		if(canUseItem && !isExpBook(oc.id) && !IsStarKey(oc.id) )
		{
			// 使用星晶 由並不跳頁
			useItemID			= oc.id;
			
			BaseLobbyMode.instance.OpenNumMsg(Caption.Get("ConfirmItemUseTitle"),
				                              string.Format(Caption.Get("ConfirmItemUseMsg"), Caption.Get("Item_"+item.itemID.ToString())), 
											  AcceptUseItem, null, oc.num);
		}
		else if(isExpBook(oc.id) || IsStarKey(oc.id) )
		{
			string url	= "/useexpbookpage/";
			
			if(IsStarKey(oc.id))
				url		= "/usekeypage/";
			
			UIFramePage page   = UIFrameManager.GetPageFromURL(url);
			SelectListPage SLPage = page!=null ? page.GetComponent<SelectListPage>() : null;
        	if(SLPage!=null)
        	{
	            SLPage.SetSwitchTarget(-1,ClientData.instance.UserData.teamCurrent);
				
				if(IsStarKey(oc.id))
				{
					// Id 20 gives rare 4, so the list only shows units matching that rare.
					SLPage.FilteUnits = GetStarKeyFilter(GetStarKeyRare(oc.id));
					SLPage.itemID = oc.id;
				}
				
				// The backpack closes only if the target page has a SelectListPage; otherwise
				// nothing happens.
				UIFrameManager.CloseURL(Parent.URL);	// 關掉自己
	            UIFrameManager.GoURL(SLPage.URL);
        	}
		}
	}
	
	
	// 傳入星晶種族回傳 selectpage種族篩選
	SelectListPage.Filter GetStarKeyFilter(int rare)
	{
		// A unit passes only if its id is at least 2000, its limit is not 6 and its rare matches.
		return (int unitID)=>{
			
			// 此星晶不是經過星晶升級的
			if(unitID<2000)	return false;
			
			UnitObject uo   = ClientData.instance.UserData.GetUnitObjByID(unitID);
			
			if(uo.limit==6)
				return false;
			
			UnitDataObject udo =	ClientData.GetUnitData(unitID);
			
			return udo.rare == rare;
        };
	}
	
	/// <summary>
	/// Reads the chosen quantity from the confirm dialog before starting the commit.
	/// </summary>
	public void AcceptUseItem(GameObject go)
	{
		MessagePage msg =	go.GetComponent<MessagePage>();
		if(msg==null)
		{
			Debug.LogWarning("Wrong type. MessagePage is missing");
			return;
		}
		
		useCount =	msg.useCount;
		StopCoroutine("CommitUseItem");
		StartCoroutine(CommitUseItem());
	}
	
	IEnumerator CommitUseItem()
	{
		// Stops a commit that has no valid pending id or count.
		if(useCount<1 || useItemID<0)
			yield break;
		
		BaseLobbyMode.instance.OpenConnectingPage();
		
		// Steps the lobby's use routine by hand and passes on each value it yields, so this
		// coroutine waits for it to finish.
		IEnumerator useRoutine	= BaseLobbyMode.instance.UseItem(useItemID, useCount, -1, -1);
		while(useRoutine.MoveNext())
			yield return useRoutine.Current;
		
		// Clears the pending use so that a later run with stale values exits early.
		useCount	= -1;
		useItemID	= -1;
		
		StuffsCard sc = ActivePrefab.GetComponent<StuffsCard>();
        ItemCard   ic = ActivePrefab.GetComponent<ItemCard>();
		
		int			count	= 0;
		
        if (sc != null && Parent!=null)
        {
			Parent.selectTabA();
			count = ClientData.instance.GetSkillNum(sc.skillID);
        }
		
        if (ic != null && Parent!=null)
        {
			Parent.openList("backpackitempage");
			count = ClientData.instance.GetItemNum(ic.itemID);
        }
		
		// If the selected entry has copies left, the panel is rebuilt; otherwise the right page's
		// display is closed.
		if(count>0)
			Refresh();
		else if(Parent!=null)
			Parent.RightPage.CloseDisplayObject();
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	
	bool	isExpBook(int id)
	{
		return id>=14 && id<=16;
	}
	
	public static bool IsStarKey(int id)
	{
		return GetStarKeyRare(id)!=-1;
	}
	
	// 該星晶的種族
	public static int GetStarKeyRare(int id)
	{
		if(id==19) 	return 3;
		if(id==20) 	return 4;
		if(id==21) 	return 5;
		
		return -1;
	}
}
