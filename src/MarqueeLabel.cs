using UnityEngine;

/// <summary>
/// Moves the text left at 100 units per second and sends it back to x = 0 after it passes -4000,
/// which takes about 40 seconds.
/// </summary>
public class MarqueeLabel : MonoBehaviour {
    
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 pos = transform.localPosition;
        pos.x -= Time.deltaTime * 100.0f;
        transform.localPosition = pos;
        if(pos.x < -4000.0f){
            pos.x = 0;
            transform.localPosition = pos;
        }
	}
}
