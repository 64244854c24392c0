using UnityEngine;

public class FlickPanel : MonoBehaviour
{
	public UIPanel Panel;
	// Use this for initialization
	void Start ()
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Pulses alpha between 0 and 1 about once a second.
		Panel.alpha = Mathf.Sin(Time.time*6)*0.5f+0.5f;
	}
}
