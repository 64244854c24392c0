/*
 * Runs the networked side of a turn-based co-op stage: each outgoing message goes out as a custom
 * socket call named by a message type, and each incoming one reaches a handler registered in
 * OnEnable. Gameplay packets share the "_cmd" channel and are told apart by a payload prefix:
 * command batches queue into cmdQueue, stage snapshots into syncQueue, and tactic calls are
 * displayed at once. CmdExecLoop works through cmdQueue in order while passing a turn token
 * (tokenHolderUID) that decides whose commands are accepted, and it moves AI-driven allies when
 * the local player holds the token. On the host, Update checks heartbeats and think-time
 * countdowns, kicking silent players and forcing timeouts. SetupUIDLists must run before
 * StartCmdLoop, because the per-player lists are sized from initPlayerUIDs.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class MultiplayController : MonoBehaviour {
	/// <summary>
	/// Snapshot of identity and turn state, read when constructed; it needs GetInstance to return a
	/// controller, which happens only in co-op, and the local user data to be loaded.
	/// </summary>
	public class DebugInfo
	{
		public string myUID = string.Empty;
		public string hostUID = string.Empty;
		public string tokenUID = string.Empty;
		public string currentTurn = string.Empty;

		public DebugInfo()
		{
			MultiplayController mpCtrl = MultiplayController.GetInstance();
			this.myUID = ClientData.instance.UserData.UID;
			this.hostUID = mpCtrl.hostUID;
			this.tokenUID = mpCtrl.tokenHolderUID;
			// CurrentTurn is stored as an int, so casting it to the enum gives the member name; an
			// int with no matching member prints as the number.
			this.currentTurn = ((GameState.Turn)(mpCtrl.sc.gameState.CurrentTurn)).ToString();
		}
	}

	/// <summary>
	/// One unit's state as compared and corrected by CheckConsistency and SyncStage; initIdx is the
	/// key that matches a unit across clients.
	/// </summary>
	public class UnitSyncInfo
	{
		public int initIdx = 0;
		public int hp = 0;
		public Point pos = default (Point);

		public UnitSyncInfo()
		{
			// -1 marks fields not yet filled; values read from JSON overwrite them.
			this.initIdx = -1;
			this.hp = -1;
			this.pos = default (Point);
		}

		public UnitSyncInfo(Unit u)
		{
			// With a null unit this constructor does not chain to the parameterless one, so the
			// fields keep their initializers (zeros), not the -1 markers.
			if (u == null)
			{
				return;
			}
			this.initIdx = u.initIdx;
			this.hp = u.HP;
			this.pos = u.gridPos;
		}
	}

	/// <summary>
	/// Stage snapshot: turn is the TurnCount, rIdx the battle random index, and units follows the
	/// order of sc.Units, which CheckConsistency relies on.
	/// </summary>
	public class StageSyncInfo
	{
		public int sn = 0;
		public int turn = 0;
		public int rIdx = 0;
		
		public List<UnitSyncInfo> units;
	}
	
	/// <summary>
	/// Sent as an int in TacticComm.type; Ignore (0) is dropped by DisplayComm, and every other
	/// value picks the caption "TComm_" plus its number, e.g. ComeAttackHere gives "TComm_4".
	/// </summary>
	public enum TacticCommType
	{
		Ignore = 0,
		GoingToward,
		ComeToHere,
		AttackingHere,
		ComeAttackHere,
		HelpMe,
		IllHelpYou,
		NeedSupport,
		Supporting,
	}

	/// <summary>
	/// A negative x or y means no map location, so DisplayComm shows the popup but places no flag.
	/// </summary>
	public class TacticComm
	{
		public int type = 0;
		public string UID = string.Empty;
		public int x = -1;
		public int y = -1;
	}

	public StageCmdExecutor cmdExecutor;
	private SceneController sc;
	private CustomAction custom = new CustomAction();
	/// <summary>
	/// cmdKeyStr, syncKeyStr and commKeyStr prefix payloads inside "_cmd" messages; the other
	/// strings name custom message types with their own handlers.
	/// </summary>
	private static string cmdKeyStr { get { return "_CMd_"; } }
	private static string talkMsgStr { get { return "_talk"; } }
	private static string cmdMsgStr { get { return "_cmd"; } }
	private static string beatMsgStr { get { return "_beat"; } }
	private static string kickMsgStr { get { return "_kicked"; } }
	private static string waitMsgStr { get { return "_wAIt"; } }
	private static string retryMsgStr { get { return "_REtrY"; } }
	/// <summary>
	/// Append-only: received batches go on the end and cmdIdx points at the next one to run, so
	/// every batch already run stays here and is saved by OnDisable.
	/// </summary>
	private List<PlayerCmdBatch> cmdQueue = new List<PlayerCmdBatch>();
	private int cmdIdx = 0;

	private static string syncKeyStr { get { return "_syNC_"; } }
	/// <summary>
	/// Only the last entry is ever read; earlier snapshots are kept but ignored.
	/// </summary>
	private List<StageSyncInfo> syncQueue = new List<StageSyncInfo>();
	/// <summary>
	/// Seconds SyncStage waits for a snapshot of the current turn before giving up.
	/// </summary>
	private const float syncTimeThreshold = 10.0f;
	
	public string tokenHolderUID = string.Empty;
	public string hostUID = string.Empty;
	/// <summary>
	/// playerUIDs is the live rotation in room sequence order, shrinking as players leave;
	/// initPlayerUIDs is a fixed copy whose index is a player's serial number (sn) in beat and kick
	/// messages, with playerConnected and lastBeatTime kept parallel to it.
	/// </summary>
	public List<string> deadPlayerUIDs = new List<string>();
	public List<string> playerUIDs = new List<string>();
	/// <summary>
	/// UIDs still loading; null until the first wait message or AllStartWaiting.
	/// </summary>
	private List<string> playerOnHalt;
	private List<string> initPlayerUIDs;
	private List<bool> playerConnected;
	/// <summary>
	/// Index of the local user in the room sequence, or -1 if absent.
	/// </summary>
	public int playerSN = -1;
	public GameState.Turn turn;

	/// <summary>
	/// Beats are sent every 8 s and the host kicks after 22 s of silence, so nearly three beats
	/// must be missed in a row.
	/// </summary>
	private static float heartBeatPeriod = 8.0f;
	private static float heartBeatThreshold = 22.0f;
	private List<float> lastBeatTime;

	/// <summary>
	/// A player gets 45 s to act; the host waits those plus 20 s, so it forces a timeout 65 s after
	/// the token arrives.
	/// </summary>
	public float thinkTimeThres = 45;
	public float hostTimerThres = 20;
	private float countDownStartTime = 0;
	private CountDownState countDownState = CountDownState.Inactive;
	private enum CountDownState
	{
		Inactive = 0,
		CountDown,
		HostCountDown,
	}

	/// <summary>
	/// The post-increment compare passes when the counter reads 5, after which it resets, so timers
	/// are checked on every sixth player-turn frame.
	/// </summary>
	private int frameSkipCounter = 0;
	private int frameSkipPeriod = 5;

	public string UIDFromSN(int sn)
	{
		// Throws for sn outside the initial list, and fails before SetupUIDLists has created it.
		return initPlayerUIDs[sn];
	}

	public int SNFromUID(string uid)
	{
		// Returns -1 for a UID that was never in the room.
		return initPlayerUIDs.FindIndex(straUid => straUid == uid);
	}

	public void ReviveAllUID()
	{
		// Appends each still-connected player from the initial list to playerUIDs in join order;
		// playerUIDs is not cleared first.
		deadPlayerUIDs.Clear();
		for (int i = 0; i < initPlayerUIDs.Count; i++)
		{
			if (playerConnected[i])
			{
				playerUIDs.Add(initPlayerUIDs[i]);
			}
		}
	}
	
	public string GetFirstAvailableUID()
	{
		// With no living players left, the host gets the token.
		if (playerUIDs.Count == 0)
		{
			// all dead, host take over
			return hostUID;
		}
		return playerUIDs[0];
	}

	public string GetNextPlayerUID(string currentUID)
	{
		// An unknown UID falls back to the host rather than failing.
		int currentIdx = playerUIDs.FindIndex(uid => uid == currentUID);
		if (currentIdx < 0)
		{
			Log("Player UID " + currentUID + " invalid!", "red");
			return hostUID;
		}
		// The index one past the current player goes through MiscUtilities.WrapInt with the list
		// count to get the next player in the rotation.
		currentIdx = MiscUtilities.WrapInt(currentIdx + 1, playerUIDs.Count);
		return playerUIDs[currentIdx];
	}

	public bool IsAvailableUID(string currentUID, int team = 0)
	{
		// Only list membership counts; units and the team argument are not examined.
		return playerUIDs.Contains(currentUID);
	}
	
	public string GetNextAvailableUID(string currentUID, int team = 0)
	{
		int currentIdx = playerUIDs.FindIndex(uid => uid == currentUID);
		if (currentIdx < 0)
		{
			Log("Player UID " + currentUID + " invalid!", "red");
			return hostUID;
		}

		int idx = 0;
		// find next alive player
		for (int i = 0; i < playerUIDs.Count; i++)
		{
			idx = MiscUtilities.WrapInt(currentIdx + i, playerUIDs.Count);
			// Takes the first unit owned by that UID, which assumes one unit per player.
			Unit unit = sc.Units.Find(playerUnit => playerUnit.ownerUID == playerUIDs[idx]);
			if (unit != null && unit.Team == team && !unit.IsActived && (int)unit.HP > 0)
			{
				break;
			}
		}

		// If no player matches, idx is left at the last index examined.
		return playerUIDs[idx];
	}
	
	public bool IsMyTurn()
	{
		return tokenHolderUID == ClientData.instance.UserData.UID;
	}

	public bool IsPlayerTurn()
	{
		return sc.gameState.CurrentTurn == (int)GameState.Turn.Player;
	}
	
	public bool IsHosting()
	{
		return ClientData.instance.UserData.UID == hostUID;
	}

	// singleton for UI
	private static MultiplayController _instance = null;

	public static MultiplayController GetInstance()
	{
		// Created lazily, and only in co-op; elsewhere this returns null until an instance is set.
		if (_instance == null && SceneController.GetInstance().IsCoOp)
		{
			GameObject go = new GameObject("MultiplayCtrl");
			_instance = go.AddComponent<MultiplayController>();
		}
		return _instance;
	}
	
	private void Awake()
	{
		// An executor assigned in the inspector is kept; otherwise one is made on its own
		// GameObject.
		if (cmdExecutor == null)
		{
			GameObject cmdExhibit = new GameObject("CmdExec");
			cmdExecutor = cmdExhibit.AddComponent<StageCmdExecutor>();
		}
		sc = SceneController.GetInstance();

		if (commFlags == null)
		{
			commFlags = new List<GameObject>();
		}
		// Old flags are destroyed before new ones are made, one per prefab path, parked far above
		// the map and hidden; a flag's index is the player index DisplayComm uses.
		commFlags.ForEach(go => Destroy(go));
		for (int i = 0; i < commFlagPrefabPaths.Length; i++)
		{
			GameObject commFlag = GameObject.Instantiate(
				Resources.Load(commFlagPrefabPaths[i])) as GameObject;
			commFlag.transform.position = new Vector3(0, 5000, 0);
			commFlags.Add(commFlag);
			commFlag.SetActive(false);
		}

		// Both stay empty until StartCmdLoop fills them, so Update's heartbeat scan does nothing
		// before then.
		playerConnected = new List<bool>();
		lastBeatTime = new List<float>();
	}

	private void Start()
    {
	}

	private void OnEnable()
	{
		// Every handler added here is removed again in OnDisable, which turns custom off and
		// closes the socket.
		SocketUtil.AddAction("disconnect", OnDisconnect);
		SocketUtil.AddAction("disconnectRoom", OnSomeoneDisconnect);
		custom.Enable(true);
		custom.Add(talkMsgStr, OnTalk);
		custom.Add(cmdMsgStr, OnCmd);
		custom.Add(beatMsgStr, OnHeartBeat);
		custom.Add(waitMsgStr, OnWait);
		custom.Add(kickMsgStr, OnKicked);
		custom.Add(retryMsgStr, OnRetry);
	}

	private void OnDisable()
	{
		if (cmdIdx < cmdQueue.Count)
		{
			Debug.LogWarning("Command being discarded...");
		}
		// Stops the command loop, then writes all of cmdQueue, including batches already run, as
		// JSON to a local file.
		StopCoroutine("CmdExecLoop");

		try
		{
			string json = LitJson.JsonMapper.ToJson(cmdQueue);
			LocalFileHandler.instance.Save(json, "MPCmdList.js");
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message);
		}

		SocketUtil.RemoveAction("disconnect", OnDisconnect);
		SocketUtil.RemoveAction("disconnectRoom", OnSomeoneDisconnect);
		custom.Enable(false);
		SocketUtil.Close();
	}
	
	private void OnCmd(SocketUtil.SocketResponse res)
	{
		// Every gameplay packet is a JSON object with a "msg" string; the leading prefix picks the
		// branch, and an unknown prefix is ignored without a log.
		Dictionary<string, string> dict = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(res.result);
		string msg = string.Empty;
		if (!dict.TryGetValue("msg", out msg))
		{
			Log("msg not found!!", "red");
			return;
		}

		if (msg.StartsWith(cmdKeyStr))
		{
			// parse ongoing cmd branch
			msg = msg.Remove(0, cmdKeyStr.Length);
			PlayerCmdBatch pCmdBatch = LitJson.JsonMapper.ToObject<PlayerCmdBatch>(msg);
			// Batches are only queued here; CmdExecLoop runs them later and in arrival order.
			cmdQueue.Add(pCmdBatch);
		}
		else if (msg.StartsWith(syncKeyStr))
		{
			// parse sync cmd branch
			msg = msg.Remove(0, syncKeyStr.Length);
			StageSyncInfo syncInfo = LitJson.JsonMapper.ToObject<StageSyncInfo>(msg);
			syncQueue.Add(syncInfo);
		}
		else if (msg.StartsWith(commKeyStr))
		{
			// parse tactic comm
			msg = msg.Remove(0, commKeyStr.Length);
			TacticComm comm = LitJson.JsonMapper.ToObject<TacticComm>(msg);
			DisplayComm(comm);
			Log(msg, "orange");
		}
	}

	private void OnHeartBeat(SocketUtil.SocketResponse res)
	{
		// Only the host tracks heartbeats; the message body is the sender's serial number.
		if (!IsHosting())
		{
			return;
		}

		Dictionary<string, string> dict = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(res.result);
		string msg = string.Empty;
		if (!dict.TryGetValue("msg", out msg))
		{
			Debug.LogWarning("msg not found!!");
			return;
		}
		int sn;
		// Rejects non-numbers and serial numbers outside the initial player list before indexing.
		if (!int.TryParse(msg, out sn) || initPlayerUIDs == null || sn < 0 || sn >= initPlayerUIDs.Count)
		{
			Debug.LogWarning("bad beat msg!!");
			return;
		}
		msg = UIDFromSN(sn);
		// Fallback when the list is missing: four entries stamped with the current time.
		if (lastBeatTime == null)
		{
			lastBeatTime = new List<float>();
			lastBeatTime.Add(Time.realtimeSinceStartup);
			lastBeatTime.Add(Time.realtimeSinceStartup);
			lastBeatTime.Add(Time.realtimeSinceStartup);
			lastBeatTime.Add(Time.realtimeSinceStartup);
		}
		// lastBeatTime can be shorter than initPlayerUIDs if StartCmdLoop has not run, so sn is
		// checked again.
		if (sn >= lastBeatTime.Count)
		{
			Debug.LogWarning("bad beat msg!!");
			return;
		}
		lastBeatTime[sn] = Time.realtimeSinceStartup;
	}

	private void OnTalk(SocketUtil.SocketResponse res)
	{
		Dictionary<string, string> dict = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(res.result);
		string msg = string.Empty;
		if (!dict.TryGetValue("msg", out msg))
		{
			Debug.LogWarning("msg not found!!");
			return;
		}
		Log(msg, "yellow");
	}

	private void OnKicked(SocketUtil.SocketResponse res)
	{
		Dictionary<string, string> dict = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(res.result);
		string msg = string.Empty;
		if (!dict.TryGetValue("msg", out msg))
		{
			Debug.LogWarning("msg not found!!");
			return;
		}
		// int.Parse throws if the body is not a number.
		int sn = int.Parse(msg);
		if (sn == playerSN)
		{
			// Being kicked closes this client's socket; the slot is still marked disconnected
			// below.
			SocketUtil.Close();
			Log("Y U kick me...", "red");
		}

		if (sn >= initPlayerUIDs.Count || sn < 0)
		{
			Log("Nobody were kicked", "red");
			return;
		}

		// Once marked disconnected, Update's heartbeat scan skips this player.
		playerConnected[sn] = false;
	}

	private void Kick(int sn)
	{
		StartCoroutine(Sending(sn.ToString(), kickMsgStr));
	}

	private void OnWait(SocketUtil.SocketResponse res)
	{
		Dictionary<string, string> dict = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(res.result);
		string msg = string.Empty;
		if (!dict.TryGetValue("msg", out msg))
		{
			Debug.LogWarning("msg not found!!");
			return;
		}
		
		// Body format is "T" or "F" followed by a UID: "Tabc" adds "abc" to the halted list,
		// "Fabc" removes it.
		if (!msg.StartsWith("T") && !msg.StartsWith("F"))
		{
			Debug.LogWarning("bad wait msg!!");
			return;
		}
		bool wait = msg.StartsWith("T");
		msg = msg.Substring(1);
		if (playerOnHalt == null)
		{
			playerOnHalt = new List<string>();
		}
		if (wait)
		{
			if (!playerOnHalt.Contains(msg))
			{
				playerOnHalt.Add(msg);
			}
		}
		else
		{
			playerOnHalt.Remove(msg);
		}
	}

	public void AllStartWaiting()
	{
		if (playerOnHalt == null)
		{
			playerOnHalt = new List<string>();
		}
		playerOnHalt.Clear();
		// Every initial player counts as loading until each one sends Wait(false).
		playerOnHalt = new List<string>(initPlayerUIDs);
	}
	
	public bool AllDoneLoading()
	{
		if (playerOnHalt == null)
		{
			// Reports not done before any waiting has begun.
			return false;
		}
		
		return playerOnHalt.Count == 0;
	}

	public int PlayerOnHaltCount()
	{
		if (playerOnHalt == null)
		{
			// -1 distinguishes "never set up" from zero players still loading.
			return -1;
		}
		return playerOnHalt.Count;
	}
	
	public void Wait(bool toWait)
	{
		string msg = toWait ? "T" : "F";
		msg += ClientData.instance.UserData.UID;
		StartCoroutine(Sending(msg, waitMsgStr));
	}
	
	public void Retry(int retry = -1)
	{
		StartCoroutine(Sending(retry.ToString(), retryMsgStr));
	}

	private void OnRetry(SocketUtil.SocketResponse res)
	{
		// The host sends retries and ignores them; other clients store the value for the scene
		// controller, using -1 when it does not parse.
		if (IsHosting())
		{
			return;
		}

		Dictionary<string, string> dict = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(res.result);
		string msg = string.Empty;
		if (!dict.TryGetValue("msg", out msg))
		{
			Debug.LogWarning("msg not found!!");
			return;
		}
		try
		{
			sc.waitForCoOpRetry = int.Parse(msg);
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.Message);
			sc.waitForCoOpRetry = -1;
		}
	}

	private void OnDisconnect(SocketUtil.SocketResponse res)
	{
		// After the message box closes, the stage fades out and the "UISystem" scene loads once
		// the fade delay has passed.
		StageMode.instance.MsgBox.Show(Caption.Get("Error"), "Disconnected!!", (go) =>
		{
			StageMode.instance.transition.FadeOut();
			StartCoroutine(MiscUtilities.DelayedLambda0Arg(StageTransitionController.fadeDelay, () => Application.LoadLevel("UISystem")));
		}, false);
	}

	private void OnSomeoneDisconnect(SocketUtil.SocketResponse res)
	{
		Debug.Log("Someone disconnect " + res.result);
		RaidPanel.ConnectRes cRes = LitJson.JsonMapper.ToObject<RaidPanel.ConnectRes>(res.result);
		SocketUtil.RoomObject room = ClientData.instance.raidCache;
		// hold the token!!
		if (cRes.UID == tokenHolderUID)
		{
			// pass the token to next player
			tokenHolderUID = GetNextPlayerUID(tokenHolderUID); 
		}
		
		room.member.Remove(cRes.UID);
		room.sequence.Remove(cRes.UID);
		playerUIDs.Remove(cRes.UID);
		deadPlayerUIDs.Remove(cRes.UID);

		// An unknown UID leaves playerConnected unchanged and only logs an error.
		int idx = initPlayerUIDs.FindIndex(uid => uid == cRes.UID);
		if (idx >= 0)
		{
			playerConnected[idx] = false;
		}
		else
		{
			Debug.LogError("...");
		}

		// take over unit of this player
		sc.Units.ForEach(u => {
			if (u.ownerUID == cRes.UID)
			{
				u.aiTakeOver = true;
			}
		});
		
		// if it's host,
		if (cRes.UID == hostUID)
		{
			// pass host to next player
			room.hostID = room.sequence[0];
			hostUID = room.hostID;
		}			
	}

	public void Talk(string msg)
	{
		StartCoroutine(Sending(msg, talkMsgStr));
	}

	public void Beat()
	{
		// The body is this client's serial number, which the host maps back through
		// initPlayerUIDs.
		StartCoroutine(Sending(playerSN.ToString(), beatMsgStr));
	}

	private IEnumerator Sending(string msg, string type)
	{
		Dictionary<string, string> param = new Dictionary<string, string>();
		param.Add("msg", msg);

		SocketUtil.SocketResponse res = new SocketUtil.SocketResponse();
		// Steps the socket call's enumerator by hand, yielding each value so this coroutine waits
		// on the same things; the response object is not read afterwards.
		IEnumerator e = custom.Call(type, param, res);
		while (e.MoveNext())
		{
			yield return e.Current;
		}
	}
	
	private IEnumerator StartHeartBeat()
	{
		// Repeats until the coroutine is stopped.
		while (true)
		{
			Beat();
			yield return new WaitForSeconds(heartBeatPeriod);
		}
	}

	public void Log(string msg, string color = null)
	{
		MiscUtilities.Log(msg, color);
	}

	public void StartCountDown(bool isHostTimer = false)
	{
		// Only the host may run the host timer; a client asking for one leaves the current
		// countdown as it is.
		if (isHostTimer && !IsHosting())
		{
			Debug.LogWarning("!!!!!!!!!");
			return;
		}
		countDownState = isHostTimer ? CountDownState.HostCountDown : CountDownState.CountDown;
		// Calling this again restarts the timer from the current time.
		countDownStartTime = Time.realtimeSinceStartup;
	}

	public void StopCountDown()
	{
		if (countDownState == CountDownState.Inactive)
		{
			return;
		}

		countDownStartTime = 0;
		countDownState = CountDownState.Inactive;
	}

	public bool IsHostTimeOut()
	{
		if (countDownState != CountDownState.HostCountDown)
		{
			return false;
		}
		
		// With default values the host timer expires 65 s after it started.
		return Time.realtimeSinceStartup - countDownStartTime >= thinkTimeThres + hostTimerThres;
	}

	public bool IsSelfTimeOut()
	{
		if (countDownState != CountDownState.CountDown)
		{
			return false;
		}
		
		// With default values the self timer expires 45 s after it started.
		return Time.realtimeSinceStartup - countDownStartTime >= thinkTimeThres;
	}

	private void Update()
	{
		if (IsHosting())
		{
			float now = Time.realtimeSinceStartup;
			// Runs every frame on the host; players already marked disconnected are skipped, and
			// the rest are kicked once their last beat is more than 22 s old.
			for (int i = 0; i < lastBeatTime.Count; i++)
			{
				if (!playerConnected[i])
				{
					continue;
				}

				if (now - lastBeatTime[i] > heartBeatThreshold)
				{
					Log("Player " + i.ToString() + " heart stopped", "red");
					Kick(i);					
				}
			}
		}

		if (!IsPlayerTurn())
		{
			return;
		}

		if (frameSkipCounter++ >= frameSkipPeriod)
		{
			frameSkipCounter = 0;
			// The self timer ends only this client's move, and only while it holds the token.
			if (IsSelfTimeOut())
			{
				StopCountDown();
				// when time's up
				// authorizes any message comes from me
				// ignore timer, break time bar
				if (IsMyTurn() && IsPlayerTurn())
				{
					// disable input before it broadcast to any players
					StageInputHandler.GetInstance().ChangeState<DisabledState>();
					HandlePlayerTimeOut(ClientData.instance.UserData.UID);
				}
			}
			if (IsHostTimeOut())
			{
				StopCountDown();
				// The host timer forces a timeout on whoever holds the token.
				HandlePlayerTimeOut(tokenHolderUID);
			}
		}
	}

	public void HandlePlayerTimeOut(string uid)
	{
		// Only the first unit owned by the UID is affected.
		Unit unit = sc.Units.Find(u => u.ownerUID == uid);
		if (unit == null)
		{
			Debug.LogError("What the hell?!");
			return;
		}

		// Undoes any unconfirmed move and marks the unit as acted, so CmdExecLoop's wait for
		// players no longer waits on it.
		unit.SetPosition(unit.lastGridPos);
		unit.IsActived = true;
	}

	public void SetupUIDLists()
	{
		if (playerUIDs == null)
		{
			playerUIDs = new List<string>();
		}
		playerUIDs.Clear();

		if (deadPlayerUIDs == null)
		{
			deadPlayerUIDs = new List<string>();
		}
		deadPlayerUIDs.Clear();

		// A host already set is kept; otherwise the first member of the room sequence hosts, and
		// it also starts with the token.
		if (string.IsNullOrEmpty(hostUID))
		{
			hostUID = ClientData.instance.raidCache.sequence[0];
		}
		tokenHolderUID = hostUID;

		playerUIDs.AddRange(ClientData.instance.raidCache.sequence);

		playerSN = playerUIDs.FindIndex(uid => uid == ClientData.instance.UserData.UID);
		// A separate copy, so later removals from playerUIDs do not shift serial numbers.
		initPlayerUIDs = new List<string>(playerUIDs);
	}

	public void StartCmdLoop()
	{
		playerConnected.Clear();
		lastBeatTime.Clear();
		for (int i = 0; i < initPlayerUIDs.Count; i++)
		{
			playerConnected.Add(true);
			// Each player's first beat is stamped 10 s into the future, giving 32 s before the
			// first kick is possible.
			lastBeatTime.Add(Time.realtimeSinceStartup + 10);
		}
		StopCoroutine("StartHeartBeat");
		StopCoroutine("CmdExecLoop");
		StartCoroutine(StartHeartBeat());
		StartCoroutine(CmdExecLoop());
	}

	public void FocusToUnitOfPlayer(string playerUID)
	{
		// AI-owned units are never focused.
		if (playerUID == "AI")
		{
			Debug.LogWarning(string.Empty);
			return;
		}

		if (IsPlayerTurn())
		{
			Unit unit = sc.Units.Find(u => u.ownerUID == playerUID);
			if (unit != null)
			{
				StageInputHandler.GetInstance().ChangeState<InitialState>();
				SceneController.GetInstance().MainCamera.LookAt(unit.transform.position, false);
				StageInputHandler.GetInstance().SelectUnitBypass(unit);
			}
		}
	}

	public void SendCmds(List<StageCommand> cmds, string nextPlayerUID)
	{
		if (cmdIdx < cmdQueue.Count)
		{
			Debug.LogWarning("Previous commands not exhausted yet...");
		}

		StageMode.instance.TimeBoard.Close();
		PlayerCmdBatch pCmdBatch = new PlayerCmdBatch();
		pCmdBatch.from = ClientData.instance.UserData.UID;
		pCmdBatch.to = nextPlayerUID;
		pCmdBatch.cmds = cmds;

		// The token moves locally at once when it goes to another player; receivers update theirs
		// when the batch arrives.
		if (pCmdBatch.from != pCmdBatch.to)
		{
			tokenHolderUID = nextPlayerUID;
		}

		string msg = LitJson.JsonMapper.ToJson(pCmdBatch);
		SendGamePlayPacket(cmdKeyStr, msg);
	}

	public void SendTurnChangeCmd(int toTurn)
	{
		if (!IsHosting())
		{
			Log("Non-host player can not send turn change cmd!", "red");
			return;
		}

		StageCommand turnChangeCmd = new StageCommand();
		turnChangeCmd.type = StageCommand.CommandType.ChangeTurn;
		// A ChangeTurn command carries the current TurnCount in turn and the target turn in
		// subUnitIdx.
		turnChangeCmd.turn = sc.gameState.TurnCount;
		turnChangeCmd.subUnitIdx = toTurn;
		List<StageCommand> cmds = new List<StageCommand>();
		cmds.Add(turnChangeCmd);

		PlayerCmdBatch pCmdBatch = new PlayerCmdBatch();
		pCmdBatch.from = hostUID;
		// The batch is addressed to no player.
		pCmdBatch.to = null;
		pCmdBatch.cmds = cmds;

		string msg = LitJson.JsonMapper.ToJson(pCmdBatch);
		SendGamePlayPacket(cmdKeyStr, msg);
	}

	public bool CmdDontRec
	{
		get { return cmdIsExecuting; }
	}
	
	private bool cmdListening = false;
	private bool cmdIsExecuting = false;

	/// <summary>
	/// Only one loop runs: a second start finds cmdListening set and exits. Each pass waits out
	/// game end, turn changes, syncing and co-op waits, then either drives local turn flow when the
	/// queue is used up or validates and runs the next batch.
	/// </summary>
	private IEnumerator CmdExecLoop()
	{
		if (cmdListening)
		{
			Debug.LogWarning("CmdExecLoop already running!");
			yield break;
		}
		cmdListening = true;
		while (true)
		{
			if (sc.gameIsEnding)
			{
				yield return null;
				continue;
			}
			if (sc.panelInfo.turnChanging || syncing || sc.CoOpIsWaiting)
			{
				yield return null;
				continue;
			}

			// no pending command to execute
			if (cmdIdx >= cmdQueue.Count)
			{
				// exec ai only when I have the token
				if (!IsMyTurn() || sc.gameState.CurrentTurn != (int)GameState.Turn.Player)
				{
					StageMode.instance.TimeBoard.Close();
					yield return null;
					continue;
				}

				// check whether any player unit has not acted yet
				bool waitForPlayer = false;
				foreach (string uid in playerUIDs)
				{
					Unit ownerUnit = sc.Units.Find(u => u.ownerUID == uid);
					if (ownerUnit != null && !ownerUnit.IsActived)
					{
						waitForPlayer = true;
						break;
					}
				}
				// While any player unit has not acted, the loop shows the token holder's timer and
				// checks again every half second.
				if (waitForPlayer)
				{
					AvatarObject avaObj = sc.GetCoOpAvatarObjWithUID(tokenHolderUID);
					StageMode.instance.TimeBoard.Show(avaObj.name, thinkTimeThres, tokenHolderUID);
					yield return new WaitForSeconds(0.5f);
					continue;
				}

				// I can be AI (client auth server) while playing
				for (int i = 0; i < sc.Units.Count; i++)
				{
					if (sc.Units[i].Team == 0 && !sc.Units[i].IsActived && 
						(sc.Units[i].ownerUID.Equals("AI") || sc.Units[i].aiTakeOver) &&
						(int)sc.Units[i].HP > 0)
					{
						AI.currentNote = AI.allyNote;
						StageMode.instance.TimeBoard.Close();
						IEnumerator e = sc.MoveAIUnit(sc.Units[i]);
						while (e.MoveNext())
						{
							yield return null;
						}
					}
				}
				yield return null;
				continue;
			}

			// check uid authorization
			bool skip = false;
			// A batch with no recipient is skipped.
			if (string.IsNullOrEmpty(cmdQueue[cmdIdx].to))
			{
				Log("Invalid UID from " + cmdQueue[cmdIdx].from, "red");
				skip = true;
			}
			// recv token from server
			else if (cmdQueue[cmdIdx].from == ClientData.instance.UserData.UID)
			{
				tokenHolderUID = cmdQueue[cmdIdx].to;
				skip = true;
			}
			// cmds ALWAYS come from token holder or HOST!!
			if (cmdQueue[cmdIdx].from != tokenHolderUID &&
			    cmdQueue[cmdIdx].from != hostUID)
			{
				Log("Illegal cmd: " + LitJson.JsonMapper.ToJson(cmdQueue[cmdIdx]), "red");
				skip = true;
			}
			// A skipped batch still moves cmdIdx forward, so one bad batch never blocks the queue.
			if (skip)
			{
				cmdIdx++;
				yield return new WaitForSeconds(0.5f);
				continue;
			}
			
			// start doing the cmds
			StopCountDown();
			// The token moves before the commands run, so IsMyTurn reflects the new holder
			// afterwards.
			tokenHolderUID = cmdQueue[cmdIdx].to;
			List<StageCommand> cmds = cmdQueue[cmdIdx].cmds;
			for (int i = 0; i < cmds.Count; i++)
			{
				cmdIsExecuting = true;
				StageMode.instance.TimeBoard.Close();
				cmdExecutor.ExecuteCommand(cmds[i]);
				// Each command finishes, including any unit animation it starts, before the next
				// one begins.
				while (EnemyAI.unitIsActing)
				{
					yield return new WaitForSeconds(0.5f);
				}
				cmdIsExecuting = false;
			}

			// after receive token, check cmds from or to YOU!
			if (cmdQueue[cmdIdx].to != cmdQueue[cmdIdx].from && sc.gameState.CurrentTurn == (int)GameState.Turn.Player)
			{
				if (IsMyTurn())
				{
					// start count down
					StartCountDown();
					StageMode.instance.TimeBoard.Show(ClientData.instance.AvatarData.name, thinkTimeThres, ClientData.instance.UserData.UID);
				}
				// check host taking token time
				else if (IsHosting())
				{
					StartCountDown(true);
				}
			}
			else
			{
				StageMode.instance.TimeBoard.Close();
			}
			
			cmdIdx++;
		}
	}

	public void FocusFirstPlayerUnit()
	{
		if (!IsPlayerTurn())
		{
			Debug.LogWarning("Not players turn yet");
			return;
		}
		FocusToUnitOfPlayer(tokenHolderUID);
		// As in CmdExecLoop, the token holder times itself and the host times the holder.
		if (IsMyTurn())
		{
			StartCountDown();
		}
		else if (IsHosting())
		{
			StartCountDown(true);
		}
	}

	public StageSyncInfo BakeSyncInfo(int sn = 0)
	{
		StageSyncInfo info = new StageSyncInfo();
		info.sn = sn;
		info.turn = sc.gameState.TurnCount;
		info.rIdx = BattleLogic.GetCurrentRndIdx();
		if (info.units == null)
		{
			info.units = new List<UnitSyncInfo>();
		}
		// Only units in sc.Units are written, so dead units are absent, and SyncStage treats
		// absence as death.
		for (int i = 0; i < sc.Units.Count; i++)
		{
			info.units.Add(new UnitSyncInfo(sc.Units[i]));
		}

		return info;
	}

	public void SendSyncInfo(StageSyncInfo info = null)
	{
		if (info == null)
		{
			info = BakeSyncInfo();
		}
		string json = LitJson.JsonMapper.ToJson(info);
		Log(json, "cyan");
		SendGamePlayPacket(syncKeyStr, json);
	}

	public void SendGamePlayPacket(string keyStr, string msg)
	{
		StartCoroutine(Sending(keyStr + msg, cmdMsgStr));
	}

	public bool CheckConsistency(StageSyncInfo info)
	{
		// compare info with self info
		// check turn
		if (syncQueue[syncQueue.Count - 1].turn != sc.gameState.TurnCount)
		{
			return false;
		}
		// check unit count
		if (info.units.Count != sc.Units.Count)
		{
			return false;
		}

		// check random table idx
		if (info.rIdx != BattleLogic.GetCurrentRndIdx())
		{
			return false;
		}
		
		// check unit property
		for (int i = 0; i < info.units.Count; i++)
		{
			if (info.units[i].initIdx != sc.Units[i].initIdx)
			{
				return false;
			}
			if (info.units[i].hp != (int)sc.Units[i].HP)
			{
				return false;
			}
			if (info.units[i].pos != sc.Units[i].gridPos)
			{
				return false;
			}
		}
		return true;
	}
	
	// sync with all data with one
	private bool syncing = false;
	public IEnumerator SyncStage()
	{
		// A second call while a sync is running returns at once; the flag also pauses CmdExecLoop.
		if (syncing)
		{
			yield break;
		}
		syncing = true;
		float syncStart = Time.realtimeSinceStartup;
		// Waits up to syncTimeThreshold seconds for a snapshot of the current turn, checking once
		// per frame.
		while ((syncQueue.Count == 0 || syncQueue[syncQueue.Count - 1].turn != sc.gameState.TurnCount) &&
		       Time.realtimeSinceStartup - syncStart < syncTimeThreshold)
		{
			yield return null;
		}
		if (syncQueue.Count == 0 || syncQueue[syncQueue.Count - 1].turn != sc.gameState.TurnCount)
		{
			Log("Sync info not received!!", "red");
			syncing = false;
			yield break;
		}
		
		StageSyncInfo info = syncQueue[syncQueue.Count - 1];
		if (!CheckConsistency(info))
		{
			Log("Out-of-sync!!", "yellow");
			// turn count
			if (info.turn != sc.gameState.TurnCount)
			{
				Log("Turn count out-of-sync!!", "yellow");
				sc.gameState.TurnCount = info.turn;
			}
			// random table
			if (info.rIdx != BattleLogic.GetCurrentRndIdx())
			{
				Log("Random table idx out-of-sync!!" + info.rIdx.ToString() + " : " + BattleLogic.GetCurrentRndIdx().ToString(), "yellow");
			}
			// unit info
			for (int i = 0; i < info.units.Count; i++)
			{
				// Units are matched by initIdx, not position; a unit found only among the dead is
				// respawned, and one found nowhere aborts the whole sync.
				Unit unit = sc.GetUnitWithInitIdx(info.units[i].initIdx);
				if (unit == null)
				{
					unit = sc.DeadUnits.Find(u => u.initIdx == info.units[i].initIdx);
					if (unit == null)
					{
						Log("Fatal error!! Unit with initIdx " + info.units[i].initIdx.ToString() + " not found!!", "red");
						syncing = false;
						yield break;
					}
					Log("Out-of-sync:" + unit.initIdx.ToString() + " should be alive", "yellow");
					sc.RespawnUnit(unit);
				}
				if (info.units[i].hp != (int)unit.HP)
				{
					Log("Out-of-sync: " + unit.initIdx.ToString() + " HP", "yellow");
					unit.HP = info.units[i].hp;
				}
				if (info.units[i].pos != unit.gridPos)
				{
					Log("Out-of-sync: " + unit.initIdx.ToString() + " pos", "yellow");
					// lastGridPos is set as well, so a later timeout reset returns the unit to the
					// synced cell.
					unit.lastGridPos = info.units[i].pos;
					unit.gridPos = unit.lastGridPos;
				}
			}
			// check if any unit from opp side should be revived
			if (sc.Units.Count > info.units.Count)
			{
				List<Unit> zombies = new List<Unit>();
				for (int i = 0; i < sc.Units.Count; i++)
				{
					Unit unit = sc.Units[i];
					if (!info.units.Exists(usi => usi.initIdx == unit.initIdx))
					{
						Log("Out-of-sync: " + unit.initIdx.ToString() + " should be dead", "yellow");
						zombies.Add(unit);
					}
				}
				zombies.ForEach(z => z.DeathNoAnim(z));
			}
		}
		syncing = false;
	}
	
	private const string commKeyStr = "_COmm_";
	
	static private string[] commFlagPrefabPaths = new string[]
	{
		"Misc/CommFlag00",
		"Misc/CommFlag01",
		"Misc/CommFlag02",
		"Misc/CommFlag03",
	};
	private List<GameObject> commFlags = new List<GameObject>();
	/// <summary>
	/// Starting at -10 lets the first call through, since elapsed time then exceeds the 5 s
	/// cooldown.
	/// </summary>
	private float commTimer = -10.0f;
	private float commCDSec = 5.0f;
	public void SendComm(TacticCommType commType, int x = -1, int y = -1)
	{
		// Calls within 5 s of the last accepted one are dropped, not queued.
		if (Time.realtimeSinceStartup - commTimer < commCDSec)
		{
			Log("Comm in CD");
			return;
		}

		commTimer = Time.realtimeSinceStartup;
		TacticComm comm = new TacticComm();
		comm.type = (int)commType;
		comm.UID = ClientData.instance.UserData.UID;
		comm.x = x;
		comm.y = y;

		string json = LitJson.JsonMapper.ToJson(comm);
		SendGamePlayPacket(commKeyStr, json);
	}

	public void SendComm(TacticCommType commType, Point commPos)
	{
		SendComm(commType, commPos.X, commPos.Y);
	}

	public void DisplayComm(TacticComm comm)
	{
		if (comm == null || comm.type == 0)
		{
			return;
		}

		// The sender's position in the live rotation picks its flag, so each player's flag moves
		// instead of stacking.
		int pIdx = playerUIDs.FindIndex(uid => uid == comm.UID);
		if (pIdx < 0)
		{
			Log("Bad comm, invalid UID!!", "red");
			return;
		}
		string content = Caption.Get("TComm_" + comm.type);

		// target unit
		Unit tUnit = sc.Units.Find(u => u.ownerUID == comm.UID);
		if (tUnit == null)
		{
			// A dead speaker's unit is still used as the popup anchor.
			tUnit = sc.DeadUnits.Find(u => u.ownerUID == comm.UID);
			if (tUnit == null)
			{
				Log("Can't find speaking unit", "red");
				return;
			}
		}

		Popup.Show(Caption.Get("unit_" + tUnit.UnitID), content, tUnit.transform, sc.PopupLayer.transform, 3);

		if (comm.x < 0 || comm.y < 0)
		{
			return;
		}

		// Grid x and y map to world x and z, with the height of that cell as world y.
		Vector3 pos = new Vector3(comm.x, MapContainer.GetInstance().GetGridHeight(new Point(comm.x, comm.y)), comm.y);
		commFlags[pIdx].transform.position = pos;

		commFlags[pIdx].SetActive(true);
	}
}
