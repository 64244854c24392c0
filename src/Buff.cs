/*
 * Holds the table of buff prototypes loaded from static JSON, with static getters that read one
 * field of an entry. A buff id is simply its index in protoBuffs, so entry order in the loaded
 * file defines the ids, and every getter needs Setup to have run and a valid id. Nested enums set
 * how long a buff lasts and what it does.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// Client端讀靜態數值使用的類別
/// </summary>
public class Buff
{
    /// <summary>
    /// Filled by Setup; every static getter and EquippedBuff property indexes this list by id.
    /// </summary>
    public static List<Buff> protoBuffs;
    public int HPEffectValue = -3;//輕易避免它立刻被移除，所以要設一個負值
    public int durationMultiplier = 1;
    public string name = string.Empty;
    public Unit.Property affectedProperty = Unit.Property.Max;
    public int propertyMultiplier = 100;
    public Buff.EffectType effectType;
    public Buff.Type type;
    public List<Skill.Type> invalidSkillType;
    public Unit.Element HPEffectElement;
    public int maxStackCount;
    public Buff.DurationUnit durationUnit;
    public int priorityAscending;
    public int propertyAdder;
    public int iconID = -1;
    public string buffFX = string.Empty;

    //相依的靜態工具類別
    public static int GetMaxStackCount(int id){//取最多可以疊加幾次
        return Buff.protoBuffs[id].maxStackCount;
    }
    public static int GetDurationMultiplier(int id){//取出持續回合數(倍數)
        return Buff.protoBuffs[id].durationMultiplier;
    }
    public static Buff.DurationUnit GetDurationUnit(int id){//取出持續時間是要計算回合？次數？
        return Buff.protoBuffs[id].durationUnit;
    }
    public static int GetAvailableTimes(int id){//類別判斷式，如果是回合型就回傳一個大數
        // Turn-based buffs aren't limited by uses, so they report 99999 available times; use-based
        // buffs allow durationMultiplier uses.
        if(Buff.protoBuffs[id].durationUnit == Buff.DurationUnit.Turns){
            return 99999;
        }else{
            return Buff.protoBuffs[id].durationMultiplier;
        }
    }

    public static int GetPropertyMultitpier(int id){//增減幅(%)
        return Buff.protoBuffs[id].propertyMultiplier;
    }
    public static int GetPropertyAdder(int id){//純量的增減
        return Buff.protoBuffs[id].propertyAdder;
    }
    public static int GetHpEffectValue(int id){
        return Buff.protoBuffs[id].HPEffectValue;
    }
    public static Buff.Type GetType(int id){
        return Buff.protoBuffs[id].type;
    }
    public static Buff.EffectType GetEffType(int id){
        return Buff.protoBuffs[id].effectType;
    }
    public static string GetName(int id){
        return Buff.protoBuffs[id].name;
    }
    public static int GetIconID(int id){
        return Buff.protoBuffs[id].iconID;
    }

    public static void Setup(string jsonString){
        // A second call logs a warning, then the list is rebuilt.
        if(Buff.protoBuffs==null){
            Buff.protoBuffs = new List<Buff>();
        }else{
            Debug.LogWarning("!!!!!!!!!!!!!!!!!!!!!");//重複Setup的警告提示
        }

        protoBuffs.Clear();//清空

        string jsonString2 = AssetManager.GetInstance().LoadTXT( "StaticData/Buff.txt");
        // The list is replaced with the one parsed from StaticData/Buff.txt, loaded through
        // AssetManager.
        protoBuffs = JsonMapper.ToObject<List<Buff>>(jsonString2);
    }

    /// <summary>
    /// Buff持續時間的單位，有回合數跟次數
    /// </summary>
    public enum DurationUnit
    {
        Turns,
        Times
    }

    /// <summary>
    /// Buff的效果類型：Buff-增益, Debuff-減益
    /// </summary>
    public enum EffectType{
        buff,
        debuff
    }

    /// <summary>
    /// Buff的獨立效果
    /// </summary>
    public enum Type {
        ModifyProperty,
        InvalidateSkillType,
        AffectHPOverTime,
        Disable,
        ElementReverse,
        ElementNullify,
        Decorative,
        Max
    }
}
