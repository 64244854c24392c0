/*
 * Fills one raid room list entry from a socket room object. It parses the room number and shows
 * the member count, description, quest caption and local creation time. The host's lead unit is
 * shown only when the host is found in the raid caches.
 */
using UnityEngine;
using System;

public class RaidCard : MonoBehaviour
{
    public static int MaxMember = 4;

    public RaidSearchPage parent;
    public UnitsCard Host;
    public UILabel IDLabel;
    public UILabel PersonCountLabel;
    public UILabel RoomInfoLabel;
    public UILabel TimeLabel;
    public UILabel RaidDiffLabel;

    public int roomID;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Setup(SocketUtil.RoomObject room)
    {
        string id = room.roomUID;
        // The first seven characters of roomUID are dropped, and the rest must be digits for
        // int.Parse: a UID with seven leading characters followed by 42 gives roomID 42.
        id = id.Substring(7);
        roomID = int.Parse(id);
        IDLabel.text = id;
        UpdateMemberCount(room.member.Count);
        RoomInfoLabel.text = room.description;

        QuestObject quest = QuestObject.GetQuestObject(room.questID, room.areaID);
        RaidDiffLabel.text = Caption.Get(quest.name);

        TimeLabel.text = room.createdAt.ToLocalTime().ToString();

        UserDataObject hostUser = ClientData.instance.raidUserDataCache == null ? null : ClientData.instance.raidUserDataCache.Find(uo => uo.UID == room.hostID);
        AvatarObject hostAvatar = ClientData.GetAvatarFromListWithUID(ClientData.instance.raidAvatarCache, room.hostID);

        if (hostUser != null)
        {
            // The host card is left unchanged unless the host's user data is cached and team list
            // -1 holds a unit; in that case the first unit is shown.
            if (hostUser.GetTeamList(-1) != null && hostUser.GetTeamList(-1).Count > 0)
            {
                Host.Setup(hostUser.GetTeamList(-1)[0], UnitCardType.shortdata, false, false, room.hostID, hostAvatar);
                Host.ResetName(hostAvatar);
            }
        }
    }

    public void UpdateMemberCount(int count)
    {
        if (PersonCountLabel != null)
        {
            // With MaxMember set to 4, three members read 3/4.
            PersonCountLabel.text = count.ToString() + "/" + MaxMember;
        }
    }
}
