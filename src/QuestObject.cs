using System.Collections.Generic;
using LitJson;

// One stage of a quest area, read from StaticData/QuestData/Quest_<area>.txt (the area's stages in order).
public class QuestObject
{
	public class UnitSlot
	{
		public int id;
		public int x;
		public int y;
		public int dir;
		public int team;
		public int aiType;
	}

	public class PropSlot
	{
		public int id;
		public int x;
		public int y;
		public int block;
	}

	public class Event
	{
		public string eventID;
	}

	public int id { get; set; }
	public string name { get; set; }
	public int cost { get; set; }
	public int MaxTurn { get; set; }
	public int width { get; set; }
	public int height { get; set; }
	// cell heights and elements, index x*height+y; an element above 49 blocks the cell
	public List<int> map { get; set; }
	public List<int> map_element { get; set; }
	public List<PropSlot> map_decors { get; set; }
	public List<UnitSlot> enemys { get; set; }
	public List<UnitSlot> allies { get; set; }
	public List<Event> events { get; set; }
	public List<int> prevQuests { get; set; }
	// per difficulty
	public List<int> levels { get; set; }
	public List<int> exps { get; set; }
	public List<int> firstRewards { get; set; }
	public List<int> turnBonusThres { get; set; }
	public List<int> turnBonusRewardIDs { get; set; }
	public List<int> levelBonusThres { get; set; }
	public List<int> levelBonusRewardIDs { get; set; }
	// goals: QuestConditionType values and their contents; none means wiping the enemies within MaxTurn
	public List<int> conditionTypes { get; set; }
	public List<List<int>> conditions { get; set; }

	static Dictionary<int, QuestObject[]> areas = new Dictionary<int, QuestObject[]>();

	public float GetRawHeight(int x, int y)
	{
		return map[x * height + y];
	}

	public static void ForceLoadQuests(int area)
	{
		string text = AssetManager.GetInstance().LoadTXT("StaticData/QuestData/Quest_" + area + ".txt");
		areas[area] = string.IsNullOrEmpty(text) ? null : JsonMapper.ToObject<QuestObject[]>(text);
	}

	// null when the area has no quests
	public static QuestObject[] GetQuestObjects(int area)
	{
		if (!areas.ContainsKey(area))
			ForceLoadQuests(area);
		return areas[area];
	}

	public static QuestObject GetQuestObject(int stage, int area)
	{
		QuestObject[] quests = GetQuestObjects(area);
		if (quests == null)
			return null;
		foreach (QuestObject q in quests)
		{
			if (q.id == stage)
				return q;
		}
		return null;
	}
}
