/*
 * Sends encrypted JSON requests to the game server over HTTP from coroutines, keeping one shared
 * static session per host. The functionName overload fills in the user ID, transfer ID and gateway
 * address. The host overload then opens or renews a session, adds a call token, encrypts and posts
 * the parameters, and decrypts the reply into the caller's ServerResponseObject. Nested calls are
 * stepped with MoveNext so their waits pass up to the outer coroutine. Record mode stores replies,
 * and offline mode replays them through RESTCallFake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

public class ServerUtil
{

    private const string sid = "YOUR_PARSE_APPLICATION_ID";
    private const string rest_id = "YOUR_PARSE_REST_API_KEY";
    private const string cryptKey = "YOUR_CRYPT_KEY_PLACEHOLDER_0000";
    private const string cryptIV = "YOUR_CRYPT_IV_00";
    private static string UID = string.Empty;
    /// <summary>
    /// Shared by every call; it is replaced when the host changes, when it passes EXPIRE_SEC, or
    /// when a reply fails to parse.
    /// </summary>
    public static Session session = new Session();

    static string Gateway = string.Empty;
    /// <summary>
    /// Zero means no token has been drawn yet; see GenToken.
    /// </summary>
    static int TOKEN = 0;

    /// <summary>
    /// Only checks that a session ID exists and does not look at EXPIRE_SEC, so an expired session
    /// still counts until the next RESTCall replaces it.
    /// </summary>
    public static bool IsLogin() {
        if(session.ID == null)
            return false;
        return true;
    }

    public class Session {

        /// <summary>
        /// 3300 seconds is 55 minutes; RESTCall starts a fresh session once this much time has
        /// passed since StartTime.
        /// </summary>
        public const int EXPIRE_SEC = 3300;

        public string ID;
        public string Key = string.Empty;
        /// <summary>
        /// Set at construction and reset when CreateSession succeeds, so expiry counts from the
        /// latest session creation.
        /// </summary>
        public DateTime StartTime = DateTime.Now;
        public string name = string.Empty;
    }

    public class RESTResponse {
        public class Result {
            public string output, sessionID, sessionKey;
        }

        public string result, code, error;
    }

    /// <summary>
    /// Asks the server for this device's transfer ID and keeps it in ClientData; a failure only
    /// logs, and a failure or an empty result leaves TransferID unchanged.
    /// </summary>
    static IEnumerator GettingTransferID() {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("deviceID", ClientData.instance.LocalDataCache.deviceID);

        ServerResponseObject SRO = new ServerResponseObject();
        IEnumerator e = RESTCall("GetTransferID", param, SRO);
        while(e.MoveNext())
            yield return e.Current;

        if(SRO.IsFailed) {
            Debug.LogWarning("GetTransferID failed!!!");
            yield break;
        }

        if(!string.IsNullOrEmpty(SRO.Result))
            ClientData.instance.TransferID = SRO.Result;
    }

    public static IEnumerator LoginProcessing(string seqID, ServerResponseObject output) {
        Dictionary<string, object> param = new Dictionary<string, object>();
        param.Add("UID", seqID);
        // On first run the device ID is taken from SystemInfo and saved to the local cache, so
        // later logins send the same value as the password.
        if(string.IsNullOrEmpty(ClientData.instance.LocalDataCache.deviceID)) {
            ClientData.instance.LocalDataCache.deviceID = SystemInfo.deviceUniqueIdentifier;
            LocalFileHandler.instance.Save(JsonMapper.ToJson(ClientData.instance.LocalDataCache), "userDataCache");
        }
        param.Add("password", ClientData.instance.LocalDataCache.deviceID);

        UID = seqID;

        IEnumerator e = RESTCall("Login", param, output);
        while(e.MoveNext())
            yield return e.Current;

        // The transfer ID is fetched after the login whenever none is held, whether or not the
        // login failed.
        if(string.IsNullOrEmpty(ClientData.instance.TransferID)) {
            e = GettingTransferID();
            while(e.MoveNext())
                yield return e.Current;
        }
    }

    /// <summary>
    /// The first call draws a random start in [0, int.MaxValue), and later calls add one, e.g. 41
    /// then 42 then 43. Whenever TOKEN is 0, as after a draw of 0, the next call draws afresh.
    /// </summary>
    public static int GenToken() {
        if(TOKEN == 0) {
            TOKEN = UnityEngine.Random.Range(0, int.MaxValue);
        }
        else {
            TOKEN += 1;
        }

        return TOKEN;
    }

    static string JsonBuilder(Dictionary<string, object> param) {
        return JsonMapper.ToJson(param);
    }

    /// <summary>
    /// Drops the per-call token so that a recorded reply and a later replay of the same call share
    /// one key; working on a copy leaves the caller's dictionary intact.
    /// </summary>
    private static string RecordKey(Dictionary<string, object> param) {
        Dictionary<string, object> copy = new Dictionary<string, object>(param);
        copy.Remove("token");
        return JsonBuilder(copy);
    }

    public static IEnumerator RESTCall(string functionName, Dictionary<string, object> param, ServerResponseObject output) {
        // UID and checkTransferID are written into the caller's own dictionary, so a reused
        // dictionary keeps them.
        if(!param.ContainsKey("UID"))
            param.Add("UID", ClientData.instance.LocalDataCache.seqID);

        // A UID value that is not a string reads back as null and skips checkTransferID.
        string UID = param["UID"] as string;
        if(!string.IsNullOrEmpty(ClientData.instance.TransferID) && !string.IsNullOrEmpty(UID)) {
            param["checkTransferID"] = ClientData.instance.TransferID;
        }

        // Rebuilt from SystemConfig on every call, so a changed address or port takes effect on
        // the next request.
        Gateway = "http://"
              + SystemConfig.instance.global["game_server_address"]
              + ":"
              + SystemConfig.instance.global["game_server_port"]
              + "/";

        IEnumerator e = RESTCall(Gateway, functionName, param, output);
        while(e.MoveNext())
            yield return e.Current;
    }

    /// <summary>
    /// Session choice comes first: a different host, or a session older than EXPIRE_SEC, gets a new
    /// empty Session. The session's ID and key are copied into localSession for this request.
    /// </summary>
    public static IEnumerator RESTCall(string host, string functionName, Dictionary<string, object> param, ServerResponseObject output) {
        Dictionary<string, object> requestParam = new Dictionary<string, object>();
        if(session.name != host) {
            session = new Session();
            session.name = host;
        }
        else {
            var diff = DateTime.Now - session.StartTime;
            var diffSeconds = diff.TotalSeconds;

            if(diffSeconds > Session.EXPIRE_SEC) {
                session = new Session();
                session.name = host;
            }
        }

        Session localSession = new Session();
        if(!string.IsNullOrEmpty(session.ID)) { // 現在有session資訊
            requestParam.Add("sessionID", session.ID);
            localSession.ID = session.ID;
            localSession.Key = session.Key;
        }
        else { //若無session資料 試著取得
            // CreateSession itself skips this step, which ends the recursion. Any other call first
            // runs CreateSession with empty parameters, and if no ID comes back, that failure is
            // copied to output.
            if(!functionName.Equals("CreateSession")) {
                ServerResponseObject getSessionOutput = new ServerResponseObject();

                IEnumerator r = RESTCall(host, "CreateSession", new Dictionary<string, object>(), getSessionOutput);
                while(r.MoveNext())
                    yield return r.Current;

                if(string.IsNullOrEmpty(session.ID)) {
                    output.IsFailed = true;
                    output.IsDisconnect = getSessionOutput.IsDisconnect;
                    output.Result = getSessionOutput.Result;
                    yield break;
                }

                requestParam.Add("sessionID", session.ID);
                localSession.ID = session.ID;
                localSession.Key = session.Key;
            }
        }

        // The token is stored in the caller's param, so the 401 retry below resends the same
        // token.
        if(!param.ContainsKey("token")) {
            param.Add("token", GenToken());
        }

        // Offline mode tries a recorded reply first; only a miss or a recorded failure falls
        // through to the real request.
        var isOfflineState = SystemConfig.instance.global["isOfflineState"] == "true";
        if(isOfflineState) {
            IEnumerator e = RESTCallFake(host, functionName, param, output);
            while(e.MoveNext())
                yield return e.Current;

            if(!output.IsFailed)
                yield break;
        }

        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add("X-Parse-Application-Id", sid);
        headers.Add("X-Parse-REST-API-Key", rest_id);
        headers["Content-Type"] = "application/json;charset=utf-8";

        string json = JsonBuilder(param);
        string encryptJson = json;

        // When the shared session holds a key, the JSON is encrypted with the key copied into
        // localSession. Before one exists, including on CreateSession, the fixed key and IV are
        // used.
        if(!string.IsNullOrEmpty(session.Key))
            encryptJson = DeEncode.EncryptFast(json, localSession.Key);
        else
            encryptJson = DeEncode.EncryptString(json, cryptKey, cryptIV);
        string b64 = encryptJson;

        // The posted body is {sessionID, param} serialized as UTF-8 JSON, with sessionID absent on
        // CreateSession.
        requestParam.Add("param", b64);

        string requestParamJson = JsonBuilder(requestParam);
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(requestParamJson);

        // Passing a body makes WWW post; the coroutine polls once per frame until the request is
        // done.
        WWW request = new WWW(host + functionName, bytes, headers);
        while(!request.isDone) {
            yield return null;
        }

        // Transport failures mark output as disconnected, with the fixed result errorConnectFail.
        if(!string.IsNullOrEmpty(request.error)) {
            output.IsFailed = true;
            output.IsDisconnect = true;

            Debug.LogError("err:" + request.error);

            output.Result = "errorConnectFail";
            yield break;
        }

        output.IsFailed = false;

        string resJSON = request.text;
        RESTResponse rr = JsonMapper.ToObject<RESTResponse>(resJSON);

        if(rr.error != null) {
            Debug.Log("error:" + rr.error);
            // On a rejected session, the code clears it and opens a new one with this call's
            // param. It then resets output and reruns the whole call, which sends the new session
            // ID.
            if(rr.error.Equals("401")) { // session is null 
                session.ID = null;
                session.Key = null;

                ServerResponseObject sessionResponse = new ServerResponseObject();
                IEnumerator e = RESTCall(host, "CreateSession", param, sessionResponse);
                while(e.MoveNext())
                    yield return e.Current;

                if(sessionResponse.IsFailed) {
                    output.Result = sessionResponse.Result;
                    output.IsFailed = sessionResponse.IsFailed;
                    output.IsDisconnect = sessionResponse.IsDisconnect;
                    yield break;
                }

                output.Init();
                e = RESTCall(host, functionName, param, output);
                while(e.MoveNext())
                    yield return e.Current;
            }
            else {
                // Any other server error passes its text through as Result and keeps the raw
                // response in Status.
                output.Result = rr.error;
                output.IsFailed = true;
                output.Status = rr;
            }
        }
        else {
            RESTResponse.Result res = null;
            string result = string.Empty;
            if(!string.IsNullOrEmpty(rr.result)) {
                // CreateSession replies use the fixed key and IV, and replies under a session key
                // use that key. Otherwise the result is only Base64-encoded UTF-8.
                if(functionName == "CreateSession")
                    result = DeEncode.Decrypt(rr.result, cryptKey, cryptIV);
                else if(!string.IsNullOrEmpty(session.Key))
                    result = DeEncode.DecryptFast(rr.result, localSession.Key);
                else
                    result = System.Text.Encoding.GetEncoding("utf-8").GetString(System.Convert.FromBase64String(rr.result));

                try {
                    res = JsonMapper.ToObject<RESTResponse.Result>(result);
                }
                catch(Exception e) {
                    Debug.Log(e);
                    output.IsFailed = true;
                    output.Status = rr;
                    output.Result = "error_JsonParse";
                    session = new Session();
                    yield break;
                }

                if(string.Equals(functionName, "CreateSession")) {
                    // The session ID arrives Base64-encoded and is stored decoded. The key is kept
                    // as sent, and StartTime restarts the expiry window.
                    session.ID = System.Text.Encoding.GetEncoding("utf-8").GetString(System.Convert.FromBase64String(res.sessionID));
                    session.Key = res.sessionKey;
                    session.StartTime = DateTime.Now;
                }

                // With an empty output field, or an empty result above, output.Result keeps
                // whatever it held, while IsFailed is already false.
                if(!string.IsNullOrEmpty(res.output)) {
                    string outputResult = System.Text.Encoding.GetEncoding("utf-8").GetString(System.Convert.FromBase64String(res.output));
                    output.Result = outputResult;
                }
            }

            // Recording runs after every reply without an error, keyed the same way RESTCallFake
            // looks it up.
            var isRecordMode = SystemConfig.instance.global["isRecordMode"] == "true";
            if(isRecordMode) {
                ServerRecorder.Add(functionName, RecordKey(param), JsonMapper.ToJson(output));
            }
        }
    }

    /// <summary>
    /// On a miss it sets IsFailed and returns without waiting. A hit waits 0.1 seconds and copies
    /// IsFailed, Result and Status, leaving IsDisconnect as it was.
    /// </summary>
    public static IEnumerator RESTCallFake(string host, string functionName, Dictionary<string, object> param, ServerResponseObject output) {
        string result = ServerRecorder.Get(functionName, RecordKey(param));

        if(result == string.Empty) {
            output.IsFailed = true;
        }
        else {
            yield return new WaitForSeconds(0.1f);

            ServerResponseObject fro = JsonMapper.ToObject<ServerResponseObject>(result);

            output.IsFailed = fro.IsFailed;
            output.Result = fro.Result;
            output.Status = fro.Status;
        }
    }
}
