/*
 * Fills a skill card's sprites and labels from the player's skill record (SkillObject) and the
 * skill definition (Skill). When the card sits on an equip skill page, it can also be dragged onto
 * a slot card. Setup clears the display with ResetStatus and ResetData, then looks both records up
 * by skillID and fills them in through SetupStatus and SetupData only when both are found.
 * InitPreData, SetPreData and SetNextLvStatus reuse the same labels to preview the values for a
 * given experience total. Most labels are null-checked, so one component can serve card layouts
 * that lack some of them, and dragging relies on the canDrag flag set in OnDragStart and cleared
 * in OnDragEnd.
 */
using UnityEngine;

public class StuffsCard : MonoBehaviour
{
    public UISprite BorderSprite;
    public UISprite ElemBorderSprite;
    public UISprite IconSprite;
    public UILabel NameLabel;
    public UIStarCount Rare;
    public UISprite ElementSprite;
    public UILabel ElementLabel;
    public UILabel LvLabel;
    public UILabel TypeLabel;
    public UISprite TypeSprite;
    public UILabel NumLabel;
    public UILabel InfoLabel;
    public UISlider ExpSlider;
    public UILabel ExpLabel;
    public UISprite BGSprite;
    public UILabel AtkLabel;
    public UILabel OccurLabel;
    /// <summary>
    /// SelectCard does nothing at all when this is not assigned.
    /// </summary>
    public SelectBorder selector;
    public int skillID;
    public StuffCardType sType;
    public bool isSelect;
    public bool isFixedSkill;
    /// <summary>
    /// While this is null, both drag handlers do nothing, so the card can only be dragged inside an
    /// equip skill page.
    /// </summary>
    public EquipSkillPage equipSkillPage = null;
    /// <summary>
    /// Marks a card as a drop target: OnDragEnd only hands a skill over when the hovered object is
    /// a card with this set.
    /// </summary>
    public bool isSlot;

    /// <summary>
    /// Background sprite names picked by SetBGSprite: fixed skills get the first one, others the
    /// equip one, or the select one when selected.
    /// </summary>
    string FixedBGSprite = "board_00_2";
    string EquipBGSprite = "board_00_1";
    string SelectBGSprite = "board_00";

    private bool mIsSmall;
    /// <summary>
    /// True from an accepted OnDragStart until OnDragEnd; the start handler's work only runs while
    /// it is false.
    /// </summary>
    private bool canDrag;

    /// <summary>
    /// Fetched in Start and may be null when the object has no UIDragScrollView, which both drag
    /// handlers check.
    /// </summary>
    private UIDragScrollView mDragScrollView;

