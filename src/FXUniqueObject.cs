/*
 * The first instance to wake is kept; any later instance destroys its own GameObject.
 */
using UnityEngine;

public class FXUniqueObject : MonoBehaviour {
	private static GameObject ins;
	// Use this for initialization
	void Awake () {
		if(ins==null)
		{
			ins = gameObject;
		}
		else 
		{
			Destroy(gameObject);
		}
	}
	void Update(){

	}
}
