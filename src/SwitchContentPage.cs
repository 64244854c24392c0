/*
 * Hosts a status area with a portrait and gossip panel plus a set of content panels, one of which
 * is chosen by ActiveIdx. OnOpen picks that index by matching the third URL parameter against
 * targetURL, and the Setup methods pass data to the matching component on the chosen panel.
 * SetDisplayObject and CloseDisplayObject swap between the status area and the chosen panel.
 * OnClose hides everything and sets ActiveIdx to the panel count, which each accessor treats as no
 * panel selected through its bounds check.
 */
using UnityEngine;
using System.Collections.Generic;

using Object = UnityEngine.Object;

public class SwitchContentPage : UIFramePage
{
	public GameObject StatusBase;
	public GameObject[] targetContent;
	public string[] targetURL;
	public int ActiveIdx;
	internal GreetingSpeaker GSpeaker;

	void Start ()
	{
	
	}
	
	void Update ()
	{
	
	}

	public override void OnOpen (string[] param )
	{
		// The segment is matched wrapped in slashes, so a third parameter "shop" matches an entry
		// "/shop/"; with no match ActiveIdx keeps its previous value.
		if( param.Length > 2 && targetURL != null && targetContent != null )
		{
			for( int i = 0; i < targetURL.Length; i++ )
			{
				if( targetURL[i] == null ) continue;
				if( targetURL[i].Equals( "/" + param[2] + "/" ) )
				{
					ActiveIdx = i;
					StatusBase.SetActive( true );
					break;
				}
			}
		}
		base.OnOpen ( param );
	}
	
	public override void OnClose ()
	{
		StatusBase.SetActive( false );
		// One past the last index marks that no panel is active.
		ActiveIdx = targetContent.Length;
		for( int i = 0; i < targetContent.Length; i++ )
		{
			if( targetContent[i] == null ) continue;
			targetContent[i].SetActive( false );
		}
		base.OnClose ();
	}
	
	/// <summary>
	/// Adds a GreetingSpeaker on first use and reuses it afterwards, setting the unit id and
	/// calling Init before each greeting.
	/// </summary>
	public string GetGreeting( int id )
	{
		if( GSpeaker == null ) GSpeaker = gameObject.AddComponent<GreetingSpeaker>();
		GSpeaker.UnitID = id;
		GSpeaker.Init();
		return GSpeaker.GetGreetingMsg();
	}

	public void SetupPortraitAndGossip(int faceID, string text)
	{
		Portraits p = StatusBase.GetComponent<Portraits>();
		p.SetupPortraits( faceID );
		p.panel.gameObject.SetActive(true);
		// An empty text leaves the portrait shown but hides the gossip panel.
		if( string.IsNullOrEmpty( text ) )
		{
			p.panel.gameObject.SetActive(false);
			return;
		}
		p.SetupCharacterGossip( text );
	}

	public void SetupPortraits(int faceID)
	{
		Portraits p = StatusBase.GetComponent<Portraits>();
		p.SetupPortraits(faceID);
		p.panel.gameObject.SetActive(false);
	}

	internal GameObject ShopActiveTarget;
	public void SetDisplayObject( GameObject target )
	{
		if( target == null || targetContent == null ) return;
		// Hides the status area and shows the active panel; the target is kept in ShopActiveTarget
		// but not displayed here.
		ShopActiveTarget = target;
		StatusBase.SetActive(false);
		if( ActiveIdx < targetContent.Length && targetContent[ActiveIdx] != null )
		{
			targetContent[ActiveIdx].gameObject.SetActive(true);
		}
	}

	public void SetupShopContent( ClientData.ShopItem sitem, string shopType )
	{
		if( ActiveIdx < targetContent.Length && targetContent[ActiveIdx] != null )
		{
			ShopContent scon = targetContent[ActiveIdx].GetComponent<ShopContent>();
			if( scon == null )
			{
				Debug.LogWarning("shop content is null !?!!!");
				return;
			}
			scon.shopType = shopType;
			scon.SetupShopContent( sitem );
		}
	}
	