    /// <summary>
    /// NGUI colour code, written inside [..] markup to tint out-of-range text, with [-] ending the
    /// tint.
    /// </summary>
    string OutofRangeColor = "E42217";
    // Use this for initialization
    void Start()
    {
        mDragScrollView = GetComponent<UIDragScrollView>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    protected void OnDragStart()
    {
        if (equipSkillPage != null && !canDrag)
        {
            Vector2 dragV = UICamera.currentTouch.totalDelta;
            // A drag that is more vertical than horizontal returns without setting canDrag,
            // leaving the list to scroll as usual.
            if (Mathf.Abs(dragV.x) < Mathf.Abs(dragV.y))
            {
                return;
            }
            if (mDragScrollView != null)
            {
                // Turning off scroll forwarding keeps the list still while the copy of the card
                // follows the pointer.
                mDragScrollView.enabled = false;
            }

            // The shared dragging card is placed at this card's position summed with its parent's
            // and grandparent's, then moved by the drag so far; a card at (10,0) under (0,-50) and
            // (100,0) with a delta of (30,5) lands at (140,-45,0).
            equipSkillPage.draggingSkillCard.transform.localPosition = transform.localPosition + transform.parent.localPosition + transform.parent.parent.localPosition;
            equipSkillPage.draggingSkillCard.transform.localPosition += new Vector3(dragV.x, dragV.y, 0.0f);
            // Requires a UIDragObject on this card; the card itself stays in place while the copy
            // moves.
            GetComponent<UIDragObject>().CancelMovement();

            // The copy is only set up and shown when it is hidden, so a copy already on screen is
            // left unchanged.
            if(!equipSkillPage.draggingSkillCard.gameObject.activeSelf)
            {
                equipSkillPage.draggingSkillCard.Setup(skillID, sType, mIsSmall);
                equipSkillPage.draggingSkillCard.gameObject.SetActive(true);
            }
            canDrag = true;
        }
    }

    void OnDrag()
    {

    }

    void OnDragEnd()
    {
        if (equipSkillPage != null && canDrag)
        {
            if(equipSkillPage.draggingSkillCard.gameObject.activeSelf)
            {
                equipSkillPage.draggingSkillCard.gameObject.SetActive(false);
                bool isSwitch = true;
                if(UICamera.hoveredObject != null)
                {
                    StuffsCard card = UICamera.hoveredObject.GetComponent<StuffsCard>();
                    // Dropping on a slot card passes this card to the page's ChangeSkill, then
                    // runs the slot's button onClick handlers as if the slot had been tapped.
                    if(card != null && card.isSlot)
                    {
                        equipSkillPage.ChangeSkill(this);
                        EventDelegate.Execute(card.GetComponent<UIButton>().onClick);
                        isSwitch = false;
                    }
                }

                if(isSwitch)
                {
                    equipSkillPage.draggingSkillCard.gameObject.SetActive(false);
                }
            }
            // Scrolling comes back and canDrag is cleared, so the next drag is checked from the
            // start.
            if (mDragScrollView != null)
            {
                mDragScrollView.enabled = true;
            }
            canDrag = false;
        }
    }

    void OnPress(bool pressedDown)
    {
        if (pressedDown && equipSkillPage != null)
        {

        }
    }

    public void SelectCard(bool selected)
    {
        if (selector == null)
        {
            return;
        }
        // The field is only updated when a selector exists.
        isSelect = selected;
        selector.SetSelect(isSelect);
    }

    public void Setup(int id, StuffCardType type, bool typeSmall = false)
    {
        skillID = id;
        sType = type;
        mIsSmall = typeSmall;

        // Clearing first means a skill that either lookup fails to find leaves a blank card rather
        // than the previous skill's values.
        ResetStatus();
        ResetData();

        SkillObject sObj = ClientData.instance.GetSkill(skillID);
        Skill sk = Skill.GetSkill(skillID);
        if (sObj == null || sk == null)
        {
            return;
        }

        SetupStatus(sObj, sk);
        SetupData(sObj, sk, typeSmall);
    }

    /// <summary>
    /// IconSprite, Rare, ElementSprite, BorderSprite and ElemBorderSprite are used without null
    /// checks here and in SetupStatus, so they must be assigned.
    /// </summary>
    public void ResetStatus()
    {
        IconSprite.spriteName = string.Empty;

        if (NameLabel != null)
        {
            NameLabel.text = string.Empty;
        }

        Rare.star = 0;
        Rare.Modify();

        ElementSprite.gameObject.SetActive(false);

        if (LvLabel != null)
        {
            LvLabel.text = string.Empty;
        }

        // Rarity 0 borders serve as the empty look.
        BorderSprite.spriteName = UnitsCard.GetCircleBorderName(0);
        ElemBorderSprite.spriteName = UnitsCard.GetElemBorderName(0);
    }

    public void SetupStatus(SkillObject sObj, Skill sk)
    {
        IconSprite.spriteName = GetSkillIconName(sObj.id);

        // Falls back to the type sprite when the atlas has no icon under the name just set.
        CheckSkillIcon(IconSprite, sObj.id);

        if (NameLabel != null)
        {
            NameLabel.text = Caption.Get("Skill_" + sk.id.ToString());
            // Levels above 1 are shown as a plus suffix, so level 3 reads "Name+2".
            if (sObj.GetLv() > 1)
            {
                NameLabel.text += "+" + (sObj.GetLv() - 1).ToString();
            }
        }

        if (TypeLabel != null)
        {
            TypeLabel.text = Caption.Get("Skill_Type_" + ((int)sk.skillType).ToString());
        }

        Rare.star = sk.Rare;
        Rare.Modify();

        BorderSprite.spriteName = UnitsCard.GetCircleBorderName(sk.Rare);
        ElemBorderSprite.spriteName = UnitsCard.GetElemBorderName(sk.Rare);

        string element = UnitsCard.GetElementSpriteName(sk.Element);
        // When there is no element sprite name, the sprite keeps its old name but is hidden on the
        // next line.
        if (!string.IsNullOrEmpty(element))
        {
            ElementSprite.spriteName = element;
        }

        ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(element));
        if (ElementLabel != null)
        {
            ElementLabel.text = Caption.Get("Element_" + sk.Element.ToString());
        }

        if (LvLabel != null)
        {
            LvLabel.text = "Lv." + sObj.GetLv().ToString();
        }
    }

