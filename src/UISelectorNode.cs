using UnityEngine;
using System;

// Makes a card choosable in a selector: the selector that lists it hears of its taps and holds.
public class UISelectorNode : MonoBehaviour {

	public Action<UISelectorNode> onSelect;
	public Action<UISelectorNode> onHold;

	public void Setup(ObjectType type, int id)
	{
		GetComponent<BaseCard>().Setup(type, id);
	}

	public T GetCard<T>() where T : BaseCard
	{
		return GetComponent<T>();
	}

	public void Select()
	{
		if (onSelect != null)
			onSelect(this);
	}

	public void Hold()
	{
		if (onHold != null)
			onHold(this);
	}
}
