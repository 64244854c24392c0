/*
 * Drives one unit card in the NGUI interface. Setup decides which unit to show: the player's own
 * unit, a unit from friend, raid or per-user data, or a level-one or level-max copy built from
 * static unit data. It then fills four sections (status, abilities, skills, and the remaining
 * level, experience and limit data), and each section has a matching Reset method that blanks it.
 * The SetPre* methods redraw the same widgets with values predicted from an experience total.
 * Input comes through onClick and the OnPress, OnDrag and OnDragEnd messages. A long press opens
 * the detail page, and a drag on the team editing or deploy page moves a shared dragging card and
 * edits the team list on release.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UnitsCard : MonoBehaviour
{
	/// <summary>
	/// Seconds a press must last before OnHoldCoroutine calls Hold. It is measured with
	/// Time.realtimeSinceStartup, so time scaling does not change it.
	/// </summary>
	private const float holdThreshold = 0.8f;

    /// <summary>
    /// This value is negative, so passing it to Setup takes the id &lt; 0 path that blanks every
    /// section, as any negative id does. Hold and OnDrag also ignore cards with negative ids.
    /// </summary>
    public static int REMOVE_CARD_ID = -2;

    /// <summary>
    /// Host page of the card. onClick, Hold and the drag handlers read its URL and its components
    /// to decide what a click, hold or drag does, and onClick dereferences it without a null check.
    /// </summary>
    public UIFramePage parent;
    // status
    // [ Thumbnail ]
    // 图片
    public MyUnitSprite unitSprite;
    /// <summary>
    /// SetBorder picks this sprite by rarity: one frame below rarity 3 and the other from 3 upward.
    /// </summary>
    public UISprite BorderSprite;
    public UISprite ElemBorderSprite;
    // 姓名
    public UILabel NameLabel;
    // 等级
    public UILabel LvLabel;
    // 职业
    public UILabel ClassLabel;
    // 属性
    public UILabel ElementLabel;
    public UISprite ElementSprite;
    // 星级
    public UIStarCount Rare;
    public UISprite BGSprite;
    /// <summary>
    /// SetupTumb hides this label whenever the thumbnail is for a unit other than the player's main
    /// unit.
    /// </summary>
    public UILabel QuestCountLabel;

    // [ Switch A/S ]
    public GameObject StatusAbility;
    /// <summary>
    /// SwitchStatus keeps exactly one of StatusAbility and StatusSkill active.
    /// </summary>
    public GameObject StatusSkill;

    // [ Abilities ]
    public UILabel HP;
    public UILabel Attack;
    public UILabel Defence;
    public UILabel MagicPower;
    public UILabel Dodge;
    public UILabel Accuracy;
    public UILabel CriticalHit;
    public UILabel Move;
    /// <summary>
    /// Filled by SetAbilityType from the unit data's growth curves.
    /// </summary>
    public UILabel AbilityTypeLabel;

    // [ Skills ]
    public GameObject Skill1Obj;
    public UILabel Skill1;
    public UILabel Skill1Number;
    public UISprite Skill1Element;

    public GameObject Skill2Obj;
    public UILabel Skill2;
    public UILabel Skill2Number;
    public UISprite Skill2Element;

    public GameObject Skill3Obj;
    public UILabel Skill3;
    public UILabel Skill3Number;
    public UISprite Skill3Element;

    /// <summary>
    /// Shows the caption keyed "P_Skill_" plus the unit data's passive skill value.
    /// </summary>
    public UILabel PSkill;
    public UILabel NameTitleLabel;

    // extra
    // 上限
    public UILabel MaxLvLabel;
    // 経験値
    public UIProgressBar ExpProgressBar;
    /// <summary>
    /// Text of the form "earned/needed", written by SetRestData and SetPreStatusTwo.
    /// </summary>
    public UILabel ExpLabel;
    // LB
    public UILimitCount Limit;
    // 移動タイプ
    public UILabel MoveTypeLabel;

    /// <summary>
    /// Question-mark overlay toggled by OpenQuestionMark. Setup turns it on only for cards that
    /// resolved a unit but are hidden or have a negative id.
    /// </summary>
    public UIWidget NoShowSprite;
    public UILabel KPLabel;
    public UISprite IdentitySprite;
    /// <summary>
    /// selector, locker and cooldown are optional. The methods that use them return early when one
    /// is missing, except SetCooldown.
    /// </summary>
    public SelectBorder selector;
    public LockCard locker;
    public CoolDownCard cooldown;
    /// <summary>
    /// Layout mode given to Setup. CheckSkill reads it to decide whether fixed skills show the
    /// FixedSkill caption and which placeholder an empty slot shows.
    /// </summary>
    public UnitCardType uType;
	/// <summary>
	/// Hold reads its goURL to skip library icons. onClick calls its OnIconClick when it is present
	/// and plays the open sound when it is not.
	/// </summary>
	public ButtonController btnController;
    
    /// <summary>
    /// Id of the shown unit. Negative values mean an empty slot everywhere in this class.
    /// </summary>
    public int unitID;
    /// <summary>
    /// Changed only through SelectCard, and only when a selector is attached.
    /// </summary>
    public bool isSelect;
    /// <summary>
    /// Changed only through LockThisCard, and only when a locker is attached. Setup restores it
    /// from the unit's locked flag.
    /// </summary>
    public bool isLock;
    /// <summary>
    /// Set by Setup. It hides the level label, switches unit lookup to synthetic copies, limits
    /// which skill slots show and picks the detail mode in onClick.
    /// </summary>
    public bool isLvOne;
    /// <summary>
    /// When true and the parent has a SelectListPage, a click hands this card to SelectUnitIDs
    /// before any other routing.
    /// </summary>
    public bool isMultiChose;
    /// <summary>
    /// OnDragEnd ignores cards with this flag as drop targets.
    /// </summary>
    public bool isAlly;
    private bool isNoShow;

    /// <summary>
    /// Avatar resolved in Setup. Hold passes it on when it rebuilds the detail card for another
    /// user's unit.
    /// </summary>
    public AvatarObject mAO;

    /// <summary>
    /// Hold uses this both to find the detail page and to open it.
    /// </summary>
    public string unitdetailURL = "/unitdetailpage/";

    /// <summary>
    /// Owner of the shown unit. Empty or equal to the player's UID means the player's own unit. Any
    /// other value makes Setup search the friend, raid and per-user data, and makes Hold rebuild
    /// the detail card for that owner.
    /// </summary>
    public string UID = string.Empty;

    /// <summary>
    /// Returns false whenever no cooldown component is attached, so callers need no null check.
    /// </summary>
    public bool isCoolDown
    {
        get
        {
            if (cooldown != null)
            {
                return cooldown.isCool;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Hex color inserted into NGUI's inline [rrggbb]text[-] markup. SetNextLvStatus and
    /// SetPreStatusTwo use it to mark out-of-range values.
    /// </summary>
    private string OutofRangeColor = "E42217";
    /// <summary>
    /// Tint applied to BGSprite while the card is selected.
    /// </summary>
    private Color SelectedHoverColor = new Color(0.88f, 0.78f, 0.588f, 1f);
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

        if (isCoolDown)
        {
        }
    }

    /// <summary>
    /// Read-only view of the noShow flag last passed to Setup.
    /// </summary>
    public bool IsNoShow
    {
        get
        {
            return isNoShow;
        }
    }

    /// <summary>
    /// Rebuilds the card for a unit id and keeps the object inactive while the data is resolved.
    /// For normal cards the lookup order is: the player's units (when uid is empty or the
    /// player's), then the friend cache, then the raid cache, then GetUserDataWithUID. For levelOne
    /// cards a synthetic unit is built instead. If no unit object is found, the method stops right
    /// after reactivating, and the sections stay as they were (blanked when id &lt; 0 or noShow).
    /// </summary>
    public void Setup(int id, UnitCardType cardType, bool levelOne = false, bool noShow = false, string uid = "", AvatarObject ao = null)
    {
        gameObject.SetActive(false);
        unitID = id;
        isLvOne = levelOne;
        uType = cardType;
        isNoShow = noShow;
        UID = uid;
        // Empty or hidden cards are blanked first, because the drawing branch below fills the
        // sections only for shown units.
        if (id < 0 || isNoShow)
        {
            ResetStatus();
            ResetAbility();
            ResetSkill();
            ResetRestData();
        }
        UIButton btn = GetComponent<UIButton>();
        if (btn != null)
        {
            // Disabling the UIButton makes hidden cards unclickable.
            btn.enabled = !isNoShow;
        }

        if (LvLabel != null)
        {
            LvLabel.gameObject.SetActive(!levelOne);
        }

        UnitDataObject ud = ClientData.GetUnitData(unitID);
        UnitObject uo = null;
        // An explicit ao always wins. Without one, another user's uid looks up that user's avatar,
        // and an empty or own uid falls back to the player's avatar.
        if (ao == null && !string.IsNullOrEmpty(uid) && !uid.Equals(ClientData.instance.UserData.UID))
        {
            ao = ClientData.instance.GetAvatarWithUID(uid);
        }
        else if (ao == null)
        {
            ao = ClientData.instance.AvatarData;
        }
        mAO = ao;
        if (isLvOne)
        {
            // If a library record exists, the unit is shown at the highest level its recorded
            // limit break allows. If there is no record, it is shown at level 1 with no limit.
            UnitLibraryObj library = ClientData.instance.UserData.unitsLibrary.Find((UnitLibraryObj ulo) => { return ulo.id == id; });
            if (library != null)
            {
                uo = GetLvMaxUnitObjectByLimit(unitID, library.maxLimit);
            }
            else
            {
                uo = GetLvOneUnitObject(unitID);
            }
        }
        else
        {
            if (string.IsNullOrEmpty(uid) || uid == ClientData.instance.UserData.UID)
            {
                // Own units are searched only for an empty or own uid; a foreign uid goes straight
                // to the caches.
                uo = ClientData.instance.UserData.units.Find((UnitObject uo_) => { return uo_.id == unitID; });
            }
            if (uo == null && ClientData.instance.friendUserDataCache != null)
            {
                // Every cache entry with a matching UID is scanned and the last one decides uo. A
                // miss in that entry leaves uo null, so the next source is tried.
                foreach (UserDataObject udo in ClientData.instance.friendUserDataCache)
                {
                    if (udo.UID != uid) { continue; }
                    uo = udo.units.Find((UnitObject uo_) => { return uo_.id == unitID; });
                }
            }
            if (uo == null && ClientData.instance.raidUserDataCache != null)
            {
                foreach (UserDataObject udo in ClientData.instance.raidUserDataCache)
                {
                    if (udo.UID != uid) { continue; }
                    uo = udo.units.Find((UnitObject uo_) => { return uo_.id == unitID; });
                }
            }
            // Last fallback for another user's unit when neither cache held it.
            if (uo == null && !string.IsNullOrEmpty(uid))
            {
                UserDataObject udo = ClientData.instance.GetUserDataWithUID(uid);
                if (udo != null)
                {
                    uo = udo.GetUnitObjByID(unitID);
                }
            }
        }
        // The card is reactivated before the null check, so a card whose unit cannot be found
        // stays visible.
        gameObject.SetActive(true);
        if (uo == null) { return; }

        // Shown units get all four sections. Other cards that still resolved a unit get only the
        // masked thumbnail and the star count.
        if (id >= 0 && !isNoShow)
        {
            SetStatus(uo, ud, ao);
            SetAbility(uo);
            SetSkill(uo, ud);
            SetRestData(uo, ud);
        }
        else
        {
            SetupTumb(unitID, ao, true);
            if (Rare != null)
            {
                Rare.star = ud.rare;
                Rare.Modify();
            }
        }

        // ud is read here on both branches.
        SetBorder(ud.rare);

        // 特殊処理開始
        if (Limit != null)
        {
            // The limit widget's parent label is renamed. Level-one cards that are not hidden show
            // the recorded maximum limit break from the library; all other cards show the current
            // limit, which SetRestData fills.
            UILabel uLabel = Limit.transform.parent.GetComponent<UILabel>();
            if (isLvOne && !isNoShow)
            {
                UnitLibraryObj library = ClientData.instance.UserData.GetUnitLibraryObjByID(unitID);
                if (library != null)
                {
                    Limit.limit = library.maxLimit;
                }
                if (uLabel != null) { uLabel.text = Caption.Get("LimitBreakRecord"); }
            }
            else
            {
                if (uLabel != null) { uLabel.text = Caption.Get("LimitBreak"); }
            }
        }

        // The closing steps reset the identity icon, KP label, lock overlay and selection so a
        // reused card carries nothing over from a previous unit. Only the lock state is taken from
        // the unit itself.
        OpenIdentitySprite(false, string.Empty);

        OpenKPLabel(false);
        ShowLocked(false);
        LockThisCard(uo.locked);
        SelectCard(false);
    }

    /// <summary>
    /// Reloads only the thumbnail for the current unitID and leaves the other sections as they are.
    /// </summary>
    public void Refresh()
    {
        unitSprite.Setup(unitID);
    }
    public void ResetName(AvatarObject ao)
    {
        // Does nothing when either the label or the avatar is missing.
        if (NameLabel == null || ao == null) { return; }
        this.NameLabel.text = ao.name;
    }

    public void OpenKPLabel(bool opened)
    {
        if (KPLabel != null)
        {
            KPLabel.gameObject.SetActive(opened);
        }
    }
    public void OpenLimit(bool opened)
    {
        if (Limit != null)
        {
            Limit.gameObject.SetActive(opened);
        }
    }
    /// <summary>
    /// The sprite name "icon_" + identity is assigned even when hiding, which is why Setup can pass
    /// string.Empty.
    /// </summary>
    public void OpenIdentitySprite(bool opened, string identity)
    {
        if (IdentitySprite != null)
        {
            IdentitySprite.gameObject.SetActive(opened);
            IdentitySprite.spriteName = "icon_" + identity;
        }
    }

    /// <summary>
    /// Reloads a thumbnail whose texture has gone missing, and skips empty slots. The player's main
    /// unit is drawn from the avatar data; any other unit is drawn from its id.
    /// </summary>
    public void CheckReloadThumb()
    {
        // 把头像不见的情况排除
        if (unitID >= 0 && unitSprite.texture.mainTexture == null)
        {
            if (UnitDataObject.IsMyMainUnit(this.unitID))
            {
                unitSprite.Setup(ClientData.instance.AvatarData);
            }
            else
            {
                unitSprite.Setup(this.unitID);
            }
        }
    }

    /// <summary>
    /// A positive sec switches the cooldown on; zero or a negative value switches it off.
    /// </summary>
    public void SetCooldown(long sec)
    {
        this.cooldown.SetCoolDown((sec > 0), sec);
    }

    /// <summary>
    /// Without a selector the call is ignored, and isSelect keeps its old value.
    /// </summary>
    public void SelectCard(bool setSelected)
    {
        if (selector == null)
        {
            return;
        }
        isSelect = setSelected;
        selector.SetSelect(isSelect);

        if (BGSprite != null)
        {
            BGSprite.color = isSelect ? SelectedHoverColor : new Color(255f, 255f, 255f);
        }
    }

    /// <summary>
    /// Only toggles whether the lock overlay is shown. LockThisCard is the method that changes
    /// isLock and the lock state.
    /// </summary>
    public void ShowLocked(bool show)
    {
        if (locker == null)
        {
            return;
        }
        locker.SetShow(show);
    }

    public void LockThisCard(bool setLocked)
    {
        if (locker == null)
        {
            return;
        }
        isLock = setLocked;
        locker.SetLock(isLock);
    }

    public void CoolDownThisCard(bool setCooldown, float sec)
    {
        if (cooldown == null)
        {
            return;
        }
        this.cooldown.SetCoolDown(setCooldown, sec);
    }

    /// <summary>
    /// Toggles the panels: if the ability panel is currently visible, SwitchStatus(true) shows the
    /// skills; otherwise the abilities come back. Nothing happens, not even the sound, unless both
    /// panels exist.
    /// </summary>
    public void SwitchAS()
    {
        if (StatusAbility == null || StatusSkill == null)
        {
            return;
        }
        ButtonSFX.ins.Switch();
        SwitchStatus(StatusAbility.activeInHierarchy);
    }

    /// <summary>
    /// Unlike SwitchAS, this method uses both panel references without checking them.
    /// </summary>
    public void SwitchStatus(bool skillvisible)
    {
        StatusAbility.SetActive(!skillvisible);
        StatusSkill.SetActive(skillvisible);
    }

    /// <summary>
    /// The border sprites depend only on rarity. ResetStatus passes 0 to get the low-rarity frames.
    /// </summary>
    public void SetBorder(int rare)
    {
        if (BorderSprite != null)
        {
            BorderSprite.spriteName = GetUnitBorderName(rare);
        }
        if (ElemBorderSprite != null)
        {
            ElemBorderSprite.spriteName = GetElemBorderName(rare);
        }

    }

    /// <summary>
    /// Blanks the eight stat labels that SetAbility fills from the unit's current values.
    /// </summary>
    public void ResetAbility()
    {
        if (HP != null)
        {
            HP.text = string.Empty;
        }
        if (Attack != null)
        {
            Attack.text = string.Empty;
        }
        if (Defence != null)
        {
            Defence.text = string.Empty;
        }
        if (MagicPower != null)
        {
            MagicPower.text = string.Empty;
        }
        if (Dodge != null)
        {
            Dodge.text = string.Empty;
        }
        if (Accuracy != null)
        {
            Accuracy.text = string.Empty;
        }
        if (CriticalHit != null)
        {
            CriticalHit.text = string.Empty;
        }
        if (Move != null)
        {
            Move.text = string.Empty;
        }
    }

    /// <summary>
    /// Each label gets the text of the UnitObject getter for its stat; missing labels are skipped.
    /// </summary>
    public void SetAbility(UnitObject uo)
    {
        if (uo == null)
        {
            Debug.LogError("UnitObject is null?!!!!!");
            return;
        }
        if (HP != null)
        {
            HP.text = uo.GetHp().ToString();
        }
        if (Attack != null)
        {
            Attack.text = uo.GetAttack().ToString();
        }
        if (Defence != null)
        {
            Defence.text = uo.GetDefence().ToString();
        }
        if (MagicPower != null)
        {
            MagicPower.text = uo.GetMagicPower().ToString();
        }
        if (Dodge != null)
        {
            Dodge.text = uo.GetDodge().ToString();
        }
        if (Accuracy != null)
        {
            Accuracy.text = uo.GetHitRate().ToString();
        }
        if (CriticalHit != null)
        {
            CriticalHit.text = uo.GetCritHit().ToString();
        }
        if (Move != null)
        {
            Move.text = uo.GetMove().ToString();
        }
    }

    /// <summary>
    /// Classifies growth from the mean of the seven curve values; Move has no curve. A mean above
    /// 1.33 gives the first label, below 0.67 the second, and anything in between the third.
    /// Example: curves 2,2,1,1,1,1,1 sum to 9, and 9/7 ≈ 1.29 gives the third label. A null udo
    /// blanks the label.
    /// </summary>
    public void SetAbilityType(UnitDataObject udo)
    {
        if (AbilityTypeLabel == null)
        {
            return;
        }
        if (udo == null)
        {
            AbilityTypeLabel.text = string.Empty;
            return;
        }
        float avg = 0f;
        avg = ((float)udo.curveHP + (float)udo.curveAtk + (float)udo.curveDef + (float)udo.curveMag + (float)udo.curveDod + (float)udo.curveHit + (float)udo.curveCri) / 7f;
        if (avg > 1.33f)
        {
            AbilityTypeLabel.text = "早熟型";
        }
        else if (avg < 0.67f)
        {
            AbilityTypeLabel.text = "晚成型";
        }
        else
        {
            AbilityTypeLabel.text = "平均型";
        }
    }

    /// <summary>
    /// Blanks all three skill slots through SetSkillLabel with element -1, which also hides their
    /// element icons.
    /// </summary>
    public void ResetSkill()
    {
        if (PSkill != null)
        {
            PSkill.text = string.Empty;
        }

        SetSkillLabel(Skill1, Skill1Number, Skill1Element, string.Empty, string.Empty, -1, skillEquipColor);
        SetSkillLabel(Skill2, Skill2Number, Skill2Element, string.Empty, string.Empty, -1, skillEquipColor);
        SetSkillLabel(Skill3, Skill3Number, Skill3Element, string.Empty, string.Empty, -1, skillEquipColor);
    }

    /// <summary>
    /// Slot n shows the unit data's nth fixed skill when one exists, and otherwise the unit's own
    /// equipped skill; CheckSkill is told which of the two it is. Example: with one fixed skill,
    /// slot 1 shows fixedSkill[0] as fixed, while slots 2 and 3 show uo.skill2 and uo.skill3.
    /// </summary>
    public void SetSkill(UnitObject uo, UnitDataObject dataObj)
    {
        if (uo == null)
        {
            Debug.LogError("UnitObject is null?!!!!!");
            return;
        }
        if (dataObj == null)
        {
            Debug.LogError("UnitDataObject is null?!!!!!");
            return;
        }

        int skill1 = dataObj.fixedSkill.Count > 0 ? dataObj.fixedSkill[0] : uo.skill1;
        int skill2 = dataObj.fixedSkill.Count > 1 ? dataObj.fixedSkill[1] : uo.skill2;
        int skill3 = dataObj.fixedSkill.Count > 2 ? dataObj.fixedSkill[2] : uo.skill3;
        CheckSkill(skill1, dataObj.fixedSkill.Count > 0, Skill1, Skill1Number, Skill1Element, uType);
        CheckSkill(skill2, dataObj.fixedSkill.Count > 1, Skill2, Skill2Number, Skill2Element, uType);
        CheckSkill(skill3, dataObj.fixedSkill.Count > 2, Skill3, Skill3Number, Skill3Element, uType);
        if (PSkill != null)
        {
            PSkill.text = Caption.Get("P_Skill_" + dataObj.passiveSkill);
        }

        // LevelOne cards show only the slots backed by fixed skills; in the example above, slots 2
        // and 3 would be hidden. Every other card shows all three slots.
        OpenSkill(Skill1Obj, isLvOne ? dataObj.fixedSkill.Count > 0 : true);
        OpenSkill(Skill2Obj, isLvOne ? dataObj.fixedSkill.Count > 1 : true);
        OpenSkill(Skill3Obj, isLvOne ? dataObj.fixedSkill.Count > 2 : true);
    }

    private void OpenSkill(GameObject skillObj, bool open)
    {
        if (skillObj != null)
        {
            skillObj.SetActive(open);
        }
    }

    /// <summary>
    /// Empties every status text, hides the element icon, and sets the stars and border to rarity
    /// 0. unitSprite is used without a null check, so every card calling this needs one.
    /// </summary>
    public void ResetStatus()
    {
        unitSprite.Clear();
        if (NameLabel != null)
        {
            NameLabel.text = string.Empty;
        }
        if (LvLabel != null)
        {
            LvLabel.text = string.Empty;
        }
        if (ClassLabel != null)
        {
            ClassLabel.text = string.Empty;
        }
        if (ElementLabel != null)
        {
            ElementLabel.text = string.Empty;
        }
        if (ElementSprite != null)
        {
            ElementSprite.gameObject.SetActive(false);
        }
        if (Rare != null)
        {
            Rare.star = 0;
            Rare.Modify();
        }
        if (NameTitleLabel != null)
        {
            NameTitleLabel.text = string.Empty;
        }
        SetBorder(0);
    }

    

    /// <summary>
    /// The player's main unit is drawn from the avatar. Any other unit is drawn from its id, and
    /// its quest count label is hidden. masked only toggles the question-mark overlay.
    /// </summary>
    private void SetupTumb(int id, AvatarObject ao, bool masked)
    {
        if (UnitDataObject.IsMyMainUnit(id))
        {
            unitSprite.Setup(ao);
        }
        else
        {
            unitSprite.Setup(id);
            if (QuestCountLabel != null)
            {
                QuestCountLabel.gameObject.SetActive(false);
            }
        }
        OpenQuestionMark(masked);
    }

    public void OpenQuestionMark(bool opened)
    {
        if (NoShowSprite != null)
        {
            NoShowSprite.gameObject.SetActive(opened);
        }
    }

    /// <summary>
    /// Passing true hides the experience label and bar; passing false shows them.
    /// </summary>
    public void CloseNoUseAtLibrary(bool closed)
    {
        if (ExpLabel != null)
        {
            ExpLabel.gameObject.SetActive(!closed);
        }
        if (ExpProgressBar != null)
        {
            ExpProgressBar.gameObject.SetActive(!closed);
        }
    }

    /// <summary>
    /// Fills the status section from the live unit (name, level, class, element, title) and from
    /// the unit data (stars, growth type). Both arguments must be non-null; otherwise it logs and
    /// stops before changing anything. The thumbnail is always drawn unmasked here.
    /// </summary>
    public void SetStatus(UnitObject uo, UnitDataObject dataObj, AvatarObject ao)
    {
        if (uo == null)
        {
            Debug.LogError("UnitObject is null?!!!!!");
            return;
        }
        if (dataObj == null)
        {
            Debug.LogError("UnitDataObject is null ?!!!!!");
            return;
        }
        SetupTumb(unitID, ao, false);

        if (NameLabel != null)
        {
            NameLabel.text = uo.GetLocalName(ao);
        }
        if (LvLabel != null)
        {
            LvLabel.text = "Lv." + uo.GetLv();
        }
        if (ClassLabel != null)
        {
            ClassLabel.text = Caption.Get("class_" + uo.GetClass());
        }
        if (ElementLabel != null)
        {
            ElementLabel.text = Caption.Get("Element_" + uo.GetElement());
        }
        if (ElementSprite != null)
        {
            // GetElementSpriteName returns an empty string only for -1. In that case the icon is
            // hidden rather than left showing the previous element.
            string elemSpriteName = GetElementSpriteName(uo.GetElement());
            if (!string.IsNullOrEmpty(elemSpriteName))
            {
                ElementSprite.spriteName = elemSpriteName;
            }
            ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(elemSpriteName));
        }
        if (Rare != null)
        {
            Rare.star = dataObj.rare;
            Rare.Modify();
        }
        if (NameTitleLabel != null)
        {
            // The main unit uses one shared title caption; every other unit has a title caption
            // keyed by its id.
            if(UnitDataObject.IsMyMainUnit(unitID))
            {
                NameTitleLabel.text = Caption.Get("title_my_unit");
            }
            else
            {
                NameTitleLabel.text = Caption.Get("title_" + unitID);
            }
        }

        SetAbilityType(dataObj);
    }

    /// <summary>
    /// Blanks everything SetRestData fills: maximum level, experience, limit count, move type and
    /// KP.
    /// </summary>
    public void ResetRestData()
    {
        if (MaxLvLabel != null)
        {
            MaxLvLabel.text = string.Empty;
        }
        if (ExpProgressBar != null)
        {
            ExpProgressBar.value = 0;
        }
        if (ExpLabel != null)
        {
            ExpLabel.text = string.Empty;
        }
        if (Limit != null)
        {
            Limit.limit = 0;
        }
        if (MoveTypeLabel != null)
        {
            MoveTypeLabel.text = string.Empty;
        }
        if (KPLabel != null)
        {
            KPLabel.text = string.Empty;
        }
    }

    public void SetRestData(UnitObject uo, UnitDataObject dataObj)
    {
        if (MaxLvLabel != null)
        {
            // The displayed cap grows by five per limit break. Example: levelCap 40 with limit 2
            // shows 50. SetPreStatus uses the same formula.
            MaxLvLabel.text = (dataObj.levelCap + uo.limit * 5).ToString();
        }

        if (ExpProgressBar != null)
        {
            // Both the bar and the label below use the unit's current level to get the gap, so the
            // bar shows GetExp as a fraction of that gap.
            ExpProgressBar.value = (float)uo.GetExp() / (float)uo.GetExpGapToNextLv(uo.GetLv());
        }
        if (ExpLabel != null)
        {
            ExpLabel.text = uo.GetExp().ToString() + "/" + uo.GetExpGapToNextLv(uo.GetLv()).ToString();
        }

        if (Limit != null)
        {
            Limit.limit = uo.limit;
        }

        if (MoveTypeLabel != null)
        {
            // The move type comes from the class data of the unit data's class, not from the live
            // unit.
            ClassObject cls = ClientData.instance.GetClassData(dataObj._class);
            MoveTypeLabel.text = Caption.Get("MovingType_" + cls.type);
        }

        if (KPLabel != null)
        {
            KPLabel.text = uo.GetKP().ToString() + "KP";
        }
    }

    /// <summary>
    /// Looks up the player's data for unitID. It returns false and leaves the widgets alone if
    /// either record is missing, or if the level derived from the unit's exp is already at or above
    /// GetMaxLv. Otherwise it draws the abilities and level label for that derived level and
    /// returns true.
    /// </summary>
    public bool InitPreData()
    {
        UnitDataObject data = ClientData.GetUnitData(unitID);
        UnitObject uo = ClientData.instance.GetUnit(unitID);
        if (data == null || uo == null) { Debug.LogWarning("null -> unitID: " + unitID + ", UnitDataObject: " + data + ", UnitObject: " + uo); return false; }

        bool ok = uo.GetLevel(uo.exp) < uo.GetMaxLv();
        if (ok)
        {
            SetNextLvStatus(data, uo, uo.GetLevel(uo.exp));

        }

        return ok;
    }

    /// <summary>
    /// GetLevelExp turns predicLV into an experience value, and SetPreAbility turns that value back
    /// into a level for the stat formulas. When outOfRange is set, the label shows the unit's
    /// maximum level in the out-of-range color instead of predicLV.
    /// </summary>
    public void SetNextLvStatus(UnitDataObject udo, UnitObject uo, int predicLV, bool outOfRange = false)
    {
        int finalExp = uo.GetLevelExp(predicLV);

        SetPreAbility(finalExp, udo, uo);
        if (LvLabel != null)
        {
            if (outOfRange)
            {
                LvLabel.text = "Lv.[" + this.OutofRangeColor + "]" + uo.GetMaxLv() + "[-]";
            }
            else
            {

                LvLabel.text = "Lv." + predicLV;
            }
        }

    }

    /// <summary>
    /// Draws a full preview for an expected experience total, in this order: status, then the
    /// experience bar and limit data, then the stats and level label. All three steps use the unit
    /// found by unitID in the player's data. If either record is missing, it warns and draws
    /// nothing.
    /// </summary>
    public void SetPreData(int expectExp, bool OutofRange)
    {
        UnitDataObject data = ClientData.GetUnitData(unitID);
        UnitObject uo = ClientData.instance.GetUnit(unitID);
        if (data == null || uo == null) { Debug.LogWarning("UnitDataObject : " + data + ", UnitObject : " + uo); return; }

        SetPreStatus(expectExp, data, uo);
        SetPreStatusTwo(expectExp, data, uo, OutofRange);

        SetNextLvStatus(data, uo, uo.GetLevel(expectExp), OutofRange);
    }

    // エキスポイントを使用した時の数値変化
    public void SetPreAbility(int finalExp, UnitDataObject data, UnitObject uo)
    {
        // UnitNumericalData recomputes each stat from the data's maximum value and growth curve at
        // the level that finalExp reaches, so the labels show the predicted level rather than the
        // current stats. Move keeps the unit's current value.
        if (HP != null)
        {
            HP.text = UnitNumericalData.getNewHp(data.maxHP, (UnitNumericalData.TalentType)data.curveHP, uo.GetLevel(finalExp)).ToString();
        }
        if (Attack != null)
        {
            Attack.text = UnitNumericalData.getNewAtk(data.maxAtk, (UnitNumericalData.TalentType)data.curveAtk, uo.GetLevel(finalExp)).ToString();
        }
        if (Defence != null)
        {
            Defence.text = UnitNumericalData.getNewDef(data.maxDef, (UnitNumericalData.TalentType)data.curveDef, uo.GetLevel(finalExp)).ToString();
        }
        if (MagicPower != null)
        {
            MagicPower.text = UnitNumericalData.getNewMp(data.maxMag, (UnitNumericalData.TalentType)data.curveMag, uo.GetLevel(finalExp)).ToString();
        }
        if (Dodge != null)
        {
            Dodge.text = UnitNumericalData.getNewDod(data.maxDod, (UnitNumericalData.TalentType)data.curveDod, uo.GetLevel(finalExp)).ToString();
        }
        if (Accuracy != null)
        {
            Accuracy.text = UnitNumericalData.getNewHit(data.maxHit, (UnitNumericalData.TalentType)data.curveHit, uo.GetLevel(finalExp)).ToString();
        }
        if (CriticalHit != null)
        {
            CriticalHit.text = UnitNumericalData.getNewCrt(data.maxCri, (UnitNumericalData.TalentType)data.curveCri, uo.GetLevel(finalExp)).ToString();
        }
        if (Move != null)
        {
            Move.text = uo.GetMove().ToString();
        }

    }

    // エキスポイントを使用した場合のが変化した場合の変化があるもの
    // 名前 ・クラス・属性・スキルなどの詳細ない表示
    public void SetPreStatus(int finalExp, UnitDataObject dataObj, UnitObject uo, AvatarObject ao = null)
    {
        // ao defaults to the player's avatar. It matters only for the main unit's thumbnail and
        // for the name.
        if (ao == null)
        {
            ao = ClientData.instance.AvatarData;
        }
        // Unlike SetStatus, this path also fills MaxLvLabel and the border, and leaves the level
        // label and growth type to the other preview calls.
        if (UnitDataObject.IsMyMainUnit(unitID))
        {
            unitSprite.Setup(ao);
            if (NameTitleLabel != null)
            {
                NameTitleLabel.text = Caption.Get("title_my_unit");
            }
        }
        else
        {
            unitSprite.Setup(unitID);

            if (NameTitleLabel != null)
            {
                NameTitleLabel.text = Caption.Get("title_" + unitID);
            }
        }
        if (NameLabel != null)
        {
            NameLabel.text = uo.GetLocalName(ao);
        }
        if (MaxLvLabel != null)
        {
            MaxLvLabel.text = (dataObj.levelCap + uo.limit * 5).ToString();
        }
        if (ClassLabel != null)
        {
            ClassLabel.text = Caption.Get("class_" + uo.GetClass());
        }
        if (ElementLabel != null)
        {
            ElementLabel.text = Caption.Get("Element_" + uo.GetElement());
        }
        if (ElementSprite != null)
        {
            string elemspriteName = GetElementSpriteName(uo.GetElement());
            if (!string.IsNullOrEmpty(elemspriteName))
            {
                ElementSprite.spriteName = elemspriteName;
            }
            ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(elemspriteName));
        }
        if (Rare != null)
        {
            Rare.star = dataObj.rare;
            Rare.Modify();
        }

        SetBorder(dataObj.rare);
    }

    // エキスポイントを使用した場合のが変化した場合の変化があるもの
    // 名前 ・クラス・属性・スキルなどの詳細ない表示
    public void SetPreStatusTwo(int finalExp, UnitDataObject dataObj, UnitObject uo, bool OutofRange)
    {
        // Splits the predicted total into level progress: preexp is the part above the start of
        // preLv, and needexp is the gap to the next level. Example: finalExp 1500,
        // GetLevelExp(preLv) 1200 and a gap of 600 give preexp 300, a half-full bar and the label
        // "300/600".
        int preLv = uo.GetLevel(finalExp);
        int preexp = (finalExp - uo.GetLevelExp(preLv));
        int needexp = uo.GetExpGapToNextLv(uo.GetLevel(finalExp));
        if (ExpProgressBar != null)
        {

            ExpProgressBar.value = (float)preexp / (float)needexp;
        }
        if (ExpLabel != null)
        {
            // When out of range, the earned part shows as a colored 0, and the gap is still
            // appended after the slash.
            if (OutofRange)
            {
                ExpLabel.text = "[" + OutofRangeColor + "]0[-]";
            }
            else
            {

                ExpLabel.text = preexp.ToString();
            }
            ExpLabel.text += "/" + needexp;
        }

        if (Limit != null)
        {
            Limit.limit = uo.limit;
        }

        if (MoveTypeLabel != null)
        {
            ClassObject cls = ClientData.instance.GetClassData(dataObj._class);
            MoveTypeLabel.text = Caption.Get("MovingType_" + cls.type);
        }

    }

    /// <summary>
    /// Routes a click by host page, and the first match wins. Multi-select lists collect this card.
    /// The teammate-change and key lists pick it. The experience-book list closes itself and opens
    /// the upgrade page. A raid waiting page takes the card. Otherwise the detail page is prepared
    /// (fulldetail for levelOne cards, fullForTeam for others), and OnIconClick or the open sound
    /// follows; this method never calls GoURL for the detail page.
    /// </summary>
    public void onClick()
    {
		SelectListPage selectListPage = parent.GetComponent<SelectListPage>();
        if (isMultiChose && selectListPage != null)
        {
			selectListPage.SelectUnitIDs(this);
            return;
        }
		if (selectListPage != null && selectListPage.URL.Equals("/changeteammatepage/"))
		{
			selectListPage.SelectUnit(unitID);
			return;
		}
		if (selectListPage != null && selectListPage.URL.Equals("/useexpbookpage/"))
		{
			UIFrameManager.CloseURL(selectListPage.URL);
			// The unit id is appended to the upgrade page URL as its last path segment.
			UIFrameManager.GoURL("/expbookupgradepage/" + unitID);
			return;
		}
		if (selectListPage != null && selectListPage.URL.Equals("/usekeypage/"))
		{
			selectListPage.SelectUnit(this);
			return;
		}
		
		RaidWaitingPage raidWaitingPage = parent.GetComponent<RaidWaitingPage>();
		if (raidWaitingPage != null)
		{
			raidWaitingPage.SelectUnit(this);
			return;
		}
		
        UIFramePage detailpage = UIFrameManager.GetPageFromURL("/unitdetailpage/");
        UnitDetailPage uDetail = detailpage.GetComponent<UnitDetailPage>();
        if (isLvOne && uDetail != null)
        {
            uDetail.Setup(this.unitID, UnitCardType.fulldetail, isLvOne);
        }
        else if (!isLvOne && uDetail != null)
        {
            uDetail.Setup(this.unitID, UnitCardType.fullForTeam, isLvOne);
        }
        if (btnController != null)
        {
	        btnController.OnIconClick();
        }
        else
        {
            ButtonSFX.ins.Open();
        }
    }

    /// <summary>
    /// Set by a drag or a release so that a pending hold does not open the detail page.
    /// </summary>
    bool nullifyHold;
    /// <summary>
    /// On the team edit or deploy page, the first drag of a card with a valid id shows the page's
    /// shared dragging card as this unit's head. It also blanks this card, so the slot looks empty
    /// while the card moves. Later drag events change nothing because the dragging card is already
    /// active.
    /// </summary>
    void OnDrag()
    {
        nullifyHold = true;
        if (parent != null)
        {
            DraggingUnitCard dragCard = null;
            if (parent.URL.Contains("/editteampage"))
            {
                EditTeamPage page = parent.GetComponent<EditTeamPage>();
                dragCard = page.draggingUnitCard;
            }
            else if (parent.GetComponent<DeployPage>())
            {
                DeployPage page = parent.GetComponent<DeployPage>();
                dragCard = page.draggingUnitCard;
            }
            if (dragCard != null && this.unitID > -1 && !dragCard.gameObject.activeSelf)
            {
                dragCard.Setup(this.unitID, UnitCardType.onlyhead);
                dragCard.gameObject.SetActive(true);

                ResetStatus();
                ResetAbility();
                ResetSkill();
                ResetRestData();
            }
        }
    }

    /// <summary>
    /// Finishes a drag begun in OnDrag. If the dragging card is active, it is hidden. If the
    /// release lands on another UnitsCard that is not an ally, the list from GetTeamList(-1) is
    /// edited, then DragSwapCard runs and the cards of the current tab are redrawn. The edit-team
    /// and deploy branches do the same work against their own page.
    /// </summary>
    void OnDragEnd()
    {
        if (parent != null)
        {
            if (parent.URL.Contains("/editteampage"))
            {
                EditTeamPage page = parent.GetComponent<EditTeamPage>();
                if (page.draggingUnitCard.gameObject.activeSelf)
                {
                    page.draggingUnitCard.gameObject.SetActive(false);

                    bool swapData = false; // 是否swap拖曳前和拖曳后的队伍
                    if (UICamera.hoveredObject != null) // 发现拖曳后有icon
                    {
                        UnitsCard unitCard = UICamera.hoveredObject.GetComponent<UnitsCard>();
                        if (unitCard != null && !unitCard.isAlly)
                        {
                            int otherTeamIdx = page.Teammates.GetTeammateIdx(unitCard);
                            int targetTeamIdx = page.Teammates.GetTeammateIdx(this);
                            var teams = ClientData.instance.UserData.GetTeamList(-1);

                            // 是board区域
                            if (otherTeamIdx >= teams.Count)
                            {
                                // Dropping past the end of the list moves the dragged entry to the
                                // end. Example: teams [10, 20, 30], target 0, other 5; Add gives
                                // [10, 20, 30, 10] and RemoveAt(0) gives [20, 30, 10]. Adding
                                // before removing keeps targetTeamIdx pointing at the original
                                // entry.
                                teams.Add(teams[targetTeamIdx]);
                                teams.RemoveAt(targetTeamIdx);
                            }
                            // 不是board区域
                            else
                            {
                                // Otherwise the slots exchange: this card's unitID goes into the
                                // other slot and that slot's old value into this card's slot.
                                // swapData tells DragSwapCard that a swap happened.
                                int temp = teams[otherTeamIdx];
                                teams[otherTeamIdx] = unitID;
                                teams[targetTeamIdx] = temp;
                                swapData = true;
                            }
                        }
                    }

                    page.Teammates.DragSwapCard(swapData);
                    page.Teammates.RefreshCards(page.TeamSwitcher.TabIdx);
                }
            }
            else if (parent.GetComponent<DeployPage>())
            {
                DeployPage page = parent.GetComponent<DeployPage>();
                if (page.draggingUnitCard.gameObject.activeSelf)
                {
                    page.draggingUnitCard.gameObject.SetActive(false);

                    bool swapData = false; // 是否swap拖曳前和拖曳后的队伍
                    if (UICamera.hoveredObject != null) // 发现拖曳后有icon
                    {
                        UnitsCard unitCard = UICamera.hoveredObject.GetComponent<UnitsCard>();
                        if (unitCard != null && !unitCard.isAlly)
                        {
                            int otherTeamIdx = page.Teammates.GetTeammateIdx(unitCard);
                            int targetTeamIdx = page.Teammates.GetTeammateIdx(this);
                            var teams = ClientData.instance.UserData.GetTeamList(-1);

                            // 是board区域
                            if (otherTeamIdx >= teams.Count)
                            {
                                // Same move-to-end edit as in the edit-team branch; swapData stays
                                // false.
                                teams.Add(teams[targetTeamIdx]);
                                teams.RemoveAt(targetTeamIdx);
                            }
                            // 不是board区域
                            else
                            {
                                // Same exchange as in the edit-team branch.
                                int temp = teams[otherTeamIdx];
                                teams[otherTeamIdx] = unitID;
                                teams[targetTeamIdx] = temp;
                                swapData = true;
                            }
                        }
                    }

                    page.Teammates.DragSwapCard(swapData);
                    page.Teammates.RefreshCards(page.TeamSwitcher.TabIdx);
                }
            }
        }
    }

    /// <summary>
    /// Start time of the current press, or float.MaxValue when no press is pending.
    /// </summary>
    float pressedOn = float.MaxValue;
    /// <summary>
    /// On press down, records the time, re-arms the hold, starts OnHoldCoroutine, and moves the
    /// page's dragging card onto this card so a following drag starts from here. On release,
    /// nullifyHold and the reset of pressedOn keep a waiting coroutine from calling Hold.
    /// </summary>
    void OnPress(bool pressedDown)
    {
        StopCoroutine("OnHoldCoroutine");

        if (pressedDown)
        {
            // Unscaled real time, the same clock OnHoldCoroutine compares against.
            pressedOn = Time.realtimeSinceStartup;

            nullifyHold = false;
            StartCoroutine(OnHoldCoroutine());

            if (parent != null)
            {
                DraggingUnitCard dragCard = null;
                if (parent.URL.Contains("/editteampage"))
                {
                    EditTeamPage page = parent.GetComponent<EditTeamPage>();
                    dragCard = page.draggingUnitCard;
                }
                else if (parent.GetComponent<DeployPage>())
                {
                    DeployPage page = parent.GetComponent<DeployPage>();
                    dragCard = page.draggingUnitCard;
                }
                if (dragCard != null)
                {
                    // The card's position is taken as the sum of its own, its parent's and its
                    // grandparent's local positions. This needs the card to sit at least two
                    // levels below another transform.
                    dragCard.transform.localPosition = transform.localPosition + transform.parent.localPosition + transform.parent.parent.localPosition;
                }
            }
        }
        else
        {
            nullifyHold = true;
            pressedOn = float.MaxValue;
        }
    }

    /// <summary>
    /// Waits frame by frame until holdThreshold seconds have passed since pressedOn, then calls
    /// Hold unless a drag or release set nullifyHold. Once pressedOn is float.MaxValue, the elapsed
    /// time stays negative, so no Hold follows from that wait.
    /// </summary>
    IEnumerator OnHoldCoroutine()
    {
        while (Time.realtimeSinceStartup - pressedOn <= holdThreshold)
        {
            yield return null;
        }

        if (nullifyHold)
        {
            yield break;
        }

        Hold();

        pressedOn = float.MaxValue;
    }

    /// <summary>
    /// Opens the detail page for this unit in onHold mode. It returns first for empty slots, for
    /// library icons whose button URL contains "/forlibrary", and for cards on a shop page. For
    /// another user's unit, the detail page's card is set up again with that UID and the avatar
    /// from Setup, so that card resolves the unit from the owner's data.
    /// </summary>
    public void Hold()
    {
        if (unitID < 0)
        {
            return;
        }

		if (btnController != null && btnController.goURL.Contains("/forlibrary"))
		{
			return;
		}
		
        if (parent != null && parent.positionURL.Contains("/shoppage"))
        {
            return;
        }
        
        UIFramePage detailpage = UIFrameManager.GetPageFromURL(unitdetailURL);
        UnitDetailPage uDetail = detailpage.GetComponent<UnitDetailPage>();
        if (uDetail != null)
        {
            uDetail.Setup(this.unitID, UnitCardType.onHold, this.isLvOne);
            if (!string.IsNullOrEmpty(UID) && !UID.Equals(ClientData.instance.UserData.UID))
            {
                uDetail.unit.Setup(unitID, UnitCardType.fullForTeam, false, false, UID, mAO);
            }
        }

        UIFrameManager.GoURL(unitdetailURL);
    }

    /// <summary>
    /// Opaque tint for skills the player has in stock.
    /// </summary>
    private static Color skillEquipColor = new Color(1f, 1f, 1f, 1f);
    /// <summary>
    /// Tint for skills fixed by the unit data.
    /// </summary>
    private static Color skillFixColor = new Color(0.997f, 0.997f, 0.5f, 1f);
    /// <summary>
    /// Translucent tint (alpha 0.68) for empty slots and for skills the player has none of.
    /// </summary>
    private static Color skillBadColor = new Color(1f, 1f, 1f, 0.68f);
    /// <summary>
    /// Works out the name, count text, element and tint for one skill slot and hands them to
    /// SetSkillLabel. Fixed skills get the fix tint and show the FixedSkill caption only on
    /// fullForTeam and onHold cards. Other skills show "x" and the player's stock from GetSkillNum,
    /// dimmed when it is zero. A negative id shows a placeholder (ChangeNewSkill on fullForTeam
    /// cards, Skill_None elsewhere) with no element icon.
    /// </summary>
    public static void CheckSkill(int skillID, bool isFixed, UILabel name, UILabel num, UISprite elem, UnitCardType cardType)
    {
        string sName = string.Empty;
        string sNum = string.Empty;
        int sElem = -1;
        Color sColor = skillEquipColor;

        if (skillID >= 0)
        {
            sName = Caption.Get("Skill_" + skillID);
            if (isFixed)
            {
                if (cardType == UnitCardType.fullForTeam || cardType == UnitCardType.onHold)
                {
                    sNum = Caption.Get("FixedSkill");
                }
                else
                {
                    sNum = string.Empty;
                }
                sColor = skillFixColor;
            }
            else
            {
                sNum = "x" + ClientData.instance.GetSkillNum(skillID);
                if (ClientData.instance.GetSkillNum(skillID) > 0)
                {
                    sColor = skillEquipColor;
                }
                else
                {
                    sColor = skillBadColor;
                }
            }
            
            Skill skill = Skill.GetSkill(skillID);
            // An unknown skill id logs an error and returns before SetSkillLabel, so the slot
            // keeps its previous text.
            if (skill == null)
            {
                Debug.LogError("Bad skill ID:"+skillID);
                return;
            }
            sElem = skill.Element;
        }
        else
        {
            if (cardType == UnitCardType.fullForTeam)
            {
                sName = Caption.Get("ChangeNewSkill");
            }
            else
            {
                sName = Caption.Get("Skill_None");
            }
            sNum = string.Empty;
            sColor = skillBadColor;
            sElem = -1;
        }
        SetSkillLabel(name, num, elem, sName, sNum, sElem, sColor);
    }

    /// <summary>
    /// Writes one slot. The element icon is hidden when GetElementSpriteName gives an empty name,
    /// which happens only for -1.
    /// </summary>
    public static void SetSkillLabel(UILabel name, UILabel num, UISprite elem, string sName, string sNum, int sElem, Color sColor)
    {
        if (name != null)
        {
            name.text = sName;
            name.color = sColor;
        }
        if (num != null)
        {
            num.text = sNum;
            num.color = sColor;
        }
        if (elem != null)
        {
            string elemSpriteName = GetElementSpriteName(sElem);
            if (!string.IsNullOrEmpty(elemSpriteName))
            {
                elem.spriteName = elemSpriteName;
            }
            elem.gameObject.SetActive(!string.IsNullOrEmpty(elemSpriteName));
        }
    }

    /// <summary>
    /// Builds a level-1 copy of the unit from static data; limit defaults to 0.
    /// </summary>
    public static UnitObject GetLvOneUnitObject(int unitID, int limit = 0)
    {
        UnitObject uo = CreateUnitObjectLvLimit(unitID, 1, limit);
        return uo;
    }

    /// <summary>
    /// Builds a copy at the highest level its rarity and limit break allow. The cap is 30, plus 10
    /// for each of rarities 3, 4 and 5 reached, plus 5 per limit. Example: rarity 4 with limit 2
    /// gives 30 + 10 + 10 + 10 = 60, while rarity 2 with limit 0 stays at 30.
    /// </summary>
    public static UnitObject GetLvMaxUnitObjectByLimit(int unitID, int limit)
    {
        UnitDataObject data = ClientData.GetUnitData(unitID);
        int lvCap = 30;
        if (data.rare >= 3)
        {
            lvCap += 10;
        }
        if (data.rare >= 4)
        {
            lvCap += 10;
        }
        if (data.rare >= 5)
        {
            lvCap += 10;
        }
        lvCap += limit * 5;

        UnitObject uo = CreateUnitObjectLvLimit(unitID, lvCap, limit);
        return uo;
    }

    /// <summary>
    /// Creates a UnitObject from static data at level lv. It returns null for an unknown id, an lv
    /// below 1 or a negative limit. The skill slots take the data's fixed skills in order, with -1
    /// where there is none, and the owner id is empty.
    /// </summary>
    public static UnitObject CreateUnitObjectLvLimit(int unitID, int lv, int limit)
    {
        UnitObject uo = new UnitObject();
        UnitDataObject data = ClientData.GetUnitData(unitID);
        if (data == null)
        {
            return null;
        }
        if (lv < 1)
        {
            return null;
        }
        if (limit < 0)
        {
            return null;
        }

        uo.id = data.id;
        uo.lv = lv;
        uo.name = data.name;
        if (data.fixedSkill.Count > 0)
        {
            uo.skill1 = data.fixedSkill[0];
        }
        else
        {
            uo.skill1 = -1;
        }
        if (data.fixedSkill.Count > 1)
        {
            uo.skill2 = data.fixedSkill[1];
        }
        else
        {
            uo.skill2 = -1;
        }
        if (data.fixedSkill.Count > 2)
        {
            uo.skill3 = data.fixedSkill[2];
        }
        else
        {
            uo.skill3 = -1;
        }
        uo.userID = string.Empty;
        uo.limit = limit;
        uo.exp = 0;
        // Experience is the sum of the per-level amounts on the unit's experience curve for levels
        // 1 to lv - 1. So lv 1 gives 0, and lv 3 gives the amounts for levels 1 and 2.
        for (int i = 1; i < lv; i++)
        {
            uo.exp += ClientData.GetLevelInfo(i).expType[data.curveExp];
        }
        return uo;
    }

    /// <summary>
    /// Maps element ids 1 to 6 to icons 00 to 05. It returns an empty string for -1, and callers
    /// then hide the icon. Every other value, including 0, gives icon 06.
    /// </summary>
    public static string GetElementSpriteName(int origin)
    {
        if (origin == 1)
        {
            return "property_icon_00";
        }
        else if (origin == 2)
        {
            return "property_icon_01";
        }
        else if (origin == 3)
        {
            return "property_icon_02";
        }
        else if (origin == 4)
        {
            return "property_icon_03";
        }
        else if (origin == 5)
        {
            return "property_icon_04";
        }
        else if (origin == 6)
        {
            return "property_icon_05";
        }
        else if (origin == -1)
        {
            return string.Empty;
        }
        else
        {
            return "property_icon_06";
        }
    }

    /// <summary>
    /// Rarity below 3 gets one frame and rarity 3 or above gets the other. GetElemBorderName and
    /// GetCircleBorderName split at the same point.
    /// </summary>
    public static string GetUnitBorderName(int rare)
    {
        return (rare < 3) ? "box_role_00" : "box_role_01";
    }

    public static string GetElemBorderName(int rare)
    {
        return (rare < 3) ? "box_role_05" : "box_role_02";
    }

    public static string GetCircleBorderName(int rare )
    {
        return (rare < 3) ? "box_role_04" : "box_role_03";
    }
}
