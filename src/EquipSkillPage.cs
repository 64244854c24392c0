/*
 * Lets the player change which skills sit in a unit's three skill slots, in one of two modes
 * chosen on open. With a unit fixed, it lists the owned skills that unit can take; with a skill
 * fixed, it lists the owned units that can take it. OnOpen stores the mode, and openList shows the
 * matching root and fills its grid, while the three slot cards in skillCards show the current or
 * picked unit's skills. Picking a slot and a list card, in either order, reaches UpdateSkill,
 * which edits the unit locally and starts CommitSkill to send it to the server, roll back on
 * failure and rebuild the list. Sorting renames list cards with a zero-padded index and
 * repositions the grid.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class EquipSkillPage : UIFramePage {
    public GameObject UnitRoot;
    public int FixedSkillID;
	public UIScrollView unitScroll;
	public UIGrid unitGrid;
	public GameObject unitCardPrefab;
    /// <summary>
    /// Unit card currently selected in the fixed-skill list; ChangeUnit unselects the previous one
    /// before selecting the new one.
    /// </summary>
    internal UnitsCard ChangeUnitCard;
    public StuffsCard draggingSkillCard;
    public int FixedUnitID;

    public GameObject SkillRoot;
	public UIScrollView skillScroll;
	public UIGrid skillGrid;
	public GameObject skillCardPrefab;
    internal StuffsCard ChangeSkillCard;
    public UILabel TitleLabel;
    public UILabel UnitNameLabel;

	List<UnitsCard> unitList;
	List<StuffsCard> skillList;
    public List<StuffsCard> skillCards;
    /// <summary>
    /// Slot card currently highlighted as the target slot; UpdateSkill redraws this card with the
    /// newly written skill id.
    /// </summary>
    public StuffsCard ChangeTarget;
    public bool isTypeSmall = false;
    /// <summary>
    /// Element filter for the skill list. With -1, skills of every element are listed; any other
    /// value must equal Skill.Element. Start resets it to 0.
    /// </summary>
    private int skillElem = 0;

    /// <summary>
    /// Empty, "fixedunit" or "fixedskill". Only OnOpen sets it, and every mode check reads it, so
    /// while it is empty most actions do nothing.
    /// </summary>
    private string ActivePage = string.Empty;

    /// <summary>
    /// Unit or skill picked from the list, -1 when none; together with skillCardIdx these decide
    /// when UpdateSkill runs.
    /// </summary>
    internal int changeUnitID = -1;
    internal int changeSkillID = -1;

    /// <summary>
    /// Index 0 to 2 of the selected slot in skillCards, -1 when no slot is selected.
    /// </summary>
    public int skillCardIdx = -1;

    /// <summary>
    /// Slot values of the unit, captured by UpdateSkill just before it edits them, so that
    /// CommitSkill can restore them if the server call fails.
    /// </summary>
    private int commitPrevSkill1 = -1;
    private int commitPrevSkill2 = -1;
    private int commitPrevSkill3 = -1;

    private static string sortSkillURL = "/sortingpage/skills";
    private static string sortUnitURL = "/sortingpage/units";

    public UILabel sortKeyLabel;
    

	void Start () {
        skillElem = 0;
        InitialSortKey(); 
    }

    void Update()
    {
       
    }

    private void InitialSortKey()
    {
        // A default key is set only when none exists, so a key chosen earlier on the sorting page
        // survives. This check also keeps the per-card call from GetUnitSortIdx from resetting
        // anything.
        if (string.IsNullOrEmpty(sortingKey))
        {             
            sortingKey = ClientData.EQUIP_SORTING_KEY.Seniority.ToString();
            RefreshSortCap();
            if (sortKeyLabel != null)
            {
                sortKeyLabel.text = sortCap;
            }
        }
    }

    public bool isFixedUnit()
    {
        return ActivePage.Equals("fixedunit");
    }

    public bool isFixedSkill()
    {
        return ActivePage.Equals("fixedskill");
    }

    public override void OnOpen(string[] param) {
        UnitRoot.SetActive(false);
        SkillRoot.SetActive(false);
        // param[2] selects the mode. With fewer than three entries or any other value, both roots
        // stay hidden and no list is built.
        if (param.Length > 2)
        {           
            if (param[2].Equals("fixedunit") || param[2].Equals("fixedskill"))
            {
                ActivePage = param[2];                
                openList();
            }
        }
        base.OnOpen(param);
    }
    
    /// <summary>
    /// Destroys the listed cards and resets every selection id to -1, so the next open starts with
    /// nothing picked.
    /// </summary>
    public override void OnClose() {
        UnitRoot.SetActive(false);
        SkillRoot.SetActive(false);
        clearList();
        FixedUnitID = -1;
        FixedSkillID = -1;
        changeUnitID = -1;
        changeSkillID = -1;
        skillCardIdx = -1;
        base.OnClose();
    }

    public void GoBackUnitDetail()
    {

        // In fixed-unit mode the unit detail page is set up for FixedUnitID before navigating to
        // it. In both modes this page's own URL is closed after the new one is opened.
        if (isFixedUnit())
        {
            UnitDetailPage udp = UIFrameManager.GetPageFromURL("/unitdetailpage/").GetComponent<UnitDetailPage>();
            udp.Setup(FixedUnitID, UnitCardType.fullForTeam, false);
            UIFrameManager.GoURL("/unitdetailpage/forteam/");                   
            UIFrameManager.CloseURL(URL);
        }
        else if (isFixedSkill())
        {
            UIFrameManager.GoURL("/backpackpage/");          
            UIFrameManager.CloseURL(URL);
        }
    }

    #region skill card filter         

    public void SetSkillElem(GameObject tab)
    {
        // Tab objects must be named "Elem_" plus a number; for example "Elem_3" gives 3, and
        // int.Parse throws on anything else. The list is then rebuilt for the new filter.
        string elem = tab.name.Substring("Elem_".Length);
        int elemInt = int.Parse(elem);
        skillElem = elemInt;
        openList();
    }

    #endregion

    public void SetFixedUnit(int unitID)
    {
        FixedUnitID = unitID;
        UnitObject unit = ClientData.instance.GetUnit(unitID);

        UnitDataObject unitData = ClientData.GetUnitData(unitID);
        UnitNameLabel.text = unit.GetLocalName();
        // Slot i is marked fixed when the unit data lists more than i fixed skills. With a count
        // of 1, only slot 0 is locked, and SelectSkillPosition refuses locked slots.
        if (skillCards != null)
            SetupSkillCard(skillCards[0], unit.skill1, unitData.fixedSkill.Count > 0);
        if (skillCards != null)
            SetupSkillCard(skillCards[1], unit.skill2, unitData.fixedSkill.Count > 1);
        if (skillCards != null)
            SetupSkillCard(skillCards[2], unit.skill3, unitData.fixedSkill.Count > 2);
    }
    public void SetFixedSkill(int skillID)
    {
        FixedSkillID = skillID;
        TitleLabel.text = Caption.Get("EquipedSkill") + " " + Caption.Get("Skill_" + FixedSkillID);
        UnitNameLabel.text = string.Empty;

        // Until a unit is picked, every slot shows empty (-1) and is marked fixed, so none can be
        // selected; ChangeUnit later loads the chosen unit's skills into them.
        if (skillCards != null)
            for (int idx = 0; idx < skillCards.Count; idx++)
            {
                SetupSkillCard(skillCards[idx], -1, true);
            }
    }
    public void SetupSkillCard(StuffsCard skCard, int sID, bool isFixedSkill)
    {
        if (skCard == null) return;
        skCard.Setup(sID, StuffCardType.ShortData, isTypeSmall);
        skCard.SetFixSkill(isFixedSkill);
       
        return;
    }

    #region Setting listing skills or units
    public void openList()
    {
        // Rebuilding a mode's list also clears the slot selection first. The root of the other
        // mode is hidden, and both roots are hidden when no mode is set.
        if (isFixedSkill())
        {
            RefreshFixSkillSetting();
            RefreshUnitList();
        }
        else if (isFixedUnit())
        {
            RefreshFixUnitSetting();
            RefreshSkillList();
        }
        UnitRoot.SetActive(isFixedSkill());
        SkillRoot.SetActive(isFixedUnit());
    }

    public void RefreshSkillList()
    {
        clearList();
        if (skillScroll != null)
            skillScroll.ResetPosition();
        foreach (ObjectContainer oc in ClientData.instance.UserData.skills)
        {
            Skill skillData = Skill.GetSkill(oc.id);
            // A skillElem of -1 turns the element filter off.
            if (skillData.Element != skillElem && skillElem != -1) continue;
            // Skips skills the fixed unit cannot take or already holds in a slot.
            if (!CanEquipSkill(oc.id, FixedUnitID)) { continue; }
            GameObject skCard = Instantiate(skillCardPrefab) as GameObject;
            skillGrid.AddChild(skCard.transform);
            MiscUtilities.ResetLocalTransformation(skCard.transform);
            StuffsCard sc = skCard.GetComponent<StuffsCard>();
            sc.Setup(oc.id, StuffCardType.OnlyIcon);
            skCard.SetActive(true);
            skillList.Add(sc);

        }
        // Sorting renames the cards, and repositionNow lays the grid out again on its next update.
        SortSkill();
        skillGrid.repositionNow = true;
        if (skillScroll != null)
            skillScroll.ResetPosition();       
    }

    public void RefreshUnitList()
    {
        clearList();
        if (unitScroll != null)
            unitScroll.ResetPosition();       
        for (int idx = 0; idx < ClientData.instance.UserData.units.Count; idx++)
        {
            UnitObject unitObj = ClientData.instance.UserData.units[idx];

            // Only owned units that can take FixedSkillID and do not already carry it are listed.
            if (!CanEquipSkill(FixedSkillID, unitObj.id)) { continue; }

            GameObject unitCard = Instantiate(unitCardPrefab) as GameObject;
            unitGrid.AddChild(unitCard.transform);
            MiscUtilities.ResetLocalTransformation(unitCard.transform);

            UnitsCard uc = unitCard.GetComponent<UnitsCard>();
            uc.Setup(unitObj.id, UnitCardType.onlyhead);
            unitCard.SetActive(true);
            unitList.Add(uc);

        }
        SortUnit();      
        unitGrid.repositionNow = true;
        if (unitScroll != null)
            unitScroll.ResetPosition();
       
    }

    public void RefreshFixUnitSetting()
    {
        // Removes the highlight from the selected slot and forgets both the slot and the picked
        // skill, so a new slot and skill must be chosen before the next UpdateSkill.
        if (skillCardIdx > -1 && skillCards[skillCardIdx] != null)
            skillCards[skillCardIdx].SetBGSprite(false);
        changeSkillID = -1;
        skillCardIdx = -1;
    }
    public void RefreshFixSkillSetting()
    {
        // Works like RefreshFixUnitSetting but for the picked unit, then empties and locks the
        // slots again via SetFixedSkill until another unit is picked.
        if (skillCardIdx >-1 && skillCards[skillCardIdx] != null)
            skillCards[skillCardIdx].SetBGSprite(false);
        changeUnitID = -1;
        skillCardIdx = -1;
        SetFixedSkill(FixedSkillID);
    }
    #endregion

    public void clearList()
    {
        // Creates the lists on first use, then destroys both unit and skill cards whatever the
        // mode.
        if (skillList == null)
            skillList = new List<StuffsCard>();
        if (unitList == null)
            unitList = new List<UnitsCard>();
        foreach (StuffsCard sc in skillList)
            Destroy(sc.gameObject);
        skillList.Clear();

        foreach (UnitsCard uc in unitList)
            Destroy(uc.gameObject);
        unitList.Clear();
    }
    #region == equip filters ===============================================
    /// <summary>
    /// Returns false when the unit has no unit data, is not among the player's units, cannot take
    /// sID per its unit data, or already holds sID in any slot; it returns true only when none of
    /// these apply. Both lists use it, so an equipped skill never shows up as a candidate.
    /// </summary>
    public bool CanEquipSkill(int sID, int uID)
    {
        bool check = true;
        UnitDataObject unitData = ClientData.GetUnitData(uID);
        if (unitData == null)
        {
            return false; 
        }

        UnitObject theUnit = ClientData.instance.UserData.units.Find((UnitObject target) =>
        {
            return target.id == uID;
        });

        if (theUnit == null)
        {
            check = false;
        }
        /*    Skill    */
        if (!unitData.CanEquipSkill(sID))
        {
            check = false;
        }
        if (theUnit != null &&
            (theUnit.skill1 == sID ||
            theUnit.skill2 == sID ||
            theUnit.skill3 == sID)
            )
        {
            check = false;
        }
        return check;
    }
    #endregion
    /// <summary>
    /// Each slot button stores its index and shares SelectSkillPosition.
    /// </summary>
    public void SelectSlotOne()
    {
        skillCardIdx = 0;
        SelectSkillPosition();
    }
    public void SelectSlotTwo()
    {
        skillCardIdx = 1;
        SelectSkillPosition();
    }
    public void SelectSlotThree()
    {
        skillCardIdx = 2;
        SelectSkillPosition();
    }
    public void SelectSkillPosition()
    {
        // A missing or locked slot resets skillCardIdx to -1 and stops here. Otherwise the slot is
        // highlighted. In fixed-skill mode, the fixed skill is written once a unit is picked. In
        // fixed-unit mode, a picked skill is written; with none picked, an occupied slot is
        // emptied by writing -1.
        if (skillCards[skillCardIdx] == null || skillCards[skillCardIdx].isFixedSkill)
        {
            skillCardIdx = -1;
            return;
        }

        ButtonSFX.ins.Ok();
        if (isFixedSkill())
        {
            if (ChangeTarget != null) ChangeTarget.SetBGSprite(false);
            ChangeTarget = skillCards[skillCardIdx];
            ChangeTarget.SetBGSprite(true);
            if (changeUnitID > -1)
            {
                UpdateSkill(FixedSkillID, changeUnitID, skillCardIdx);
            }
        }
        else if (isFixedUnit())
        {
            if (ChangeTarget != null) ChangeTarget.SetBGSprite(false);
            ChangeTarget = skillCards[skillCardIdx];
            ChangeTarget.SetBGSprite(true);
            if (changeSkillID > -1)
            {
                UpdateSkill(changeSkillID, FixedUnitID, skillCardIdx);
            }
            else if (ChangeTarget.skillID >= 0)
            {
                UpdateSkill(-1, FixedUnitID, skillCardIdx); ;
            }
        }
    }
    public void ChangeSkill(StuffsCard sc)
    {
        if (sc == null)
            return;

        ButtonSFX.ins.Ok();

        // Stores the chosen skill. If a slot is already selected, the change is committed at once;
        // otherwise SelectSkillPosition commits it when a slot is picked.
        changeSkillID = sc.skillID;
        if (ChangeSkillCard != null)
            ChangeSkillCard.SelectCard(false);
        ChangeSkillCard = sc;
        ChangeSkillCard.SelectCard(true);
        if (changeSkillID > -1 && skillCardIdx >-1)
        {
            UpdateSkill(changeSkillID, FixedUnitID, skillCardIdx);
        }
    }

    public void ChangeUnit(UnitsCard uc)
    {
        if (uc == null)
            return;

        ButtonSFX.ins.Ok();

        // Stores the chosen unit and loads its current skills and slot locks into the slot cards.
        changeUnitID = uc.unitID;

        if (ChangeUnitCard != null)
            ChangeUnitCard.SelectCard(false);

        ChangeUnitCard = uc;
        ChangeUnitCard.SelectCard(true);



        UnitObject unit = ClientData.instance.GetUnit(changeUnitID);

        UnitDataObject unitData = ClientData.GetUnitData(changeUnitID);


        // When the unit or its data is missing, a warning is logged and the slots keep their
        // previous contents, while changeUnitID already points to the new unit.
        if( unit == null  || unitData == null )
        {
            Debug.LogWarning(" change unit [" + uc.unitID + "], unitobject : " + unit + ", unitdataobject : " + unitData);
            return;
        }


        UnitNameLabel.text = unit.GetLocalName();
        if (skillCards != null)
            SetupSkillCard(skillCards[0], unit.skill1, unitData.fixedSkill.Count > 0);
        if (skillCards != null)
            SetupSkillCard(skillCards[1], unit.skill2, unitData.fixedSkill.Count > 1);
        if (skillCards != null)
            SetupSkillCard(skillCards[2], unit.skill3, unitData.fixedSkill.Count > 2);
    }

    #region skill data and network sync functions
    /// <summary>
    /// Writes skillID into slot skillIdx (0 to 2) of the owned unit with targetUnitID; any other
    /// index changes nothing but still commits. The previous three values are saved first for
    /// rollback, ChangeTarget is redrawn, and the commit runs on CoroutineHub rather than on this
    /// page. For example, slots 5, 8, -1 with skillIdx 2 and skillID 12 become 5, 8, 12, and the
    /// saved values stay 5, 8, -1.
    /// </summary>
    public void UpdateSkill(int skillID, int targetUnitID, int skillIdx)
    {
        UnitObject targetUnit = ClientData.instance.UserData.units.Find((UnitObject uobj) =>
        {
            return uobj.id == targetUnitID;
        });
        commitPrevSkill1 = targetUnit.skill1;
        commitPrevSkill2 = targetUnit.skill2;
        commitPrevSkill3 = targetUnit.skill3;
        if (skillIdx == 0)
            targetUnit.skill1 = skillID;
        else if (skillIdx == 1)
            targetUnit.skill2 = skillID;
        else if (skillIdx == 2)
            targetUnit.skill3 = skillID;
        ChangeTarget.Setup(skillID, StuffCardType.ShortData, isTypeSmall);
        CoroutineHub.GetInstance().StartCoroutine(CommitSkill(targetUnit));

    }
    /// <summary>
    /// Sends the full skill set for the unit. On failure the previous skills are restored and an
    /// error is shown; the lists are rebuilt afterwards either way.
    /// </summary>
    IEnumerator CommitSkill(UnitObject unit)
    {
        BaseLobbyMode.instance.OpenConnectingPage();
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("skill1", unit.skill1);
        param.Add("skill2", unit.skill2);
        param.Add("skill3", unit.skill3);
        param.Add("UnitID", unit.id);
        ServerResponseObject SRO = new ServerResponseObject();

        yield return ServerUtil.RESTCall("CommitSkill", param, SRO);
        if (SRO.IsFailed)
        {
            Debug.LogWarning("CommitSkill failed for unit [" + unit.id + "], local skills restored");
            unit.skill1 = commitPrevSkill1;
            unit.skill2 = commitPrevSkill2;
            unit.skill3 = commitPrevSkill3;
            if (isFixedUnit())
                SetFixedUnit(unit.id);
            BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_WithCode", SRO.Result), null);
        }

        // Runs after success and failure alike, so the list and slot selection are rebuilt from
        // the unit as it now stands, restored or not.
        if (isFixedUnit())
        {
            RefreshFixUnitSetting();
            RefreshSkillList();
        }
        else if (isFixedSkill())
        {
            RefreshFixSkillSetting();
            RefreshUnitList();
        }        
        BaseLobbyMode.instance.CloseConnectingPage();
        yield break;
    }
    #endregion

    public void Sorting()
    {
        // The sorting page gets the current key and a callback for the visible list: units in
        // fixed-skill mode, skills in fixed-unit mode. Without a mode, the callback is null and no
        // sorting URL is opened.
        UIFramePage.SendBack sbFunction = null;    

        if (isFixedSkill())
        {
            sbFunction = SortUnit;
        } 
        else if (isFixedUnit())
        {
            sbFunction = SortSkill;
        }

        BaseLobbyMode.instance.OpenSortingPage(this,sortingKey, sbFunction );
       
        ButtonSFX.ins.Open();
        

        if (isFixedSkill())
        {
            UIFrameManager.GoURL(sortUnitURL);
        }
        else if (isFixedUnit())
        {
            UIFrameManager.GoURL(sortSkillURL);            
        }
    }

    private void SortSkill()
    {
        if (skillScroll != null)
            skillScroll.ResetPosition();

        if (string.IsNullOrEmpty(sortingKey))
        {
            InitialSortKey();
        }



        // Each card is renamed to its sort index padded to six digits (42 gives "000042"), so
        // ordering the children by name matches the numeric order before Reposition.
        foreach (Transform child in skillGrid.transform)
        {
            StuffsCard sc = child.GetComponent<StuffsCard>();
            int idx = BackpackPage.GetSkillSortIdx(sc.skillID, sortingKey);
            sc.gameObject.name = string.Format("{0:000000}", idx);
        }

        if (sortKeyLabel != null)
            sortKeyLabel.text = sortCap;
        skillGrid.Reposition();
  
        if (skillScroll != null)
            skillScroll.ResetPosition();       
    }

    private void SortUnit()
    {
        if (unitScroll != null)
            unitScroll.ResetPosition();

        if (string.IsNullOrEmpty(sortingKey))
        {
            InitialSortKey();
        }
        // Names unit cards by GetUnitSortIdx in the same six-digit form used for skills.
        foreach (Transform child in unitGrid.transform)
        {
            UnitsCard unitCard = child.GetComponent<UnitsCard>();
            int idx = GetUnitSortIdx(unitCard.unitID);
            unitCard.gameObject.name = string.Format("{0:000000}", idx);
        }

        List<Transform> childList = unitGrid.GetChildList();
        for (int i = 0; i < childList.Count; i++)
        {
            UnitsCard unitCard = childList[i].GetComponent<UnitsCard>();
            if (unitCard == null)
                continue;

            unitCard.gameObject.SetActive(false);
            unitCard.gameObject.SetActive(true);
        }

        if (sortKeyLabel != null)
            sortKeyLabel.text = sortCap;
        unitGrid.Reposition();

        if (unitScroll != null)
            unitScroll.ResetPosition();       
    }

    /// <summary>
    /// Returns the number used in a unit card's name. REMOVE_CARD_ID gives 0, so that card comes
    /// first. For Seniority, ID and UnitElem, the key is raised by one and flipped twice, which
    /// keeps ascending order: under Seniority, the unit at list index 3 goes 3, 4, 999995 and
    /// returns 4. Other keys are flipped once, giving descending order: a property of 50 becomes 51
    /// and returns 999948. Under such a key, a missing unit returns 999999 and sorts last.
    /// </summary>
    private int GetUnitSortIdx(int unitID)
    {
        InitialSortKey();
        UserDataObject ud = ClientData.instance.UserData;
        int key = -1;
        if (unitID == UnitCard.REMOVE_CARD_ID)
        {
            key = 999999;
        }
        else
        {
            if (sortingKey.Equals(ClientData.EQUIP_SORTING_KEY.Seniority.ToString()))
            {
                key = ud.units.FindIndex(uo => uo.id == unitID);
            }
            else if (sortingKey.Equals(ClientData.EQUIP_SORTING_KEY.ID.ToString()))
            {
                key = unitID;
            }
            else 
            {
                UnitObject uo = ud.GetUnitObjByID(unitID);
                if (uo == null)
                {
                    Debug.LogWarning(unitID + " !!!!!!!");                    
                    return 999999;
                }
                key = uo.GetPropertyByStr(sortingKey);

            }            
            key++;
            if (sortingKey == ClientData.EQUIP_SORTING_KEY.UnitElem.ToString() 
                    || sortingKey == ClientData.EQUIP_SORTING_KEY.Seniority.ToString() 
                    || sortingKey == ClientData.EQUIP_SORTING_KEY.ID.ToString())
                key = 999999 - key;
        }

        return 999999 - key;
    }   

}
