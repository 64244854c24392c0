using UnityEngine;
using LitJson;

// A unit's lines by speak event. They come from the caption "CVDialog_<CV>" of the unit's voice
// (UnitDataObject.CV): a JSON object of event name to lines, e.g. {"buff":["..."],"CVAttack":["..."]}.
public class BattleSpeaker : MonoBehaviour {

	public class Dialog
	{
		public string[] stage, CVAttack, beforeAttack, afterAttack, beenAttacked, knockEnemy, allyKnockEnemy,
			defeat, retreat, mainCharacterRetreat, overLimitTurn, reachGoalPoint, buff, receiveBuff, receiveDebuff;
	}

	public int UnitID;
	public bool IsFailed;
	public Dialog DialogData;

	// Fails when the unit has no voice or its voice has no lines.
	public void Init()
	{
		DialogData = LoadDialog(UnitID);
		IsFailed = DialogData == null;
	}

	public static Dialog LoadDialog(int unitID)
	{
		UnitDataObject udo = ClientData.GetUnitData(unitID);
		if (udo == null || udo.CV < 0)
			return null;
		string json = Caption.Get("CVDialog_" + udo.CV);
		if (string.IsNullOrEmpty(json))
			return null;
		return JsonMapper.ToObject<Dialog>(json);
	}

	// One of the lines at random, or "" when there is none.
	public static string GetDialog(string[] lines)
	{
		if (lines == null || lines.Length == 0)
			return string.Empty;
		return lines[Random.Range(0, lines.Length)];
	}
}
