/*
 * Holds live and saved stage state and the commands that drive a battle. LiveTactics tracks one
 * active song skill, its singer and the turn it began, and StopSinging closes the song's buffs on
 * every unit and restores stage music. UnitSaveData and StageSaveData are snapshots: the
 * UnitSaveData constructor captures a live unit, OverwriteUnit pushes the snapshot back, and
 * BakeFromUserData builds one from a player's account data. StageCmdExecutor replays StageCommand
 * objects by finding units through their initial index, and the remaining classes carry settings
 * and command batches between client and host.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

using CodeStage.AntiCheat.ObscuredTypes; // the namespace where anti-cheating types are stored.


//管理lifetactics資訊
public class LiveTactics
{
    public Skill SongSKill; //Song的技能。有值(非Null)的時候代表有Song存在。
    public Point UseUnitPoint; //使用Song的Unit的座標
    public Unit UseUnit; //使用Song的Unit本尊。有值的時候代表此Unit尚存在於場上?
    public int ActiveTurn; // 計算Song的回合數使用。
    public SongController SkillFX;

    public LiveTactics()
    {
        SongSKill = null;
        UseUnitPoint = new Point(-1, -1);
        UseUnit = null;
        ActiveTurn = -1; //-1=not active. start from 0.
    }

    //檢查目前是否有Song存在。
    public bool isSinging
    {
        get
        {
            // All three fields must be set for a song to count. A turn of 0 is valid, so only the
            // reset value -1 reads as stopped.
            if (SongSKill == null || UseUnit == null || ActiveTurn < 0)
                return false;
            else
                return true;
        }
    }

    //開始唱Song
    public void StartSinging(Skill skill, Unit unit, Point gridPos, int turn)
    {
        SongSKill = skill;
        UseUnit = unit;
        UseUnitPoint = gridPos;
        ActiveTurn = turn;
    }

    //停止唱Song
    public void StopSinging()
    {
        // SkillFX is only assigned in CreateSkillFX, so that must run before this. The loop below
        // reads SongSKill, which is why the fields are reset only afterwards.
        SkillFX.CloseSong();
        
        // 處理buff去除
        SceneController sc = SceneController.GetInstance();
        for (int i = 0; i < sc.Units.Count; i++) {
            Unit u = sc.Units[i];
            if (u.songBuffsEffect.Count > 0) {
                // Each of the current song's buff IDs is used as a key into songBuffsEffect to
                // close its effect, and then the whole collection is cleared.
                for (int j = 0; j < SongSKill.buffIDs.Count; j++) {
                    u.songBuffsEffect [SongSKill.buffIDs [j]].BuffFX.CloseBuff ();
                }
                u.songBuffsEffect.Clear ();
            }
        }

        // Restores the same values the constructor uses, so isSinging turns false.
        SongSKill = null;
        UseUnitPoint = new Point(-1, -1);
        UseUnit = null;
        ActiveTurn = -1;

        // 恢復BGM的狀態。
        if (string.IsNullOrEmpty (QuestPassData.BGM)) {
            int playerTurn = SceneController.GetInstance ().gameState.CurrentTurn;
            if (Unit.ConvertToFaction (playerTurn) != Unit.Faction.Player) {
                MusicManager.play ("BGM/SystemStage/enemy", 1f, 1f);
            } else {
                MusicManager.play ("BGM/SystemStage/ally", 1f, 1f);
            }
        } else {
            MusicManager.play ("BGM/" + QuestPassData.BGM, 1f, 1f);
        }
    }

    public void CreateSkillFX(GameObject songPrefab, String songBGMName, Transform singer)
    {
        // Reuses a SongController already on the prefab and adds one only when none exists, so
        // repeated calls do not stack components.
        SkillFX = songPrefab.GetComponent<SongController>();
        if (SkillFX == null) {
            SkillFX = songPrefab.AddComponent<SongController>();
        }

        SkillFX.CreateSong (songBGMName);

        // 設定位置
        songPrefab.transform.parent = singer;
        // The parent is set first so the offset is relative to the singer: -0.3 + 0.15 puts the
        // effect 0.15 units below the singer's origin.
        songPrefab.transform.localPosition = new Vector3(0, -0.3f + 0.15f, 0);
    }
}

public class StageCmdExecutor : MonoBehaviour
{
    List<StageCommand> commands;
    SceneController sc = null;

    public void SetCommands(List<StageCommand> cmds)
    {
        commands = cmds;
    }
    public bool ExecuteCommand(StageCommand cmd)
    {
        // The scene controller is fetched lazily on the first command and cached for later ones.
        if (sc == null)
            sc = SceneController.GetInstance();
        
        if (cmd == null)
            return false;

        // Every command looks up its unit, but only a non-negative index updates
        // BattlePanel.CurrentUnit. The default -1 leaves the panel as it is.
        Unit unitToBeExec = sc.GetUnitWithInitIdx(cmd.subUnitIdx);
        if (cmd.subUnitIdx >= 0)
        {
            BattlePanel.CurrentUnit = unitToBeExec;
        }

        if(cmd.type == StageCommand.CommandType.Move)
        {
            ExecuteMoveCmd(cmd);
        }
        else if (cmd.type == StageCommand.CommandType.Skill)
        {
            ExecuteSkillCmd(cmd);
        }
        else if (cmd.type == StageCommand.CommandType.Activated)
        {
            if (unitToBeExec == null)
                return false;

            // Activation is applied only to a unit of the team whose turn it is. Other units are
            // left unchanged and the method still returns true.
            if (unitToBeExec.Team == sc.gameState.CurrentTurn)
            {
                unitToBeExec.IsActived = true;
            }
        }
        else if (cmd.type == StageCommand.CommandType.ChangeTurn)
        {
            Debug.LogWarning("Not implemented yet");
        }

        // Returns false only for a null command or an Activated command whose unit is missing.
        // Results from the move and skill helpers are not passed on.
        return true;
    }

    private bool ExecuteMoveCmd(StageCommand cmd)
    {
        Unit unitToBeExec = sc.GetUnitWithInitIdx(cmd.subUnitIdx);
        if (unitToBeExec == null)
        {
            Debug.LogError("Missing unit!! idx:" + cmd.subUnitIdx);
            return false;
        }
        
        // Sets EnemyAI.unitIsActing before the unit starts to move.
        EnemyAI.unitIsActing = true;
        Point p = new Point(cmd.objCellX, cmd.objCellY);
        unitToBeExec.Move(p);
        return true;
    }

    private bool ExecuteSkillCmd(StageCommand cmd)
    {
        Unit unitToBeExec = sc.GetUnitWithInitIdx(cmd.subUnitIdx);
        if (unitToBeExec == null)
        {
            Debug.LogError("Missing unit!! idx:" + cmd.subUnitIdx);
            return false;
        }

        EnemyAI.unitIsActing = true;
        Point p = new Point(cmd.objCellX, cmd.objCellY);

        // Target grid, unit and skill go into gameState before PrepareAttack and the coroutine
        // run. If the unit has no skill with sklID, List.Find leaves CurrentSkill null.
        sc.gameState.CurrentTargetGrid = MapContainer.GetInstance().GetGrid(p);
        sc.gameState.CurrentUnit = unitToBeExec;
        sc.gameState.CurrentSkill = unitToBeExec.Skills.Find(es => es.skill.id == cmd.sklID);
        unitToBeExec.PrepareAttack(p);
        // The action runs as a coroutine on the unit, so it carries on over later frames after
        // this method has returned.
        unitToBeExec.StartCoroutine(unitToBeExec.ActionCoroutine());
        return true;
    }

    private void Start()
    {


    }

    private void Update()
    {


    }
}

public class UnitSaveData
{
    public int ID;
    public int HP;
    public int Lv;
    public Point gridPos;
    /// <summary>
    /// Euler angles are kept as three floats. OverwriteUnit restores the rotation only when exactly
    /// three are present.
    /// </summary>
    public float[] eularAngle;
    public int team;
    public bool activated;
    public bool isDead = false;
    public bool isProp = false;
    public float height;
    public bool isBorrowed = false;
    public int aiType = (int) AI.AIType.Passive; // 為Passive，防止錯誤，此種狀態最安全

    //Let last this two var for save backward compatibility
    public bool aiRandom = false;
    public bool isSinger = false; // is singing

    /// <summary>
    /// The constructor stores the unit's own list reference, not a copy, and OverwriteUnit hands
    /// that same list back.
    /// </summary>
    public List<EquippedBuff> buffs;
    /// <summary>
    /// Created up front because both the constructor and BakeFromUserData append to it. A second
    /// bake on the same object adds duplicates.
    /// </summary>
    public List<EquipSkillData> skillIDs = new List<EquipSkillData>();

    // Added for C1.5
    public int initIdx;
    public string ownerUID;


    public UnitSaveData() { }

    public UnitSaveData(Unit u, bool singingSong = false)
    {
        ID = u.UnitID;
        HP = u.HP;
        Lv = u.Lv;
        gridPos = u.gridPos;
        Vector3 angle = u.transform.rotation.eulerAngles;
        eularAngle = new float[] { angle.x, angle.y, angle.z };

        team = u.Team;
        activated = u.IsActived;
        buffs = u.buffs;
        // A unit whose GameObject is inactive is saved as dead, and OverwriteUnit deactivates it
        // again.
        isDead = !u.gameObject.activeSelf;
        isProp = u.isProp;
        height = u.rawHeight;
        aiType = (int)u.aiType;
        aiRandom = u.GetAIRandom();
        isBorrowed = u.isBorrowed;

        for (int i = 0; i < u.Skills.Count; i++)
        {
            skillIDs.Add(new EquipSkillData(u.Skills[i].skill.id, (int)u.Skills[i].Num));
        }

        isSinger = singingSong;

        ownerUID = u.ownerUID;
        initIdx = u.initIdx;
    }

    public bool IsAI()
    {
        // A missing or empty owner, or the literal owner "AI", counts as AI-controlled.
        return (string.IsNullOrEmpty(ownerUID) || ownerUID == "AI");
    }

    public void OverwriteUnit(Unit u)
    {
        u.HP = HP;
        u.Lv = Lv;
        u.buffs = buffs;
        u.IsActived = activated;
        u.isProp = isProp;
        u.Height = height;
        u.aiType = (AI.AIType)aiType;
        u.SetAIRandom(aiRandom);
        u.isBorrowed = isBorrowed;

        u.ownerUID = ownerUID;
        u.initIdx = initIdx;

        // Skills are appended to the unit's existing list rather than replacing it.
        for (int i = 0; i < skillIDs.Count; i++) {
            u.Skills.Add(new Unit.EquipSkill(skillIDs[i].id, skillIDs[i].num));
        }

        // Rotation is restored only for living units, since dead ones are just deactivated.
        if (isDead) {
            u.gameObject.SetActive(false);
        } else {
            if (eularAngle != null && eularAngle.Length == 3)
                u.transform.rotation = Quaternion.Euler(eularAngle[0], eularAngle[1], eularAngle[2]);
        }
    }

    // 從User的資料庫裡面更新生成資料 - call from sequence only!!
    public void BakeFromUserData(UserDataObject udo, int id) {

        UnitDataObject UDO = ClientData.GetUnitData(id);
        UnitObject UO = udo.GetUnitObjByID(id);
        ID = id;
        // A level already saved above 0 is kept. Only a missing level is taken from the player's
        // unit. HP is then recomputed from the unit's max HP, growth curve and that level.
        if (Lv <= 0 && UO != null)
        {
            Lv = UO.GetLv();
        }

        HP = UnitNumericalData.getNewHp(UDO.maxHP, (UnitNumericalData.TalentType) UDO.curveHP , Lv);
        activated = false;
        buffs = new List<EquippedBuff>();
        isDead = false;
        isProp = false;
        aiType = (int) AI.AIType.Passive;
        aiRandom = false;
        isBorrowed = false;

        // Skills are baked only for player-team units that the user owns. Fixed skills get count
        // -2.
        if (udo != null && UO != null && team == (int)Unit.Faction.Player)
        {
            for (int i = 0; i < UDO.fixedSkill.Count; i++)
            {
                skillIDs.Add(new EquipSkillData(UDO.fixedSkill[i], -2));
            }

            // The unit's three equipped slots are then added, skipping negative IDs and skills
            // already listed as fixed. For example, slot skill 5 with an inventory entry of count
            // 3 becomes (5, 3), and a skill with no inventory entry gets count 0.
            int[] srcNeedSkill = { UO.skill1, UO.skill2, UO.skill3 };
            foreach (int uoSkill in srcNeedSkill)
            {
                int needNum = 0;
                if (uoSkill < 0 || UDO.fixedSkill.Contains(uoSkill))
                    continue;

                ObjectContainer skillNum = udo.skills.Find(oc => oc.id == uoSkill);
                if (skillNum != null) needNum = skillNum.num;

                skillIDs.Add(new EquipSkillData(uoSkill, needNum));
            }
        }

        isSinger = false;

        ownerUID = udo.UID;

    }

    public class EquipSkillData
    {
        public int id;
        public int num;
        public EquipSkillData()
        {
            id = -1;
            num = -1;
        }
        public EquipSkillData(int i, int n)
        {
            id = i;
            num = n;
        }
    }

}

public class StageSaveData
{
    public int StageID;
    public int AreaID;
    public string AreaName;
    public string BGM;
    public int OpenedChest;
    public bool isPvP;
    public int Width;
    public int Height;
    
    public int difficutly;
    public bool allyIsFriend;
    public string allyUID;
    public AvatarObject allyAvatar;
    public UserDataObject allyData;
    public AvatarObject PvPAvatar;
    public RankingObject PvPRanking;
    public GameState gameState;
    public List<UnitSaveData> Units;
    public List<UnitSaveData> DeadUnits;
    public List<UnitSaveData> props;
    public List<ObjectContainer> skills;
    public List<Point> Chests;
    /// <summary>
    /// Null when no song is active.
    /// </summary>
    public AliveSongSave AliveTactics = null;
    public int numNonEnemyDeath = 0;

    public class AliveSongSave
    {
        /// <summary>
        /// The song is saved as a skill ID, and the singer as its grid point rather than a live
        /// reference.
        /// </summary>
        public int SongSkill;
        public Point UseUnitPoint;
        public int ActiveTurn;
    }
}

// for multiplayer setting only
public class MultiPlayUserData
{
    public string UID;
    public List<SkillObject> skillLvList;
    public List<ObjectContainer> skillNumList;
    public AvatarObject avatarData;

    public MultiPlayUserData() {
        skillLvList = new List<SkillObject>();
        skillNumList = new List<ObjectContainer>();
        avatarData = null;
    }

    // 從User的資料庫裡面更新生成資料
    public void BakeFromUserData(UserDataObject udo, int unitID)
    {
        if (udo == null)
        {
            Debug.LogWarning("Invalid UserData!");
            return;
        }

        UnitObject UO = udo.GetUnitObjByID(unitID);
        int[] srcNeedSkill = { UO.skill1, UO.skill2, UO.skill3 };

        foreach (int skillID in srcNeedSkill)
        {
            SkillObject skillLv = udo.skillObjs.Find(so => so.id == skillID);
            ObjectContainer skillNum = udo.skills.Find(oc => oc.id == skillID);
            if (skillLv != null)
                skillLvList.Add(skillLv);
            if (skillNum != null)
                skillNumList.Add(skillNum);
        }

    }
}

public class MultiPlayPackage
{
    public enum type
    {
        //client -> host
        StageSetting,

        //client <-> host
        StageCmd,

        //client <- host
        StageSample,

        //client <- host
        Ack,
        
        //client <-> host
        Msg,

        Invalid
    }
    public string packData = null;
    /// <summary>
    /// A new package reports Invalid until a type is set. The payload itself is the packData
    /// string.
    /// </summary>
    public type packType = type.Invalid;

}

[Serializable]
public class StageSettingData
{                
    public List<UnitSaveData>       units;
    public List<MultiPlayUserData>  playerData;
    public int randTableSeed = -1;
    public int randTableSize = -1;
    public int areaID = -1;
    public int stageID = -1;

    /// <summary>
    /// Both lists are created here, so a new instance can be filled directly.
    /// </summary>
    public StageSettingData()
    {
        units = new List<UnitSaveData>();
        playerData = new List<MultiPlayUserData>();
    }
}

public class StageCommand
{
    public enum CommandType
    {
        Move, 
        Skill,
        Activated, //true or false
        ChangeTurn,
        PassiveSkill,
        Buff,
        RemoveUnit // 從stage中移除此Unit
    }

    public enum ExecTime
    {
        OnStageStart,
        OnTurnStart,
        OnAction,
        OnTurnEnd,
        OnActedUpon,
        Invalid
    }

    public CommandType type;
    public ExecTime time = ExecTime.Invalid;
    public int turn = -1;
    /// <summary>
    /// Left at -1 when a command has no acting unit. ExecuteCommand then leaves
    /// BattlePanel.CurrentUnit alone.
    /// </summary>
    public int subUnitIdx = -1;

    public int objCellX;
    public int objCellY;
    public int sklID = -1;
    public int objUnitIdx = -1;

    public StageCommand() { }

    /// <summary>
    /// All three Bake helpers mark their command OnAction. The cell is passed by ref but only read,
    /// and its X and Y are copied into objCellX and objCellY.
    /// </summary>
    public static StageCommand BakeMoveCommand(int unitIdx, ref Point cell, int turn)
    {
        StageCommand cmd = new StageCommand();

        cmd.type = CommandType.Move;
        cmd.time = ExecTime.OnAction;
        cmd.subUnitIdx = unitIdx;
        cmd.objCellX = cell.X;
        cmd.objCellY = cell.Y;
        cmd.turn = turn;
        return cmd;
    }

    public static StageCommand BakeSkillCommand(int unitIdx, ref Point cell, int skillId, int turn)
    {
        return new StageCommand()
        {
            type = CommandType.Skill,
            time = ExecTime.OnAction,
            subUnitIdx = unitIdx,
            objCellX = cell.X,
            objCellY = cell.Y,
            sklID = skillId,
            turn = turn
        };
    }

    /// <summary>
    /// An Activated command carries no cell or skill, so objCellX and objCellY stay 0 and sklID
    /// stays -1.
    /// </summary>
    public static StageCommand BakeActivatedCommand(int unitIdx, int turn)
    {
        return new StageCommand()
        {
            type = CommandType.Activated,
            time = ExecTime.OnAction,
            subUnitIdx = unitIdx,
            turn = turn
        };
    }
    
}

/// <summary>
/// Bundles StageCommand objects with two strings. The list is not created here, so it stays null
/// until assigned.
/// </summary>
public class PlayerCmdBatch
{
    public string from;
    public string to;
    public List<StageCommand> cmds;

}
