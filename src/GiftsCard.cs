/*
 * Shows one gift entry on a card. Setup stores the gift's id and data, then clears every widget
 * through ResetData. SetupData then picks a preview by gift.type ("item", "skill", "gold", "gem"
 * or "unit") and fills the count, message and sender. Every widget except NameLabel is
 * null-checked, so cards built with fewer widgets still work. SelectCard only toggles the optional
 * selection border.
 */
using UnityEngine;
using System;

public class GiftsCard : MonoBehaviour {
    public GameObject UnitPrefab = null;
    public GameObject SkillPrefab = null;
    public GameObject ItemPrefab = null;
    public UILabel NameLabel = null;
    public UILabel CountLabel = null;
    public UILabel CoolDownLabel = null;
    public UILabel InfoLabel = null;
    public UILabel SenderLabel = null;
    public GameObject DismissBtn = null;
    public SelectBorder selector = null;

    public bool isSelect = false;

    public string giftID;
    internal GiftsListsObject objData;

    void Start () {
    }
	
    void Update () {
    }

    public void SelectCard(bool selected) {
        // With no selector assigned, the call does nothing and isSelect keeps its old value.
        if (selector == null) return;
        isSelect = selected;
        selector.SetSelect(isSelect);
    }

    public void Setup(GiftsListsObject gObj) {
        giftID = gObj.giftID;
        objData = gObj;
        // Clearing first matters for reused cards: a card that showed a unit earlier would
        // otherwise keep that head and its dismiss button when given an item.
        ResetData();
        SetupData(gObj);
    }

    public void ResetData () {
        if (UnitPrefab != null) {
            UnitPrefab.SetActive(false);
        }
        if (SkillPrefab != null) {
            SkillPrefab.SetActive(false);
        }
        if (ItemPrefab != null) {
            ItemPrefab.SetActive(false);
        }
        NameLabel.text = string.Empty;
        if (CountLabel != null) {
            CountLabel.text = string.Empty;
        }
        if (CoolDownLabel != null) {
            CoolDownLabel.text = string.Empty;
        }
        if (InfoLabel != null) {
            InfoLabel.text = string.Empty;

        }
        if (SenderLabel != null) {
            SenderLabel.text = string.Empty;
        }
        if (DismissBtn != null) {
            DismissBtn.SetActive(false);
        }
    }

    public void SetupData(GiftsListsObject go) {
        // Type matching is case-sensitive. An unmatched type only logs an error and leaves the
        // name empty, but count, message and sender are still filled below.
        if (go.gift.type.Equals("item")) {
            NameLabel.text = Caption.Get("Item_"+go.gift.value.ToString());

            if (ItemPrefab != null) {
                ItemCard ic = ItemPrefab.GetComponent<ItemCard>();
                ic.Setup(go.gift.value, StuffCardType.OnlyIcon);
                ItemPrefab.SetActive(true);
            }
        } else if (go.gift.type.Equals("skill")) {
            NameLabel.text = Caption.Get("Skill_"+go.gift.value.ToString());

            if (SkillPrefab != null) {
                StuffsCard sc = SkillPrefab.GetComponent<StuffsCard>();
                sc.Setup(go.gift.value, StuffCardType.OnlyIcon, true);
                SkillPrefab.SetActive(true);
            }
        } else if (go.gift.type.Equals("gold")) {
            NameLabel.text = Caption.Get("Gold");

            if (ItemPrefab != null) {
                ItemCard ic = ItemPrefab.GetComponent<ItemCard>();
                // Gold and gem reuse the item preview through SetupCurrency, which writes the
                // player's current balance into the ItemCard's own NumLabel. The gift's amount
                // goes to CountLabel below.
                ic.SetupCurrency(go.gift.type);
                ItemPrefab.SetActive(true);
            }

        } else if (go.gift.type.Equals("gem")) {
            NameLabel.text = Caption.Get("Gem");

            if (ItemPrefab != null) {
                ItemCard ic = ItemPrefab.GetComponent<ItemCard>();
                ic.SetupCurrency(go.gift.type);
                ItemPrefab.SetActive(true);
            }

        } else if (go.gift.type.Equals("unit")) {
            // The dismiss button is turned on only for unit gifts; ResetData hides it for every
            // other type.
            if (DismissBtn != null) {
                DismissBtn.SetActive(true);
            }

            NameLabel.text = Caption.Get("unit_"+go.gift.value.ToString());
            //调用UnitsCard自身的Setup方法来显示卡牌的头像
            if (UnitPrefab != null) {
                UnitsCard uc = UnitPrefab.GetComponent<UnitsCard>();
                // The unit preview is built in head-only mode with an empty uid and no avatar.
                uc.Setup(go.gift.value, UnitCardType.onlyhead, true, false, string.Empty, null);
                UnitPrefab.SetActive(true);
            }
        } else {
            Debug.LogError("this gift type can't find");
        }

        if (CountLabel != null) {
            // An amount of 5 shows as "x5".
            CountLabel.text = "x" + go.gift.amount.ToString();
        }

        if (CoolDownLabel != null) {
            // The cooldown text is always cleared here, whatever the gift type.
            CoolDownLabel.text = string.Empty;
        }

        if (InfoLabel != null) {
            InfoLabel.text = go.message;
        }

        if (SenderLabel != null) {
            SenderLabel.text = go.from;
        }
    }
}
