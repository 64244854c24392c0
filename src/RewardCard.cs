/*
 * Shows one reward, which may be an item, a unit, a skill or another currency-like type, as a
 * daily login calendar cell, an info popup, or a plain reward entry. The five-argument Setup hides
 * every visual, stores the type, ID, amount and day, and fills the day title. It then shows only
 * the widget that matches the type and picks the cell background by comparing its day with the
 * login reward counter. Calendar cells pass their data to InfoTarget, another RewardCard in info
 * mode, which hides itself when clicked.
 */
using UnityEngine;
using System;

public class RewardCard : MonoBehaviour
{
    public DailyRewardPage parent;

    public RewardCard InfoTarget;

    public UILabel DayLabel;
    public UILabel NameLabel;
    public UILabel NumLabel;
    public UILabel InfoLabel;

    public UISprite ItemSprite;
    public UISprite CurrencySprite;
    public UISprite SkillSprite;
    public UISprite SkillBorderSprite;
    public UIStarCount SkillStar;
    public UnitsCard UnitSprite;
    public UISprite RewardStatusBGSprite;

    public UISprite TodayDecSprite;

    /// <summary>
    /// Stored so that OnClick and OpenInfo can pass the same reward on to InfoTarget.
    /// </summary>
    private ObjectType mType;
    private int mID;
    private int mDay;
    private int mAmount;
    private bool isInfo = false;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Setup(ObjectType type, int id, int amount, int day, bool isInfo = false)
    {
        // All four visuals are hidden first, so a reused card never shows a widget left over from
        // an earlier type; passing a null target makes SetSprite switch UnitSprite instead.
        SetSprite(ItemSprite, String.Empty, false);
        SetSprite(SkillSprite, String.Empty, false);
        SetSprite(CurrencySprite, String.Empty, false);
        SetSprite(null, String.Empty, false, UnitSprite);

        this.mType = type;
        this.mID = id;
        this.mDay = day;
        this.mAmount = amount;
        this.isInfo = isInfo;

        if (this.isInfo)
        {
            // Days above 28 are bonus days and get their own title.
            if (mDay > 28)
            {
                DayLabel.text = Caption.Get("DailyBonusRewardInfoTitle");
            }
            else
            {
                DayLabel.text = string.Format(Caption.Get("DailyRewardInfoTitle"), mDay);
            }
        }
        else if (mDay > 28)
        {
            string bonusWord = "bonus";
            // The bonus title counts days past 28: a counter of 31 gives bonus+3, and 30 gives
            // bonus+2, while 29 gives plain bonus because an extra of 1 is not above 1.
            if (ClientData.instance.UserData.loginRewardCounter - 28 > 1)
            {
                bonusWord = bonusWord + "+" + (ClientData.instance.UserData.loginRewardCounter - 28);
            }
            DayLabel.text = bonusWord;
        }
        else
        {
            DayLabel.text = string.Format(Caption.Get("DadilyRewardTitle_s"), mDay);
        }


        string numString = "x" + mAmount.ToString();
        SetLabel(NumLabel, numString);
        string spriteName = String.Empty;
        if (mType == ObjectType.Item)
        {
            SetLabel(NameLabel, Caption.Get("Item_" + mID.ToString()));
            SetLabel(InfoLabel, Caption.Get("Item_Info_" + mID.ToString()));
            SetSprite(ItemSprite, ItemCard.GetItemIconName(mID), true);
        }
        else if (mType == ObjectType.Unit)
        {
            SetLabel(NameLabel, Caption.Get("unit_" + mID.ToString()));
            SetLabel(InfoLabel, String.Empty);
            spriteName = String.Empty;
            // An empty name with a null target only activates the unit card; the unit's own sprite
            // is set up below.
            SetSprite(null, spriteName, true, UnitSprite);
            if (UnitSprite != null)
            {
                UnitSprite.unitSprite.Setup(mID, false);
                var uObj = ClientData.GetUnitData(mID);
                if (uObj != null)
                {
                    UnitSprite.Rare.star = uObj.rare;
                    UnitSprite.SetBorder(uObj.rare);

                    var elementName = UnitsCard.GetElementSpriteName(uObj.GetElement());
                    // The element icon is hidden when the unit's element has no sprite name.
                    if (!String.IsNullOrEmpty(elementName))
                    {
                        UnitSprite.ElementSprite.spriteName = elementName;
                    }
                    UnitSprite.ElementSprite.gameObject.SetActive(!String.IsNullOrEmpty(elementName));
                }

            }
        }
        else if (mType == ObjectType.Skill)
        {
            SetLabel(NameLabel, Caption.Get("Skill_" + mID.ToString()));
            SetLabel(InfoLabel, Caption.Get("Skill_Info_" + mID.ToString()));
            Skill skill = Skill.GetSkill(mID);
            SetSprite(SkillSprite, StuffsCard.GetSkillIconName(mID), true);
            StuffsCard.CheckSkillIcon(SkillSprite, mID);
            SetSprite(SkillBorderSprite, UnitsCard.GetCircleBorderName(skill.Rare), true);
            if (SkillStar != null)
            {
                SkillStar.star = skill.Rare;
            }
        }
        else if (mType != ObjectType.MAX)
        {
            SetLabel(NameLabel, Caption.Get(mType.ToString()));
            SetLabel(InfoLabel, String.Empty);
            spriteName = "icon_" + mType.ToString().ToLower() + "1";
            SetSprite(CurrencySprite, spriteName, true);
        }

        SetRewardStatus();
    }

