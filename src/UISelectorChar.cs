using UnityEngine;
using System.Collections.Generic;

// Unit picker of the Team scene: of the cards TeamMode put into grid it shows those of units the
// player owns; a tapped card opens that unit in statusView, whose previous/next then walk _tempUnitID.
public class UISelectorChar : UIView {

	public UIGrid grid;
	public UIStatusView statusView;
	[HideInInspector]
	public List<int> _tempUnitID = new List<int>();

	public override void Open()
	{
		base.Open();
		_tempUnitID.Clear();
		foreach (Transform child in grid.transform)
		{
			UnitCard card = child.GetComponent<UnitCard>();
			bool owned = ClientData.instance.UserData.GetUnitObjByID(card.unitID) != null;
			child.gameObject.SetActive(owned);
			if (owned)
			{
				_tempUnitID.Add(card.unitID);
				child.GetComponent<UISelectorNode>().onSelect = Select;
			}
		}
		grid.Reposition();
	}

	private void Select(UISelectorNode node)
	{
		statusView.parent = this;
		statusView.SetUnitID(node.GetCard<UnitCard>().unitID, CharPool.Skill);
		statusView.Open();
		Close();
	}
}
