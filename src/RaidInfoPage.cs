/*
 * Shows the raid buffs the player can buy and the player's raid score and rank. On open every buff
 * card is hidden, then OpeningList refreshes the buff list and the rank from the server side by
 * side, fills one card per active buff and writes the rank label.
 */
using LitJson;

using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using App=MiscUtilities;

public class RaidInfoPage : UIFramePage
{
	/// <summary>
	/// Card slots matched by position to the buffs returned by ClientData.GetRaidBuffObject.
	/// </summary>
	public List<RaidBuffCard> purchaseBuffList;
	
	//排名綫信息
	public UILabel RankScoreLabel; // 計分+排名
	public UILabel RankScoreInfoLabel; // 計分方式
	
	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	public override void OnOpen (string[] param)
	{
		foreach(RaidBuffCard raidBuffCard in purchaseBuffList)
		{
			raidBuffCard.gameObject.SetActive(false);
		}
		OpenList();
		base.OnOpen (param);
	}
	
	public override void OnClose ()
	{
		base.OnClose ();
	}
	
	public void ShowRewardTips()
	{
		ButtonSFX.ins.Click();
	}
	
	private void OpenList()
	{
		StopCoroutine("OpeningList");
		StartCoroutine(OpeningList());
	}
	
	private IEnumerator OpeningList()
	{
		BaseLobbyMode.instance.OpenConnectingPage();
		
		IEnumerator e = ClientData.UpdatingRaidBuffList();
		IEnumerator e2 = UpdatingRaidPoint();
		
		bool end1=false, end2=false ;
		int temp = 0;
		// Each pass advances both requests by one step so they proceed together; the loop ends
		// only when both enumerators report they are done.
		while(true)
		{
			if(!end1)
			{
				end1=!(e.MoveNext());
			}
			if(!end2)
			{
				end2=!(e2.MoveNext());
			}
			if(end1 && end2)
			{
				break;
			}
			
			if(end1)
			{
				yield return e2.Current;
			}
			yield return e.Current;
			
			Debug.LogWarning(temp++);
		}
		
		int buffCardIdx = 0;
		// An inactive buff hides its slot but still uses up an index, so slot n always belongs to
		// buff n.
		foreach(RaidBuffObject raidBuffData in ClientData.GetRaidBuffObject())
		{
			RaidBuffCard buffCard = purchaseBuffList[buffCardIdx];
			buffCardIdx ++ ;
			if(!(raidBuffData.Active))
			{
				buffCard.gameObject.SetActive(false);
				continue;
			}
			buffCard.gameObject.SetActive(true);
			buffCard.Setup(raidBuffData.id, true, true);
		}
		
		//積分榜單
		if(ClientData.instance.UserData.raidPoint != null)
		{
			// For example point 1200 and rank 5 show as "1200" above "#5".
			RankScoreLabel.text = ClientData.instance.UserData.raidPoint.point.ToString() +"\n#"+ ClientData.instance.UserData.raidPoint.rank;  
		}
		else
		{
			RankScoreLabel.text = "--\n#---";
		}
		BaseLobbyMode.instance.CloseConnectingPage();
	}
	
	private IEnumerator UpdatingRaidPoint()
	{
		var param = new Dictionary<string, System.Object>();
		ServerResponseObject sro = new ServerResponseObject();
		
		IEnumerator request = ServerUtil.RESTCall("GetRaidRank", param, sro);
		while(request.MoveNext())
		{
			yield return request.Current;
		}
		
		Debug.Log("GetRaidRank"+sro.Result);
		
		// On failure raidPoint keeps its earlier value, or stays null and the label shows dashes.
		if (sro.IsFailed)
		{
			yield break;
		}
		
		if (!string.IsNullOrEmpty(sro.Result))
		{
			ClientData.instance.UserData.raidPoint = JsonMapper.ToObject<RaidPoint>(sro.Result);
		}
		else
		{
			// An empty reply is shown as point 0 and rank 99999.
			ClientData.instance.UserData.raidPoint = new RaidPoint();
			ClientData.instance.UserData.raidPoint.point = 0;
			ClientData.instance.UserData.raidPoint.rank = 99999;
		}
	}
}
