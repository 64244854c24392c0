/*
 * Shows one friend, or one pending friend request, as a card in an SNSPanel and sends the user's
 * choice to the server. IsInvitation decides which buttons OnEnable shows: accept and reject for a
 * request, channel and delete for a friend. Each server call runs as a coroutine started on the
 * parent panel, so it keeps running after this card is hidden. Progress and errors go through
 * LobbyMode's loading panel and message box.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class FriendObject : SNSCardObject {

	public UILabel	Name;
	public int 		Lv;
	public UILabel	Rank;
	public UILabel	Date;
	public MyUnitSprite Face;
	public string	UID;
	public string	AvatarName;

	public UIButton 	ChannelButton;
	public UIButton 	RejectButton;
	public UIButton 	AcceptButton;
	public UIButton 	DeleteButton;

	/// <summary>
	/// True by default and read in OnEnable, so it must be set before the card is enabled.
	/// </summary>
	public bool IsInvitation = true;
	
	public UILabel LeftLabel;
	public UILabel RightLabel;

	public SNSPanel parent;


	private void Start()
	{
	}

	private void OnEnable()
	{
		if(IsInvitation){
			AcceptButton.gameObject.SetActive (true);
			RejectButton.gameObject.SetActive (true);
			
			ChannelButton.gameObject.SetActive (false);
			DeleteButton.gameObject.SetActive (false);
		}
		else{
			AcceptButton.gameObject.SetActive (false);
			RejectButton.gameObject.SetActive (false);
			
			ChannelButton.gameObject.SetActive (true);
			DeleteButton.gameObject.SetActive (true);
		}
	}


	/// Update is called once per frame
	private void Update()
	{
	}

	public void Accept()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		parent.StartCoroutine(ans(true));
	}
	
	public void Reject()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		parent.StartCoroutine(ans(false));
	}

	/// <summary>
	/// Replies to the request from UID through ReplyNewFriend, sending reply as accept or reject.
	/// </summary>
	private IEnumerator ans(bool isAccept)
	{
		LobbyMode.instance.LoadingPanel.Show ();
		Dictionary<string, object> param = new Dictionary<string, object>();
		if(isAccept){
			param.Add("reply", "accept");
		}else{
			param.Add("reply", "reject");
		}
		param.Add("target", UID);
		
		ServerResponseObject SRO = new ServerResponseObject();
		
		IEnumerator e = ServerUtil.RESTCall("ReplyNewFriend", param, SRO);
		
		// Accept waits for the server before changing the card. Reject closes the loading panel,
		// unlists the card and hides it first, and only then steps the request.
		if(isAccept == true){
			
			while(e.MoveNext())
			{
				yield return e.Current;
			}
			
			if(SRO.IsFailed){
				// Result -3 picks the own-list-full caption and -4 the target-list-full caption;
				// any other failure shows the unknown-target caption.
				if(SRO.Result == "-3"){
					LobbyMode.instance.MessageBox.Show(Caption.Get ("Error"), Caption.Get("FailFriendMyListFull"), null);
				}else if(SRO.Result == "-4"){
					LobbyMode.instance.MessageBox.Show(Caption.Get ("Error"), Caption.Get("FailFriendTargetListFull"), null);
				}else {
					LobbyMode.instance.MessageBox.Show(Caption.Get ("Error"), Caption.Get("FailFriendUnknownTarget"),  null);
				}
				LobbyMode.instance.LoadingPanel.Close ();
			}
			else{
				string returnObj = SRO.Result;
				
				Debug.Log (returnObj);
				
				LobbyMode.instance.LoadingPanel.Close ();
				
				// On success the request card turns into a friend card in place. It shows the
				// level and avatar name, clears the side labels, shows the friend buttons and adds
				// UID to the local friends list.
				Name.text = "Lv."+Lv+" "+AvatarName;
				LeftLabel.text = string.Empty;
				RightLabel.text = string.Empty;
				
				AcceptButton.gameObject.SetActive (false);
				RejectButton.gameObject.SetActive (false);
				ChannelButton.gameObject.SetActive (true);
				DeleteButton.gameObject.SetActive (true);
				
				ClientData.instance.UserData.friends.Add(UID);
			}
		}else{
			
			LobbyMode.instance.LoadingPanel.Close ();
			
			parent.Cards.Remove (this);
			this.gameObject.SetActive (false);
			
			while(e.MoveNext())
			{
				yield return e.Current;
			}
			
			if(SRO.IsFailed){
				
				LobbyMode.instance.MessageBox.Show("Error", "?", null);
				LobbyMode.instance.LoadingPanel.Close();
			}
			// The card is destroyed after the call whatever the result.
			UnityEngine.Object.Destroy(this.gameObject);
		}
	}

	public void DeleteFriend()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		// The confirmation text is the DelFriendship caption formatted with the name label's text,
		// and DoubleCheckToDeleteFriend runs as the box's callback.
		LobbyMode.instance.MessageBox.Show(LanguageLoader.GetInstance().GetCaption("DelFriendshipCaption"), string.Format(LanguageLoader.GetInstance().GetCaption("DelFriendship"), Name.text),DoubleCheckToDeleteFriend);
	}

	public void DoubleCheckToDeleteFriend(GameObject go)
	{
		parent.StartCoroutine(deleteFriend());
	}

	private IEnumerator deleteFriend()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		// The card is hidden before the request. Only on success is it removed from the panel; on
		// failure an error box is shown.
		parent.HideCard (this);
		LobbyMode.instance.LoadingPanel.Show ();
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("target", UID);
		
		ServerResponseObject SRO = new ServerResponseObject();
		
		//delete friend
		IEnumerator e = ServerUtil.RESTCall("DeleteFriend", param, SRO);
		
		while(e.MoveNext())
		{
			yield return e.Current;
		}
		
		if(SRO.IsFailed){
			
			LobbyMode.instance.MessageBox.Show("Error", "?", null);
			LobbyMode.instance.LoadingPanel.Close();
		}
		else{
			string returnObj = SRO.Result;
			
			Debug.Log (returnObj);
			
			LobbyMode.instance.LoadingPanel.Close ();
			
			parent.RemoveCard (this);
		}
	}
	
	#region AcceptChannelCode

	public void OpenChannel()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		parent.ChangeRoom(-1, AvatarName, UID);	
	}

	#endregion

}
