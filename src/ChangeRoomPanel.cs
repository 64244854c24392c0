/*
 * Popup that shows the player's current room number and passes a newly entered number to the SNS
 * panel.
 */
using UnityEngine;
using System;

public class ChangeRoomPanel : MonoBehaviour {

    public UIInput RoomInput;
    public SNSPanel parent;

	// Use this for initialization
	void Start () {
	
	}

    void OnEnable()
    {
        RoomInput.value = ClientData.instance.UserData.room.ToString();
    }
	
	public void OK()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");
		// Convert.ToInt32 throws on non-numeric text; in that case ChangeRoom is not called and
		// the panel stays open.
		parent.ChangeRoom(Convert.ToInt32(RoomInput.value));
        this.gameObject.SetActive(false);
    }

    public void No()
    {
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        this.gameObject.SetActive(false);
    }

	// Update is called once per frame
	void Update () {
	
	}
}
