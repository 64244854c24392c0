/*
 * Drives one quest card in the lobby list. Start fills its labels and works out the AP cost.
 * GoStage sends a tap to the not-enough-AP handler, the difficulty panel, or a PvP confirmation
 * box. The goStage coroutine then asks the server to create the stage. On success it stores the
 * parsed stage cache and the static QuestPassData fields and loads the Stage scene; on failure it
 * returns to Base.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;


public class QuestInfo : MonoBehaviour
{

	public int StageID;
	public int AreaID;
	public string AreaName;
	
	public QuestPanel theParent;
	
	public UILabel				NumberLabel;
	public UILabel				NameLabel;
	public UILabel				LvLabel;
	public UILabel				CostLabel;
	public int Cost;
	
	public bool isPvP;

	public int difficulty;

	void yes(GameObject go)
	{
		StartCoroutine(goStage());
	}
	
	void no(GameObject go)
	{
		
	}

	public void GoStage()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		UnitObject mypet = ClientData.instance.UserData.units.Find(p => p.id == ClientData.instance.AvatarData.gender);
		
		
		// Cost here is whatever Start left, already scaled by any AP-multiplier activity, so Start
		// must have run before the card is tapped.
		if ( (ClientData.instance.UserData.GetAP() - Cost) < 0 )
		{
			LobbyMode.instance.handleNotEnoughAP(AreaID, StageID);
		}
		else if(isPvP ==false)
		{
			QuestDiffPanel.GetInstance().gameObject.SetActive(true); 
			QuestDiffPanel.GetInstance().Setup(AreaID, StageID, isPvP);
		}else
		{
			LobbyMode.instance.MessageBox.Show (Caption.Get ("StartQuest"), Caption.Get ("StartQuestYesOrNo"), yes, no);
		}
		
	}
	
	
	
	
	void Start ()
	{
		
	
		QuestObject stage = QuestObject.GetQuestObject(StageID, AreaID);
		
		if ( (stage != null) && (NumberLabel != null) )
		{
			NumberLabel.text	= string.Format("QUEST {0:000}", StageID);
			Cost = stage.cost;
			
			// The predicate matches only stageApMul activities. An empty stage list applies
			// everywhere. Otherwise only the first entry for this AreaID decides: it matches all
			// of that area's stages when its id list is empty, or only StageID when it is listed.
			var activityObj = ClientData.instance.GetActivityDataObject((data)=>{
				if(data.type != "stageApMul") return false;
				if(data.stage.Count == 0) return true;
				foreach(var stageObj in data.stage){
					if(stageObj.region != AreaID) continue;
					if(stageObj.ids.Count == 0) return true;
					foreach(var id in stageObj.ids){
						if(id == StageID) return true;
					}
					return false;
				}
				return false;
			});
			if(activityObj != null){
				// The activity value is in thousandths and integer division truncates: cost 15
				// with value 500 gives 7, and with value 1500 gives 22.
				Cost = Cost * activityObj.value / 1000;
			}
			
			CostLabel.text		= string.Format("{0} AP", Cost);
			NameLabel.text		= LanguageLoader.GetInstance().GetCaption(stage.name);
			LvLabel.text		= stage.levels[0].ToString();
		}
	}

	void Update ()
	{
		
		
				
	}
	
	
	private IEnumerator goStage()
	{
		LobbyMode.instance.Transition.FadeOut(false);

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("region", AreaID);
		param.Add("questID", StageID);
		param.Add("difficulty", difficulty);
		if(isPvP)
		{
			string enemyUID = ClientData.instance.PvPRankingDataList[ClientData.instance.PvPRankingObjIndex].UID;
			param.Add ("enemyUID", enemyUID);
		}
		Debug.Log("[GoStage]  area: " + AreaID + " stage: " + StageID.ToString() );

		
		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator enumerator = ServerUtil.RESTCall("CreateStage", param, SRO);
		
		// The one-second wait lets the fade-out play before the request. The REST enumerator is
		// then stepped by hand, yielding each of its values so its own waits still run inside this
		// coroutine.
		yield return new WaitForSeconds(1.0f);
		
		while (enumerator.MoveNext())
		{
			yield return enumerator.Current;
		}
		
		if (SRO.IsFailed)
		{
			Debug.Log("CreateStage Failed!");
			yield return new WaitForSeconds(2.0f);
			Application.LoadLevel("Base");
			yield break;
		}
		
		// These server answers mean no stage was created, so, like a failed call, they wait two
		// seconds and go back to Base without parsing a cache.
		if (SRO.Result == "not_enough_ap" || SRO.Result == "incorrect_time")
		{
			Debug.Log(SRO.Result);
			yield return new WaitForSeconds(2.0f);
			Application.LoadLevel("Base");
			yield break;
		}
		
		ClientData.instance.stageCache = JsonMapper.ToObject<StageCache>(SRO.Result);

		MusicManager.stop(0f);
		QuestPassData.IsCoOp	= false;
		QuestPassData.StageID	= StageID;
		QuestPassData.AreaName	= string.Empty;
		QuestPassData.AreaID	= AreaID;
		QuestPassData.OpenedChest = 0;
		QuestPassData.IsPvP		= isPvP;
		QuestPassData.difficulty	= difficulty;
		Application.LoadLevel("Stage");
	}
}
