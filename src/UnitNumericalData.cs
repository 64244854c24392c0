/*
 * Computes a unit stat at a given level from the stat's final value, with a curve shape picked by
 * TalentType; every public getter runs the same formula and truncates the result to int.
 */
using UnityEngine;

public class UnitNumericalData
{
    public enum TalentType
    {
        TYPE_A = 0,
        TYPE_B = 1,
        TYPE_C = 2
    }

    public UnitNumericalData()
    {
    }

    /// <summary>
    /// Subtracts level times the sine of 3*level degrees from the linear value: at level 30 sin is
    /// 1, so 400 becomes 370; at level 90 sin is -1, so 1000 becomes 1090.
    /// </summary>
    static float getAtypeValue(int finalValue, int currentLevel)
    {
        float b = getBtypeValue(finalValue, currentLevel);
        return b - currentLevel * Mathf.Sin(3 * currentLevel * Mathf.PI / 180);
    }

    /// <summary>
    /// Linear from 10% of finalValue at level 0 to finalValue at level 90; for example finalValue
    /// 1000 at level 30 gives 100 + 30*900/90 = 400.
    /// </summary>
    static float getBtypeValue(int finalValue, int currentLevel)
    {
        float startLevel = finalValue * 0.1f;
        return startLevel + (currentLevel * (finalValue - startLevel) / 90);
    }

    /// <summary>
    /// Adds level times the cosine of 3*level degrees: this is zero at levels 30 and 90, and at
    /// level 60 cos is -1, so 700 becomes 640.
    /// </summary>
    static float getCtypeValue(int finalValue, int currentLevel)
    {
        float b = getBtypeValue(finalValue, currentLevel);
        return b + currentLevel * Mathf.Cos(3 * currentLevel * Mathf.PI / 180);
    }

    static float getValueFromType(int finalValue, TalentType unitType, int currentLevel)
    {
        switch (unitType)
        {
            case TalentType.TYPE_A:
                return getAtypeValue(finalValue, currentLevel);
            case TalentType.TYPE_B:
                return getBtypeValue(finalValue, currentLevel);
            case TalentType.TYPE_C:
                return getCtypeValue(finalValue, currentLevel);
            // Any value outside the three enum members yields 0.
            default:
                return 0;
        }
    }


    static public int getNewHp(int finalValue, TalentType type, int currentLevel)
    {
        return (int)(getValueFromType(finalValue, type, currentLevel));
    }

    static public int getNewMp(int finalValue, TalentType type, int currentLevel)
    {
        return (int)(getValueFromType(finalValue, type, currentLevel));
    }

    static public int getNewAtk(int finalValue, TalentType type, int currentLevel)
    {
        return (int)(getValueFromType(finalValue, type, currentLevel));
    }

    static public int getNewDef(int finalValue, TalentType type, int currentLevel)
    {
        return (int)(getValueFromType(finalValue, type, currentLevel));
    }

    static public int getNewHit(int finalValue, TalentType type, int currentLevel)
    {
        return (int)(getValueFromType(finalValue, type, currentLevel));
    }

    static public int getNewDod(int finalValue, TalentType type, int currentLevel)
    {
        return (int)(getValueFromType(finalValue, type, currentLevel));
    }


    static public int getNewCrt(int finalValue, TalentType type, int currentLevel)
    {
        return (int)(getValueFromType(finalValue, type, currentLevel));
    }
}
