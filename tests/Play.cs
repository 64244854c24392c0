// Runs the game as the start does: the engine stand-in's frame loop with the start's scene table, and
// the game server stand-in on a free loopback port with a fresh copy of its seed, which the data's web addresses name.
extern alias server;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using LitJson;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Play : IDisposable
{
	public readonly string Dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
	public readonly int Port;
	public readonly List<string> Errors = new List<string>();
	IDisposable server;

	public Play(bool withServer = true)
	{
		Host.Reset();
		Directory.CreateDirectory(Dir);
		Host.PersistentDataPath = Dir;
		Fresh();
		Scenes.Register();
		Host.Log = (text, stack, type) => {
			if (type == LogType.Error || type == LogType.Exception)
				Errors.Add(text);
		};
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		Port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		// the data's web addresses name the server's port too: here this test's server
		Host.ResourcesRoot = Path.Combine(Dir, "Resources");
		foreach (string file in Directory.GetFiles(ShippedResources, "*", SearchOption.AllDirectories))
		{
			string copy = Path.Combine(Host.ResourcesRoot, Path.GetRelativePath(ShippedResources, file));
			Directory.CreateDirectory(Path.GetDirectoryName(copy));
			File.WriteAllText(copy, File.ReadAllText(file).Replace("127.0.0.1:8686/", "127.0.0.1:" + Port + "/"));
		}
		SystemConfig.instance.global["game_server_port"] = Port.ToString();
		if (withServer)
			server = server::GameServer.GameServerHost.Start(Port, Path.Combine(Dir, "state.json"));
	}

	static readonly string ShippedResources = Path.Combine(AppContext.BaseDirectory, "Resources");
	static Dictionary<FieldInfo, object> initial;

	// the game's statics as a new process has them: no last test's player, session, flags or quest
	static void Fresh()
	{
		if (initial == null)
		{
			initial = new Dictionary<FieldInfo, object>();
			foreach (Type t in typeof(ClientData).Assembly.GetTypes())
				if (!t.ContainsGenericParameters)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (!f.IsInitOnly && !f.IsLiteral)
							initial[f] = f.GetValue(null);
		}
		foreach (KeyValuePair<FieldInfo, object> f in initial)
		{
			object v = f.Value;
			// a list, a session or a note made at start is made anew, empty as it began
			if (v != null && !(v is string) && !(v is Array) && !v.GetType().IsValueType && v.GetType().GetConstructor(Type.EmptyTypes) != null)
				v = Activator.CreateInstance(v.GetType());
			f.Key.SetValue(null, v);
		}
	}

	// a typed line of the start: call, press, type, show, wait
	public string Do(string line) { string r = Program.Command(line); Host.Frame(); return r; }

	public void Wait(float seconds) { Host.RunFrames(Mathf.CeilToInt(seconds / Host.FrameTime)); }

	public bool Until(Func<bool> done, float seconds = 60) { return Host.RunUntil(done, Mathf.CeilToInt(seconds / Host.FrameTime)); }

	public T Find<T>() where T : Component { return Program.Active<T>().FirstOrDefault(); }

	// the "Stage" scene up to the player's first move; the stage's story plays first and the player skips it
	public void Stage()
	{
		Do("load Stage");
		Assert.True(Until(() => Find<EventMode>() != null || Started(), 30), string.Join("\n", Errors));
		if (Find<EventMode>() != null)
			Do("call EventMode.Skip");
		Assert.True(Until(Started, 30), string.Join("\n", Errors));
	}

	public static bool Started()
	{
		return StageInputHandler.GetInstance() != null && StageInputHandler.GetInstance().debugState == StageInputHandler.StageInputStates.InitialState;
	}

	public static bool Shows(string text) { return Program.Active<UILabel>().Any(l => l.text != null && l.text.Contains(text)); }

	// the server stand-in's saved state: accounts, posts, invitations...
	public JsonData State() { return JsonMapper.ToObject(File.ReadAllText(Path.Combine(Dir, "state.json"))); }

	// a call of the game's own ServerUtil, run to its reply
	public static string Rest(string fn, params object[] kv)
	{
		Dictionary<string, object> param = new Dictionary<string, object>();
		for (int i = 0; i < kv.Length; i += 2)
			param[(string)kv[i]] = kv[i + 1];
		ServerResponseObject sro = new ServerResponseObject();
		IEnumerator e = ServerUtil.RESTCall(fn, param, sro);
		while (e.MoveNext())
			Host.Frame();
		Assert.False(sro.IsFailed, fn + ": " + sro.Result);
		return sro.Result;
	}

	public void NoErrors() { Assert.True(Errors.Count == 0, string.Join("\n", Errors)); }

	public void Dispose()
	{
		if (server != null)
			server.Dispose();
		Host.Reset();
		try { Directory.Delete(Dir, true); } catch (IOException) { }
	}
}
