using UnityEngine;
using System.Collections;

// A teammate in the lobby base: says one of its lines in a bubble, then after a pause lets the
// lobby pick the next speaker.
public class PopupSpeaker : MonoBehaviour {

	public int UnitID;
	public int ShowTime = 4;

	public IEnumerator Speak()
	{
		BattleSpeaker.Dialog dialog = BattleSpeaker.LoadDialog(UnitID);
		string line = dialog == null ? string.Empty : BattleSpeaker.GetDialog(dialog.stage);
		if (!string.IsNullOrEmpty(line))
		{
			Popup.Show(Caption.GetUnitName(UnitID), line, transform, BaseLobbyMode.instance.PopupLayer.transform, ShowTime);
		}
		yield return new WaitForSeconds(ShowTime + Random.Range(3f, 8f));
		BaseLobbyMode.instance.isSpeaking = false;
	}
}
