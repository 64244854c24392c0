/*
 * Property bag for one spell entry: identity, active flag, a harvest ID with amount and period, a
 * paging list, lyric lists and a per-gem minimum.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpellObject
{
    public int id { get; set; }
    public string name { get; set; }
    public bool active { get; set; }
    public int harvestId { get; set; }
    public int amount { get; set; }
    public int period { get; set; }
    public List<int> pagingCollection { get; set; }
    public int minPerGem { get; set; }
    public List<string> lyrics { get; set; }
    public List<int> lostLyrics { get; set; }
}
