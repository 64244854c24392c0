/*
 * Shows a unit's face portrait and an optional gossip panel; SetupPortraits always clears both
 * first, and a negative id leaves them cleared.
 */
using UnityEngine;

public class Portraits : MonoBehaviour {
    public MyUnitSprite Face;
    public UILabel gossipText;
    public GameObject panel;
    ActiveMode currentMode = ActiveMode.OTHER;

    private enum ActiveMode {
        TEAM,
        OTHER
    }
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
    
    public void SetupPortraits(int unitID){
        Clear();
        if(unitID < 0) return;
        // The player's main unit is drawn from avatar data rather than by id.
        if(UnitDataObject.IsMyMainUnit(unitID)) {
            AvatarObject ao = ClientData.instance.AvatarData;
            Face.Setup(ao);
        } else
            Face.Setup(unitID, false);
    }
    
    public void SetupCharacterGossip(string text){
        panel.SetActive(true);
        gossipText.text = text;
    }
    
    private void Clear(){
        Face.Clear();
        panel.SetActive(false);
        gossipText.text = string.Empty;
    }
}
