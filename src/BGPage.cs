using UnityEngine;

public class BGPage : UIFramePage {
	
    public UITexture BGTexture;
	public Texture[] allbg;
    
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	/// <summary>
	/// Picks a random background only when more than two params are given; otherwise base.OnOpen is
	/// not called either.
	/// </summary>
	public override void OnOpen(string[] param)
	{
		if(param.Length > 2)
		{
			// Random.Range with ints excludes the upper bound, so any index from 0 to
			// allbg.Length-1 can be chosen; an empty array throws.
			BGTexture.mainTexture = allbg[Random.Range(0,allbg.Length)];
			
			base.OnOpen (param);
		}
	}
}
