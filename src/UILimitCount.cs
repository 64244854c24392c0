/*
 * Shows a limit count as six pips. Pip n uses the on sprite when limit is at least n. For example,
 * limit 2 lights l1 and l2, any value of 6 or more lights all six, and 0 or less lights none.
 */
using UnityEngine;

public class UILimitCount : MonoBehaviour {

	public int limit;
	public UISprite l1;
	public UISprite l2;
	public UISprite l3;
	public UISprite l4;
	public UISprite l5;
	public UISprite l6;
	public string on = "limit_full";
	public string off = "limit_empty";

	// Use this for initialization
	void Start () {
	}
	
	public void Modify()
	{
		if (limit > 0)
			l1.spriteName = on;
		else
			l1.spriteName = off;
		
		if (limit > 1)
			l2.spriteName = on;
		else
			l2.spriteName = off;
		
		if (limit > 2)
			l3.spriteName = on;
		else
			l3.spriteName = off;
		
		if (limit > 3)
			l4.spriteName = on;
		else
			l4.spriteName = off;
		
		if (limit > 4)
			l5.spriteName = on;
		else
			l5.spriteName = off;
		
		if (limit > 5)
			l6.spriteName = on;
		else
			l6.spriteName = off;
		

	}
	
	// Update is called once per frame
	void Update () {
		// Runs every frame, so assigning limit alone updates the pips.
		Modify();
	}
}
