/*
 * Shows the daily login reward caption and maps reward type codes to key names; the reward list
 * itself is loaded through ClientData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardPanel : MonoBehaviour {

    public UILabel content;

    public static List<LoginRewardObject> loginRewards = new List<LoginRewardObject>();
    
    public class LoginRewardObject
    {
        public int id;
        public int type; // 0 - Item: 1 - Skill: 2-Exp: 3 - Gold: 4 - Gem
        public int amount;
    }

    /// <summary>
    /// Type 2 and any value not listed return an empty string.
    /// </summary>
    public static string GetRewardTypeStr(int type)
    {
        if(type == 0)
            return "item";
        if(type == 1)
            return "skill";
        if (type == 3) 
            return "gold";
        if (type == 4) 
            return "gem";

        return string.Empty;
    }

	// Use this for initialization
    void OnEnable()
    {
        // The counter wraps every six days, so a counter of 7 shows day 1.
        int curDay = ClientData.instance.UserData.loginRewardCounter % 6;
        content.text = Caption.Get("DailyRewardCaption", curDay.ToString());
    }
	
	public IEnumerator Refresh()
	{
		// Returns ClientData's coroutine for the caller to run; nothing happens until it is
		// iterated.
		return ClientData.GetDailyRewardList();
	} 

    public void Close()
    {
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        this.gameObject.SetActive(false);
    }
}
