/*
 * Upgrade page for either a unit (URL /unitupgradepage/ or /expbookupgradepage/) or a skill (URL
 * /skillupgradepage/). OnOpen fills the original and result preview cards, disables the upgrade
 * button at max level, and lists material item cards from the static item data. RefreshResult adds
 * up the exp of the chosen materials and updates the result preview. CommitUpgrade sends one
 * UseItem request for each material in use, then navigates to the page URL with unitID appended.
 * materialList is created in clearList, so it exists only after the first open.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UpgradePage : UIFramePage
{
    public UnitDetailPage Root;
    public UnitsCard backStatus;
    public UIScrollView TheScroll;
    public UIGrid TheGrid;
    public GameObject MaterialCardPrefab;

    public UILabel TotalExpLabel;
    public UIButton UseUpgradeBtn;
    public UnitsCard OriginalCard;
    public UnitsCard ResultCard;
    public UISprite TipsReachMaxLevel;

    public int unitID;

    private int myTotalExp = 0;

    /// <summary>
    /// Kept in sync with the max-level tip by Update. It is set by OnOpen and RefreshResult.
    /// </summary>
    internal bool reachMaxLv = false;

    private List<UpgradeCard> materialList = null;

    public UIFramePage SkillBackPageRoot;

    public ButtonController BackBtn;

    public StuffsCard UpgradeSkill;
    public StuffsCard OriginSkill;
    public StuffsCard ResultSkill;
    public int skillID;

    public GameObject ExpObj;
    public GameObject CantWatchTips;

    string ActiveURL = string.Empty;

    void Start()
    {
    }

    void Update()
    {
        // The tip's active state is changed only when it differs from reachMaxLv, not on every
        // frame.
        if(TipsReachMaxLevel != null && TipsReachMaxLevel.gameObject.activeSelf != reachMaxLv)
        {
            TipsReachMaxLevel.gameObject.SetActive(reachMaxLv);
        }
    }

    public bool isUpgradeUnit()
    {
        return URL.Equals("/unitupgradepage/") || URL.Equals("/expbookupgradepage/");
    }

    public bool isUpgradeSkill()
    {
        return URL.Equals("/skillupgradepage/");
    }

    public override void OnOpen(string[] param)
    {
        // The ID comes from the third URL parameter, or -1 when that parameter is missing or
        // empty. It is used only when backStatus is unassigned.
        int id = param.Length > 2 && !string.IsNullOrEmpty(param[2]) ? int.Parse(param[2]) : -1;
        if (isUpgradeUnit())
        {
            unitID = backStatus == null ? id : backStatus.unitID;

            OriginalCard.Setup(unitID, UnitCardType.fulldetail, false, false, string.Empty, null);
            ResultCard.Setup(unitID, UnitCardType.fulldetail, false, false, string.Empty, null);
            bool hasPreData = ResultCard.InitPreData();

            TotalExpLabel.text = "0";

            UnitObject target = ClientData.instance.GetUnit(unitID);
            // The upgrade button is disabled only when the current level equals the max level.
            if (target != null && target.GetLv() == target.GetMaxLv())
            {
                UseUpgradeBtn.isEnabled = false;
                reachMaxLv = true;
            }
            else
            {
                UseUpgradeBtn.isEnabled = true;
                reachMaxLv = false;
            }

            if(backStatus != null)
            {
                backStatus.gameObject.SetActive(false);
            }

            // Without preview data, the exp panel, result card and upgrade button are hidden, and
            // CantWatchTips is shown in their place.
            ExpObj.SetActive(hasPreData);
            ResultCard.gameObject.SetActive(hasPreData);
            UseUpgradeBtn.gameObject.SetActive(hasPreData);
            CantWatchTips.SetActive(!hasPreData);
            openItemList();

        }
        else if (isUpgradeSkill())
        {
            skillID = UpgradeSkill.skillID;
            OriginSkill.Setup(skillID, StuffCardType.ShortData, false);
            ResultSkill.Setup(skillID, StuffCardType.ShortData, false);
            bool hasPreData = ResultSkill.InitPreData();

            TotalExpLabel.text = "0";

            SkillObject target = ClientData.instance.GetSkill(skillID);
            if (target != null && target.GetLv() == Skill.GetSkill(skillID).GetMaxLv())
            {
                UseUpgradeBtn.isEnabled = false;
                reachMaxLv = true;
            }
            else
            {
                UseUpgradeBtn.isEnabled = true;
                reachMaxLv = false;
            }
            
            ExpObj.SetActive(hasPreData);
            ResultSkill.gameObject.SetActive(hasPreData);
            UseUpgradeBtn.gameObject.SetActive(hasPreData);
            CantWatchTips.SetActive(!hasPreData);
            openItemListForSkill();
        }

        base.OnOpen(param);
    }

    public override void OnClose()
    {
        clearList();
        if (backStatus != null && Root != null)
        {
            Root.Refresh();
            backStatus.gameObject.SetActive(true);
        }

        base.OnClose();
    }

    public void openItemList()
    {
        clearList();
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        foreach (ItemDataObject item in ClientData.instance.staticItemData)
        {
            // Only items with IDs 14 to 16 are offered as unit materials.
            if (item.id < 14 || item.id > 16)
            {
                continue;
            }

            GameObject newCard = Instantiate(MaterialCardPrefab) as GameObject;
            TheGrid.AddChild(newCard.transform);
            newCard.transform.ResetLocalTransformation();
            newCard.SetActive(true);

            UpgradeCard uc = newCard.GetComponent<UpgradeCard>();
            if (uc == null)
            {
                Debug.Log("card is null");
            }
            else
            {
                uc.Setup(item.id);
                materialList.Add(uc);
            }
        }
        
        TheGrid.repositionNow = true;
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
    }

    public void openItemListForSkill()
    {
        clearList();
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }

        foreach (ItemDataObject item in ClientData.instance.staticItemData)
        {
            // The && binds before the ||, so the kept item IDs are 3 to 8, plus 17.
            if (item.id < 3 || item.id > 8 && item.id != 17)
            {
                continue;
            }

            GameObject newCard = Instantiate(MaterialCardPrefab) as GameObject;
            TheGrid.AddChild(newCard.transform);
            newCard.transform.ResetLocalTransformation();
            newCard.SetActive(true);

            UpgradeCard uc = newCard.GetComponent<UpgradeCard>();
            if (uc == null)
            {
                Debug.Log("card is null");
            }
            else
            {
                uc.Setup(item.id);
                materialList.Add(uc);
            }
        }

        TheGrid.repositionNow = true;
        if (TheScroll != null)
        {
            TheScroll.ResetPosition();
        }
    }

    /// <summary>
    /// Also creates materialList on first use. The list-building methods call this first and then
    /// add to the list.
    /// </summary>
    public void clearList()
    {
        //destroy card
        if(materialList == null)
        {
            materialList = new List<UpgradeCard>();
        }

        foreach (UpgradeCard card in materialList)
        {
            Destroy(card.gameObject);
        }
        materialList.Clear();
    }

    public void RefreshResult()
    {
        bool isReachMaxLv = false;
        // The field checks whether the level reached with the current exp plus the materials is at
        // least the max level. The local flag tracks the separate exp check below.
        reachMaxLv = isReachMaxLevel();
        myTotalExp = 0;
        foreach (UpgradeCard m in materialList)
        {
            myTotalExp += m.GetTotalExp();
        }
        TotalExpLabel.text = myTotalExp.ToString();

        if (isUpgradeUnit())
        {
            UnitObject tUnit = ClientData.instance.GetUnit(unitID);
            // For example, an exp of 300 plus 250 from materials gives 550. If GetLevelExp of the
            // max level is 500, the preview is told the result goes past the max.
            int nextExp = myTotalExp + (tUnit != null ? tUnit.exp : 0);
            if(ResultCard != null)
            {
                if(tUnit != null)
                {
                    int maxExp = tUnit.GetLevelExp(tUnit.GetMaxLv());
                    if(nextExp > maxExp)
                    {
                        isReachMaxLv = true;
                    }
                }
                ResultCard.SetPreData(nextExp, isReachMaxLv);
            }
        }
        else if (isUpgradeSkill())
        {
            SkillObject tSkill = ClientData.instance.GetSkill(skillID);
            int nextExp = myTotalExp + (tSkill != null ? tSkill.exp : 0);
            if(ResultSkill != null)
            {
                Skill tmpSkill = Skill.GetSkill(skillID);
                if(tSkill != null && tmpSkill != null)
                {
                    int maxExp = tSkill.GetLevelExp(tmpSkill.GetMaxLv());
                    if(nextExp > maxExp)
                    {
                        isReachMaxLv = true;
                    }
                }
                ResultSkill.SetPreData(nextExp, isReachMaxLv, false);
            }
        }
    }

    /// <summary>
    /// Adds up the exp of the materials and checks whether GetLevel at the current exp plus that
    /// sum is at least the max level. It returns false when the unit or skill is missing.
    /// </summary>
    public bool isReachMaxLevel()
    {
        bool isReachMaxLv = false;

        int myExp = 0;
        foreach (UpgradeCard m in materialList)
        {
            myExp += m.GetTotalExp();
        }
        if (isUpgradeUnit())
        {
            UnitObject tUnit = ClientData.instance.GetUnit(unitID);
            if (tUnit != null)
            {
                isReachMaxLv = tUnit.GetLevel(tUnit.exp + myExp) >= tUnit.GetMaxLv();
            }
        }
        else if (isUpgradeSkill())
        {
            SkillObject tSkill = ClientData.instance.GetSkill(skillID);
            Skill tmpSkill = Skill.GetSkill(skillID);
            if (tSkill != null)
            {
                isReachMaxLv = tSkill.GetLevel(tSkill.exp + myExp) >= tmpSkill.GetMaxLv();
            }
        }

        return isReachMaxLv;
    }

    /// <summary>
    /// Returns the sum last computed by RefreshResult, not a fresh total.
    /// </summary>
    public int GetTotalExp()
    {
        return myTotalExp;
    }

    /// <summary>
    /// Adds up the exp of every material card except those with this item ID.
    /// </summary>
    public int GetExpExceptID(int id)
    {
        int exp = 0;
        foreach (UpgradeCard card in materialList)
        {
            if(card.itemID != id)
            {
                exp += card.GetTotalExp();
            }
        }

        return exp;
    }

    public void CommitUpgrade()
    {
        // A total below 1 means no material exp is selected, so the cancel sound plays and nothing
        // is sent. This relies on RefreshResult having run since the selection changed.
        if (myTotalExp < 1) { ButtonSFX.ins.Cancel(); return; }

        ButtonSFX.ins.Ok();

        StartCoroutine(CommitUseItem());
    }

    private IEnumerator CommitUseItem()
    {
        BaseLobbyMode.instance.OpenConnectingPage();

        foreach (UpgradeCard uc in materialList)
        {
            // Materials with a use count below 1 are skipped, so only chosen items cost a request.
            if(uc.GetUseCount() < 1)
            {
                continue;
            }

            if (isUpgradeUnit())
            {
                // The -1 fills the skill argument for a unit upgrade. The skill branch below
                // passes -1 for the unit instead.
                IEnumerator useItem = BaseLobbyMode.instance.UseItem(uc.itemID, uc.GetUseCount(), unitID, -1);
                while (useItem.MoveNext())
                {
                    yield return useItem.Current;
                }
                if (Root != null)
                {
                    Root.RefreshSaleKP(ClientData.instance.GetUnit(unitID));
                }
            }
            else if (isUpgradeSkill())
            {
                IEnumerator useItem = BaseLobbyMode.instance.UseItem(uc.itemID, uc.GetUseCount(), -1, skillID);
                while (useItem.MoveNext())
                {
                    yield return useItem.Current;
                }
            }
        }

        // A slash is added only when the URL lacks one, for example "/unitupgradepage/" and 42
        // give "/unitupgradepage/42".
        string mURL = URL + (URL[URL.Length - 1].Equals('/') ? "" : "/") + unitID.ToString();
        UIFrameManager.GoURL(mURL);
        BaseLobbyMode.instance.CloseConnectingPage();
    }
}
