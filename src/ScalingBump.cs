using UnityEngine;

public class ScalingBump : MonoBehaviour {
	
	public float Speed;
	public Vector3 XYZ;
	private Vector3 o;
	// Use this for initialization
	void Start () {
		o = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		// Scale swings by up to ±XYZ around the scale captured at Start, at Speed radians per
		// second.
		Vector3 v = o + XYZ * Mathf.Sin(Time.time * Speed);
		transform.localScale = v;
	}
}
