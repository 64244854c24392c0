using UnityEngine;

public class CheckResolution : MonoBehaviour {

    public Camera camara;

	// Use this for initialization
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	void Update () 
	{
        // Hides this object once the camera aspect is narrower than 1.5, for example 4:3.
        if(camara.aspect < 1.5f)
        {
            gameObject.SetActive(false);
        }
	}
}
