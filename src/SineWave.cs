using UnityEngine;

public class SineWave : MonoBehaviour {
	
	public float Speed;
	public Vector3 XYZ;
	private Vector3 o;
	// Use this for initialization
	void Start () {
		o = transform.localPosition;
	}
	
	// Update is called once per frame
	void Update () {
		// Position swings by up to ±XYZ around the start position, at Speed radians per second.
		Vector3 v = o + XYZ * Mathf.Sin(Time.time * Speed);
		transform.localPosition = v;
	}
}
