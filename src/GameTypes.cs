/*
 * Shared game types: delegates that act on or test a Unit, a plain end callback, a UI callback
 * taking a GameObject, and the enums and small structs used for captions, character pools,
 * currencies, lists, shop and quest state, and card layouts.
 */
using UnityEngine;

public delegate void ActionDelegate(Unit ego);

public delegate bool EvaluationDelegate(Unit ego);

public delegate void OnEndCallback();

public delegate void UIActionCallback(GameObject go);

public enum CaptionType
{
	Name = 0,
	Info = 1,
	SkillType = 2,
	Invalid = 3,
}

public enum CharPool
{
	Team = 0,
	Char_Library = 1,
	Char_Own = 2,
	Skill = 3,
}

public struct GameBillerItem
{
	public string type;
	public float amount;
	public int value;
}

public enum GameCurrency
{
	Gold = 0,
	Gem = 1,
	Karma = 2,
}

public enum ListType
{
	Teammate = 0,
	Units = 1,
	UnitLibrary = 2,
}

public enum ObjectType
{
	Item = 0,
	Skill = 1,
	Unit = 2,
	Gold = 3,
	Gem = 4,
	/// <summary>
	/// MAX is 5, one past the last real kind, so it can serve as a count or bound for the five
	/// kinds above it.
	/// </summary>
	MAX = 5,
}

public struct PurchaseInfo
{
	public string productId;
	public string userID;
}

public enum QuestConditionType
{
	WipeEnemyInTurns = 0,
	Assassinate = 1,
	OccupySpot = 2,
	DefendVIP = 3,
	DefendSpot = 4,
	SurviveTurns = 5,
	Invalid = 6,
}

public enum QuestStatusType
{
	Succeeded = 0,
	InProgress = 1,
	Failed = 2,
}

public enum ShopItemType
{
	Item = 0,
	Skill = 1,
	Unit = 2,
	Invalid = 3,
}

public enum StuffCardType
{
	OnlyIcon = 0,
	ShortData = 1,
}

public enum UnitCardType
{
	onlyhead = 0,
	shortdata = 1,
	fulldetail = 2,
	fullForTeam = 3,
	onHold = 4,
}