    /// <summary>
    /// Plain entry with no day, info text or status background; unit rewards also hide their
    /// amount.
    /// </summary>
    public void Setup(ObjectType type, int id, int amount)
    {
        SetSprite(ItemSprite, String.Empty, false);
        SetSprite(SkillSprite, String.Empty, false);
        SetSprite(CurrencySprite, String.Empty, false);
        SetSprite(null, String.Empty, false, UnitSprite);

        this.mType = type;
        this.mID = id;
        this.mAmount = amount;
        string numString = "x" + mAmount.ToString();
        SetLabel(NumLabel, numString);
        if (mType == ObjectType.Item)
        {
            SetLabel(NameLabel, Caption.Get("Item_" + mID.ToString()));
            SetSprite(ItemSprite, ItemCard.GetItemIconName(mID), true);
        }
        else if (mType == ObjectType.Unit)
        {
            SetLabel(NameLabel, Caption.Get("unit_" + mID.ToString()));
            SetSprite(null, String.Empty, true, UnitSprite);
            if (UnitSprite != null)
            {
                UnitSprite.unitSprite.Setup(mID, false);
                var uObj = ClientData.GetUnitData(mID);
                if (uObj != null)
                {
                    UnitSprite.Rare.star = uObj.rare;
                    UnitSprite.SetBorder(uObj.rare);

                    var elementName = UnitsCard.GetElementSpriteName(uObj.GetElement());
                    if (!String.IsNullOrEmpty(elementName))
                    {
                        UnitSprite.ElementSprite.spriteName = elementName;
                    }
                    UnitSprite.ElementSprite.gameObject.SetActive(!String.IsNullOrEmpty(elementName));
                }

            }
            SetLabel(NumLabel, String.Empty);
        }
        else if (mType == ObjectType.Skill)
        {
            SetLabel(NameLabel, Caption.Get("Skill_" + mID.ToString()));
            SetSprite(SkillSprite, StuffsCard.GetSkillIconName(mID), true);
            StuffsCard.CheckSkillIcon(SkillSprite, mID);
            Skill skill = Skill.GetSkill(mID);
            SetSprite(SkillBorderSprite, UnitsCard.GetCircleBorderName(skill.Rare), true);
            if (SkillStar != null)
            {
                SkillStar.star = skill.Rare;
            }
        }
        else if (mType != ObjectType.MAX)
        {
            SetLabel(NameLabel, Caption.Get(mType.ToString()));
            string spriteName = "icon_" + mType.ToString().ToLower() + "1";
            SetSprite(CurrencySprite, spriteName, true);
        }
    }

    /// <summary>
    /// An info card hides itself when clicked; a calendar cell only refills InfoTarget without
    /// activating it, whereas OpenInfo also activates it.
    /// </summary>
    public void OnClick()
    {
        if (isInfo)
        {
            gameObject.SetActive(false);
        }
        else
        {
            InfoTarget.Setup(mType, mID, mAmount, mDay, true);
        }
    }

    public void OpenInfo()
    {
        InfoTarget.Setup(mType, mID, mAmount, mDay, true);
        InfoTarget.gameObject.SetActive(true);
    }

    public void CloseInfo()
    {
        InfoTarget.gameObject.SetActive(false);
    }

    public void SetLabel(UILabel target, string msg)
    {
        if (target != null)
        {
            target.text = msg;
        }
    }

    /// <summary>
    /// A sprite stays visible only when isOpen is true and a name is given; when there is no
    /// target, the forUnit card is switched by isOpen alone.
    /// </summary>
    public void SetSprite(UISprite target, string spriteName, bool isOpen, UnitsCard forUnit = null)
    {
        if (target != null)
        {
            target.spriteName = spriteName;
            target.gameObject.SetActive(isOpen && !String.IsNullOrEmpty(spriteName));
        }
        else if (forUnit != null)
        {
            forUnit.gameObject.SetActive(isOpen);
        }
    }

    /// <summary>
    /// Picks the background: days before the counter use Pt, the current day uses N plus the today
    /// marker, and later days use Pp. Once the background sprite exists, parent and TodayDecSprite
    /// must also be set.
    /// </summary>
    public void SetRewardStatus()
    {
        if (RewardStatusBGSprite == null)
            return;

        TodayDecSprite.gameObject.SetActive(false);
        if (mDay < ClientData.instance.UserData.loginRewardCounter)
        {
            RewardStatusBGSprite.spriteName = parent.Pt_SpriteName;
        }
        else if (mDay == ClientData.instance.UserData.loginRewardCounter)
        {
            RewardStatusBGSprite.spriteName = parent.N_SpriteName;
            TodayDecSprite.gameObject.SetActive(true);
        }
        else
        {
            RewardStatusBGSprite.spriteName = parent.Pp_SpriteName;
        }

        // Reached bonus days switch to the current-day look: with a counter of 30, day 29 first
        // gets Pt, then N with the marker, so every reached bonus day is marked.
        if (ClientData.instance.UserData.loginRewardCounter >= mDay && mDay > 28)
        {
            RewardStatusBGSprite.spriteName = parent.N_SpriteName;
            TodayDecSprite.gameObject.SetActive(true);
        }
    }
}
