/*
 * Lets the player drag to pan the main camera across the ground plane. It keeps the camera inside
 * a fixed box and remembers whether the gesture moved far enough to count as a drag.
 */
using UnityEngine;

public class Guild : MonoBehaviour 
{
	private float x;
	private float y;
	
	private float dragOffsetValue;
	private bool isDrag;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}

	void OnMouseDown ()
	{
		x = Input.mousePosition.x;
		y = Input.mousePosition.y;
	}
	
	void OnMouseUp ()
	{
		if(isDrag)
		{
			isDrag = false;
			return;
		}
	}
	
	void OnMouseDrag ()
	{
		Vector3 change;
		change = new Vector3 ();
		
		// Example: moving the mouse 100 px left moves the camera (1, 0, 1). Screen x maps to the
		// (1, 0, 1) diagonal and screen y to (-1, 0, 1), at 0.01 units per pixel.
		change += new Vector3(1f, 0, 1f) * (x - Input.mousePosition.x) * 0.01f;
		change += new Vector3(-1f, 0, 1f) * (y - Input.mousePosition.y) * 0.01f;
		
		// The whole step is dropped if it would leave x between -35 and -22, or z between -15 and
		// 0; there is no clamping to the edge.
		if((LobbyMode.instance.MainCamera.transform.position.x + change.x) > -35
		   && (LobbyMode.instance.MainCamera.transform.position.x + change.x) < -22
		   && (LobbyMode.instance.MainCamera.transform.position.z + change.z) > -15
		   && (LobbyMode.instance.MainCamera.transform.position.z + change.z) < 0)
		{
			LobbyMode.instance.MainCamera.transform.position += change;
		}
		
		// Squared movement in pixels for this frame; more than 10, about 3.2 px, marks the gesture
		// as a drag until mouse up.
		dragOffsetValue = (x-Input.mousePosition.x)*(x-Input.mousePosition.x) + (y - Input.mousePosition.y)*(y - Input.mousePosition.y);
		if(dragOffsetValue > 10)
		{
			isDrag = true;
		}
		
		x = Input.mousePosition.x;
		y = Input.mousePosition.y;
	}
}
