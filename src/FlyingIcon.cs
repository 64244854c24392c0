using UnityEngine;

/// <summary>
/// Holds an icon ID and object but has no behaviour yet.
/// </summary>
public class FlyingIcon : MonoBehaviour
{
	private FlyingIconObject IconObject;
	public string IconID="icon_sys";
	
	// Use this for initialization
	void Start ()
	{
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
