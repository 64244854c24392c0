/*
 * Holds the battle's turn, state and selection data, and pushes matching text to the scene's info
 * panel when the state, turn or turn count changes. Three static caption lists are filled on the
 * first construction and are indexed directly by the State and Turn enum values, so their order
 * must follow the enums. The CurrentState and TurnCount setters write straight into the
 * SceneController panel labels. ChangeTurn passes the turn index and its caption to the panel.
 * Clone gives a shallow copy that shares lists and unit references with the source.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class GameState
{
    /// <summary>
    /// Shared by every instance. All three are refilled only when any of them is null, so later
    /// instances reuse the first set.
    /// </summary>
    public static List<string> ActionCaptions = null;
    public static List<string> ActionTipCaptions;
    public static List<string> TurnCaptions;

	/// <summary>
	/// Each value indexes TurnCaptions, and Count (4) maps to the empty fifth caption.
	/// </summary>
	public enum Turn
	{
		Player = 0,
		Guest,
		Neutral,
		Enemy,
		Count
	}

	/// <summary>
	/// Each value is used as an index into ActionCaptions and ActionTipCaptions, which hold eight
	/// entries each: one per value, including Count.
	/// </summary>
	public enum State
	{
        SelectUnit,
        SelectAction,
        SelectActionTarget,
        SelectGrid,
		Moving,
        MeleeAttacking,
        RangedAttacking,
		Count
	}

    public enum Actions
    {
        None,
        Move,
        Skill,
        End,
        EndTurn,
        Cancel,
        Stay,
        KeepSinging,
        Back,
        OK,
        Max
    }

    private State _currentState;
	private int _trun;
    private Actions _action;
    /// <summary>
    /// Starts at 1 and is shown on the panel as count/limit.
    /// </summary>
    private int _turnCount = 1;

    public Unit.EquipSkill CurrentSkill;
    public Unit CurrentUnit;
    public Unit CurrentTargetUnit;
    public Grid CurrentTargetGrid;
    public List<Grid> CurrentEffectedGrids;
    public int TurnLimit = 6;

    public GameState()
    {        
        if (ActionCaptions == null || ActionTipCaptions == null || TurnCaptions == null)
        {
            // Entries are added in State order. MeleeAttacking (5) and RangedAttacking (6) share
            // the same key, and entry 7 is the empty text for Count.
            ActionCaptions = new List<string>();
            ActionTipCaptions = new List<string>();
            TurnCaptions = new List<string>();
            
            //指示文
            ActionCaptions.Add(Caption.Get("BattleChooseUnit"));
            ActionCaptions.Add(Caption.Get("BattleChooseAction"));
            ActionCaptions.Add(Caption.Get("BattleTargetUnit"));
            ActionCaptions.Add(Caption.Get("BattleTargetCell"));

            ActionCaptions.Add(Caption.Get("BattleMoving"));
            ActionCaptions.Add(Caption.Get("BattleInAction"));
            ActionCaptions.Add(Caption.Get("BattleInAction"));
            ActionCaptions.Add(string.Empty);

            //輔助說明
            ActionTipCaptions.Add(Caption.Get("BattleChooseUnitDesc"));
            ActionTipCaptions.Add(Caption.Get("BattleChooseActionDesc"));
            ActionTipCaptions.Add(Caption.Get("BattleTargetUnitDesc"));
            ActionTipCaptions.Add(Caption.Get("BattleTargetCellDesc"));

            // States from Moving onward have no tip text, so the tip label is blanked during
            // movement and attacks.
            ActionTipCaptions.Add(string.Empty);
            ActionTipCaptions.Add(string.Empty);
            ActionTipCaptions.Add(string.Empty);
            ActionTipCaptions.Add(string.Empty);

            //回合說明
            TurnCaptions.Add(Caption.Get("BattlePlayerTurn"));
            TurnCaptions.Add(Caption.Get("BattleGuestTurn"));
            TurnCaptions.Add(Caption.Get("BattleNeutralTurn"));
            TurnCaptions.Add(Caption.Get("BattleEnemyTurn"));
            // This fifth entry covers Turn.Count, so indexing with any Turn value from 0 to 4
            // stays in range.
            TurnCaptions.Add(string.Empty);
        }

        CurrentEffectedGrids = new List<Grid>();

        // Assigned through the property after the lists are filled, so the panel labels show the
        // select-unit captions. Assigning it earlier would index empty lists.
        CurrentState = State.SelectUnit;
	}

    public GameState Clone()
    {
        GameState GS = null;

        // MemberwiseClone copies fields only. The copy shares CurrentEffectedGrids and the unit,
        // skill and grid references with this instance, so changing that list affects both.
        GS = (GameState)MemberwiseClone();
        return GS;
    }

    public int TurnCount
    {
        get { return _turnCount; }
        set
        {
            _turnCount = value;
            // The label only updates up to the limit: with TurnLimit 6, setting 7 stores 7 but the
            // panel keeps showing 6/6.
            if (_turnCount <= TurnLimit)
            {
                SceneController.GetInstance().panelInfo.TurnCaption.text = TurnCount.ToString() + "/" + TurnLimit.ToString();
            }
        }
    }
    
    public State CurrentState
    {
        get { return _currentState; }
        set
        {
            _currentState = value;

            // Without a scene controller the state is still stored; only the label update is
            // skipped.
            if (SceneController.GetInstance() != null)
            {
                SceneController.GetInstance().panelInfo.ActionCaption.text = ActionCaptions[(int)_currentState];
                SceneController.GetInstance().panelInfo.ActionTipCaption.text = ActionTipCaptions[(int)_currentState];
            }
        }
    }

	public int CurrentTurn
	{
        get { return _trun; }
        set
        {
            _trun = value;
        }
	}

    public void ChangeTurn(int turn = -1)
    {
        // Asking for the current turn does nothing, so the panel's turn change is not replayed.
        if (turn == CurrentTurn)
        {
            return;
        }

	    // Passing -1 keeps the stored turn and announces it on the panel again.
	    if (turn == -1)
	    {
	        turn = CurrentTurn;
	    }
	    else
	    {
	        CurrentTurn = turn;
	    }

	    SceneController sceneController = SceneController.GetInstance();
	    // The panel is left alone once the stage has ended. CurrentTurn must be 0 to 4 to index
	    // TurnCaptions.
	    if (sceneController != null && sceneController.panelInfo != null && !sceneController.stageEnded)
	    {
            sceneController.panelInfo.ChangeTurn(CurrentTurn, TurnCaptions[CurrentTurn]);
	    }
    }

    /// <summary>
    /// Does the same turn bookkeeping as ChangeTurn but never touches the panel.
    /// </summary>
    public void ChangeTuntWithoutAnim(int turn = -1)
    {
        if (turn == CurrentTurn)
        {
            return;
        }

        if (turn == -1)
        {
            turn = CurrentTurn;
        }
        else
        {
            CurrentTurn = turn;
        }
    }

    public Actions CurrentAction
    {
        get { return _action; }
        set { _action = value; }
    }

}
