// Stand-in for the game's server: the socket.io room endpoint (engine.io v3 framing over a WebSocket) that src/SocketUtil.cs connects to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LitJson;

namespace GameServer
{
	class Sockets
	{
		class Conn
		{
			public WebSocket ws;
			public SemaphoreSlim sending = new SemaphoreSlim(1);
			public string UID, roomUID;
		}

		Server server;
		List<Conn> conns = new List<Conn>();

		public Sockets(Server server)
		{
			this.server = server;
		}

		public async Task Accept(HttpListenerContext ctx)
		{
			Conn c = new Conn();
			c.ws = (await ctx.AcceptWebSocketAsync(null)).WebSocket;
			lock (conns)
				conns.Add(c);
			await Send(c, "0{\"sid\":\"" + Guid.NewGuid().ToString("N") + "\",\"pingInterval\":25000,\"pingTimeout\":60000,\"upgrades\":[]}");
			await Send(c, "40");
			byte[] buf = new byte[8192];
			StringBuilder msg = new StringBuilder();
			try
			{
				while (c.ws.State == WebSocketState.Open)
				{
					WebSocketReceiveResult r = await c.ws.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
					if (r.MessageType == WebSocketMessageType.Close)
						break;
					msg.Append(Encoding.UTF8.GetString(buf, 0, r.Count));
					if (!r.EndOfMessage)
						continue;
					string text = msg.ToString();
					msg.Clear();
					if (text == "2")
						await Send(c, "3");
					else if (text == "41")
						break;
					else if (text.StartsWith("42"))
						await OnEvent(c, text.Substring(2));
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("socket: " + e.Message);
			}
			Leave(c);
			try
			{
				await c.ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None);
			}
			catch (Exception)
			{
			}
		}

		async Task Send(Conn c, string text)
		{
			byte[] b = Encoding.UTF8.GetBytes(text);
			await c.sending.WaitAsync();
			try
			{
				if (c.ws.State == WebSocketState.Open)
					await c.ws.SendAsync(new ArraySegment<byte>(b), WebSocketMessageType.Text, true, CancellationToken.None);
			}
			finally
			{
				c.sending.Release();
			}
		}

		static string Wrap(string json)
		{
			return "{\"res\":\"" + DeEncode.EncryptFast(json, Server.SocketKey) + "\"}";
		}

		// 42<ack id>["name",{"res":...}]
		async Task OnEvent(Conn c, string text)
		{
			int i = 0;
			while (i < text.Length && char.IsDigit(text[i]))
				i++;
			string ack = text.Substring(0, i);
			JsonData ev = JsonMapper.ToObject(text.Substring(i));
			string name = (string)ev[0];
			string json = DeEncode.DecryptFast((string)ev[1]["res"], Server.SocketKey);
			string error = null;
			List<Conn> joined = null;
			if (name == "SendRoomToken")
				joined = Join(c, JsonMapper.ToObject(json), out error);
			else if (name == "talk")
				foreach (Conn o in Room(c.roomUID))
					await Send(o, "42[\"talk\"," + Wrap(json) + "]");
			if (ack != "")
				await Send(c, "43" + ack + "[" + Wrap("{\"error\":" + (error == null ? "null" : "\"" + error + "\"") + ",\"result\":\"\"}") + "]");
			if (joined != null)
				await Broadcast(joined, "connectRoom", c);
		}

		List<Conn> Room(string roomUID)
		{
			List<Conn> l = new List<Conn>();
			lock (conns)
				foreach (Conn o in conns)
					if (roomUID != null && o.roomUID == roomUID)
						l.Add(o);
			return l;
		}

		// the token must be the roomPass of a wait entry; that UID becomes a member
		List<Conn> Join(Conn c, JsonData p, out string error)
		{
			lock (server.Game)
			{
				JsonData room;
				error = "1";
				if (!server.Game.Rooms.TryGetValue((string)p["roomUID"], out room))
					return null;
				foreach (string uid in new List<string>(room["wait"].Keys))
					if ((string)room["wait"][uid]["roomPass"] == (string)p["roomToken"])
					{
						room["member"][uid] = room["wait"][uid];
						((IDictionary)room["wait"]).Remove(uid);
						c.UID = uid;
						c.roomUID = (string)room["roomUID"];
						error = null;
						return Room(c.roomUID);
					}
				return null;
			}
		}

		async Task Broadcast(List<Conn> to, string name, Conn who)
		{
			JsonData d = new JsonData();
			d["UID"] = who.UID;
			d["UIDList"] = new JsonData();
			d["UIDList"].SetJsonType(JsonType.Array);
			lock (server.Game)
			{
				JsonData room;
				if (server.Game.Rooms.TryGetValue(who.roomUID, out room))
					foreach (string uid in room["member"].Keys)
						d["UIDList"].Add(uid);
			}
			foreach (Conn o in to)
				await Send(o, "42[\"" + name + "\"," + Wrap(d.Json()) + "]");
		}

		// a member that goes away leaves the room; the next in sequence becomes host
		void Leave(Conn c)
		{
			lock (conns)
				conns.Remove(c);
			if (c.roomUID == null)
				return;
			lock (server.Game)
			{
				JsonData room;
				if (!server.Game.Rooms.TryGetValue(c.roomUID, out room))
					return;
				((IDictionary)room["member"]).Remove(c.UID);
				((IDictionary)room["usedUnits"]).Remove(c.UID);
				JsonData seq = new JsonData();
				seq.SetJsonType(JsonType.Array);
				foreach (JsonData s in room["sequence"])
					if ((string)s != c.UID)
						seq.Add(s);
				room["sequence"] = seq;
				if (seq.Count > 0 && (string)room["hostID"] == c.UID)
					room["hostID"] = seq[0];
				if (room["member"].Count == 0 && room["wait"].Count == 0)
					server.Game.Rooms.Remove(c.roomUID);
			}
			Broadcast(Room(c.roomUID), "disconnectRoom", c).Wait();
		}
	}
}
