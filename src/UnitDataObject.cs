/*
 * Static definition of one unit, filled through its properties, plus helpers that derive asset
 * paths, a KP value, skill eligibility and level-1 stats. The stat getters feed a max value and a
 * curve code into UnitNumericalData at the level GetLv returns, and GetPropertyByStr routes
 * property names to those getters. GetKP, CanEquipSkill, GetMoveType, GetHp and CanDismiss read
 * lookup data from ClientData, so that data must be loaded before they are called.
 */
using UnityEngine;
using System.Collections.Generic;

public class UnitDataObject
{
	/// <summary>
	/// Read by the static CanDismiss after the unit is looked up by id.
	/// </summary>
	public bool dismiss;
	public int id { get; set; }
	public string name { get; set; }
	public bool isEpic { get; set; }
	public int _class { get; set; }
	public int rare { get; set; }
	public int levelCap { get; set; }
	public int gender { get; set; }
	public int passiveSkill { get; set; }
	public int element { get; set; }
	public bool isProp { get; set; }
	public float Height { get; set; }
	public int move { get; set; }
	public int curveHP { get; set; }
	public int curveAtk { get; set; }
	public int curveDef { get; set; }
	public int curveMag { get; set; }
	public int curveDod { get; set; }
	public int curveHit { get; set; }
	public int curveCri { get; set; }
	public int curveExp { get; set; }
	public int maxHP { get; set; }
	public int maxAtk { get; set; }
	public int maxDef { get; set; }
	public int maxMag { get; set; }
	public int maxDod { get; set; }
	public int maxHit { get; set; }
	public int maxCri { get; set; }
	public int block { get; set; }
	public int counter { get; set; }
	public List<int> fixedSkill { get; set; }
	public string model { get; set; }
	public object extraModel { get; set; }
	public object extraFunction { get; set; }
	public int CV { get; set; }
	public int image { get; set; }
	public int size { get; set; }

	/// <summary>
	/// IDs 0 through 1999 count as main units; negative ids never do.
	/// </summary>
	public static bool IsMyMainUnit(int unit_id)
	{
		return unit_id < 2000 && unit_id >= 0;
	}

	/// <summary>
	/// model file for unit object.
	/// </summary>
	/// <returns></returns>
	public string GetModelPath()
	{
		// A negative id has no model, so callers get null rather than a path.
		if (id < 0)
			return null;

		string str = string.Empty;
		if (IsMyMainUnit(id))
		{
			str = "Unit/_builtin/AvatarUnit_";
			// Main units share built-in prefabs split at 1000: id 500 gets the Female prefab and
			// id 1500 the Male one.
			str += id < 1000 ? "Female.prefab" : "Male.prefab";
		}
		else
		{
			// An empty model name falls back to "3003"; a model of "4001" yields
			// "Unit/4001.prefab".
			str = string.IsNullOrEmpty(model) ? "3003" : model;
			str = "Unit/" + str + ".prefab";
		}
		return str;
	}

	public string GetCVPath()
	{
		// Returns a folder path with a trailing slash, e.g. CV 12 gives "Unit/CV/12/".
		if (id < 0 || CV < 0)
			return null;
		return "Unit/CV/" + CV + "/";
	}

	// limit(limit break), level, rare
	public int GetKP(int lv, int limit)
	{
		// KP is the level-lv value for this rarity plus limit times the level-1 value; with rare
		// 3, a value of 200 at lv, 50 at level 1 and limit 2, KP is 200 + 2 × 50 = 300. rare must
		// be at least 1 and within the rare array.
		LevelInfoObject info = ClientData.GetLevelInfo(lv);
		int KP = info.rare[rare - 1] + limit * ClientData.GetLevelInfo(1).rare[rare - 1];
		// Takes the activity entry of type "dismissKPMul" that the lookup returns; with none, KP
		// is left unscaled.
		ClientData.ActivityDataObject kp_mul = ClientData.instance.GetActivityDataObject((ClientData.ActivityDataObject data) =>
		{
			if (data.type != "dismissKPMul")
				return false;
			return true;
		});
		if (kp_mul != null)
		{
			Debug.LogWarning(" activity : dismissKPMul");
			// The multiplier is in thousandths: a value of 1500 turns 300 into 450. Multiplying
			// before dividing keeps precision, and the integer division truncates any remainder.
			KP = KP * kp_mul.value / 1000;
		}
		return KP;
	}

