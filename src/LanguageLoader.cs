/*
 * Holds caption text in a singleton, loaded from a JSON language file as a key-to-text dictionary,
 * and builds lookup keys for items, skills and prices. If the file is not loaded, every lookup
 * warns and returns an empty string. It can also map caption texts back to their keys.
 */
using System.Collections.Generic;
using UnityEngine;

public class LanguageLoader {

	private static LanguageLoader instance;

	private Dictionary<string, string> data;

	private LanguageLoader() {
		// The file is loaded when the config key is missing or set to "true". Otherwise data stays
		// null until InitLanguageFile is called.
		if(!SystemConfig.instance.global.ContainsKey("isLocalStaticData")||
			SystemConfig.instance.global["isLocalStaticData"] == "true"){
			InitLanguageFile();
		}
	}

	public static string LanguageVer {
		get {
			return "TC";
		}
	}

	public static LanguageLoader GetInstance() {
		if(instance == null) {
			instance = new LanguageLoader();
		}
		return instance;
	}

	public void InitLanguageFile() {
		TextAsset jsonText = AssetManager.GetInstance().LoadAsset("Language/" + LanguageVer + ".txt", typeof(TextAsset)) as TextAsset;
		data = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(jsonText.text);
	}

	public string GetCaption(string captionID) {
		string text = string.Empty;
		if ( data == null ||
		    	!data.TryGetValue(captionID, out text) ) {
			Debug.LogWarning("Invalid key: " + captionID);
		}
		return text;
	}
	
	public string GetItemCaption(ShopItemType type, int id, CaptionType capType = CaptionType.Name) {
		string header = string.Empty;
		// For example, Skill with id 12 and Info gives "Skill_Info_12". Other shop types get no
		// prefix, so the key would be "Info_12".
		if(type == ShopItemType.Item) {
			header = "Item_";
		}else if(type == ShopItemType.Skill){
			header = "Skill_";
		}
		if(capType == CaptionType.Info){
			header += "Info_";
		}else if(capType == CaptionType.SkillType){
			header += "Type_";
		}
		
		header += id;
		
		return GetCaption(header);
	}
	
	public string GetPriceCaption(int price, GameCurrency currency) {
		string priceTag = price.ToString();
		// For example, 100 with a currency appends that currency's caption, found by its enum
		// name, to "100".
		priceTag += GetCaption(currency.ToString());
		return priceTag;
	}
	
	/// <summary>
	/// Each caption entry is mapped to the first request value that equals its text, and that value
	/// is removed from the caller's list. With values ["A", "A"] and entries k1 and k2 both holding
	/// "A", k1 is kept for "A", and k2 only logs the ambiguity warning.
	/// </summary>
	public Dictionary<string,string> GenerateRevMap(List<string> values){
		if(data == null || values == null){
			return null;
		}
		
		Dictionary<string, string> result = new Dictionary<string, string>();
		
		foreach (KeyValuePair<string,string> entry in data) {
			for(int i=0;i<values.Count;i++){
				if(values[i].Equals(entry.Value)){
					if(!result.ContainsKey(values[i])){
						result.Add(values[i],entry.Key);
					}else{
						Debug.LogWarning("Reverse map of caption got ambiguity");
					}
					
					//為了ambiguity 通常一樣的會有多個 key 使用
					values.RemoveAt(i);
					break;
				}
			}
		}
		
		return result;
	}
}
