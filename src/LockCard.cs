using UnityEngine;

// Lock mark of a unit card: seen only while the card shows locks and its unit is locked.
[RequireComponent(typeof(UISprite))]
public class LockCard : MonoBehaviour {

	public bool isLock = false;
	public bool isShow = false;

	public void SetLock(bool locked) {
		isLock = locked;
		SetView();
	}

	public void SetShow(bool show) {
		isShow = show;
		SetView();
	}

	private void SetView() {
		GetComponent<UISprite>().alpha = (isShow && isLock) ? 1f : 0f;
	}
}
