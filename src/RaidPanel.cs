/*
 * Runs the raid lobby panel. In LOBBY state it lists the server's rooms for the current area,
 * stage and difficulty, and in RAID state it shows the members of the joined room held in
 * ClientData.instance.raidCache. Creating or joining a room goes through a REST call, then a
 * socket connection, then a GetRoom refresh, and socket events for members joining or leaving edit
 * raidCache and reload it from the server. Gen rebuilds the card grid for whichever state is
 * current. The host's StartRaid builds a StageSettingData into QuestPassData.multiData, registers
 * the stage with the server and broadcasts it on the talk channel behind a prefix, so other
 * members' OnTalk passes it to OnStart and each client loads the Stage scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

public class RaidPanel : MonoBehaviour
{
    public GameObject RaidMemberObjectPrefab;
    public GameObject RaidHostObjectPrefab;
    public ChatPostObject[] PostCache;
    /// <summary>
    /// Cards currently parented under Grid; Gen destroys and clears them before each rebuild.
    /// </summary>
    public List<SNSCardObject> Cards;
    public UIGrid Grid;
    public SpringPanel SpringPanel;
    public UILabel title;
    public UIButton StartButton;
    /// <summary>
    /// LOBBY shows room cards built from rooms, RAID shows member cards built from raidCache; Gen,
    /// StartingTalk and Close branch on it.
    /// </summary>
    public enum RaidLobbyState
    {
        LOBBY,
        RAID,
    }
    /// <summary>
    /// Sent as areaID and questID in the ListRooms and CreateRoom requests and copied into the
    /// stage settings; Setup overwrites the defaults of 10.
    /// </summary>
    public int areaID = 10;
    public int stageID = 10;
    /// <summary>
    /// Sent with ListRooms, CreateRoom and CreateStage and copied to QuestPassData.difficulty;
    /// nothing in this class assigns it.
    /// </summary>
    public int difficulty;
    /// <summary>
    /// Filled by Setup; StartRaid reads its ally and enemy slots, so Setup has to run before a raid
    /// is started.
    /// </summary>
    QuestObject questData;
    /// <summary>
    /// Last room list from ListRooms; it stays null until a successful response, and both Gen in
    /// LOBBY and JoinRaid enumerate it.
    /// </summary>
    SocketUtil.RoomObject[] rooms;
    RaidLobbyState state;

    /// <summary>
    /// Filled by the fetch callbacks in StartingRaid and set to null when a fetch returns nothing,
    /// which makes StartingRaid stop.
    /// </summary>
    public List<UserDataObject> playerDataList;
    public List<AvatarObject> playerAvatarList;

    public void Setup(int area,int stage)
    {
        areaID = area;
        stageID = stage;

        // GetQuestObject takes the stage ID first and the area ID second.
        questData = QuestObject.GetQuestObject(stageID, areaID);
    }

    private void OnApplicationPause(bool b)
    {
        UnityEngine.Debug.Log("OnApplicationPause " + b);

        // Only resuming (b false) is handled: the socket is closed when the app comes back, not
        // when it goes to the background.
        if (b)
            return;

        if (SocketUtil.IsConnected())
        {
            SocketUtil.Close();
        }
    }
    void OnEnable()
    {
        // Drops stage settings left from an earlier raid; StartRaid and OnStart fill it again.
        QuestPassData.multiData = null;

        state = RaidLobbyState.LOBBY;
        UpdateRoom();
        title.text = "Raid Search";
        // Handlers are added on each enable and removed in OnDisable, so they fire only while the
        // panel is active.
        SocketUtil.AddAction("disconnect", OnDisconnect);
        SocketUtil.AddAction("connectRoom", OnSomeoneConnect);
        SocketUtil.AddAction("disconnectRoom", OnSomeoneDisconnect);

        // The talk channel carries the start broadcast; OnTalk reacts only to messages that carry
        // the start prefix.
        custom.Enable(true);
        custom.Add("talk", OnTalk);
    }
    void OnDisable()
    {
        SocketUtil.RemoveAction("disconnect", OnDisconnect);
        SocketUtil.RemoveAction("connectRoom", OnSomeoneConnect);
        SocketUtil.RemoveAction("disconnectRoom", OnSomeoneDisconnect);

        custom.Enable(false);
    }
    void StartTalk()
    {
        StopCoroutine("StartingTalk");
        StartCoroutine(StartingTalk());
    }
    void StopTalk()
    {
        StopCoroutine("StartingTalk");
    }
    /// <summary>
    /// Every 5 seconds, while in RAID, sends a rising counter (0, 1, 2 and so on) over the talk
    /// channel; in LOBBY it keeps looping without sending.
    /// </summary>
    IEnumerator StartingTalk()
    {
        int i = 0;
        while (true)
        {
            yield return new WaitForSeconds(5);
            if (state == RaidLobbyState.RAID)
            {
                Talk(i.ToString());
                ++i;
            }
        }
    }
    public void ResetScrollPostion()
    {
        SpringPanel panel = SpringPanel;
        // Target position for the scroll spring; enabling the SpringPanel animates the list back
        // to it.
        panel.target = new Vector3(0, -32, 0);
        panel.enabled = true;
    }
    public void Gen()
    {
        // Existing cards are destroyed first, so repeated calls never stack duplicate cards.
        if (Cards == null)
            Cards = new List<SNSCardObject>();
        foreach (SNSCardObject card in Cards)
            Destroy(card.gameObject);
        Cards.Clear();

        if (state == RaidLobbyState.LOBBY)
        {
            // One host card per listed room; the room UID is both the shown name and the card's
            // UID, which JoinRaid later receives.
            foreach (SocketUtil.RoomObject room1 in rooms)
            {
                GameObject go = Instantiate(RaidHostObjectPrefab) as GameObject;
                RaidHostObject panel = go.GetComponent<RaidHostObject>();
                Cards.Add(panel);

                go.transform.parent = Grid.transform;
                go.transform.localScale = new Vector3(1f, 1f, 1f);
                panel.parent = this;
                panel.Name.text = room1.roomUID;
                panel.UID = room1.roomUID;
            }
        }
        else if (state == RaidLobbyState.RAID)
        {
            // One member card per key in raidCache.member, labelled with the member's UID;
            // dictionary enumeration order, not sequence order, sets the layout.
            SocketUtil.RoomObject room = ClientData.instance.raidCache;
            foreach (KeyValuePair<string, SocketUtil.RoomMember> member in room.member)
            {
                GameObject go = Instantiate(RaidMemberObjectPrefab) as GameObject;
                RaidMemberObject panel = go.GetComponent<RaidMemberObject>();
                Cards.Add(panel);

                go.transform.parent = Grid.transform;
                go.transform.localScale = new Vector3(1f, 1f, 1f);
                panel.parent = this;
                panel.Name.text = member.Key;
                panel.UID = member.Key;
            }
        }
        // Asks the grid to lay out the new cards and springs the scroll back to its start
        // position.
        Grid.repositionNow = true;
        ResetScrollPostion();
    }
    public void UpdateRoom()
    {
        // Switches to LOBBY before the request, so a later Gen lists rooms even when this is
        // called from a raid.
        state = RaidLobbyState.LOBBY;
        StopCoroutine("updateRoom");
        StartCoroutine(updateRoom());
    }
    IEnumerator updateRoom()
    {
        LobbyMode.instance.LoadingPanel.Show();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("areaID", areaID);
        param.Add("questID", stageID);
        param.Add("difficulty", difficulty);

        ServerResponseObject sro = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("ListRooms", param, sro);
        while (e.MoveNext())
            yield return e.Current;
        // On failure rooms keeps its earlier value and the grid is not rebuilt; the loading panel
        // is closed on both paths.
        if (sro.IsFailed)
        {
            LobbyMode.instance.MessageBox.Show("Error", string.Empty, null);
        }
        else
        {
            Debug.Log("rooms:" + sro.Result);
            // The response is a JSON array of room objects.
            rooms = LitJson.JsonMapper.ToObject<SocketUtil.RoomObject[]>(sro.Result);
            Gen();
        }

        title.text = "Raid Search";

        LobbyMode.instance.LoadingPanel.Close();
    }
    void UpdateRaid()
    {
        state = RaidLobbyState.RAID;
        StopCoroutine("UpdatingRaid");
        StartCoroutine(UpdatingRaid());
    }
    IEnumerator UpdatingRaid()
    {
        LobbyMode.instance.LoadingPanel.Show();

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("roomUID", ClientData.instance.raidCache.roomUID);
        param.Add("UID", ClientData.instance.UserData.UID);
        ServerResponseObject sro = new ServerResponseObject();
        IEnumerator e = ServerUtil.RESTCall("GetRoom", param, sro);
        while (e.MoveNext())
            yield return e.Current;
        Debug.Log("GetRoom:" + sro.Result);
        // An empty result counts as failure just like a failed call.
        if (!sro.IsFailed && !string.IsNullOrEmpty(sro.Result))
        {
            ClientData.instance.raidCache = LitJson.JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
        }
        else
        {
            LobbyMode.instance.MessageBox.Show("connect fail ", sro.Result, null);
        }
        // Runs even after a failed GetRoom, rebuilding from the raidCache already held.
        Gen();
        LobbyMode.instance.LoadingPanel.Close();
    }
    public void JoinRaid(string lobbyID)
    {
        // If no listed room matches lobbyID, raidCache keeps whatever room it held before and
        // JoiningRaid sends that room's UID; with duplicate UIDs the last match wins.
        foreach (SocketUtil.RoomObject room in rooms)
        {
            if (room.roomUID == lobbyID)
            {
                ClientData.instance.raidCache = room;
            }
        }
        StopCoroutine("JoiningRaid");
        StartCoroutine(JoiningRaid());
    }
    IEnumerator JoiningRaid()
    {
        LobbyMode.instance.LoadingPanel.Show();
 
        //Post to server
        SocketUtil.RoomObject room = ClientData.instance.raidCache;
        ServerResponseObject sro = new ServerResponseObject();
        Dictionary<string, object> param = new Dictionary<string, object>();
        Debug.Log("Join Raid " + room.roomUID);
        param.Add("roomUID", room.roomUID);
        IEnumerator e = ServerUtil.RESTCall("JoinRoom", param, sro);
        while (e.MoveNext())
            yield return e.Current;

        if (sro.IsFailed)
        {
            Debug.Log("connect fail");
            LobbyMode.instance.MessageBox.Show("Joining room fail ", sro.Result, null);
        }
        else
        {
            Debug.Log("roomRes" + sro.Result);
            room = LitJson.JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
            // JoinRoom answers with a room object whose code is empty on success; any other code,
            // a null one included, is shown as a failure.
            if (room.code != string.Empty)
            {
                Debug.Log("connect fail");
                LobbyMode.instance.MessageBox.Show("cconnect fail ", sro.Result, null);
            }
            else
            {
                Debug.Log("connect to UID:" + room.roomUID);
                ClientData.instance.raidCache = room;

                //Socket connect
                IEnumerator connecting = ConnectingRaid();
                // Runs the socket connection inline; if it fails, the GetRoom refresh below still
                // runs.
                while (connecting.MoveNext())
                    yield return connecting.Current;


                Dictionary<string, object> param1 = new Dictionary<string, object>();
                param1.Add("roomUID", ClientData.instance.raidCache.roomUID);
                param1.Add("UID", ClientData.instance.UserData.UID);
                ServerResponseObject sro1 = new ServerResponseObject();
                // Reloads the room after connecting. Gen already ran inside ConnectingRaid with
                // the room from JoinRoom, so the refreshed raidCache shows on the next rebuild.
                IEnumerator e1 = ServerUtil.RESTCall("GetRoom", param1, sro1);
                while (e1.MoveNext())
                    yield return e1.Current;
                if (!sro1.IsFailed && !string.IsNullOrEmpty(sro1.Result))
                {
                    ClientData.instance.raidCache = LitJson.JsonMapper.ToObject<SocketUtil.RoomObject>(sro1.Result);
                }
                else
                {
                    LobbyMode.instance.MessageBox.Show("connect fail ", sro1.Result, null);
                }
            }
        }

        LobbyMode.instance.LoadingPanel.Close();
    }

    /// <summary>
    /// Opens the socket for raidCache and waits on it. A non-zero error leaves the state unchanged,
    /// shows a message and holds this coroutine, and any caller stepping through it, until the box
    /// is dismissed.
    /// </summary>
    IEnumerator ConnectingRaid()
    {
        SocketUtil.SocketResponse res = new SocketUtil.SocketResponse();
        IEnumerator e = SocketUtil.Connecting(ClientData.instance.raidCache, res);
        while (e.MoveNext())
            yield return e.Current;
        if (res.error != 0)
        {
            bool waiting = true;
            LobbyMode.instance.MessageBox.Show("connect fail ", "socket:" + res.error, delegate (GameObject o) { waiting = false; });
            while (waiting)
                yield return null;
        }
        else
        {
            // Success enters RAID, adds the local user to the member list and rebuilds the grid as
            // member cards.
            state = RaidLobbyState.RAID;
            title.text = "Waiting";
            AddMemberToRoom(ClientData.instance.UserData.UID);
            Gen();
        }
    }

    /// <summary>
    /// Moves UID from the wait list to the member list if it is waiting; otherwise adds it as a
    /// member with a null entry and appends it to sequence. A UID already in member is left alone,
    /// so no duplicate is added.
    /// </summary>
    void AddMemberToRoom(string UID)
    {
        Debug.Log("AddMemberToRoom:" + UID);
        SocketUtil.RoomObject room = ClientData.instance.raidCache;
        foreach (KeyValuePair<string, SocketUtil.RoomMember> kvp in room.wait)
        {
            // Returning right after the removal keeps the foreach from advancing over the changed
            // dictionary, which would throw. This path leaves sequence unchanged.
            if (kvp.Key == UID)
            {
                room.member.Add(kvp.Key, kvp.Value);
                room.wait.Remove(kvp.Key);
                return ;
            }
        }
        if (!room.member.ContainsKey(UID))
        {
            room.member.Add(UID, null);
            room.sequence.Add(UID);
        }
    }
    public void createNewRaid()
    {
        StopCoroutine("creatingNewRaid");
        StartCoroutine(creatingNewRaid());
    }
    /// <summary>
    /// Creates a room for the current area, stage and difficulty, connects to it and reloads it
    /// with GetRoom; a failed CreateRoom closes the loading panel and ends early.
    /// </summary>
    IEnumerator creatingNewRaid()
    {
        LobbyMode.instance.LoadingPanel.Show();
        ServerResponseObject sro = new ServerResponseObject();
        Dictionary<string, object> createParam = new Dictionary<string, object>();
        createParam.Add("questID", stageID);
        createParam.Add("areaID", areaID);
        createParam.Add("difficulty", difficulty);

        IEnumerator e = ServerUtil.RESTCall("CreateRoom", createParam, sro);
        while (e.MoveNext())
            yield return e.Current;
        if (sro.IsFailed)
        {
            Debug.Log("connect fail " + sro.Result);
            LobbyMode.instance.MessageBox.Show("connect fail ", sro.Result, null);
            LobbyMode.instance.LoadingPanel.Close();
            yield break;
        }
        Debug.Log("roomRes" + sro.Result);
        ClientData.instance.raidCache = LitJson.JsonMapper.ToObject<SocketUtil.RoomObject>(sro.Result);
        // A socket failure is reported inside ConnectingRaid, but the GetRoom refresh still
        // follows.
        IEnumerator connecting = ConnectingRaid();
        while (connecting.MoveNext())
            yield return connecting.Current;

        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("roomUID", ClientData.instance.raidCache.roomUID);
        param.Add("UID", ClientData.instance.UserData.UID);

        ServerResponseObject sro1 = new ServerResponseObject();
        IEnumerator e1 = ServerUtil.RESTCall("GetRoom", param, sro1);
        while (e1.MoveNext())
            yield return e1.Current;
        Debug.Log("GetRoom:" + sro1.Result);
        if (!sro1.IsFailed && !string.IsNullOrEmpty(sro1.Result))
        {
            ClientData.instance.raidCache = LitJson.JsonMapper.ToObject<SocketUtil.RoomObject>(sro1.Result);

        }
        else
        {
            LobbyMode.instance.MessageBox.Show("cconnect fail ", sro1.Result, null);
        }

        LobbyMode.instance.LoadingPanel.Close();
    }

    void OnDisconnect(SocketUtil.SocketResponse res)
    {
        Debug.Log("OnDisconnect");

        // Ignored while the panel is hidden; otherwise returns to LOBBY and reloads the room list.
        if (gameObject.activeSelf == false)
            return;

        UpdateRoom();
    }
    void OnSomeoneConnect(SocketUtil.SocketResponse res)
    {
        Debug.Log("Someone connect ,res" + res.result);
        // The event payload is a ConnectRes; the joining UID is added locally first, then
        // UpdateRaid reloads the room from the server.
        ConnectRes conn = LitJson.JsonMapper.ToObject<ConnectRes>(res.result);
        AddMemberToRoom(conn.UID);

        UpdateRaid();
    }
    /// <summary>
    /// Prefix that marks a talk message as the raid start broadcast; everything after it is the
    /// stage settings JSON.
    /// </summary>
    static string tempMsgKeyStr { get { return "_stARtraID_"; } }

    void OnTalk(SocketUtil.SocketResponse res)
    {
        Debug.Log("talk:" + res.result);
        // The talk payload is a flat JSON object of strings; only its msg field is used.
        Dictionary<string, string> dict = LitJson.JsonMapper.ToObject<Dictionary<string, string>>(res.result);
        string msg = string.Empty;
        if (!dict.TryGetValue("msg", out msg))
        {
            Debug.LogWarning("msg not found!!");
            return;
        }
        // Example: "_stARtraID_{...}" loses its 11-character prefix, leaving "{...}" for OnStart.
        // Messages without the prefix, such as StartingTalk's counters, are ignored.
        if(msg.StartsWith(tempMsgKeyStr))
        {
            msg = msg.Remove(0, tempMsgKeyStr.Length);
            OnStart(msg);
        }
    }

    public void Talk(string msg)
    {
        StopCoroutine("Talking");
        StartCoroutine(Talking(msg));
    }
    /// <summary>
    /// Sends msg under the msg key, the key OnTalk reads; the response is not inspected.
    /// </summary>
    IEnumerator Talking(string msg)
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param["msg"] = msg;

        SocketUtil.SocketResponse res = new SocketUtil.SocketResponse();
        IEnumerator e = custom.Call("talk", param, res);
        while (e.MoveNext())
            yield return e.Current;
    }
    void OnSomeoneDisconnect(SocketUtil.SocketResponse res)
    {
        Debug.Log("Someone disconnect " + res.result.ToString());
        ConnectRes conn = LitJson.JsonMapper.ToObject<ConnectRes>(res.result);
        SocketUtil.RoomObject room = ClientData.instance.raidCache;
        room.member.Remove(conn.UID);
        room.sequence.Remove(conn.UID);
        // The first UID left in sequence becomes host; sequence must still hold an entry here, or
        // indexing it throws.
        room.hostID = room.sequence[0];

        UpdateRaid();
    }

    /// <summary>
    /// Runs on clients that receive the start broadcast.
    /// </summary>
    void OnStart(string jStr)
    {
        StopCoroutine("StartingRaid");

        Debug.LogWarning(jStr);
        try
        {
            // A payload that fails to parse is logged, and the scene is not loaded.
            QuestPassData.multiData = LitJson.JsonMapper.ToObject<StageSettingData>(jStr);
        }
        catch(Exception e)
        {
            Debug.LogError(e.Message);

            return;
        }

        QuestPassData.IsCoOp = true;
        QuestPassData.StageID = QuestPassData.multiData.stageID;
        QuestPassData.AreaID = QuestPassData.multiData.areaID;
        QuestPassData.OpenedChest = 0;
        QuestPassData.IsPvP = false;
        // Difficulty comes from this panel's field rather than from the received settings.
        QuestPassData.difficulty = difficulty;
        Application.LoadLevel("Stage");
    }

    public void StartRaid()
    {
        SocketUtil.RoomObject room = ClientData.instance.raidCache;
        List<string> members = room.sequence;

        // Only the host can start; other members return with no effect.
        if (room.hostID != ClientData.instance.UserData.UID)
        {
            return;
        }

        Debug.Log("Raid is starting!!");

        int tm = 0;

        // Counts every ally slot, AI ones included, as the seat limit. Example: 3 ally slots and 4
        // members stops here.
        foreach (QuestObject.UnitSlot slot in questData.allies)
        {
            ++tm;
        }

        if (members.Count > tm)
        {
            UnityEngine.Debug.LogWarning("Too many players!");
            return;
        }

        DateTime now = DateTime.Now;
        QuestPassData.IsCoOp = true;
        QuestPassData.multiData = new StageSettingData();
        StageSettingData settingData = QuestPassData.multiData;
        settingData.areaID = areaID;
        settingData.stageID = stageID;
        // Seed from the clock: at 512 ms and 7 s it is 5127, and its range is 0 to 10049. The
        // table size is 2000 plus the day of the month, so 2001 to 2031.
        settingData.randTableSeed = now.Millisecond*10 + now.Second;
        settingData.randTableSize = 2000 + now.Day;
        // One playerData entry per member, in sequence order.
        for (int i = 0; i < members.Count; i++)
        {
            settingData.playerData.Add(new MultiPlayUserData());
            settingData.playerData[settingData.playerData.Count-1].UID = members[i];
        }

        settingData.units.Clear();
        int idxCnt = 0;
        int enemyCnt = questData.enemys.Count;
        // Enemy units come first, each on team 3 and owned by AI, with HP set to -1 and levels[0]
        // as the level. initIdx counts on across enemies and then allies.
        for (int i = 0; i < questData.enemys.Count; i++)
        {
            settingData.units.Add(new UnitSaveData());
            //Setuo From enemys
            settingData.units[i].ID = questData.enemys[i].id;
            settingData.units[i].team = 3;
            settingData.units[i].gridPos = new Point(questData.enemys[i].x, questData.enemys[i].y);
            settingData.units[i].height = questData.GetRawHeight(questData.enemys[i].x, questData.enemys[i].y);
            settingData.units[i].eularAngle = new float[] { 0, SceneController.RotationFromDir(questData.enemys[i].dir), 0 };
            settingData.units[i].HP = -1;
            settingData.units[i].Lv = questData.levels[0];
            settingData.units[i].aiType = questData.enemys[i].aiType;
            settingData.units[i].ownerUID = "AI";
            settingData.units[i].initIdx = idxCnt++;
        }

        int memberIdx = -1;
        for (int i = 0; i < questData.allies.Count; i++)
        {
            settingData.units.Add(new UnitSaveData());
            int idx = settingData.units.Count-1;
            // A negative ally team is clamped to 0.
            settingData.units[idx].team = questData.allies[i].team < 0 ? 0 : questData.allies[i].team;
            settingData.units[idx].gridPos = new Point(questData.allies[i].x, questData.allies[i].y);
            settingData.units[idx].height = questData.GetRawHeight(questData.allies[i].x, questData.allies[i].y);
            settingData.units[idx].eularAngle = new float[] { 0, SceneController.RotationFromDir(questData.allies[i].dir), 0 };
            settingData.units[idx].initIdx = idxCnt++;

            // IDs of 2000 and up are AI allies with a fixed unit ID; lower IDs are player slots
            // whose unit ID StartingRaid fills in.
            if (questData.allies[i].id >= 2000)
            {
                //AI character
                settingData.units[idx].ID = questData.allies[i].id;
                settingData.units[idx].ownerUID = "AI";
            }
            else
            {
                //Player character
                if (++memberIdx >= members.Count)
                {
                    settingData.units.RemoveAt(idx);
                    continue;
                }
                else
                {
                    settingData.units[idx].ownerUID = members[memberIdx];
                }
            }
        }
        // Runs on CoroutineHub instead of this panel, so it keeps going if this panel is disabled.
        CoroutineHub.GetInstance().StartCoroutine(StartingRaid());



    }

    /// <summary>
    /// Turns the player slots in QuestPassData.multiData into real units. It fetches each owner's
    /// user and avatar data, bakes each unit from its owner's first team unit, registers the stage
    /// with CreateStage, has the host call StartStage, then broadcasts the settings and loads
    /// Stage.
    /// </summary>
    public IEnumerator StartingRaid()
    {

        string startMsg = string.Empty;
        StageSettingData settingData = QuestPassData.multiData;
        List<string> playerUIDs = new List<string>();

        for (int i = 0; i < settingData.units.Count; ++i)
        {
            if (settingData.units[i].IsAI())
                continue;

            playerUIDs.Add(settingData.units[i].ownerUID);
        }

        IEnumerator e = ClientData.instance.FetchUserData(playerUIDs, delegate (List<UserDataObject> udo)
        {
            playerDataList = null;
            // A null or empty result leaves the list null, which stops the coroutine below.
            if (udo == null || udo.Count == 0)
                return;

            playerDataList = udo;

            foreach (UserDataObject ud in playerDataList)
                Debug.Log("UID:" + ud.UID);
        },null,ManageFriendsPage.friendIgnoreArr);
        while (e.MoveNext())
            yield return e.Current;

        e = ClientData.instance.FetchAvatar(playerUIDs, delegate (List<AvatarObject> ao)
        {
            playerAvatarList = null;
            if (ao == null || ao.Count == 0)
                return;

            playerAvatarList = ao;
        },null);
        while (e.MoveNext())
            yield return e.Current;

        if (playerDataList == null || playerAvatarList == null)
        {
            Debug.LogWarning("Failed to get player data or avatar data!");
            yield break;
        }

        //exchange all the player's data into character data
        for (int i = 0; i < settingData.units.Count; ++i)
        {
            if (settingData.units[i].IsAI())
                continue;

            // A unit whose owner has no user or avatar record only gets a warning and keeps its
            // unbaked slot data.
            int idxUD = playerDataList.FindIndex(udo => udo.UID == settingData.units[i].ownerUID);
            int idxAO = playerAvatarList.FindIndex(ao => ao.UID == settingData.units[i].ownerUID);

            if (idxUD < 0 || idxAO < 0)
            {
                Debug.LogWarning("User data or avatar data of " + settingData.units[i].ownerUID + " not found");
            }
            else
            {
                // The unit ID is the first entry of GetTeamList() with no argument, and the unit
                // is baked from the matching UnitObject.
                int unitID = playerDataList[idxUD].GetTeamList()[0];

                UnitObject uo = playerDataList[idxUD].GetUnitObjByID(unitID);

                settingData.units[i].BakeFromUserData(playerDataList[idxUD], uo.id);


                // StartRaid gave each member a playerData entry and gave each player unit a member
                // as owner, so with settings from StartRaid this lookup finds a match.
                int idxMPUD = settingData.playerData.FindIndex(mpud => mpud.UID == settingData.units[i].ownerUID);
                settingData.playerData[idxMPUD].avatarData = playerAvatarList[idxAO];
                settingData.playerData[idxMPUD].BakeFromUserData(playerDataList[idxUD],unitID);
            }
        }

        // Maps each UID to a one-element array holding the first unit of its current team; users
        // whose current team list is null are left out.
        Dictionary<string, object> userUnits = new Dictionary<string, object>();
        foreach (UserDataObject ud in playerDataList)
        {
            List<int> currentTeam = ud.GetTeamList(ud.teamCurrent);
            if (currentTeam == null)
                continue;

            userUnits.Add(ud.UID, new int[] { currentTeam[0] });
        }

        //Post to server
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", ClientData.instance.UserData.UID);
        param.Add("region", areaID);
        param.Add("questID", stageID);
        param.Add("difficulty", difficulty);
        param.Add("hostID", ClientData.instance.raidCache.hostID);

        param.Add("roomUID", ClientData.instance.raidCache.roomUID);

        param.Add("userUnits", userUnits);




        ServerResponseObject SRO = new ServerResponseObject();
        e = ServerUtil.RESTCall("CreateStage", param, SRO);
        while (e.MoveNext())
            yield return e.Current;

        // A failed call, or a not_enough_ap or incorrect_time result, waits 2 seconds and returns
        // to the Base scene without broadcasting.
        if(SRO.IsFailed)
        {
            UnityEngine.Debug.LogWarning("CreateStage Failed!");
            yield return new WaitForSeconds(2);
            Application.LoadLevel("Base");
            yield break;
        }

        else if (SRO.Result == "not_enough_ap" || SRO.Result == "incorrect_time")
        {
            Debug.Log(SRO.Result);
            yield return new WaitForSeconds(2);
            Application.LoadLevel("Base");
            yield break;
        }

        // Only the host calls StartStage; a failure is logged and the start goes on.
        if (ClientData.instance.raidCache.hostID == ClientData.instance.UserData.UID)
        {
            Dictionary<string, object> param2 = new Dictionary<string, object>();
            param2.Add("UID", ClientData.instance.UserData.UID);
            param2.Add("roomUID", ClientData.instance.raidCache.roomUID);
            ServerResponseObject SRO2 = new ServerResponseObject();
            e = ServerUtil.RESTCall("StartStage", param2, SRO2);
            while (e.MoveNext())
                yield return e.Current;

            if (SRO2.IsFailed)
            {
                UnityEngine.Debug.LogWarning("StartStage Failed! :" + SRO2.Result);
            }
        }

        // Prefix plus settings JSON; other members' OnTalk strips the prefix and hands the rest to
        // OnStart.
        startMsg = tempMsgKeyStr + LitJson.JsonMapper.ToJson(settingData);
        UnityEngine.Debug.LogWarning(startMsg);
        // Started on CoroutineHub so the send is not tied to this panel while Stage loads.
        CoroutineHub.GetInstance().StartCoroutine(Talking(startMsg));

        Application.LoadLevel("Stage");
    }

    public void Close()
    {
        SystemSFX.GetInstance().Play("SFX/System/cancel");
        // In LOBBY the panel is hidden; in RAID only the socket is closed and the panel stays
        // open.
        if (state == RaidLobbyState.LOBBY)
        {
            gameObject.SetActive(false);
            LobbyMode.instance.CloseMsgBox(null);
        }
        else if (state == RaidLobbyState.RAID)
        {
            SocketUtil.Close();
        }
    }

    /// <summary>
    /// Payload of the connectRoom and disconnectRoom events; only UID is read here.
    /// </summary>
    public class ConnectRes
    {
        public string UID;
        public string[] UIDList;
    }



    /// <summary>
    /// Handles the talk channel: OnEnable enables it and registers OnTalk, and OnDisable disables
    /// it.
    /// </summary>
    private CustomAction custom = new CustomAction();
}
