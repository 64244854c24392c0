/*
 * Runs a shop page that serves several URLs: items, skills, karma goods, trade goods and gems.
 * OnOpen opens the detail page, picks the karma tab from a filter string, chooses a portrait and
 * tutorial by URL and starts LaunchTutorial, which triggers the tutorial, loads gem data on first
 * use and then runs openList. openList rebuilds the card grid behind a connecting page, from the
 * client data list matching the URL or from billing records on the gem page. Selecting a card
 * highlights it and loads its shop content into the right page according to GetShopType.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PurchaseThingsPage : UIFramePage
{
    public TabPage RootTabPage;
    public SwitchContentPage RightPage;
    public GameObject ActiveSelectCard;
    
    public UIScrollView TheScroll;
    public UIGrid TheGrid;
    public UILabel UnitCapLabel;
    public int maxUnit;
    public GameObject CardPrefab;
    public GameObject ItemPrefab;
    public GameObject SkillPrefab;
    public GameObject GemCardPrefab;
    private Unit.Element skillElem;
    private List<GameObject> shopList = null;

    /// <summary>
    /// Billing records keyed by product id, filled by openList on the gem page.
    /// </summary>
    internal Dictionary<string, GameBillerRecord> data = null;

    /// <summary>
    /// Item type shown on the karma page; other pages ignore it.
    /// </summary>
    private ShopItemType karmaCurrentTab = ShopItemType.Unit;
    private bool isBuyGemPanelReady = false;
    /// <summary>
    /// Optional third open parameter: a type name, a '#', then text handled by
    /// BackpackPage.FilterID.
    /// </summary>
    private string filterStr = string.Empty;
    
    
    void Start () {
    }
    
    void Update () {
        // Recomputes the unit cap label every frame, passing back the previous value.
        maxUnit = BaseLobbyMode.UpdateUnitCap(UnitCapLabel, maxUnit);
    }

    void Awake() {
    }
    
    public override void OnOpen(string[] param)
    {
        if(RightPage != null)
            UIFrameManager.GoURL(RightPage.URL + "shop/");

        string tutKey = string.Empty;
        string tutFile = string.Empty;

        // param[1] is read here, so OnOpen expects at least two parameters.
        Debug.Log("shop " + param[1]);

        filterStr = param.Length > 2 ? param[2] : string.Empty;
        // Split always returns at least one element, so content[0] exists even for an empty
        // filter. Example: "Skill#..." lowers to skill, sets the Skill tab and selects tab B.
        string[] content = filterStr.Split('#');
        if(content != null && !string.IsNullOrEmpty(content[0])) {
            SecondTabSwitcher tab = gameObject.GetComponent<SecondTabSwitcher>();
            switch(content[0].ToLower()) {
            case "unit":
                karmaCurrentTab = ShopItemType.Unit;
                if(tab!=null) tab.selectTabA();
                break;
            case "skill":
                karmaCurrentTab = ShopItemType.Skill;
                if(tab!=null) tab.selectTabB();
                break;
            case "item":
                karmaCurrentTab = ShopItemType.Item;
                if(tab!=null) tab.selectTabC();
                break;
            default:
                break;
            }
        }

        // The gem page sets no portrait; an unmatched URL leaves both tutorial strings empty, so
        // no tutorial fires.
        if(URL.Equals("/karmapurchasepage/")){
            RightPage.SetupPortraits(3024);
            tutKey = "OpenKarma";
            tutFile = "Tut/KP";
        } else if(URL.Equals("/purchaseitempage/")){
            RightPage.SetupPortraits(2019); //thabrul
            tutKey = "OpenShop_Item";
            tutFile = "Tut/Shop_Item";
        } else if(URL.Equals("/purchaseskillpage/")){
            RightPage.SetupPortraits(2019); //thabrul
            tutKey = "OpenShop_Skill";
            tutFile = "Tut/Shop_Skill";
        } else if(URL.Equals("/purchasegempage/")) {
            tutKey = "OpenBuyGems";
            tutFile = "Tut/Gem";
        } else if(URL.Equals("/purchasetradeitempage/")) {
            RightPage.SetupPortraits(3000); //assassin
            tutKey = "OpenShop_Prize";
            tutFile = "Tut/Prize";
        }
        StopCoroutine("LaunchTutorial");
        StartCoroutine(LaunchTutorial(tutKey, tutFile));
        base.OnOpen(param);
    }
    
    public override void OnClose(){
        RootTabPage.showTab = true;
        if(RightPage != null)
            UIFrameManager.CloseURL(RightPage.URL);
        // Deselects the current card before the reference is dropped so its highlight is cleared.
        SetCard(false);
        ActiveSelectCard = null;
        base.OnClose();
    }

    IEnumerator LaunchTutorial(string theKey, string theFile) {
        if(!string.IsNullOrEmpty(theKey)) {
            BaseLobbyMode.instance.TriggerTutorialEvent(theKey, theFile, BaseLobbyMode.instance.UICamera.transform);
        }
        // Gem data is refreshed at most once per component, on a run whose key is OpenBuyGems
        // while the flag is still unset.
        if(!isBuyGemPanelReady) {
            if(theKey.Equals("OpenBuyGems")) {
                IEnumerator routine = GameBiller.Refresh();
                // Stepping the nested routine by hand and yielding each value up makes this
                // coroutine wait for it before going on.
                while(routine.MoveNext())
                    yield return routine.Current;
            }
            isBuyGemPanelReady = true;
        }

        IEnumerator etorOpenList = openList();
        while(etorOpenList.MoveNext()) {
            yield return etorOpenList.Current;
        }
        yield return null;
    }
    
    public void SelectCard(GameObject target){
        if(RightPage == null)  return;

        ButtonSFX.ins.Ok();

        // SetCard(true) highlights the new card and also loads its shop content.
        SetCard(false);
        ActiveSelectCard = target;
        SetCard(true);
        RightPage.SetDisplayObject(target);
    }
    
    public void SetSkillElem(GameObject tab){
        // Tab objects are named Elem_ plus the element's numeric value. Example: Elem_3 parses to
        // 3 and casts to that Unit.Element; a non-numeric suffix makes int.Parse throw.
        string str  = tab.name.Substring("Elem_".Length);
        int  enumI  = int.Parse(str);
        skillElem   = (Unit.Element) enumI;
        OpenList();
    }
    
    public void selectTabUnit(){
        karmaCurrentTab = ShopItemType.Unit;
        RightPage.CloseDisplayObject();
        OpenList();
    }
    
    public void selectTabSKill(){
        karmaCurrentTab = ShopItemType.Skill;
        RightPage.CloseDisplayObject();
        OpenList();
    }
    
    public void selectTabItem(){
        karmaCurrentTab = ShopItemType.Item;
        RightPage.CloseDisplayObject();
        OpenList();
    }

    /// <summary>
    /// Item and skill pages share the normal catalogue; the gem page and unknown URLs return empty,
    /// for which SetupShopContent does nothing.
    /// </summary>
    public string GetShopType() {
        if(URL.Equals("/purchaseitempage/")){
            return "normal";
        }
        if(URL.Equals("/purchaseskillpage/")){
            return "normal";
        }
        if(URL.Equals("/karmapurchasepage/")){
            return "karma";
        }
        if(URL.Equals("/purchasetradeitempage/")) {
            return "trade";
        }
        return string.Empty;
    }

    public void SetCard(bool open){
        if(ActiveSelectCard == null) return;
        // The first component found decides the kind: a StuffsCard counts as a skill, then
        // UnitsCard, then ItemCard.
        StuffsCard card = ActiveSelectCard.GetComponent<StuffsCard>();
        UnitsCard unitCard = ActiveSelectCard.GetComponent<UnitsCard>();
        ItemCard itemCard = ActiveSelectCard.GetComponent<ItemCard>();
        if(card!=null){
            card.SelectCard(open);
            if(open){
                SetupShopContent(GetShopType(), ShopItemType.Skill, card.skillID);
            }
        } else if(unitCard!=null) {
            unitCard.SelectCard(open);
            if(open){
                SetupShopContent(GetShopType(), ShopItemType.Unit, unitCard.unitID);
            }
        } else if(itemCard!=null) {
            itemCard.SelectCard(open);
            if(open){
                SetupShopContent(GetShopType(), ShopItemType.Item, itemCard.itemID);
            }
        }
    
    }
    
    public void SetupShopContent(string shopType, ShopItemType type, int id){
        if(shopType == "karma") {
            RightPage.SetupShopContent( ClientData.instance.GetKPShopContent(type, id), shopType);
        } else if(shopType == "normal") {
            RightPage.SetupShopContent( ClientData.instance.GetShopContent(type, id), shopType);
        } else if(shopType == "trade") {
            RightPage.SetupShopContent( ClientData.instance.GetShopTradeContent(type, id), shopType);
        }
    }
    
    public void OpenList(){
        StopCoroutine("openList");
        StartCoroutine(openList());
    }
    
    public IEnumerator openList(){
        Debug.Log("openlist start");

        // The connecting page stays up until the last frame of this routine.
        BaseLobbyMode.instance.OpenConnectingPage();

        if(TheScroll !=null)
            TheScroll.ResetPosition();
        
        clearList();

        // Karma and trade lists yield a frame after a card whose raw index is a multiple of 4,
        // such as 0, 4 and 8; filtered-out indexes skip the pause.
        int takeABreakPeriod = 4;

        if(URL.Equals("/purchaseitempage/")){
            ClientData.ShopItem[] targetList = ClientData.instance.shopContent; 
            for (int i = 0; i < targetList.Length; i++){
                ClientData.ShopItem sitem = targetList[i];
                if(sitem.type != ShopItemType.Item) continue;
                if(BackpackPage.FilterID(filterStr, sitem.id) ) continue;
                GenCard(sitem);
            }
        } else if(URL.Equals("/purchaseskillpage/")) {
            ClientData.ShopItem[] targetList = ClientData.instance.shopContent; 
            for (int i = 0; i < targetList.Length; i++){
                ClientData.ShopItem sitem = targetList[i];
                if(sitem.type != ShopItemType.Skill) continue;
                if( BackpackPage.FilterID(filterStr, sitem.id) ) continue;

                Skill sk = Skill.GetSkill(sitem.id);
                // Skills of another element than skillElem are hidden; ids with no Skill entry are
                // still shown.
                if( sk!=null && sk.Element != (int)skillElem) continue;
                
                GenCard(sitem);
            }

        } else if(URL.Equals("/karmapurchasepage/")) {
            ClientData.ShopItem[] targetList = ClientData.instance.kpShopContent;
            for (int i = 0; i < targetList.Length; i++){
                ClientData.ShopItem sitem = targetList[i];
                // The filter applies only when it names this item's type; then the karma tab's
                // type must also match.
                if(FilterIDType(filterStr, sitem))
                    continue;
                if(sitem.type != karmaCurrentTab) continue;

                GenCard(sitem);

                if(i % takeABreakPeriod == 0) {
                    yield return null; //take a pause every X number of units created
                }
            }
        } else if(URL.Equals("/purchasetradeitempage/")) {
            ClientData.ShopItem[] targetList = ClientData.instance.shopTradeContent;
            for (int i = 0; i < targetList.Length; i++){
                ClientData.ShopItem sitem = targetList[i];

                if(FilterIDType(filterStr, sitem))
                    continue;

                GenCard(sitem);

                if(i % takeABreakPeriod == 0) {
                    yield return null; //take a pause every X number of units created
                }
            }
        } else {
            data = GameBiller.GetData();
            if(data == null) {
                Debug.Log( "No data");
            }
            else {
                IEnumerator routine = GameBiller.GetBuyCount();
                while(routine.MoveNext()) {
                    yield return routine.Current;
                }
                
                int i = 0;
                // Lowest money value across all records, taken before filtering and passed to
                // every gem card.
                float unitPrice = float.MaxValue;
                foreach(KeyValuePair<string, GameBillerRecord> bgcs in data) {
                    if(bgcs.Value.money <= unitPrice) {
                        unitPrice = bgcs.Value.money;
                    }
                }

                foreach(KeyValuePair<string, GameBillerRecord> bgcs in data) {
                    // Only products whose key contains gem get a card.
                    if(FilterIDByStr(filterStr, bgcs.Key))
                         continue;
                    GameObject go = Instantiate(GemCardPrefab) as GameObject;
                    TheGrid.AddChild(go.transform);
                    MiscUtilities.ResetLocalTransformation(go.transform);
                    PurchaseGemCard gemCard = go.GetComponent<PurchaseGemCard>();
                    gemCard.Setup(bgcs.Value, bgcs.Key, unitPrice);
                    
                    go.SetActive(true);
                    shopList.Add(go);
                }
            }
        }
        
        // Deactivating and reactivating each card reruns its OnDisable and OnEnable before the
        // grid repositions.
        foreach(GameObject go in shopList){
            go.SetActive(false);
            go.SetActive(true);
        }

        TheGrid.repositionNow = true;

        if(TheScroll !=null)
            TheScroll.ResetPosition();
        
        // Waits one frame after repositioning before closing the connecting page.
        yield return null;

        Debug.Log("openlist stop");
        BaseLobbyMode.instance.CloseConnectingPage();
    }
    
    public void clearList(){
        if(shopList == null)
            shopList    = new List<GameObject>();
        foreach(GameObject go in shopList){
            // Destroy takes effect at frame end, so each card is hidden first to leave the grid at
            // once.
            go.SetActive(false);
            Destroy(go);
        }
        shopList.Clear();
    }
    
    public void GenCard(ClientData.ShopItem sitem){
        GameObject card;
        // Skill, item and unit types map to their prefabs; any other type gets no card.
        if(sitem.type == ShopItemType.Skill){
            card  = Instantiate(SkillPrefab) as GameObject;
        } else if(sitem.type == ShopItemType.Item) {
            card  = Instantiate(ItemPrefab) as GameObject;
        } else if(sitem.type == ShopItemType.Unit) {
            card  = Instantiate(CardPrefab) as GameObject;
        } else{
            return;
        }
        card.SetActive(true);
        StuffsCard stuffCard    = card.GetComponent<StuffsCard>();
        ItemCard itemCard       = card.GetComponent<ItemCard>();
        UnitsCard unitCard      = card.GetComponent<UnitsCard>();
        // Components are checked in a fixed order, and a card with none of them is destroyed
        // instead of added.
        if(stuffCard!=null){
            stuffCard.Setup(sitem.id, StuffCardType.OnlyIcon, true);                
        }else if(itemCard!=null){
            itemCard.Setup(sitem.id, StuffCardType.OnlyIcon);
        }else if(unitCard!=null) {
            unitCard.parent = this;
            unitCard.Setup(sitem.id,UnitCardType.onlyhead, true,false, String.Empty, null);                
        } else {
            Debug.LogWarning("Component invalid.");
            Destroy(card);
            return;
        }

        TheGrid.AddChild(card.transform);
        MiscUtilities.ResetLocalTransformation(card.transform);
        if(shopList == null)
            shopList    = new List<GameObject>();
        shopList.Add(card);
    }

    public void PurchaseGem(string pID) {
        // An empty product id or missing client info aborts before the connecting page opens.
        if(string.IsNullOrEmpty(pID)) return;
        if(ClientData.instance.clientInfo == null) {
            Debug.LogWarning(" ClientData.instance.clientInfo is null!!!");
            return;
        }

        StopCoroutine("PurchasingGem");
        StartCoroutine(PurchasingGem(pID));
    }

    IEnumerator PurchasingGem(string pID) {
        BaseLobbyMode.instance.OpenConnectingPage();
        IEnumerator routine = GameBiller.PurchaseForUIPage(pID);
        while(routine.MoveNext()) {
            yield return routine.Current;
        }

        // The list is rebuilt after the purchase; openList opens and closes its own connecting
        // page inside this one.
        routine = openList();
        while(routine.MoveNext()) {
            yield return routine.Current;
        }

        BaseLobbyMode.instance.CloseConnectingPage();
    }

    public static bool FilterIDByStr(string content, string iID) {
        if(!iID.Contains("gem"))   return true;

        return false;
    }

    public static bool FilterIDType(string content, ClientData.ShopItem sitem) {
        // Slashes are removed and the first '#' segment is compared with the item's lower-case
        // type name. Example: "unit#..." sends Unit items to BackpackPage.FilterID with the whole
        // filter, while items of other types, and every item when the filter is empty, are kept.
        string[] iarray = content.Replace("/", string.Empty).Split(new char[]{'#'});
        bool willFilterOut      = true;
        if(iarray != null && iarray.Length > 0 ) {
            string stype        = sitem.type.ToString().ToLower();
            if(stype.Equals(iarray[0])) {
                willFilterOut   = BackpackPage.FilterID(content, sitem.id);
            } else
                willFilterOut   = false;
        } else
            willFilterOut       = false;
        return willFilterOut;
    }
    
}
