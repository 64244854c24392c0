using UnityEngine;

public class RaidHostObject : SNSCardObject
{
	public UILabel		Name;
	public int			Lv;
	public UILabel		Msg;
	public MyUnitSprite	Face;
	public string		UID;
	
	public RaidPanel	parent;
	
	// Use this for initialization
	void Start ()
	{
		
	}
	
	// Update is called once per frame
	void Update ()
	{
	
	}		
	
	// Method to be called as message
	private void OnClick ()
	{
		// Joins the raid hosted by UID through the owning RaidPanel when this card is clicked.
		parent.JoinRaid (UID);
	}
}