	public void SetupBackpackContent( int id, ShopItemType type, BackpackPage parent )
	{
		if( ActiveIdx < targetContent.Length && targetContent[ActiveIdx] != null )
		{
			BackpackContent bcon = targetContent[ActiveIdx].GetComponent<BackpackContent>();
			if( bcon == null )
			{
				Debug.LogWarning("backpack content is null !?!!!");
				return;
			}
			bcon.SetupContent( id, type, parent );
		}
	}

	public void SetupLibraryContent( int skillID )
	{
		if( ActiveIdx < targetContent.Length && targetContent[ActiveIdx] != null )
		{
			LibraryContent cont = targetContent[ActiveIdx].GetComponent<LibraryContent>();
			if( cont == null )
			{
				Debug.LogWarning ("library content is null ?!!!!" );
				return;
			}
			cont.SetupSkillContent( skillID );
		}
	}

	public void SetupGiftContent( GiftsListsObject gObj )
	{
		if( ActiveIdx < targetContent.Length && targetContent[ActiveIdx] != null )
		{
			GiftsCard cont = targetContent[ActiveIdx].GetComponent<GiftsCard>();
			if( cont == null )
			{
				Debug.LogWarning ("giftscard missing ?!!!!" );
				return;
			}
			cont.Setup( gObj );
		}
	}
	
	public void SetupSnsContent( string friendUID, string msg )
	{
		if( ActiveIdx < targetContent.Length && targetContent[ActiveIdx] != null )
		{
			FriendCard cont = targetContent[ActiveIdx].GetComponent<FriendCard>();
			if( cont == null )
			{
				Debug.LogWarning ("friend card missing ?!!!!" );
				return;
			}
			UserDataObject udo = ClientData.instance.GetUserDataWithUID( friendUID );
			AvatarObject avatarObj = ClientData.instance.GetAvatarWithUID( friendUID );
			cont.Setup( friendUID, avatarObj, false, udo, msg, false );
		}
	}

	/// <summary>
	/// Tries up to 10 random units from the chosen list until one has a non-empty greeting; if none
	/// does, the last id is used with an empty message, which hides the gossip panel.
	/// </summary>
	public static void SetupPortraitGossip( SwitchContentPage rightPage, ListType type )
	{
		if( rightPage == null ) return;
		
		int idx = 0, id = -1;
		string msg = string.Empty;
		
		List<int> tlist = ClientData.instance.UserData.GetTeamList();
		// Returns without changes when the team list is null or empty, whatever the list type.
		if( tlist == null || tlist.Count <= 0 ) return;
		
		for(int i = 0; i < 10; i++ )
		{
			if( type == ListType.Teammate )
			{
				idx = Random.Range(0, ClientData.instance.UserData.GetTeamList().Count );
				id = ClientData.instance.UserData.GetTeamList()[idx];
			}
			else if( type == ListType.Units )
			{
				idx = Random.Range( 0,ClientData.instance.UserData.units.Count );
				id = ClientData.instance.UserData.units[idx].id;
			}
			else if( type == ListType.UnitLibrary )
			{
				idx = Random.Range(0, ClientData.instance.UserData.unitsLibrary.Count );
				id = ClientData.instance.UserData.unitsLibrary[idx].id;
			}
			msg = rightPage.GetGreeting(id);
			if( !string.IsNullOrEmpty(msg) ) break;
		}
		rightPage.SetupPortraitAndGossip(id, msg);
	}

	/// <summary>
	/// Undoes SetDisplayObject: shows the status area again and hides the active panel.
	/// </summary>
	public void CloseDisplayObject()
	{
		StatusBase.SetActive(true);
		if( ActiveIdx < targetContent.Length && targetContent[ActiveIdx] != null )
		{
			targetContent[ActiveIdx].SetActive(false);
		}
	}
	
	public GameObject GetContent()
	{
		// Like the other members, this checks ActiveIdx against the array length.
		if( ActiveIdx >= targetContent.Length ) return null;
		return targetContent[ActiveIdx];
	}
}
