using UnityEngine;
using System.Collections;

// A guild member's avatar in the lobby: now and then, while at the guild, it says its last post.
public class GuildUnit : MonoBehaviour {

	public ChatPostObject ChatPostObject;
	public string Name;

	void Start()
	{
		StartCoroutine(Speak());
	}

	IEnumerator Speak()
	{
		while (true)
		{
			yield return new WaitForSeconds(Random.Range(8f, 20f));
			if (LobbyMode.IsAtGuild && !Popup.waitAndBlockPop && !string.IsNullOrEmpty(ChatPostObject.msg))
			{
				Popup.Show(Name, ChatPostObject.msg, transform, LobbyMode.instance.PopupLayer.transform, 5);
			}
		}
	}
}
