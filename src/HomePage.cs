/*
 * Rebuilds the home page each time it opens. Cards from the last opening are destroyed, one card
 * is made for each activity whose time window holds the local clock, and the marquee is rebuilt
 * from the marquees in time.
 */
using System;
using UnityEngine;

// The lobby home page: a card per activity running now (details open in webView) and the marquee's news.
public class HomePage : UIFramePage
{
	public WebViewPage webView;
	public UIGrid activityGrid;
	public GameObject activityCardPrefab;
	public UILabel marquee;

	public override void OnOpen(string[] param)
	{
		foreach (Transform t in activityGrid.transform)
			Destroy(t.gameObject);
		ActivityInfo[] infos = ClientData.instance.activityInfos;
		for (int i = 0; i < infos.Length; i++)
		{
			if (!infos[i].IsInTime(DateTime.Now))
				continue;
			GameObject go = Instantiate(activityCardPrefab) as GameObject;
			activityGrid.AddChild(go.transform);
			go.SetActive(true);
			ActivityCard card = go.GetComponent<ActivityCard>();
			card.mParent = this;
			// cardIdx is the index in the full activityInfos array, not the card's place in the
			// grid, because skipped activities still advance i.
			card.cardIdx = i;
			card.Setup(infos[i]);
		}
		string news = string.Empty;
		foreach (MarqueeInfo m in ClientData.instance.marqueeInfos)
			if (m.IsInTime(DateTime.Now))
				news += m.marquee + "　";
		marquee.text = news;
		base.OnOpen(param);
	}
}
