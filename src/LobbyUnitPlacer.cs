/*
 * Gives lobby monsters positions in the scene. Each Vector4 pattern holds four indices into spots,
 * and GetNextSpot walks the components of the current pattern in order. The indices are static,
 * while the lists belong to the single instance that Awake registers. Enabling the component picks
 * a pattern.
 */
using UnityEngine;
using System.Collections.Generic;

public class LobbyUnitPlacer : MonoBehaviour 
{
	private static int patternIdx = 0;
	private static int spotIdx;
	[SerializeField]
	private List<BasePositionMark> spots;						//Position marks in the scene for monsters appear.

	[SerializeField]
	private List<Vector4> patterns;								//Pattern for monster shuffling.

	private static LobbyUnitPlacer instance;
	
	public static LobbyUnitPlacer GetInstance()
	{
		return instance;
	}
	
	private void Awake()
	{
		instance = this;
		
		if (spots == null || spots.Count <= 0 ||
			patterns == null || patterns.Count <= 0)
		{
			Debug.LogWarning(string.Empty);
			
			enabled = false;
		}
		
		MiscUtilities.RandomShuffle(patterns);
	}

	private void OnEnable()
	{
		PickPattern();
	}

	/// <summary>
	/// Advance the pattern index, reshuffling the patterns when it is reset.
	/// </summary>
	public void PickPattern()
	{
		patternIdx ++;
		if (patternIdx <= patterns.Count || patternIdx < 0)
		{
			patternIdx = 0;
			MiscUtilities.RandomShuffle(patterns);
		}
	}
	public static BasePositionMark GetNextSpot()
	{
		if (GetInstance() == null)
		{
			return null;
		}
		// A Vector4 has components 0 to 3, so the fifth call starts the pattern again.
		if (spotIdx >= 4 || spotIdx < 0)
		{
			spotIdx = 0;
		}
		// Example: pattern (2,0,3,1) gives spots 2, 0, 3, 1, then wraps.
		int idx = Mathf.RoundToInt( instance.patterns[patternIdx][spotIdx]);
		// An out-of-range index returns null without advancing spotIdx.
		if (idx < 0 || idx >= GetInstance().spots.Count)
		{
			
			return null;
		}
		spotIdx++;
		return GetInstance().spots[idx];
	}
	void Start () {
	
	}
	
	void Update () {
	
	}
}
