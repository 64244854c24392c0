/*
 * Shows one lyric line of a spell and whether its collection item is owned. Setup finds the spell,
 * sets the text and maps the lyric to an item id. Refresh checks SpellPage's collection for that
 * spell. A click offers to use the item, and on confirmation AddCollection calls the server,
 * refetches the page data and refreshes.
 */
using UnityEngine;
using System.Collections;

public class UILyricSlot : MonoBehaviour {
	
	public UITexture uncomplete;
	public UILabel label;

	private int spellID;
	private int lyricIdx = -1;

	public int itemID;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void Setup(int spID, int lyIdx, SpellObject spellObj = null)
	{
		spellID = spID;
		lyricIdx = lyIdx;

		// Negative ids leave the slot untouched and inactive.
		if (lyricIdx < 0 || spellID < 0)
		{
			return;
		}

		if (spellObj == null)
		{
			SpellObject[] spellobjs = ClientData.instance.StaticSpellData;
			for (int i = 0; i < ClientData.instance.StaticSpellData.Length; i++)
			{
				if (spellobjs[i].id == spellID)
				{
					spellObj = spellobjs[i];
					break;
				}
			}
		}

		label.text = spellObj.lyrics[lyricIdx];
		gameObject.SetActive(true);
		uncomplete.enabled = false;
		label.enabled = true;
		itemID = -1;
		// Example: lostLyrics [2, 5] with pagingCollection [101, 102] and lyIdx 5 gives itemID
		// 102. A lyric not in the list keeps -1, so Refresh exits and the text stays visible.
		for (int i = 0; i < spellObj.lostLyrics.Count; i++)
		{
			if (spellObj.lostLyrics[i] == lyricIdx)
			{
				itemID = spellObj.pagingCollection[i];
				break;
			}
		}
		Refresh();
	}

	public void Refresh()
	{
 		if (lyricIdx < 0 || spellID < 0 || itemID < 0)
		{
			return;
		}

		var collections = SpellPage.GetCollection(spellID);
		bool ownCollection = false;
		if (collections != null)
		{
			ownCollection = collections.Contains(itemID);
		}

		label.enabled = ownCollection;
		uncomplete.enabled = !ownCollection;

	}

	void OnClick()
	{
 		ButtonSFX.ins.Ok();
		bool hasItem = false;
		// Owning any item with a matching id counts; the quantity is not checked.
		foreach (ObjectContainer oc in ClientData.instance.UserData.items)
		{
			if (oc.id == itemID)
			{
				hasItem = true;
			}
		}

		if (hasItem)
		{
			string content = string.Format(Caption.Get("SpellBookUseItem"), Caption.Get("Item_" + itemID));
			BaseLobbyMode.instance.OpenMsg(Caption.Get("SpellBookCaption"), content, (go =>
			{
 				CoroutineHub.GetInstance().StartCoroutine(AddCollection());
			}), null);
		}
		else
		{
			string content = string.Format(Caption.Get("SpellBookNeedItem"), Caption.Get("Item_" + itemID));
			BaseLobbyMode.instance.OpenMsg(Caption.Get("SpellBookCaption"), content, null);
		}

	}

	private IEnumerator AddCollection()
	{
		BaseLobbyMode.instance.OpenConnectingPage();

		ServerResponseObject SRO = new ServerResponseObject();
		System.Collections.Generic.Dictionary<string, object> param = new System.Collections.Generic.Dictionary<string, object>();
		param.Add("itemID", itemID);

		// Each step of the REST call is yielded through, so its waits pass up to the coroutine
		// runner.
		IEnumerator e = ServerUtil.RESTCall("AddCollection", param, SRO);
		while(e.MoveNext())
		{
			yield return e.Current;
		}

		// On failure the connecting page closes and the slot is not refreshed.
		if(SRO.IsFailed)
		{
 			Debug.Log("Failed!");
			BaseLobbyMode.instance.CloseConnectingPage();
			yield break;
		}
		e = SpellPage.Fetch(true, null);
		while(e.MoveNext())
		{
			yield return e.Current;
		}

		BaseLobbyMode.instance.CloseConnectingPage();
 		Refresh();
		yield break;

	}
}
