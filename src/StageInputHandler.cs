/*
 * Routes touch input on a battle stage: taps on action buttons, units and grid cells, plus pan and
 * rotate gestures that move the camera. One static instance owns a state machine, and its current
 * state (initial, enemy focused, team member focused, picking a skill target, confirming a target,
 * disabled) decides what a unit or cell tap means. The state classes do the board and panel setup
 * when each state is entered. Public click entry points first apply shared blocking rules (camera
 * moving, event mode, stage ended, scrolling, autoplay), wait a short coroutine delay, check again
 * and then call the private implementation. Gesture handlers add up deltas against thresholds, and
 * once past them they set flags that block taps and switch off Unit and Grid click firing.
 */
using System.Collections.Generic;

using UnityEngine;

using Prime31.StateKit;

public class StageInputHandler : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and returned by GetInstance. Any later copy destroys its own
    /// GameObject.
    /// </summary>
    private static StageInputHandler instance;

    private SceneController sceneCtrl;

    /// <summary>
    /// Each value matches the GetStateEnum result of one state class, which lets GetCurrentState
    /// cast the int straight back. Invalid is only returned by GetPreviousState when there is
    /// nothing to report.
    /// </summary>
    public enum StageInputStates
    {
        InitialState,
        FocusEnemyState,
        FocusTeamMemberState,
        SelectSkillTargetState,
        ConfirmTargetState,
        DisabledState,
        Invalid,
    }

    /// <summary>
    /// Records which kind of UI element last claimed input. ButtonClicked sets it to Button.
    /// </summary>
    private enum UIFocusLockFlag
    {
        Button,
        Cell,
        Unit,
        None,
    }

    /// <summary>
    /// Created in Start with DisabledState as its first state, so it is null until Start has run.
    /// </summary>
    private SKStateMachine<StageInputHandler> stateMachine;

    // Debug
    public StageInputStates debugState = StageInputStates.Invalid;

    /// <summary>
    /// The unit whose ranges and actions are on screen. UnitClickImplement sets it, and entering
    /// InitialState clears it through the FocusedUnit setter.
    /// </summary>
    private Unit focusedUnit;

    private Unit targetedUnit;
    /// <summary>
    /// The cell picked as a skill target in the select and confirm states. The OK button replays it
    /// through CellClickImplement.
    /// </summary>
    private Grid targetedCell;

    /// <summary>
    /// True for 0.1 s after a button press. It blocks cell and unit taps so that the same touch
    /// cannot also act on the board.
    /// </summary>
    private bool buttonHandling = false;
    public bool scrollHandling; // Set from external (like QuestUI)
    /// <summary>
    /// The gesture handlers set these three flags once their accumulated motion passes a threshold.
    /// If any of them is set, cameraIsMoving is true and all gameplay input is blocked.
    /// </summary>
    private bool cameraPanning = false;
    private bool cameraRotating = false;
    private bool cameraZooming = false;

    /// <summary>
    /// panSqrThreshold is compared with the squared length of the accumulated pan, so 0.001 stands
    /// for a length of about 0.0316. rotateThreshold is in degrees of accumulated rotation.
    /// </summary>
    public float panSqrThreshold = 0.001f;
    public float rotateThreshold = 15.0f;
    public float pinchThreshold = 0.1f;

    /// <summary>
    /// These accumulators persist across gesture events. The End methods reset them, and Update
    /// also decays panVec.
    /// </summary>
    private Vector2 panVec = Vector2.zero;
    private float rotateDegree = 0;
    private float pinchDist = 0;

    public delegate void CellClickCallback(Point p);
    /// <summary>
    /// One-shot handler. When it is set, the next accepted CellClicked passes it the cell position,
    /// clears it and skips all normal tap handling.
    /// </summary>
    public CellClickCallback cccallback = null;
    
    private UIFocusLockFlag focusFlag = UIFocusLockFlag.None;
    
    public enum UnitControlState
    {
        LostFocus,
        SelectMoveCell,
        SelectSkillCell,
        ConfirmTarget,
        ShowRanges,
    }
    
    /// <summary>
    /// Returns null until some instance has run Awake.
    /// </summary>
    public static StageInputHandler GetInstance ()
    {
        return instance;
    }

    public StageInputStates GetCurrentState()
    {
        // Depends on stateMachine, which only exists after Start, so a call made earlier fails
        // with a null reference.
        return (StageInputStates)stateMachine.currentState.GetStateEnum();
    }

    public StageInputStates GetPreviousState()
    {
        // Reports Invalid both before Start and when no transition has happened yet.
        if (stateMachine == null || stateMachine.previousState == null)
            return StageInputStates.Invalid;

        return (StageInputStates)stateMachine.previousState.GetStateEnum();
    }

    /// <summary>
    /// Delegates the transition to StateKit. The new state's begin runs inside changeState, and the
    /// result is then mirrored into debugState.
    /// </summary>
    public R ChangeState<R>() where R : SKState<StageInputHandler>
    {
        R state = stateMachine.changeState<R>();
        debugState = GetCurrentState(); // For debug

        return state;
    }

    public Unit FocusedUnit
    {
        get
        {
            return focusedUnit;
        }
        set
        {
            focusedUnit = value;
        }
    }

    public Unit TargetedUnit
    {
        get
        {
            return targetedUnit;
        }
    }

    public Grid TargetedCell
    {
        get
        {
            return targetedCell;
        }
    }

    private bool cameraIsMoving
    {
        get
        {
            return cameraPanning || cameraRotating || cameraZooming;
        }
    }

    void Awake ()
    {
        // Keeps only the first instance. A duplicate returns before touching its flags.
        if (instance != null && instance != this)
        {
            Destroy(this.gameObject);

            return;
        }
        else if (instance == null)
        {
            instance = this;
        }

        cameraPanning = false;
        cameraRotating = false;
        cameraZooming = false;
    }

    // Use this for initialization
    void Start ()
    {
        // May still be null if SceneController has not started yet, which is why Update retries
        // the lookup.
        sceneCtrl = SceneController.GetInstance();

        // The pan recognizer sends every frame delta to Panning and clears the panning state on
        // completion. The rotation recognizer below does the same with Rotating and EndRotation.
        TKPanRecognizer panRecognizer = new TKPanRecognizer();
        panRecognizer.gestureRecognizedEvent += (r) => {
            Panning(r.deltaTranslation);
        };
        panRecognizer.gestureCompleteEvent += (r) => {
            EndPanning();
        };
        TouchKit.addGestureRecognizer(panRecognizer);

        TKRotationRecognizer rotationRecognizer = new TKRotationRecognizer();
        rotationRecognizer.gestureRecognizedEvent += (r) => {
            Rotating(r.deltaRotation);
        };
        rotationRecognizer.gestureCompleteEvent += (r) => {
            EndRotation();
        };
        TouchKit.addGestureRecognizer(rotationRecognizer);

        // Starting in DisabledState means that unit and cell taps do nothing until something
        // switches the machine to InitialState.
        stateMachine = new SKStateMachine<StageInputHandler>(this, new DisabledState());
        stateMachine.addState(new InitialState());
        stateMachine.addState(new FocusEnemyState());
        stateMachine.addState(new FocusTeamMemberState());
        stateMachine.addState(new SelectSkillTargetState());
        stateMachine.addState(new ConfirmTargetState());
    }

    // Update is called once per frame
    void Update ()
    {
        if (null == sceneCtrl)
            sceneCtrl = SceneController.GetInstance();

        // Decays the pan 1% per frame and ends panning once it drops under the threshold. Example:
        // a pan of length 0.05 (squared 0.0025) needs about 46 frames with no new deltas to fall
        // below length 0.0316 (0.05 × 0.99^46 ≈ 0.0315).
        panVec *= 0.99f;

        if (panVec.sqrMagnitude < panSqrThreshold)
            EndPanning();
    }

    // Common rules for blocking input
    public bool BlockAllGameplayInput()
    {
        // Shared base for the click blocks below. Every kind of tap is refused while the camera is
        // moving, during event mode, after the stage has ended and while a scroll view is being
        // used.
        return cameraIsMoving || sceneCtrl.inEventMode || sceneCtrl.stageEnded || scrollHandling;
    }

    public bool BlockCellClick()
    {
        // Cells are also blocked during the button grace window, but unlike buttons and units they
        // are not blocked while co-op is waiting.
        return buttonHandling || BlockAllGameplayInput();
    }

    public bool BlockButtonClick()
    {
        return BlockAllGameplayInput() || sceneCtrl.CoOpIsWaiting;
    }

    public bool BlockUnitClick()
    {
        // Units combine both rules, so they are blocked during the grace window and while co-op is
        // waiting.
        return buttonHandling || BlockButtonClick();
    }

    /// <summary>
    /// Opens the same 0.1 s grace window without a button press. CellClickImplement uses it after a
    /// tap on the focused unit cancels its pending action.
    /// </summary>
    public void ExButtonClickFlag()
    {
        buttonHandling = true;
        StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f, () => {
            buttonHandling = false;
        }));
    }
    
    public void ButtonClicked (ActionButton button)
    {
        if (BlockButtonClick())
            return;

        // Block Autoplay
        if (sceneCtrl.autoPlay || sceneCtrl.IsInAutoPlay)
        {
            return;
        }

        focusFlag = UIFocusLockFlag.Button;

        // Use corutine, because accel sensor callback and tap is running as asynchronous,
        // but only this scene, its callback could run when scene was loading,
        // So we need to delay a little bit time to avoid conflict
        buttonHandling = true;
        StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.1f, () => {
            buttonHandling = false;
        }));
        
        this.ButtonClickImplement(button);
    }

    /// <summary>
    /// Dispatches on the button's action. Cancel and Back behave the same way: the action list
    /// steps back, and if a skill target was being picked or confirmed, the machine returns to
    /// FocusTeamMemberState, which relights the move and attack ranges.
    /// </summary>
    private void ButtonClickImplement (ActionButton button)
    {
        ActionList actionList = SceneController.GetInstance().panelInfo.actionList;
        GameState gs = SceneController.GetInstance().gameState;

        if (button.Actions == GameState.Actions.End)
        {
            actionList.StopSinging();
        }
        else if (button.Actions == GameState.Actions.Move)
        {
            Debug.LogWarning("Move button removed!!");
        }
        else if (button.Actions == GameState.Actions.EndTurn)
        {
            actionList.EndTurn();
        }
        else if (button.Actions == GameState.Actions.Cancel)
        {
            actionList.Back(true);
            var stateID = GetCurrentState();
            if (stateID == StageInputStates.SelectSkillTargetState || stateID == StageInputStates.ConfirmTargetState)
            {
                // Back to state
                // SelectUnitState
                ChangeState<FocusTeamMemberState>();
            }
        }
        else if (button.Actions == GameState.Actions.Back)
        {
            actionList.Back(true);
            var stateID = GetCurrentState();
            if (stateID == StageInputStates.SelectSkillTargetState || stateID == StageInputStates.ConfirmTargetState)
            {
                // Back to state
                // SelectUnitState
                ChangeState<FocusTeamMemberState>();
            }
        }
        else if (button.Actions == GameState.Actions.Stay || button.Actions == GameState.Actions.KeepSinging)
        {
            actionList.Stay();
        }
        else if (button.Actions == GameState.Actions.Skill)
        {
            // The board is cleared and the state is switched before the checks below. A skill
            // rejected for no uses left, no current unit or a ban therefore leaves the machine in
            // SelectSkillTargetState with nothing lit.
            SceneController.GetInstance().TurnOffCells();

            ChangeState<SelectSkillTargetState>();

            gs.CurrentUnit = focusedUnit;
            if (!button.IsFixedSkill && button.equippedSkill.Num <= 0)
            {
                // Out of limit
                return;
            }
            else if (gs == null || gs.CurrentUnit == null)
            {
                return;
            }
            else if (gs.CurrentUnit.SkillIsBanned(button.equippedSkill.skill))
            {
                return;
            }
            else
            {
                gs.CurrentSkill = button.equippedSkill;
                actionList.SelectSkill(button);

                SkillBoard.Show();
            }
        }
        else if (button.Actions == GameState.Actions.OK)
        {
            // Confirms the stored target directly. This skips the block checks and the delay that
            // CellClicked applies.
            CellClickImplement(targetedCell);
        }
    }

    public void UnitClicked (Unit unit)
    {
        if (unit == null)
        {
            Debug.LogError("WTF?!");
            return;
        }

        if (BlockUnitClick())
            return;

        // Block Autoplay
        if (sceneCtrl.autoPlay || sceneCtrl.IsInAutoPlay)
        {
            return;
        }

        // Use corutine, because accel sensor callback and tap is running as asynchronous,
        // but only this scene, its callback could run when scene was loading,
        // So we need to delay a little bit time to avoid conflict
        StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.05f, () => {
            if (BlockUnitClick())
                return;

            UnitClickImplement(unit);
        }));
    }

    /// <summary>
    /// Focuses a unit with no block checks, no autoplay check and no delay.
    /// </summary>
    public void SelectUnitBypass(Unit unit)
    {
        UnitClickImplement(unit);
    }

    private void UnitClickImplement (Unit unit)
    {
        // IMPORTANT !!
        // Check StageMode for more callback codes
        
        StageInputStates stateID = GetCurrentState();

        if (stateID == StageInputStates.DisabledState)
            return; // Pass

        // While browsing, a tap on a different unit first puts the previously focused unit back at
        // lastGridPos, which undoes a previewed move. It then enters InitialState and only
        // afterwards assigns the new focus. The order matters because InitialState.begin sets
        // FocusedUnit to null.
        if (stateID == StageInputStates.InitialState || stateID == StageInputStates.FocusEnemyState || stateID == StageInputStates.FocusTeamMemberState)
        {
            if (focusedUnit != null)
                focusedUnit.colliderCache.enabled = false;

            // Remove invalid range
            if (focusedUnit != unit)
            {
                if (focusedUnit != null)
                {
                    focusedUnit.SetPosition(focusedUnit.lastGridPos);
                }

                // Go back to state
                // InitialState
                ChangeState<InitialState>();

                // Focus unit
                focusedUnit = unit;
            }

            // The unit becomes actionable only if all four checks hold: it is a player unit, it is
            // the player turn, the unit belongs to this client in co-op, and it is this client's
            // turn. Every other unit gets the read-only FocusEnemyState.
            if (unit.Team == (int)GameState.Turn.Player && sceneCtrl.gameState.CurrentTurn == (int)GameState.Turn.Player && unit.IsOwnUnitInCoOp() && sceneCtrl.IsMyTurn())
            {
                // Active state
                ChangeState<FocusTeamMemberState>();

                // Allow drag in select unit to move.
                focusedUnit.colliderCache.enabled = false;
            }
            else
            {
                // Show state while user in Map
                ChangeState<FocusEnemyState>();
            }

        }
        else if (stateID == StageInputStates.SelectSkillTargetState || stateID == StageInputStates.ConfirmTargetState)
        {
            Grid cell = MapContainer.GetInstance().GetGrid(unit.gridPos);

            CellClicked(cell);
        }
    }

    public void CellClicked (Grid cell)
    {
        if (cell == null)
        {
            Debug.LogError("WTF?!");
            return;
        }

        if (BlockCellClick())
            return;

        // Block Autoplay
        if (sceneCtrl.autoPlay || sceneCtrl.IsInAutoPlay)
        {
            return;
        }

        // The one-shot callback is used immediately, before the delay, and it stops the tap from
        // reaching the state logic.
        if (cccallback != null)
        {
            cccallback(cell.pos);
            cccallback = null;
            return;
        }

        // Use corutine, because accel sensor callback and tap is running as asynchronous,
        // but only this scene, its callback could run when scene was loading,
        // So we need to delay a little bit time to avoid conflict
        StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.05f, () => {
            if (BlockCellClick())
                return;
            
            CellClickImplement(cell);
        }));
    }

    /// <summary>
    /// Carries out a cell tap according to the current state. In most branches the result is a
    /// state change, a move order or skill use by the focused unit.
    /// </summary>
    private void CellClickImplement (Grid cell)
    {
        StageInputStates stateID = GetCurrentState();
        SceneController sc = SceneController.GetInstance();
        
        if (stateID == StageInputStates.DisabledState)
            return; // Pass

        if (cell == null)
            return;

        Unit unitOnGrid = sc.GetUnit(cell.pos);

        // While browsing, a cell holding another unit counts as a tap on that unit. It goes back
        // through UnitClicked, so the block checks and the delay apply again.
        if ((stateID == StageInputStates.InitialState || stateID == StageInputStates.FocusEnemyState)
            && unitOnGrid != null && focusedUnit != unitOnGrid)
        {
            UnitClicked(unitOnGrid);

            return;
        }
        // With a team member focused, another unit on a cell that is not a skill cell switches
        // focus. If the cell is a skill cell, the unit is treated as an attack target further
        // below.
        if (stateID == StageInputStates.FocusTeamMemberState
            && cell.FXGridState != Grid.FXState.SkillCell
            && unitOnGrid != null && focusedUnit != unitOnGrid)
        {
            UnitClicked(unitOnGrid);
            return;

        }
        else if (stateID == StageInputStates.FocusEnemyState)
        {
            // Go back to state
            // InitialState
            ChangeState<InitialState>();
        }
        else if (stateID == StageInputStates.FocusTeamMemberState)
        {
            // The focus may have been lost without a state change, so the state is reset instead
            // of acting on a null unit.
            if (focusedUnit == null)
            {
                ChangeState<InitialState>();

                return; // Error!!
            }

            if (cell == null || !cell.isActive || focusedUnit.IsActived)
                return;

            // Ignore
            if (focusedUnit == unitOnGrid)
            {
                if (unitOnGrid.gridPos == cell.pos)
                    return;

                sc.panelInfo.actionList.Cancel();
                this.ExButtonClickFlag();
                ChangeState<InitialState>();
                return;
            }

            Point target = cell.pos;
            bool callMtnCallback = false;

            // The move itself happens below. When the unit arrives, re-entering
            // FocusTeamMemberState relights its ranges and lists its actions again.
            if (cell.FXGridState == Grid.FXState.MoveCell)
            {
                // Callback when we arrive at target cell
                focusedUnit.actionEndingCallback = () => {
                    // Do nothing but update state, because many things was done when move was started.
                    ChangeState<FocusTeamMemberState>();
                };
            }
            else if (cell.FXGridState == Grid.FXState.SkillCell)
            {
                // Relights the default attack's range from where the unit stands now. If the
                // tapped cell is inside that range, the attack happens without moving. Otherwise
                // the unit walks to the move cell that cellsMapping gives for the target, for
                // example the first move cell found next to an enemy two cells away when the skill
                // has range 1.
                if (unitOnGrid == null || focusedUnit.defAtkSkill == null)
                    return;

                // Check whether this is in range
                // If no ignore, else jump to that point and track to unitOnGrid
                Point range = focusedUnit.defAtkSkill.skill.GetRange();
                int option = focusedUnit.defAtkSkill.skill.GetOptionFlag();

                var effectCells = new List<Grid>();
                sc.TurnOffCells();
                sc.LightUpCells(focusedUnit.gridPos
                    , range, (GameState.Turn)focusedUnit.Team, option
                    , Grid.FXState.SkillCell);
                sc.GetCellsOfState(ref effectCells, Grid.FXState.SkillCell);

                if (effectCells.Contains(cell) == true)
                {
                    // Perform attack directly
                    callMtnCallback = true;
                }
                else
                {
                    // Within movement range, attack to unitOnGrid
                    var stageState = this.stateMachine.currentState as FocusTeamMemberState;
                    
                    Grid targetCell = null;
                    if (stageState.cellsMapping.TryGetValue(cell, out targetCell) == false)
                        return;

                    target = targetCell.pos;
                }

                // Keep attacking by next turn
                GameState gs = sc.gameState;
                gs.CurrentSkill = focusedUnit.defAtkSkill;
                SkillBoard.Show();
                focusedUnit.actionEndingCallback = () => {
                    if (focusedUnit == null || gs.CurrentSkill.skill == null)
                        return;

                    gs.CurrentUnit = focusedUnit;
                    
                    this.targetedCell = cell;
                    sc.gameState.CurrentAction = GameState.Actions.Skill;
                    sc.LightUpEffectCells(focusedUnit, cell.pos, gs.CurrentSkill.skill);

                    // Go to state
                    // ConfirmTargetState
                    ChangeState<ConfirmTargetState>();
                };
            }

            // To prevent touch now, i move those lines up here
            // Go to state
            // DisabledState
            ChangeState<DisabledState>();

            // Manual callback handler trigger
            if (callMtnCallback == true)
            {
                focusedUnit.actionEndingCallback();
            }
            else
            {
                focusedUnit.Move(target);
            }
        }
        else if (stateID == StageInputStates.SelectSkillTargetState)
        {
            // Only lit skill cells count. A song lights its global effect area and always moves on
            // to confirmation. Any other skill moves on only if LightUpEffectCells reports
            // success.
            if (cell.FXGridState == Grid.FXState.SkillCell)
            {
                this.targetedCell = cell;
                Skill skill = sc.gameState.CurrentSkill.skill;

                if (skill.skillType == Skill.Type.Song)
                {
                    sc.LightUpGlobalCells(skill.usage, focusedUnit, Grid.FXState.EffectCell);

                    // Go to state
                    // ConfirmTargetState
                    ChangeState<ConfirmTargetState>();
                }
                else if (sc.LightUpEffectCells(focusedUnit, this.targetedCell.pos, skill) == true)
                {
                    // Go to state
                    // ConfirmTargetState
                    ChangeState<ConfirmTargetState>();

                    SystemSFX.GetInstance().Play("SFX/System/tip");
                }
            }
        }
        else if (stateID == StageInputStates.ConfirmTargetState)
        {
            bool isSong = sc.gameState.CurrentSkill.skill.skillType == Skill.Type.Song;
            // A tap on a different cell for a non-song skill retargets it. The board is cleared,
            // the action list's skill choice is dropped, and if the effect cannot be lit,
            // targetedCell is cleared.
            if (targetedCell != cell && !isSong)
            {
                targetedCell = cell;

                sc.TurnOffCells();

                // Discard skill
                sc.panelInfo.actionList.SelectSkill(null);

                if (targetedCell.FXGridState == Grid.FXState.SkillCell)
                {
                    if (sc.LightUpEffectCells(focusedUnit, targetedCell.pos, sc.gameState.CurrentSkill.skill) == false)
                    {
                        this.targetedCell = null;
                        return;
                    }

                    // Check actions in case the unit on target cell changed
                    FocusedUnit.PopCheckActions();

                    SystemSFX.GetInstance().Play("SFX/System/tip");
                }
            }
            else
            {
                // A tap on the same cell, or on any cell for a song, confirms the target. The ok
                // sound plays even when the tapped cell is not an effect cell, but the skill is
                // used only on an effect cell.
                if (isSong && cell.FXGridState != Grid.FXState.EffectCell)
                    return;

                SystemSFX.GetInstance().Play("SFX/System/ok");
                
                if (cell.FXGridState == Grid.FXState.EffectCell)
                {
                    sc.gameState.CurrentTargetGrid = this.targetedCell;

                    focusedUnit.UseSkill();
                }
            }
        }
    }

    public bool BlockPanning()
    {
        // Panning yields to rotation, pinch zoom and scroll views. It also stops in event mode and
        // after the stage has ended.
        return cameraRotating || cameraZooming || scrollHandling || BlockRotating();
    }

    // Common rules for blocking input
    public bool BlockRotating()
    {
        // Rotation only stops for event mode and the end of the stage. It is not blocked by a pan
        // in progress.
        return sceneCtrl.inEventMode || sceneCtrl.stageEnded;
    }

    public void Panning (Vector2 delta)
    {
        if (BlockPanning())
            return;



        // Movement below the threshold re-enables unit and grid clicks, so small finger jitter
        // never swallows a tap. Example: a delta of (0.02, 0.02) gives 0.0008 and does not pan. A
        // second one makes 0.0032, which starts panning and moves the camera by -0.01 × (0.02,
        // 0.02).
        this.panVec += delta;
        if (this.panVec.sqrMagnitude > panSqrThreshold)
        {
            cameraPanning = true;
            Unit.fireUnitClick = false;
            Grid.fireGridClick = false;
        }
        else
        {
            cameraPanning = false;
            Unit.fireUnitClick = true;
            Grid.fireGridClick = true;

            return;
        }

        AutoCamara.instance.ConfinedPanning(delta * -0.01f);
    }

    public void EndPanning ()
    {
        cameraPanning = false;
        this.panVec = Vector2.zero;
    }

    public void Rotating (float degree)
    {
        if (BlockRotating())
            return;

        
        
        // Turning starts only after 15° in total. Unlike Panning, falling back under the threshold
        // does not re-enable clicks. Example: three events of 6° make 6, 12 and 18; the third
        // turns the camera by -6° and then decays the total to 17.82.
        this.rotateDegree += degree;
        if (Mathf.Abs(this.rotateDegree) > rotateThreshold)
        {
            cameraRotating = true;
            Unit.fireUnitClick = false;
            Grid.fireGridClick = false;
        }
        else
        {
            cameraRotating = false;

            return;
        }

        // Currently pinching, block camera rotating
        if (cameraZooming == true)
            return;

        AutoCamara.instance.Tumble(degree * -1);

        // The 1% decay per applied event keeps the total above the threshold for as long as the
        // twist continues.
        this.rotateDegree *= 0.99f;
    }

    public void EndRotation ()
    {
        cameraRotating = false;
        this.rotateDegree = 0;
    }

    public void Pinching (float delta)
    {
        // There are no block checks here. Zooming starts after the pinch total passes
        // pinchThreshold, and the per-event delta is scaled by 10.
        this.pinchDist += delta;
        if (Mathf.Abs(this.pinchDist) > pinchThreshold)
        {
            cameraZooming = true;
            Unit.fireUnitClick = false;
            Grid.fireGridClick = false;
        }
        else
        {
            cameraZooming = false;

            return;
        }

        // Currently rotating, block camera zooming
        if (cameraRotating == true)
            return;

        AutoCamara.instance.Zooming(delta * 10.0f, true);
    }

    public void EndPinch ()
    {
        cameraZooming = false;
        this.pinchDist = 0;
    }
}
