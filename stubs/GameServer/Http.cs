// Stand-in for the game's server: the HTTP envelope (sessions, encryption) as src/ServerUtil.cs speaks it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LitJson;

namespace GameServer
{
	class Refuse : Exception
	{
		public Refuse(string code) : base(code) { }
	}

	static class JsonText
	{
		// JsonData.ToJson() keeps a text cache that edits of nested values don't clear; this writes afresh
		public static string Json(this JsonData d)
		{
			StringWriter sw = new StringWriter();
			d.ToJson(new JsonWriter(sw));
			return sw.ToString();
		}
	}

	class Session
	{
		public string Key, UID;
	}

	class Server : IDisposable
	{
		// the same placeholder values as src/ServerUtil.cs (cryptKey, cryptIV) and src/SocketUtil.cs (key)
		public const string CryptKey = "YOUR_CRYPT_KEY_PLACEHOLDER_0000";
		public const string CryptIV = "YOUR_CRYPT_IV_00";
		public const string SocketKey = "YOUR_SOCKET_CRYPT_KEY";

		public readonly int Port;
		public readonly Game Game;
		public readonly Sockets Sockets;
		HttpListener listener = new HttpListener();
		Dictionary<string, Session> sessions = new Dictionary<string, Session>();

		public Server(int port, string statePath)
		{
			Port = port;
			Game = new Game(this, statePath);
			Sockets = new Sockets(this);
			listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			listener.Start();
			Task.Run(Loop);
		}

		public void Dispose()
		{
			listener.Close();
		}

		async Task Loop()
		{
			while (true)
			{
				HttpListenerContext ctx;
				try
				{
					ctx = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Handle(ctx));
			}
		}

		async Task Handle(HttpListenerContext ctx)
		{
			if (ctx.Request.IsWebSocketRequest)
			{
				await Sockets.Accept(ctx);
				return;
			}
			string fn = ctx.Request.Url.AbsolutePath.Trim('/');
			// pictures the data names (raid boss, banners): an empty image
			if (fn.StartsWith("img/"))
			{
				ctx.Response.ContentType = "image/png";
				ctx.Response.Close();
				return;
			}
			string body = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
			string reply;
			try
			{
				reply = Call(fn, body);
			}
			catch (Refuse r)
			{
				reply = Reply(null, r.Message);
			}
			catch (Exception e)
			{
				Console.WriteLine(fn + " failed: " + e);
				reply = Reply(null, "error_BadRequest");
			}
			byte[] bytes = Encoding.UTF8.GetBytes(reply);
			ctx.Response.StatusCode = 200;
			ctx.Response.ContentType = "application/json;charset=utf-8";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
		}

		static string Reply(string result, string error)
		{
			Dictionary<string, string> r = new Dictionary<string, string>();
			if (result != null)
				r["result"] = result;
			r["error"] = error;
			return JsonMapper.ToJson(r);
		}

		static string B64(string s)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
		}

		string Call(string fn, string body)
		{
			JsonData env = JsonMapper.ToObject(body);
			if (fn == "CreateSession")
			{
				DeEncode.Decrypt((string)env["param"], CryptKey, CryptIV);
				Session s = new Session();
				s.Key = Guid.NewGuid().ToString("N");
				string id = Guid.NewGuid().ToString("N");
				lock (sessions)
					sessions[id] = s;
				Dictionary<string, string> r = new Dictionary<string, string>();
				r["sessionID"] = B64(id);
				r["sessionKey"] = s.Key;
				return Reply(DeEncode.EncryptString(JsonMapper.ToJson(r), CryptKey, CryptIV), null);
			}
			Session session = null;
			lock (sessions)
				if (!env.ContainsKey("sessionID") || !sessions.TryGetValue((string)env["sessionID"], out session))
					throw new Refuse("401");
			JsonData p = JsonMapper.ToObject(DeEncode.DecryptFast((string)env["param"], session.Key));
			string output;
			lock (Game)
				output = Game.Call(fn, p, session);
			Dictionary<string, string> o = new Dictionary<string, string>();
			o["output"] = B64(output ?? "");
			return Reply(DeEncode.EncryptFast(JsonMapper.ToJson(o), session.Key), null);
		}
	}
}
