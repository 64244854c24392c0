using UnityEngine;

// Character count of the input beside it, shown as "typed/limit".
[RequireComponent(typeof(UIInput))]
public class InputTextNum : MonoBehaviour {

	public UILabel numLabel;
	private UIInput input;

	void Awake () {
		input = GetComponent<UIInput>();
	}

	void Update () {
		numLabel.text = input.value.Length + "/" + input.characterLimit;
	}

	public void SetVisiable(bool visiable) {
		numLabel.gameObject.SetActive(visiable);
	}
}
