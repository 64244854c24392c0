using System.Collections;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

/// <summary>
/// Popup that grows open and collapses shut on its Y scale while fading BG.
/// </summary>
public class Window : MonoBehaviour
{
	public UILabel	TitleLabel;
	public UILabel	Label;
	public GameObject	window;

	public UISprite	BG;

	public UIProgressBar	progressBar;

	bool closing = false;

	Vector3	localScale = Vector3.one;

	/// <summary>
	/// Any progress outside 0..1, including the default -1, hides the bar.
	/// </summary>
	public void Message (string msg, float progress = -1)
	{
		Label.text = msg;

		if (progressBar != null)
		{
			if (progress >= 0f && progress <= 1f)
				progressBar.value = progress;

			progressBar.gameObject.SetActive(progress >= 0f && progress <= 1f);
		}
	}
	
	public void Title (string title)
	{
		if (TitleLabel != null)
			TitleLabel.text = title;

		if (progressBar != null)
		{
			progressBar.value = 0f;
		}
	}

	public void Open ()
	{
		// Cancels a running close so a reopened window is not deactivated by it, and can close again;
		// a window still shrinking is grown open again.
		StopCoroutine("Closing");
		bool shrinking = closing && gameObject.activeSelf;
		closing = false;
		SystemSFX.GetInstance().Play("SFX/System/tip");
		gameObject.SetActive(true);
		if (shrinking)
		{
			HOTween.Kill(window.transform);
			if (BG != null)
				HOTween.Kill(BG);
			OnEnable();
		}
	}

	public void Close ()
	{
		// Repeated calls during a close are ignored. OnEnable clears the flag so a reopened window
		// can close again.
		if (closing) return;

		closing = true;
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		if (!gameObject.activeSelf) return;
		enabled = true;
		StopCoroutine("Closing");
		StartCoroutine("Closing");
	}

	IEnumerator Closing ()
	{
		Transform t = window.transform;
		// Both tweens take 0.21s. The 0.4s wait lets them finish before the object is deactivated.
		Vector3 s = new Vector3(localScale.x, 0f, localScale.z);

		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseOutCubic);
		parms.Prop("localScale", s);
		HOTween.To(t, 0.21f, parms);

		if (BG != null)
		{
			parms = new TweenParms();
			parms.Prop("alpha", 0f);
			parms.Ease(EaseType.EaseOutExpo);
			HOTween.To(BG, 0.21f, parms);
		}
		yield return new WaitForSeconds(0.4f);
		closing = false;
		gameObject.SetActive(false);
	}
	
	void Awake()
	{
		if (window == null) window = gameObject;
	}
	
	public void OnEnable()
	{
		Transform t = window.transform;
		Vector3 s0 = new Vector3(localScale.x, 0f, localScale.z);
		Vector3 s1 = new Vector3(localScale.x, localScale.y, localScale.z);
		// Starts flattened to Y = 0 and grows to full scale. BG goes to 0.445 alpha here and to 0
		// on close.
		t.localScale = s0;

		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseOutCubic);
		parms.Prop("localScale", s1);
		HOTween.To(t, 0.21f, parms);
		
		if (BG != null)
		{
			parms = new TweenParms();
			parms.Prop("alpha", 0.445f);
			parms.Ease(EaseType.EaseOutExpo);
			HOTween.To(BG, 0.21f, parms);
		}

		closing = false;
	}
	
	void Update ()
	{
	}
}
