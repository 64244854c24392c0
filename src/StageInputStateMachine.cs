/*
 * Defines the states of StageInputHandler's machine. Each state reports its enum value through
 * GetStateEnum, which the handler casts back to tell what a tap should do. All the work happens in
 * begin: closing or showing the skill board, lighting move, skill and effect cells, and setting
 * GameState.CurrentState for the rest of the game. reason and update are empty, so the state only
 * changes when the handler or a begin method calls ChangeState. FocusTeamMemberState also builds
 * cellsMapping, which the handler reads to send a unit to a cell from which it can attack.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Prime31.StateKit;

/// <summary>
/// The neutral state. Nothing is focused, no buttons or cells are shown, and the game waits for a
/// unit to be selected.
/// </summary>
public class InitialState : SKState<StageInputHandler>
{
    public override int GetStateEnum()
    {
        return (int)StageInputHandler.StageInputStates.InitialState;
    }

    public override void begin()
    {
        StageInputHandler.StageInputStates previousState = _context.GetPreviousState();

        SkillBoard.Close();

        // Focus is cleared here, so UnitClickImplement has to assign the new focused unit after
        // entering this state, not before.
        StageInputHandler.GetInstance().FocusedUnit = null;
        BattlePanel.CurrentUnit = null;

        Unit.ClearActionButtons();
        SceneController.GetInstance().TurnOffCells();

        SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectUnit;
    }
    
    public override void reason()
    {
    }
    
    public override void update( float deltaTime )
    {
    }
}

public class FocusEnemyState : SKState<StageInputHandler>
{
    public override int GetStateEnum()
    {
        return (int)StageInputHandler.StageInputStates.FocusEnemyState;
    }

    public override void begin() {
        StageInputHandler.StageInputStates previousState = _context.GetPreviousState();
        // Arriving here from skill targeting is treated as an unexpected transition. It is logged,
        // but the state still sets itself up.
        if( previousState == StageInputHandler.StageInputStates.SelectSkillTargetState ||
            previousState == StageInputHandler.StageInputStates.ConfirmTargetState ) {
            Debug.LogError( "Something's wrong!! Transit from " + previousState.ToString() + " to " + GetStateEnum().ToString() );
        }

        SkillBoard.Close();

        Unit focusedUnit = StageInputHandler.GetInstance().FocusedUnit;
        BattlePanel.CurrentUnit = focusedUnit;

        // Shows how far the unit could move from its current grid position. This is display only,
        // since taps in this state never give move orders.
        SceneController.GetInstance().TurnOffCells();
        int option = 0;
        SceneController.GetInstance().LightUpCells( focusedUnit.gridPos
                                                   , new Point( 1, focusedUnit.MOV)
                                                   , (GameState.Turn)focusedUnit.Team
                                                   , option
                                                   , Grid.FXState.MoveCell );

        SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectUnit;
    }

    public override void reason() {
    }

    public override void update( float deltaTime ) {
    }
}

public class FocusTeamMemberState : SKState<StageInputHandler>
{
    /// <summary>
    /// Keys are cells the default attack can reach, and each value is the move cell from which that
    /// cell was first reached. It is rebuilt on every entry.
    /// </summary>
    public Dictionary<Grid, Grid> cellsMapping = new Dictionary<Grid, Grid>();

    public override int GetStateEnum()
    {
        return (int)StageInputHandler.StageInputStates.FocusTeamMemberState;
    }

    public override void begin()
    {
        BattleThumbnail.SetAllGlow(false);

        SceneController sc = SceneController.GetInstance();
        if (sc == null)
        {
            Debug.LogError("SceneController missing!!");
            return;
        }

        cellsMapping.Clear();

        SkillBoard.Close();

        Unit focusedUnit = StageInputHandler.GetInstance().FocusedUnit;
        if (focusedUnit == null)
        {
            // Without a focused unit there is nothing to show, so the machine falls back to
            // InitialState straight away.
            StageInputHandler.GetInstance().ChangeState<InitialState>();
            return;
        }

        BattleThumbnail.SetGlow(focusedUnit, true);

        LiveTactics ts = sc.AliveTactics;
        // A unit that is singing gets 0 in place of its MOV value. The range is lit from
        // lastGridPos, the same position the handler snaps the unit back to when focus moves away.
        bool isSinging = ts.isSinging && (ts.UseUnit == focusedUnit);

        BattlePanel.CurrentUnit = focusedUnit;

        sc.TurnOffCells();

        int option = focusedUnit.GetMoveOptionFlag();

        sc.LightUpCells( focusedUnit.lastGridPos, new Point(0, isSinging ? 0 : focusedUnit.MOV), (GameState.Turn)focusedUnit.Team, option, Grid.FXState.MoveCell );

        // For switching unit
        if( focusedUnit.IsActived )
            return;

        // Choose defAtk Skill
        if (focusedUnit.defAtkSkill == null || focusedUnit.SkillIsBanned(focusedUnit.defAtkSkill.skill) || !focusedUnit.defAtkSkill.IsAvailable)
        {
            focusedUnit.defAtkSkill = null;

            // Prefer fixed skill, ex: bow
            UnitDataObject unitData = ClientData.GetUnitData(focusedUnit.UnitID);
            for (int i = 0; i < focusedUnit.Skills.Count; i++)
            {
                Unit.EquipSkill equippedSkill = focusedUnit.Skills[i];

                if (!Skill.UsageDamage(equippedSkill.skill.usage) || equippedSkill.skill.IsAOE)
                    continue;

                if (!unitData.fixedSkill.Contains(equippedSkill.skill.id))
                    continue;

                if (focusedUnit.SkillIsBanned(equippedSkill.skill))
                    continue;

                if (equippedSkill.skill.skillType == Skill.Type.Song)
                    continue;

                if (focusedUnit.defAtkSkill == null)
                {
                    focusedUnit.defAtkSkill = equippedSkill;
                }
                else if (focusedUnit.defAtkSkill.skill.Range < equippedSkill.skill.Range)
                {
                    focusedUnit.defAtkSkill = equippedSkill;
                }
            }
        }

        // Collecting all avaliable auto targeting skill cells
        if (focusedUnit.defAtkSkill != null)
        {
            Point range = focusedUnit.defAtkSkill.skill.GetRange();
            int skillOption = focusedUnit.defAtkSkill.skill.GetOptionFlag();

            var moveCells = new List<Grid>();
            var targetCells = new List<Grid>();
            sc.GetCellsOfState(ref moveCells, Grid.FXState.MoveCell);
            foreach (var moveCell in moveCells)
            {
                // A per-iteration local, so the lambda captures this move cell rather than the
                // loop variable.
                var moveCellHolder = moveCell; // PREVENT C# CLOSURE CAPTURE !!

                Unit unit = sc.GetUnit(moveCellHolder.pos);
                if (unit != null && unit != focusedUnit)
                    continue;

                sc.LightUpCells(moveCellHolder.pos
                                , range, (GameState.Turn)focusedUnit.Team, skillOption
                                , Grid.FXState.SkillCell);

                sc.GetCellsOfState(ref targetCells, Grid.FXState.SkillCell);

                targetCells.ForEach((Grid sCell) =>
                {
                    if (!cellsMapping.ContainsKey(sCell))
                    {
                        cellsMapping.Add(sCell, moveCellHolder);
                    }
                });
            }

            // Reprocess
            moveCells.ForEach((g) => {
                Unit enemyUnit = sc.GetUnit(g.pos);
                if (enemyUnit == null || enemyUnit.IsFriendly(focusedUnit))
                {
                    g.FXGridState = Grid.FXState.MoveCell;
                }
                else if (g.FXGridState == Grid.FXState.MoveCell)
                {
                    g.FXGridState = Grid.FXState.Inactive;
                }
            });
        }

        // Check Actions
        if (isSinging)
        {
            focusedUnit.PopSongActions();
        }
        else
        {
            focusedUnit.PopNormalActions();
        }

        sc.gameState.CurrentState = GameState.State.SelectAction;
    }

    public override void reason()
    {
    }

    public override void end()
    {
        BattleThumbnail.SetAllGlow(false);
    }

    public override void update( float deltaTime )
    {
    }
}

public class SelectSkillTargetState : SKState<StageInputHandler>
{
    public override int GetStateEnum()
    {
        return (int)StageInputHandler.StageInputStates.SelectSkillTargetState;
    }

    public override void begin() {
        StageInputHandler.StageInputStates previousState = _context.GetPreviousState();
        // This state is only expected after FocusTeamMemberState, which the Skill button path
        // guarantees. Any other entry is logged.
        if (    previousState != StageInputHandler.StageInputStates.FocusTeamMemberState) {
            Debug.LogError( "Something's wrong!! Transit from " + previousState.ToString() + " to " + GetStateEnum().ToString() );
        }

        SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectActionTarget;
    }

    public override void reason() {
    }

    public override void update( float deltaTime ) {
    }
}

public class ConfirmTargetState : SKState<StageInputHandler>
{
    public override int GetStateEnum()
    {
        return (int)StageInputHandler.StageInputStates.ConfirmTargetState;
    }

    public override void begin() {
        SkillBoard.Show();

        SceneController.GetInstance().gameState.CurrentState = GameState.State.SelectActionTarget;

        // Requires a focused unit, because the target confirmation actions belong to it.
        StageInputHandler.GetInstance().FocusedUnit.PopCheckActions();
    }

    public override void reason() {
    }

    public override void update( float deltaTime ) {
    }
}

/// <summary>
/// The starting state, also used while a move is running. It hides buttons and cells but keeps the
/// focused unit, which the move callbacks still need.
/// </summary>
public class DisabledState : SKState<StageInputHandler>
{
    public override int GetStateEnum()
    {
        return (int)StageInputHandler.StageInputStates.DisabledState;
    }

    public override void begin()
    {
        Unit.ClearActionButtons();
        SceneController.GetInstance().TurnOffCells();
    }

    public override void reason()
    {
    }

    public override void update( float deltaTime )
    {
    }
}
