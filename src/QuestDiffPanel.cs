using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;

// Panel of the "Base" lobby between a quest card and the stage: picks the difficulty and a
// friend ally, then creates the stage.
public class QuestDiffPanel : MonoBehaviour
{
	private static QuestDiffPanel instance;

	public UILabel NameLabel;
	public UILabel DiffLabel;
	public UILabel LvLabel;
	public UILabel AllyLabel;
	public AllySelectPanel allyPanel;

	private int AreaID;
	private int StageID;
	private bool isPvP;
	private int difficulty;

	// Set on the first activation, which QuestPanel and the others force while the panel is hidden.
	void Awake()
	{
		instance = this;
	}

	public static QuestDiffPanel GetInstance()
	{
		return instance;
	}

	// Starts on the easiest difficulty with no ally chosen.
	public void Setup(int area, int stage, bool pvp)
	{
		AreaID = area;
		StageID = stage;
		isPvP = pvp;
		NameLabel.text = LanguageLoader.GetInstance().GetCaption(QuestObject.GetQuestObject(StageID, AreaID).name);
		ClientData.instance.allyUserCache = null;
		QuestPassData.allyIsFriend = false;
		QuestPassData.allyUID = string.Empty;
		AllyLabel.text = string.Empty;
		SelectDifficulty(0);
	}

	public void SelectEasy()
	{
		SelectDifficulty(0);
	}

	public void SelectNormal()
	{
		SelectDifficulty(1);
	}

	public void SelectHard()
	{
		SelectDifficulty(2);
	}

	private void SelectDifficulty(int diff)
	{
		difficulty = diff;
		DiffLabel.text = Caption.Get("QuestDiff_" + difficulty);
		List<int> levels = QuestObject.GetQuestObject(StageID, AreaID).levels;
		LvLabel.text = (difficulty < levels.Count) ? levels[difficulty].ToString() : string.Empty;
	}

	// The ally list hides this panel and shows it again when it closes.
	public void OpenAllyList()
	{
		allyPanel.parent = this;
		allyPanel.OpenAllyList();
		gameObject.SetActive(false);
	}

	// index points into the friend cache that AllySelectPanel built its cards from.
	public void SetAllyWithIndex(int index)
	{
		UserDataObject ally = ClientData.instance.friendUserDataCache[index];
		ClientData.instance.allyUserCache = ally;
		ClientData.instance.allyAvatarCache = ClientData.GetAvatarFromListWithUID(ClientData.instance.friendAvatarCache, ally.UID);
		QuestPassData.allyIsFriend = true;
		QuestPassData.allyUID = ally.UID;
		if (ClientData.instance.allyAvatarCache != null)
			AllyLabel.text = ClientData.instance.allyAvatarCache.name;
	}

	public void GoStage()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		StartCoroutine(goStage());
	}

	public void Close()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		gameObject.SetActive(false);
	}

	private IEnumerator goStage()
	{
		LobbyMode.instance.Transition.FadeOut(false);

		Dictionary<string, int[]> userUnits = new Dictionary<string, int[]>();
		userUnits[ClientData.instance.UserData.UID] = ClientData.instance.UserData.GetTeamList(-1).ToArray();
		// A friend ally brings the first unit of its team.
		if (QuestPassData.allyIsFriend)
			userUnits[QuestPassData.allyUID] = new int[] { ClientData.instance.allyUserCache.GetTeamList(-1)[0] };

		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("UID", ClientData.instance.UserData.UID);
		param.Add("region", AreaID);
		param.Add("questID", StageID);
		param.Add("difficulty", difficulty);
		param.Add("userUnits", userUnits);
		if (isPvP)
			param.Add("enemyUID", ClientData.instance.PvPRankingDataList[ClientData.instance.PvPRankingObjIndex].UID);
		Debug.Log("[GoStage]  area: " + AreaID + " stage: " + StageID + " difficulty: " + difficulty);

		ServerResponseObject SRO = new ServerResponseObject();
		IEnumerator enumerator = ServerUtil.RESTCall("CreateStage", param, SRO);
		// Lets the fade-out play first.
		yield return new WaitForSeconds(1.0f);
		while (enumerator.MoveNext())
			yield return enumerator.Current;

		// Anything but stage JSON ("not_enough_ap", "incorrect_time", an error key) goes back to the lobby.
		if (SRO.IsFailed || !SRO.Result.StartsWith("{"))
		{
			Debug.Log("CreateStage Failed! " + SRO.Result);
			yield return new WaitForSeconds(2.0f);
			Application.LoadLevel("Base");
			yield break;
		}

		ClientData.instance.stageCache = JsonMapper.ToObject<StageCache>(SRO.Result);
		MusicManager.stop(0f);
		QuestPassData.IsCoOp		= false;
		QuestPassData.StageID		= StageID;
		QuestPassData.AreaName		= string.Empty;
		QuestPassData.AreaID		= AreaID;
		QuestPassData.OpenedChest	= 0;
		QuestPassData.IsPvP			= isPvP;
		QuestPassData.difficulty	= difficulty;
		Application.LoadLevel("Stage");
	}
}
