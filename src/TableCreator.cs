/*
 * Static helpers for the stage. They freeze gameplay by toggling scene event mode, create an
 * inactive placeholder "Table" object, decide whether dragging is allowed right now, and slide the
 * camera over the ground inside the quest's bounds. The instance methods marked ContextMenu only
 * forward to the static versions with fixed arguments.
 */
using UnityEngine;

public class TableCreator : MonoBehaviour
{
	/// <summary>
	/// Holds the most recently created placeholder, replaced on every Create call.
	/// </summary>
	public static GameObject table;
	
	private float x;
	private float y;
	
	private float dragOffsetValue;
	
	private bool isDrag;
	
	
	// Use this for initialization
	void Start() 
	{
	
	}
	
	// Update is called once per frame
	void Update() 
	{		
		
	}
	
	[ContextMenu( "Create" )]
	public void Create()
	{
		Create( 10, 10 );
	}
	
	[ContextMenu( "Freeze" )]
	public void Freeze()
	{
		Freeze( true );
	}
	
	[ContextMenu( "Unfreeze" )]
	public void Unfreeze()
	{
		Freeze( false );
	}
	
	public static void Freeze( bool b )
	{		
		// While inEventMode is true, StageInputHandler's blocking rules refuse every tap and
		// gesture.
		SceneController.GetInstance().inEventMode = b;
	}
	
	public static void Create( int width, int length )
	{
		GameObject newTable = new GameObject();
		newTable.gameObject.SetActive( false );
		newTable.name = "Table";

		table = newTable;
	}
	
	// Common rules for blocking input
	public static bool CanDrag()
	{
        // Dragging needs four things: no open event, no drag lock or message box, the player turn,
        // and one of the select-unit, select-grid or moving game states.
        if (EventMode.instance != null && !EventMode.instance.isClose)
		    return false;

        if (DragDisabler.DragDiabled || StageMode.instance.MsgBox.showing )
			return false;

        GameState gs = SceneController.GetInstance().gameState;
		if (gs.CurrentTurn != (int)GameState.Turn.Player)
			return false;
		
		if (gs.CurrentState == GameState.State.SelectUnit
			|| gs.CurrentState == GameState.State.SelectGrid || gs.CurrentState == GameState.State.Moving)
			return true;

		return false;
	}

	public static void DragCamera( Vector2 delta )
	{		
	    AutoCamara _ac = SceneController.GetInstance().MainCamera;

        // The camera's forward and right vectors are flattened onto the ground and normalized, so
        // camera tilt does not change drag speed. The drag is negated and scaled by 0.01.
        Vector3 _deltaV = Vector3.zero;
        Vector3 _up = _ac.transform.forward;
        Vector3 _right = _ac.transform.right;
        _up.y = 0;
        _right.y = 0;
        _up.Normalize();
        _right.Normalize();
        _deltaV += _right * -delta.x * 0.01f;
        _deltaV += _up * -delta.y * 0.01f;

        // Confined the movement of camera.
        int width = SceneController.GetInstance().quest.width;
        int height = SceneController.GetInstance().quest.height;
        float startX = 7f;
        float startZ = -10f;
        float offset = 1f;

        Vector3 _camCurPos = _ac.transform.position;
        // A move that would leave the bounds is dropped entirely, not clamped. Example: for a
        // quest 10 wide, x must stay strictly between 6 and 19.
        if ( ( _camCurPos.x + _deltaV.x ) > ( startX - offset ) &&
             ( _camCurPos.x + _deltaV.x ) < ( startX + width + offset * 2 ) &&
             ( _camCurPos.z + _deltaV.z ) > ( startZ - offset ) &&
             ( _camCurPos.z + _deltaV.z ) < ( startZ + height + offset * 2 ) )
        {
            _ac.MoveTo( _deltaV );
	    }
	}
    
    public static void DragCameraTo( float tx, float ty )
    {        
        AutoCamara _ac = SceneController.GetInstance().MainCamera;

        Vector3 _deltaV = Vector3.zero;
        Vector3 _up = _ac.transform.forward;
        Vector3 _right = _ac.transform.right;
        _up.y = 0;
        _right.y = 0;
        _up.Normalize();
        _right.Normalize();
        // The offset runs from the current mouse position to the target screen point, with the
        // same scaling and bounds as DragCamera.
        _deltaV += _right * ( tx - Input.mousePosition.x ) * 0.01f;
        _deltaV += _up * ( ty - Input.mousePosition.y ) * 0.01f;

        // Confined the movement of camera.
        int width = SceneController.GetInstance().quest.width;
        int height = SceneController.GetInstance().quest.height;
        float startX = 7f;
        float startZ = -10f;
        float offset = 1f;

        Vector3 _camCurPos = _ac.transform.position;
        if ( ( _camCurPos.x + _deltaV.x ) > ( startX - offset ) &&
             ( _camCurPos.x + _deltaV.x ) < ( startX + width + offset * 2 ) &&
             ( _camCurPos.z + _deltaV.z ) > ( startZ - offset ) &&
             ( _camCurPos.z + _deltaV.z ) < ( startZ + height + offset * 2 ) )
        {
            _ac.MoveTo( _deltaV );
        }
    }    
}
