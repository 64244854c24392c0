/*
 * Displays one raid boss entry. Setup copies a quest's ID, group, image, localized name, first
 * level and cost onto the card, and SetChoose toggles the selection marker and can dim the image.
 */
using UnityEngine;

/// <summary>
/// レイドイベント用のボスカードスクリプト
/// </summary>
public class RaidBossCard : MonoBehaviour {

    //クエスト名
    public UILabel QuestNameLabel;

    //推奨レベル
    public UILabel RecommandLvLabel;

    //選択したら表示されるactiveなオブジェクト
    public UISprite ChooseSprite;

    //スタミナ
    public int APCost;

    //IDを保存しておく。
    public int bossID;             //クエストID
    public int groupID;             //グループID

    public UITexture texture;

	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// The recommended level label shows only the first entry of quest.levels, so that list must
    /// hold at least one value.
    /// </summary>
    public void Setup(int id, int groupID, QuestObject quest, Texture2D img)
    {
        bossID = id;
        this.groupID = groupID;
        texture.mainTexture = img;
        QuestNameLabel.text = LanguageLoader.GetInstance().GetCaption(quest.name);
        RecommandLvLabel.text = quest.levels[0].ToString();
        APCost = quest.cost;
    }

    public void SetChoose(bool isChoose, bool needAlpha)
    {
        if (ChooseSprite != null)
            ChooseSprite.gameObject.SetActive(isChoose);
        // When needAlpha is true the texture drops to 0.58 opacity; when it is false the texture
        // returns to full opacity.
        if (texture != null)
            texture.alpha = needAlpha ? 0.58f : 1f;
    }
}
