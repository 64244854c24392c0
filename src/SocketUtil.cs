/*
 * Runs a Socket.IO connection to a game room. Connecting registers connect, disconnect and error
 * handlers, points the shared SocketIOComponent at the room's address, and waits until the room
 * token is accepted or an error arrives. Incoming events and acknowledged calls carry their
 * payload encrypted under a res field, which AddAction and Call decrypt into a SocketResponse.
 * State lives in statics shared by all callers: the current room, the connected flag, the last
 * error and the registered handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using SocketIO;

using LitJson;

public class SocketUtil
{

    const string key = "YOUR_SOCKET_CRYPT_KEY";

    public class SocketResponse
    {
        public int error;
        public string result = string.Empty;
    }

    /// <summary>
    /// Keeps the wrapper registered with the socket together with the original callback, so
    /// RemoveAction can find the wrapper from the callback.
    /// </summary>
    class ActionObject
    {
        public string action;
        public Action<SocketIOEvent> func;
        public Action<SocketResponse> res;
    }

    static List<ActionObject> list = new List<ActionObject>();

    public class RoomMember
    {
        public string roomPass;
        public string roomKey;
    }

    public class RoomObject
    {
        public string roomUID;
        public Dictionary<string, RoomMember> member;
        public Dictionary<string, RoomMember> wait;
        public string address;
        public int port;

        public string code;
        public string hostID;
        public List<string> sequence;

        public int questID;
        public int areaID;
        public bool start;
        public string description;
        public DateTime createdAt;

        public int continueNum;
        public Dictionary<string, int> usedUnits = null;
    }

    static RoomObject room = null;

    static SocketResponse errorResult = null;

    static bool isConnected = false;

    /// <summary>
    /// Sends this client's roomPass from the room's wait list, keyed by its seqID, so Connecting
    /// must have stored the room first. The time limit sums deltaTime across yielded frames and is
    /// checked after each yield; past 5 seconds it reports error 10001.
    /// </summary>
    static IEnumerator CheckRoomToken()
    {
        Dictionary<string, string> param = new Dictionary<string, string>();
        param["roomToken"] = SocketUtil.room.wait[ClientData.instance.LocalDataCache.seqID].roomPass;
        param["roomUID"] = SocketUtil.room.roomUID;

        SocketResponse r = new SocketResponse();
        var e = SocketUtil.Call("SendRoomToken", param, r);
        float waitTime = 0;
        while(e.MoveNext())
        {
            yield return e.Current;
            waitTime += Time.deltaTime;
            if(waitTime > 5)
            {
                r.error = 10001;
                SocketUtil.errorResult = r;
                Debug.Log("connect fail");
                yield break;
            }
        }
        Debug.Log("send room token res:" + JsonMapper.ToJson(r));
        // Either branch ends the wait loop in Connecting: an error sets errorResult, and success
        // sets isConnected.
        if(r.error != 0) {
            SocketUtil.errorResult = r;
         } else {
            SocketUtil.isConnected = true;
        }
    }

    /// <summary>
    /// Starts the token check on the SocketIOComponent, so it runs as that component's coroutine.
    /// </summary>
    static void OnConnected(SocketResponse res) {
        SocketIOComponent.instance.StopCoroutine(CheckRoomToken());
        SocketIOComponent.instance.StartCoroutine(CheckRoomToken());
    }

    static void OnDisconnected(SocketResponse res) {
        SocketUtil.isConnected = false;
    }

    static void OnError(SocketResponse res) {
        Debug.Log("error:" + res.result.ToString());
        // A non-null errorResult is what stops Connecting's wait loop.
        errorResult = new SocketResponse();
        errorResult.error = res.error;
        errorResult.result = res.result;
    }

    static void Connect(string url) {
        SocketIOComponent.instance.url = url;
        SocketIOComponent.instance.Connect();
    }

    public static IEnumerator Connecting(RoomObject room, SocketResponse result) {
        SocketUtil.errorResult = null;

        // Removing before adding keeps one registration per handler when Connecting is called
        // again.
        SocketUtil.RemoveAction("connect", OnConnected);
        SocketUtil.RemoveAction("disconnect", OnDisconnected);
        SocketUtil.RemoveAction("error", OnError);
        SocketUtil.AddAction("connect", OnConnected);
        SocketUtil.AddAction("disconnect", OnDisconnected);
        SocketUtil.AddAction("error", OnError);

        SocketUtil.room = room;
        SocketUtil.Connect(@"ws://" + room.address + ":" + room.port.ToString() + "/socket.io/?EIO=4&transport=websocket");

        // There is no time limit here; the loop ends only through isConnected or errorResult.
        while(!SocketUtil.IsConnected() && SocketUtil.errorResult == null) {
            yield return null;
        }

        if(SocketUtil.errorResult != null) {
            Debug.Log("SocketUTIL:Error");
            result.error = SocketUtil.errorResult.error;
            result.result = SocketUtil.errorResult.result;

            // An error that carries code 0 is reported as 408 Request Timeout.
            if(result.error == 0) {
                result.error = 408;
                result.result = "Request Timeout";
            }
        }

        Debug.Log("Connecting result:" + result);
    }

    public static bool IsConnected() {
        if(SocketIOComponent.instance == null) {
            return false;
        }

        return isConnected;
    }

    public static void Close() {
        if(SocketIOComponent.instance == null)
            return;

        // isConnected is cleared by OnDisconnected, not here.
        if(isConnected)
            SocketIOComponent.instance.Close();
    }


    public static void AddAction(string action, Action<SocketResponse> callback) {
        ActionObject ao = new ActionObject();
        ao.action = action;
        ao.res = callback;
        // The wrapper always reports error 0. With a key set it decrypts the res string, otherwise
        // it passes the raw JSON text, and missing data gives an empty result.
        ao.func = (SocketIOEvent ioevent) => {
            SocketResponse res = new SocketResponse();
            JSONObject j = ioevent.data;
            res.error = 0;
            if(j != null) {
                if(!string.IsNullOrEmpty(key)) {
                    string res2 = DeEncode.DecryptFast(j["res"].str, key);
                    res.result = res2;
                }
                else
                    res.result = j.ToString();
            }
            else
                res.result = string.Empty;

            callback(res);
        };

        list.Add(ao);

        SocketIOComponent.instance.On(action, ao.func);
    }

    /// <summary>
    /// Matches on the callback alone and removes only the first match, unregistering it under the
    /// action it was added with.
    /// </summary>
    public static void RemoveAction(string action, Action<SocketResponse> callback) {
        if(SocketIOComponent.instance == null)
            return;

        ActionObject ao = null;
        foreach(ActionObject i in list) {
            if(i.res == callback) {
                ao = i;
                break;
            }
        }

        if(ao == null)
            return;

        SocketIOComponent.instance.Off(ao.action, ao.func);
        list.Remove(ao);
    }

    /// <summary>
    /// Parameters are sent as {res: encrypted JSON} when a key is set. The acknowledgement is
    /// decrypted, a null error becomes 0, and result keeps the JSON text of the result field. The
    /// coroutine yields each frame until the acknowledgement arrives, with no limit of its own.
    /// </summary>
    public static IEnumerator Call(string action, Dictionary<string, string> param, SocketResponse response) {
        bool wait = true;

        JSONObject json = new JSONObject(param);

        if(!string.IsNullOrEmpty(key)) {
            Dictionary<string, string> param2 = new Dictionary<string, string>();
            param2["res"] = DeEncode.EncryptFast(json.ToString(), key);
            json = new JSONObject(param2);
        }

        SocketIOComponent.instance.Emit(action, json, (j) => {

            string res = DeEncode.DecryptFast(j[0]["res"].str, key);
            json = new JSONObject(res);
            if(json["error"].IsNull)
                response.error = 0;
            else
                response.error = int.Parse(json["error"].str);

            response.result = json["result"].ToString();

            wait = false;
        });


        while(wait) {
            yield return null;
        }
    }

}
