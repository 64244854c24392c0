/*
 * Sends a friend request to TargetUID with the text from InputBox and reports the outcome in a
 * message box. OnEnable fills the tip from TargetName and TargetLv, so these must be set before
 * the panel opens. Send runs the request coroutine on CoroutineHub, so it keeps running after this
 * panel deactivates itself. doneCallback is passed to every result box, and Cancel invokes it with
 * null.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AddFriendPanel : MonoBehaviour 
{
    public UIInput InputBox;
    public SNSPanel Parent;
    public UILabel Label;

    public string TargetName;
    public string TargetUID;
    public int TargetLv;
    private MessageBox msgBox;

    public MessageBox.Callback doneCallback;

    public bool isLobbyMode = true;

	// Use this for initialization
	void Start () {
	    
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnEnable()
    {
        // TargetName and TargetLv are passed as format arguments 0 and 1.
        Label.text = string.Format(LanguageLoader.GetInstance().GetCaption("AddFriendTip"), TargetName, TargetLv);
        
        SystemSFX.GetInstance().Play("SFX/System/tip");

        msgBox = isLobbyMode ? LobbyMode.instance.MessageBox : StageMode.instance.MsgBox;
    }

    public void Send()
    {
        SystemSFX.GetInstance().Play("SFX/System/ok");
        CoroutineHub.GetInstance().StartCoroutine(adding());
    }
    public void Cancel()
    {
        gameObject.SetActive(false);
        // Clears the message so the next time the panel opens it starts empty.
        InputBox.value = string.Empty;

        SystemSFX.GetInstance().Play("SFX/System/cancel");
        
        if (doneCallback != null)
            doneCallback.Invoke(null);
    }

    IEnumerator adding()
    {
        if(isLobbyMode)
            LobbyMode.instance.LoadingPanel.Show();

        // Chosen again here, so the message box matches isLobbyMode at send time rather than when
        // the panel opened.
        msgBox = isLobbyMode ? LobbyMode.instance.MessageBox : StageMode.instance.MsgBox;

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("owner", ClientData.instance.LocalDataCache.seqID);
        param.Add("target", TargetUID);
        param.Add("message", InputBox.value);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator restCallIter = ServerUtil.RESTCall("Invite", param, SRO);
        // Runs the REST call inside this coroutine, passing up every value it yields.
        while (restCallIter.MoveNext())
            yield return restCallIter.Current;

        if(isLobbyMode)
            LobbyMode.instance.LoadingPanel.Close();
        
        // On a network failure the panel stays open so the request can be sent again.
        if(SRO.IsFailed)
        {
            msgBox.Show(Caption.Get("Net_Error"), Caption.Get("Cant_Send_Msg"), doneCallback, false);
        }
        else
        {
            string TempString = SRO.Result;
            gameObject.SetActive(false);

            // Result "2" and "1" map to error messages; any other result counts as success.
            if (TempString == "2")
            {
                msgBox.Show(Caption.Get("Error"), Caption.Get("CanNotBefriendSelf"), doneCallback, false);
                yield break;
            }
            else if (TempString == "1")
            {
                msgBox.Show(Caption.Get("Error"), Caption.Get("BefriendWaitForReply"), doneCallback, false);
                yield break;
            }
            else
            {
                Debug.Log(TempString);
                msgBox.Show(Caption.Get("Success"), Caption.Get("FriendRequestSent"), doneCallback, false);
            }
        }
    }
}
