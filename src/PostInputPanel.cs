using UnityEngine;

// Input box of the lobby chat: OK posts the typed message to the current room.
public class PostInputPanel : MonoBehaviour {

	public UIInput InputBox;
	public SNSPanel parent;

	public void OK()
	{
		SystemSFX.GetInstance().Play("SFX/System/ok");
		parent.Post(InputBox.value);
		InputBox.value = string.Empty;
		this.gameObject.SetActive(false);
	}

	public void No()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		this.gameObject.SetActive(false);
	}
}
