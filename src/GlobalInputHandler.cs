/*
 * A persistent singleton built on first request. On Awake it forwards Unity log messages to
 * DebugUI by type and keeps the latest messages and stack traces in a list of up to 50 slots. It
 * also starts a coroutine that compares the local clock with the approximate server time every 300
 * seconds, and it caps the frame rate at 30. It can show a localized quit confirmation on the UI
 * camera with the highest depth, which closes itself after 6 seconds.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GlobalInputHandler : MonoBehaviour {
	
	private const int maxEntryCoung = 50;
	
	private static GlobalInputHandler instance = null;
	
	private List<string> logs = new List<string>();
	
	private List<string> stacks = new List<string>();
	
	private bool colorSwitch = false;
	
	private static GameObject msgBoxObj = null;
	
	private int msgIdx = 0;
	
	/// <summary>
	/// This is indexed by Unity's LogType values (0 through 4), and SetupLogHandling fills it in.
	/// </summary>
	private bool[] msgFilter = new bool[5];
	
	public static GlobalInputHandler GetInstance () {
		
		if ( instance == null ) {
			
			
			GameObject targetObject = new GameObject ("GlobalInputHandler");
			instance = targetObject.AddComponent<GlobalInputHandler>() as GlobalInputHandler;
		}
		
		return instance;
		
	}
	
	void Awake () {
		
		SetupLogHandling();
		
		DontDestroyOnLoad ( this.gameObject );
		
		StartCoroutine(SyncTimeCoroutine());
		
		Application.targetFrameRate = 30;
		
	}

	IEnumerator SyncTimeCoroutine ()
	{
		// Call once at start
		ClientData.GetApproxServerTime(true);
		yield return new WaitForSeconds (30);
		// Repeat
		while(true){
			DateTime serverTime = ClientData.GetApproxServerTime(true);
			DateTime localTime = DateTime.UtcNow;
			// Only a positive difference counts here, that is, when the local clock runs ahead of
			// the server.
			TimeSpan diffTimeSpan = localTime - serverTime;
			// Check every 5 min
			if(diffTimeSpan.TotalMinutes > 4.99){
				// Out-of-sync
				Debug.LogWarning("Time out-of-sync!!");
				Debug.LogWarning("Server time: " + serverTime.ToString());
			}
			yield return new WaitForSeconds (300);
		}
	}

	void Update () {
	}
	
	private void PromptQuitMsgBox ()
	{
		
		UICamera camObj = null;
		UICamera uiCamObj = null;
		float maxDepth = -99999.0f;
		
		foreach ( Camera curCamera in Camera.allCameras )
		{
			uiCamObj = curCamera.GetComponent<UICamera>();
			if ( uiCamObj == null )
				continue;
			
			// The starting sentinel lets the first UI camera win whatever its depth. After that,
			// only a strictly higher depth replaces it, so ties keep the earlier camera.
			if ( maxDepth <= -99998 || maxDepth < curCamera.depth )
			{
				camObj = uiCamObj;
				maxDepth = curCamera.depth;
			}
		}
		
		if ( camObj == null )
			return;
		
		GameObject MsgBoxPrefab = Instantiate ( Resources.Load ( "UI/Prefab/MessageBox" ) ) as GameObject;
		msgBoxObj = MsgBoxPrefab;
		MessageBox msg = MsgBoxPrefab.GetComponent < MessageBox > ();
		
		MsgBoxPrefab.transform.parent = camObj.transform;
		MiscUtilities.ResetLocalTransformation ( MsgBoxPrefab.transform );
		
		string title = Caption.Get("Quiting_Game_title");
		string content  = Caption.Get("Quiting_Game");
		
		// Missing captions come back empty, so fixed English text is used in their place.
		if(string.IsNullOrEmpty(title)){
			title = "Quit";
		}
		if(string.IsNullOrEmpty(content)){
			content = "Quit the game?";
		}
		
		msg.Show ( title, content, QuitApp, delegate ( GameObject go ) { 
			
			Destroy ( msgBoxObj );
			msgBoxObj = null;
		});
		
		// The box closes after 6 seconds if it is still active and has not already been destroyed
		// by its cancel callback.
		StartCoroutine ( MiscUtilities.DelayedLambda0Arg ( 6.0f, () => { 
			
			if ( msgBoxObj != null && msgBoxObj.activeSelf == true &&
				msg != null && msg.enabled == true )
				msg.Close (); 
			
		}));
		
	}
	
	/// <summary>
	/// The unused GameObject parameter lets this method serve as the MessageBox confirm callback.
	/// </summary>
	public void QuitApp ( GameObject go = null )
	{
		Application.Quit ();
		msgBoxObj = null;
	}
	
	private void SetupLogHandling()
	{
		if(logs == null)
			logs = new List<string>();
		
		if(stacks == null)
			stacks = new List<string>();
		
		msgFilter[(int)LogType.Assert] = false;
		msgFilter[(int)LogType.Error] = true;
		msgFilter[(int)LogType.Exception] = true;
		msgFilter[(int)LogType.Log] = true;
		msgFilter[(int)LogType.Warning] = true;
		
		Application.RegisterLogCallback(HandleLogs);
	}
	
	void HandleLogs(string logString, string stackTrace, LogType type)
	{
		// Types outside 0–4 are ignored, and so are types whose filter entry is false, such as
		// Assert.
		int idx = (int)type;
		//unity log type 最大 4
		if(idx >=5 || idx < 0)
			return;
		
		if(!msgFilter[idx])
			return;
		//full msg and line no log
		if(type == LogType.Error){
			DebugUI.SendErrorMsg(logString+" : "+stackTrace);
		}else if(type == LogType.Warning){
			DebugUI.SendWarningMsg(logString);
		}else if(type == LogType.Log){
			DebugUI.SendMsg(logString);
		}else{
			//exception
			DebugUI.SendMsg(logString+" : "+stackTrace);
		}
		
		// The slot index is advanced and wrapped by MiscUtilities.WrapInt using the 50-entry
		// limit. A slot past the end of the list is appended; otherwise the old entry there is
		// overwritten.
		msgIdx = MiscUtilities.WrapInt(msgIdx + 1 , maxEntryCoung , 0);
		
		if(msgIdx >= logs.Count)
		{
			logs.Add(logString);
			stacks.Add(stackTrace);
		}
		else
		{
			logs[msgIdx] = logString;
			stacks[msgIdx] = stackTrace;
		}
	}
	
}
