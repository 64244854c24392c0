using UnityEngine;

public class ShiftTile : MonoBehaviour {
	float x;
	public float vel = 1.0f;
	// Use this for initialization
	void Start () {
		 x = this.transform.position.x;
	}
	
	// Update is called once per frame
	void Update () {
		Vector3 p = this.transform.position;

        p.x = (-Time.time * 3.0f) % 9 + x ;
        this.transform.position = p;
	}
}
