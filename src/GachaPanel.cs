
/*
 * Holds the gacha panel's close action and a plain record of id, type and amount for lottery
 * results.
 */
using UnityEngine;

public class LotteryResponseData{
	public int id;
	public int type;
	public int amount;
}

public class GachaPanel : MonoBehaviour {

	private void Start()
	{

	}
	
	// Update is called once per frame
	private void Update()
	{
	}

	public void Close()
	{
		SystemSFX.GetInstance().Play("SFX/System/cancel");
		gameObject.SetActive (false);
		LobbyMode.instance.CloseMsgBox (null);
	}
}
