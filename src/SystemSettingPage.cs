/*
 * Settings page that maps the stored volume and push settings onto its sliders and label, applies
 * slider changes to the audio managers right away, and writes them back to ClientData when the
 * page closes after having been opened. It also runs several server round trips as coroutines:
 * fetching a transfer ID, renaming the avatar and redeeming a gift code. Each of these shows the
 * connecting page while it runs and reports the result in a message box. Longer work, such as
 * downloading every asset bundle, is started on CoroutineHub instead of on this page.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class SystemSettingPage : UIFramePage
{
	public UISlider	BGVolumn;
	public UISlider SVolumn;
	public UISlider CVVolumn;

	public UILabel SwitchPushLabel;
		
	public ButtonController goBackButton;
	
	public TempLibrary tempLibrary;

	/// <summary>
	/// Set only by OnOpen and never cleared, so OnClose saves only if the page has been opened at
	/// least once.
	/// </summary>
	private bool hasOpened = false;

	public GameObject SpecialGiftGO;

	/// <summary>
	/// Stored volumes are integers scaled by 100 and become slider fractions here.
	/// SaveSystemSetting reverses this with a floor, so a slider at 0.456 is saved as 45.
	/// </summary>
	void Start ()
	{
		ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;

		int BGv = systemSetting.Volumn_Background;
		int SV  = systemSetting.Volumn_System;
		int CVv = systemSetting.Volumn_CV;
		
		BGVolumn.value = BGv / 100f;
		SVolumn.value  = SV / 100f;
		CVVolumn.value = CVv / 100f;

		RefreshPushSetting();
		
		// Applied here as well as in ChangeSystemVolumn so the global listener volume matches the
		// saved system volume before any slider moves.
		AudioListener.volume = SVolumn.value;

		if (SpecialGiftGO != null)
		{
			var master = ClientData.GetMasterData();
			// With no master data the gift entry stays hidden.
			SpecialGiftGO.SetActive(master == null ? false : master.canUseCoupons);
		}
	}

	void Update()
	{
		// The L key toggles the TempLibrary object.
		if (Input.GetKeyUp(KeyCode.L))
			tempLibrary.gameObject.SetActive(!tempLibrary.gameObject.activeSelf);
	}

	public override void OnOpen(string[] param)
	{
		hasOpened = true;
		base.OnOpen (param);
	}

	public override void OnClose()
	{
		if(hasOpened)
		{
			SaveSystemSetting();
		}
		
		base.OnClose();
	}

	public void ChangeBackgroundVolumn()
	{
		MusicManager.setVolume(BGVolumn.value, 0);
	}

	public void ChangeSystemVolumn()
	{
		SystemSFX.GetInstance().setSFXVolume(SVolumn.value, 0);
		
		AudioListener.volume = SVolumn.value;
	}

	public void ChangeCVVolumn()
	{
		CVManager.GetInstance().SetVolume(CVVolumn.value);
	}

	private float lastTimeSV = -2.0f;
	/// <summary>
	/// Throttles the preview sound to one play every 0.5 seconds of real time. The -2 start value
	/// lets the first call through at once.
	/// </summary>
	public void ForTestSVolumn()
	{
		if ( Time.realtimeSinceStartup - lastTimeSV > 0.5f)
		{
			lastTimeSV = Time.realtimeSinceStartup;
			ButtonSFX.ins.Open();
		}
	}

	private float lastTimeCVV = -2.0f;
	/// <summary>
	/// Same throttle as ForTestSVolumn but with a 2-second gap, so preview voices do not overlap.
	/// </summary>
	public void ForTestCVVolumn()
	{
		if( Time.realtimeSinceStartup - lastTimeCVV > 2.0f)
		{
			lastTimeCVV = Time.realtimeSinceStartup;
			// Default cv 2015 stage
			CVManager.GetInstance().PlayVoice(2015, SceneController.SpeakEvent.stage, 0);
		}
	}

	public void TransformAccount()
	{
		ButtonSFX.ins.Click();

		StartCoroutine(GetTransformAccount());
	}
	
	/// <summary>
	/// The REST call is driven by hand with MoveNext, and each yielded value is passed up so that
	/// its waits run inside this coroutine. Every exit path closes the connecting page it opened.
	/// </summary>
	IEnumerator GetTransformAccount()
	{
		BaseLobbyMode.instance.OpenConnectingPage ();
		
		Dictionary<string,object> param = new Dictionary<string, object> ();
		param.Add ("deviceID", ClientData.instance.LocalDataCache.deviceID);
		
		ServerResponseObject SRO = new ServerResponseObject ();

		IEnumerator call = ServerUtil.RESTCall ("GetTransferID", param, SRO);
		while (call.MoveNext())
			yield return call.Current;
		
		if( SRO.IsFailed )
		{
			Debug.LogWarning ("GetTransferID failed!!!");
			BaseLobbyMode.instance.OpenMsg( "Error", "Error " + SRO.Result, null );
			BaseLobbyMode.instance.CloseConnectingPage ();
			yield break;
		}

		string context = string.Empty;
		
		if( !string.IsNullOrEmpty( SRO.Result ) )
		{
			// The transfer ID from the server is wrapped in NGUI colour markup after the localized
			// explanation.
			context = Caption.Get("TransferAccountContent") + "\n[FF0303]" + SRO.Result + "[-]";
		}
		else
		{
			context = Caption.Get("error_BadRequest");
		}
		
		BaseLobbyMode.instance.OpenMsg(Caption.Get("TransferAccountTitle"),context, null);

		BaseLobbyMode.instance.CloseConnectingPage ();
	}

	public void DownloadAllAssetBundles()
	{
		BaseLobbyMode.instance.OpenMsg(
			Caption.Get("DownloadAllAssetBundle"),
			Caption.Get("DownloadAllASB_Hint"),
			(go) => {
				// Runs on CoroutineHub rather than on this page, so the download does not depend
				// on this page's object staying active.
				CoroutineHub.GetInstance().StartCoroutine(downloadAllAssetBundles());
			},
			null);

		ButtonSFX.ins.Click();
	}
	
	/// <summary>
	/// Polls every 0.1 seconds and updates the window's progress and count text. It leaves the loop
	/// only when AssetManager reports DoneLoading, then pauses 0.5 seconds and forces progress to 1
	/// before closing the window.
	/// </summary>
	IEnumerator downloadAllAssetBundles()
	{
		CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().DownloadAssetBundles(false));
		
		BaseLobbyMode.instance.OpenWindowPage(Caption.Get("pre_download_data"), string.Empty);
		
		while(true)
		{
			yield return new WaitForSeconds(0.1f);
			BaseLobbyMode.instance.SetWindowProgress(AssetManager.GetInstance().GetDLProgress());
			BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
			
			if(AssetManager.GetInstance().DoneLoading())
				break;
		}
		
		yield return new WaitForSeconds(0.5f);
		
		BaseLobbyMode.instance.SetWindowProgress(1);
		BaseLobbyMode.instance.CloseWindowPage();
		
		BaseLobbyMode.instance.OpenMsg(
			Caption.Get("DownloadAllAssetBundle"),
			Caption.Get("Done"),
			null);
	}

	public void OpenLibrary()
	{
		Debug.Log("click");
		// Assigning transform.parent keeps the world transform. Position and scale are reset
		// afterwards so the box sits at the UI camera's origin at unit scale.
		GameObject tempLibraryGo = Instantiate( Resources.Load("UI/Prefab/TempSelectorBox")) as GameObject;
		
		tempLibraryGo.transform.parent =  BaseLobbyMode.instance.UICamera.transform;
		tempLibraryGo.transform.localPosition = new Vector3( 0.0f,0.0f,0.0f );
		tempLibraryGo.transform.localScale = new Vector3( 1.0f,1.0f,1.0f );
		
		Close();
	}


	#region Push

	public void SwitchPush()
	{
		// The coroutine is started by its string name because StopCoroutine with a name only stops
		// coroutines started that way. Each press therefore cancels a toggle that is still
		// running.
		StopCoroutine("SwitchPushing");
		StartCoroutine("SwitchPushing");
	}

	/// <summary>
	/// Flips the push flag and mirrors it to local push, which saves the setting. It saves again,
	/// syncs through PushHelper, and refreshes the label from the stored flag.
	/// </summary>
	IEnumerator SwitchPushing()
	{
		BaseLobbyMode.instance.OpenConnectingPage();

		ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;
		systemSetting.isEnablePush = !systemSetting.isEnablePush;

		if (systemSetting.isEnablePush == true)
		{
			ButtonSFX.ins.Ok();
		}
		else
		{
			ButtonSFX.ins.Cancel();
		}
		
		EnableLocalPush(systemSetting.isEnablePush);
		
		ClientData.instance.SaveSystemSetting();

		IEnumerator sync = PushHelper.instance.Sync();
		while (sync.MoveNext())
			yield return sync.Current;
		
		RefreshPushSetting();

		BaseLobbyMode.instance.CloseConnectingPage();
	}

	/// <summary>
	/// 開關切換 本地推送
	/// </summary>
	/// <param name="b"></param>
	public void EnableLocalPush(bool b)
	{
		ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;

		// Returning early when the value is unchanged avoids an extra write through
		// SaveSystemSetting.
		if (systemSetting.isEnableLocalPush == b) return;
		systemSetting.isEnableLocalPush = b;

		Alarm.enable = b;
		ClientData.instance.SaveSystemSetting();
	}
	#endregion
	
	public void SaveSystemSetting()
	{	
		BaseLobbyMode.instance.OpenConnectingPage ();

		ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;
		// FloorToInt truncates, so 0.999 saves as 99 and only a full slider saves 100.
		systemSetting.Volumn_Background = Mathf.FloorToInt(BGVolumn.value * 100);
		systemSetting.Volumn_System = Mathf.FloorToInt(SVolumn.value * 100);
		systemSetting.Volumn_CV = Mathf.FloorToInt(CVVolumn.value * 100);

		ClientData.instance.SaveSystemSetting();

		BaseLobbyMode.instance.CloseConnectingPage ();
	}

	void RefreshPushSetting()
	{
		ClientData.SystemSetting systemSetting = ClientData.instance.systemSetting;
		
		if( systemSetting.isEnablePush == true)
		{
			SwitchPushLabel.text = Caption.Get("SettingTurnOn");
		}
		else
		{
			SwitchPushLabel.text = Caption.Get("SettingTurnOff");
		}
	}

	public void ChangeAvatarName()
	{
		ButtonSFX.ins.Open();
		
		BaseLobbyMode.instance.OpenInputMsg(
			Caption.Get("ChangeIDTitle"),
			string.Format( Caption.Get("error_AvatarName_Limit"), 6)+ "\n" + 
			Caption.Get("ChangeIDTips"),
			new MessagePage.Callback( ChangeNameCallBack),
			null,
			ClientData.instance.AvatarData.name,
			15,
			false);
	}

	public void ChangeNameCallBack(GameObject go)
	{
		MessagePage mp = go.GetComponent<MessagePage>();
		if( mp == null ) { Debug.LogWarning("Wrong type. MessagePage is missing");	return; }
		
		// With no input box the name becomes empty, which changeAvatarName rejects.
		string cbName = mp.InputBox != null ? mp.InputBox.label.text : string.Empty;

		// Names longer than 6 characters are rejected here, before any coroutine starts. The 6
		// matches the limit shown in the prompt.
		if( cbName.Length > 6)
		{
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Error"),string.Format( Caption.Get("error_AvatarName_Limit"), 6),null);
		}
		else
		{
			StopCoroutine("changeAvatarName");
			StartCoroutine(changeAvatarName(cbName));
		}
	}

	/// <summary>
	/// Empty names and the current name are rejected locally before the server is contacted. On
	/// success the server's result is parsed as JSON and replaces the whole AvatarData object.
	/// </summary>
	IEnumerator changeAvatarName( string mName)
	{
		if(string.IsNullOrEmpty(mName))
		{
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Error"),Caption.Get("Error_AvatarName_empty"),null);
			yield break;
		}

		if( mName == ClientData.instance.AvatarData.name)
		{
			BaseLobbyMode.instance.OpenMsg(
				Caption.Get("Error"),Caption.Get("Error_AvatarName_same"),null);
			yield break;
		}

		BaseLobbyMode.instance.OpenConnectingPage ();
		
		Dictionary<string,object> param = new Dictionary<string, object> ();
		param.Add ("avatarName", mName);
		
		ServerResponseObject SRO = new ServerResponseObject ();
		
		IEnumerator call = ServerUtil.RESTCall ("ChangeAvatarName", param, SRO);
		while (call.MoveNext())
			yield return call.Current;
		
		if( SRO.IsFailed )
		{
			Debug.LogWarning ("ChangeAvatarName failed!!!");
			BaseLobbyMode.instance.OpenMsg( Caption.Get("Error"), "Error " + SRO.Result, null );
			BaseLobbyMode.instance.CloseConnectingPage ();
			yield break;
		}
		
		ClientData.instance.AvatarData = JsonMapper.ToObject<AvatarObject>(SRO.Result);
		
		BaseLobbyMode.instance.OpenMsg( Caption.Get("ChangeIDTitle") , Caption.Get("ChangeIDMsg"), null);
		
		BaseLobbyMode.instance.CloseConnectingPage ();
	}

	public void EnterSpecialGift()
	{
		BaseLobbyMode.instance.OpenInputMsg(
			Caption.Get("EnterGiftCode"), 
			Caption.Get("EnterGiftCodeTips"),
			new MessagePage.Callback( (go) => {
				MessagePage mp = go.GetComponent<MessagePage>();
				string code = mp.InputBox.label.text;
				if(string.IsNullOrEmpty(code))
				{
					BaseLobbyMode.instance.OpenMsg(Caption.Get("Warning"), Caption.Get("error_EmptyInput"),
						(oo)=>{});
					return;
				}
				StopCoroutine("GetingSpecialGift");
				StartCoroutine(GetingSpecialGift(code));
			} ),
			(go) => {}, 
			string.Empty, 12, false);
	}


	/// <summary>
	/// On success the server result is used as a caption key. An empty lookup counts as success,
	/// and any caption it finds is shown as an error.
	/// </summary>
	IEnumerator GetingSpecialGift(string code)
	{
		BaseLobbyMode.instance.OpenConnectingPage ();

		var param = new Dictionary<string, object>();
		param.Add("code", code);

		var SRO = new ServerResponseObject();
		IEnumerator call = ServerUtil.RESTCall("GetSpecialGift", param, SRO);
		while (call.MoveNext())
			yield return call.Current;

		if( SRO.IsFailed )
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), Caption.Get("error_WithCode", SRO.Result), null);
		}
		else
		{
			string caption = Caption.Get(SRO.Result);
			
			if (string.IsNullOrEmpty(caption))
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("EnterGiftCode"), Caption.Get("Success"), null);
			}
			else
			{
				BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"), caption, null);
			}
		}
		
		BaseLobbyMode.instance.CloseConnectingPage ();
	}

	// btn
	public void Close ()
	{
		goBackButton.OnIconClick();
	}

	public void GoBackOp()
	{
		// Confirming loads scene index 1.
		BaseLobbyMode.instance.OpenMsg(
			Caption.Get("BackToOp"),
			Caption.Get("BackToOp_Msg"),
			(go)=> { Application.LoadLevel(1); },
			null
			);
	}
}
