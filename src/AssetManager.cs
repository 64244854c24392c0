/*
 * Loads assets by path, first from a cache and otherwise straight from Resources. Each PreLoad
 * method builds a map of asset path to bundle name and passes it to Loading. The sources are
 * static data, the user's team, the current quest, event scripts or given ids. Loading is an
 * iterator, so nothing is counted or loaded until the caller steps the returned enumerator,
 * usually as a coroutine. The counters running, total and loaded are shared by every job, so
 * overlapping jobs report one combined progress. Release drops a bundle group and can also drop
 * its cached assets, so later loads go back to Resources.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using LitJson;
using Object = UnityEngine.Object;

// Assets come through Resources (isUseAssetBundle is off). The PreLoad jobs put what they name in
// a cache, path -> asset, grouped by the bundle that would hold it, and count their progress.
public class AssetManager {

	/// <summary>
	/// Created on the first GetInstance call; every caller shares this one cache and its counters.
	/// </summary>
	static AssetManager instance;

	public static AssetManager GetInstance () {
		if (instance == null) {
			instance = new AssetManager ();
		}
		return instance;
	}

	/// <summary>
	/// PreLoadInitMode puts all of these in the one group "StaticData_", so they are released
	/// together.
	/// </summary>
	static readonly string[] masterFiles = {
		"StaticData/Unit.txt", "StaticData/RaidBuffInfo.txt", "StaticData/UnitPromotion.txt", "StaticData/LevelInfo.txt",
		"StaticData/QuestData/RewardInfo.txt", "StaticData/SkillLevelInfo.txt", "StaticData/Props.txt", "StaticData/Spellbook.txt",
		"StaticData/Class.txt", "StaticData/ClassConfig.txt", "StaticData/MountConfig.txt", "StaticData/RuleConfig.txt",
		"StaticData/Item.txt", "StaticData/MarqueeInfo.txt", "StaticData/ActivityInfo.txt", "StaticData/AvatarColors.txt",
		"StaticData/WebDomain.txt", "StaticData/LoadingTips.txt", "StaticData/MasterDataSwitcher.txt", "StaticData/BattleRate.txt"
	};

	public string cacheAssetPath { get; set; }

	string bundleBaseURL = string.Empty;
	/// <summary>
	/// Keyed by ResourcePath output, so "Unit/3003.prefab" and "Unit/3003" are the same entry.
	/// </summary>
	Dictionary<string, Object> cache = new Dictionary<string, Object> ();
	/// <summary>
	/// Bundle name to the cache keys listed under it; Release reads it to find which cache entries
	/// belong to a group.
	/// </summary>
	Dictionary<string, HashSet<string>> bundles = new Dictionary<string, HashSet<string>> ();

	/// <summary>
	/// running counts jobs started and not yet finished; total and loaded add up the items of every
	/// job since running was last 0.
	/// </summary>
	int running, total, loaded;
	StringBuilder debugLog = new StringBuilder ();

	AssetManager () {
		cacheAssetPath = Path.Combine (Application.persistentDataPath, "AssetCache");
	}

	// Resources paths carry no extension: "Unit/3003.prefab" -> "Unit/3003".
	static string ResourcePath (string path) {
		// GetExtension gives "" for a path without one, so such a path, e.g.
		// "BGM/SystemLobby/base", comes back unchanged.
		string ext = Path.GetExtension (path);
		return path.Substring (0, path.Length - ext.Length);
	}

	public Object LoadAsset (string path, Type type = null) {
		string p = ResourcePath (path);
		Object asset;
		// A cached asset of another type is skipped, e.g. a cached GameObject asked for as an
		// AudioClip, and the load goes to Resources. A path cached as null with no type asked
		// returns that null without a new load.
		if (cache.TryGetValue (p, out asset) && (type == null || type.IsInstanceOfType (asset))) {
			return asset;
		}
		// What Resources gives here is not put in the cache.
		return type == null ? Resources.Load (p) : Resources.Load (p, type);
	}

	// A text file that isn't there gives an empty string.
	public string LoadTXT (string path) {
		// The as cast gives null for a missing asset or one of another type.
		TextAsset text = LoadAsset (path, typeof (TextAsset)) as TextAsset;
		return text == null ? string.Empty : text.text;
	}

	public AnimationClip LoadAnimClip (string path) {
		return LoadAsset (path, typeof (AnimationClip)) as AnimationClip;
	}

	public AudioClip LoadAudioClip (string path) {
		return LoadAsset (path, typeof (AudioClip)) as AudioClip;
	}

	public void SetBundleBaseURL (string url) {
		bundleBaseURL = url;
		Debug.Log ("Asset bundle base URL: " + bundleBaseURL);
	}

	public bool DoneLoading () {
		// Also true before any job has been stepped.
		return running == 0;
	}

	// Share of the current work done; 0/0 (nothing asked for) gives NaN.
	public float GetDLProgress () {
		return (float)loaded / total;
	}

	public string GetPreDownloadNumString () {
		return loaded + "/" + total;
	}

	public string GetDebugLog () {
		return debugLog.ToString ();
	}

	void Begin () {
		// Counts are reset only when nothing is running, so jobs that overlap share one total. A
		// 3-item job and a 2-item job started before the first ends give total 5.
		if (running == 0) {
			total = 0;
			loaded = 0;
			debugLog.Length = 0;
		}
		running++;
	}

	// items: path -> bundle name. isForce loads again what is cached.
	IEnumerator Loading (Dictionary<string, string> items, bool isForce = false) {
		// Runs on the first MoveNext, not when a PreLoad method is called.
		Begin ();
		// Cached items count too; they add to loaded without waiting a frame.
		total += items.Count;
		foreach (KeyValuePair<string, string> item in items) {
			string p = ResourcePath (item.Key);
			if (!bundles.ContainsKey (item.Value)) {
				bundles [item.Value] = new HashSet<string> ();
			}
			// The path is listed even when it is already cached, so releasing this group also
			// drops it. One path can sit in several groups.
			bundles [item.Value].Add (p);
			if (isForce || !cache.ContainsKey (p)) {
				// Loaded without a type; a missing asset is stored as null, which still makes the
				// key count as cached.
				cache [p] = Resources.Load (p);
				loaded++;
				debugLog.AppendLine (loaded + "/" + total + " " + p);
				// One frame per asset actually loaded.
				yield return null;
			} else {
				loaded++;
			}
		}
		running--;
	}

	/// <summary>
	/// An unknown id adds nothing. For id 3003 it adds "Unit/Image/3003.png" and
	/// "Unit/Image/small/s3003.png" under "Images_3003", and the model under "Unit_3003".
	/// </summary>
	void AddUnit (Dictionary<string, string> items, int id, bool withModel) {
		UnitDataObject udo = ClientData.GetUnitData (id);
		if (udo == null) {
			return;
		}
		if (withModel) {
			items [udo.GetModelPath ()] = "Unit_" + id;
		}
		items ["Unit/Image/" + id + ".png"] = "Images_" + id;
		items ["Unit/Image/small/s" + id + ".png"] = "Images_" + id;
	}

	Dictionary<string, string> UnitItems (IEnumerable<int> ids, bool withModel) {
		// Ids given twice give the same keys, so each unit is loaded once per job.
		Dictionary<string, string> items = new Dictionary<string, string> ();
		foreach (int id in ids) {
			AddUnit (items, id, withModel);
		}
		return items;
	}

	public IEnumerator PreLoadInitMode () {
		Dictionary<string, string> items = new Dictionary<string, string> ();
		foreach (string file in masterFiles) {
			items [file] = "StaticData_";
		}
		items ["Language/" + LanguageLoader.LanguageVer + ".txt"] = "Language_";
		return Loading (items);
	}

	public IEnumerator PreLoadLobbyMode () {
		// A null team list counts as an empty one.
		Dictionary<string, string> items = UnitItems (ClientData.instance.UserData.GetTeamList () ?? new List<int> (), true);
		items ["BGM/SystemLobby/base"] = "BGM_SystemLobby";
		return Loading (items);
	}

	// The quest's units, the player's team (none in the tutorial before login) and the stage music.
	public IEnumerator PreLoadStageMode () {
		List<int> ids = new List<int> ();
		QuestObject quest = QuestObject.GetQuestObject (QuestPassData.StageID, QuestPassData.AreaID);
		if (quest != null) {
			foreach (QuestObject.UnitSlot slot in quest.enemys) {
				ids.Add (slot.id);
			}
			foreach (QuestObject.UnitSlot slot in quest.allies) {
				ids.Add (slot.id);
			}
		}
		if (ClientData.instance.UserData != null && ClientData.instance.UserData.GetTeamList () != null) {
			ids.AddRange (ClientData.instance.UserData.GetTeamList ());
		}
		Dictionary<string, string> items = UnitItems (ids, true);
		foreach (string bgm in new string[] { "ally", "enemy", "victory", "gameover" }) {
			items ["BGM/SystemStage/" + bgm] = "BGM_SystemStage";
		}
		if (!string.IsNullOrEmpty (QuestPassData.BGM)) {
			// The quest's own music gets its own group, "BGM_<name>".
			items ["BGM/" + QuestPassData.BGM] = "BGM_" + QuestPassData.BGM;
		}
		return Loading (items);
	}

	public IEnumerator PreLoadUnits (List<int> ids) {
		return Loading (UnitItems (ids, true));
	}

	public IEnumerator PreLoadUnitImages (List<int> ids) {
		return Loading (UnitItems (ids, false));
	}

	public IEnumerator PreLoadLottery (int id) {
		Dictionary<string, string> items = new Dictionary<string, string> ();
		foreach (KeyValuePair<string, string> item in UnitItems (new int[] { id }, true)) {
			// The unit's model and images are grouped only under "Lottery_<id>", so
			// ReleaseLoadedLotteryAssetBundle drops them all.
			items [item.Key] = "Lottery_" + id;
		}
		return Loading (items);
	}

	public IEnumerator PreLoadRecevieGift (int unitID) {
		return Loading (UnitItems (new int[] { unitID }, true));
	}

	public IEnumerator PreLoadRecevieAllGifts (Dictionary<int, int> limitCount, Queue<int> unitQueue) {
		return Loading (UnitItems (unitQueue, true));
	}

	public IEnumerator PreLoadRecevieAllGifts (GiftPanel giftPanel) {
		// Reads the panel's queue of units to receive.
		return PreLoadRecevieAllGifts (giftPanel.limitCount, giftPanel.unitQueue);
	}

	// The image of each user's leader.
	public IEnumerator PreLoadFetchUserImage (UserDataObject[] users) {
		List<int> ids = new List<int> ();
		foreach (UserDataObject user in users) {
			UnitObject leader = user.GetLeader ();
			if (leader != null) {
				ids.Add (leader.id);
			}
		}
		return Loading (UnitItems (ids, false));
	}

	// The image of each poster's leader, team[0].
	public IEnumerator PreLoadSNSChatRoom (ChatPostObject[] posts) {
		List<int> ids = new List<int> ();
		foreach (ChatPostObject post in posts) {
			ids.Add (post.team [0]);
		}
		return Loading (UnitItems (ids, false));
	}

	public IEnumerator PreLoadSNSPanel (SNSPanel panel) {
		return PreLoadSNSChatRoom (panel.PostCache);
	}

	// The event file and the music, sounds, backgrounds, faces and images its nodes name.
	public IEnumerator PreLoadAllInEvent (string path, bool isForce = false) {
		Dictionary<string, string> items = new Dictionary<string, string> ();
		string bundle = "Event_" + path;
		items [path + ".txt"] = bundle;
		// The script is read and parsed when this method is called; only the listed items wait for
		// the enumerator to be stepped.
		string text = LoadTXT (path + ".txt");
		if (text != string.Empty) {
			foreach (EventNode node in JsonMapper.ToObject<EventNode[]> (text)) {
				if (!string.IsNullOrEmpty (node.music)) {
					items ["BGM/" + node.music] = "BGM_" + node.music;
				}
				if (!string.IsNullOrEmpty (node.sound)) {
					items ["SFX/" + node.sound] = bundle;
				}
				if (!string.IsNullOrEmpty (node.background)) {
					items ["UI/BG/" + node.background] = bundle;
				}
				// Only the face's images are added, not its model; 0 counts as a face id.
				if (node.faceID >= 0) {
					AddUnit (items, node.faceID, false);
				}
				if (node.command == "image on") {
					// For this command, param is itself an asset path.
					items [node.param] = bundle;
				}
			}
		}
		return Loading (items, isForce);
	}

	// Every cutscene waiting in the user's event queue, as one job.
	public IEnumerator PreLoadRunEvent () {
		// Keeps running above 0 between the inner event jobs, so their counts add up and
		// DoneLoading stays false until every cutscene is done.
		Begin ();
		foreach (EventQueueObject eventObj in ClientData.instance.UserData.eventQueue) {
			if (eventObj.type == "cutscene") {
				IEnumerator e = PreLoadAllInEvent ("Event/" + eventObj.param);
				// Steps each inner job in place and passes its frames on to the caller.
				while (e.MoveNext ()) {
					yield return e.Current;
				}
			}
		}
		running--;
	}

	// Every unit's model and images; isForce loads again what is cached.
	public IEnumerator DownloadAssetBundles (bool isForce = false) {
		List<int> ids = new List<int> ();
		foreach (UnitDataObject udo in ClientData.GetUnitDataList ()) {
			ids.Add (udo.id);
		}
		return Loading (UnitItems (ids, true), isForce);
	}

	// unloadAll also drops the assets loaded from the bundles, not only the bundles.
	public void ReleaseLoadedAssetBundle (string prefix, bool unloadAll) {
		// The keys are copied because Release removes entries from bundles during the loop.
		foreach (string name in new List<string> (bundles.Keys)) {
			// A plain prefix test: "BGM_" matches both "BGM_SystemLobby" and "BGM_SystemStage",
			// and "Unit_1" also matches "Unit_12".
			if (name.StartsWith (prefix)) {
				Release (name, unloadAll);
			}
		}
	}

	public void ReleaseLoadedUnitAssetBundle (int id) {
		// Only the model's group; the unit's "Images_<id>" group stays.
		Release ("Unit_" + id, true);
	}

	public void ReleaseLoadedLotteryAssetBundle (int id) {
		Release ("Lottery_" + id, true);
	}

	void Release (string name, bool unloadAll) {
		HashSet<string> paths;
		// An unknown group name does nothing.
		if (!bundles.TryGetValue (name, out paths)) {
			return;
		}
		if (unloadAll) {
			foreach (string p in paths) {
				// Removed from the cache even when another group also lists the path; that group's
				// set keeps the path.
				cache.Remove (p);
			}
		}
		bundles.Remove (name);
	}
}
