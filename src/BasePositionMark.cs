/*
 * Keeps two static registries of invisible scene markers, one for guild scenes and one for
 * everything else, and places unit objects onto free markers. Each marker registers itself in
 * Start, into the list chosen by IsGuildSceneMaker, after Awake has created the shared lists.
 * AddUnit picks a marker and calls Setup to bind the unit and start its Idle clip, then moves and
 * reparents the unit. RemoveUnit only frees the slot, while Clear also destroys the placed units.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BasePositionMark : MonoBehaviour
{
	/// <summary>
	/// Shared by every marker instance; a marker counts as free while its UnitObj is null.
	/// </summary>
	private static List<BasePositionMark> Markers = null;
	private static List<BasePositionMark> GuildMarkers = null;

	public GameObject UnitObj = null;
	public bool IsGuildSceneMaker = false; 

	public string animName = string.Empty;

	// for old method
	public AnimationClip IdleAnimation;
	/// <summary>
	/// Set by Setup and kept on the marker between calls; Setup falls back to IdleAnimation only
	/// while this is still null.
	/// </summary>
	private AnimationClip idleAnim;

	public static void Reset()
	{
		Markers.Clear();
		GuildMarkers.Clear();
	}

	void	Awake ()
	{
		if (Markers == null || GuildMarkers == null)
		{
			Markers = new List<BasePositionMark>();
			GuildMarkers = new List<BasePositionMark>();
		}

		// Hides the marker's own mesh so only the placed unit is seen.
		MeshRenderer m = GetComponent<MeshRenderer>();
		if (m != null)
		{
			m.enabled = false;
		}
	}

	public static bool AddUnit(GameObject unit, bool isGuildUnit = false)
	{
		BasePositionMark targetMarker = null;
		List<BasePositionMark> emptyMarkers = new List<BasePositionMark>();
		if (isGuildUnit)
		{
			foreach (BasePositionMark t in GuildMarkers)
			{
				if (t.UnitObj == null)
				{
					emptyMarkers.Add(t);
				}
			}
			if (emptyMarkers.Count == 0)
				return false;

			targetMarker = emptyMarkers[UnityEngine.Random.Range(0, emptyMarkers.Count)];
		}
		else
		{
			// Non-guild units first ask LobbyUnitPlacer for a spot; only when it returns null is a
			// random free entry of Markers chosen.
			targetMarker = LobbyUnitPlacer.GetNextSpot();
			if (targetMarker == null)
			{
				foreach (BasePositionMark t in Markers)
				{
					if (t.UnitObj == null)
					{
						emptyMarkers.Add(t);
					}
				}
				if (emptyMarkers.Count == 0)
					return false;

				targetMarker = emptyMarkers[UnityEngine.Random.Range(0, emptyMarkers.Count)];
			}
		}

		if (targetMarker == null)
			return false;

		targetMarker.Setup(unit);
		unit.transform.position = targetMarker.transform.position;
		unit.transform.rotation = targetMarker.transform.rotation;
		Vector3 scl = unit.transform.localScale;
		unit.transform.localScale = scl;
		// The unit becomes a sibling of the marker rather than its child.
		unit.transform.parent = targetMarker.gameObject.transform.parent;

		Animation anim = unit.animation;
		// After 0.05 seconds, jumps the Idle state to a random point between 0 and 0.8 of its
		// length so units do not animate in step; this relies on Setup having added a clip named
		// Idle.
		CoroutineHub.GetInstance().StartCoroutine(MiscUtilities.DelayedLambda0Arg(0.05f, delegate
			{
				// each units start from random pose
				float t = UnityEngine.Random.Range(0f, 0.8f);
				AnimationState st = anim["Idle"];
				st.normalizedTime = t;
			}));

		return true;
	}

	/// <summary>
	/// Frees at most one marker per list and leaves the unit object alive.
	/// </summary>
	public static void RemoveUnit(GameObject unit)
	{
		foreach(BasePositionMark t in Markers)
		{
			if (t.UnitObj == unit)
			{
				t.UnitObj = null;
				break;
			}
		}
		foreach (BasePositionMark t in GuildMarkers)
		{
			if (t.UnitObj == unit)
			{
				t.UnitObj = null;
				break;
			}
		}
	}

	public static void Clear(bool isGuild = false)
	{
		if (!isGuild)
		{
			foreach (BasePositionMark t in Markers)
			{
				if (t.UnitObj != null)
				{
					GameObject.Destroy(t.UnitObj);
					t.UnitObj = null;
				}
			}
		}
		else
		{
			foreach (BasePositionMark t in GuildMarkers)
			{
				if (t.UnitObj != null)
				{
					GameObject.Destroy(t.UnitObj);
					t.UnitObj = null;
				}
			}
		}
	}

    // Use this for initialization
    void Start ()
	{
		if (IsGuildSceneMaker)
		{
			GuildMarkers.Add(this);
		}
		else
		{
			Markers.Add(this);
		}
    }
    
    // Update is called once per frame
    void Update ()
	{
        if (UnitObj != null)
		{
		}
	}

	public void Setup(GameObject u)
	{
		UnitObj = u;

		FakeUnit fj = UnitObj.GetComponent<FakeUnit>();
		// When the unit has a FakeUnit and animName is set, animName is looked up in the unit
		// class's animation map to load the idle clip; an unknown unit ID or class returns early,
		// before any clip is added or played.
		if (fj != null && !string.IsNullOrEmpty(animName))
		{
			UnitDataObject tempData = ClientData.GetUnitData(fj.UnitID);
			if (tempData == null)
			{
				Debug.LogError("Invalid unit ID:" + fj.UnitID);
				return;
			}
			
			ClientData.ClassConfig classConfig = ClientData.instance.GetClassConfig(tempData._class);
			if (classConfig == null)
			{
				Debug.LogError("Invalid unit ID:" + fj.UnitID);
				return;
			}
			
			string animID = string.Empty;
			if (classConfig.animation != null)
			{
				if (classConfig.animation.TryGetValue(animName, out animID))
				{
					idleAnim = AssetManager.GetInstance().LoadAnimClip(animID);
				}
			}
		}

		if (idleAnim == null)
			idleAnim = IdleAnimation;

		Animation anim = u.GetComponent<Animation>();
		anim.AddClip(idleAnim, "Idle");
		anim.Play("Idle");
		
		// bug fix: FireMage has a weapon slot in child. deactivate weapons in child.
		WeaponSlot [] ws = u.GetComponentsInChildren<WeaponSlot>();
		foreach(WeaponSlot w in ws)
		{
			w.gameObject.SetActive(false);
		}
	}
}