    /// <summary>
    /// Null sprites are ignored; when the sprite's current name is not valid, the large type sprite
    /// ("bst" plus the type number) is used instead.
    /// </summary>
    public static void CheckSkillIcon(UISprite iconSprite, int skillID)
    {
        if (iconSprite == null)
        {
            return;
        }

        if (!iconSprite.isValid)
        {
            iconSprite.spriteName = GetSkillTypeName(skillID, false);
        }
    }

    public void ResetData()
    {
        if (TypeLabel != null)
        {
            TypeLabel.text = string.Empty;
        }
        if (NumLabel != null)
        {
            NumLabel.text = string.Empty;
        }
        if (InfoLabel != null)
        {
            InfoLabel.text = string.Empty;
        }
        if (TypeSprite != null)
        {
            TypeSprite.spriteName = string.Empty;
        }
        if (ExpSlider != null)
        {
            ExpSlider.value = 0.0f;
        }
        if (ExpLabel != null)
        {
            // The placeholders "0/0", "0" and "0%" are shown when the skill lookups in Setup fail.
            ExpLabel.text = "0/0";
        }
        if (AtkLabel != null)
        {
            AtkLabel.text = "0";
        }
        if (OccurLabel != null)
        {
            OccurLabel.text = "0%";
        }
    }

    public void SetupData(SkillObject sObj, Skill sk, bool isTypeSmall)
    {
        if (TypeLabel != null)
        {
            TypeLabel.text = Caption.Get("Skill_Type_" + ((int)sk.skillType).ToString());
        }
        if (NumLabel != null)
        {
            // Shows how many of this skill the player holds, for example "x3".
            NumLabel.text = "x" + ClientData.instance.GetSkillNum(sObj.id).ToString();
        }
        if (ElementLabel != null)
        {
            ElementLabel.text = Caption.Get("Element_" + sk.Element.ToString());
        }
        if (InfoLabel != null)
        { 
            InfoLabel.text = Caption.Get("Skill_Info_" + sObj.id.ToString());
        }
        if (TypeSprite != null)
        {
            TypeSprite.spriteName = GetSkillTypeName(skillID, isTypeSmall);
        }
        if (ExpSlider != null)
        {
            // The fill is stored experience over the gap to the next level; 40 of 100 gives 0.4.
            ExpSlider.value = (float)sObj.GetExp() / (float)sObj.GetExpGapToNextLv(sObj.lv);
        }
        if (ExpLabel != null)
        {
            ExpLabel.text = sObj.GetExp().ToString() + "/" + sObj.GetExpGapToNextLv(sObj.lv).ToString();
        }
        if (AtkLabel != null)
        {
            AtkLabel.text = sk.GetPowerByLv(sObj.GetLv()).ToString();
        }
        if (OccurLabel != null)
        {
            OccurLabel.text = GetOccurText(sk.GetOccurrenceByLv(sObj.GetLv()));
        }
    }

    /// <summary>
    /// 해당 스킬의 레벨 증가가 가능한지 여부를 반환한다. 그리고 다음 레벨의 정보를 UI에 표시한다.
    /// </summary>
    public bool InitPreData()
    {
        SkillObject sObj = ClientData.instance.GetSkill(skillID);
        Skill sk = Skill.GetSkill(skillID);
        if(sObj == null || sk == null)
        {
            Debug.LogWarning("null -> skillID: " + skillID + ", obj: " + sObj + ", sk: " + sk);
            return false;
        }

        // Compares the level derived from stored experience with the skill's maximum; only below
        // the maximum are power and occurrence rewritten for that level.
        bool available = (sObj.GetLevel(sObj.exp) < sk.GetMaxLv());
        if (available)
        {
            SetNextLvStatus(sk, sObj.GetLevel(sObj.exp));
        }
        return available;
    }

