// Stand-in for the socket.io client for Unity: engine.io v3 / socket.io text packets over a WebSocket; events and acks reach the handlers on the frame loop.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace SocketIO
{
	/// <summary>
	/// Carries only the data; the library's event also carries the event's name.
	/// </summary>
	public class SocketIOEvent
	{
		public JSONObject data { get; set; }

		public SocketIOEvent(JSONObject data) { this.data = data; }
	}

	public class SocketIOComponent : MonoBehaviour
	{
		public static SocketIOComponent instance;
		public string url = "";

		ClientWebSocket ws;
		int ackId;
		readonly object sendLock = new object();
		readonly Dictionary<int, Action<JSONObject>> acks = new Dictionary<int, Action<JSONObject>>();
		readonly Dictionary<string, List<Action<SocketIOEvent>>> handlers = new Dictionary<string, List<Action<SocketIOEvent>>>();
		readonly ConcurrentQueue<Action> inbox = new ConcurrentQueue<Action>();

		void Awake()
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
		}

		void Update()
		{
			Action a;
			while (inbox.TryDequeue(out a)) a();
		}

		void OnDestroy()
		{
			Close();
			if (instance == this) instance = null;
		}

		/// <summary>
		/// Only an explicit call connects, and a dropped connection is not retried; the library's
		/// component can connect on start and reconnect by itself.
		/// </summary>
		public void Connect()
		{
			Close();
			ClientWebSocket s = new ClientWebSocket();
			ws = s;
			string address = url;
			Task.Run(() => Run(s, address));
		}

		public void Close()
		{
			ClientWebSocket s = ws;
			ws = null;
			if (s != null) s.Abort();
		}

		public void On(string ev, Action<SocketIOEvent> callback)
		{
			if (!handlers.ContainsKey(ev)) handlers[ev] = new List<Action<SocketIOEvent>>();
			handlers[ev].Add(callback);
		}

		public void Off(string ev, Action<SocketIOEvent> callback)
		{
			if (handlers.ContainsKey(ev)) handlers[ev].Remove(callback);
		}

		public void Emit(string ev, JSONObject data, Action<JSONObject> action)
		{
			string id = "";
			if (action != null)
			{
				lock (acks)
				{
					acks[++ackId] = action;
					id = ackId.ToString();
				}
			}
			Send(ws, "42" + id + "[\"" + ev + "\"," + data + "]");
		}

		void Raise(string ev, JSONObject data)
		{
			inbox.Enqueue(() => {
				List<Action<SocketIOEvent>> list;
				if (!handlers.TryGetValue(ev, out list)) return;
				SocketIOEvent e = new SocketIOEvent(data);
				foreach (Action<SocketIOEvent> h in list.ToArray())
				{
					try { h(e); }
					catch (Exception ex) { Debug.LogError(ex.ToString()); }
				}
			});
		}

		void Send(ClientWebSocket s, string packet)
		{
			if (s == null || s.State != WebSocketState.Open) return;
			byte[] bytes = Encoding.UTF8.GetBytes(packet);
			lock (sendLock) s.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
		}

		async Task Run(ClientWebSocket s, string address)
		{
			bool connected = false;
			try
			{
				await s.ConnectAsync(new Uri(address), CancellationToken.None);
				byte[] buf = new byte[8192];
				while (s.State == WebSocketState.Open)
				{
					MemoryStream ms = new MemoryStream();
					WebSocketReceiveResult r;
					do
					{
						r = await s.ReceiveAsync(new ArraySegment<byte>(buf), CancellationToken.None);
						ms.Write(buf, 0, r.Count);
					} while (!r.EndOfMessage);
					if (r.MessageType == WebSocketMessageType.Close) break;
					string p = Encoding.UTF8.GetString(ms.ToArray());
					if (p.StartsWith("0"))
					{
						int interval = int.Parse(new JSONObject(p.Substring(1))["pingInterval"].ToString());
						_ = Task.Run(() => Ping(s, interval));
					}
					else if (p == "40")
					{
						connected = true;
						Raise("connect", null);
					}
					else if (p == "2") Send(s, "3");
					else if (p.StartsWith("42"))
					{
						JSONObject a = new JSONObject(p.Substring(p.IndexOf('[')));
						Raise(a[0].str, a.list.Count > 1 ? a[1] : null);
					}
					else if (p.StartsWith("43"))
					{
						int k = p.IndexOf('[');
						int id = int.Parse(p.Substring(2, k - 2));
						JSONObject args = new JSONObject(p.Substring(k));
						Action<JSONObject> cb;
						lock (acks)
						{
							if (acks.TryGetValue(id, out cb)) acks.Remove(id);
						}
						if (cb != null) inbox.Enqueue(() => cb(args));
					}
					else if (p == "41" || p == "1") break;
				}
			}
			catch (Exception)
			{
				if (ws == s) Raise("error", null);
			}
			s.Dispose();
			if (connected) Raise("disconnect", null);
		}

		async Task Ping(ClientWebSocket s, int interval)
		{
			while (s.State == WebSocketState.Open)
			{
				await Task.Delay(interval);
				Send(s, "2");
			}
		}
	}
}
