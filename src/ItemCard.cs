/*
 * Draws an item or currency icon card. Setup resets the card and, when Item.getItemById returns an
 * item, fills icon, name, rarity stars, border, owned count and info text. An unknown id leaves
 * the card blank. SetupCurrency instead shows the player's gold, gem or karma balance. The static
 * name helpers are also called from other cards, such as GachaCard and GiftsCard.
 */
using UnityEngine;
using System;

public class ItemCard : MonoBehaviour {
    public UISprite BorderSprite = null;
    public UISprite IconSprite= null;
    public UISprite CurrencySprite = null;
    public UILabel NameLabel = null;
    public UIStarCount Rare = null;
    public UILabel NumLabel = null;
    public UILabel InfoLabel = null;
    public UISprite BGSprite = null;

    public SelectBorder selector = null;

    //卡片属性
    public int itemID = 0;
    public StuffCardType sType;
    public string FixedBGSprite = "board_00_2";
    public string EquipBGSprite = "board_00_1";
    public string SelectBGSprite = "board_00";
    public bool isSelect = false;

    void Start () {
    }
	
    void Update () {
    }

    //选中状态
    public void SelectCard(bool selected) {
        if (selector == null) return;
        isSelect = selected;
        selector.SetSelect(isSelect);
    }

    //初始化
    public void Setup(int id, StuffCardType type) {
        itemID = id;
        sType = type;

        // Both reset steps run first, so an id with no matching item leaves a blank, rarity-0 card
        // rather than stale data.
        ResetStatus();
        ResetData();

        Item item = Item.getItemById(itemID);
        if (item != null) {
            SetupStatus(item);
            SetupData();
        }



    }

    //玩家身上货币
    public void SetupCurrency(string type) {
        // Only status fields are reset on this path; InfoLabel keeps whatever text it had.
        ResetStatus();
        int num = 0;
        // Matching lower-cases the type, so "Gold" and "gold" both work. An unknown type logs a
        // warning and shows 0, but still gets a sprite name built from the type.
        if (type.ToLower().Equals("gold")) {
            num = ClientData.instance.UserData.gold;
        } else if (type.ToLower().Equals("gem")) {
            num = ClientData.instance.UserData.gem;
        } else if (type.ToLower().Equals("karma")) {
            num = ClientData.instance.UserData.karma;
        } else {
            Debug.LogWarning("Wrong Currency Type : " + type);
        }

        if (CurrencySprite != null) {
            CurrencySprite.spriteName = GetCurrencyForItemName(type);
        }
        if (NumLabel != null) {

            NumLabel.text = num.ToString();
        }
    }

    public void ResetStatus() {
        if (IconSprite != null) {
            IconSprite.spriteName = string.Empty;
        }
        if (NameLabel != null) {
            NameLabel.text = string.Empty;
        }
        if (Rare != null) {
            Rare.star = 0;
            Rare.Modify();
        }
        // BorderSprite is used without a null check, so every card must assign it. Rarity 0 gives
        // the border shown for reset cards.
        BorderSprite.spriteName = UnitsCard.GetCircleBorderName(0);
        if (CurrencySprite != null) {
            CurrencySprite.spriteName = string.Empty;
        }

    }

    public void SetupStatus(Item item) {
        if (IconSprite != null) {
            IconSprite.spriteName = GetItemIconName(itemID);
        }
        if (NameLabel != null) {
            NameLabel.text = Caption.Get("Item_"+itemID.ToString());
        }
        if (Rare != null) {
            Rare.star = item.rare;
            Rare.Modify();
        }
        // The same rarity drives both the star count and the circular border, so the two always
        // agree.
        BorderSprite.spriteName = UnitsCard.GetCircleBorderName(item.rare);

        if (CurrencySprite != null) {
            CurrencySprite.spriteName = string.Empty;
        }
    }

    public void ResetData() {
        if (NumLabel != null) {
            NumLabel.text = string.Empty;
        }
        if (InfoLabel != null) {
            InfoLabel.text = string.Empty;
        }
    }

    public void SetupData() {
        if (NumLabel != null) {
            // Shows the owned count from ClientData, for example "x3", not any amount passed by
            // the caller.
            NumLabel.text = "x" + ClientData.instance.GetItemNum(itemID).ToString();
        }
        if (InfoLabel != null) {
            InfoLabel.text = Caption.Get("Item_Info_" + itemID.ToString());
        }
    }

    static public string GetItemIconName(int id) {
        // Ids under 100 are padded to two digits: 7 gives "item_icon_07", 10 gives "item_icon_10",
        // and 150 gives "item_icon_150".
        string num = id<100? string.Format("{0:00}",id): id.ToString();
        return "item_icon_" + num;
    }

    static public string GetCurrencyForItemName(string type) {
        if (!string.IsNullOrEmpty(type)) {
            // For example, "Gem" gives "icon_gem1". A null or empty type gives an empty sprite
            // name.
            return "icon_"+ type.ToLower()+"1";
        }
        return string.Empty;
    }
}