    public void SetNextLvStatus(Skill sk, int predicLV, bool outOfRange = false)
    {
        string name = Caption.Get("Skill_" + sk.id.ToString());
        if (NameLabel != null)
        {
            NameLabel.text = name;
            // When out of range and the maximum is above 1, the suffix shows the maximum level
            // tinted: a maximum of 5 gives "+4" in OutofRangeColor.
            if (outOfRange && sk.GetMaxLv() > 1)
            {
                NameLabel.text += "[" + OutofRangeColor + "]+" + (sk.GetMaxLv() - 1).ToString() + "[-]";
            }
            else if (predicLV > 1)
            {
                NameLabel.text += "+" + (predicLV - 1).ToString();
            }
        }

        if (AtkLabel != null)
        {
            AtkLabel.text = sk.GetPowerByLv(predicLV).ToString();
        }
        if (OccurLabel != null)
        {
            OccurLabel.text = GetOccurText(sk.GetOccurrenceByLv(predicLV));
        }
    }

    public void SetPreData(int finalExp, bool OutofRange, bool typeSmall)
    {
        SkillObject sObj = ClientData.instance.GetSkill(skillID);
        Skill sk = Skill.GetSkill(skillID);
        if (sObj == null || sk == null)
        {
            Debug.LogWarning("null -> skillid : " + skillID + ", obj : " + sObj + ", sk : " + sk);
            return;
        }

        // The card is first refreshed from stored data, then the experience bar, name, power and
        // occurrence are overwritten with values for finalExp.
        SetupStatus(sObj, sk);
        SetupData(sObj, sk, typeSmall);

        int lv = sObj.GetLevel(finalExp);
        // curGap is the experience gained inside the reached level: with finalExp 250, a level
        // start of 200 and a gap of 100, curGap is 50, the bar reads 0.5 and the label "50/100".
        int curGap = finalExp - sObj.GetLevelExp(lv);
        int totalGap = sObj.GetExpGapToNextLv(sObj.GetLevel(finalExp));

        if (ExpSlider != null)
        {
            ExpSlider.value = (float)curGap / (float)totalGap;
        }
            
            if (ExpLabel != null)
            {
                if (OutofRange)
                {
                    // Out of range, the current part is a tinted 0, giving for example "0/100".
                    ExpLabel.text = "["+OutofRangeColor+"]0[-]";
                }
                else
                {
                    ExpLabel.text = curGap.ToString();
                }
                ExpLabel.text += "/" + totalGap.ToString();
            }

        SetNextLvStatus(sk, lv, OutofRange);
    }

    private string GetOccurText(int occur)
    {
        // An occurrence of 0 shows a caption text rather than a percentage.
        if(occur == 0)
        {
            return Caption.Get("SkillOccurCheckFormula");
        }
        // occur is in thousandths: 250 becomes 0.25, and P1 formats that as 25.0 % with the
        // culture's percent sign.
        return string.Format("{0,5:P1}", occur / 1000.0f);
    }

    public void SetFixSkill(bool isFixed)
    {
        isFixedSkill = isFixed;
        // Always redraws the background in its unselected state.
        SetBGSprite(false);
    }

    /// <summary>
    /// The parameter hides the isSelect field, which is not changed here; a fixed skill keeps the
    /// fixed background even when selected.
    /// </summary>
    public void SetBGSprite(bool isSelect)
    {
        if(isFixedSkill)
        {
            BGSprite.spriteName = FixedBGSprite;
        }
        else
        {
            BGSprite.spriteName = EquipBGSprite;
            if(isSelect)
            {
                BGSprite.spriteName = SelectBGSprite;
            }
        }
    }

    public static string GetSkillIconName(int skillID)
    {
        // Pads to at least three digits: 7 gives "skill_007", 1234 gives "skill_1234".
        return "skill_" + string.Format("{0:000}", skillID);
    }

    public static string GetSkillTypeName(int skillID, bool isSmall)
    {
        // The skill must be found, since its type is read directly; type 3 gives "st03" when small
        // and "bst03" otherwise.
        Skill sk = Skill.GetSkill(skillID);

        if (isSmall)
        {
            return "st" + string.Format("{0:00}", (int)sk.skillType);
        }
        else
        {
            return "bst" + string.Format("{0:00}", (int)sk.skillType);
        }
    }
}
