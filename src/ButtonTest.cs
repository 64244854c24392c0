using UnityEngine;

public class ButtonTest : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// Logs a marker line to check that a button callback fires.
    /// </summary>
    public void Test()
    {
        Debug.Log("gfdgdfgdfgd");
    }
}
