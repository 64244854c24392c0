/*
 * Shows one raid chat line: the message text, a head icon for the sender's unit, and a sender name
 * taken from the raid avatar cache.
 */
using UnityEngine;

public class RaidChatCard : MonoBehaviour
{
    public UnitsCard Head;
    public UILabel chat;
    public UILabel name;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    public void Setup(int unitID, string uid, string chat)
    {
        Debug.Log("raid chat" + unitID + ":" + uid + ":" + chat);
        var avatar = ClientData.instance.raidAvatarCache.Find(ao => ao.UID == uid);
        this.chat.text = chat;
        // The player's own avatar name is the fallback; it is replaced below when the sender is
        // found in the cache, which must not be null.
        name.text = ClientData.instance.AvatarData.name;

        var isMine = uid == ClientData.instance.UserData.UID;

        // The avatar is passed to the head icon only for another player's message when
        // IsMyMainUnit returns true for unitID.
        if (isMine)
        {
            Head.Setup(unitID, UnitCardType.onlyhead, false, false, uid, null);
        }
        else if (UnitDataObject.IsMyMainUnit(unitID))
        {
            Head.Setup(unitID, UnitCardType.onlyhead, false, false, uid, avatar);

        }
        else
        {
            Head.Setup(unitID, UnitCardType.onlyhead, false, false, uid, null);
        }

        if (avatar != null)
            name.text = avatar.name;
    }


}
