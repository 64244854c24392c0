using UnityEngine;

// Detail of one spell book: name, harvested skill, time left and its lyric lines.
public class UISpellInfo : MonoBehaviour {

	public UILabel nameLabel;
	public UILabel rewardLabel;
	public UILabel timeLabel;
	public UILyricSlot[] lyricSlots;

	private SpellObject spell;

	public void Setup(UISpellSlot slot)
	{
		Show(ClientData.instance.GetSpellDataWithID(slot.spellID));
	}

	// idx is an index into the static spell list.
	public void RefreshByIdx(int idx)
	{
		Show(ClientData.instance.GetSpellDataWithIdx(idx));
	}

	private void Show(SpellObject so)
	{
		spell = so;
		nameLabel.text = Caption.Get(so.name);
		rewardLabel.text = Caption.Get("Skill_" + so.harvestId) + "x" + so.amount;
		for (int i = 0; i < lyricSlots.Length; i++)
		{
			if (i < so.lyrics.Count)
				lyricSlots[i].Setup(so.id, i, so);
			else
				lyricSlots[i].gameObject.SetActive(false);
		}
		UpdateTime();
	}

	void Update () {
		if (spell != null)
			UpdateTime();
	}

	// Minutes left as hh:mm; a book not yet complete says so instead.
	private void UpdateTime()
	{
		float min = SpellPage.SpellMinNeeded(spell.id, null, spell);
		if (min == float.MaxValue)
			timeLabel.text = Caption.Get("SpellBookNotComplete");
		else
		{
			int total = Mathf.CeilToInt(min);
			timeLabel.text = string.Format("{0:00}:{1:00}", total / 60, total % 60);
		}
	}
}
