/*
 * Fills the child UILabels with text, split into equal slices, whenever the object is enabled. The
 * text is taken from the inspector, or else loaded once from an asset with whitespace, quotes and
 * colons stripped. The object survives scene loads.
 */
using UnityEngine;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class FontPreCache : MonoBehaviour {

	private static FontPreCache instance;
	public UILabel[] labels; //共用的 大label 數量應與適當的文字段數一致

	public string textFilePath = string.Empty;
	public string texts = string.Empty;
	
	public HashSet<char> charSet = new HashSet<char>(); 
		
	/// <summary>
	/// This only logs a warning and returns null if no instance has woken yet.
	/// </summary>
	public static FontPreCache GetInstance(){
		if(instance==null){
			Debug.LogWarning("!!!!!!!!!!!!!!!!");
		}
		return instance;
	}

	void Awake(){
		if(instance==null){
			instance = this;
		}
		
		labels = gameObject.GetComponentsInChildren<UILabel>();
		
		if(labels==null){
			Debug.LogWarning("!!!!!!!!!!!!!!!!");
		}
		
		DontDestroyOnLoad(gameObject);
		
	}
	
	void OnEnable(){
		TriggerPreCache();
	}
	
	public void TriggerPreCache(){
		if(labels==null || labels.Length==0){
			return;
		}

		// The text is loaded only while the texts field is empty, so later OnEnable calls reuse
		// the stripped text.
		if(string.IsNullOrEmpty(texts)){
			if(!string.IsNullOrEmpty(textFilePath)){
					TextAsset textasset = AssetManager.GetInstance().LoadAsset(textFilePath) as TextAsset;
					texts = Regex.Replace(textasset.text,@"\s*\n*""*:*",string.Empty);
			}
		}
		// Any leftover characters are not shown. For example, 10 characters over 3 labels gives
		// slices of 3 (indices 0–2, 3–5 and 6–8), and character 9 is dropped.
		int length = texts.Length/labels.Length;
		string value ;
		
		for(int j=0;j<labels.Length;j++){
			value = texts.Substring(j*(length),length);
			labels[j].text = value;
		}
	}
	
	void Start () {
	
	}
	
	void Update () {
	
	}
}
