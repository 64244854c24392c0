/*
 * Holds one buff applied to a unit: its prototype id plus the per-instance turn, HP threshold and
 * usage count. All other properties read straight through to Buff.protoBuffs[id], so id must be a
 * valid index into a list Setup has filled before any of them is read. getDuration adjusts a
 * debuff's duration using a passive skill's special effect.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 走伺服器丟下來的 Buff 設定
/// </summary>
public class EquippedBuff {
    public int id = -1;//在伺服器指定的Id
    public int activationTurn = -1; //buff是在幾回合時附加的
    public int hpEffectValue; //與時間有關的 Buff 至剩下多少HP時要移除
    public int timesUsed; //與次數有關的 Buff 使用了多少次了

    public int priority
    {
        get
        {
            // Reads the prototype on every access, so EquippedBuff holds no copy of static fields.
            return Buff.protoBuffs[id].priorityAscending;
        }
    }

    public int maxStackCount
    {
        get
        {
            return Buff.protoBuffs[id].maxStackCount;
        }
    }

    public Buff.Type type
    {
        get
        {
            return Buff.protoBuffs[id].type;
        }
    }

    public Unit.Property affectedProperty
    {
        get
        {
            return Buff.protoBuffs[id].affectedProperty;
        }
    }

    public float propertyMultiplier
    {
        get
        {
            // The prototype stores a percentage, so 150 becomes a 1.5 multiplier.
            return Buff.protoBuffs[id].propertyMultiplier / 100f;
        }
    }

    public float propertyAdder
    {
        get
        {
            return Buff.protoBuffs[id].propertyAdder;
        }
    }

    public int durationMultiplier
    {
        get
        {
            return Buff.protoBuffs[id].durationMultiplier;
        }
    }

    public Buff.DurationUnit durationUnit
    {
        get
        {
            return Buff.protoBuffs[id].durationUnit;
        }
    }

    public Unit.Element hPEffectElement
    {
        get
        {
            return Buff.protoBuffs[id].HPEffectElement;
        }
    }

    public List<Skill.Type> invalidSkillType
    {
        get
        {
            return Buff.protoBuffs[id].invalidSkillType;
        }
    }

    public Buff.EffectType effectType
    {
        get
        {
            return Buff.protoBuffs[id].effectType;
        }
    }

    public int iconID {
        get {
            return Buff.protoBuffs [id].iconID;
        }
    }

    public string BuffFX {
        get {
            return Buff.protoBuffs [id].buffFX;
        }
    }

    public int getDuration(PassiveSkill pskill)
    {
        // A debuff met by a calm passive effect that occurs is shortened by the effect's adder,
        // and the panel is told the passive took effect. The result never drops below 1: duration
        // 3 with adder 5 gives -2, which is raised to 1.
        int Effectduration = this.durationMultiplier;
        PassiveSkill.Effect effect = pskill.getSpecialEffect();
        if (effectType == Buff.EffectType.debuff && effect != null &&
            effect.isCalm() && effect.isOccurrence())
        {
            Effectduration = this.durationMultiplier - effect.GetAdder();
            //休息成功，顯示一筆效果剋制！！
            SceneController.GetInstance().panelInfo.SetPassiveSkills(pskill.id, -1);
        }
        if (Effectduration < 1)
            Effectduration = 1;
        return Effectduration;
    }
}
