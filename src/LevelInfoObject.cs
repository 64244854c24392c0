/*
 * Per-level data row; GetKP in UnitDataObject indexes its rare array by rarity minus one.
 */
using UnityEngine;

public class LevelInfoObject
{
	public int Level { get; set; }
	public int apLimit { get; set; }
	public int[] expType { get; set; }
	public int[] rare { get; set; }
}
