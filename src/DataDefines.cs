/*
 * Static quest-session values and the rules that decide whether a battle is won, lost or still
 * running. QuestPassData keeps the current stage, area, mode flags and co-op ally settings in
 * static fields, so every caller shares one copy. QuestCondition pairs each QuestConditionType
 * with a QuestConditionContent list of integers at the same index. CheckConditions asks
 * SceneController for the live unit and turn state, combines the per-condition results, then
 * applies global win, loss and turn-limit overrides in a fixed order.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Every member is static, so a write from anywhere is seen by all readers until it is overwritten.
/// </summary>
public class QuestPassData
{
	public static int   StageID;
	public static int   AreaID = 0;

	public static int difficulty;
	public static string AreaName;
	public static string BGM;
	public static int   OpenedChest;
	public static int   Width;
	public static int   Height;

	private static bool isPvP;
	public  static bool IsPvP
	{
	    get {return isPvP;}
	    set {isPvP = value;}
	}
	
	private static bool isCoOp;
	public  static bool IsCoOp
	{
	    get {return isCoOp;}
	    set {isCoOp = value;}
	}
	
	public static StageSettingData multiData = null;
	public static bool allyIsFriend = false;
	public static string allyUID = string.Empty;
}

public class QuestConditionContent
{
    public List<int> list;

    public QuestConditionContent()
    {
        list = new List<int>();
    }

    /// <summary>
    /// Copies the given list, so later changes to the caller's list do not reach this condition.
    /// </summary>
    public QuestConditionContent(List<int> l)
    {
        list = new List<int>(l);
    }

    public int Count
    {
        get { return list.Count; }
    }

    public int this[int key]
    {
        get { return list[key]; }
        set { list[key] = value; }
    }
}

public class QuestCondition
{
    public List<QuestConditionType> conditionTypes;
    public List<QuestConditionContent> conditions;

    public QuestCondition()
    {
        conditionTypes = new List<QuestConditionType>();
        conditions = new List<QuestConditionContent>();
    }

    /// <summary>
    /// Each inner list is copied into its own QuestConditionContent. Types and contents are matched
    /// by index, so both lists should have the same length.
    /// </summary>
    public QuestCondition(List<int> types, List<List<int>> contents)
    {
        conditionTypes = new List<QuestConditionType>();
        for (int i = 0; i < types.Count; ++i)
            conditionTypes.Add((QuestConditionType) types[i]);

        conditions = new List<QuestConditionContent>();
        for (int i = 0; i < contents.Count; ++i)
            conditions.Add(new QuestConditionContent(contents[i]));
    }

    /// <summary>
    /// The contents list is kept by reference, not copied, so the caller and this object share it.
    /// </summary>
    public QuestCondition(List<int> types, List<QuestConditionContent> contents)
    {
        conditionTypes = new List<QuestConditionType>();
        for (int i = 0; i < types.Count; ++i)
            conditionTypes.Add((QuestConditionType) types[i]);

        conditions = contents;
    }

    public int conditionCount
    {
        get { return conditionTypes.Count; }
    }

    /// <summary>
    /// A null content is rejected before either list grows, so conditionTypes and conditions stay
    /// the same length.
    /// </summary>
    public Boolean AddCondition(QuestConditionType type, List<int> content)
    {
        if (content == null)
            return false; 

        conditionTypes.Add(type);
        conditions.Add(new QuestConditionContent(content));
        return true;
    }

    private QuestStatusType CheckCondition(QuestConditionType type, QuestConditionContent cond)
    {
        SceneController controller = SceneController.GetInstance();

        // cond[0] is a turn limit. With cond[0] = 5, reaching turn 6 while any enemy remains gives
        // Failed; clearing the enemies at any turn gives Succeeded.
        if (type == QuestConditionType.WipeEnemyInTurns)
        {
            if (controller.CountUnitsOfTeam(Unit.Faction.Enemy) > 0)
            {
                int turnCount = controller.gameState.TurnCount;
                return (turnCount > cond[0]) ? QuestStatusType.Failed : QuestStatusType.InProgress;
            }
            return QuestStatusType.Succeeded;
        }
        else if (type == QuestConditionType.Assassinate) // kill all target units
        {
            for (int i = 0; i < cond.Count; ++i)
            {
                // Stays InProgress while CheckVitalOfUnit returns true for any listed value. An
                // empty list gives Succeeded at once.
                if (controller.CheckVitalOfUnit(cond[i]))
                    return QuestStatusType.InProgress;
            }
            return QuestStatusType.Succeeded;
        }
        else if (type == QuestConditionType.OccupySpot)
        {
            List<Point> points = new List<Point>();
            // The content is a flat list of x,y pairs: [3,4,7,2] becomes points (3,4) and (7,2).
            for (int i = 0; i < cond.Count; i += 2)
            {
                points.Add(new Point(cond[i], cond[i+1]));
            }
            
            for (int i = 0; i < points.Count; ++i)
            {
                Unit unit = controller.GetUnit(points[i]);
                // Every point must hold a Player unit. An empty spot or a unit of another faction
                // keeps the quest InProgress.
                if (!(unit && unit.GetFaction() == Unit.Faction.Player))
                    return QuestStatusType.InProgress;
            }

            // This speech coroutine starts on every check that reaches this point, not only the
            // first one.
            controller.StartCoroutine(controller.RandomUnitSpeak(SceneController.SpeakEvent.reachGoalPoint));
            return QuestStatusType.Succeeded;
        }
        else if (type == QuestConditionType.DefendVIP)
        {
            List<Unit> units = controller.Units;
            for (int i = 0; i < cond.Count; ++i)
            {
                // The first listed value that CheckVitalOfUnit rejects fails the quest and
                // triggers a retreat line.
                if (!controller.CheckVitalOfUnit(cond[i]))
                {
                    controller.StartCoroutine(controller.RandomUnitSpeak(SceneController.SpeakEvent.mainCharacterRetreat));
                    return QuestStatusType.Failed;
                }
            }
            return QuestStatusType.Succeeded;
        }
        else if (type == QuestConditionType.DefendSpot)
        {
            List<Point> points = new List<Point>();
            for (int i = 0; i < cond.Count; i += 2)
            {
                points.Add(new Point(cond[i], cond[i + 1]));
            }
            
            for (int i = 0; i < points.Count; ++i)
            {
                Unit unit = controller.GetUnit(points[i]);
                // Unlike OccupySpot, an empty spot is fine here. Only a non-Player unit standing
                // on a point fails it.
                if ((unit && unit.GetFaction() != Unit.Faction.Player))
                    return QuestStatusType.Failed;
            }

            return QuestStatusType.Succeeded;
        }
        else if (type == QuestConditionType.SurviveTurns)
        {
            int turnCount = controller.gameState.TurnCount;
            // The player must get past cond[0]: with cond[0] = 10, the quest succeeds from turn
            // 11.
            return (turnCount > cond[0]) ? QuestStatusType.Succeeded : QuestStatusType.InProgress;
        }

        // Any condition type not handled above never finishes the quest on its own.
        return QuestStatusType.InProgress;
    }

    public QuestStatusType CheckConditions()
    {
        SceneController controller = SceneController.GetInstance();
        // Starting at Succeeded means an empty condition list counts as won, unless an override
        // below applies.
        QuestStatusType statusType = QuestStatusType.Succeeded;

        for (int i = 0; i < conditionTypes.Count; ++i)
        {
            QuestStatusType newStatus = CheckCondition(conditionTypes[i], conditions[i]);
            // Keeps the result with the highest enum value across all conditions.
            if (newStatus > statusType)
                statusType = newStatus;
        }

        if (controller.Units.FindIndex(u => u.GetFaction() != Unit.Faction.Player) < 0)   // If there is no enemy
            statusType = QuestStatusType.Succeeded;   // You WON

        // This check runs after the no-enemy override, so losing every player unit gives Failed
        // even if no enemies remain.
        if (controller.CountUnitsOfTeam(Unit.Faction.Player) <= 0)   // If ALL players are dead
            statusType = QuestStatusType.Failed;   // GAME FAILED

        GameState gs = controller.gameState;
        // A quest that has already succeeded is not failed by the turn limit.
        if (gs.TurnCount > gs.TurnLimit && statusType != QuestStatusType.Succeeded) // If this turn is over the turn limit
        {
            controller.StartCoroutine(controller.RandomUnitSpeak(SceneController.SpeakEvent.overLimitTurn));
            statusType = QuestStatusType.Failed;
        }
        
        return statusType;
    }
}
