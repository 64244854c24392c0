/*
 * Controls how many of one item an upgrade page will spend, and the exp those items give. A press
 * on plus or minus sets a direction and a start time; Update turns a press held for 0.5 s into
 * repeats that step by 1, then 10 after ten repeats, then 100 after twenty. AmountUp caps the
 * count at 999, at the owned amount and at what would push the unit or skill past its max level,
 * using GetOutofRangeExp and GetOutofRangeLevel. RefreshUse recomputes the exp and asks the parent
 * page to refresh its result.
 */
using UnityEngine;

public class UpgradeCard : MonoBehaviour
{
	public UpgradePage parent;
    public ItemCard itemCard;
    public UILabel UseLabel;
    public UILabel TotalExpLabel;
	
	public	int itemID;
    int useCount;
    /// <summary>
    /// Shows 999999 until Setup resets it to 0.
    /// </summary>
    int totalExp = 999999;

	bool isReachMaxLv;
    bool onHold;

    float modifiedRate;
    float modifiedRate_One = 0.08f;
    float modifiedRate_Ten = 0.24f;
    float modifiedRate_Hund = 0.25f;
    int modifiedTimes;
    int modifiedRange;
    float startHoldRange = 0.5f;
    /// <summary>
    /// float.MaxValue means no press: the elapsed time is negative, so Update does nothing.
    /// </summary>
    float startPress = float.MaxValue;


    public static int ItemNumLimit = 999;

    void Start()
    {
    }
	
	void Update()
	{
        // A press becomes a hold after 0.5 s; in that same frame the repeat check below also
        // passes, because 0.5 exceeds every repeat interval.
        if (!onHold && UnityEngine.Time.realtimeSinceStartup - startPress >= startHoldRange)
        {
            onHold = true;
        }

        // Each repeat restarts the timer. Repeats 1–10 come every 0.08 s in steps of 1, repeats
        // 11–20 every 0.24 s in steps of 10, and later ones every 0.25 s in steps of 100.
        if (onHold && UnityEngine.Time.realtimeSinceStartup - startPress >= modifiedRate)
        {
            startPress = UnityEngine.Time.realtimeSinceStartup;
            modifiedTimes++;

            if (modifiedTimes > 20)
            {
                modifiedRate = modifiedRate_Hund;
            }
            else if (modifiedTimes > 10)
            {
                modifiedRate = modifiedRate_Ten;
            }

            // The sign of modifiedRange gives the direction; zero, after OnRelease, repeats
            // nothing.
            if (modifiedRange > 0)
            {
                if (modifiedTimes > 20)
                {
                    modifiedRange = 100;
                }
                else if (modifiedTimes > 10)
                {
                    modifiedRange = 10;
                }
                AmountUp();
            }
            else if (modifiedRange < 0)
            {
                if (modifiedTimes > 20)
                {
                    modifiedRange = -100;
                }
                else if (modifiedTimes > 10)
                {
                    modifiedRange = -10;
                }
                AmountDown();
            }

        }
	}
	
    public void RefreshUse()
    {
        ItemDataObject item = ClientData.GetItemData(itemID);
        if (item != null)
        {
            // Unit upgrades use each item's base value; skill upgrades scale it by the item's
            // percentage for the skill's element. For example, base 100 at 150 percent with 3
            // items gives 450.
            float effect = 1f;
            if (parent.isUpgradeSkill())
            {
                Skill data = Skill.GetSkill(parent.skillID);
                if (data.Element < item.effectType.Count)
                {
                    effect = item.effectType[data.Element] * 0.01f;
                }
            }

            totalExp = Mathf.FloorToInt(item.basicValue * effect * useCount);
        }


        UseLabel.text = useCount.ToString();
        TotalExpLabel.text = totalExp.ToString();

        if (parent != null)
        {
            // The page reads GetTotalExp from every card, so it must run after totalExp is
            // updated.
            parent.RefreshResult();
        }
    }

    public int GetUseCount()
    {
        return useCount;
    }

    public int GetTotalExp()
    {
        return totalExp;
    }

    public void Setup(int id)
    {
        itemID = id;
        itemCard.Setup(itemID, StuffCardType.OnlyIcon);
        
        useCount = 0;
        totalExp = 0;

        RefreshUse();
    }
    

