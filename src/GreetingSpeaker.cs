using UnityEngine;

// A unit's greeting: one of its lines for the stage event (see BattleSpeaker).
public class GreetingSpeaker : MonoBehaviour {

	public int UnitID;

	BattleSpeaker.Dialog dialog;

	public void Init()
	{
		dialog = BattleSpeaker.LoadDialog(UnitID);
	}

	public string GetGreetingMsg()
	{
		return dialog == null ? string.Empty : BattleSpeaker.GetDialog(dialog.stage);
	}
}
