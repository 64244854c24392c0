using UnityEngine;
using System;
using System.Collections.Generic;

// Skill picker of the Team scene: a card for each skill the player holds that passes filter; a
// tapped card goes to OnSelect, and closing calls OnClose.
public class UISelectorSkill : UIView {

	public GameObject cardPrefab;
	public UIGrid grid;

	public Func<int, bool> filter;
	public Action<UISelectorNode> OnSelect;
	public Action<GameObject> OnClose;

	private List<GameObject> cards = new List<GameObject>();

	public override void Open()
	{
		base.Open();
		foreach (ObjectContainer skill in ClientData.instance.UserData.skills)
		{
			if (skill.num <= 0 || (filter != null && !filter(skill.id)))
				continue;
			GameObject go = Instantiate(cardPrefab) as GameObject;
			grid.AddChild(go.transform);
			MiscUtilities.ResetLocalTransformation(go.transform);
			UISelectorNode node = go.GetComponent<UISelectorNode>();
			node.Setup(ObjectType.Skill, skill.id);
			node.onSelect = Select;
			cards.Add(go);
		}
		grid.Reposition();
	}

	public override void Close()
	{
		base.Close();
		foreach (GameObject go in cards)
			Destroy(go);
		cards.Clear();
		if (OnClose != null)
			OnClose(gameObject);
	}

	private void Select(UISelectorNode node)
	{
		if (OnSelect != null)
			OnSelect(node);
	}
}
