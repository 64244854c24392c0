/*
 * Pairs a UID string with a list of RaidBuff entries.
 */
using System.Collections.Generic;

public class RaidBuffCache
{
	public string UID;
	public List<RaidBuff> raidBuffs;
}
