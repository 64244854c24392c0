using UnityEngine;

public class RaidMemberObject : SNSCardObject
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
	
	/// <summary>
	/// Clicking a member card does nothing; it only displays that member.
	/// </summary>
	private void OnClick ()
	{
	}

}
