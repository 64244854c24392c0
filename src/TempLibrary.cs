/*
 * Reads an event ID from a label and preloads that event's assets to completion in the same call.
 * It then creates the event-mode prefab under the lobby UI camera and loads the event into it.
 */
using LitJson;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class TempLibrary : MonoBehaviour
{
    public UIInput InputBox;
    public SNSPanel Parent;

    public UILabel Label;
    public UIButton ConfirmButton;

    private string eventID = string.Empty;
    
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	    
	}

    public void Confirm()
    {
        eventID = Label.text;
        Debug.Log("confirm " + eventID);

        // The empty loop runs the preload enumerator to its end within this frame, so any waits it
        // yields are skipped, not awaited.
        IEnumerator e = AssetManager.GetInstance().PreLoadAllInEvent("Event/" + eventID, false);

        while (e.MoveNext())
        { }


        var go = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;
        // Scale is set while the object sits under the camera's parent; it is then moved under the
        // camera itself and its local position zeroed.
        go.transform.parent = BaseLobbyMode.instance.UICamera.transform.parent;
        go.transform.localScale = new Vector3(1, 1, 1);
        go.transform.parent = BaseLobbyMode.instance.UICamera.transform;
        go.transform.localPosition = new Vector3(0, 0, 0);

        EventMode em = go.GetComponent<EventMode>();
        em.Load(eventID);

    }

}
