/*
 * Runs a battle in the Stage scene. Loading resolves the quest from QuestPassData, builds the
 * board in MapContainer and sets the win conditions. Setup, ContinueStage or SetupFromStageSetting
 * then places units, props and chests, and StageStart begins the turn cycle. The player's turn
 * ends through EndTrun. OtherTurns then runs the guest, neutral and enemy units by AI, advances
 * the round, checks the conditions, saves and hands control back. Player actions pass through
 * EnqueueCommand into a command list, which can be written to a file for playback or, in co-op,
 * sent to the other players.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using CodeStage.AntiCheat.ObscuredTypes;

// Controller of the "Stage" scene: loads the quest onto the board, places the units, runs the
// turns, checks the quest's conditions, saves the battle and records its commands.
public class SceneController : MonoBehaviour
{
	/// <summary>
	/// The names match fields of BattleSpeaker.Dialog, which UnitSpeak reads by name. none means no
	/// line.
	/// </summary>
	public enum SpeakEvent
	{
		none,
		stage,
		CVAttack,
		beforeAttack,
		afterAttack,
		beenAttacked,
		knockEnemy,
		allyKnockEnemy,
		defeat,
		retreat,
		mainCharacterRetreat,
		overLimitTurn,
		reachGoalPoint,
		buff,
		receiveBuff,
		receiveDebuff,
	}

	/// <summary>
	/// Combined as bits in the option argument of LightUpCells. Ordinary means no flag is set.
	/// </summary>
	[System.Flags]
	public enum GridSelectionFlag
	{
		Ordinary = 0,
		IgnoreGeoLimit = 1,
		IgnoreEnemy = 2,
	}

	/// <summary>
	/// Set in Awake and cleared in OnDestroy only while it still points at this controller.
	/// </summary>
	private static SceneController instance;

	public AutoCamara MainCamera;
	public PanelInfomation panelInfo;
	public GameObject PopupLayer;
	public GameObject UnitPanelLayer;
	public GameObject raidCommSwitch;

	public GameState gameState;
	public LiveTactics AliveTactics = new LiveTactics();
	public QuestObject quest;
	public QuestCondition questConditions;

	/// <summary>
	/// RemoveUnit moves a unit into DeadUnits and RespawnUnit moves it back, so a unit is in one
	/// list at a time. GetUnitWithInitIdx searches both lists.
	/// </summary>
	public List<Unit> Units = new List<Unit>();
	public List<Unit> DeadUnits = new List<Unit>();
	public List<Unit> CurrentTurnDeadUnits = new List<Unit>();
	private List<Unit> props = new List<Unit>();
	/// <summary>
	/// Cells that hold a chest not yet taken. They are saved with the battle and removed as
	/// CheckChest finds them.
	/// </summary>
	private List<Point> chests = new List<Point>();

	public bool IsCoOp;
	public bool autoPlay;
	/// <summary>
	/// True while the AutoPlay coroutine runs, so SwitchAutoPlay does not start a second one.
	/// </summary>
	public bool IsInAutoPlay;
	public bool autoUseSkill;
	public bool skipAITurn;
	public bool playback;
	public bool recording;
	public bool inEventMode;
	/// <summary>
	/// Set once the conditions decide the battle. The turn loops and playback check it to stop.
	/// </summary>
	public bool stageEnded;
	public bool gameIsEnding;
	public bool isClearEventEnd;
	public bool isKnockEnemy;
	public bool allyShowedUp;
	public int numNonEnemyDeath;
	public int waitForCoOpRetry = -1;
	public int SpeakerID_BeforeAtk = -1;

	// Climb allowed to a walking unit in one step, in world units.
	public static float maxClimb = 1.0f;

	private StageSettingData settingData;
	private List<StageCommand> commands = new List<StageCommand>();
	/// <summary>
	/// A move held back until FinalizeMoveCmd records it or ClearMoveCmd drops it.
	/// </summary>
	private StageCommand pendingMove;
	/// <summary>
	/// The count of commands already sent to co-op players. Record sends only the commands after
	/// it.
	/// </summary>
	private int sentCommands;
	/// <summary>
	/// Prefabs keyed by asset path. GetVFXPrefab fills it on demand and reloads any entry whose
	/// object has been destroyed.
	/// </summary>
	private Dictionary<string, GameObject> vfxCache = new Dictionary<string, GameObject>();

	public static SceneController GetInstance()
	{
		return instance;
	}

	void Awake()
	{
		// Built before the instance is set: GameState writes its captions to the panel only when a
		// controller is there.
		gameState = new GameState();
		instance = this;
	}

	void Start()
	{
		// A camera set in the inspector takes priority; otherwise the scene's AutoCamara instance
		// is used.
		if (MainCamera == null)
		{
			MainCamera = AutoCamara.instance;
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Always false outside co-op, and thanks to the short-circuit the multiplay controller is not
	/// touched then.
	/// </summary>
	public bool CoOpIsWaiting
	{
		get { return IsCoOp && MultiplayController.GetInstance().PlayerOnHaltCount() > 0; }
	}

	#region Loading

	public void LoadQuestObject(bool isContinue, string save = null)
	{
		// A continued battle first restores the stage, area, difficulty and ally from the save, so
		// that LoadQuest resolves the same stage.
		if (isContinue)
		{
			StageSaveData sd = JsonMapper.ToObject<StageSaveData>(save);
			QuestPassData.StageID = sd.StageID;
			QuestPassData.AreaID = sd.AreaID;
			QuestPassData.AreaName = sd.AreaName;
			QuestPassData.BGM = sd.BGM;
			QuestPassData.OpenedChest = sd.OpenedChest;
			QuestPassData.IsPvP = sd.isPvP;
			QuestPassData.difficulty = sd.difficutly;
			QuestPassData.allyIsFriend = sd.allyIsFriend;
			QuestPassData.allyUID = sd.allyUID;
			ClientData.instance.allyAvatarCache = sd.allyAvatar;
			ClientData.instance.allyUserCache = sd.allyData;
		}
		LoadQuest();
	}

	private void LoadQuest()
	{
		quest = QuestObject.GetQuestObject(QuestPassData.StageID, QuestPassData.AreaID);
		QuestPassData.Width = quest.width;
		QuestPassData.Height = quest.height;

		// AddComponent runs the new MapContainer's Awake at once, so GetInstance returns it on the
		// next line.
		if (MapContainer.GetInstance() == null)
		{
			new GameObject("Map").AddComponent<MapContainer>();
		}
		MapContainer.GetInstance().Build(quest);

		// Without configured goals, the only condition is wiping the enemy within MaxTurn.
		if (quest.conditionTypes != null && quest.conditionTypes.Count > 0)
		{
			questConditions = new QuestCondition(quest.conditionTypes, quest.conditions);
		}
		else
		{
			questConditions = new QuestCondition();
			questConditions.AddCondition(QuestConditionType.WipeEnemyInTurns, new List<int> { quest.MaxTurn });
		}
		gameState.TurnLimit = quest.MaxTurn;
	}

	public void Setup()
	{
		UserDataObject ud = ClientData.instance.UserData;
		List<int> team = ud != null ? ud.GetTeamList() : null;
		int next = 0;
		// The level of quest units is the difficulty's entry in levels, clamped to the list. With
		// levels [10,20] and difficulty 3 it is 20; with no levels it is 1.
		int lv = quest.levels != null && quest.levels.Count > 0 ? quest.levels[Mathf.Clamp(QuestPassData.difficulty, 0, quest.levels.Count - 1)] : 1;

		// Ally slots: -1 takes the next unit of the player's team, -2 the friend's unit, a positive
		// id a fixed unit of the quest.
		foreach (QuestObject.UnitSlot s in quest.allies)
		{
			Unit u = null;
			if (s.id > 0)
			{
				u = AddUnit(s.id, s.x, s.y, s.aiType, Mathf.Max(s.team, 0));
				u.Lv = lv;
				if (ud != null && u.Team == (int)GameState.Turn.Player)
				{
					u.ownerUID = ud.UID;
				}
			}
			else if (s.id == -1 && team != null && next < team.Count)
			{
				// next walks the team list in order. -1 slots beyond the team's size, or with no
				// user data, place nobody.
				int id = team[next++];
				u = AddUnit(id, s.x, s.y, (int)AI.AIType.Aggresive, (int)GameState.Turn.Player);
				u.Lv = ud.GetUnitObjByID(id).GetLv();
				u.ownerUID = ud.UID;
				// Own units get thumbnail kind 0. Borrowed ones get 2 when IsMyMainUnit holds for
				// their id, else 1, as in RestoreUnit.
				BattleThumbnail.Create(u, 0);
			}
			else if (s.id == -2 && !string.IsNullOrEmpty(QuestPassData.allyUID) && ClientData.instance.allyUserCache != null)
			{
				// The friend brings the first unit of its team at the friend's own level.
				// isBorrowed makes GetAvatarObject return the ally's avatar.
				UserDataObject ally = ClientData.instance.allyUserCache;
				int id = ally.GetTeamList(-1)[0];
				u = AddUnit(id, s.x, s.y, (int)AI.AIType.Aggresive, (int)GameState.Turn.Player);
				u.Lv = ally.GetUnitObjByID(id).GetLv();
				u.isBorrowed = true;
				u.ownerUID = ally.UID;
				allyShowedUp = true;
				BattleThumbnail.Create(u, UnitDataObject.IsMyMainUnit(id) ? 2 : 1);
			}
			// Rotation is applied only when the slot produced a unit. dir counts quarter turns, so
			// 3 faces 270 degrees.
			if (u != null)
			{
				u.transform.rotation = Quaternion.Euler(0, RotationFromDir(s.dir), 0);
			}
		}

		// In PvP an enemy slot -1 takes the next unit of the opponent's team, at its own level.
		RankingObject foe = QuestPassData.IsPvP ? ClientData.instance.PvPRankingDataList[ClientData.instance.PvPRankingObjIndex] : null;
		int nextFoe = 0;
		foreach (QuestObject.UnitSlot s in quest.enemys)
		{
			int id = s.id;
			if (id == -1)
			{
				// -1 slots beyond the opponent's team are left empty.
				if (nextFoe >= foe.team.Count)
					continue;
				id = foe.team[nextFoe++];
			}
			Unit u = AddUnit(id, s.x, s.y, s.aiType, s.team);
			// Fixed enemies use the difficulty level lv worked out above.
			u.Lv = s.id == -1 ? foe.units.Find(o => o.id == id).GetLv() : lv;
			u.transform.rotation = Quaternion.Euler(0, RotationFromDir(s.dir), 0);
		}

		if (quest.map_decors != null)
		{
			foreach (QuestObject.PropSlot d in quest.map_decors)
			{
				// A decoration without prop data gets no model, but its block flag still marks the
				// cell in MapContainer.
				if (ClientData.GetPropData(d.id) != null)
				{
					AddProp(d.id, new Point(d.x, d.y));
				}
			}
		}

		// Chests are placed last, so they avoid the cells taken by the units and props placed
		// above.
		PlaceChests();
	}

	// One chest per chest reward of the stage, on free cells spread over the board.
	private void PlaceChests()
	{
		chests.Clear();
		if (ClientData.instance.UserData == null || ClientData.instance.stageCache == null || ClientData.instance.stageCache.chest == null)
		{
			return;
		}
		StageCache cache = ClientData.instance.stageCache;

		// Candidates are standable cells with no visible unit and no live prop. After shuffling,
		// the first cells take chests, one per chest entry, as far as cells last: 3 entries and 2
		// free cells give 2 chests.
		var free = new List<Point>();
		MapContainer mc = MapContainer.GetInstance();
		for (int x = 0; x < mc.Width; ++x)
		{
			for (int y = 0; y < mc.Height; ++y)
			{
				Point p = new Point(x, y);
				if (mc.IsStandable(x, y) && GetUnit(p) == null && GetProp(p) == null)
				{
					free.Add(p);
				}
			}
		}
		MiscUtilities.RandomShuffle(free);
		for (int i = 0; i < cache.chest.Count && i < free.Count; ++i)
		{
			chests.Add(free[i]);
		}
		ShowChests();
	}

	// A chest stands on its cell until a unit takes it.
	private void ShowChests()
	{
		foreach (Point p in chests)
		{
			// The marker is named after its cell so that CheckChest can find and destroy it.
			// GetCell3DPosWithProps raises it onto any prop.
			new GameObject("Chest_" + p.X + "_" + p.Y).transform.position = GetCell3DPosWithProps(p);
		}
	}

	public void ContinueStage(string saveText)
	{
		StageSaveData sd = JsonMapper.ToObject<StageSaveData>(saveText);

		foreach (UnitSaveData us in sd.Units)
		{
			RestoreUnit(us);
		}
		foreach (UnitSaveData us in sd.DeadUnits)
		{
			// Dead units are rebuilt the same way as living ones, then moved to DeadUnits with
			// their thumbnails disabled and their objects hidden.
			Unit u = RestoreUnit(us);
			Units.Remove(u);
			DeadUnits.Add(u);
			BattleThumbnail.Disable(u);
			u.gameObject.SetActive(false);
		}
		foreach (UnitSaveData us in sd.props)
		{
			Unit u = AddProp(us.ID, us.gridPos);
			u.HP = us.HP;
		}

		// A save without chests gives an empty list, so the later Contains calls work.
		chests = sd.Chests ?? new List<Point>();
		ShowChests();
		numNonEnemyDeath = sd.numNonEnemyDeath;
		if (sd.skills != null && ClientData.instance.UserData != null)
		{
			ClientData.instance.UserData.skills = sd.skills;
		}

		gameState.TurnCount = sd.gameState.TurnCount;
		// Switches to the saved side without the turn animation, so the resumed battle starts on
		// that side directly.
		gameState.ChangeTuntWithoutAnim(sd.gameState.CurrentTurn);

		// A song in progress resumes only when a unit is still found at the saved cell and the
		// saved skill id still resolves.
		if (sd.AliveTactics != null)
		{
			Unit singer = GetUnit(sd.AliveTactics.UseUnitPoint);
			Skill song = Skill.GetSkill(sd.AliveTactics.SongSkill);
			if (singer != null && song != null)
			{
				AliveTactics.StartSinging(song, singer, new Point(sd.AliveTactics.UseUnitPoint), sd.AliveTactics.ActiveTurn);
				AliveTactics.CreateSkillFX(Instantiate(GetVFXPrefab(song.SongFXName)) as GameObject, song.SongBGMName, singer.transform);
			}
		}
	}

	private Unit RestoreUnit(UnitSaveData us)
	{
		Unit u = AddUnit(us.ID, us.gridPos.X, us.gridPos.Y, us.aiType, us.team);
		us.OverwriteUnit(u);
		if (u.Team == (int)GameState.Turn.Player && !IsCoOp)
		{
			BattleThumbnail.Create(u, u.isBorrowed ? (UnitDataObject.IsMyMainUnit(u.UnitID) ? 2 : 1) : 0);
		}
		return u;
	}

	public void SaveBattleStatus()
	{
		var sd = new StageSaveData();
		sd.StageID = QuestPassData.StageID;
		sd.AreaID = QuestPassData.AreaID;
		sd.AreaName = QuestPassData.AreaName;
		sd.BGM = QuestPassData.BGM;
		sd.OpenedChest = QuestPassData.OpenedChest;
		sd.isPvP = QuestPassData.IsPvP;
		sd.Width = quest.width;
		sd.Height = quest.height;
		sd.difficutly = QuestPassData.difficulty;
		sd.allyIsFriend = QuestPassData.allyIsFriend;
		sd.allyUID = QuestPassData.allyUID;
		sd.allyAvatar = ClientData.instance.allyAvatarCache;
		sd.allyData = ClientData.instance.allyUserCache;

		// Only the turn is kept: the live references of the state are not saved.
		sd.gameState = gameState.Clone();
		sd.gameState.CurrentSkill = null;
		sd.gameState.CurrentUnit = null;
		sd.gameState.CurrentTargetUnit = null;
		sd.gameState.CurrentTargetGrid = null;
		sd.gameState.CurrentEffectedGrids = null;

		// The second argument is true only for the unit using the current song.
		sd.Units = Units.ConvertAll(u => new UnitSaveData(u, AliveTactics.UseUnit == u));
		sd.DeadUnits = DeadUnits.ConvertAll(u => new UnitSaveData(u));
		sd.props = props.ConvertAll(u => new UnitSaveData(u));
		sd.skills = ClientData.instance.UserData.skills;
		sd.Chests = chests;
		sd.numNonEnemyDeath = numNonEnemyDeath;
		if (AliveTactics.isSinging)
		{
			sd.AliveTactics = new StageSaveData.AliveSongSave();
			sd.AliveTactics.SongSkill = AliveTactics.SongSKill.id;
			sd.AliveTactics.UseUnitPoint = AliveTactics.UseUnitPoint;
			sd.AliveTactics.ActiveTurn = AliveTactics.ActiveTurn;
		}

		// The save holds the stage id on its own line followed by the JSON. RestartQuest clears it
		// by writing an empty string.
		LocalFileHandler.instance.Save(ClientData.instance.stageCache.id + "\n" + JsonMapper.ToJson(sd), "RC_TacticsSave");
	}

	public void AssignSettingData(StageSettingData data)
	{
		// Sets the stage setting to play and loads its quest; SetupFromStageSetting then places
		// its units.
		settingData = data;
		QuestPassData.AreaID = data.areaID;
		QuestPassData.StageID = data.stageID;
		LoadQuest();
	}

	public void SetupFromStageSetting()
	{
		// In playback the setting is read back from the file BakeStageSetting wrote. Otherwise
		// AssignSettingData must already have set it.
		if (playback)
		{
			settingData = JsonMapper.ToObject<StageSettingData>(LocalFileHandler.instance.Load("RC_StageSetting"));
			QuestPassData.AreaID = settingData.areaID;
			QuestPassData.StageID = settingData.stageID;
			LoadQuest();
		}

		foreach (UnitSaveData us in settingData.units)
		{
			Unit u = AddUnit(us.ID, us.gridPos.X, us.gridPos.Y, us.aiType, us.team);
			us.OverwriteUnit(u);
		}
		// Re-creates the battle's random table from the stored seed and size.
		BattleLogic.InitRTable(settingData.randTableSeed, settingData.randTableSize);
	}

	// Keeps the starting units and the random table so the battle can be played back.
	public void BakeStageSetting()
	{
		settingData = new StageSettingData();
		settingData.areaID = QuestPassData.AreaID;
		settingData.stageID = QuestPassData.StageID;
		settingData.randTableSeed = BattleLogic.GetCurrentRndSeed();
		settingData.randTableSize = 2000;
		settingData.units = Units.ConvertAll(u => new UnitSaveData(u));
		LocalFileHandler.instance.Save(JsonMapper.ToJson(settingData), "RC_StageSetting");
		// Clears commands, so the recording starts from the baked setting.
		commands.Clear();
	}

	public void LoadStageCmds()
	{
		commands = JsonMapper.ToObject<List<StageCommand>>(LocalFileHandler.instance.Load("RC_StageCmds"));
	}

	private IEnumerator PlayCommands()
	{
		StageCmdExecutor executor = gameObject.AddComponent<StageCmdExecutor>();
		// Iterating a copy keeps the loop valid if commands is appended to during playback.
		List<StageCommand> cmds = new List<StageCommand>(commands);
		executor.SetCommands(cmds);
		foreach (StageCommand cmd in cmds)
		{
			// Only the player's actions are replayed; the other sides are run by their AI again.
			Unit u = GetUnitWithInitIdx(cmd.subUnitIdx);
			if (u == null || u.Team != (int)GameState.Turn.Player)
			{
				continue;
			}
			// Waits for the player turn of the command's round. A command of a round already past
			// runs at the next player turn.
			while ((gameState.TurnCount < cmd.turn || gameState.CurrentTurn != (int)GameState.Turn.Player) && !stageEnded)
			{
				yield return null;
			}
			if (stageEnded)
			{
				yield break;
			}
			executor.ExecuteCommand(cmd);
			// The next command waits until the acting unit has finished.
			while (EnemyAI.unitIsActing)
			{
				yield return null;
			}
		}
	}

	public List<int> GetCoOpUnitIDs()
	{
		return settingData.units.ConvertAll(u => u.ID);
	}

	public AvatarObject GetCoOpAvatarObjWithUID(string uid)
	{
		MultiPlayUserData pd = settingData.playerData.Find(p => p.UID == uid);
		return pd != null ? pd.avatarData : null;
	}

	public AvatarObject GetAvatarObject(Unit u)
	{
		if (IsCoOp)
		{
			return GetCoOpAvatarObjWithUID(u.ownerUID);
		}
		return u.isBorrowed ? ClientData.instance.allyAvatarCache : ClientData.instance.AvatarData;
	}

	public int GetSkillCountCoOp(Unit u, int skillID)
	{
		// Returns 0 when the owner or the skill has no entry.
		MultiPlayUserData pd = settingData.playerData.Find(p => p.UID == u.ownerUID);
		ObjectContainer oc = pd != null ? pd.skillNumList.Find(c => c.id == skillID) : null;
		return oc != null ? oc.num : 0;
	}

	/// <summary>
	/// Decrements the owner's count without going below zero and returns what is left. A count of 1
	/// becomes 0, a count of 0 stays 0, and a missing entry gives 0.
	/// </summary>
	public ObscuredInt ComsumeSkillCoOp(Unit u, int skillID)
	{
		MultiPlayUserData pd = settingData.playerData.Find(p => p.UID == u.ownerUID);
		ObjectContainer oc = pd != null ? pd.skillNumList.Find(c => c.id == skillID) : null;
		if (oc == null)
		{
			return 0;
		}
		if (oc.num > 0)
		{
			--oc.num;
		}
		return oc.num;
	}

	public void SendCoOpComm(int id)
	{
		StageInputHandler sih = StageInputHandler.GetInstance();
		// (-1,-1) means no cell when there is neither a targeted cell nor a focused unit. A
		// targeted cell takes priority over the focused unit.
		Point p = new Point(-1, -1);
		if (sih.TargetedCell != null)
		{
			p = sih.TargetedCell.pos;
		}
		else if (sih.FocusedUnit != null)
		{
			p = sih.FocusedUnit.gridPos;
		}
		MultiplayController.GetInstance().SendComm((MultiplayController.TacticCommType)id, p);
	}

	public bool IsMyTurn()
	{
		return !IsCoOp || MultiplayController.GetInstance().IsMyTurn();
	}

	public void RestartQuest()
	{
		LocalFileHandler.instance.Save(string.Empty, "RC_TacticsSave");
		ClientData.instance.saveString = string.Empty;
		QuestPassData.OpenedChest = 0;
		ReleaseVFXCache();
		Application.LoadLevel("Stage");
	}

	#endregion

	#region Units

	public static float RotationFromDir(int dir)
	{
		// dir is a count of quarter turns around Y, so 1 gives 90 degrees.
		return dir * 90f;
	}

	// The unit or prop id's model, named prefix + id.
	private Unit CreateUnit(string path, string prefix, int id)
	{
		GameObject go = Instantiate(AssetManager.GetInstance().LoadAsset(path)) as GameObject;
		go.SetActive(true);
		// A model without the battle parts gets them here.
		if (go.GetComponent<Unit>() == null)
		{
			if (go.GetComponent<Animation>() == null) go.AddComponent<Animation>();
			if (go.GetComponent<Rigidbody>() == null) go.AddComponent<Rigidbody>();
			if (go.GetComponent<Collider>() == null) go.AddComponent<BoxCollider>();
			if (go.GetComponentInChildren<SkinnedMeshRenderer>() == null) go.AddComponent<SkinnedMeshRenderer>();
			go.AddComponent<Unit>();
		}
		go.name = prefix + id;

		Unit u = go.GetComponent<Unit>();
		u.UnitID = id;
		return u;
	}

	public Unit AddUnit(int unitID, int x, int y, int aiType, int team)
	{
		Unit u = CreateUnit(ClientData.GetUnitData(unitID).GetModelPath(), "Unit_", unitID);
		u.Team = team;
		u.aiType = (AI.AIType)aiType;
		u.ownerUID = "AI";
		// The sum of both lists is the number of units added so far, so each unit gets the next
		// index even after deaths. With 5 living and 2 dead, the new unit gets 7.
		u.initIdx = Units.Count + DeadUnits.Count;
		SetUnitGridPos(u, new Point(x, y));
		Units.Add(u);
		return u;
	}

	/// <summary>
	/// Props are kept apart from Units, so the unit lookups, turn loops and unit saves skip them.
	/// They are neutral, with HP and height taken from their prop data.
	/// </summary>
	private Unit AddProp(int propID, Point p)
	{
		UnitDataObject pdo = ClientData.GetPropData(propID);
		Unit u = CreateUnit(pdo.GetModelPath(), "Prop_", propID);
		u.isProp = true;
		u.Team = (int)GameState.Turn.Neutral;
		u.MaxHP = pdo.maxHP;
		u.HP = pdo.maxHP;
		u.Height = pdo.Height;
		// Props stand on the cells they block.
		u.gridPos = new Point(p);
		u.lastGridPos = new Point(p);
		// Cell coordinates map straight onto world X and Z, with Y at the cell's height.
		u.transform.position = new Vector3(p.X, MapContainer.GetInstance().GetGridHeight(p), p.Y);
		props.Add(u);
		MapContainer.GetInstance().Grids[p.X, p.Y].UpdateFXGridPos();
		return u;
	}

	public void SetUnitGridPos(Unit u, Point p)
	{
		u.SetPosition(new Point(p));
		u.lastGridPos = new Point(p);
	}

	public Vector3 GetCell3DPosWithProps(Point p)
	{
		// On a prop the position is raised by the prop's height: a cell 1.5 high under a prop 1
		// high gives Y 2.5.
		float h = MapContainer.GetInstance().GetGridHeight(p);
		Unit prop = GetProp(p);
		if (prop != null)
		{
			h += prop.Height;
		}
		return new Vector3(p.X, h, p.Y);
	}

	// Units of size 3 cover the eight cells around their own.
	public Unit GetUnit(Point p)
	{
		// Hidden units are ignored, and the first match in Units wins if footprints overlap.
		// size/2 is integer division, so a unit of size 1 covers only its own cell.
		return Units.Find(u => u.gameObject.activeSelf &&
			Mathf.Abs(u.gridPos.X - p.X) <= u.size / 2 && Mathf.Abs(u.gridPos.Y - p.Y) <= u.size / 2);
	}

	public Unit GetUnitForCombo(Point p)
	{
		Unit u = GetUnit(p);
		return (u != null && u.size == 1 && !u.isWounding) ? u : null;
	}

	public Unit GetProp(Point p)
	{
		// Hidden props, and props at HP 0, no longer occupy their cell.
		return props.Find(u => u.gameObject.activeSelf && u.HP > 0 && u.gridPos == p);
	}

	public Unit GetUnitWithID(int unitID)
	{
		return Units.Find(u => u.UnitID == unitID);
	}

	public Unit GetUnitWithInitIdx(int idx)
	{
		Unit u = Units.Find(e => e.initIdx == idx);
		return u != null ? u : DeadUnits.Find(e => e.initIdx == idx);
	}

	public int GetUnitIndex(Unit u)
	{
		return Units.IndexOf(u);
	}

	public List<Unit> GetUnitsExcluFac(Unit.Faction f)
	{
		return Units.FindAll(u => u.GetFaction() != f && u.gameObject.activeSelf);
	}

	public int CountUnitsOfTeam(Unit.Faction f)
	{
		return Units.FindAll(u => u.GetFaction() == f && u.gameObject.activeSelf).Count;
	}

	public bool CheckVitalOfUnit(int unitID)
	{
		return Units.Exists(u => u.UnitID == unitID && u.HP > 0);
	}

	public void RemoveUnit(Unit u)
	{
		Units.Remove(u);
		// The Contains check keeps a unit from being listed twice when it is removed more than
		// once.
		if (!DeadUnits.Contains(u))
		{
			DeadUnits.Add(u);
		}
	}

	public void RemoveProp(Unit u)
	{
		props.Remove(u);
	}

	public void RespawnUnit(Unit u)
	{
		DeadUnits.Remove(u);
		Units.Add(u);
		u.gameObject.SetActive(true);
		BattleThumbnail.Enable(u);
	}

	/// <summary>
	/// Searches rings of growing Manhattan distance from minRange to maxRange and returns the first
	/// free, standable cell. Within a ring, i runs from -d to d and the +j cell is tried before the
	/// -j cell. At d 0 only the center is tried, twice.
	/// </summary>
	public Grid GetVacantCellAroundPos(Point center, int maxRange, int minRange)
	{
		MapContainer mc = MapContainer.GetInstance();
		for (int d = minRange; d <= maxRange; ++d)
		{
			for (int i = -d; i <= d; ++i)
			{
				int j = d - Mathf.Abs(i);
				foreach (Point p in new Point[] { center + new Point(i, j), center + new Point(i, -j) })
				{
					if (mc.IsStandable(p.X, p.Y) && GetUnit(p) == null && GetProp(p) == null)
					{
						return mc.GetGrid(p);
					}
				}
			}
		}
		return null;
	}

	// True while the unit's HP label can be shown.
	public bool PopDamageDisplay(Unit u, BattleLogic.BattleInfo info)
	{
		if (u == null || !u.gameObject.activeSelf)
		{
			return false;
		}
		GameObject go = TrashMan.spawn(DamageDisplay.GetPrefabRef(), u.transform.position, Quaternion.identity);
		go.transform.parent = PopupLayer.transform;
		DamageDisplay dd = go.GetComponent<DamageDisplay>();
		dd.Owner = u;
		dd.Info = info;
		dd.Camera = MainCamera.GetComponent<Camera>();
		dd.Init();
		return true;
	}

	public void SetUnitPanelVisbility(bool visible)
	{
		UnitPanelLayer.SetActive(visible);
	}

	public void SetUnitSelectMode(bool on)
	{
		foreach (Unit u in Units)
		{
			// With select mode on, only player units that have not acted can be clicked. Turning
			// it off disables every unit's collider.
			u.colliderCache.enabled = on && u.Team == (int)GameState.Turn.Player && !u.IsActived;
		}
	}

	#endregion

	#region Cells

	public void TurnOffCells()
	{
		foreach (Grid g in MapContainer.GetInstance().Grids)
		{
			g.FXGridState = Grid.FXState.Inactive;
			g.LitSwitch(false);
		}
	}

	public void GetCellsOfState(ref List<Grid> cells, Grid.FXState state)
	{
		// Reuses the caller's list, creating one when it is null, and replaces its contents with
		// the result.
		if (cells == null)
		{
			cells = new List<Grid>();
		}
		cells.Clear();
		foreach (Grid g in MapContainer.GetInstance().Grids)
		{
			if (g.FXGridState == state)
			{
				cells.Add(g);
			}
		}
	}

	public void SetGridCallback(StageInputHandler.CellClickCallback callback)
	{
		StageInputHandler.GetInstance().cccallback = callback;
	}

	// Move cells are the cells a walk of range.Max steps reaches (other sides' units block it unless
	// IgnoreEnemy; climbs over maxClimb unless IgnoreGeoLimit). Other cells are those within
	// range.Min..range.Max steps that are not over 0.51 higher than the center unless IgnoreGeoLimit.
	public void LightUpCells(Point center, Point range, GameState.Turn turn, int option, Grid.FXState state)
	{
		MapContainer mc = MapContainer.GetInstance();
		bool ignoreGeo = (option & (int)GridSelectionFlag.IgnoreGeoLimit) != 0;
		bool ignoreEnemy = (option & (int)GridSelectionFlag.IgnoreEnemy) != 0;

		if (state != Grid.FXState.MoveCell)
		{
			float h = mc.GetGridHeight(center);
			foreach (Grid g in mc.Grids)
			{
				int d = g.pos.ManhattanDistance(center);
				// With range (1,3) and a center 1 high, a cell 2 away and 1.4 high is lit, while
				// one 1.6 high is not.
				if (d >= range.Min && d <= range.Max && (ignoreGeo || g.Height - h <= 0.51f))
				{
					g.FXGridState = state;
				}
			}
			return;
		}

		Unit.Faction side = Unit.ConvertToFaction((int)turn);
		// A breadth-first walk records each cell's step count the first time the cell is reached,
		// which is its fewest steps. Cells reached in fewer than range.Min steps are walked
		// through but not lit.
		var steps = new Dictionary<Grid, int>();
		var open = new Queue<Grid>();
		Grid start = mc.GetGrid(center);
		steps[start] = 0;
		open.Enqueue(start);
		while (open.Count > 0)
		{
			Grid g = open.Dequeue();
			if (steps[g] >= range.Min)
			{
				g.FXGridState = state;
			}
			if (steps[g] >= range.Max)
			{
				continue;
			}
			foreach (Point dir in new Point[] { new Point(1, 0), new Point(-1, 0), new Point(0, 1), new Point(0, -1) })
			{
				Point p = g.pos + dir;
				Grid n = mc.GetGrid(p);
				if (n == null || steps.ContainsKey(n) || !mc.IsStandable(p.X, p.Y))
					continue;
				// With maxClimb 1, a step from height 0.5 to 2.0 is refused in either direction.
				if (!ignoreGeo && Mathf.Abs(n.Height - g.Height) > maxClimb)
					continue;
				Unit other = GetUnit(p);
				// Units of the moving side's faction do not block, and their cells are still lit.
				// Units of other factions and live props block unless IgnoreEnemy is set.
				if (!ignoreEnemy && ((other != null && other.GetFaction() != side) || GetProp(p) != null))
					continue;
				steps[n] = steps[g] + 1;
				open.Enqueue(n);
			}
		}
	}

	// Cells a skill aimed at target would affect, by its pattern.
	private List<Point> GetEffectPoints(Unit user, Point target, Skill skill)
	{
		var points = new List<Point>();
		Point range = skill.GetRange();
		if (skill.Pattern == Skill.AttackPattern.LineAE)
		{
			// A line skill needs a target straight along a row or column. The offset becomes a
			// unit step, and the cells range.Min..range.Max steps out are listed: user (2,2),
			// target (2,5) and range (1,3) give (2,3), (2,4) and (2,5).
			Point d = target - user.gridPos;
			if ((d.X != 0 && d.Y != 0) || (d.X == 0 && d.Y == 0))
				return points;
			Point dir = d.X == 0 ? new Point(0, d.Y > 0 ? 1 : -1) : new Point(d.X > 0 ? 1 : -1, 0);
			for (int i = range.Min; i <= range.Max; ++i)
				points.Add(user.gridPos + dir * i);
			return points;
		}

		// FlashAE is centered on the user with radius range.Max and drops cells nearer than
		// range.AbsMin, making a ring. Other patterns are a diamond of radius EffectedRange around
		// the target. Radius 2 with cut 1 gives 12 cells.
		Point center = skill.Pattern == Skill.AttackPattern.FlashAE ? user.gridPos : target;
		int r = skill.Pattern == Skill.AttackPattern.FlashAE ? range.Max : skill.EffectedRange;
		int cut = skill.Pattern == Skill.AttackPattern.FlashAE ? range.AbsMin : 0;
		for (int i = -r; i <= r; ++i)
		{
			int y = r - Mathf.Abs(i);
			for (int j = -y; j <= y; ++j)
			{
				if (Mathf.Abs(i) + Mathf.Abs(j) >= cut)
					points.Add(center + new Point(i, j));
			}
		}
		return points;
	}

	// Lights the cells the skill would affect from the user's cell. False when nothing there can
	// be affected (for summons and blinks: when the target cell is not free).
	public bool LightUpEffectCells(Unit user, Point target, Skill skill)
	{
		MapContainer mc = MapContainer.GetInstance();
		// Summons and the skills whose IDName is Blink or Teleport need an empty, standable target
		// cell, and that alone decides the result.
		bool placing = skill.skillType == Skill.Type.Summon || skill.IDName == "Blink" || skill.IDName == "Teleport";
		bool ok = false;
		foreach (Point p in GetEffectPoints(user, target, skill))
		{
			Grid g = mc.GetGrid(p);
			if (g == null)
				continue;
			g.FXGridState = Grid.FXState.EffectCell;
			// A prop is checked only when no unit stands on the cell.
			Unit t = GetUnit(p) ?? GetProp(p);
			if (t != null && ((Skill.UsageAlly(skill.usage) && user.IsFriendly(t)) || (Skill.UsageEnemy(skill.usage) && !user.IsFriendly(t))))
				ok = true;
		}
		if (placing)
		{
			ok = mc.IsStandable(target.X, target.Y) && GetUnit(target) == null && GetProp(target) == null;
		}
		return ok;
	}

	// Songs reach every unit of the sides their usage aims at.
	public void LightUpGlobalCells(Skill.Usage usage, Unit user, Grid.FXState state)
	{
		foreach (Unit u in Units)
		{
			if (!u.gameObject.activeSelf)
				continue;
			bool friend = user.IsFriendly(u);
			if ((friend && Skill.UsageAlly(usage)) || (!friend && Skill.UsageEnemy(usage)))
			{
				MapContainer.GetInstance().GetGrid(u.gridPos).FXGridState = state;
			}
		}
	}

	#endregion

	#region Turns

	public void StageStart()
	{
		AI.SetupAIs();
		AI.SetupAITargets();
		stageEnded = false;

		if (string.IsNullOrEmpty(QuestPassData.BGM))
			MusicManager.play("BGM/SystemStage/ally", 1f, 1f);
		else
			MusicManager.play("BGM/" + QuestPassData.BGM, 1f, 1f);

		gameState.ChangeTurn();
		// Writes the turn caption.
		gameState.TurnCount = gameState.TurnCount;
		StartCoroutine(RandomUnitSpeak(SpeakEvent.stage));

		if (IsCoOp)
		{
			MultiplayController mp = MultiplayController.GetInstance();
			mp.SetupUIDLists();
			mp.StartCmdLoop();
		}
		else if (playback)
		{
			StartCoroutine(PlayCommands());
		}

		// When the first turn is not the player's, the other sides play at once.
		if (gameState.CurrentTurn != (int)GameState.Turn.Player)
		{
			StartCoroutine(OtherTurns());
		}
	}

	public void EndTrun()
	{
		// Ignored after the stage ends or outside the player turn, so repeated presses end the
		// turn only once.
		if (stageEnded || gameState.CurrentTurn != (int)GameState.Turn.Player)
		{
			return;
		}
		// The pending move is recorded before the turn passes, since it can no longer be
		// cancelled.
		FinalizeMoveCmd();
		if (IsCoOp && MultiplayController.GetInstance().IsHosting())
		{
			MultiplayController.GetInstance().SendTurnChangeCmd((int)GameState.Turn.Guest);
		}
		gameState.ChangeTuntWithoutAnim((int)GameState.Turn.Guest);
		StartCoroutine(OtherTurns());
	}

	// Guest, neutral and enemy units act in turn; then a new round begins with the player.
	private IEnumerator OtherTurns()
	{
		// The loop starts at the current side, Guest at the earliest, so a resumed neutral or
		// enemy turn does not replay the sides before it. The enemy pass takes every team value
		// from Enemy upward.
		for (int turn = Mathf.Max(gameState.CurrentTurn, (int)GameState.Turn.Guest); turn <= (int)GameState.Turn.Enemy; ++turn)
		{
			int t = turn;
			List<Unit> side = Units.FindAll(u => (t == (int)GameState.Turn.Enemy ? u.Team >= t : u.Team == t));
			// Sides with no units are skipped without a turn change.
			if (side.Count == 0)
			{
				continue;
			}

			// When the side is already current, as on the guest pass after EndTrun, the call
			// without an argument is used; otherwise the turn is set to this side.
			if (t == gameState.CurrentTurn)
				gameState.ChangeTurn();
			else
				gameState.ChangeTurn(t);
			side.ForEach(u => u.IsActived = false);
			// Units start acting only once panelInfo reports that the turn change is over.
			while (panelInfo.turnChanging)
			{
				yield return null;
			}

			foreach (Unit u in side)
			{
				if (stageEnded)
				{
					yield break;
				}
				// Each AI reads the shared note of its faction: the enemy note, the neutral note,
				// or the ally note for every other faction.
				AI.currentNote = u.GetFaction() == Unit.Faction.Enemy ? AI.enemyNote : (u.GetFaction() == Unit.Faction.Neutral ? AI.neutralNote : AI.allyNote);
				IEnumerator e = MoveAIUnit(u);
				while (e.MoveNext())
				{
					yield return e.Current;
				}
			}
		}

		if (stageEnded)
		{
			yield break;
		}

		// The round count rises only after all sides have acted, and before the conditions are
		// checked, so the check sees the new count.
		gameState.TurnCount = gameState.TurnCount + 1;
		CurrentTurnDeadUnits.Clear();
		CheckWinLoseCondition();
		if (stageEnded)
		{
			yield break;
		}

		// Every unit becomes ready again, and its cell at the start of the turn is kept in
		// lastGridPos.
		foreach (Unit u in Units)
		{
			u.IsActived = false;
			u.lastGridPos = new Point(u.gridPos);
		}
		// in co-op the token passes over a player whose unit has fallen
		if (IsCoOp)
		{
			MultiplayController mp = MultiplayController.GetInstance();
			mp.tokenHolderUID = mp.GetNextAvailableUID(mp.tokenHolderUID);
		}
		gameState.ChangeTurn((int)GameState.Turn.Player);
		while (panelInfo.turnChanging)
		{
			yield return null;
		}

		// The battle is saved each round only in single play, outside playback, when user data
		// exists.
		if (!IsCoOp && !playback && ClientData.instance.UserData != null)
		{
			SaveBattleStatus();
		}
		// While recording, the commands so far are also written after every round, so the file
		// stays current if the battle stops.
		if (recording)
		{
			LocalFileHandler.instance.Save(JsonMapper.ToJson(commands), "RC_StageCmds");
		}

		StageInputHandler.GetInstance().ChangeState<InitialState>();
		if (autoPlay)
		{
			StartCoroutine(AutoPlay());
		}
		else
		{
			SelectNextUnit();
		}
	}

	public IEnumerator MoveAIUnit(Unit u)
	{
		if (!u.gameObject.activeSelf || u.IsActived || stageEnded)
		{
			yield break;
		}

		// skipAITurn drops the camera move and the pause, and is also passed on to the thought.
		if (!skipAITurn)
		{
			MainCamera.LookAt(u.transform.position);
			yield return new WaitForSeconds(0.3f);
		}

		gameState.CurrentUnit = u;
		AI.TestAI.Execute(u);
		IEnumerator e = AI.ExecuteThought(u, skipAITurn);
		while (e.MoveNext())
		{
			yield return e.Current;
		}

		// A unit whose thought ends without acting is done for this turn all the same.
		if (u.gameObject.activeSelf && !u.IsActived)
		{
			u.IsActived = true;
		}
	}

	public void SelectNextUnit()
	{
		if (stageEnded || autoPlay || gameState.CurrentTurn != (int)GameState.Turn.Player)
		{
			return;
		}
		// Picks the first ready, visible player unit in Units order; in co-op, only one this
		// player owns.
		Unit next = Units.Find(u => u.Team == (int)GameState.Turn.Player && !u.IsActived && u.gameObject.activeSelf && u.IsOwnUnitInCoOp());
		if (next != null)
		{
			MainCamera.LookAt(next.transform.position);
			StageInputHandler.GetInstance().SelectUnitBypass(next);
		}
	}

	public void LookAtNext()
	{
		// Unlike SelectNextUnit, this ignores co-op ownership and selects nothing.
		Unit next = Units.Find(u => u.Team == (int)GameState.Turn.Player && !u.IsActived && u.gameObject.activeSelf);
		if (next != null)
		{
			MainCamera.LookAt(next.transform.position, false);
		}
	}

	public void SwitchAutoPlay(bool on)
	{
		autoPlay = on;
		// Auto play starts here only during the player turn; otherwise OtherTurns starts it when
		// that turn comes. Switching it off stops the running loop before its next unit.
		if (on && !IsInAutoPlay && gameState.CurrentTurn == (int)GameState.Turn.Player)
		{
			StartCoroutine(AutoPlay());
		}
	}

	// The player's own units are run by the AI until auto play is switched off.
	private IEnumerator AutoPlay()
	{
		IsInAutoPlay = true;
		StageInputHandler.GetInstance().ChangeState<DisabledState>();
		// FindAll takes a snapshot, so units added or removed meanwhile do not disturb the loop.
		// MoveAIUnit skips the units that are hidden or have already acted.
		foreach (Unit u in Units.FindAll(e => e.Team == (int)GameState.Turn.Player))
		{
			if (!autoPlay || stageEnded || gameState.CurrentTurn != (int)GameState.Turn.Player)
			{
				break;
			}
			AI.currentNote = AI.allyNote;
			IEnumerator e = MoveAIUnit(u);
			while (e.MoveNext())
			{
				yield return e.Current;
			}
		}
		IsInAutoPlay = false;
		if (!stageEnded && gameState.CurrentTurn == (int)GameState.Turn.Player)
		{
			StageInputHandler.GetInstance().ChangeState<InitialState>();
		}
	}

	public bool CheckChest(int x, int y)
	{
		Point p = new Point(x, y);
		// Points compare by value, so any Point with the same coordinates finds the chest.
		if (!chests.Contains(p))
		{
			return false;
		}
		chests.Remove(p);
		Destroy(GameObject.Find("Chest_" + x + "_" + y));
		return true;
	}

	public void CheckWinLoseCondition()
	{
		if (stageEnded)
		{
			return;
		}
		// Nothing happens while the conditions are in progress. Once the battle is decided, input
		// is disabled, the recording is saved and the clear panel shows the win or the loss.
		QuestStatusType status = questConditions.CheckConditions();
		if (status == QuestStatusType.InProgress)
		{
			return;
		}

		stageEnded = true;
		gameIsEnding = true;
		StageInputHandler.GetInstance().ChangeState<DisabledState>();
		if (recording)
		{
			LocalFileHandler.instance.Save(JsonMapper.ToJson(commands), "RC_StageCmds");
		}
		StageMode.instance.StageClearPanel.Show(status == QuestStatusType.Succeeded);
	}

	#endregion

	#region Commands

	// A move waits until it is finalized: the player may still cancel it. In co-op a command replayed
	// from another player is not recorded again.
	public void EnqueueCommand(StageCommand cmd)
	{
		if (IsCoOp && MultiplayController.GetInstance().CmdDontRec)
		{
			return;
		}
		if (cmd.type == StageCommand.CommandType.Move)
		{
			pendingMove = cmd;
			return;
		}
		Record(cmd);
	}

	private void Record(StageCommand cmd)
	{
		commands.Add(cmd);
		// In co-op a unit's commands of the players' turn go to the others, with the token, once the unit has acted.
		if (IsCoOp && cmd.type == StageCommand.CommandType.Activated)
		{
			MultiplayController mp = MultiplayController.GetInstance();
			if (mp.IsMyTurn() && mp.IsPlayerTurn())
			{
				// The range covers the commands since the last send: with sentCommands at 4 and 7
				// commands, the last 3 are sent. sentCommands advances even when nothing is sent,
				// so commands from others' turns are never sent later.
				mp.SendCmds(commands.GetRange(sentCommands, commands.Count - sentCommands), mp.GetNextAvailableUID(ClientData.instance.UserData.UID));
			}
			sentCommands = commands.Count;
		}
	}

	public void FinalizeMoveCmd()
	{
		if (pendingMove == null)
		{
			return;
		}
		StageCommand cmd = pendingMove;
		pendingMove = null;
		Record(cmd);
	}

	public void ClearMoveCmd()
	{
		pendingMove = null;
	}

	#endregion

	#region Events and speech

	public IEnumerator CheckEvent()
	{
		// The first event plays when tutorial mode is on, when there is no user data, or when the
		// stage has not been passed yet.
		if (quest.events == null || quest.events.Count == 0 || GlobalStates.tutorial == false && ClientData.instance.UserData != null
			&& ClientData.instance.UserData.QuestPassed(QuestPassData.AreaID, QuestPassData.StageID, -1))
		{
			yield break;
		}
		IEnumerator e = PlayEvent(quest.events[0].eventID);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
	}

	public IEnumerator ClearEvent()
	{
		// A clear event needs at least two events, and the last one is played, so a single event
		// serves only as the opening.
		if (quest.events == null || quest.events.Count < 2)
		{
			yield break;
		}
		IEnumerator e = PlayEvent(quest.events[quest.events.Count - 1].eventID);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
	}

	private IEnumerator PlayEvent(string eventID)
	{
		inEventMode = true;
		GameObject go = Instantiate(Resources.Load("UI/Prefab/EventMode")) as GameObject;
		EventMode em = go.GetComponent<EventMode>();
		em.Load(eventID);
		// The loop waits until the EventMode component is destroyed, then removes the prefab
		// object if it still exists.
		while (em != null)
		{
			yield return null;
		}
		if (go != null)
		{
			Destroy(go);
		}
		inEventMode = false;
	}

	public Unit RandomSpeakingUnit()
	{
		List<Unit> speakers = Units.FindAll(u => u.Speaker != null && u.gameObject.activeSelf);
		// The integer Random.Range excludes its upper bound, so any of the speakers can be picked.
		return speakers.Count > 0 ? speakers[Random.Range(0, speakers.Count)] : null;
	}

	public IEnumerator RandomUnitSpeak(SpeakEvent e, int unitID = -1)
	{
		Unit u = unitID < 0 ? RandomSpeakingUnit() : GetUnitWithID(unitID);
		if (u == null)
		{
			yield break;
		}
		IEnumerator s = UnitSpeak(u, e);
		while (s.MoveNext())
		{
			yield return s.Current;
		}
	}

	public IEnumerator UnitSpeak(Unit u, SpeakEvent e)
	{
		if (u == null || u.Speaker == null || e == SpeakEvent.none)
		{
			yield break;
		}
		// The SpeakEvent name selects the dialog field of the same name by reflection, so each
		// value needs a matching field: SpeakEvent.defeat reads the field defeat.
		var field = typeof(BattleSpeaker.Dialog).GetField(e.ToString());
		string line = BattleSpeaker.GetDialog(field.GetValue(u.Speaker.DialogData) as string[]);
		if (string.IsNullOrEmpty(line))
		{
			yield break;
		}
		Popup.Show(Caption.Get("unit_" + u.UnitID), line, u.transform, PopupLayer.transform, 3);
		CVManager.GetInstance().CVSpeak(e, u, line);
		// The coroutine lasts as long as the popup shows, three seconds.
		yield return new WaitForSeconds(3f);
	}

	#endregion

	#region VFX cache

	public void CacheVFX()
	{
		// Preloads the shared effects and each equipped skill's hit, target and song effects into
		// the cache.
		foreach (string path in new string[] { "FX/TeamRing", "FX/GetItem", "FX/Skill/Song4", "UI/Prefab/UnitPanel" })
		{
			GetVFXPrefab(path);
		}
		foreach (Unit u in Units)
		{
			foreach (Unit.EquipSkill es in u.Skills)
			{
				foreach (string path in new string[] { es.skill.HitFXName, es.skill.TargetFXName, es.skill.SongFXName })
				{
					if (!string.IsNullOrEmpty(path))
						GetVFXPrefab(path);
				}
			}
		}
	}

	public GameObject GetVFXPrefab(string path)
	{
		GameObject prefab;
		// In Unity a destroyed cached object compares equal to null, so it is loaded again.
		if (!vfxCache.TryGetValue(path, out prefab) || prefab == null)
		{
			prefab = AssetManager.GetInstance().LoadAsset(path) as GameObject;
			vfxCache[path] = prefab;
		}
		return prefab;
	}

	public void ReleaseVFXCache()
	{
		vfxCache.Clear();
		// Clearing the cache drops its references, so UnloadUnusedAssets can free those prefabs.
		Resources.UnloadUnusedAssets();
	}

	#endregion
}
