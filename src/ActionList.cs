/*
 * Handles the focused unit's action menu: picking a skill, staying, cancelling a move, going back,
 * stopping a song and ending the turn. Each handler works through the SceneController and
 * StageInputHandler singletons, setting game state, lighting or clearing grid cells and switching
 * input states. Stay finalizes the move, marks the unit as acted and then either ends the turn or
 * selects the next unit. WatchSongBreak counts Stay and StopSinging calls since the last reset, so
 * a singer that stays on its singing spot stops its song on the second counted call.
 */
using UnityEngine;

public class ActionList : MonoBehaviour
{
    /// <summary>
    /// OnEnable, Cancel and a song stop triggered inside Stay reset this to 0.
    /// </summary>
    int WatchSongBreak = 0;
    
    // Use this for initialization
    void Start()
    {
        
    }

    void OnEnable()
    {
        WatchSongBreak = 0;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Clicking a skill that is already selected deselects it, calls Back without rebuilding the
    /// list, and returns input to FocusTeamMemberState. Otherwise only the clicked skill button is
    /// marked as selected; with ab null, every skill button is deselected.
    /// </summary>
    public void SelectSkill(ActionButton ab = null)
    {
        if (ab != null && ab.IsSelected())
        {
            ab.SwitchCancelSkill(false);
            Back(false);
            StageInputHandler.GetInstance().ChangeState<FocusTeamMemberState>();
            return;
        }

        SceneController sc = SceneController.GetInstance();
        Skill sk = sc.gameState.CurrentSkill.skill;

        sc.gameState.CurrentAction = GameState.Actions.Skill;

        Unit curUnit = StageInputHandler.GetInstance().FocusedUnit;
        bool onTheMove = (sk.SelfMove > 0);
        
        Unit.actionButtons.ForEach(btn =>
        {
            if (btn.Actions == GameState.Actions.Skill)
            {
                btn.SwitchCancelSkill(btn == ab);
            }
        });

        // Songs light global cells from their usage. Other skills light cells within range of the
        // unit's grid position, filtered by team and option flag.
        if (sk.skillType == Skill.Type.Song)
        {
            sc.LightUpGlobalCells(sk.usage, curUnit, Grid.FXState.SkillCell);
        }
        else
        {
            Point skillRange = sk.GetRange();
            int skillOptionFlag = sk.GetOptionFlag();
            sc.LightUpCells(curUnit.gridPos, skillRange, (GameState.Turn)curUnit.Team, skillOptionFlag, Grid.FXState.SkillCell);
        }
    }

    public void StopSinging()
    {
        SceneController sc = SceneController.GetInstance();

        WatchSongBreak++;

        sc.AliveTactics.StopSinging();
        // Refresh action list
        Unit stayed = StageInputHandler.GetInstance().FocusedUnit;
        StageInputHandler.GetInstance().ChangeState<InitialState>();
        StageInputHandler.GetInstance().SelectUnitBypass(stayed);
    }

    /// <summary>
    /// Clears the current unit and focus and disables input before handing the turn end to
    /// SceneController.
    /// </summary>
    public void EndTurn()
    {
        BattlePanel.CurrentUnit = null;
        StageInputHandler.GetInstance().ChangeState<DisabledState>();
        StageInputHandler.GetInstance().FocusedUnit = null;
        BattlePanel.CurrentUnit = null;

        SceneController.GetInstance().EndTrun();
    }

    public void Cancel()
    {
        SceneController sc = SceneController.GetInstance();
        StageInputHandler si = StageInputHandler.GetInstance();

        WatchSongBreak = 0;
        Unit unit = si.FocusedUnit;
        // With no focused unit nothing is reverted, although the song counter has already been
        // reset.
        if (unit == null) return;

        // Puts the unit back where it was before moving and drops the pending move command.
        unit.SetPosition(unit.lastGridPos);

        sc.ClearMoveCmd();

        si.ChangeState<InitialState>();
    }

    /// <summary>
    /// SelectSkill passes false so the list stays open. The moved flag decides whether unit
    /// selection is turned back on: only a unit that has not moved may switch to another unit.
    /// </summary>
    public void Back(bool rePopActions = true)
    {
        SceneController sc = SceneController.GetInstance();
        BattlePanel.CurrentUnit = sc.gameState.CurrentUnit;
        bool moved = BattlePanel.CurrentUnit.IsMoved;

        sc.gameState.CurrentState = GameState.State.SelectAction;
        
        sc.TurnOffCells();
        sc.SetGridCallback(null);
        
        if (rePopActions == true)
        {
            gameObject.SetActive(false);
            sc.gameState.CurrentUnit.PopActions();
        }

        sc.MainCamera.LookAt(BattlePanel.CurrentUnit.transform.position, false);

        if (moved == false)
        {
            sc.SetUnitSelectMode(true);
        }
    }

    public void Stay()
    {
        SceneController sc = SceneController.GetInstance();

        WatchSongBreak++;

        // The song stops when the current unit is the singer and either has left the point where
        // it started singing or this is the second counted call. For example, two Stays in a row
        // on the same spot give counts 1 and 2, and the second one stops the song.
        if (sc.AliveTactics.isSinging)
        {
            if (sc.AliveTactics.UseUnit == sc.gameState.CurrentUnit)
            {
                if (sc.gameState.CurrentUnit.gridPos != sc.AliveTactics.UseUnitPoint)
                {
                    sc.AliveTactics.StopSinging();
                }
                else
                {
                    if (WatchSongBreak == 2)
                    {
                        sc.AliveTactics.StopSinging();
                        WatchSongBreak = 0;
                    }
                }
            }
        }

        BattlePanel.CurrentUnit = null;
        gameObject.SetActive(false);
        sc.gameState.CurrentState = GameState.State.SelectUnit;

        sc.TurnOffCells();
        sc.SetGridCallback(null);
        // The move is committed before the unit is marked as acted and the turn-over check runs.
        sc.FinalizeMoveCmd();

        if (StageInputHandler.GetInstance().FocusedUnit != null)
        {
            StageInputHandler.GetInstance().FocusedUnit.IsActived = true;
        }

        if (!CheckTurnOver())
        {
            sc.SelectNextUnit();
        }
    }
    
    /// <summary>
    /// Returns false at the first active player unit that has not yet acted; deactivated units are
    /// skipped. If none qualifies, including an empty list, it ends the turn and returns true.
    /// </summary>
    public bool CheckTurnOver()
    {
        SceneController sc = SceneController.GetInstance();

        foreach (Unit unit in sc.Units)
        {
            if (unit.Team == (int)GameState.Turn.Player && !unit.IsActived && unit.gameObject.activeSelf)
            {
                return false;
            }
        }
        EndTurn();

        return true;
    }
}
