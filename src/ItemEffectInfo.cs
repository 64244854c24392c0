/*
 * Property bag pairing an item ID with a base value and effect-type codes.
 */
using UnityEngine;

public class ItemEffectInfo
{
	public int itemID { get; set; }
	public int basicValue { get; set; }
	public int[] effectType { get; set; }
}
