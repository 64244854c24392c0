/*
 * Sends several named custom messages over the one socket action "talk". Call puts the message
 * name under a reserved key next to the caller's parameters, turns that into JSON, Base64-encodes
 * it into the "msg" parameter and sends it with SocketUtil.Call. After Enable(true) hooks
 * OnAction, each incoming "talk" response is decoded in the reverse order. It is then handed to
 * the callback that Add registered under the name it carries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LitJson;

public class CustomAction
{
    /// <summary>
    /// Set before the caller's parameters are copied, so a caller parameter with this same key
    /// replaces the message name.
    /// </summary>
    private const string DefinedKey = "__DefinedType";
    private string customType = "talk";
    private class Response
    {
        public string msg;
    }
    private Dictionary<string, Action<SocketUtil.SocketResponse>> dict = new Dictionary<string, Action<SocketUtil.SocketResponse>>();

    /// <summary>
    /// The first callback added for a name wins, and later Adds with that name are ignored.
    /// </summary>
    public void Add(string name, Action<SocketUtil.SocketResponse> callback)
    {
        if (!dict.ContainsKey(name))
        { 
            dict.Add(name, callback);
        }
    }

    public IEnumerator Call(string name, Dictionary<string, string> param, SocketUtil.SocketResponse res)
    {
        Dictionary<string, string> tObj = new Dictionary<string, string>();
        tObj[DefinedKey] = name;
        foreach(var p in param)
        {
            tObj[p.Key] = p.Value;
        }
        // The caller's dictionary is changed here. Its "msg" entry becomes the Base64 of the whole
        // payload, which already holds the original msg, and its other entries are still sent next
        // to it.
        param["msg"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonMapper.ToJson(tObj)));

        IEnumerator e = SocketUtil.Call(customType, param, res);
        while (e.MoveNext())
            yield return e.Current;
    }

    private void OnAction(SocketUtil.SocketResponse res)
    {
        Response t = JsonMapper.ToObject<Response>(res.result);
        t.msg = Encoding.UTF8.GetString(Convert.FromBase64String(t.msg));

        Dictionary<string, string> tObj = JsonMapper.ToObject<Dictionary<string, string>>(t.msg);

        // A name with no callback is dropped silently. A payload without the reserved key makes
        // the indexer throw KeyNotFoundException.
        if (dict.ContainsKey(tObj[DefinedKey]))
        {
            var action = dict[tObj[DefinedKey]];
            tObj.Remove(DefinedKey);
            // The callback gets plain JSON of the remaining fields, for example {"msg":"3"}, not
            // the encoded form.
            res.result = JsonMapper.ToJson(tObj);
            action(res);
        }
    }

    public void Enable(bool b)
    {
        if(b)
        {
            SocketUtil.AddAction(customType, OnAction);
        }
        else
        {
            SocketUtil.RemoveAction(customType, OnAction);
        }
    }

    /// <summary>
    /// Same encoding Call and OnAction use: object to JSON to UTF-8 bytes to Base64, and back.
    /// </summary>
    public static string ToJsonBase64(object obj)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonMapper.ToJson(obj)));
    }
    public static T FromJsonBase64<T>(string str)
    {
        return JsonMapper.ToObject<T>(Encoding.UTF8.GetString(Convert.FromBase64String(str)));
    }
}
