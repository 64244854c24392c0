/*
 * Shows one reward as an icon with a "name x amount" caption. Both typed overloads funnel into
 * SetupData(string, int, int). That overload hides every prefab and the label, then turns on the
 * one prefab matching the type string and fills it. Gold and gem reuse the item prefab as a
 * currency icon.
 */
using UnityEngine;

public class UIBattleRewardObject : MonoBehaviour {
    public GameObject UnitPrefab;
    public GameObject SkillPrefab;
    public GameObject ItemPrefab;

    public UILabel NameLabel;
    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }

    /// <summary>
    /// Numeric types 0 to 4 map to item, skill, unit, gold and gem. Any other value leaves the
    /// string empty, which ends in the error branch below.
    /// </summary>
    public void SetupData(CompletionReward completionReward) {
        string type = string.Empty;
        switch (completionReward.type) {
        case 0:
            type = "item";
            break;
        case 1:
            type = "skill";
            break;
        case 2:
            type = "unit";
            break;
        case 3:
            type = "gold";
            break;
        case 4:
            type = "gem";
            break;
        }
        SetupData(type, completionReward.value, completionReward.amount);
    }

    public void SetupData(DropItem dropItem) {
        SetupData(dropItem.type, dropItem.value, dropItem.amount);
    }

    public void SetupData(string type, int value, int amount) {
        // Everything is hidden first, so reusing the object for a new reward never leaves the
        // previous one visible; unassigned prefabs are skipped.
        if (ItemPrefab != null) {
            ItemPrefab.SetActive(false);
        }
        if (UnitPrefab != null) {
            UnitPrefab.SetActive(false);
        }
        if (SkillPrefab != null) {
            SkillPrefab.SetActive(false);
        }
        if (NameLabel != null) {
            NameLabel.gameObject.SetActive(false);
        }

        if (type.Equals("item")) {
            // If the prefab a type needs is unassigned, nothing is shown for that reward, not even
            // the label.
            if (ItemPrefab != null) {
                if (NameLabel != null) {
                    NameLabel.gameObject.SetActive(true);
                    // The caption key is built from the id, so item 12 with amount 3 reads as the
                    // Item_12 caption followed by x3.
                    NameLabel.text = Caption.Get("Item_" + value) + "x" + amount;
                }
                ItemPrefab.SetActive(true);
                ItemCard itemCard = ItemPrefab.GetComponent<ItemCard>();
                itemCard.Setup(value, StuffCardType.OnlyIcon);
            }
        } else if (type.Equals("skill")) {
            if (SkillPrefab != null) {
                if (NameLabel != null) {
                    NameLabel.gameObject.SetActive(true);
                    NameLabel.text = Caption.Get("Skill_" + value) + "x" + amount;
                }
                SkillPrefab.SetActive(true);
                StuffsCard stuffCard = SkillPrefab.GetComponent<StuffsCard>();
                stuffCard.Setup(value, StuffCardType.OnlyIcon, true);
            }
        } else if (type.Equals("gold")) {
            if (ItemPrefab != null) {
                if (NameLabel != null) {
                    NameLabel.gameObject.SetActive(true);
                    NameLabel.text = Caption.Get("Gold") + "x" + amount;
                }
                ItemPrefab.SetActive(true);
                ItemCard itemCard = ItemPrefab.GetComponent<ItemCard>();
                // The type string itself ("gold" or "gem") selects the currency icon.
                itemCard.SetupCurrency(type);
            }
        } else if (type.Equals("gem")) {
            if (ItemPrefab != null) {
                if (NameLabel != null) {
                    NameLabel.gameObject.SetActive(true);
                    NameLabel.text = Caption.Get("Gem") + "x" + amount;
                }
                ItemPrefab.SetActive(true);
                ItemCard itemCard = ItemPrefab.GetComponent<ItemCard>();
                itemCard.SetupCurrency(type);
            }
        } else if (type.Equals("unit")) {
            if (UnitPrefab != null) {
                if (NameLabel != null) {
                    NameLabel.gameObject.SetActive(true);
                    NameLabel.text = Caption.Get("unit_" + value) + "x" + amount;
                }
                UnitPrefab.SetActive(true);
                UnitsCard unitCard = UnitPrefab.GetComponent<UnitsCard>();
                unitCard.Setup(value, UnitCardType.onlyhead, true);
            }
        } else {
            Debug.LogError("this gift type can't find");
        }
    }
}
