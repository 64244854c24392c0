/*
 * Counts presses on objects that carry this component, and reports dragging as disabled while any
 * of them is held.
 */
using UnityEngine;

public class DragDisabler : MonoBehaviour
{
	private static int dragDiabledCount = 0;
	
	
	public static bool DragDiabled
	{
		get
		{
			return (dragDiabledCount > 0);
		}

		set
		{
			if(value)
			{
				dragDiabledCount++;
			}
			else
			{
				dragDiabledCount--;
			}
		}
	}

	public void Reset()
	{
		// The counter is shared, and each instance's Awake sets it back to zero.
		dragDiabledCount = 0;
	}

	private void Awake()
	{
		Reset();
	}

	// Use this for initialization
	private void Start ()
	{
	
	}

	void OnPress(bool isPress)
	{
		DragDiabled = isPress;
	} 

	// Update is called once per frame
	private void Update()
	{
	
	}
}
