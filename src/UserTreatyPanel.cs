/*
 * Modal user-agreement dialog. Open stores the confirm and cancel callbacks and shows the panel;
 * each time it is enabled, it clears the checkbox and reloads the agreement text. OK fires confirm
 * and closes only when the box is ticked, while No always fires cancel and closes.
 */
using UnityEngine;
using Holoville.HOTween;

public class UserTreatyPanel : MonoBehaviour
{
	public delegate void Callback (GameObject go);

	public UILabel	UserTreatyContent;
	public UISprite Checked;

	Callback Confirm;
	Callback Cancel;

	Vector3	localScale = Vector3.one;

	static string treaty = string.Empty;

	/// <summary>
	/// Agreement is read from whether the checkmark sprite is active, so SetCheckBox's toggle is
	/// the only state.
	/// </summary>
	public bool AgreeTreaty { get { return Checked.gameObject.activeInHierarchy; } }

	public void SetCheckBox ()
	{
		if (Checked.gameObject.activeInHierarchy)
			Checked.gameObject.SetActive (false);
		else
			Checked.gameObject.SetActive (true);
	}

	public void OnOkCallback ()
	{
		SystemSFX.GetInstance ().Play ("SFX/System/add");

		// Without the tick, OK plays its sound and does nothing else.
		if (AgreeTreaty)
		{
			if (Confirm != null) Confirm (gameObject);
			Close ();
		}
	}

	public void OnWebLink ()
	{
		Application.OpenURL (Caption.Get ("Agreement_URL"));
	}

	public void OnNoCallback ()
	{
		SystemSFX.GetInstance ().Play ("SFX/System/cancel");
		if (Cancel != null) Cancel (gameObject);
		Close ();
	}

	public void Open (Callback confirm, Callback cancel)
	{
		Confirm = confirm;
		Cancel = cancel;
		
		StopCoroutine("Closing");
		SystemSFX.GetInstance().Play("SFX/System/tip");
		gameObject.SetActive(true);
	}
	
	void Close ()
	{
		gameObject.SetActive (false);
	}

	void OnEnable ()
	{
		gameObject.transform.localScale = localScale;
		Checked.gameObject.SetActive (false);

		treaty = AssetManager.GetInstance ().LoadTXT ("StaticData/UserTreaty.txt");
		// Shows at most the first 1000 characters of the loaded text.
		UserTreatyContent.text = treaty.Length > 1000 ? treaty.Substring (0, 1000) : treaty;
	}
}
