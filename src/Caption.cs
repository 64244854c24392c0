/*
 * Static front for the LanguageLoader singleton: each method passes its lookup to it, and the
 * parameterized Get also fills numbered placeholders in the result.
 */
using UnityEngine;
using System.Text.RegularExpressions;

public class Caption {

    public static string Get(string input) {
        return LanguageLoader.GetInstance().GetCaption(input);
    }
	
	public static string GetUnitName(int unitID) {
		// The key is "unit_" followed by the ID, so ID 7 looks up "unit_7".
		return LanguageLoader.GetInstance ().GetCaption ( "unit_" + unitID );
	}

	public static string GetItemCaption(ShopItemType type, int id, CaptionType capType = CaptionType.Name) {
		return LanguageLoader.GetInstance ().GetItemCaption (type, id,capType);
	}

	public static string GetPriceCaption(int price, GameCurrency cur) {
		return LanguageLoader.GetInstance ().GetPriceCaption (price, cur);
	}

	public static string Get(string input, params string[] paramList) {
		string output = LanguageLoader.GetInstance().GetCaption(input);

		// Each placeholder with a single digit is replaced by paramList at that index, so "Hi {0},
		// {1}" with ("A", "B") gives "Hi A, B". An index at or past paramList.Length throws.
		output = Regex.Replace(output, @"\{\d\}",
			(Match match) => {
				string matchStr = Regex.Match(match.Value, @"\d+").Value;
				int pos = int.Parse(matchStr);
				return paramList[pos];
			});

		return output;
	}

}
