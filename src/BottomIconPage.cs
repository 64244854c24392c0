using UnityEngine;

public class BottomIconPage : UIFramePage {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    /// <summary>
    /// Adds nothing to the base page behavior.
    /// </summary>
    public override void OnOpen(string[] param)
    {
        base.OnOpen(param);
    }

    public override void OnClose()
    {
        base.OnClose();
    }
}