	public void AmountUp ()
    {
        // Adding is blocked entirely once the page reports max level.
        if (parent.reachMaxLv)
            return;

        // A plain click, with modifiedRange 0, adds 1; a held press adds the current step.
        useCount = modifiedRange == 0 ? useCount + 1 : useCount + modifiedRange;
        bool tip = false;
        if (useCount > ItemNumLimit)
        {
            useCount = ItemNumLimit;
            tip = true;
        }

        if (useCount > ClientData.instance.GetItemNum(itemID))
        {
            useCount = ClientData.instance.GetItemNum(itemID);
            tip = true;
        }

        if (parent.isUpgradeUnit())
        {
            // Removes the overshoot in whole items by integer division: 250 exp over at 100 per
            // item removes 2.
            int diff = GetOutofRangeExp();
            if (diff > 0)
            {
                //reduce use count
                int levelmore = GetOutofRangeLevel();
                if (levelmore >= 0)
                {
                    ItemDataObject item = ClientData.GetItemData(itemID);
                    useCount = useCount - (diff / item.basicValue);
                }
                tip = true;
            }
        }
        else if (parent.isUpgradeSkill())
        {
            int diff = GetOutofRangeExp();
            if (diff > 0)
            {
                //reduce use count
                int levelmore = GetOutofRangeLevel();
                if (levelmore >= 0)
                {
                    ItemDataObject item = ClientData.GetItemData(itemID);

                    Skill skillConfig = Skill.GetSkill((int)parent.skillID);

                    if (skillConfig != null && item != null)
                    {
                        float effect = skillConfig.Element < item.effectType.Count ? item.effectType[skillConfig.Element] * 0.01f : 1f;
                        // For skills the overshoot is divided by each item's scaled exp before
                        // truncating to whole items.
                        useCount = useCount - (int)(diff / (item.basicValue * effect));
                    }
                }
                tip = true;
            }
        }

        if (useCount < 0)
        {
            useCount = 0;
            tip = true;
        }

        RefreshUse();

        // Any clamp ends the held repeat and plays the cancel sound instead of the OK sound.
        if (tip)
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
        // The step is subtracted as an absolute value, so a negative modifiedRange from a held
        // minus press still lowers the count.
        useCount = modifiedRange == 0 ? useCount - 1 : useCount - Mathf.Abs(modifiedRange);
        bool tip = false;
        if (useCount < 0)
        {
            useCount = 0;
            tip = true;
        }
        RefreshUse();

        if (tip)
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
    /// Starts the hold timer for increasing; the hold repeat begins only after startHoldRange.
    /// </summary>
    public void OnPressAmountUp()
    {
        startPress = UnityEngine.Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = 1;
        modifiedRate = modifiedRate_One;
    }
    public void OnPressAmountDown()
    {
        startPress = UnityEngine.Time.realtimeSinceStartup;
        modifiedTimes = 0;
        modifiedRange = -1;
        modifiedRate = modifiedRate_One;
    }
    /// <summary>
    /// Returns to the idle state that Update ignores.
    /// </summary>
    public void OnRelease()
    {
        startPress = float.MaxValue;
        onHold = false;
        modifiedTimes = 0;
        modifiedRange = 0;
    }

    /// <summary>
    /// Adds the current exp, the exp from the page's other cards and this card's exp, then
    /// subtracts the exp needed for max level. A positive result is the overshoot. It returns 0
    /// when the unit or skill is missing.
    /// </summary>
    public int GetOutofRangeExp()
    {
        int diff = 0;

        ItemDataObject item = ClientData.GetItemData(itemID);
        if(item!=null)
        {
            float effect = 1f;
            if (parent.isUpgradeSkill())
            {
                Skill skilldata = Skill.GetSkill(parent.skillID);
                if (skilldata.Element < item.effectType.Count)
                {
                    effect = item.effectType[skilldata.Element] * 0.01f;
                }
            }
            
            diff = Mathf.FloorToInt(item.basicValue * effect * useCount);
        }

        if (parent.isUpgradeUnit())
        {
            UnitObject unit = ClientData.instance.GetUnit(parent.unitID);
            if (unit != null)
                return (unit.exp + parent.GetExpExceptID(itemID) + diff )- unit.GetLevelExp(unit.GetMaxLv());

        }
        else if (parent.isUpgradeSkill())
        {
            SkillObject skillobj = ClientData.instance.GetSkill(parent.skillID);
            Skill skillconfig = Skill.GetSkill(parent.skillID);

            if (skillobj != null && skillconfig != null)
                return (skillobj.exp + parent.GetExpExceptID(itemID) + diff) - skillobj.GetLevelExp(skillconfig.GetMaxLv());
        }

        return 0;
    }
    /// <summary>
    /// Uses the same exp total as GetOutofRangeExp, but returns the level it reaches minus the max
    /// level. A unit takes its max level from the unit object, a skill from its config.
    /// </summary>
    public int GetOutofRangeLevel()
    {
        int diff = 0;

        ItemDataObject item = ClientData.GetItemData(itemID);
        if (item != null)
        {

            float effect = 1f;
            if (parent.isUpgradeSkill())
            {
                Skill data = Skill.GetSkill(parent.skillID);
                if (data.Element < item.effectType.Count)
                {
                    effect = item.effectType[data.Element] * 0.01f;
                }
            }
            
            diff = Mathf.FloorToInt(item.basicValue * effect * useCount);
        }

        if (parent.isUpgradeUnit())
        {
            UnitObject unit = ClientData.instance.GetUnit(parent.unitID);
            if (unit != null)
                return unit.GetLevel(unit.exp + parent.GetExpExceptID(itemID) + diff) - unit.GetMaxLv();

        }
        else if (parent.isUpgradeSkill())
        {
            SkillObject skillobj = ClientData.instance.GetSkill(parent.skillID);
            Skill skillconfig = Skill.GetSkill(parent.skillID);

            if (skillobj != null && skillconfig != null)
                return skillobj.GetLevel(skillobj.exp + parent.GetExpExceptID(itemID) + diff) - skillconfig.GetMaxLv();
        }

        return 0;
    }
}
