/*
 * Fills a friend list card from either a chat post or a user record. The chat overload shows the
 * name, message and post time, and picks the leader portrait from the first team entry. The user
 * overload looks up the user if none is given and sets up the leader card. It then shows either a
 * pending-request layout with accept and reject buttons, or a friend layout with channel and
 * delete buttons and a last-active time. It returns false when no user or leader is found.
 */
using System;

using UnityEngine;
using System.Linq;

public class FriendCard : SNSCardObject {
    public UILabel      FriendNameLabel;
    public UnitsCard    LeaderUnit;
    public UILabel      MsgLabel;
    public UILabel      TimeLabel;
    public int          Lv;
    public string       UID;

    public UIButton     ChannelBtn;
    public UIButton     DeleteBtn;
    public UIButton     AcceptBtn;
    public UIButton     RejectBtn;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void Setup(ChatPostObject data)
    {
        if(FriendNameLabel!=null)
        {
            FriendNameLabel.text    = data.name;
        }

        if(MsgLabel!=null)
        {
            MsgLabel.text           = data.msg;
        }

        if (TimeLabel != null)
        {
            DateTime dt = new DateTime();
            // createdAt is read with DateTime.Parse, so a string that cannot be parsed throws.
            dt = DateTime.Parse(data.createdAt);
            TimeLabel.text      = string.Format("{0:MMM d, yyyy. HH:mm}", dt);
        }

        Lv      = data.lv;
        UID     = data.userID;
        ao      = data.avatarInfo;

        LeaderUnit.LvLabel.text     = "Lv." + Lv.ToString();

        int leaderIDFromServer      = data.team[0];

        // IDs below 2000 with avatar info draw the avatar; otherwise the unit ID itself is drawn.
        if (leaderIDFromServer < 2000 && ao != null)
        {
            LeaderUnit.unitSprite.Setup(ao);
        }
        else
        {
            LeaderUnit.unitSprite.Setup(leaderIDFromServer, false);
        }
        
        UnitDataObject udo          = ClientData.GetUnitData(leaderIDFromServer);

        if (udo != null)
        {
			LeaderUnit.Rare.star            = udo.rare;
			LeaderUnit.SetBorder(udo.rare);
            string spriteName            = UnitsCard.GetElementSpriteName(udo.GetElement());
            if (!string.IsNullOrEmpty(spriteName))
            {
                LeaderUnit.ElementSprite.spriteName   = spriteName;
            }

            // The element icon is hidden when the element has no sprite name.
            LeaderUnit.ElementSprite.gameObject.SetActive(!string.IsNullOrEmpty(spriteName));
        }
    }

    public bool Setup(string friendUID, AvatarObject aObj, bool showLastTime, UserDataObject uObj = null, string msg = "", bool isSearchResult = false)
    {
        if (uObj == null)
        {
            uObj = ClientData.instance.GetUserDataWithUID(friendUID);
        }

        if (uObj == null)
        {
            return false;
        }

        UnitObject uO   = uObj.GetLeader();
		int mainID		= UserDataObject.GetMainUnitID(uObj);
		string normalName	= uObj.GetUnitObjByID(mainID).GetLocalName();
        if (uO == null)
        {
            return false;
        }

        int id = uO.id;
        UID = friendUID;
        Lv = uO.GetLv();
                
        ao = aObj;
        // An avatar's name replaces the main unit's local name as the display name.
        if (ao != null)
        {
			normalName	= ao.name;
        }

        // If target avatar is exists, handle it first
        LeaderUnit.Setup(id, UnitCardType.onlyhead, false, false, UID, ao);

        // Not to show name when it is the common actor
        if (UnitDataObject.IsMyMainUnit(id))
        {
            LeaderUnit.NameLabel.text = string.Empty;
        }

        LeaderUnit.LvLabel.text       = "Lv." + Lv.ToString();

        LeaderUnit.Rare.star = ClientData.GetUnitData(id).rare;
        LeaderUnit.SetBorder(ClientData.GetUnitData(id).rare);

        // A UID missing from the user's friends list gets the request layout. The "From" + name +
        // "Request" caption is used only when an avatar exists and the card is not a search
        // result.
        if(!ClientData.instance.UserData.friends.Contains(UID))
        {            
            if(ao!=null && !isSearchResult)
            {
                FriendNameLabel.text    = Caption.Get("From") + ao.name + Caption.Get("Request");
            }
            else
            {
				FriendNameLabel.text	= normalName;
            }

            if (MsgLabel != null)
            {
                MsgLabel.text = msg;
            }

            if (AcceptBtn != null)
            {
                AcceptBtn.gameObject.SetActive(true);
            }

            if (RejectBtn != null)
            {
                RejectBtn.gameObject.SetActive(true);
            }

            if (ChannelBtn != null)
            {
                ChannelBtn.gameObject.SetActive(false);
            }

            if (DeleteBtn != null)
            {
                DeleteBtn.gameObject.SetActive(false);
            }
        }
        else
        {
			FriendNameLabel.text      = normalName;
            if (MsgLabel != null)
            {
                MsgLabel.text = string.Empty;
            }

            if (AcceptBtn != null)
            {
                AcceptBtn.gameObject.SetActive(false);
            }

            if (RejectBtn != null)
            {
                RejectBtn.gameObject.SetActive(false);
            }

            if (ChannelBtn != null)
            {
                ChannelBtn.gameObject.SetActive(true);
            }

            if (DeleteBtn != null)
            {
                DeleteBtn.gameObject.SetActive(true);
            }

            if (TimeLabel != null && showLastTime)
            {
                DateTime now    = ClientData.GetApproxServerTime(false);
                // lastAPUpdate is multiplied by 1000 and then 10000 to get 100-nanosecond ticks
                // counted from year 1; the code then adds 1969 years and 8 hours. For example,
                // 3600 gives 36,000,000,000 ticks, one hour, before the shifts.
                DateTime lastTime = new DateTime(uObj.lastAPUpdate * (long)1000 * (long)10000);
                lastTime          = lastTime.AddYears(1969);
                lastTime          = lastTime.AddHours(8);

                var timeDiff = now.Ticks - lastTime.Ticks;
                TimeSpan t = new TimeSpan(timeDiff);

                // One day or more shows whole days with 天前, under one hour shows 現在, and anything
                // between shows hours with 小時前; for example, 30 hours gives TotalDays 1.25, which
                // {0:#} formats as 1.
                if (t.TotalDays >= 1)
                {
                    TimeLabel.text = string.Format("{0:#}", t.TotalDays) + "天前";
                }
                else if (t.TotalHours < 1)
                {
                    TimeLabel.text = "現在";
                }
                else
                {
                    TimeLabel.text = string.Format("{0:#}", t.TotalHours) + "小時前";
                }
            }
        }

        return true;
    } // end setup
    
    public void RefreshMsg(string msg)
    {
        if(MsgLabel != null)
        {
            MsgLabel.text = msg;
        }
    }
}
