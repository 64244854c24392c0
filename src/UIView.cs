using UnityEngine;

// Base of the Team scene's views: opening shows the view's object and closing hides it.
public class UIView : MonoBehaviour {

	public virtual void Open() {
		gameObject.SetActive(true);
	}

	public virtual void Close() {
		gameObject.SetActive(false);
	}
}
