/*
 * A chat entry that, when clicked, opens the add-friend popup for its sender.
 */
using UnityEngine;

public class ChatObject : SNSCardObject
{
    public UILabel Name;
	public int Lv;
    public UILabel Msg;
    public UILabel Date;
    public MyUnitSprite Face;

	public string UID;
	
	public SNSPanel parent;

	// Use this for initialization
	void Start ()
    {
	
	}
	
	// Update is called once per frame
	void Update ()
    {
	
	}

    void OnClick()
    {
		// Clicking a friend's entry shows an error, and clicking your own does nothing. Otherwise
		// the sender's name, UID and level are handed to the add-friend panel before it opens.
		if(ClientData.instance.UserData.friends.Contains(this.UID))
		{
			LobbyMode.instance.MessageBox.Show(
				LanguageLoader.GetInstance().GetCaption("Error"),
				string.Format(LanguageLoader.GetInstance().GetCaption("WithFriendship"), Name.text));
			return;
		}
		
		if(this.UID == ClientData.instance.UserData.UID)
		{
			return;
		}
		
		parent.addFriendPanel.TargetName = this.Name.text;
		parent.addFriendPanel.TargetUID = this.UID;
		parent.addFriendPanel.TargetLv = this.Lv;
		parent.AddFriendPopup();
    }
}
