/*
 * Plain records for saved and server-sent game data (user profile, units, skills, avatar, stage
 * cache, gacha drops, gifts, rankings), plus helpers that work out derived values by looking up
 * static tables through ClientData, Skill and Caption. Unit and skill levels are never trusted as
 * stored: they are recomputed from a cumulative exp total by summing per-level costs, and GetLv
 * writes the result back into lv. UserDataObject keeps teams in a dictionary keyed "t" plus the
 * team index, AP as a numeric string, and per-stage clear flags as difficulty bitmasks. A lazily
 * built static map from displayed property captions to property keys, with a shared iterator, lets
 * callers cycle through sortable properties and feed the keys to UnitObject.GetPropertyByStr.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 存檔前存下的文字類別
/// 不可偷偷修改，可直接存取
/// </summary>
public class ServerResponse
{
    public string newID;
}

#region 抽卡
/// <summary>
/// 抽卡掛號時的DropItem類別
/// </summary>
public class DropItem
{
    /// <summary>
    /// The type string drives both GetRarity and GetObjType; value is the id looked up in the
    /// matching static table.
    /// </summary>
    public string type {get;set;}
    public int value {get;set;}
    public int amount {get;set;}
    public int C_probability {get;set;}//機率請小心
    static Dictionary<string, int> aft;//取出物件型態順序參考物

    //計算
    public int GetRarity()
    {
        // Unit, skill and item rarity come from their static data, gold and gem use fixed
        // rarities, and any other type string leaves the result at 0.
        int ret = 0;
        if (type == "unit")
        {
            var unitdata = ClientData.GetUnitData(value);
            ret = unitdata.rare;
        }
        else if (type == "skill")
        {
            var skill = Skill.GetSkill(value);
            ret = skill.Rare;
        }
        else if (type == "item")
        {
            var itemdata = ClientData.GetItemData(value);
            ret = itemdata.rare;
        }
        else if (type == "gold")
        {
            ret = 1;
        }
        else if(type == "gem"){
            ret = 5;
        }
        return ret;
    }
    /// <summary>
    /// Matches the lowercased type, so "Unit" and "unit" both give ObjectType.Unit; an unrecognised
    /// type maps to ObjectType.MAX.
    /// </summary>
    public ObjectType GetObjType()
    {
        switch (type.ToLower())
        {
            case "unit":
                return ObjectType.Unit;
            case "skill":
                return ObjectType.Skill;
            case "item":
                return ObjectType.Item;
            case "gold":
                return ObjectType.Gold;
            case "gem":
                return ObjectType.Gem;
            default:
                return ObjectType.MAX;
        }
    }
}
#endregion

/// <summary>
/// 掛單物件單元
/// </summary>
public class ObjectContainer
{
    public int id {get;set;}//物件id
    public int num {get;set;}//物件數量
}

#region 戰鬥用
/// <summary>
/// 存入的戰鬥組合
/// </summary>
public class StageCache
{
    public List<DropItem> chest {get;set;}
    public int difficulty {get;set;}
    public int cost {get;set;}
    public int gold {get;set;}
    public int id {get;set;}
    public int questID {get;set;}
    public int region {get;set;}
    public int exp {get;set;}
    public bool auto {get;set;}
    public List<DropItem> reward {get;set;}
    public Dictionary<string, int[]> userUnits {get;set;}//key = teamIndex, int[] {teamIndex, unit1, unit2, unit3, unit4, unit5}
    public string enemyUID{get;set;}
}
#endregion

#region 角職設定
/// <summary>
/// 職業設定
/// </summary>
public class ClassObject
{
    public int id {get;set;}
    public string name {get;set;}
    public int rare {get;set;}
    public int type {get;set;}
    public List<int> skill {get;set;}
    public List<int> predatorIDs {get;set;}
}
#endregion

#region 主角設定
/// <summary>
/// 主角設定
/// </summary>
[Serializable]
public class AvatarObject
{
    public string name { get; set; }
    public string UID { get; set; }
    public int classID { get; set; }
    public int faceID { get; set; }
    public int hairID { get; set; }
    public int hairColorID { get; set; }
    public int skinColorID { get; set; }
    public int eyesColorID { get; set; }
    public int gender { get; set; }
    public string objectId { get; set; }
    public string createdAt { get; set; }
    public string updatedAt { get; set; }
    //***重要提醒***新增欄位記得檢查 DuplicateAvatar
}

/// <summary>
/// Colour channels on a 0 to 255 scale, defaulting to opaque white; GetColor divides each by 255 to
/// get Unity's 0 to 1 range, so r = 128 becomes about 0.502.
/// </summary>
public class JsonColor{
    public int r = 255;
    public int g = 255;
    public int b = 255;
    public int a = 255;
    public Color GetColor(){
        var ret = new Color();
        ret.r = r / 255.0f;
        ret.g = g / 255.0f;
        ret.b = b / 255.0f;
        ret.a = a / 255.0f;
        return ret;
    }
}
public class AvatarColors{
    public List<JsonColor> skinColor;
    public List<JsonColor> otherColor;
}

public class AvatarRef
{
    /// <summary>
    /// Points to another stored object by class name and objectId instead of embedding it.
    /// </summary>
    public string __type { get; set; }
    public string className { get; set; }
    public string objectId { get; set; }
}
#endregion

/// <summary>
/// 開始戰鬥用的時候掛的User參考物件
/// </summary>
public class UserRef
{
    public string __type {get;set;}
    public string className {get;set;}
    public string objectId {get;set;}//userData的objectID
}

/// <summary>
/// 持續幾天的團體Buff紀錄
/// </summary>
public class RaidBuff
{
    public int id {get;set;}
    public DateTime endTime {get;set;}
}

#region 使用者自訂之資料
/// <summary>
/// 單一單位資料
/// </summary>
[Serializable]
public class UnitObject
{
    /// <summary>
    /// Holds only per-player state; rarity, element, class, curves and max stats are read from
    /// ClientData.GetUnitData(id) on each call, so id must match a static unit entry.
    /// </summary>
    public int id {get;set;}
    public int lv {get;set;}
    public string name {get;set;}
    public int skill1 {get;set;}
    public int skill2 {get;set;}
    public int skill3 {get;set;}
    public string userID {get;set;}
    public int limit{get;set;}
    public int exp{get;set;}
    public bool locked{get;set;}

    /// <summary>
    /// Kill power is computed by the static unit data from the stored lv and limit, not from a
    /// level recomputed from exp.
    /// </summary>
    public int GetKP()
    {
        var unitData = ClientData.GetUnitData(id);
        return unitData.GetKP(lv, limit);
    }

    /// <summary>
    /// Returns -1 when the static unit has fewer than idx + 1 fixed skills; for example, with two
    /// fixed skills, idx 2 gives -1.
    /// </summary>
    public int GetDefaultSkill(int idx){
        var unitData = ClientData.GetUnitData(id);
        if(unitData.fixedSkill.Count <= 0 ||
           unitData.fixedSkill.Count < (idx+1)){
            return -1;
        }
        return unitData.fixedSkill[idx];
    }

    public int GetLevelExp(int lv)
    {
        // Gives the cumulative exp needed to reach lv by adding the cost of each level from 1 to
        // lv - 1, taken from the unit's exp curve column. If level 1 costs 100 and level 2 costs
        // 150, GetLevelExp(3) is 250.
        if(lv == 1) return 0;
        var unitData = ClientData.GetUnitData(id);//找到當前單位
        //看看是哪個Level
        int thresExp = 0;
        for(int lvTmp = 1; lvTmp < lv; lvTmp++){//in Game 沒有這回事，這邊是 get 現有的 exp 用的
            var lvlInfo = ClientData.GetLevelInfo(lvTmp);
            thresExp += lvlInfo.expType[unitData.curveExp];
        }
        return thresExp;
    }

    /// <summary>
    /// Whole level plus the fraction reached toward the next one, such as 2.133 for a unit one
    /// seventh of the way through level 2.
    /// </summary>
    public float GetRationalLv(int r_exp){
        return GetLevel(r_exp) + GetExpRatio(r_exp);
    }

    /// <summary>
    /// Shows how many levels, fractions included, adding addedExp to the current exp would gain,
    /// for example 2.133 to 3.4 gives 1.267.
    /// </summary>
    public float GetLvDiffRatio(int addedExp){
        return GetRationalLv(addedExp + this.exp) - GetRationalLv (this.exp);
    }

    /// <summary>
    /// Exp that level lv alone costs, the difference between two cumulative thresholds.
    /// </summary>
    public int GetExpGapToNextLv(int lv){
        return GetLevelExp (lv + 1) - GetLevelExp (lv);
    }

    /// <summary>
    /// Finds the first level whose threshold exceeds r_exp and steps back one. With thresholds 0,
    /// 100, 250, exp 120 passes level 2 (100) and stops at level 3 (250), giving 2. Each probe
    /// re-sums from level 1, and anything reaching the level 90 threshold returns 90.
    /// </summary>
    public int GetLevel(int r_exp){
        for (int lvTmp = 1; lvTmp <= 90; lvTmp++) {
            if (GetLevelExp(lvTmp) > r_exp) {
                return lvTmp - 1;
            }
        }
        return 90;
    }

    /// <summary>
    /// Fraction of the current level already earned: with exp 120, level 2 starting at 100 and
    /// costing 150, this is 20 / 150, about 0.133.
    /// </summary>
    public float GetExpRatio(int r_exp){
        int baseLv = GetLevel (r_exp);//等級號碼
        int lvExp = GetLevelExp (baseLv);//總經驗值
        return ((float)(r_exp - lvExp)) / GetExpGapToNextLv (baseLv);
    }

    /// <summary>
    /// Progress through the current level as a fraction, from the in-level exp of GetExp over the
    /// cost of the level from GetLv.
    /// </summary>
    public float GetExpAsRatio(){
        return (float)GetExp() / (float)GetExpGapToNextLv(GetLv());
    }

    public int GetElement()
    {
        var unitData = ClientData.GetUnitData(id);
        return unitData.element;
    }

    public int GetLv()
    {
        // Recomputes the level from exp and stores it in lv as a side effect, so later reads of lv
        // and GetExp use the fresh value.
        return lv = GetLevel(exp);
    }

    public int GetMaxLv()
    {
        // Cap starts at 30 and rises by 10 at rarity 3, 4 and 5 each, then by 5 per limit break:
        // rarity 4 with limit 2 gives 30 + 10 + 10 + 10 = 60.
        var unitData = ClientData.GetUnitData(id);
        int maxd = 30;
        if (unitData.rare >= 3) maxd += 10;
        if (unitData.rare >= 4) maxd += 10;
        if (unitData.rare >= 5) maxd += 10;

        return maxd+limit*5;
    }

    /// Exp is the real exp - total exp at the moment
    public int GetExp()
    {
        // Uses the stored lv, so the result is the exp earned inside the current level only when
        // lv already matches exp, as it does right after GetLv.
        return exp - GetLevelExp(lv);
    }

    public string GetLocalName()
    {
        // The player's main unit shows the avatar's chosen name; every other unit uses its caption
        // under the key "unit_" plus its id.
        if (UnitDataObject.IsMyMainUnit(id))
        {
            return ClientData.instance.AvatarData.name;
        }
        else
        {
            var caption = Caption.Get("unit_" + id.ToString());
            return caption;
        }
    }

    public string GetLocalName(AvatarObject ao)
    {
        // Same as the overload above, but takes the name from the given avatar, and falls back to
        // the caption when ao is null.
        if (UnitDataObject.IsMyMainUnit(id) && ao != null)
        {
            return ao.name;
        }
        else
        {
            var caption = Caption.Get("unit_" + id.ToString());
            return caption;
        }
    }

    /// <summary>
    /// Gets the individual attack number, with lvl base calculated.
    /// </summary>
    /// <returns>The atk.</returns>
    public int GetAttack()
    {
        // Each stat getter follows this pattern: the static max value and growth curve, cast to
        // TalentType, are scaled to the level from GetLv, which also refreshes lv.
        var unitData = ClientData.GetUnitData(id);

        return UnitNumericalData.getNewAtk(unitData.maxAtk, (UnitNumericalData.TalentType)unitData.curveAtk, GetLv());
    }

    /// <summary>
    /// Gets the individual defence number, with lvl base calculated.
    /// </summary>
    /// <returns>The def.</returns>
    public int GetDefence()
    {
        var unitData = ClientData.GetUnitData(id);

        return UnitNumericalData.getNewDef(unitData.maxDef, (UnitNumericalData.TalentType)unitData.curveDef, GetLv());
    }

    /// <summary>
    /// Gets the individual hit rate, with lvl base calculated.
    /// </summary>
    /// <returns>The hit rate.</returns>
    public int GetHitRate()
    {
        var unitData = ClientData.GetUnitData(id);

        return UnitNumericalData.getNewHit(unitData.maxHit, (UnitNumericalData.TalentType)unitData.curveHit, GetLv());
    }

    /// <summary>
    /// Gets the individual dodge, with lvl base calculated.
    /// </summary>
    /// <returns>The dodge.</returns>
    public int GetDodge()
    {
        var unitData = ClientData.GetUnitData(id);

        return UnitNumericalData.getNewDod(unitData.maxDod, (UnitNumericalData.TalentType)unitData.curveDod, GetLv());
    }

    /// <summary>
    /// Gets the individual critical hit, with lvl base calculated.
    /// </summary>
    /// <returns>The crit hit.</returns>
    public int GetCritHit()
    {
        var unitData = ClientData.GetUnitData(id);

        return UnitNumericalData.getNewCrt(unitData.maxCri, (UnitNumericalData.TalentType)unitData.curveCri, GetLv());
    }

    /// <summary>
    /// Gets the individual magic powerrate, with lvl base calculated.
    /// </summary>
    /// <returns>The magic power.</returns>
    public int GetMagicPower()
    {
        var unitData = ClientData.GetUnitData(id);
        return UnitNumericalData.getNewMp(unitData.maxMag, (UnitNumericalData.TalentType)unitData.curveMag, GetLv());
    }

    public int GetMove ()
    {
        var unitData = ClientData.GetUnitData(id);
        return unitData.move;
    }

    public int GetClass()
    {
        var unitData = ClientData.GetUnitData(id);
        return unitData._class;
    }

    public int GetMoveType()
    {
        int uclass = GetClass();
        // A class id outside the static class table yields -1 rather than indexing past it.
        if (uclass < 0 || uclass >= ClientData.instance.StaticClassData.Length)
            return -1;
        var classData = ClientData.instance.StaticClassData[uclass];
        return classData.type;   
    }

    public int GetHp()
    {
        var unitData = ClientData.GetUnitData(id);
        return UnitNumericalData.getNewHp(unitData.maxHP, (UnitNumericalData.TalentType)unitData.curveHP, GetLv());
    }

    /// <summary>
    /// Maps a property key to the matching getter, the keys being the values of UserDataObject's
    /// caption map; an unknown key returns -1.
    /// </summary>
    public int GetPropertyByStr(string str){
        if (str == "Level"){
            return GetLv();
        }else if (str == "UnitClass"){
            return GetClass();
        }else if (str == "UnitElem"){
            return GetElement();
        }else if (str == "Dodge"){
            return GetDodge ();
        }else if (str == "Attack"){
            return GetAttack();
        }else if (str == "Defence"){
            return GetDefence();
        }else if (str == "MagicPower"){
			return GetMagicPower();
        }else if (str == "Accuracy"){
            return GetHitRate();
        }else if (str == "CriticalHit"){
            return GetCritHit();
        }else if (str == "Move"){
            return GetMove();
        }else if(str == "LimitBreak"){
            return limit;
        }else if(str == "MoveType"){
            return GetMoveType();
        }else if(str == "HP"){
            return GetHp();
        }
        else if(str == "Rare"){
            var ud = ClientData.GetUnitData(id);
            // A missing static unit gives -1 instead of a null dereference.
            return ud != null ? ud.rare : -1;
        }
        return -1;
    }
}
#endregion
#region 單位圖鑑相關
public class UnitLibraryObj
{
    public int id {get;set;}
    public int maxLimit{get;set;}
}
#endregion

#region 技能
/// <summary>
/// 技能資料用類別
/// </summary>
public class SkillObject
{
    public int id {get;set;}
    public int lv {get;set;}
    public int exp{get;set;}
    public int GetExp()
    {
        return exp - GetLevelExp(lv);
    }
    public int GetLv()
    {
        return lv = GetLevel(exp);
    }
    public int GetLevelExp(int lv)
    {
        // Uses the same cumulative scheme as units, but each level's cost comes from the skill
        // level table column picked by rarity minus one, so a rarity 1 skill reads column 0.
        if(lv == 1) return 0;
        int thresExp = 0;
        var skill = Skill.GetSkill(id);
        for (int lvTmp = 1; lvTmp < lv; lvTmp++)
        {
            var skillLvl = ClientData.GetSkillLevelInfo(lvTmp);
            thresExp += skillLvl.expType[skill.Rare - 1];
        }
        return thresExp;
    }
    public int GetLevel(int r_exp)
    {
        var skill = Skill.GetSkill(id);
        // The cap comes from the skill's own max level instead of a fixed 90; exp at or beyond the
        // cap's threshold returns the cap.
        var maxlvl = skill.GetMaxLv();
        for (int lvTmp = 1; lvTmp <= maxlvl; lvTmp++)
        {
            if (GetLevelExp(lvTmp) > r_exp)
            {
                return lvTmp - 1;
            }
        }
        return maxlvl;
    }
    
    public int GetExpGapToNextLv(int lv){
        return GetLevelExp (lv + 1) - GetLevelExp (lv);
    }
}
#endregion

#region PVP集合
/// <summary>
/// Client端讀伺服器的PVP資料時用
/// </summary>
[Serializable]
public class RankingObject
{
    public string UID { get; set; }
    public int score { get; set; }
    public List<int> team { get; set; }
    public int totalLevel { get; set; }
    public List<UnitObject> units { get; set; }
}
#endregion

#region 扭蛋資料

/// <summary>
/// 扭蛋類別
/// </summary>
[Serializable]
public class LotteryListObject
{
    public int lotteryID { get; set; }
    public string bannerURL { get; set; }
    public string URL { get; set; }
    public string caption { get; set; }
    public string coinType { get; set; }
    public int coinNum { get; set; }
    public int comboAmount { get; set; }
    public List<int> pickUpInfos {get;set;}
}
#endregion

public class GiftsListsObject
{
    public string UID {get;set;}
    public GiftContent gift {get;set;}
    public string message {get;set;}
    public string from {get;set;}
    public string giftID {get;set;}
}

public class GiftContent
{
    public string type {get;set;}
    public int value {get;set;}
    public int amount {get;set;}
}

public class NoticeMsgResult
{
    public string title {get;set;}
    public string msg {get;set;}
    public string command{get;set;}
}

public class EventQueueObject{
    public string type;
    public string param;
}

public class PVPScore
{
    public int score {get;set;}
    public int oldScore {get;set;}
}

public class ItemDataObject
{
    public int id {get;set;}
    public string name{get;set;}
    public int type {get;set;}

    public int rare {get;set;}
    public int basicValue {get;set;}
    public List<int> effectType{get;set;}
}


public class RaidDataObject{
    public int id;
    public int basePoint;
    public int hostBonus;
}

public class RaidPoint{
    public int point;
    public int rank;
}


/// <summary>
/// User紀錄設定檔
/// </summary>
public class UserDataObject
{
    /// <summary>
    /// Fields without accessors sit beside properties, and both hold server-saved user state.
    /// </summary>
    public RaidPoint raidPoint;
    public int loginRewardCounter;

    public AvatarRef avatar { get; set; }
    public UserRef user { get; set; }
    public int gem { get; set; }
    public int gold { get; set; }
    public int karma { get; set; }
    public string guild { get; set; }
    public int loses { get; set; }
    public int ranking { get; set; }
    public List<UnitObject> units { get; set; }
	
    /// <summary>
    /// 沒有實際意義
    /// </summary>
    public int unitCap { get; set; }
    public Dictionary<string, List<int>> team { get; set; }
	
    /// <summary>
    /// 沒有實際意義
    /// </summary>
    public int teamCap { get; set; }
    public int teamCurrent { get; set; }

    // 目前的隊伍資料，若資料異常則回傳NULL
    public List<int> GetTeamList(int index = -1)
    {
        // Omitting index, or passing -1, selects the current team.
        if (index == -1) index = teamCurrent;
        if (team == null) return null;
        if (team.Count == 0) return null;
        List<int> teamList;
        team.TryGetValue("t"+index, out teamList);
        // A missing key in a non-empty team map gets an empty list, and that list is stored in
        // team, so changes the caller makes to the returned list persist. For example, with
        // teamCurrent 2 and no "t2" entry, a new "t2" list is added.
        if (teamList == null)
        {
            team["t"+index] = new List<int>();
            teamList = team["t"+index];
        }
        return teamList;
    }

    /// <summary>
    /// Returns the id of the first owned unit that is the player's main unit, or -1 if none is
    /// owned.
    /// </summary>
    public static int GetMainUnitID(UserDataObject userData)
    {
        // 雲端升級可能沒有 json 的 emtpy list，進入遊戲useData 被清空。
        foreach (UnitObject u in userData.units)
            if (UnitDataObject.IsMyMainUnit(u.id))
                return u.id;
        return -1;
    }

    public static void CorrectTeamData(UserDataObject userData)
    {
        // Any empty team gets the main unit's id appended, which is -1 when no main unit is owned.
        foreach (KeyValuePair<string, List<int>> pair in userData.team)
        {
            if (pair.Value.Count == 0)
                pair.Value.Add(GetMainUnitID(userData));
        }
    }

    public int wins { get; set; }
    public string objectId { get; set; }
    public string createdAt { get; set; }
    public string updatedAt { get; set; }
	
    /// <summary>
    /// 沒有實際意義
    /// </summary>
    public int room { get; set; }
    /// <summary>
    /// AP is kept as text and parsed as a double on every read and write.
    /// </summary>
    public string AP { get; set; }
    public long lastAPUpdate { get; set; }

    /// <summary>
    /// 回傳上次被server端記錄了AP時的日期。
    /// 影響角色生命值的回復速度
    /// 暫時不需使用，不納入開發
    /// </summary>
    /// <returns></returns>
    public DateTime GetTimeFromAPUpdate()
    {
        return DateTime.Now;
    }

    public List<string> friends { get; set; }
    public int friendCap { get; set; }

    public class AllyCoolDownSecObject
    {
        public string allyUID;
        public long sec;
    }
    public List<AllyCoolDownSecObject> allyCoolDownSecs { get; set; }

    public List<ObjectContainer> items { get; set; }
    public List<ObjectContainer> skills { get; set; }
    public List<SkillObject> skillObjs { get; set; }
    public StageCache stageCache { get; set; }
    public string publicID { get; set; }
    public string UID { get; set; }
    public List<EventQueueObject> eventQueue {get;set;}
    
    /// <summary>
    /// 日常Quest指標
    /// </summary>
    public Dictionary<string, int> questProgress { get; set; }
    
    /// <summary>
    /// PVE過關指標
    /// </summary>
    public Dictionary<string, int[]> questComplete { get; set; }
    public List<UnitLibraryObj> unitsLibrary { get; set; }
    public string clubEndDate { get; set; }
    public string clubLastGetTime { get; set; }

    // User的 collection 之前已經複製的欄目
    public static string[] GetIgnoreCollectionNames(string[] neededNames)
    {
        // Starts from 12 collection names and drops each one listed in neededNames; needed names
        // that aren't in the list change nothing. Passing {"Gold", "Gem"} returns the other 10.
        List<string> ign = new List<string>();

        ign.Add("Guild");
        ign.Add("PVP");
        ign.Add("Stage");
        ign.Add("Item");
        ign.Add("Team");
        ign.Add("Units");
        ign.Add("Skills");
        ign.Add("Gold");
        ign.Add("Gem");
        ign.Add("Friends");
        ign.Add("UserData");
        ign.Add("LotteryProbability");

        // 不忽略需要的欄目
        foreach (string name in neededNames)
            ign.Remove(name);

        return ign.ToArray();
    }

    static public int GetMaxAPFromLevel(int level)
    {
        LevelInfoObject levelData = ClientData.GetLevelInfo(level);
        return levelData.apLimit;
    }

    public int GetAP()
    {
        // A missing or unparsable AP string leaves myAP at 0, and the value is truncated, so
        // "12.7" reads as 12.
        double myAP = 0.0f;
        double.TryParse(AP, out myAP);
        return (int)myAP;
    }

    public int GetAPMax()
    {
        // The AP cap follows the highest level among main units, with a floor of level 1 when none
        // is found; GetLv also refreshes each unit's lv.
        int unitLevel = 1;
        for (int i = 0; i < units.Count; i++)
        {
            if (UnitDataObject.IsMyMainUnit(units[i].id))
                unitLevel = Mathf.Max(unitLevel, units[i].GetLv());
        }
        return GetMaxAPFromLevel(unitLevel);
    }

    public void AddAP(int n)
    {
        // Parses, adds n and writes back as text, so an unparsable AP is treated as 0 before
        // adding.
        double myAP = 0.0f;
        double.TryParse(AP, out myAP);
        myAP += n;
        AP = myAP.ToString();
    }

    public UnitObject GetLeader()
    {
        // The leader is the unit whose id is first in the current team; an empty or missing team,
        // or an id not in units, gives null.
        var teamList = GetTeamList();
        if (teamList == null) return null;
        if (teamList.Count <= 0) return null;
        for (int i = 0; i < units.Count; i++)
        {
            if (units[i].id == teamList[0])
            {
                return units[i];
            }
        }
        return null;
    }

    public UnitObject GetUnitObjByID(int unitID)
    {
        for (int i=0; i<units.Count; i++)
        {
            if (units[i].id == unitID)
                return units[i];
        }
        return null;
    }

    /// <summary>
    /// 取得目前道具數量
    /// </summary>
    /// <param name="id">依據id值取得道具數量</param>
    /// <returns>回傳數字</returns>
    public int GetItemCount(int id)
    {
        // The first matching container wins, and a missing id counts as 0.
        for(int i=0; i<items.Count; i++)
        {
            if (items[i].id == id)
                return items[i].num;
        }
        return 0;
    }

    /// <summary>
    /// 取得目前技能數量
    /// </summary>
    /// <param name="id">依據id值取得技能數量</param>
    /// <returns>回傳數字</returns>
    public int GetSkillCount(int id)
    {
        for (int i = 0; i < skills.Count; i++)
        {
            if (skills[i].id == id)
                return skills[i].num;
        }
        return 0;
    }

    public UnitLibraryObj GetUnitLibraryObjByID(int unitID)
    {
        for (int i = 0; i < unitsLibrary.Count; i++)
        {
            if (unitsLibrary[i].id == unitID)
                return unitsLibrary[i];
        }
        return null;
    }

    /// <summary>
    /// Built once on first use and shared by every caller, mapping displayed property captions to
    /// property keys.
    /// </summary>
    private static Dictionary<string, string> propertyKeyRevMap = null;
    /// <summary>
    /// This field holds the dictionary's struct enumerator, and MoveNext on the field updates it in
    /// place, which is how position is kept between calls.
    /// </summary>
    private static Dictionary<string, string>.Enumerator propertyKeyIter;

    /// <summary>
    /// Advances the shared iterator and returns the next property key; past the last entry it
    /// restarts and returns the first, so repeated calls cycle.
    /// </summary>
    public static string GetNextPropStr()
    {
        if (propertyKeyRevMap == null)
            GetPropStrFromCap(string.Empty);

        if (!propertyKeyIter.MoveNext())
        {
            propertyKeyIter = propertyKeyRevMap.GetEnumerator();
            propertyKeyIter.MoveNext();
        }
        return propertyKeyIter.Current.Value;
    }

    public static string PropStrReset()
    {
        if (propertyKeyRevMap == null)
            GetPropStrFromCap(string.Empty);
        // Restarts the shared cycle and returns the first property key.
        propertyKeyIter = propertyKeyRevMap.GetEnumerator();
        propertyKeyIter.MoveNext();
        return propertyKeyIter.Current.Value;
    }

    public static string GetPropStrFromCap(string cap)
    {
        if (propertyKeyRevMap == null)
        {
            // Logs an error when the caption language isn't "cht" but still builds the map from
            // these captions.
            if (Caption.Get("LanguageVersion") != "cht")
            {
                Debug.LogError("Whoa whoa whoa!!");
            }
            List<string> propertyKeyCHT = new List<string>();
            propertyKeyCHT.Add("入手順序");
            propertyKeyCHT.Add("等級");
            propertyKeyCHT.Add("職業");
            propertyKeyCHT.Add("屬性");
            propertyKeyCHT.Add("迴避");
            propertyKeyCHT.Add("防禦");
            propertyKeyCHT.Add("命中");
            propertyKeyCHT.Add("爆擊");
            propertyKeyCHT.Add("極限解除");
            propertyKeyCHT.Add("移動類型");

            // The first ten captions are mapped through the language loader, and the last four are
            // added directly with their keys; Add throws if a caption is already present.
            propertyKeyRevMap = LanguageLoader.GetInstance().GenerateRevMap(propertyKeyCHT);
            propertyKeyRevMap.Add("攻擊", "Attack");
            propertyKeyRevMap.Add("魔力", "MagicPower");
            propertyKeyRevMap.Add("移動力", "Move");
            propertyKeyRevMap.Add("HP", "HP");
            propertyKeyIter = propertyKeyRevMap.GetEnumerator();
        }

        string cht = string.Empty;
        // TryGetValue sets cht to null when cap isn't a known caption, so unknown captions return
        // null, not an empty string.
        propertyKeyRevMap.TryGetValue(cap, out cht);

        // all values are caption traslated
        return cht;
    }

    /// <summary>
    /// 關卡是否有破
    /// </summary>
    /// <param name="areaID">區域</param>
    /// <param name="stageID">關卡</param>
    /// <param name="diff">難度，-1: 表示只要有破過都為true</param>
    /// <returns>過者回傳true</returns>
    public bool QuestPassed(int areaID, int stageID, int diff = -1)
    {
        // Out-of-range areas, stages or difficulties, and a missing clear table, all count as not
        // passed.
        if (areaID < 0 || stageID < 0 || diff < -1 || diff > 4 || questComplete==null)//例：areaID = -2 或stageID = -10 天哪
            return false;

        int[] questResult = null;
        bool hasResult = questComplete != null && 
                         questComplete.TryGetValue(areaID.ToString(), out questResult) &&
                         questResult.Length > stageID;

        if (hasResult)
        {
            // Each stage entry is a bitmask with bit n set once difficulty n is cleared: 5 (binary
            // 101) passes difficulties 0 and 2, fails 1, and counts as passed for -1 since it is
            // non-zero.
            int checkValue = questResult[stageID];
            if (diff == -1)
                return questResult[stageID] != 0;
            else if (((1 << diff) & checkValue) != 0)
                return true;
        }
        return false;
    }

    /// <summary>
    /// For each current team member, every non-fixed skill slot owned below checkMin is topped up
    /// to supplyMin. The first entry for a skill wins. Skills not sold for Gold are then dropped.
    /// Returns null when there is no team.
    /// </summary>
    public Dictionary<int, int> CheckSkillPossessed(int checkMin, int supplyMin){
        Dictionary<int, int> purchaseSkills = new Dictionary<int, int>();
        List<int> TeamList = GetTeamList();
        if(TeamList == null) return null;

        foreach(int uID in TeamList){
            var udo = ClientData.GetUnitData(uID);
            var uo = GetUnitObjByID(uID);

            if(udo == null || uo == null) continue;
            
            // A slot counts as fixed when the static unit has more fixed skills than the slot's
            // index, so with two fixed skills only skill3 is checked.
            int skillPurchaseNum = needSupplySkill(checkMin, supplyMin, uo.skill1, 
                        udo.fixedSkill.Count > 0);
            if(skillPurchaseNum > 0 && !purchaseSkills.ContainsKey(uo.skill1)){
                    purchaseSkills.Add(uo.skill1, skillPurchaseNum);
            }


            skillPurchaseNum = needSupplySkill(checkMin, supplyMin, uo.skill2,
                        udo.fixedSkill.Count > 1);
            if(skillPurchaseNum > 0 && !purchaseSkills.ContainsKey(uo.skill2)){
                    purchaseSkills.Add(uo.skill2, skillPurchaseNum);
            }

           

            skillPurchaseNum = needSupplySkill(checkMin, supplyMin, uo.skill3,
                        udo.fixedSkill.Count > 2);

            if(skillPurchaseNum > 0 && !purchaseSkills.ContainsKey(uo.skill3)){
                    purchaseSkills.Add(uo.skill3, skillPurchaseNum);
            }

            
        }

        //刪除寶石補充不了的技能列表

        List<int> delSkillKeys = new List<int>();

        // Keys are gathered first and removed in a second loop, because removing from a dictionary
        // while enumerating it throws.
        foreach(var skillID in purchaseSkills){

            var ShopItem = ClientData.instance.GetShopContent(ShopItemType.Skill, skillID.Key);

            if(ShopItem == null || ShopItem.currency != GameCurrency.Gold)
                delSkillKeys.Add(skillID.Key);

        }

        foreach(int key in delSkillKeys){
            purchaseSkills.Remove(key);
        }


        return purchaseSkills;
    }

    //return how many skill we need supply by spend a gem.
    public static int needSupplySkill(int checkMin, int supplyMin, int sID, bool isFixed){
        // Returns -1 for a negative skill id, a fixed slot, or when at least checkMin are already
        // owned; otherwise supplyMin minus owned, so checkMin 1, supplyMin 3 and none owned gives
        // 3.
        int ret = -1;
        if(sID >= 0 && !isFixed)
        {

            int skillNum = ClientData.instance.GetSkillNum(sID);

            if(skillNum < checkMin){
                ret = supplyMin - skillNum;
                
            }
        }
        return ret;
    }
}
