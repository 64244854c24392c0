/*
 * Plain data holder for one skill's settings. Each of the two reduce flags pairs a backing value
 * with a dirty bit that its setter raises.
 */
using System.Collections.Generic;

public class SkillDataObject{
	public int id{ get; set; }
	public string name{ get; set; }
	public int rare{ get; set; }
	public int maxLevel{ get; set; }
	public int type{ get; set; }
	public int pattern{ get; set; }
	public int power{ get; set; }
	public int range{ get; set; }	
	public int effectedRange{ get; set; }
	public int element{ get; set; }
	public int usage{ get; set; }
	public int delay{ get; set; }
	public int occurrence{ get; set; }
	public int selfMove{ get; set; }
	public int targetMove{ get; set; }
	
	public string animName;
	public string hitFX{ get; set; }
	public string targetFX{ get; set; }
	public string songFX{ get; set; }
	public string songBGM{ get; set; }
	public List<int> buffIDs{ get; set; }
	public List<int> buffProb{ get; set; }
	public List<int> equipedUnits{ get; set; }
	public int multiHit{ get; set; }
	public string cutscene;
	
	public bool ReduceMeleeDirtBit = false;
	bool _isReduceMelee = false;
	public bool isReduceMelee
	{
		get{ return _isReduceMelee; }
		set
		{
			// The dirty bit is set on every assignment, even of false, so a caller can tell an
			// explicit value from the default.
			ReduceMeleeDirtBit = true;
			_isReduceMelee = value;
		}
	}

	public int uniqueFXAnimationTime;
	
	public bool ReduceSelfDirtBit = false;
	bool _isReduceSelf = false;
	public bool isReduceSelf
	{
		get{ return _isReduceSelf; }
		set
		{
			ReduceSelfDirtBit = true;
			_isReduceSelf = value;
		}
	}
}
