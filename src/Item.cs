/*
 * Loads item records once from a JSON text asset into a list and an id-keyed dictionary, then
 * answers id lookups from them. getItemById runs the load itself, so callers need no setup, and an
 * unknown id gives null.
 */
using System.Collections.Generic;

using LitJson;

public class Item{
	public int id;
	public string name;
	public int rare;
	public int type;

	static Dictionary<int, Item> itemDict;
	static List<Item> itemStackList;
	
	public static Item getItemById(int itemId)
	{
		initData ();
		
		Item proto = null;
		
		if(itemDict.ContainsKey(itemId))
		{
            proto = itemStackList.Find(x => x.id == itemId);
		}
		
		return proto;
	}
	
	public Item(){
	}
	
	static void initData ()
	{
		if(itemDict == null)
		{
			itemDict = new Dictionary<int, Item>();
			
			string fileName = "StaticData/Item.txt";
			string text = AssetManager.GetInstance().LoadTXT( fileName);
			
			itemStackList = JsonMapper.ToObject<List<Item>> ( text );
			
			foreach ( Item item in itemStackList )
			{
				// Add throws on a repeated id, so each id in the data must be unique.
				itemDict.Add ( item.id, item );
			}
		}
	}
	
	static void clearListContent()
	{
		foreach ( Item item in itemStackList )
		{
			itemDict.Add ( item.id, item );
		}
	}
}
