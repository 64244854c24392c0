/*
 * Builds a row of co-op message buttons under one shared static parent, one per caption key
 * "TComm_0", "TComm_1", and so on. Create stops at the first key whose caption is empty. Each
 * button remembers its index and passes it to SceneController.SendCoOpComm when pressed. Show and
 * Hide slide the parent and fade its panel over 0.3 seconds. parent must be set before Create or
 * Add is called.
 */
using UnityEngine;
using System.Collections.Generic;

using Holoville.HOTween;

public class RaidCommButton : MonoBehaviour {

	private static SceneController sc;
	private static StageInputHandler sih;

	private static List<RaidCommButton> instances;
	private static GameObject prefab;

	public UILabel commLabel;

	public static Transform parent;

	public static UIPanel parentPanel;
	public static Vector3 originalPos;

	/// <summary>
	/// Hide moves the parent this far up from originalPos.
	/// </summary>
	private static float hidePosY = 500f;

	/// <summary>
	/// Stays -1 until Setup assigns the button's index.
	/// </summary>
	private int id = -1;

	public static GameObject GetPrefab()
	{
		if(prefab == null)
		{
			prefab = Resources.Load("UI/Prefab/NewUI/RaidCommBtn") as GameObject;
		}
		return prefab;
	}

	/// <summary>
	/// Only empties the list. The button objects remain, and the next Create starts again at index
	/// 0.
	/// </summary>
	public static void Clear()
	{
		if(instances != null)
		{
			instances.Clear();
		}
	}

	
	public static bool Create()
	{
		if(parent == null)
		{
			Debug.LogError("Setup parent for RaidCommButton");
			return false;
		}

		if(sih == null)
		{
			sih = StageInputHandler.GetInstance();
		}

		if(instances == null)
		{
			instances = new List<RaidCommButton>();
		}

		//Check next comm exists
		if(string.IsNullOrEmpty(Caption.Get("TComm_" + instances.Count.ToString()))) return false;


		GameObject g = NGUITools.AddChild(parent.gameObject, GetPrefab());
		RaidCommButton b = g.GetComponent<RaidCommButton>();
		// The index equals the number of buttons made so far: with two buttons, the third gets id
		// 2 and caption "TComm_2".
		b.Setup(instances.Count);

		
		Add(b);

		return true;

	}

	/// <summary>
	/// Uses parent's UIGrid without a null check, so parent must already be assigned.
	/// </summary>
	public static void Add(RaidCommButton rcb)
	{
		if(instances == null)
		{
			instances = new List<RaidCommButton>();
		}

		if(rcb == null) return;

		MiscUtilities.ResetLocalTransformation(rcb.transform);

		instances.Add(rcb);

		UIGrid grid = parent.GetComponent<UIGrid>();
		grid.Reposition();

	}

	/// <summary>
	/// Slides the parent back to originalPos while raising the panel alpha to 1.
	/// </summary>
	public static void Show()
	{
		TweenParms parms;
		
		parms = new TweenParms();
		parms = new TweenParms();
		parms.Prop("localPosition", originalPos);
		parms.Ease(EaseType.EaseInExpo);
		HOTween.To(parent.transform, 0.3f, parms);

		parms = new TweenParms();
		parms.Ease(EaseType.EaseOutCubic);
		parms.Prop("alpha", 1);
		HOTween.To(parentPanel, 0.3f, parms);
	}

	public static void Hide()
	{
		TweenParms parms;

		parms = new TweenParms();
		parms = new TweenParms();
		parms.Prop("localPosition", originalPos + Vector3.up * hidePosY);
		parms.Ease(EaseType.EaseInExpo);
		HOTween.To(parent.transform, 0.3f, parms);

		parms = new TweenParms();
		parms.Ease(EaseType.EaseOutCubic);
		parms.Prop("alpha", 0);
		HOTween.To(parentPanel, 0.3f, parms);
	}


	private void Setup(int idx)
	{
		id = idx;

		if(commLabel == null) return;
		commLabel.text = Caption.Get("TComm_" + idx.ToString());
	}

	/// <summary>
	/// The SceneController instance is looked up on first use and cached statically for all
	/// buttons.
	/// </summary>
	public void SendComm()
	{
		if(sc == null)
		{
			sc = SceneController.GetInstance();
		}

		sc.SendCoOpComm(id);
	}



	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
