/*
 * Works out what happens when one unit uses a skill on another in a grid battle, filling a
 * BattleInfo with the amount, the kind of result and the ids of any passive skills that fired.
 * There are two parallel paths. ProbeResultValue and the *Probe helpers predict a result: the
 * checks written here count a passive only when its occurrence is at least 1000, and there are no
 * hit, critical, block, counter or buff rolls. GetResult and the *Calculator helpers roll against
 * the shared seeded RandomTable. Each path first sets the static stat-reduction state through
 * probePriority or handlePriority, and every later stat read through getReduceBonus depends on it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Object = System.Object;

public class BattleLogic
{
    private static readonly  List<string> specialSkills =  new List<string>(){"a","b"}; //예시2) 스킬이 늘어나는 갯수만큼 추가
    /// <summary>
    /// Fallback percentages, used when ClientData has no rate for the matching key; the ratio
    /// properties divide them by 100, so 150 becomes 1.5 and 80 becomes 0.8.
    /// </summary>
    static int classBonusRate = 150;
    static int elemBonusRate = 150;
    static int heightBonusRate = 150;
    static int neutralRatio = 100;

    static int classPenaltyRate = 100;
    static int elemPenaltyRate = 80;
    static int heightPenaltyRate = 100;

    static int castBonusRate = 125;
    static int castPenaltyRate = 80;

    /// <summary>
    /// Shared per-action state written by probePriority/handlePriority and read by getReduceBonus;
    /// at most one of the two flags is set per call, and reduceMultiplier holds the ratio of the
    /// passive that set it.
    /// </summary>
    static bool isReduceA = false;
    static bool isReduceB = false;
    static float reduceMultiplier = 1.0f;
    /// <summary>
    /// Set by GetResult from its isCounter argument and left as-is afterwards; isCounterAttack and
    /// the Reflexo final-damage branch read it, and ProbeResultValue sees whatever the last
    /// GetResult stored.
    /// </summary>
    static bool isCounterBattle = false;

    /// <summary>
    /// Null until InitRTable runs. Hit, critical, block, counter and buff-chance rolls in this
    /// class all draw from this one table, so the order in which those checks run decides which
    /// values each check gets for a given seed.
    /// </summary>
    static RandomTable randTable =  null;

    /// <summary>
    /// Each ratio asks ClientData for its rate and divides by 100, falling back to the local
    /// percentage when the lookup returns -1; for example, a missing "classBonus" gives 150/100 =
    /// 1.5.
    /// </summary>
    public static float ClassesBonusRatio { get { return ClientData.GetBattleRate("classBonus") == -1 ? (float) classBonusRate/100 : ClientData.GetBattleRate("classBonus")/100f; } }
    public static float ElementBonusRatio { get { return ClientData.GetBattleRate("elemBonus") == -1 ? (float) elemBonusRate/100 : ClientData.GetBattleRate("elemBonus")/100f; } }
    public static float TerrainBonusRatio { get { return ClientData.GetBattleRate("heightBonus") == -1 ? (float) heightBonusRate/100 : ClientData.GetBattleRate("heightBonus")/100f; } }
    public static float NeutralRatio { get { return ClientData.GetBattleRate("neutralBonus") == -1 ? (float) neutralRatio/100 : ClientData.GetBattleRate("neutralBonus")/100f; } }
    public static float ClassesPenaltyRatio { get { return ClientData.GetBattleRate("classPenalty") == -1 ? (float) classPenaltyRate/100 : ClientData.GetBattleRate("classPenalty")/100f; } }
    public static float ElementPenaltyRatio { get { return ClientData.GetBattleRate("elemPenalty") == -1 ? (float) elemPenaltyRate/100 : ClientData.GetBattleRate("elemPenalty")/100f; } }
    public static float TerrainPenaltyRatio { get { return ClientData.GetBattleRate("heightPenalty") == -1 ? (float) heightPenaltyRate/100 : ClientData.GetBattleRate("heightPenalty")/100f; } }
    public static float CastBonusRatio { get { return ClientData.GetBattleRate("castBonus") == -1 ? (float) castBonusRate/100 : ClientData.GetBattleRate("castBonus")/100f; } }
    public static float CastPenaltyRatio { get { return ClientData.GetBattleRate("castPenalty") == -1 ? (float) castPenaltyRate/100 : ClientData.GetBattleRate("castPenalty")/100f; } }

    /// <summary>
    /// Replaces the table with a uniform one built from seed and size; the Seed, Size and Index
    /// getters and SetCurrentRndIdx let a caller record and later restore the draw position.
    /// </summary>
    public static void InitRTable(int seed, int size = 2000)
    {
        randTable = new RandomTable(seed, size, RandomTable.Distribution.Uniform);
    }

    public static int GetCurrentRndSeed()
    {
        return randTable.Seed;
    }
    public static int GetCurrentRndSize()
    {
        return randTable.Size;
    }
    public static int GetCurrentRndIdx()
    {
        return randTable.Index;
    }
    public static void SetCurrentRndIdx(int idx)
    {
        randTable.OverrideIdx(idx);
    }

    /// <summary>
    /// Draws from the same table that the battle rolls in this class use.
    /// </summary>
    public static int GetRandRange(int min, int max)
    {
        if (randTable == null)
        {
            Debug.LogError("WTF?!?!?!?!");
        }
        return randTable.Range(min, max);
    }

    /// <summary>
    /// Scales damage by the element ratio of A against B and truncates; with default ratios, Water
    /// against Fire is Overcome, so 100 becomes (int)(1.5 * 100) = 150.
    /// </summary>
    public static int BuffDamageCalculator(int pureDamage, Unit.Element elementA, Unit.Element elementB)
    {
        float result = 1f;

        result *= getElementBalance(elementA, elementB);
        return (int)(result * pureDamage);
    }

    /// <summary>
    /// Rounds to the nearest integer, so MaxHp 350 at rate 0.1 gives 35.
    /// </summary>
    public static int RegenerationCalculator(int MaxHp, float rate)
    {
        int result = Mathf.RoundToInt(MaxHp * rate);
        return result;
    }

    #region Skill에 추가   속성, 회피율, 타격률, 위력, 명중, 효과율(buff)

    /// <summary>
    /// Maps a skill's numeric element code 1 to 6 to an element; any other code, including 0, gives
    /// None.
    /// </summary>
    static Unit.Element getElementFromSkillType(int skillType)
    {
        Unit.Element e = Unit.Element.None;
        switch (skillType)
        {
            case 1:
                e = Unit.Element.Light;
                break;
            case 2:
                e = Unit.Element.Darkness;
                break;
            case 3:
                e = Unit.Element.Earth;
                break;
            case 4:
                e = Unit.Element.Water;
                break;
            case 5:
                e = Unit.Element.Fire;
                break;
            case 6:
                e = Unit.Element.Wind;
                break;
            default:
                e = Unit.Element.None;
                break;
        }
        return e;
    }

    /// <summary>
    /// Probe counterpart of isElementImmune. Immunity counts only when the passive's occurrence is
    /// at least 1000, so nothing is rolled here. The skill's own element is used, or the attacker's
    /// element when the skill has none.
    /// </summary>
    static bool isElementPossibleImmune(Unit.Element elementA, Unit B, Skill skill, BattleInfo info)
    {
        bool result = false;
        Unit.Element elem = getElementFromSkillType(skill.Element);
        if (elem == Unit.Element.None)
            elem = elementA;
        var passiveEff = B.passiveSkills.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Element, PassiveSkill.TypeEffect.Immune);
        if (passiveEff != null && passiveEff.hasElement(elem) && passiveEff.GetOccurrence() >= 1000)
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Same element choice as the probe version, but the passive's immunity is decided by its own
    /// isOccurrence check; a hit stores B's passive id on info.
    /// </summary>
    static bool isElementImmune(Unit.Element elementA, Unit B, Skill skill, BattleInfo info)
    {
        Unit.Element elem = getElementFromSkillType(skill.Element);
        if (elem == Unit.Element.None)
            elem = elementA;
        var passiveEff = B.passiveSkills.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Element, PassiveSkill.TypeEffect.Immune);
        if (passiveEff != null && passiveEff.hasElement(elem) && passiveEff.isOccurrence())
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Resets reduceMultiplier to 1 before checking, so a ratio left by an earlier call never
    /// carries over; an all-property decrease passive that fires stores its ratio there.
    /// </summary>
    static bool isPassiveReduceAllProp(PassiveSkill target)
    {
        reduceMultiplier = 1.0f;
        var passiveEff = target.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Property, PassiveSkill.TypeEffect.Decrease);
        if (passiveEff != null && passiveEff.hasUnitProp(Unit.Property.All) && passiveEff.isOccurrence())
        {
            reduceMultiplier = passiveEff.GetRatio();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Probe counterpart: a matching passive below 1000 occurrence returns false and leaves the
    /// multiplier at 1.
    /// </summary>
    static bool probeReduceProp(PassiveSkill target)
    {
        reduceMultiplier = 1.0f;
        var passiveEff = target.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Property, PassiveSkill.TypeEffect.Decrease);
        if (passiveEff != null && passiveEff.hasUnitProp(Unit.Property.All))
        {
            if (passiveEff.GetOccurrence() < 1000)
                return false;
            reduceMultiplier = passiveEff.GetRatio();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Applies reduceMultiplier only to the side whose flag is set; with isReduceB set and a 0.8
    /// ratio, a defence of 55 becomes (int)44.0 = 44 for the defender and stays 55 for the
    /// attacker.
    /// </summary>
    static int getReduceBonus(int value, bool isAttacker)
    {
        int result = value;
        if ((isAttacker && isReduceA) || (!isAttacker && isReduceB))
        {
            result = (int)(value * reduceMultiplier);
        }
        return result;
    }

    /// <summary>
    /// True when the defender's class-immunity passive fires; getClassesBonus then drops the class
    /// bonus.
    /// </summary>
    static bool isClassesAvoidBonus(Unit B)
    {
        var passiveEff = B.passiveSkills.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Classes, PassiveSkill.TypeEffect.Immune);
        if (passiveEff != null && passiveEff.isOccurrence())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Probe version of the terrain-immunity check: it counts only a passive whose occurrence is at
    /// least 1000.
    /// </summary>
    static bool isTerrainPossibleAvoidBonus(Unit unit)
    {
        bool result = false;
        var passiveEff = unit.passiveSkills.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Terrain, PassiveSkill.TypeEffect.Immune);
        if (passiveEff != null && passiveEff.GetOccurrence() >= 1000)
        {
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Rolling version, used by getTerrainBonus once a height difference has been found.
    /// </summary>
    static bool isTerrainAvoidBonus(Unit unit)
    {
        var passiveEff = unit.passiveSkills.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Terrain, PassiveSkill.TypeEffect.Immune);
        if (passiveEff != null && passiveEff.isOccurrence())
        {
            return true;
        }
        return false;
    }

    static bool isElementAvoidBonus(Unit B, BattleInfo info)
    {
        bool result = false;
        return result;
    }

    /// <summary>
    /// True only for Archery, SpearTech and Sneak skill types.
    /// </summary>
    static bool isPhysicalSkill(Skill skill)
    {
        bool isPhysical = false;
        if(skill.skillType == Skill.Type.Archery || skill.skillType == Skill.Type.SpearTech  || skill.skillType == Skill.Type.Sneak )
        {
            isPhysical = true;
        }
        return isPhysical;
    }

    /// <summary>
    /// Predicts physical damage as (Attack - Defense/2) times the skill, terrain, element and class
    /// multipliers, then applies multi-hit and passives. Example: Attack 100 and Defense 51 give
    /// 100 - 25 = 75; at skill 1.2, terrain 1.5, element 1.5 and class 1 that is 202.5, which 3
    /// hits split to 67.5 and the cast truncates to 67.
    /// </summary>
    static int ValueProbe(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        int Attack = getReduceBonus(A.Attack, true);
        int Defense = getReduceBonus(B.Deffence, false);

        float eleBonus = ProbeElementBonus(A, B, skill, info);
        float skillBonus = ProbeSkillBonus(A, B, skill, info);
        float terrainBonus = ProbeTerrainBonus(A, B, skill, info);
        float classesBonus = getClassesBonus(A, B, skill, info);

        // Defense / 2 is integer division, so an odd defence loses its half point before the float
        // multiplication.
        float reusltDamage = (Attack - Defense / 2) * skillBonus * terrainBonus * eleBonus * classesBonus;

        #region 한 타격에 여러 대미지
        // Divides so that each hit of a multi-hit skill carries its share of the total.
        if (skill.multiHit > 1)
            reusltDamage /= skill.multiHit;
        #endregion

        #region 패시브 넣기
        float multiplier = 1.0f;
        if (B.passiveSkills.PossibleEnemyDamageChange(skill, out multiplier))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            reusltDamage *= multiplier;
        }
        if (A.passiveSkills.PossibleMyDamageChange(skill, out multiplier))
        {
            info.APassiveSkillId = A.passiveSkills.id;
            reusltDamage *= multiplier;
        }
        // Any non-positive value, including the 0 from element immunity, is raised to 1 and the
        // element result is reset to Balance; only the damage-immunity passive checked next can
        // still bring it to 0.
        if (reusltDamage <= 0)
        {
            reusltDamage = 1;
            info.ElementResult = BattleInfo.ElementBalance.Balance;
        }
        if (B.passiveSkills.PossibleImmuneDamage(skill))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            reusltDamage =0;
        }
        #endregion
        return (int)reusltDamage;
    }

    /// <summary>
    /// Rolling counterpart of ValueProbe with the same formula and step order; the two are meant to
    /// agree, so a change to one usually needs the same change in the other.
    /// </summary>
    static int ValueCalculator(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        int Attack = getReduceBonus(A.Attack, true);
        int Defense = getReduceBonus(B.Deffence, false);

        float eleBonus = getElementBonus(A, B, skill, info);
        float skillBonus = getSkillBonus(A, B, skill, info);
        float terrainBonus = getTerrainBonus(A, B, skill, info);
        float classesBonus = getClassesBonus(A, B, skill, info);

        float reusltDamage = (Attack - Defense / 2) * skillBonus * terrainBonus * eleBonus * classesBonus;

        #region 한 타격에 여러 대미지
        if (skill.multiHit > 1)
            reusltDamage /= skill.multiHit;
        #endregion

        #region 패시브 넣기
        float multiplier = 1.0f;
        if (B.passiveSkills.isEnemyDamageChange(skill, out multiplier))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            reusltDamage *= multiplier;
        }
        if (A.passiveSkills.isMyDamageChange(skill, out multiplier))
        {
            info.APassiveSkillId = A.passiveSkills.id;
            reusltDamage *= multiplier;
        }
        if (reusltDamage <= 0)
        {
            reusltDamage = 1;
            info.ElementResult = BattleInfo.ElementBalance.Balance;
        }
        if (B.passiveSkills.isImmuneEnemyDamage(skill))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            reusltDamage = 0;
        }
        #endregion
        return (int)reusltDamage;
    }

    /// <summary>
    /// Predicts magic damage from the magic-power difference, skill power, terrain, element and
    /// casting affinity. Example: caster MP 80 and target MP 41 give 80 - 20 = 60; power 200 gives
    /// x2; a caster whose element matches the skill's gets 1.25, so 60 * 2 * 1.25 = 150.
    /// </summary>
    static int MagicProbe(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float elementMult = ProbeElementBonus(A, B, skill, info);
        float terrainMult = ProbeTerrainBonus(A, B, skill, info);
        // Casting affinity: CastBonusRatio when the caster's element equals the skill's,
        // CastPenaltyRatio when the caster's element is weak to the skill's, otherwise
        // NeutralRatio.
        float castingMult = NeutralRatio;
        if (A.UnitElement == (Unit.Element)skill.Element)
        {
            castingMult = CastBonusRatio;
        }
        else
        {
            var elemenBalance = getElemBalanceEnum(A.UnitElement, (Unit.Element)skill.Element);
            if (elemenBalance == BattleInfo.ElementBalance.Vulner)
                castingMult = CastPenaltyRatio;
        }
        // Defender MP is halved with integer division, and the difference is held at a minimum of
        // 1, so magic never falls to zero before the multipliers.
        int magicDiff = Mathf.Max(getReduceBonus(A.MagicPower, true) - getReduceBonus(B.MagicPower, false)/2, 1);
        int skillPower = skill.GetPowerByLv(1);
        // Only outside co-op, and only for teams 0 and 1, is the caster's owned skill level used
        // for power; every other case uses level 1.
        if (!SceneController.GetInstance().IsCoOp)
        {
            if(A.Team <= 1 )
                skillPower = skill.GetPowerByLv(ClientData.instance.GetSkill(skill.id).GetLv());
        }
        float value = Mathf.Round(magicDiff * (skillPower*0.01f) * terrainMult * elementMult * castingMult);
        float multiplier = 1.0f;
        if (A.passiveSkills.PossibleMyDamageChange(skill, out multiplier))
        {
            info.APassiveSkillId = A.passiveSkills.id;
            value *= multiplier;
        }
        if (B.passiveSkills.PossibleEnemyDamageChange(skill, out multiplier))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            value *= multiplier;
        }

        // Non-positive results become 1; unlike the physical path, there is no damage-immunity
        // step here.
        if (value <= 0)
        {
            return 1;
        }
        return (int)value;
    }

    /// <summary>
    /// Rolling counterpart of MagicProbe, using getElementBonus and getTerrainBonus, which may roll
    /// passives.
    /// </summary>
    static int MagicCalculator(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float elementMult = getElementBonus(A, B, skill, info);
        float terrainMult = getTerrainBonus(A, B, skill, info);
        float castingMult = NeutralRatio;
        if (A.UnitElement == (Unit.Element)skill.Element)
        {
            castingMult = CastBonusRatio;
        }
        else
        {
            var elemenBalance = getElemBalanceEnum(A.UnitElement, (Unit.Element) skill.Element);
            if (elemenBalance == BattleInfo.ElementBalance.Vulner)
                castingMult = CastPenaltyRatio;
        }
        int magicDiff = Mathf.Max(getReduceBonus(A.MagicPower, true) - getReduceBonus(B.MagicPower, false)/2, 1);
        int skillPower = skill.GetPowerByLv(1);
        if (!SceneController.GetInstance().IsCoOp)
        {
            if (A.Team <= 1)
                skillPower = skill.GetPowerByLv(ClientData.instance.GetSkill(skill.id).GetLv());
        }
        float value = Mathf.Round(magicDiff * (skillPower * 0.01f) * terrainMult * elementMult * castingMult);
        float multiplier = 1.0f;
        if (A.passiveSkills.isMyDamageChange(skill, out multiplier))
        {
            info.APassiveSkillId = A.passiveSkills.id;
            value *= multiplier;
        }
        if (B.passiveSkills.isEnemyDamageChange(skill, out multiplier))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            value *= multiplier;
        }

        if (value <= 0)
        {
            return 1;
        }
        return (int)value;
    }

    /// <summary>
    /// Heal amount is the caster's magic power times skill power / 100, so MP 60 at power 150 gives
    /// 90, scaled by the target's enemy-damage passive and rounded to nearest.
    /// </summary>
    static int HealProbe(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        // Teams below 3 use the owned skill level from ClientData; higher teams use level 1.
        int skillPower = A.Team < 3 ? skill.GetPowerByLv(ClientData.instance.GetSkill(skill.id).GetLv()) : skill.GetPowerByLv(1);
        float healValue = (getReduceBonus(A.MagicPower, true) * (skillPower * 0.01f));
        float multiplier = 1.0f;
        if (B.passiveSkills.PossibleEnemyDamageChange(skill, out multiplier))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            healValue *= multiplier;
        }
        return Mathf.RoundToInt(healValue);
    }

    /// <summary>
    /// Rolling counterpart of HealProbe; the caster's own damage-change passive is not applied to
    /// heals.
    /// </summary>
    static int HealCalculator(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        int skillPower = A.Team < 3 ? skill.GetPowerByLv(ClientData.instance.GetSkill(skill.id).GetLv()) : skill.GetPowerByLv(1);
        float healValue = (getReduceBonus(A.MagicPower, true) * (skillPower * 0.01f));
        float multiplier = 1.0f;
        if (B.passiveSkills.isEnemyDamageChange(skill, out multiplier))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            healValue *= multiplier;
        }
        return Mathf.RoundToInt(healValue);
    }

    /// <summary>
    /// Higher ground gives a flat 1.5, not TerrainBonusRatio. Lower ground is only marked Vulner
    /// and keeps 1.0. In this probe version, a certain terrain-immunity passive is checked first
    /// and forces Balance.
    /// </summary>
    public static float ProbeTerrainBonus(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float result = 1.0f;
        if (isTerrainPossibleAvoidBonus(B))
        {
            result = 1f;
            info.BPassiveSkillId = B.passiveSkills.id;
            info.TerrainResult = BattleInfo.TerrainBalance.Balance;
        }
        else
        {
            float AGridHeight = MapContainer.GetInstance().GetGridHeight(A.gridPos);
            float BGridHeight = MapContainer.GetInstance().GetGridHeight(B.gridPos);

            if (AGridHeight > BGridHeight)
            {
                result = 1.5f;
                info.TerrainResult = BattleInfo.TerrainBalance.Overcome;
            }
            else
            {
                info.TerrainResult = AGridHeight == BGridHeight ? BattleInfo.TerrainBalance.Balance : BattleInfo.TerrainBalance.Vulner; ;
            }
        }
        return result;
    }

    /// <summary>
    /// Heights are compared first. The terrain-immunity passive is asked only when the result is
    /// not Balance, so equal heights never trigger that check; when it fires, the multiplier
    /// returns to 1 and the result to Balance.
    /// </summary>
    static float getTerrainBonus(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float result = 1.0f;
        float AGridHeight = MapContainer.GetInstance().GetGridHeight(A.gridPos);
        float BGridHeight = MapContainer.GetInstance().GetGridHeight(B.gridPos);

        if (AGridHeight > BGridHeight)
        {
            result = 1.5f;
            info.TerrainResult = BattleInfo.TerrainBalance.Overcome;
        }
        else
        {
            info.TerrainResult = AGridHeight == BGridHeight ? BattleInfo.TerrainBalance.Balance : BattleInfo.TerrainBalance.Vulner; ;
        }
        if (info.TerrainResult != BattleInfo.TerrainBalance.Balance && isTerrainAvoidBonus(B))
        {
            result = 1f;
            info.BPassiveSkillId = B.passiveSkills.id;
            info.TerrainResult = BattleInfo.TerrainBalance.Balance;
        }
        return result;
    }

    /// <summary>
    /// Gives ClassesBonusRatio when A's class is in the predator list of B's class; there is no
    /// penalty branch, so ClassesResult otherwise keeps its default Balance. Both paths share this
    /// method.
    /// </summary>
    static float getClassesBonus(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float result = 1.0f;

        if (isClassesAvoidBonus(B))
        {
            info.BPassiveSkillId = B.passiveSkills.id;
        }
        else
        {
            ClassObject BClassData = ClientData.instance.GetUnitClassData(B.UnitID);
            UnitDataObject AUnitData = ClientData.GetUnitData(A.UnitID);
            if (BClassData != null && BClassData.predatorIDs != null && BClassData.predatorIDs.Contains(AUnitData._class))
            {
                result = ClassesBonusRatio;
                info.ClassesResult = BattleInfo.ClassesBalance.Overcome;
            }
        }
        return result;
    }

    /// <summary>
    /// Chooses the element multiplier: 0 for a certain immunity, otherwise unit against unit when
    /// the skill has no element, or skill element against B's unit element.
    /// </summary>
    public static float ProbeElementBonus(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float result = 1.0f;
        if (isElementPossibleImmune(A.UnitElement, B, skill, info))
        {
            result = 0f;
        }
        else if (isElementAvoidBonus(B, info))
        {
            result = 1.0f;
        }
        else
        {
            float AElementalBonus = getElementBalance(A.UnitElement, B.UnitElement);
            float SkillElementalBonus = getElementBalance((Unit.Element)skill.Element, B.UnitElement); 

            if (skill.Element == (int)Unit.Element.None)
            {
                result = AElementalBonus;
            }
            else
            {
                result = SkillElementalBonus;
            }
            
        }
        // ElementResult is derived from the number, not the enum. With default ratios, 1.5 gives
        // Overcome, 1.0 gives Balance, and both 0.8 and an immunity 0 give Vulner.
        if (result > 1.0f)
        {
            info.ElementResult = BattleInfo.ElementBalance.Overcome;
        }
        else
        {
            info.ElementResult = result == 1.0f ? BattleInfo.ElementBalance.Balance : BattleInfo.ElementBalance.Vulner; 
        }
        return result;
    }

    /// <summary>
    /// Rolling counterpart of ProbeElementBonus; the immunity passive is decided by its
    /// isOccurrence check.
    /// </summary>
    static float getElementBonus(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float result = 1.0f;
        if (isElementImmune(A.UnitElement, B, skill, info))
        {
            result = 0f;
        }
        else if(isElementAvoidBonus(B, info))
        {
            result = 1.0f;
        }
        else
        {
            float AElementalBonus = getElementBalance(A.UnitElement, B.UnitElement);
            float SkillElementalBonus = getElementBalance((Unit.Element)skill.Element, B.UnitElement);

            if (skill.Element == (int)Unit.Element.None)
            {
                result = AElementalBonus;
            }
            else
            {
                result = SkillElementalBonus;
            }
        }
        if (result > 1.0f)
        {
            info.ElementResult = BattleInfo.ElementBalance.Overcome;
        }
        else
        {
            info.ElementResult = result == 1.0f ? BattleInfo.ElementBalance.Balance : BattleInfo.ElementBalance.Vulner;   
        }
        return result;
    }

    /// <summary>
    /// Turns the element relation into ElementBonusRatio, ElementPenaltyRatio or NeutralRatio; with
    /// defaults, 1.5, 0.8 or 1.0.
    /// </summary>
    static float getElementBalance(Unit.Element A, Unit.Element B)
    {
        BattleInfo.ElementBalance result = getElemBalanceEnum(A, B);
        if (result == BattleInfo.ElementBalance.Overcome)
            return ElementBonusRatio;
        if (result == BattleInfo.ElementBalance.Vulner)
            return ElementPenaltyRatio;
        return NeutralRatio;
    }

    /// <summary>
    /// Light and Darkness each overcome the other with no weakness. Earth beats Water, Water beats
    /// Fire, Fire beats Wind and Wind beats Earth, and each reverse pairing is Vulner. None and
    /// every other pairing is Balance.
    /// </summary>
    static BattleInfo.ElementBalance getElemBalanceEnum(Unit.Element A, Unit.Element B)
    {
        BattleInfo.ElementBalance result = BattleInfo.ElementBalance.Balance;
        if(A== Unit.Element.Light)
        {
            result = B == Unit.Element.Darkness ? BattleInfo.ElementBalance.Overcome : BattleInfo.ElementBalance.Balance;
        }
        else if (A == Unit.Element.Darkness)
        {
            result = B == Unit.Element.Light ? BattleInfo.ElementBalance.Overcome : BattleInfo.ElementBalance.Balance;
        }
        else if (A == Unit.Element.Earth)
        {
            result = B == Unit.Element.Water ? BattleInfo.ElementBalance.Overcome : B == Unit.Element.Wind ? BattleInfo.ElementBalance.Vulner : BattleInfo.ElementBalance.Balance;
        }
        else if (A == Unit.Element.Water)
        {
            result = B == Unit.Element.Fire ? BattleInfo.ElementBalance.Overcome : B == Unit.Element.Earth ? BattleInfo.ElementBalance.Vulner : BattleInfo.ElementBalance.Balance;
        }
        else if (A == Unit.Element.Fire)
        {
            result = B == Unit.Element.Wind ? BattleInfo.ElementBalance.Overcome : B == Unit.Element.Water ? BattleInfo.ElementBalance.Vulner : BattleInfo.ElementBalance.Balance;
        }
        else if (A == Unit.Element.Wind)
        {
            result = B == Unit.Element.Earth ? BattleInfo.ElementBalance.Overcome : B == Unit.Element.Fire ? BattleInfo.ElementBalance.Vulner : BattleInfo.ElementBalance.Balance;
        }
        return result;
    }

    /// <summary>
    /// Skill multiplier is power / 100, so power 120 gives 1.2; teams below 3 use the owned level
    /// from ClientData, the rest level 1.
    /// </summary>
    static float getSkillBonus(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float result = 1.0f;
        int skillPower = A.Team < 3 ? skill.GetPowerByLv(ClientData.instance.GetSkill(skill.id).GetLv()) : skill.GetPowerByLv(1);
        result = skillPower * 0.01f;
        return result;
    }

    static float ProbeSkillBonus (Unit A, Unit B, Skill skill, BattleInfo info) {
        float result = 1.0f;
        int skillPower = A.Team < 3 ? skill.GetPowerByLv(ClientData.instance.GetSkill(skill.id).GetLv()) : skill.GetPowerByLv(1);
        result = skillPower * 0.01f;
        return result;
    }

    /// <summary>
    /// A heal flag without a damage flag is a heal; isLifeSteal below needs both flags.
    /// </summary>
    static bool isHealing(Skill skill)
    {
        return (Skill.UsageHeal(skill.usage) && !Skill.UsageDamage(skill.usage));
    }

    static bool isLifeSteal(Skill skill)
    {
        return (Skill.UsageHeal(skill.usage) && Skill.UsageDamage(skill.usage));
    }

    /// <summary>
    /// Buff or debuff usage counts as pure only when the skill deals no damage.
    /// </summary>
    static bool isPureBuff(Skill skill)
    {
        if (Skill.UsageBuff(skill.usage) || Skill.UsageDebuff(skill.usage))
        {
            if (!Skill.UsageDamage(skill.usage))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Magic and songs never crit. Otherwise the attacker's critical stat, after any reduction and
    /// plus the adder of a matching critical-increase passive, is compared with a draw from
    /// Range(0, 1000); for example, 150 + 50 succeeds on draws below 200.
    /// </summary>
    static bool isCritical(Unit A, Unit B, Skill skill,  BattleInfo info)
    {
        if (skill.IsMagic || skill.IsSong)
            return false;

        int Critical = getReduceBonus(A.Critical, true);

        var passiveEff = A.passiveSkills.getPSEffect(Unit.Faction.Player, PassiveSkill.TriggerTime.UsingSkill, PassiveSkill.Type.Property, PassiveSkill.TypeEffect.Increase);
        if (passiveEff != null && passiveEff.hasUnitProp(Unit.Property.Critical) && passiveEff.hasSkillType(skill) && passiveEff.isOccurrence())
        {
            info.APassiveSkillId = A.passiveSkills.id;
            Critical += passiveEff.GetAdder();
        }
        int raND = randTable.Range(0, 1000);
        return raND < Critical;
    }

    /// <summary>
    /// Skills that move either unit, and magic and songs, skip the block and counter checks in
    /// GetResult.
    /// </summary>
    static bool isNonBlockSkill(Skill skill)
    {
        return skill.SelfMove > 0 || skill.TargetMove > 0 || skill.IsMagic || skill.IsSong;
    }

    /// <summary>
    /// Succeeds when the draw is below the defender's block stat after any reduction.
    /// </summary>
    static bool isBlock(Unit A, Unit B, Skill skill)
    {
        int raND = randTable.Range(0, 1000);
        return raND < getReduceBonus(B.Block, false);
    }

    /// <summary>
    /// No counter during a counter battle, for a defender without class data, for a non-adjacent
    /// attacker or for a skill that cannot trigger one; otherwise the defender's counter stat is
    /// compared with a draw.
    /// </summary>
    static bool isCounterAttack(Unit A, Unit B, Skill skill)
    {
        ClassObject BClassData = ClientData.instance.GetUnitClassData(B.UnitID);

        if (isCounterBattle || BClassData == null)
            return false;

        if (isNeighbor(A, B) && skill.CanTriggerCounter)
        {
            int raND = randTable.Range(0, 1000);
            return raND < getReduceBonus(B.CounterAtk, false);

        }
        return false;
    }

    /// <summary>
    /// True when the defender's special passive is the kind isSente reports and it fires; GetResult
    /// then upgrades Counter to SpecialCounter.
    /// </summary>
    static bool isSpecialCounter(Unit B)
    {
        var passiveEff = B.passiveSkills.getSpecialEffect();
        if (passiveEff != null && passiveEff.isSente() && passiveEff.isOccurrence())
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adjacent means Manhattan distance exactly 1, so diagonal cells and the same cell do not
    /// count.
    /// </summary>
    static bool isNeighbor(Unit A, Unit B)
    {
        bool result = false;
        if (Mathf.Abs(A.gridPos.X - B.gridPos.X) + Mathf.Abs(A.gridPos.Y - B.gridPos.Y) == 1)
            result = true;
        return result;
    }

    /// <summary>
    /// The attacker's all-property decrease is checked first; if it holds, the defender's stats are
    /// reduced, and only otherwise is the defender's own passive checked, which reduces the
    /// attacker's stats.
    /// </summary>
    static void probePriority(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        isReduceA = false;
        isReduceB = false;

        if(probeReduceProp(A.passiveSkills))
        {
            isReduceB = true;
            info.APassiveSkillId = A.passiveSkills.id;
        }
        else if (probeReduceProp(B.passiveSkills))
        {
            isReduceA = true;
            info.BPassiveSkillId = B.passiveSkills.id;
        }
    }

    /// <summary>
    /// Rolling counterpart of probePriority; it must run before any getReduceBonus call in
    /// GetResult, because it resets both flags.
    /// </summary>
    static void handlePriority(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        isReduceA = false;
        isReduceB = false;

        if (isPassiveReduceAllProp(A.passiveSkills))
        {
            isReduceB = true;
            info.APassiveSkillId = A.passiveSkills.id;
        }
       else if (isPassiveReduceAllProp(B.passiveSkills))
        {
            isReduceA = true;
            info.BPassiveSkillId = B.passiveSkills.id;
        }
    }

    /// <summary>
    /// At most one effect applies, in this order. TheWall caps damage at a quarter of B's MaxHP, so
    /// MaxHP 400 caps it at 100. ChildOfDestiny keeps B at 1 HP when damage exceeds current HP.
    /// Reflexo scales A's damage in a counter battle. Temptation scales it against a target of the
    /// matching gender. The probe version applies an effect only when !isProb().
    /// </summary>
    static void probeFinalDamage(Unit A, Unit B, BattleInfo info)
    {
        var AS = A.passiveSkills.getSpecialEffect();
        var BS = B.passiveSkills.getSpecialEffect();

        // Heal results are excluded here, so a heal is never capped.
        if (BS != null && BS.isTheWall() && !BS.isProb() && info.Result != BattleInfo.BattleResult.Heal)
        {
            int maxPowerOfDamage = Mathf.RoundToInt(B.MaxHP * 0.25f);
            if (info.Damage > maxPowerOfDamage)
            {
                info.BPassiveSkillId = B.passiveSkills.id;
                info.Damage = maxPowerOfDamage;
            }
        }
        else if (BS != null && BS.isChildOfDestiny() && !BS.isProb() && info.Result != BattleInfo.BattleResult.Heal && info.Damage > B.HP)
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            info.Damage = B.HP - 1;
        }
        else if (AS != null && AS.isReflexo() && !AS.isProb() && isCounterBattle)
        {
            info.APassiveSkillId = A.passiveSkills.id;
            info.Damage = Mathf.RoundToInt(info.Damage * AS.GetRatio());
        }
        else if (AS != null && AS.isTemptation() && !AS.isProb() && AS.getFactionGender() == B.gender)
        {
            info.APassiveSkillId = A.passiveSkills.id;
            info.Damage = Mathf.RoundToInt(info.Damage * AS.GetRatio());

        }
    }

    /// <summary>
    /// Same priority chain as probeFinalDamage, with each effect decided by its isOccurrence check.
    /// </summary>
    static void handleFinalDamage(Unit A, Unit B, BattleInfo info)
    {
        var AS = A.passiveSkills.getSpecialEffect();
        var BS = B.passiveSkills.getSpecialEffect();
        if (BS != null && BS.isTheWall() && BS.isOccurrence() && info.Result != BattleInfo.BattleResult.Heal)
        {
             int maxPowerOfDamage = Mathf.RoundToInt(B.MaxHP * 0.25f);
             if (info.Damage > maxPowerOfDamage)
             {
                 info.BPassiveSkillId = B.passiveSkills.id;
                 info.Damage = maxPowerOfDamage;
             }
        }
        else if (BS != null && BS.isChildOfDestiny() && BS.isOccurrence() && info.Result != BattleInfo.BattleResult.Heal && info.Damage > B.HP)
        {
            info.BPassiveSkillId = B.passiveSkills.id;
            info.Damage = B.HP - 1;
        }
        else if (AS != null && AS.isReflexo() && AS.isOccurrence() &&   isCounterBattle)
        {
            info.APassiveSkillId = A.passiveSkills.id;
            info.Damage = Mathf.RoundToInt(info.Damage * AS.GetRatio());
        }
        else if (AS != null && AS.isTemptation() && AS.isOccurrence() && AS.getFactionGender() == B.gender)
        {
            info.APassiveSkillId = A.passiveSkills.id;
            info.Damage = Mathf.RoundToInt(info.Damage*AS.GetRatio());

        }
    }

    /// <summary>
    /// Returns the hit chance out of 1000 that isOccurrence rolls against: the skill's occurrence
    /// when nonzero, else 950 + hit rate - dodge, so hit 30 against dodge 80 gives 900.
    /// </summary>
    public static int ProbeEvasion(Unit A, Unit B, Skill skill)
    {
        int reusltOccurrence = A.Team < 3 ? skill.GetOccurrenceByLv(ClientData.instance.GetSkill(skill.id).GetLv()) : skill.GetOccurrenceByLv(1);
        if (reusltOccurrence == 0)
        {
            int AHitRate = getReduceBonus(A.HitRate, true);
            int BDodge = getReduceBonus(B.Dodge, false);
            int EvasionRatio = AHitRate - BDodge;
            return EvasionRatio + 950;
        }
        return reusltOccurrence;
    }

    /// <summary>
    /// A zero occurrence uses the hit-versus-dodge formula; an occurrence of exactly 1000 succeeds
    /// without drawing from the table; any other value is compared with a draw.
    /// </summary>
    static bool isOccurrence(Unit A, Unit B, Skill skill)
    {
        int raND = 0;
        int reusltOccurrence = A.Team < 3 ? skill.GetOccurrenceByLv(ClientData.instance.GetSkill(skill.id).GetLv()) : skill.GetOccurrenceByLv(1);

        if (reusltOccurrence == 0)
        {
            raND = randTable.Range(0, 1000);
            int AHitRate = getReduceBonus(A.HitRate, true);
            int BDodge = getReduceBonus(B.Dodge, false);
            int EvasionRatio = AHitRate - BDodge;
            return raND < EvasionRatio + 950;
        }
        if (reusltOccurrence == 1000)
            return true;
        raND = randTable.Range(0,1000);
        return raND < reusltOccurrence;
    }

    /// <summary>
    /// Computes only the HP-over-time value for the buff and applies nothing to the subject.
    /// </summary>
    public static int SongBuffHPEffect(Unit caster, Unit subject, int buffID)
    {
        float pM = 0;
        int pA = 0, hpE = 0;
        handleBuffValue(caster, subject, buffID, ref pM, ref pA, ref hpE);
        return hpE;
    }

    /// <summary>
    /// Computes the buff values from caster and subject, then applies them to the subject.
    /// </summary>
    public static void HandleBuff(Unit caster, Unit subject, int buffID)
    {
        float pM = 0;
        int pA = 0, hpE = 0;
        handleBuffValue(caster, subject, buffID, ref pM, ref pA, ref hpE);
        subject.ApplyBuff(buffID, pM, pA, hpE);
    }

    /// <summary>
    /// Handles each buff in the skill's list in turn. A buff blocked by the target's immunity
    /// passive is skipped. A buff with a chance entry at the same index is applied only on a draw
    /// below it, and a buff without one is always applied.
    /// </summary>
    static void handleBuff(Unit A, Unit B, Skill skill, BattleInfo info)
    {
        float pM=0;
        int pA=0, hpE = 0;
        for (int i = 0; i < skill.buffIDs.Count; i++)
        {
            if (isPassiveImmuneBuff(B.passiveSkills, skill.buffIDs[i], info))
                continue;
            if (skill.buffProb != null && i < skill.buffProb.Count)
            {
                int raND = randTable.Range(0, 1000);
                if (raND < skill.buffProb[i])
                {
                    // The three ref values are shared across iterations, but handleBuffValue
                    // overwrites all of them each call, so no earlier buff's values leak in.
                    handleBuffValue(A, B, skill.buffIDs[i], ref pM, ref pA, ref hpE);
                    B.ApplyBuff(skill.buffIDs[i], pM, pA, hpE);
                }
            }
            else
            {
                handleBuffValue(A, B, skill.buffIDs[i], ref pM, ref pA, ref hpE);
                B.ApplyBuff(skill.buffIDs[i], pM, pA, hpE);
            }
        }
    }

    /// <summary>
    /// Reads the buff's property multiplier, property adder and HP-effect value; only HP-over-time
    /// buffs replace the HP value.
    /// </summary>
    static void handleBuffValue(Unit A, Unit B, int buffId, ref float propMult, ref int propAdd, ref int hpEffValue)
    {

        int propM = Buff.GetPropertyMultitpier(buffId);
        int propA = Buff.GetPropertyAdder(buffId);
        int hpEff = Buff.GetHpEffectValue(buffId);
        switch (Buff.GetType(buffId))
        {
            case Buff.Type.AffectHPOverTime:
            {
                // The +1 keeps the divisor above zero when the target has no magic power.
                float bDamResist = getReduceBonus(B.MagicPower, false) + 1;
                // Coefficient is 0.15 times the caster/target MP ratio, at least 0.15 and at most
                // 0.45. Example: caster MP 60 against target MP 19 gives 60/20 = 3, so 0.45, and a
                // 200 MaxHP target gets 90, negative when the buff type is not buff.
                float regenCof = Mathf.Min(0.15f * Mathf.Max(getReduceBonus(A.MagicPower, true) / bDamResist, 1f), 0.45f);
                hpEff = (int)(B.MaxHP * regenCof * (Buff.GetEffType(buffId) == Buff.EffectType.buff ? 1 : -1));
                break;
            }
            case Buff.Type.ModifyProperty:
            {
                break;
            }
            default:
            {
                break;
            }
        }
        propMult = propM;
        propAdd = propA;
        hpEffValue = hpEff;
    }

    /// <summary>
    /// True when the target's buff-immunity passive lists this buff id and fires; the passive id is
    /// recorded on info.
    /// </summary>
    static bool isPassiveImmuneBuff(PassiveSkill passive, int buffId, BattleInfo info)
    {
        var passiveEff = passive.getPSEffect(Unit.Faction.Enemy, PassiveSkill.TriggerTime.Attacked, PassiveSkill.Type.Buff, PassiveSkill.TypeEffect.Immune);
        if (passiveEff != null && passiveEff.hasTargetID(buffId) && passiveEff.isOccurrence())
        {
            info.BPassiveSkillId = passive.id;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the predicted result in the same branch order as GetResult but with no hit, critical,
    /// block, counter or buff rolls. Sudden death is reported as 0 here. The clear-debuff branch
    /// still removes B's debuffs.
    /// </summary>
    public static int ProbeResultValue(Unit A, Unit B, Skill skill, out BattleInfo info)
    {
        BattleInfo result = new BattleInfo();

        probePriority(A, B, skill, result);
        SceneController scene = SceneController.GetInstance();
        result.SubjectUnitIdx = scene.GetUnitIndex(A);
        result.ObjectUnitIdx = scene.GetUnitIndex(B);
        // Life steal is checked before healing because both carry the heal flag; the heal is
        // computed first and stored as StealHP beside the damage.
        if (isLifeSteal(skill))
        {
            int heal2 = HealProbe(A, B, skill, result);
            if (skill.IsMagic)
            {
                result.Damage = MagicProbe(A, B, skill, result);
            }
            else
            {
                result.Damage = ValueProbe(A, B, skill, result);
            }
            result.StealHP = heal2;
            result.Result = BattleInfo.BattleResult.LifeSteal;
        }
        else if (isHealing(skill))
        {
            int heal = HealProbe(A, B, skill, result);
            result.Damage = heal;
            // A target whose passive turns heals into damage gets the heal amount as a Damage
            // result.
            if (B.passiveSkills.PossibleHealGiveDamage(skill))
            {
                result.BPassiveSkillId = B.passiveSkills.id;
                result.Result = BattleInfo.BattleResult.Damage;
            }
            else
                result.Result = BattleInfo.BattleResult.Heal;
        }
        else if (Skill.UsageProbDeath(skill.usage))
        {
            result.Damage = 0;
            result.Result = BattleInfo.BattleResult.SuddenDeath;
        }
        else if (Skill.UsageClearDebuff(skill.usage))
        {
            result.Damage = 0;
            B.RemoveAllDebuff();
            result.Result = BattleInfo.BattleResult.NoDamage;
            result.BuffResult = BattleInfo.BuffStatus.CancelBuff;
        }
        else if (isPureBuff(skill))
        {
            result.Damage = 0;
            result.Result = BattleInfo.BattleResult.NoDamage;
            result.BuffResult = BattleInfo.BuffStatus.Buff;
        }
        else if (skill.IsSong)
        {
            result.Damage = 0;
            result.Result = BattleInfo.BattleResult.Song;
        }
        else
        {
            // Alchemy uses the magic formula even when the skill is not marked magic.
            int damage = skill.IsMagic || skill.skillType == Skill.Type.Alchemy ? MagicProbe(A, B, skill, result) : ValueProbe(A, B, skill, result);
            result.Damage = damage;
            result.Result = BattleInfo.BattleResult.Damage;
        }
        // Final-damage effects run on every branch, after the base value is set.
        probeFinalDamage(A, B, result);
        info = result;
        return result.Damage;
    }

    /// <summary>
    /// Rolls and applies one action. It records whether this is a counter battle, sets stat
    /// reductions, rolls the hit, applies buffs, picks the result branch, then runs final-damage
    /// effects.
    /// </summary>
    public static BattleInfo GetResult(Unit A, Unit B, Skill skill, bool isCounter = false)
    {
        BattleInfo result = new BattleInfo();
        isCounterBattle = isCounter;
        handlePriority(A, B, skill, result);
        SceneController scene = SceneController.GetInstance();
        result.SubjectUnitIdx = scene.GetUnitIndex(A);
        result.ObjectUnitIdx = scene.GetUnitIndex(B);
        // A miss yields Flee with 0 damage, and no buffs are rolled or applied.
        if (isOccurrence(A, B, skill)) // 스킬 발동 여부
        {
            // Buffs are rolled and applied on every hit, before the branch for the skill's kind is
            // chosen.
            handleBuff(A, B, skill, result);
            if (isLifeSteal(skill))
            {
                int heal2 = HealCalculator(A, B, skill, result);
                if (skill.IsMagic)
                {
                    result.Damage = MagicCalculator(A, B, skill, result);
                }
                else
                {
                    result.Damage = ValueCalculator(A, B, skill, result);
                }
                result.StealHP = heal2;
                result.Result = BattleInfo.BattleResult.LifeSteal;
            }
            else if (isHealing(skill))
            {
                int heal = HealCalculator(A, B, skill, result);
                result.Damage = heal;
                if (B.passiveSkills.isHealGiveDamage(skill))
                {
                    result.BPassiveSkillId = B.passiveSkills.id;
                    result.Result = BattleInfo.BattleResult.Damage;
                }
                else
                    result.Result = BattleInfo.BattleResult.Heal;

            }
            else if (Skill.UsageProbDeath(skill.usage))
            {
                // Sudden death is reported as 99999 damage, while the probe path reports 0.
                result.Damage = 99999;
                result.Result = BattleInfo.BattleResult.SuddenDeath;
            }
            else if (Skill.UsageClearDebuff(skill.usage))
            {
                result.Damage = 0;
                B.RemoveAllDebuff();
                result.Result = BattleInfo.BattleResult.NoDamage;
                result.BuffResult = BattleInfo.BuffStatus.CancelBuff;
            }
            else if (isPureBuff(skill))
            {
                // Damage is not set here and keeps the BattleInfo default of 0.
                result.Result = BattleInfo.BattleResult.NoDamage;
                result.BuffResult = BattleInfo.BuffStatus.Buff;
            }
            else if (skill.IsSong)
            {
                result.Damage = 0;
                result.Result = BattleInfo.BattleResult.Song;
            }
            else
            {
                int damage = skill.IsMagic || skill.skillType == Skill.Type.Alchemy ? MagicCalculator(A, B, skill, result) : ValueCalculator(A, B, skill, result);
                if (skill.id == Skill.ComboSkillIndex || skill.id == Skill.ComboChootSkillIndex)
                    result.IsCombo = true;
                // The critical roll comes before the block and counter rolls, so it draws first; a
                // critical doubles the integer damage.
                if (isCritical(A, B, skill, result))
                {
                    damage *= 2;
                    result.IsCriticalHit = true;
                }
                // Moving, magic and song skills skip block and counter. Magic or song with no
                // movement leaves Result at its default Damage.
                if (isNonBlockSkill(skill))
                {
                    result.Damage = damage;
                    if (Skill.UsageClearDebuff(skill.usage))
                    {
                        result.Damage = 0;
                        B.RemoveAllDebuff();
                        result.Result = BattleInfo.BattleResult.NoDamage;
                        result.BuffResult = BattleInfo.BuffStatus.CancelBuff;
                    }
                    else if (skill.SelfMove > 0 && skill.TargetMove > 0)
                    {
                        result.Result = BattleInfo.BattleResult.AssaultAndKnock;
                    }
                    else if(skill.SelfMove > 0)
                    {
                        result.Result = BattleInfo.BattleResult.Assault;
                    }
                    else if(skill.TargetMove > 0)
                    {
                        result.Result = BattleInfo.BattleResult.Knockback;
                    }
                    result.targetMove = skill.TargetMove;
                    result.selfMove = skill.SelfMove;
                    result.moveOrder = BattleInfo.TriggerOrder.Self;
                }
                else if (isBlock(A, B, skill))
                {
                    result.Damage = 0;
                    result.Result = BattleInfo.BattleResult.Block;
                }
                else if (!isCounterBattle &&   isCounterAttack(A, B, skill))
                {
                    result.Damage = damage;
                    result.Result = BattleInfo.BattleResult.Counter;
                    if (isSpecialCounter(B))
                    {
                        result.BPassiveSkillId = B.passiveSkills.id;
                        result.Result = BattleInfo.BattleResult.SpecialCounter;
                    }
                }
                else
                {
                    result.Damage = damage;
                    result.Result = BattleInfo.BattleResult.Damage;
                }
            }
        }
        else
        {
            result.Result = BattleInfo.BattleResult.Flee;
            result.Damage = 0;
        }
        // Runs on misses too; it can still record a passive id even when damage stays 0.
        handleFinalDamage(A, B, result);
        return result;
    }

    #endregion

    /// <summary>
    /// Logs both grid positions, their heights and the skill name.
    /// </summary>
    static void debugInfo(Unit A, Unit B, Skill skill)
    {
        Point gridA = A.gridPos;
        Point gridB = B.gridPos;

        float terrainA = MapContainer.GetInstance().GetGridHeight(gridA);
        float terrainB = MapContainer.GetInstance().GetGridHeight(gridB);

        Debug.Log(gridA.ToString() + " " + gridB.ToString() + " " + terrainA + " " + terrainB + " " + skill.Name);
    }

    /// <summary>
    /// Result of one action: amounts, outcome kind, buff status, element, class and terrain
    /// relations, the ids of passives that fired, unit indexes and movement.
    /// </summary>
    public class BattleInfo
    {
        public int Damage;
        public int Heal;
        public int StealHP;
        public int APassiveSkillId;
        public int BPassiveSkillId;
        public enum BattleResult { NoDamage, Damage, Flee, Block, Heal, Immune, Counter, SpecialCounter, LifeSteal, Knockback, Assault, SuddenDeath, Song, AssaultAndKnock }
        /// <summary>
        /// Defaults to Damage, so any branch that does not set Result reports damage.
        /// </summary>
        public BattleResult Result = BattleResult.Damage;
        public enum BuffStatus { NoBuff, Buff, DeBuff, CancelBuff }
        public BuffStatus BuffResult;

        public enum ElementBalance { Balance, Overcome, Vulner }
        public ElementBalance ElementResult;

        public enum ClassesBalance { Balance, Overcome, Vulner }
        public ClassesBalance ClassesResult;

        public enum TerrainBalance { Balance, Overcome, Vulner }
        public TerrainBalance TerrainResult;

        /// <summary>
        /// -1 until filled from the scene's unit indexes.
        /// </summary>
        public int SubjectUnitIdx = -1;
        public int ObjectUnitIdx = -1;
        public int targetMove;
        public int selfMove;
        public enum TriggerOrder { Same, Self, Target }
        public TriggerOrder moveOrder;

        public bool IsCriticalHit = false;
        public bool IsCombo = false;
        

        public bool isDamageOnly()
        {
            return Result == BattleResult.Damage;
        }

        /// <summary>
        /// Damage-dealing results include counters, moves, life steal and sudden death; Block,
        /// Flee, Heal, NoDamage, Song and Immune are excluded.
        /// </summary>
        public bool isDealingDamage()
        {
            return Result == BattleResult.Damage || 
                Result == BattleResult.Counter || 
                Result == BattleResult.SpecialCounter ||
                Result == BattleResult.Knockback ||
                Result == BattleResult.LifeSteal ||
                Result == BattleResult.Assault || 
                Result == BattleResult.AssaultAndKnock || 
            Result == BattleResult.SuddenDeath;
        }

        public bool isSuddenDeath()
        {
            return Result == BattleResult.SuddenDeath;
        }

        public bool isKnockback()
        {
            return Result == BattleResult.Knockback || Result == BattleResult.AssaultAndKnock;
        }

        public bool isAssult()
        {
            return Result == BattleResult.Assault || Result == BattleResult.AssaultAndKnock;
        }

        /// <summary>
        /// Only plain damage and the movement results qualify for a combo, not counters or life
        /// steal.
        /// </summary>
        public bool isComboable()
        {
            return Result == BattleResult.Damage || 
                Result == BattleResult.Knockback || 
                Result == BattleResult.Assault || 
            Result == BattleResult.AssaultAndKnock;
        }
    }
}
