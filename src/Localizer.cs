/*
 * Sets its UILabel's text from Caption by key whenever it is enabled during play.
 */
using UnityEngine;

[RequireComponent(typeof(UILabel)), ExecuteInEditMode]
public class Localizer : MonoBehaviour {
	
	[System.Serializable]
	public class LabelContent {
		public string key;
		public UILabel target;
	}
	
    public LabelContent content = new LabelContent();
    
    void OnEnable(){
        if(content.target == null){
            content.target = GetComponent<UILabel>();
        }
        // Edit mode also runs OnEnable; skipping this there keeps the authored text in the editor.
        if(Application.isPlaying){
            content.target.text = Caption.Get(content.key);
        }
    }
}
