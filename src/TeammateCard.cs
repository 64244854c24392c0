/*
 * Shows one unit's stats and equipped skills on a card that switches between an ability page and a
 * skill page. Setup clears every label, then, for ids of 0 or more, fills the stats from the
 * user's unit object and the skill names from captions, colouring each skill slot by its state.
 * The passive skill caption comes from the unit's data record, and SwitchStatus swaps which of the
 * two pages is active.
 */
using System.
Collections;
using UnityEngine;

public class TeammateCard : MonoBehaviour
{
    public int unitID;

    public UnitsCard unitHead;
    public GameObject StatusAbility;
    public GameObject StatusSkill;

    public UILabel HP;
    public UILabel Attack;
    public UILabel Defence;
    public UILabel MagicPower;
    public UILabel Dodge;
    public UILabel Accuracy;
    public UILabel CriticalHit;
    public UILabel Move;

    public UILabel Skill1;
    public UILabel Skill2;
    public UILabel Skill3;
    public UILabel PSkill;

    /// <summary>
    /// Slot colours: white for an equipped skill, pale yellow for the unit's default skill in that
    /// slot, and translucent grey for an empty slot.
    /// </summary>
    static Color skillEquipColor = new Color(1f, 1f, 1f, 1f);
    static Color skillFixColor = new Color(0.997f, 0.997f, 0.5f, 1f);
    static Color skillBadColor = new Color(0.7f, 0.7f, 0.7f, 0.7f);
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SwitchStatus()
    {
        // activeInHierarchy is also false when a parent is inactive, in which case the call turns
        // the ability page on.
        bool isAbility = StatusAbility.activeInHierarchy;
        StatusAbility.SetActive(!isAbility);
        StatusSkill.SetActive(isAbility);
    }

    public void Setup(int id)
    {
        ResetAllProperty();

        unitID = id;

        // A negative id leaves the card blank after the reset.
        if (unitID >= 0)
        {
            // The id must match a unit in the user's data, since the result is read without a null
            // check.
            UnitObject unitObj = ClientData.instance.UserData.GetUnitObjByID(unitID);

            HP.text = unitObj.GetHp().ToString();
            Attack.text = unitObj.GetAttack().ToString();
            Defence.text = unitObj.GetDefence().ToString();
            MagicPower.text = unitObj.GetMagicPower().ToString();
            Dodge.text = unitObj.GetDodge().ToString();
            Accuracy.text = unitObj.GetHitRate().ToString();
            CriticalHit.text = unitObj.GetCritHit().ToString();
            Move.text = unitObj.GetMove().ToString();

            // A slot id of 0 or more is a skill; it turns pale yellow when it equals the default
            // skill for that slot and that default is not -1, so skill1 12 with default 12 shows
            // as fixed.
            if (unitObj.skill1 >= 0)
            {
                Skill1.color = skillEquipColor;
                if(unitObj.skill1 == unitObj.GetDefaultSkill(0) && unitObj.GetDefaultSkill(0) != -1)
                {
                    Skill1.color = skillFixColor;
                }
                Skill1.text = Caption.Get("Skill_" + unitObj.skill1.ToString());
            }
            else
            {
                Skill1.text = Caption.Get("Skill_None");
                Skill1.color = skillBadColor;
            }
            if (unitObj.skill2 >= 0)
            {
                Skill2.color = skillEquipColor;
                if (unitObj.skill2 == unitObj.GetDefaultSkill(1) && unitObj.GetDefaultSkill(1) != -1)
                {
                    Skill2.color = skillFixColor;
                }
                Skill2.text = Caption.Get("Skill_" + unitObj.skill2.ToString());
            }
            else
            {
                Skill2.text = Caption.Get("Skill_None");
                Skill2.color = skillBadColor;
            }
            if (unitObj.skill3 >= 0)
            {
                Skill3.color = skillEquipColor;
                if(unitObj.skill3 == unitObj.GetDefaultSkill(2) && unitObj.GetDefaultSkill(2) != -1)
                {
                    Skill3.color = skillFixColor;
                }
                Skill3.text = Caption.Get("Skill_" + unitObj.skill3.ToString());
            }
            else
            {
                Skill3.text = Caption.Get("Skill_None");
                Skill3.color = skillBadColor;
            }

            UnitDataObject uD = ClientData.GetUnitData(unitID);
            // Without a data record the passive label stays empty from the reset.
            if (uD != null)
            {
                PSkill.text = Caption.Get("P_Skill_" + uD.passiveSkill);
            }
        }
    }

    /// <summary>
    /// Only texts are cleared; slot colours keep whatever Setup last set.
    /// </summary>
    public void ResetAllProperty()
    {
        HP.text = string.Empty;
        Attack.text = string.Empty;
        Defence.text = string.Empty;
        MagicPower.text = string.Empty;
        Dodge.text = string.Empty;
        Accuracy.text = string.Empty;
        CriticalHit.text = string.Empty;
        Move.text = string.Empty;
        Skill1.text = string.Empty;
        Skill2.text = string.Empty;
        Skill3.text = string.Empty;
        PSkill.text = string.Empty;
    }
}
