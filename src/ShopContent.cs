/*
 * Shows one shop item with an amount picker and buys it from the server. SetupShopContent records
 * the item, applies an activity price multiplier for karma or normal shops, shows the matching
 * card and price currency, and resets the amount to 1. AmountUp and AmountDown change the amount
 * within the unit cap, the item cap and what the player can pay. Holding a button is driven by
 * OnPressAmountUp or OnPressAmountDown, then Update, then OnRelease. CommitPurchse asks for
 * confirmation and starts BuyItem, which posts the purchase, replaces UserData from the response,
 * queues and preloads units, and ends with RefreshContent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ShopContent : MonoBehaviour
{

    SwitchContentPage Parent;
    /// <summary>
    /// Cap on owned plus bought for every item type.
    /// </summary>
    public static int ItemNumLimit = 999;
    /* control hold btn control speed */
    [HideInInspector]
    public int MaxLimit = 6;
    int purchaseCount;
    int itemCount;

    // for hold down button
    bool onHold = false;
    /// <summary>
    /// Seconds between repeats while held: 0.08 at first, 0.24 after ten repeats. modifiedRange is
    /// the step per repeat: ±1, then ±10 after ten repeats, and 0 once released.
    /// </summary>
    float modifiedRate;
    int modifiedTimes;
    int modifiedRange;
    float modifiedRate_One = 0.08f;
    float modifiedRate_Ten = 0.24f;
    /* end hold btn control speed */

    ClientData.ShopItem shopItem;
    int itemID;
    /// <summary>
    /// Price after the multiplier, never below 1 once SetupShopContent has run.
    /// </summary>
    int itemPrice = 99999;
    ShopItemType itemType;
    GameCurrency itemCurrency;

    /// <summary>
    /// -1 means the price is paid in itemCurrency; 0 means it is paid with the item priceID, and 1
    /// with the skill priceID.
    /// </summary>
    int priceType = -1;
    int priceID = -1;

    /* Set bonus flag */
    bool hasBonus;

    GameObject ActivePrefab = null;
    public GameObject UnitCardPrefab;
    public GameObject SkillCardPrefab;
    public GameObject ItemCardPrefab;

    public GameObject UnitStat;
    public GameObject StuffStat;
    public UILabel TotalPriceLabel;
    public UISprite SaleSprite;

    public UILabel PurchaseLabel;
    public UISprite CurrencySprite;
    public UISprite tradeItemSprite;
    public UISprite tradeSkillSprite;
    public UILabel CurrencyLabel;
    public UIButton CheckEquippableBtn;

    float startHoldRange = 0.5f;
    /// <summary>
    /// float.MaxValue means no press: the elapsed time is negative, so Update does nothing.
    /// </summary>
    float startPress = float.MaxValue;

    internal string shopType = "";

    string equippablePageURL = "/equippableunitspage/";

    void Awake()
    {
        if (Parent == null)
            Parent = GetComponentInParent<SwitchContentPage>();
    }

    void Start()
    {

    }

    void Update()
    {
        // Example: a press at t=0 turns on holding at t=0.5, and the first step fires in the same
        // frame. Steps then repeat every 0.08 s; from the 11th step on they come every 0.24 s and
        // move by 10.
        if (!onHold && Time.realtimeSinceStartup - startPress >= startHoldRange)
            onHold = true;

        if (onHold && (Time.realtimeSinceStartup - startPress) >= modifiedRate)
        {
            startPress = Time.realtimeSinceStartup;
            modifiedTimes++;
            if (modifiedTimes > 10)
                modifiedRate = modifiedRate_Ten;

            // A released button has range 0, so no step fires.
            if (modifiedRange > 0)
            {
                if (modifiedTimes > 10)
                    modifiedRange = 10;

                AmountUp();
            }
            else if (modifiedRange < 0)
            {
                if (modifiedTimes > 10)
                    modifiedRange = -10;

                AmountDown();
            }
        }
    }

    public void SetupShopContent(ClientData.ShopItem sitem)
    {
        if (ActivePrefab != null)
            ActivePrefab.SetActive(false);

        shopItem = sitem;
        itemID = sitem.id;
        itemType = sitem.type;
        itemCurrency = sitem.currency;
        itemPrice = sitem.price;

        /* now shop only support micro scale to adjust specific item price
         * below is karma shop price check
         */
        string dataType = "";
        if (shopType == "karma")
            dataType = "kpShopMul";
        else if (shopType == "normal")
            dataType = "shopMul";
        ClientData.ActivityDataObject data = ClientData.instance.GetActivityDataObject(x => { 
            return x.type == dataType;
            });

        if ( data != null )
        {
            // Example: price 200 with value 800 gives 200*800/1000 = 160; integer division
            // truncates, and the floor below keeps the price at least 1.
            itemPrice = itemPrice * data.value / 1000;
        }
        if (itemPrice < 1)
            itemPrice = 1;
        // Drives the struck-through original price in RefreshPurchase and the sale sprite.
        hasBonus = (data != null && itemPrice != sitem.price);

        /* SetupBuying Currency */
        priceType = sitem.priceType;
        priceID = sitem.priceID;
        tradeItemSprite.gameObject.SetActive(false);
        tradeSkillSprite.gameObject.SetActive(false);        
        //----------------------

        purchaseCount = 1;
        // Each branch sets itemCount from what the player owns: the unit's limit (-1 if not
        // owned), or the skill or item count.
        switch (itemType)
        {
            case ShopItemType.Unit:
                ActivePrefab = UnitCardPrefab;
                ActivePrefab.GetComponent<UnitsCard>().Setup(itemID, UnitCardType.fulldetail, true);

                UnitStat.SetActive(true);
                StuffStat.SetActive(false);
                UnitObject temp = ClientData.instance.UserData.units.Find(UO => UO.id == itemID);
                itemCount = (temp != null) ? temp.limit : -1;
                break;

            case ShopItemType.Skill:
                ActivePrefab = SkillCardPrefab;
                ActivePrefab.GetComponent<StuffsCard>().Setup(itemID, StuffCardType.ShortData, false);

                UnitStat.SetActive(false);
                StuffStat.SetActive(true);
                itemCount = ClientData.instance.GetSkillNum(itemID);
                break;

            case ShopItemType.Item:
                ActivePrefab = ItemCardPrefab;
                ActivePrefab.GetComponent<ItemCard>().Setup(itemID, StuffCardType.ShortData);

                UnitStat.SetActive(false);
                StuffStat.SetActive(true);
                itemCount = ClientData.instance.GetItemNum(itemID);
                break;
        }

        CheckEquippableBtn.gameObject.SetActive(itemType == ShopItemType.Skill);

        // Relies on the switch above having chosen a prefab for itemType.
        ActivePrefab.SetActive(true);

        if (priceType != -1)
        {
            // A trade price shows the item or skill icon and its caption in place of the currency
            // sprite.
            if (priceType == 0)
            {
                tradeItemSprite.gameObject.SetActive(true);
                tradeSkillSprite.gameObject.SetActive(false);
                CurrencySprite.gameObject.SetActive(false);
                tradeItemSprite.spriteName = ItemCard.GetItemIconName(priceID);
                CurrencyLabel.text = Caption.Get("Item_" + priceID.ToString());
            }
            else if (priceType == 1)
            {
                tradeItemSprite.gameObject.SetActive(false);
                tradeSkillSprite.gameObject.SetActive(true);
                CurrencySprite.gameObject.SetActive(false);
                tradeSkillSprite.spriteName = StuffsCard.GetSkillIconName(priceID);
                CurrencyLabel.text = Caption.Get("Skill_" + priceID.ToString());
            }
        }
        else
        {
            tradeItemSprite.gameObject.SetActive(false);
            tradeSkillSprite.gameObject.SetActive(false);
            CurrencySprite.gameObject.SetActive(true);
            // For example, Gold gives the sprite "icon_gold".
            CurrencySprite.spriteName = "icon_" + itemCurrency.ToString().ToLower();
            CurrencyLabel.text = itemCurrency.ToString();
        }

        SaleSprite.gameObject.SetActive((data != null && itemPrice != sitem.price));
        RefreshPurchase();
    }

    public void RefreshPurchase()
    {
        if (hasBonus)
        {
            // Example: base 200, discounted 160, amount 3 gives "[s]600[/s]" over "480"; [s] is
            // NGUI strikethrough markup.
            TotalPriceLabel.text = string.Format("[s]{0}[/s]\n{1}", shopItem.price * purchaseCount, itemPrice * purchaseCount);
        }
        else
        {
            TotalPriceLabel.text = (itemPrice * purchaseCount).ToString();
        }
        PurchaseLabel.text = purchaseCount.ToString();
    }

    public void AmountUp()
    {
        // hasNum is what the player holds of whatever pays for this item: currency, trade item or
        // trade skill.
        int hasNum = 0;
        if(priceType == -1)
        {
            switch (itemCurrency)
            {
                case GameCurrency.Gold:
                    hasNum = ClientData.instance.UserData.gold;
                    break;
                case GameCurrency.Gem:
                    hasNum = ClientData.instance.UserData.gem;
                    break;
                case GameCurrency.Karma:
                    hasNum = ClientData.instance.UserData.karma;
                    break;
                default:
                    break;
            }
        }
        else if(priceType == 0)
        {
            hasNum = ClientData.instance.UserData.GetItemCount(priceID);
        }
        else if( priceType == 1)
        {
            hasNum = ClientData.instance.UserData.GetSkillCount(priceID);
        }

        // A click steps by one; a held button steps by modifiedRange.
        purchaseCount = modifiedRange == 0 ? purchaseCount + 1 : purchaseCount + modifiedRange;

        bool reachLimit = false;
        // The clamps apply in order: unit cap, overall cap, affordability, then a floor of 1.
        // Example: price 160, 500 gold, amount 4 gives 640 > 500, so the amount becomes 500/160 =
        // 3.
        if (itemType == ShopItemType.Unit && purchaseCount + itemCount > MaxLimit)
        {
            purchaseCount = MaxLimit - itemCount;
            reachLimit = true;
        }
        if ( purchaseCount + itemCount > ItemNumLimit )
        {
            purchaseCount = ItemNumLimit - itemCount;
            reachLimit = true;
        }
        if (purchaseCount * itemPrice > hasNum)
        {
            purchaseCount = hasNum / itemPrice;
            reachLimit = true;
        }
        // The floor keeps the amount at 1 even when the player can't afford a single one.
        if (purchaseCount < 1)
        {
            purchaseCount = 1;
            reachLimit = true;
        }

        RefreshPurchase();

        // Hitting any limit ends the hold and plays the cancel sound.
        if (reachLimit)
        {
            OnRelease();
            ButtonSFX.ins.Cancel();
        }
        else
        {
            ButtonSFX.ins.Ok();
        }
    }

    public void AmountDown()
    {
        // The absolute value makes a held step of -10 subtract 10, the same as a click steps by
        // one.
        purchaseCount = modifiedRange == 0 ? purchaseCount - 1 : purchaseCount - Mathf.Abs(modifiedRange);

        bool reachNoggin = false;
        if (purchaseCount < 1)
        {
            purchaseCount = 1;
            reachNoggin = true;
        }

        RefreshPurchase();

        if (reachNoggin)
        {
            OnRelease();
            ButtonSFX.ins.Cancel();
        }
        else
        {
            ButtonSFX.ins.Ok();
        }
    }

    /// <summary>
    /// The confirmation shows the total price and what pays for it; the purchase starts only from
    /// the message's OK callback.
    /// </summary>
    public void CommitPurchse()
    {
        ButtonSFX.ins.Ok();

        string toPurchaseItem = "";
        if (priceType != -1)
        {
            toPurchaseItem = priceType == 0
                    ? Caption.Get("Item_" + priceID.ToString())
                    : Caption.Get("Skill_" + priceID.ToString());
        }
        else
            toPurchaseItem = Caption.Get(shopItem.currency.ToString());


        BaseLobbyMode.instance.OpenMsg(Caption.Get("KarmaPurchaseItem"),
            string.Format(Caption.Get("KarmaBuyCaption"), itemPrice * purchaseCount, toPurchaseItem),

            (GameObject go) =>
            { CoroutineHub.GetInstance().StartCoroutine(BuyItem()); }
        , null);
    }

    IEnumerator BuyItem()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.LocalDataCache.seqID);
        param.Add("itemType", (int)itemType);
        param.Add("itemID", itemID);
        param.Add("itemCount", purchaseCount);
        // Karma and trade shops add a flag; a normal shop sends neither.
        if (shopType == "karma")
        {
            param.Add("buyKPItem", true);
        }
        else if (shopType == "trade")
        {
            param.Add("buyTradeItem", true);
        }

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator call = ServerUtil.RESTCall("BuyStuff", param, SRO);
        // Stepping the call by hand makes this coroutine wait for the server's response.
        while (call.MoveNext())
            yield return call.Current;

        if (SRO.IsFailed)
        {
            // A disconnect shows a message whose callback reloads scene 0; other failures show the
            // error with its code.
            if (SRO.IsDisconnect)
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
                    Caption.Get("Net_Error"),
                    (GameObject go) => { Application.LoadLevel(0); });
            }
            else
            {
                BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
                    Caption.Get("error_WithCode", SRO.Result), null);
            }
        }
        else if(SRO.Result.StartsWith("error_"))
        {
            string errorStr = SRO.Result;
            // Buying too much of a unit shows one message if the player doesn't own the unit and
            // another if they do.
            if(errorStr == "error_BuyingTooMuch")
            {
                if (itemType == ShopItemType.Unit)
                {
                    if (ClientData.instance.UserData.GetUnitObjByID(itemID) == null)
                        errorStr = Caption.Get("error_unitBuyTooMuch");
                    else
                        errorStr = Caption.Get("error_LotteryMalfunctioned");
                }
                else
                {
                    errorStr = Caption.Get(errorStr);
                }
            }
            else
            {
                errorStr = Caption.Get(errorStr);
            }
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
                        errorStr, null);
        }
        else
        {
            // The old unit library is saved before UserData is replaced by the response.
            BaseLobbyMode.instance.oldUnitLibrary = ClientData.instance.UserData.unitsLibrary;

            ClientData.instance.UserData = LitJson.JsonMapper.ToObject<UserDataObject>(SRO.Result);

            string successResponse = "";
            string succesTitle = "";
            successResponse = string.Format(Caption.Get("KarmaBuySuccess"),
                Caption.Get(((itemType == ShopItemType.Unit) ? "unit" : itemType.ToString()) + "_" + itemID));
            succesTitle = Caption.Get("KarmaPurchaseItem");

            if (itemType == ShopItemType.Unit)
            {
                UnitShopQueue();

                CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadRecevieAllGifts(BaseLobbyMode.instance.limitCount, BaseLobbyMode.instance.unitQueue));
                // Polls every 0.1 s until AssetManager is done loading; the progress window opens
                // only while progress is strictly between 0 and 1.
                while(true)
                {
                    yield return new WaitForSeconds(0.1f);
                    float dlProgress = AssetManager.GetInstance().GetDLProgress();
                    if (dlProgress > 0 && dlProgress < 1 && !BaseLobbyMode.instance.isWindowOpen())
                        BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);

                    BaseLobbyMode.instance.SetWindowProgress(dlProgress);
                    BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());

                    if(AssetManager.GetInstance().DoneLoading())
                        break;
                }

                if (BaseLobbyMode.instance.isWindowOpen())
                {
                    BaseLobbyMode.instance.SetWindowProgress(1.0f);
                    BaseLobbyMode.instance.CloseWindowPage();
                }

                yield return new WaitForSeconds(0.5f);
                BaseLobbyMode.instance.CheckUnitQueue();
            }
            BaseLobbyMode.instance.OpenMsg(succesTitle, successResponse, null);
        }

        // Every outcome, success or error, resets the amount to 1.
        purchaseCount = 1;
        RefreshPurchase();

        // Waits for the gacha UI to close before the content is rebuilt.
        while (BaseLobbyMode.instance.GachaUI.activeSelf)
        {
            yield return null;
        }


        RefreshContent();
        yield return null;

        // One frame after RefreshContent, the parent's active target is refreshed if it holds a
        // UnitsCard.
        UnitsCard uc = Parent.ShopActiveTarget.GetComponent<UnitsCard>();
        if (uc != null)
        {
            uc.Refresh();
        }

        // The connecting page opened at the start closes only here, after every path.
        BaseLobbyMode.instance.CloseConnectingPage();
    }

    /// <summary>
    /// Example: buying unit 12 three times gives the queue [12,12,12] and limitCount {12: 3}.
    /// </summary>
    public void UnitShopQueue()
    {
        // A negative item ID leaves the previous queue and counts in place.
        if (itemID < 0)
            return;

        BaseLobbyMode.instance.limitCount = new Dictionary<int, int>();
        BaseLobbyMode.instance.unitQueue = new Queue<int>();
        for (int i = 0; i < purchaseCount; i++)
        {
            BaseLobbyMode.instance.unitQueue.Enqueue(itemID);
        }

        foreach (int unit in BaseLobbyMode.instance.unitQueue)
        {
            if (!BaseLobbyMode.instance.limitCount.ContainsKey(unit))
                BaseLobbyMode.instance.limitCount.Add(unit, 1);
            else
                BaseLobbyMode.instance.limitCount[unit]++;
        }
    }

    public void OnPressAmountUp()
    {
        // Arms the hold timer with a step of +1; the down handler does the same with -1.
        startPress = Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = 1;
        modifiedRate = modifiedRate_One;
    }

    public void OnPressAmountDown()
    {
        startPress = Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = -1;
        modifiedRate = modifiedRate_One;
    }

    public void OnRelease()
    {
        // Resetting the range to 0 makes later AmountUp or AmountDown calls step by one.
        startPress = float.MaxValue;
        onHold = false;
        modifiedTimes = 0;
        modifiedRange = 0;
    }

    public void SwitchStatusDisplay()
    {
        if (ActivePrefab == null)
            return;

        ButtonSFX.ins.Switch();
        UnitsCard uCard = ActivePrefab.GetComponent<UnitsCard>();
            
        if (uCard != null)
        {
            uCard.SwitchStatus(uCard.StatusAbility.activeInHierarchy);
        }
    }

    /// <summary>
    /// A positive count rebuilds the view with the same shop item, which resets the amount. Zero or
    /// less, including -1 for an unowned unit, closes the display through Parent.
    /// </summary>
    public void RefreshContent()
    {
        int myData = 0;
        switch (itemType)
        {
            case ShopItemType.Item:
                myData = ClientData.instance.GetItemNum(itemID);
                break;
            case ShopItemType.Skill:
                myData = ClientData.instance.GetSkillNum(itemID);
                break;
            case ShopItemType.Unit:
                UnitObject temp = ClientData.instance.UserData.units.Find(x => x.id == itemID);
                myData = (temp != null) ? temp.limit : -1;
                break;
        }

        if (myData > 0)
            SetupShopContent(shopItem);
        else
        {
            if( Parent != null)
                Parent.CloseDisplayObject();
        }
    }

    public void CheckEquippableUnits()
    {
        // The sound plays even when the type check below returns.
        ButtonSFX.ins.Open();
        if (itemType != ShopItemType.Skill)
            return;

        UIFramePage tempPage = UIFrameManager.GetPageFromURL(equippablePageURL);
        SelectListPage pccPage = tempPage != null ? tempPage.GetComponent<SelectListPage>() : null;
        if (pccPage == null)
            return;

        // The equippable page then lists only units that FilteUnits accepts for this skill.
        pccPage.FilteUnits = new SelectListPage.Filter(FilteUnits);
        UIFrameManager.GoURL(tempPage.URL);
    }

    public bool FilteUnits(int unitid)
    {
        // Units with no unit data are filtered out.
        UnitDataObject data = ClientData.GetUnitData(unitid);
        if (data == null)
            return false;

        return data.CanEquipSkill(itemID);
    }

    public void CloseEquippablePage()
    {
        ButtonSFX.ins.Close();
        UIFrameManager.CloseURL(equippablePageURL);
    }
}
