using UnityEngine;

// One spell book on the spell page: its name and how far its harvest has come. Clicking it opens
// the book's details.
public class UISpellSlot : MonoBehaviour {

	public int spellID = -1;
	public UILabel nameLabel;
	public UISlider progress;
	public GameObject completeMark;

	// A null spell is looked up again by spellID; a slot left at -1 stays hidden.
	public void Refresh(SpellObject so)
	{
		if (so == null)
			so = ClientData.instance.GetSpellDataWithID(spellID);
		if (so == null)
			return;

		gameObject.SetActive(true);
		nameLabel.text = Caption.Get(so.name);
		// -1 (not collected) shows an empty bar.
		float ratio = SpellPage.SpellProgressInRatio(so.id, null, so);
		progress.value = Mathf.Max(ratio, 0f);
		completeMark.SetActive(ratio == 1.0f);
	}

	void OnClick()
	{
		GetComponentInParent<SpellPage>().openInfo(gameObject);
	}
}