	public bool CanEquipSkill(int skillID)
	{
		Skill skill = Skill.GetSkill(skillID);
		PassiveSkill passive = PassiveSkill.GetPassive(passiveSkill);
		ClassObject cobj = ClientData.instance.GetClassData(_class);
		bool ret = false;
		// A missing class or skill record logs a warning and rejects the skill; a missing passive
		// skill is allowed.
		if (cobj == null || skill == null)
		{
			Debug.LogWarning("Bad unit data: " + this.id);
			return false;
		}

		// check if this skill is equiped by specific units
		if (skill.equipedUnits == null || skill.equipedUnits.Count <= 0)
		{
			// check by class data
			if (cobj.skill.Contains((int)skill.skillType))
				ret = true;
			// check by passive skill
			if (passive != null)
			{
				// A passive skill with an EquipSkill effect can grant skill types that the class
				// list lacks.
				PassiveSkill.Effect effect = passive.getEffectByType(PassiveSkill.Type.EquipSkill);
				if (effect != null && effect.hasSkillType(skill))
					ret = true;
			}
		}
		else if (skill.equipedUnits.Contains(this.id))
			ret = true;

		// A skill with a unit list is open only to those ids, whatever the class or passive
		// allows; otherwise either the class or the passive is enough.
		return ret;
	}

	public int GetElement()
	{
		return element;
	}

	/// <summary>
	/// Level is fixed at 1, so every stat getter below gives level-1 values.
	/// </summary>
	public int GetLv() { return 1; }

	public int GetAttack()
	{
		// curveAtk is cast to a TalentType that picks the growth curve applied to maxAtk.
		return UnitNumericalData.getNewAtk(this.maxAtk, (UnitNumericalData.TalentType) this.curveAtk, GetLv());
	}

	public int GetDefence()
	{
		return UnitNumericalData.getNewDef(this.maxDef, (UnitNumericalData.TalentType) this.curveDef, GetLv());
	}

	public int GetHitRate()
	{
		return UnitNumericalData.getNewHit(this.maxHit, (UnitNumericalData.TalentType)this.curveHit, GetLv());
	}

	public int GetDodge()
	{
		return UnitNumericalData.getNewDod(this.maxDod, (UnitNumericalData.TalentType)this.curveDod, GetLv());
	}

	public int GetCritHit()
	{
		return UnitNumericalData.getNewCrt(this.maxCri, (UnitNumericalData.TalentType)this.curveCri, GetLv());
	}

	public int GetMagicPower()
	{
		return UnitNumericalData.getNewMp(this.maxMag, (UnitNumericalData.TalentType)this.curveMag, GetLv());
	}

	public int GetMove() { return move; }
	public int GetClass() { return this._class; }
	public int GetMoveType()
	{
		int iClass = GetClass();
		// A class index outside the static class table gives -1 instead of an index error.
		if (iClass < 0 || iClass >= ClientData.instance.StaticClassData.Length)
			return -1;
		return ClientData.instance.StaticClassData[iClass].type;
	}

	public int GetHp()
	{
		// Unlike the other getters, this reads maxHP and curveHP from the record ClientData holds
		// for this id, not from this instance's own fields.
		UnitDataObject data = ClientData.GetUnitData(this.id);
		return UnitNumericalData.getNewHp(data.maxHP, (UnitNumericalData.TalentType) data.curveHP, GetLv());
	}


	public int GetPropertyByStr(string str)
	{
		// "Level" is always 1 and "LimitBreak" always 0 for this static data; an unknown name
		// gives -1, the same value GetMoveType returns for a bad class.
		if (str == "Level") return 1;
		if (str == "UnitClass") return GetClass();
		if (str == "UnitElem") return GetElement();
		if (str == "Dodge") return GetDodge();
		if (str == "Attack") return GetAttack();
		if (str == "Defence") return GetDefence();
		if (str == "MagicPower") return GetMagicPower();
		if (str == "Accuracy") return GetHitRate();
		if (str == "CriticalHit") return GetCritHit();
		if (str == "Move") return GetMove();
		if (str == "LimitBreak") return 0;
		if (str == "MoveType") return GetMoveType();
		if (str == "HP") return GetHp();
		if (str == "Rare") return rare;
		return -1;
	}

	public int GetMaxLv()
	{
		// The cap grows with rarity: rare 1–2 give 30, rare 3 gives 40, rare 4 gives 50 and rare 5
		// or more gives 60.
		int limit = 30;
		if (rare >= 3) limit += 10;
		if (rare >= 4) limit += 10;
		if (rare >= 5) limit += 10;
		return limit;
	}

	public static bool CanDismiss(int id)
	{
		// An id with no unit data cannot be dismissed.
		UnitDataObject data = ClientData.GetUnitData(id);
		if (data == null)
			return false;
		return data.dismiss;
	}
}
