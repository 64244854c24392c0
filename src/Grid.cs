using UnityEngine;

// One cell of the battle map; also a node of the path search.
public class Grid : MonoBehaviour, IPathNode<Grid>
{
	public enum FXState
	{
		Inactive,
		MoveCell,
		SkillCell,
		EffectCell,
	}

	// Cleared while the camera is dragged, so the end of a drag is not taken as a tap.
	public static bool fireGridClick = true;

	public Point pos = new Point(0, 0);
	public float Height;
	public GameObject FXObject;
	public GameObject LitObject;

	private FXState fxGridState = FXState.Inactive;

	public FXState FXGridState
	{
		get { return fxGridState; }
		set
		{
			fxGridState = value;
			FXObject.SetActive(fxGridState != FXState.Inactive);
		}
	}

	public bool isActive
	{
		get { return fxGridState != FXState.Inactive; }
	}

	public void Init(int x, int y, float height)
	{
		pos = new Point(x, y);
		Height = height;
		transform.position = new Vector3(x, height, y);

		FXObject = new GameObject("FX");
		FXObject.transform.parent = transform;
		LitObject = new GameObject("Lit");
		LitObject.transform.parent = transform;
		FXObject.transform.position = transform.position;
		LitObject.transform.position = transform.position;
		FXObject.SetActive(false);
		LitObject.SetActive(false);
	}

	// Lights the cell while a unit walks over it.
	public void LitSwitch(bool on)
	{
		LitObject.SetActive(on);
	}

	// The cell markers sit on top of any prop standing on the cell.
	public void UpdateFXGridPos()
	{
		Vector3 p = SceneController.GetInstance().GetCell3DPosWithProps(pos);
		FXObject.transform.position = p;
		LitObject.transform.position = p;
	}

	public bool IsWalkable(Grid inContext)
	{
		return MapContainer.GetInstance().IsStandable(pos.X, pos.Y);
	}

	void OnMouseDown()
	{
		fireGridClick = true;
	}

	void OnMouseUpAsButton()
	{
		if (fireGridClick && StageInputHandler.GetInstance() != null)
		{
			StageInputHandler.GetInstance().CellClicked(this);
		}
	}
}
