/*
 * Per-level skill row whose power and occurrence arrays hold values per rarity, stored in
 * thousandths.
 */
using UnityEngine;

public class SkillLevelInfoObj
{
	public int Level { get; set; }
	public int[] expType { get; set; }
	public int[] power  { get; set; }
	public int[] occurrence { get; set; }

	public float GetPower(int rare)
	{
		// Rarity 1 maps to index 0, and a rarity outside the array falls back to 1.0; power[1] =
		// 1500 gives 1.5 for rarity 2.
		int index = rare - 1;
		if (index < 0 || index >= power.Length)
			return 1f;
		return power[index] / 1000.0f;
	}
	
	public float GetOccurrence(int rare)
	{
		int index = rare - 1;
		if (index < 0 || index >= occurrence.Length)
			return 1f;
		return occurrence[index] / 1000.0f;
	}
}
