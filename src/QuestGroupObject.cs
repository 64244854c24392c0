using System.Collections.Generic;
using LitJson;

// A quest area (section), read from StaticData/QuestData/QuestGroup.txt.
public class QuestGroupObject
{
	public int groupId { get; set; }
	public string name { get; set; }
	public string imgUrl { get; set; }
	public List<int> prevQuests { get; set; }
	// 0 = not a single player area (e.g. raid)
	public int groupCondition { get; set; }
	public bool BossTag { get; set; }
	public TimePeriod time { get; set; }
	// keys "33%", "66%", "100%"
	public Dictionary<string, List<CompletionReward>> completionRewards { get; set; }

	static QuestGroupObject[] groups;

	public static QuestGroupObject[] GetQuestGroups()
	{
		if (groups == null)
			groups = JsonMapper.ToObject<QuestGroupObject[]>(AssetManager.GetInstance().LoadTXT("StaticData/QuestData/QuestGroup.txt"));
		return groups;
	}

	public static QuestGroupObject GetQuestArea(int id)
	{
		foreach (QuestGroupObject g in GetQuestGroups())
		{
			if (g.groupId == id)
				return g;
		}
		return null;
	}

	public bool IsQuestTimeOK()
	{
		return time == null || time.IsInTime(ClientData.GetApproxServerTime(false));
	}

	// (area, stage) -> quest of every raid boss area open now
	public static Dictionary<KeyValuePair<int, int>, QuestObject> GetCurrentRaidQuest()
	{
		Dictionary<KeyValuePair<int, int>, QuestObject> ret = new Dictionary<KeyValuePair<int, int>, QuestObject>();
		foreach (QuestGroupObject g in GetQuestGroups())
		{
			if (!g.BossTag || !g.IsQuestTimeOK())
				continue;
			QuestObject[] quests = QuestObject.GetQuestObjects(g.groupId);
			if (quests == null)
				continue;
			foreach (QuestObject q in quests)
				ret[new KeyValuePair<int, int>(g.groupId, q.id)] = q;
		}
		return ret;
	}

	// The open raid quest that suits the player best: the highest recommended level not above the
	// player's main unit level, else the lowest one.
	public static KeyValuePair<KeyValuePair<int, int>, QuestObject> GetMostOKRaidQuest()
	{
		int lv = 1;
		foreach (UnitObject u in ClientData.instance.UserData.units)
		{
			if (UnitDataObject.IsMyMainUnit(u.id))
				lv = u.GetLv();
		}
		KeyValuePair<KeyValuePair<int, int>, QuestObject> best = new KeyValuePair<KeyValuePair<int, int>, QuestObject>();
		foreach (KeyValuePair<KeyValuePair<int, int>, QuestObject> kv in GetCurrentRaidQuest())
		{
			int qlv = kv.Value.levels[0];
			int blv = best.Value == null ? 0 : best.Value.levels[0];
			if (best.Value == null || (qlv <= lv && (blv > lv || qlv > blv)) || (qlv > lv && blv > lv && qlv < blv))
				best = kv;
		}
		return best;
	}
}
