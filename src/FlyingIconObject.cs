/*
 * Keeps a lobby icon pinned over a world object and lets it be clicked. Awake records shared
 * parent objects in static fields. Start fills the label and sprite from ID. Update projects the
 * Owner's position through two cameras every frame and pulses the scale. A click hands ID to
 * LobbyMode.
 */
using UnityEngine;

public class FlyingIconObject : MonoBehaviour {

	public static GameObject ParentLayer = null;
	public static GameObject guildSetParent;
	public static GameObject homeSetParent;
	
	public static FlyingIconObject instance;

	public GameObject Owner;
	public string ID;

	private Camera _Camera;
	private Camera _UICamera;

	private void Awake()
	{
		// Only the first instance to wake becomes instance; later ones leave it unchanged.
		if(instance == null){
			instance = this;
		}
		Transform parentTF = transform.parent;
		// Without a parent there is nothing to read the layer objects from, so the icon logs an
		// error and disables itself.
		if(parentTF == null){
			Debug.LogError ("!!!!!!!!!!!");
			gameObject.SetActive(false);
			return;
		}
		// Each shared static parent is set only once. ParentLayer comes from the first icon's
		// grandparent. guildSetParent and homeSetParent come from the first icon whose parent is
		// named Guild or Home.
		if(ParentLayer == null){
			ParentLayer = parentTF.parent.gameObject;
		}
		if(guildSetParent == null && parentTF.name.Equals("Guild")){
			guildSetParent = parentTF.gameObject;
		}
		if(homeSetParent == null && parentTF.name.Equals("Home")){
			homeSetParent = parentTF.gameObject;
		}
	}

	private void Start()
	{
		if(ID == string.Empty){
			return;
		}
		GameObject me = this.gameObject;
		UISprite sp = me.GetComponentInChildren<UISprite>();
		UILabel tx = me.GetComponentInChildren<UILabel>();
		tx.text = LanguageLoader.GetInstance().GetCaption(ID);
		UIButton bt = me.GetComponent<UIButton>();
		sp.spriteName = ID;
		bt.normalSprite = ID;
		
		// These IDs keep their own caption but show the icon_shop sprite in place of a sprite
		// named after the ID.
		if(ID.Equals("icon_gift") || ID.Equals("icon_iap")){
			sp.spriteName = "icon_shop";
			bt.normalSprite = "icon_shop";
			
		}
		if(ID.Equals("icon_buygems")){
			sp.spriteName = "icon_shop";
			bt.normalSprite = "icon_shop";
			
		}
		if(ID.Equals("icon_gacha")){
			sp.spriteName = "icon_shop";
			bt.normalSprite = "icon_shop";
			
		}
		if(ID.Equals("icon_chat")){
			sp.spriteName = "icon_shop";
			bt.normalSprite = "icon_shop";
			
		}
		if(ID.Equals("icon_raid")){
			sp.spriteName = "icon_shop";
			bt.normalSprite = "icon_shop";
			
		}
	}
	
	private void Update()
	{
		if(Owner == null){
			return;
		}
		// Each camera is looked up by layer once and cached, so a later layer change is not picked
		// up.
		if(_Camera == null){
			_Camera = NGUITools.FindCameraForLayer(Owner.layer);
		}
		if(_UICamera == null){
			_UICamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
		// The Owner's world position goes to screen pixels through its own camera, then back to
		// world space through the UI camera, with z flattened to 0.
		Vector3 newPos = _Camera.WorldToScreenPoint(Owner.transform.position);
		newPos.z = 0f;
		Vector3 vec = _UICamera.ScreenToWorldPoint(newPos);
		transform.position = new Vector3(vec.x, vec.y, newPos.z);

		// The absolute sine at twice the time gives a pulse from 1 to 1.25 on every axis; at time
		// 0.785 the sine of 1.57 is about 1, so the scale is about 1.25.
		float scaleFactor = Mathf.Abs (Mathf.Sin (Time.time * 2f) * 0.25f);
		transform.localScale = new Vector3(1f + scaleFactor, 1f + scaleFactor, 1f + scaleFactor);
	}

	public void OnButton()
	{
	}

	public void OnClick()
	{
		LobbyMode.instance.OnIconClick (ID);
	}
}
