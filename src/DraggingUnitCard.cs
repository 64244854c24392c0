using UnityEngine;

/// <summary>
/// Adds nothing to UnitsCard.
/// </summary>
public class DraggingUnitCard : UnitsCard {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
