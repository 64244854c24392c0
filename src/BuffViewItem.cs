/*
 * Fills one buff row: the icon sprite comes from Buff.GetIconID, falling back to the buff id when
 * that returns -1, and the name and description captions are keyed by the id.
 */
using UnityEngine;

public class BuffViewItem : MonoBehaviour {
    public UISprite buffSprite;
    public UILabel nameLabel;
    public UILabel contentLabel;

    public void SetBuff(int id)
    {
        int iconID = Buff.GetIconID(id);
        if (iconID == -1) { iconID = id; }

        buffSprite.spriteName = iconID.ToString();
        nameLabel.text = Caption.Get("Buff_Name_" + id.ToString());
        contentLabel.text = Caption.Get("Buff_Info_" + id.ToString());
    }

    // Use this for initialization
    void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
