/*
 * Holds the client's game state as a lazily created singleton: static master data parsed from JSON
 * text assets, the player's data, and caches filled by server calls. The first read of instance
 * runs the constructor, which parses every static table through SetupMasterData unless the global
 * config sets isLocalStaticData to a value other than "true". The static lookup methods then scan
 * those arrays one by one and return null or a sentinel when nothing matches. Server-facing
 * methods are coroutines that step through ServerUtil.RESTCall and then deserialize the result
 * with LitJson, either into instance fields or into callbacks. Server time is estimated from one
 * synced value plus elapsed real time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using System.Security.Cryptography;

public class ClientData
{
	/// <summary>
	/// Private so the only way to get an object is the instance property. Master data loads when
	/// the key is absent or equals "true"; any other value leaves every static table null until
	/// SetupMasterData is called.
	/// </summary>
	private ClientData ()
	{
		if (!SystemConfig.instance.global.ContainsKey ("isLocalStaticData") || SystemConfig.instance.global ["isLocalStaticData"] == "true") {
			SetupMasterData ();
		}
	}

	/// <summary>
	/// Static lists shared by all callers; GetDailyRewardList treats a non-empty loginRewards as
	/// already loaded and does not refetch it.
	/// </summary>
	public static List<LoginRewardObject> loginRewards = new List<LoginRewardObject> ();
	public static List<BillInventoryObject> billInventories = new List<BillInventoryObject> ();

	/// <summary>
	/// Picks the atlas prefab for a card by groups of ten ids. For example, id 23 gives set 23 / 10
	/// + 1 = 3 and loads "Unit/_builtin/Card/Prefab_Set3", while ids 0 to 9 share set 1. Returns
	/// null and logs the path when the asset does not load.
	/// </summary>
	public static UIAtlas GetCardAtlas (int id)
	{
		int set = id / 10 + 1;

		GameObject prefab_set = AssetManager.GetInstance ().LoadAsset ("Unit/_builtin/Card/" + "Prefab_Set" + set, null) as GameObject;
		if (prefab_set == null) {
			Debug.Log ("[GetCardAtlas] Null with: " + "Unit/_builtin/Card/Prefab_Set" + set);
			return null;
		}

		UIAtlas tmp = prefab_set.GetComponent <UIAtlas> ();

		return tmp;
	}

	static ClientData _instance;

	/// <summary>
	/// Creates the object on first access, so that first read also pays for parsing all master data
	/// in the constructor. There is no locking, so first access is expected on a single thread.
	/// </summary>
	public static ClientData instance {
		get {
			if (_instance == null) {
				_instance = new ClientData ();
			}

			return _instance;
		}
	}

	public LocalDataCacheObject LocalDataCache;

	public string TransferID;
	public AvatarObject AvatarData;
	public UserDataObject UserData;
	public SocketUtil.RoomObject raidCache { get; set;}
	public UserDataObject[] FetchUserDataCache;
	public AvatarObject[] FetchAvatarCache;
	/// <summary>
	/// Keyed by the region id passed to AcquireRaidData; an entry is written only when the server
	/// returns a non-empty array.
	/// </summary>
	public Dictionary<int, RaidDataObject[]> raidDataList = new Dictionary<int, RaidDataObject[]> ();

	public List<UserDataObject> friendUserDataCache;
	public List<AvatarObject> friendAvatarCache;

	public List<UserDataObject> raidUserDataCache;
	public List<AvatarObject> raidAvatarCache;
	public List<RaidBuff> raidBuffs { get; set;}
	public List<RaidBuffCache> raidBuffInfoCaches;

	public UserDataObject allyUserCache;
	public AvatarObject allyAvatarCache;

	public List<AvatarObject> PvPAvatarData;
	public List<RankingObject> PvPRankingDataList;
	public int PvPRankingObjIndex = -1;
	public int PvPAvatarObjIndex = -1;
	public PVPScore pvpScore;

	public List<GiftsListsObject> giftslistsObj;

	public List<LotteryListObject> lotteryListObject;

	public string saveString = string.Empty;


	private string _cacheBetaCode;
	/// <summary>
	/// The setter writes a log line on every assignment, including null.
	/// </summary>
	public string cacheBetaCode {
		get {
			return _cacheBetaCode;
		}
		set {
			_cacheBetaCode = value;

			Debug.Log ("set beta code" + value);
		}
	}
	/// <summary>
	/// Local options stored as JSON under the name "SystemSetting". The constructor supplies the
	/// defaults used when nothing is saved: volumes 100, 75 and 50, push enabled, and
	/// isEnableLocalPush left false.
	/// </summary>
	public class SystemSetting
	{
		public SystemSetting ()
		{
			Volumn_Background = 100;
			Volumn_System = 75;
			Volumn_CV = 50;

			PushID = null;
			isPushSetToServer = true;
			isEnablePush = true;
		}

		public int Volumn_Background { get; set; }

		public int Volumn_System { get; set; }

		public int Volumn_CV { get; set; }

		public string PushID { get; set; }

		public bool isPushSetToServer { get; set; }

		public bool isEnablePush { get; set; }

		public bool isEnableLocalPush { get; set; }
	}

	public class LoginRewardObject
	{
		public int id;
		public int type;
		public int amount;

		public LoginRewardObject ()
		{
		}
	}

	public class BillInventoryObject
	{
		public string id;
		public float price;

		public BillInventoryObject ()
		{
		}
	}

	/// <summary>
	/// Requests raid data for one area and stores it under regionID. A failed call or an empty
	/// array leaves any earlier entry for that region untouched. Inner yields are forwarded so
	/// waits inside RESTCall still take effect.
	/// </summary>
	static public IEnumerator AcquireRaidData (int regionID)
	{
		Dictionary<string, object> param = new Dictionary<string, object> ();
		param.Add ("areaID", regionID);

		ServerResponseObject sro = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("GetRaidData", param, sro);
		while (iter.MoveNext()) {
			yield return iter.Current;
		}
		if (!sro.IsFailed) {
			RaidDataObject[] raidData = JsonMapper.ToObject<RaidDataObject[]> (sro.Result);
			if (raidData.Length > 0) {
				instance.raidDataList[regionID] = raidData;
				Debug.Log ("set raid data " + regionID);
			}
		}
	}

	SystemSetting _systemSetting = null;

	/// <summary>
	/// Loads once from local storage and caches the result. If the stored JSON gives null, a
	/// default SystemSetting is used instead. Later edits change the cached object, and they
	/// persist only through SaveSystemSetting.
	/// </summary>
	public SystemSetting systemSetting {
		get {
			if (_systemSetting == null) {
				SystemSetting ss = JsonMapper.ToObject<SystemSetting> (LocalFileHandler.instance.Load ("SystemSetting"));

				if (ss == null)
					ss = new SystemSetting ();

				_systemSetting = ss;
			}

			return _systemSetting;
		}
	}

	[Serializable]
	public class PushDataObject
	{
		public PushDataObject ()
		{
		}

		public string PushID { get; set; }

		public bool isPushSetToServer { get; set; }

		public bool isEnablePush { get; set; }
	}

	public PushDataObject pushDataObject;

	[Serializable]
	public class ClientInfo
	{
		public string fileurl;
		public string ca_server_address;
		public string ca_server_port;
		public string game_server_version;
		public string appstore;
		public string googleplay;

		public ClientInfo ()
		{
		}
	}

	public ClientInfo clientInfo;

	public delegate bool ActivityDataObjectPred (ActivityDataObject obj);

	/// <summary>
	/// Returns the first activity in list order that matches pred, or null when activityData is
	/// unset or nothing matches.
	/// </summary>
	public ActivityDataObject GetActivityDataObject (ActivityDataObjectPred pred)
	{
		if (this.activityData == null)
			return null;

		for (int i = 0; i < this.activityData.Count; i++) {
			if (pred (this.activityData [i])) {
				return this.activityData [i];
			}
		}

		return null;
	}

	public List<ActivityDataObject> activityData;

	[Serializable]
	public class ActivityDataObject
	{
		public ActivityDataObject ()
		{
		}

		public string type { get; set; }

		public int value { get; set; }

		public string startTime { get; set; }

		public int duration { get; set; }

		public List<SatgeObject> stage { get; set; }

		public List<int> lottery { get; set;}

		public class SatgeObject
		{
			public SatgeObject ()
			{
			}

			public int region { get; set; }

			public List<int> ids { get; set; }
		}
	}

	
	public SpellObject[] StaticSpellData;
	public MarqueeInfo[] marqueeInfos;
	public ActivityInfo[] activityInfos;


    /// <summary>
    /// Together with lastSyncTime, this holds the base for GetApproxServerTime; -1 marks that no
    /// sync has finished yet.
    /// </summary>
    static DateTime syncedTime;
    static float lastSyncTime = -1;

	public ShopItem[] shopContent;
	public ShopItem[] kpShopContent;
	public ShopItem[] shopTradeContent;

	private RaidBuffObject[] StaticRaidBuffData;
	private LevelInfoObject[] StaticLevelInfoData;
	private List<RewardInfo> StaticRewardList;
	private SkillLevelInfoObj[] StaticSkillLevelInfoData;
	private UnitPromotionObject[] StaticUnitPromotionData;
	private UnitDataObject[] StaticUnitData;
	private UnitDataObject[] StaticPropsData;
	private MasterDataSwitcher StaticMasterData;
	private Dictionary<string, int> StaticBattleRate;

	public ItemDataObject[] staticItemData;

	public Dictionary<string, string> StaticRuleConfig;

	public static AvatarColors avatarColors;

	[Serializable]
	public class Animation
	{
		public Animation ()
		{
		}

		public string attack { get; set; }

		public string idle { get; set; }

		public string wound { get; set; }

		public string skill { get; set; }

		public string run { get; set; }

		public string walk { get; set; }

		public string attack2 { get; set; }

		public string cast { get; set; }

		public string casting { get; set; }

		public string block { get; set; }

		public string dodge { get; set; }

		public string jump { get; set; }

		public string dead { get; set; }
	}

	[Serializable]
	public class Sfx
	{
		public Sfx ()
		{
		}

		public string fall { get; set; }

		public string step { get; set; }

		public string jump { get; set; }

		public string hit { get; set; }

		public string whoop { get; set; }

		public string critical { get; set; }

		public string block { get; set; }
	}

	[Serializable]
	public class ClassConfig
	{
		public ClassConfig ()
		{
		}

        public int id { get; set; }
		public string name { get; set; }

		public Dictionary<string, string> animation { get; set; }

		public Sfx sfx { get; set; }
	}

	public ClassObject[] StaticClassData;
	public ClassConfig[] StaticClassConfigData;
	public ClassConfig[] StaticMountConfigData;
	public ClassConfig ClassConfigBase;

	public Dictionary<string, string> webAnnoURLs;

	public List<string> loadingTips;

	public class MasterDataSwitcher
	{
		public MasterDataSwitcher ()
		{
		}

		public string game_server_address { get; set; }

		public bool canUseCoupons { get; set; }

		public bool canUseInvitation { get; set; }

		public bool lotteryPickUpToken{ get; set; }

		public Dictionary<string, bool> homeButtonSwitch { get; set; }
	}

	public enum EQUIP_SORTING_KEY { Seniority, ID, UnitElem }

	public class ShopItem
	{
		public ShopItem ()
		{
		}

		public int id { get; set; }

		public ShopItemType type { get; set; }

		public GameCurrency currency { get; set; }

		public int price { get; set; }

		/// <summary>
		/// Both default to -1 and keep that value when the deserialized data does not set them.
		/// </summary>
		public int priceType = -1;
		public int priceID = -1;
	}

	/// <summary>
	/// Parses each static table from its text asset in a fixed order. ClassConfigBase is taken last
	/// because GetClassConfig needs StaticClassConfigData, which is filled earlier in this method.
	/// Parse errors from JsonMapper are not caught here, so a bad asset stops the method at that
	/// table.
	/// </summary>
	public void SetupMasterData ()
	{
		string txt;
		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/Unit.txt");
		StaticUnitData = JsonMapper.ToObject<UnitDataObject[]> (txt);

		// Unit entries with size 0, which is likely when the field is left out of the JSON, are
		// set to 1, so every unit has a size of at least 1.
		for (int i = 0, loop = StaticUnitData.Length; i < loop; i++) {
			if (StaticUnitData [i].size == 0)
				StaticUnitData [i].size = 1;
		}

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/RaidBuffInfo.txt");
		StaticRaidBuffData = JsonMapper.ToObject<RaidBuffObject[]> (txt);


		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/UnitPromotion.txt");
		StaticUnitPromotionData = JsonMapper.ToObject<UnitPromotionObject[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/LevelInfo.txt");
		StaticLevelInfoData = JsonMapper.ToObject<LevelInfoObject[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/QuestData/RewardInfo.txt");
		StaticRewardList = JsonMapper.ToObject<List<RewardInfo>> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/SkillLevelInfo.txt");
		StaticSkillLevelInfoData = JsonMapper.ToObject<SkillLevelInfoObj[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/Props.txt");
		StaticPropsData = JsonMapper.ToObject<UnitDataObject[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/Spellbook.txt");
		StaticSpellData = JsonMapper.ToObject<SpellObject[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/Class.txt");
		StaticClassData = JsonMapper.ToObject<ClassObject[]> (txt);
		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/ClassConfig.txt");
		StaticClassConfigData = JsonMapper.ToObject<ClassConfig[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/MountConfig.txt");
		StaticMountConfigData = JsonMapper.ToObject<ClassConfig[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/RuleConfig.txt");
		StaticRuleConfig = JsonMapper.ToObject<Dictionary<string, string>> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/Item.txt");
		staticItemData = JsonMapper.ToObject<ItemDataObject[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/MarqueeInfo.txt");
		marqueeInfos = JsonMapper.ToObject<MarqueeInfo[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/ActivityInfo.txt");
		activityInfos = JsonMapper.ToObject<ActivityInfo[]> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/AvatarColors.txt");
		avatarColors = JsonMapper.ToObject<AvatarColors> (txt);


		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/WebDomain.txt");
		webAnnoURLs = JsonMapper.ToObject<Dictionary<string, string>> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/LoadingTips.txt");
		loadingTips = JsonMapper.ToObject<List<string>> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/MasterDataSwitcher.txt");
		StaticMasterData = JsonMapper.ToObject<MasterDataSwitcher> (txt);

		txt = AssetManager.GetInstance ().LoadTXT ("StaticData/BattleRate.txt");
		StaticBattleRate = JsonMapper.ToObject<Dictionary<string, int>> (txt);

		ClassConfigBase = GetClassConfig (0);
	}

	public IEnumerator Sync ()
	{
		yield return null;
	}

	#region static data connection

	public static RaidBuffObject[] GetRaidBuffObject ()
	{
		return instance.StaticRaidBuffData;
	}

	/// <summary>
	/// Linear search by id, returning the first match or null. It reads StaticRaidBuffData without
	/// a null check, so master data must already be loaded.
	/// </summary>
	public static RaidBuffObject GetRaidBuffObject (int id)
	{
		foreach (var raidBuff in instance.StaticRaidBuffData) {
			if (raidBuff.id == id) {
				return raidBuff;
			}
		}
		return null;
	}

	/// <summary>
	/// Levels are 1-based: level 1 reads element 0. Level 0 or a level past the table's end throws
	/// IndexOutOfRangeException.
	/// </summary>
	public static LevelInfoObject GetLevelInfo (int level)
	{
		return instance.StaticLevelInfoData [level - 1];
	}

	public static RewardInfo GetRewardInfo (int id)
	{
		return instance.StaticRewardList.Find (x => x.id == id);
	}

	public static SkillLevelInfoObj GetSkillLevelInfo (int level)
	{
		// Out-of-range levels are pinned to 1..10 before indexing. For example, 0 reads element 0
		// and 15 reads element 9, so the table needs at least ten entries.
		level = Mathf.Clamp (level, 1, 10);
		return instance.StaticSkillLevelInfoData [level - 1];
	}

	public static UnitPromotionObject GetPromotionObject (int unitID)
	{
		foreach (var promotion in instance.StaticUnitPromotionData) {
			if (promotion.id == unitID) {
				return promotion;
			}
		}
		return null;
	}

	public static UnitDataObject[] GetUnitDataList ()
	{
		return instance.StaticUnitData;
	}

	/// <summary>
	/// True for ids below 3000 or from 5000 upward. For example, 2999 and 5000 give true, while
	/// 3000 and 4999 give false.
	/// </summary>
	public static bool IsRecruitableUnitID(int id) {
		return (3000 > id ||id >= 5000);
	}

	/// <summary>
	/// Negative ids and an unloaded table both return null before the scan starts. Otherwise it
	/// returns the first unit with a matching id.
	/// </summary>
	public static UnitDataObject GetUnitData (int ID)
	{
        if (instance.StaticUnitData == null)
            return null;

        if (ID < 0)
            return null;

		for (int i = 0; i < instance.StaticUnitData.Length; i++) {

			if (instance.StaticUnitData [i].id == ID) {
				return instance.StaticUnitData [i];
			}

		}
		return null;
	}

	public static UnitDataObject GetPropData (int ID)
	{
		if (instance.StaticPropsData == null)
			return null;

        for (int i = 0; i < instance.StaticPropsData.Length; i++) {

			if (instance.StaticPropsData [i].id == ID) {
				return instance.StaticPropsData [i];
			}

		}
		return null;
	}

	
	public static MasterDataSwitcher GetMasterData ()
	{
		if (instance.StaticMasterData == null) {
			return null;
		}

		return instance.StaticMasterData;
	}

	/// <summary>
	/// Returns -1 when the table is not loaded or the key is absent, so callers must not read -1 as
	/// a real rate.
	/// </summary>
	public static int GetBattleRate (string key)
	{
		if (instance.StaticBattleRate != null) {
			if (instance.StaticBattleRate.ContainsKey (key)) {
				return instance.StaticBattleRate [key];
			}
		}

		return -1;
	}

	/// <summary>
	/// Looks up a spell by its id field, while GetSpellDataWithIdx takes an array position; the two
	/// agree only when ids match positions.
	/// </summary>
	public SpellObject GetSpellDataWithID (int id)
	{
		if (StaticSpellData == null)
			return null;

		for (int i = 0; i < StaticSpellData.Length; i++) {

			if (StaticSpellData [i].id == id) {
				return StaticSpellData [i];
			}

		}
		return null;
	}

	public SpellObject GetSpellDataWithIdx (int idx)
	{
		if (StaticSpellData == null)
			return null;

		// Bounds check, so any position outside the array gives null instead of an exception.
		if (idx < 0 || idx >= StaticSpellData.Length)
			return null;

		return StaticSpellData [idx];
	}

	public void SaveSystemSetting ()
	{
		// Reads through the systemSetting property, so if nothing has been read yet, it loads or
		// creates the settings first and saves those.
		LocalFileHandler.instance.Save (JsonMapper.ToJson (systemSetting), "SystemSetting");
	}

	/// <summary>
	/// Returns the first entry whose type and id both match. The KP and trade variants below do the
	/// same over their own arrays.
	/// </summary>
	public ShopItem GetShopContent (ShopItemType type, int id)
	{
		if (shopContent == null)
			return null;

		foreach (var item in shopContent) {
			if (item.type == type && item.id == id)
				return item;
		}

		return null;
	}

	public ShopItem GetKPShopContent (ShopItemType type, int id)
	{
		if (kpShopContent == null)
			return null;
		
		foreach (var item in kpShopContent) {
			if (item.type == type && item.id == id)
				return item;
		}
		
		return null;
	}

	public ShopItem GetShopTradeContent (ShopItemType type, int id)
	{
		if (shopTradeContent == null)
			return null;

		foreach (var item in shopTradeContent) {
			if (item.type == type && item.id == id)
				return item;
		}

		return null;
	}

	/// <summary>
	/// Guard so only one QueryServerTime coroutine does the request at a time. Others started while
	/// it is set exit at once.
	/// </summary>
	static bool syncingTime = false;

	/// <summary>
	/// Returns the synced time plus seconds of real time since the sync. When no sync has finished
	/// or forceSync is set, it starts a new query and adds no offset. After more than 1800 seconds
	/// it also starts a query and drops the offset. The query runs as a coroutine, so the value
	/// returned in this call is still the previous syncedTime.
	/// </summary>
	public static DateTime GetApproxServerTime (bool forceSync = false)
	{
        float deltaSec = 0;
        if (lastSyncTime < 0 || forceSync == true) {
            BlockSyncServerTime();
        }
        else {
            deltaSec = Time.realtimeSinceStartup - lastSyncTime;
        }

        if (deltaSec > 30 * 60) {
            BlockSyncServerTime();
            deltaSec = 0;
        }

        return syncedTime.AddSeconds(deltaSec);
	}

    static void SyncServerTime()
    {
        CoroutineHub.GetInstance().StartCoroutine(QueryServerTime());
    }

    static void BlockSyncServerTime()
    {
        SyncServerTime();
    }

	/// <summary>
	/// Requests the server time with an empty UID. On failure it falls back to DateTime.UtcNow. On
	/// success the response is parsed as whole seconds and added to a base of 1970-01-01 08:00.
	/// lastSyncTime is set in both cases, which stops GetApproxServerTime from asking again until
	/// the next 30-minute window.
	/// </summary>
	static IEnumerator QueryServerTime ()
	{
		if (syncingTime)
			yield break;

		syncingTime = true;

		Dictionary<string, object> param = new Dictionary<string, object> ();
		param.Add ("UID", string.Empty);

		ServerResponseObject SRO = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("GetServerTime", param, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		// The flag is cleared before the result is parsed, so a long.Parse exception does not
		// leave it stuck on.
		syncingTime = false;

		if (SRO.IsFailed) {
			Debug.LogWarning ("Failed to get server time. Use local system time instead.");
			syncedTime = DateTime.UtcNow;
		} else {
			long sec = long.Parse (SRO.Result);
			syncedTime = new DateTime (1970, 1, 1, 8, 0, 0).AddMilliseconds (sec * 1000);
		}

		lastSyncTime = Time.realtimeSinceStartup;
	}

	// pvp score
	public IEnumerator GetPvPList ()
	{

		Dictionary<string, object> param = new Dictionary<string, object> ();
		int totalLv = 0;
		// Team entries are unit ids. Each one adds the lv of the first owned unit with that id,
		// and missing units add nothing. For example, team [5, 7] with owned units lv 10 and 12
		// sends totalLevel 22.
		List<int> team = UserData.GetTeamList (-1);
		if (team == null) {
			Debug.LogError ("Bad user data:" + UserData.UID);
			yield break;
		}
		for (int i = 0; i < UserData.GetTeamList (-1).Count; i++) {
			for (int j = 0; j < UserData.units.Count; j++) {
				if (UserData.units [j].id == team [i]) {
					totalLv += UserData.units [j].lv;
					break;
				}
			}
		}

		param.Add ("UID", UserData.UID);
		param.Add ("totalLevel", totalLv);
		ServerResponseObject SRO = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("GetPVPList", param, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		// Check server response
		if (SRO.IsFailed) {
			Debug.LogWarning ("Failed to get PvP list!!!");
			yield break;
		}

		// The ranking list is replaced before avatars are fetched. If the avatar call fails,
		// PvPAvatarData keeps its earlier contents and may not match the new rankings.
		PvPRankingDataList = JsonMapper.ToObject<List<RankingObject>> (SRO.Result);

		List<string> idList = new List<string> ();

		for (int i = 0; i < PvPRankingDataList.Count; i++) {
			idList.Add (PvPRankingDataList [i].UID);
		}

		SRO = new ServerResponseObject ();
		iter = FetchAvatar (idList, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		if (!SRO.IsFailed) {
			if (FetchAvatarCache != null) {
                // Copies into a new list, because the next FetchAvatar call resets
                // FetchAvatarCache to null.
                PvPAvatarData = new List<AvatarObject>(FetchAvatarCache);
			}
		}
	}

	public IEnumerator GetPvPScore ()
	{
		Dictionary<string, object> param = new Dictionary<string, object> ();
		param.Add ("UID", UserData.UID);
		

		ServerResponseObject SRO = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("GetPvPScore", param, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		// Check server response
		if (SRO.IsFailed) {
			Debug.LogWarning ("Failed to get PvP score!!!");
			yield break;
		}
		pvpScore = JsonMapper.ToObject<PVPScore> (SRO.Result);
	}

	/// <summary>
	/// Sends the ids as parameters f0, f1, and so on. The cache is cleared first, so after a failed
	/// call it reads null. On success it starts preloading the users' images and polls every 0.08 s
	/// until AssetManager reports done. In lobby mode it opens the progress window once progress is
	/// strictly between 0 and 1 and no window is open.
	/// </summary>
	public IEnumerator FetchUserData (List<string> queryIDList, string[] ignoreArr = null)
	{
        FetchUserDataCache = null;

		Dictionary<string, object> param = new Dictionary<string, object> ();
		for (int i = 0; i < queryIDList.Count; i++) {
			param.Add ("f" + i, queryIDList [i]);
		}

		if (ignoreArr != null) {
			param.Add ("ignoreArr", ignoreArr);
		}

		ServerResponseObject SRO = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("FetchUserData", param, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		if (SRO.IsFailed) {
			yield return null;
			yield break;
		}
		FetchUserDataCache = JsonMapper.ToObject<UserDataObject[]> (SRO.Result);
        CoroutineHub.GetInstance().StartCoroutine(AssetManager.GetInstance().PreLoadFetchUserImage(FetchUserDataCache));

        while (true) {
            float progress = AssetManager.GetInstance().GetDLProgress();
            if (progress > 0 && progress < 1 && BaseLobbyMode.instance.isWindowOpen() == false && GlobalStates.CurrentMode == GlobalStates.Mode.LobbyMode) {
                BaseLobbyMode.instance.OpenWindowPage(Caption.Get ("pre_download_data"));
            }

            yield return new WaitForSeconds(0.08f);

            if (GlobalStates.CurrentMode == GlobalStates.Mode.LobbyMode) {
                BaseLobbyMode.instance.SetWindowProgress(progress);
                BaseLobbyMode.instance.SetWindowMsg(AssetManager.GetInstance().GetPreDownloadNumString());
            }

            if (AssetManager.GetInstance().DoneLoading()) {
                break;
            }
        }

        // When loading ends, the lobby window is closed only if one is open; in stage mode the
        // update window is closed instead.
        if (GlobalStates.CurrentMode == GlobalStates.Mode.LobbyMode && BaseLobbyMode.instance.isWindowOpen()) {
            BaseLobbyMode.instance.SetWindowProgress(1);
            BaseLobbyMode.instance.CloseWindowPage();
        } else if (GlobalStates.CurrentMode == GlobalStates.Mode.StageMode) {
            StageMode.instance.UpdateWindowObject.Close();
        }

        yield return new WaitForSeconds(0.5f);
        yield return null;
	}

	/// <summary>
	/// Callback form of FetchUserData. It does not touch FetchUserDataCache or preload images.
	/// Exactly one callback is invoked if not null: failedCallback on a failed call, otherwise
	/// successCallback with the parsed list.
	/// </summary>
	public IEnumerator FetchUserData (List<string> list, Action<List<UserDataObject>> successCallback, Action failedCallback, string[] ignoreArr = null)
	{
		List<UserDataObject> userDataCache = new List<UserDataObject> ();

		Dictionary<string, object> param = new Dictionary<string, object> ();
		for (int i = 0; i < list.Count; i++) {
			param.Add ("f" + i, list [i]);
		}

		if (ignoreArr != null) {
			param.Add ("ignoreArr", ignoreArr);
		}

		ServerResponseObject SRO = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("FetchUserData", param, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		if (SRO.IsFailed) {
			if (null != failedCallback)
				failedCallback ();
		} else {
			userDataCache = JsonMapper.ToObject<List<UserDataObject>> (SRO.Result);

			if (null != successCallback) {
				successCallback (userDataCache);
			}
		}
	}

	public UserDataObject GetUserDataWithUID (string ID)
	{
		if (FetchUserDataCache == null)
			return null;

		for (int i = 0; i < FetchUserDataCache.Length; i++) {
			if (FetchUserDataCache [i].UID == ID) {
				return FetchUserDataCache [i];
			}
		}

		return null;
	}

	/// <summary>
	/// The caller owns SRO and reads IsFailed after the coroutine ends. FetchAvatarCache is reset
	/// to null first, so it holds this call's result only on success.
	/// </summary>
	public IEnumerator FetchAvatar (List<string> queryIDList, ServerResponseObject SRO)
	{
        FetchAvatarCache = null;

		Dictionary<string, object> param = new Dictionary<string, object> ();
		for (int i = 0; i < queryIDList.Count; i++) {
			param.Add ("f" + i, queryIDList [i]);
		}

		IEnumerator iter = ServerUtil.RESTCall ("FetchAvatarData", param, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		if (SRO.IsFailed) {
			yield return null;
			yield break;
		}
		Debug.Log ("[FetchAvatarCache] " + SRO.Result);
		FetchAvatarCache = JsonMapper.ToObject<AvatarObject[]> (SRO.Result);
		yield return null;
	}

	/// <summary>
	/// Callback form of FetchAvatar; it leaves FetchAvatarCache unchanged and reports through the
	/// given callbacks, skipping any that are null.
	/// </summary>
	public IEnumerator FetchAvatar (List<string> list, Action<List<AvatarObject>> successCallback, Action failedCallback)
	{
		List<AvatarObject> avatarCache = new List<AvatarObject> ();

		Dictionary<string, object> param = new Dictionary<string, object> ();
		for (int i = 0; i < list.Count; i++) {
			param.Add ("f" + i, list [i]);
		}

		ServerResponseObject SRO = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("FetchAvatarData", param, SRO);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}

		if (SRO.IsFailed) {
			if (null != failedCallback)
				failedCallback ();
		} else {
			Debug.Log ("[FetchAvatarCache] " + SRO.Result);
			avatarCache = JsonMapper.ToObject<List<AvatarObject>> (SRO.Result);
			if (null != successCallback) {
				successCallback (avatarCache);
			}
		}
		yield return null;
	}

	/// <summary>
	/// Returns the first avatar whose UID equals uid, or null when the list is null or has no
	/// match. An entry with a null UID throws here.
	/// </summary>
	public static AvatarObject GetAvatarFromListWithUID (List<AvatarObject> list, string uid)
	{
		if (list != null) {
			for (int i = 0; i < list.Count; i++) {
				if (list [i].UID.Equals (uid)) {
					return list [i];
				}
			}
		}
		return null;
	}

	public AvatarObject GetAvatarWithUID (string ID)
	{
		if (FetchAvatarCache == null)
			return null;

		for (int i = 0; i < FetchAvatarCache.Length; i++) {
			if (FetchAvatarCache [i].UID == ID) {
				return FetchAvatarCache [i];
			}
		}

		return null;
	}

	/// <summary>
	/// Fetches once per session: any non-empty loginRewards ends the coroutine at once. Each step
	/// of the request is passed up as a one-frame yield, and failures only log.
	/// </summary>
	public static IEnumerator GetDailyRewardList ()
	{
		if (loginRewards.Count != 0) {
			yield break;
		}

		Dictionary<string, object> param = new Dictionary<string, object> ();
		ServerResponseObject sro = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("GetDailyRewardList", param, sro);
		while (iter.MoveNext ()) {
			yield return null;
		}

		if (!sro.IsFailed) {
			loginRewards = JsonMapper.ToObject<List<LoginRewardObject>> (sro.Result);
		} else {
			Debug.Log ("[DailyRewardPanel] GetDailyRewardList Call fail");
		}
	}

	/// <summary>
	/// Replaces billInventories on every success; on failure the previous list stays.
	/// </summary>
	public static IEnumerator UpdatingBillInventories ()
	{
		Dictionary<string, object> param = new Dictionary<string, object> ();
		ServerResponseObject sro = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("GetBillInventories", param, sro);
		while (iter.MoveNext ()) {
			yield return null;
		}

		if (!sro.IsFailed) {
			billInventories = JsonMapper.ToObject<List<BillInventoryObject>> (sro.Result);
		} else {
			Debug.Log ("[GetBillInventories] GetBillInventories fail");
		}
	}
	
	/// <summary>
	/// After this coroutine raidBuffs is never null. A failure, or a null parse result, leaves the
	/// earlier list or, if there was none, an empty one.
	/// </summary>
	public static IEnumerator UpdatingRaidBuffList ()
	{
		Dictionary<string, object> param = new Dictionary<string, object> ();
		ServerResponseObject sro = new ServerResponseObject ();
		IEnumerator iter = ServerUtil.RESTCall ("GetRaidBuff", param, sro);
		while (iter.MoveNext ()) {
			yield return iter.Current;
		}
		
		if (!sro.IsFailed) {
			instance.raidBuffs = JsonMapper.ToObject<List<RaidBuff>> (sro.Result);
		}

		if (instance.raidBuffs == null) {
			instance.raidBuffs = new List<RaidBuff> ();
		}
	}

	#endregion

	#region client-server data connection

	/// <summary>
	/// Forwards to UserData, so reading or writing it before UserData is set throws.
	/// </summary>
	public StageCache stageCache {
		get {
			return UserData.stageCache;
		}
		set {
			UserData.stageCache = value;
		}
	}

	public int GetSkillNum (int id)
	{
		foreach (var item in UserData.skills) {
			if (item.id == id) {
				return item.num;
			}
		}
		return 0;
	}

	/// <summary>
	/// Decrements and returns the new count of the first matching skill. A count of -2 is left
	/// unchanged and -2 is returned. -1 means the skill is not in UserData.skills.
	/// </summary>
	public int ConsumeSkill (int id)
	{
		foreach (var item in UserData.skills) {
			if (item.id == id) {
				if (item.num != -2) {
					return --item.num;
				}
				return -2;
			}
		}
		return -1;
	}

	public UnitObject GetUnit (int id)
	{
        if (UserData == null)
            return null;

		UnitObject obj = UserData.units.Find (p => p.id == id);

		return obj;
	}

	/// <summary>
	/// Returns 0 for items the player does not hold.
	/// </summary>
	public int GetItemNum (int id)
	{
		ObjectContainer container = UserData.items.Find (p => p.id == id);

		if (container == null) {
			return 0;
		} else {
			return container.num;
		}
	}

	/// <summary>
	/// True when any of item ids 0, 1 or 2 has a count above zero.
	/// </summary>
	public bool HasPotion ()
	{
		return GetItemNum (0) > 0 || GetItemNum (1) > 0 || GetItemNum (2) > 0;
	}

	#endregion


	public static ItemDataObject GetItemData (int id)
	{
		foreach (ItemDataObject obj in instance.staticItemData) {
			if (id == obj.id) {
				return obj;
			}
		}

		return null;
	}


	/// <summary>
	/// Uses the unit's _class value as an index into StaticClassData, and returns null for unknown
	/// units or out-of-range values.
	/// </summary>
	public ClassObject GetUnitClassData (int uID)
	{
		UnitDataObject udo = GetUnitData (uID);
		if (udo == null) {
			return null;
		}

		if (udo._class < 0 || udo._class >= StaticClassData.Length)
			return null;

		return StaticClassData [udo._class];
	}

	public ClassObject GetClassData (int classID)
	{
		for (int i = 0; i < StaticClassConfigData.Length; i++) {
			if (StaticClassConfigData [i].id == classID) {
				return StaticClassData [i];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null when configs are not loaded or no id matches. SetupMasterData uses id 0 to fill
	/// ClassConfigBase.
	/// </summary>
	public ClassConfig GetClassConfig (int id)
	{
		if (StaticClassConfigData != null) {
			for (int i = 0, loop = StaticClassConfigData.Length; i < loop; i++) {
				if (StaticClassConfigData [i].id == id) {
					return StaticClassConfigData [i];
				}
			}
		}

		return null;
	}

	public ClassConfig GetMountConfig (int id)
	{
		for (int i = 0, loop = StaticMountConfigData.Length; i < loop; i++) {
			if (StaticMountConfigData [i].id == id) {
				return StaticMountConfigData [i];
			}
		}

		return null;
	}

	/// <summary>
	/// Falls back to a new level-1 object for the combo and counter indexes, when no user skill
	/// data exists, or when the id is not owned. That object is not added to UserData.skillObjs, so
	/// edits to it are not kept.
	/// </summary>
	public SkillObject GetSkill (int id)
	{
		SkillObject skillObj;
		if (id == Skill.ComboSkillIndex || id == Skill.CounterSkillIndex || UserData == null || UserData.skillObjs == null) {
			skillObj = LvOneSkill (id);
		} else {
			skillObj = UserData.skillObjs.Find (p => p.id == id);
			if (skillObj == null) {
				skillObj = LvOneSkill (id);
			}
		}
		return skillObj;
	}

	public SkillObject LvOneSkill (int id)
	{
		return new SkillObject () { id = id, lv = 1, exp = 0 };
	}
}
