/*
 * Lists the currently open raid quests as selectable boss cards and creates a raid room for the
 * chosen one. Opening the page runs OpeningBossList. It clears old cards, makes sure each region's
 * raid data is cached in ClientData, downloads each group image into the images dictionary and
 * builds one card per quest. ChooseBoss records the selection in choosedBoss, and ReceiveInfoData
 * keeps the typed description in roomInfo. CreateRoom reads both and starts CreatingNewRaid, which
 * asks the server to create the room, connects the raid socket, loads the full room into
 * ClientData.instance.raidCache and then moves to the raid waiting page.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using LitJson;

using App = MiscUtilities;

public class RaidCreatePage : UIFramePage
{
	public TabPage RootTabPage;
	public UIScrollView TheScroll;
	public UIGrid TheGrid;
	public GameObject RaidBossCardPrefab;
	public UILabel RoomIDLabel;
	public UILabel APCostLabel;
	
	/// <summary>
	/// Cards built by OpeningBossList; the list is created by the first clearList and emptied by
	/// each later one.
	/// </summary>
	private List<RaidBossCard> bossList;
	
	public RaidBossCard choosedBoss;
	/// <summary>
	/// Downloaded group images keyed by URL; clearList does not empty it, so an image fetched once
	/// is reused when the page opens again.
	/// </summary>
	public Dictionary<string, Texture2D> images = new Dictionary<string, Texture2D>();
	
	public UILabel Description;
	private string roomInfo=string.Empty;

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public override void OnOpen (string[] param)
	{
		openBossList();
		base.OnOpen (param);
	}
	
	public override void OnClose ()
	{
		clearList();
		base.OnClose ();
	}
	
	/// <summary>
	/// Called with the card the player picked; every other card is unhighlighted so only one stays
	/// chosen, and the labels show that boss's AP cost and quest name.
	/// </summary>
	public void ChooseBoss(RaidBossCard boss)
	{
		ButtonSFX.ins.Ok();
		foreach(RaidBossCard card in bossList)
		{
			if(card != boss)
			{
				card.SetChoose(false, true);
			}
		}
		choosedBoss = boss;
		choosedBoss.SetChoose(true, false);
		APCostLabel.text = string.Format(Caption.Get("APCost"), boss.APCost);
		RoomIDLabel.text = boss.QuestNameLabel.text;
		
	}
	
	public void ReceiveInfoData()
	{
		// Keeps the text of the input that raised the current event; CreatingNewRaid sends it as
		// the room description.
		roomInfo = UIInput.current.value;;

		Debug.Log(" room info : " + roomInfo);
	}
	
	public void CreateRoom()
	{
		Debug.Log(" create room!");
		ButtonSFX.ins.Open();
		// Without a chosen boss the button only plays its sound.
		if(choosedBoss == null)
		{
			return;
		}
		
		QuestObject quest = QuestObject.GetQuestObject(choosedBoss.bossID, choosedBoss.groupID);
		if(quest == null)
		{
			return;
		}
		
		// AP is held as a string and parsed here; for example a quest cost of 10 against AP "8"
		// shows the not-enough-AP message and creates nothing.
		if(quest.cost > float.Parse(ClientData.instance.UserData.AP))
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
				Caption.Get("error_APNotEnough"),
				(go)=>{}//失敗
			);
			return;
		}
		
		BaseLobbyMode.instance.StopCoroutine("CreatingNewRaid");
		// The coroutine is started on the lobby mode object rather than on this page, so it keeps
		// running after CreatingNewRaid closes this page.
		BaseLobbyMode.instance.StartCoroutine(CreatingNewRaid());
	
	}
	
	public void openBossList()
	{
		StopCoroutine("OpeningBossList");
		StartCoroutine(OpeningBossList());
	}
	
	public void clearList()
	{
		// Resetting the selection here means CreateRoom does nothing until a boss is chosen again.
		choosedBoss = null;
		RoomIDLabel.text = string.Empty;
		APCostLabel.text = "0";
		Description.text = Caption.Get("EnterDescript");
		if(bossList == null)
		{
			bossList = new List<RaidBossCard>();
		}
		foreach(RaidBossCard Card in bossList)
		{
			Destroy(Card.gameObject);
		}
		bossList.Clear();
	}
	
	private IEnumerator OpeningBossList()
	{
		
		BaseLobbyMode.instance.OpenConnectingPage();
		
		clearList();
		ResetScroll();
		
		// Each entry is keyed by area ID then quest ID; quest.Key.Key is the area ID used both for
		// the group lookup and as the region ID.
		var raidRaidQuests = QuestGroupObject.GetCurrentRaidQuest(); // with group id
		foreach(var quest in raidRaidQuests)
		{
			QuestGroupObject group = QuestGroupObject.GetQuestArea(quest.Key.Key);
			if(group == null) continue;
			
			int regionId = quest.Key.Key ;
			if(!ClientData.instance.raidDataList.ContainsKey(regionId))
			{
				// Driving the inner enumerator by hand and yielding each step keeps the fetch
				// inside this coroutine, so the card below is built only after the region's data
				// is cached.
				IEnumerator acquiring = AcquireRaidData(regionId);
				while(acquiring.MoveNext())
				{
					yield return acquiring.Current;
				}
			}
			
			RaidDataObject[] raidData = ClientData.instance.raidDataList[regionId];
			
			
			GameObject gameObj = Instantiate(RaidBossCardPrefab) as GameObject;
			TheGrid.AddChild(gameObj.transform);
			App.ResetLocalTransformation(gameObj.transform);
			gameObj.SetActive(true);
			
			RaidBossCard bossCard = gameObj.GetComponent<RaidBossCard>();
			
			IEnumerator downloading = DownloadingTex(group.imgUrl);
			while(downloading.MoveNext())
			{
				yield return downloading.Current;
			}
			
			// If the download failed or there were no activity infos, DownloadingTex adds nothing
			// for this URL and the card is set up without a texture.
			Texture2D bossTex;
			images.TryGetValue(group.imgUrl, out bossTex);
			bossCard.Setup(quest.Value.id, regionId, quest.Value, bossTex);
			bossCard.SetChoose(false, false);
			
			bossList.Add(bossCard);
		}
		
		ResetScroll();
		// Asks the grid to lay out the newly added cards on its next update.
		TheGrid.repositionNow = true;
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	public void ResetScroll()
	{
		if(TheScroll != null)
		{
			TheScroll.ResetPosition();
		}
	}
	
	private IEnumerator AcquireRaidData(int regionID)
	{
		return ClientData.AcquireRaidData(regionID);
	}
	
	private IEnumerator CreatingNewRaid()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		ServerResponseObject sro2 = new ServerResponseObject();
		
		// Difficulty is always sent as 0 from this page.
		var createParam = new Dictionary<string, System.Object>
		{
			{ "questID" , choosedBoss.bossID },
			{ "areaID" , choosedBoss.groupID } ,
			{ "difficulty" , 0 },
			{ "description" , roomInfo },
		};
		
		IEnumerator creating = ServerUtil.RESTCall("CreateRoom", createParam, sro2);
		while(creating.MoveNext())
		{
			yield return creating.Current;
		}

		if(sro2.IsFailed)
		{
			
			Debug.Log ("connect fail "+sro2.Result);
			LobbyMode.instance.MessageBox.Show ("connect fail ", sro2.Result, null, false);
			LobbyMode.instance.LoadingPanel.Close ();
			yield break;
			
		}
		
		Debug.Log("roomRes" + sro2.Result);
		// The create reply is parsed into the room the socket connects to; its roomUID is used by
		// the GetRoom call below.
		ClientData.instance.raidCache = JsonMapper.ToObject<SocketUtil.RoomObject>(sro2.Result);

		SocketUtil.SocketResponse res = new SocketUtil.SocketResponse();
		IEnumerator connecting = SocketUtil.Connecting (ClientData.instance.raidCache, res);
		while(connecting.MoveNext())
		{
			yield return connecting.Current;
		}
		
		Debug.Log("SocketUtil.Connecting:" + res.error + ":" + res.result);
		// A non-zero socket error ends the flow after the error message, without calling GetRoom.
		if(res.error != 0)
		{ 
			bool waiting = true;
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
				Caption.Get ("ConnectRaidFail", res.error.ToString()+""),
				(go)=>{ waiting=false;}//失敗
			);
			BaseLobbyMode.instance.CloseConnectingPage();
			yield break;
		}
		
		var param = new Dictionary<string, System.Object>()
		{
			{ "roomUID", ClientData.instance.raidCache.roomUID },
			{ "UID", ClientData.instance.UserData.UID }
		};
		
		ServerResponseObject sro = new ServerResponseObject();
		IEnumerator gettingRoom = ServerUtil.RESTCall("GetRoom", param, sro);
		while(gettingRoom.MoveNext())
		{
			yield return gettingRoom.Current;
		}
		
		Debug.Log("GetRoom:" + sro.Result);
		
		if(!sro.IsFailed && !string.IsNullOrEmpty(sro.Result))
		{
			// GetRoom's reply replaces raidCache before this page closes and the waiting page
			// opens.
			ClientData.instance.raidCache = JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
			
			UIFrameManager.CloseURL(URL);
		    UIFrameManager.GoURL("/raidwaitingpage/");
			
			
		}
		else
		{
			BaseLobbyMode.instance.OpenMsg(Caption.Get("Error"),
			Caption.Get ("ConnectRaidFail", sro.Result),
			(go)=>{ }//失敗
		);
		}
		
		Debug.Log("Create new raid");
		
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	IEnumerator DownloadingTex( string url)
	{
		
		// The first pass that downloads successfully adds the URL, so later passes skip it; a
		// failed download adds nothing and the next pass tries again. With no activity infos the
		// body never runs.
		for( int i = 0 ; i < ClientData.instance.activityInfos.Length; i++)
		{
			ActivityInfo info = ClientData.instance.activityInfos[i];
			if(!images.ContainsKey(url))
			{
				WWW downloader = new WWW(url);
				yield return downloader;
				
				if(!string.IsNullOrEmpty(downloader.error))
				{
					Debug.LogError("Download \""+info.bannerURL+"\" failed!!" + downloader.error);
					continue;
				}
				
				Texture2D tex = downloader.texture;
				images.Add(url, tex);
			}
		}
	}
}
