// Stand-in for the game's server: the start command and the in-process entry point for tests.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using LitJson;

namespace GameServer
{
	public static class GameServerHost
	{
		// starts HTTP + socket on 127.0.0.1:port; Dispose stops it (the state is saved after every call)
		public static IDisposable Start(int port, string statePath)
		{
			return new Server(port, statePath);
		}

		public static string ProjectDir
		{
			get
			{
				foreach (AssemblyMetadataAttribute a in typeof(GameServerHost).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
					if (a.Key == "ProjectDir")
						return a.Value;
				return AppContext.BaseDirectory;
			}
		}

		public static string ResourcesDir { get { return Path.Combine(ProjectDir, "..", "..", "src", "Resources"); } }

		// a value of the game's settings file (src/Resources/SystemConfig.txt), or the fallback
		public static string ConfigValue(string key, string fallback)
		{
			string file = Path.Combine(ResourcesDir, "SystemConfig.txt");
			for (string dir = Directory.GetCurrentDirectory(); !File.Exists(file) && dir != null; dir = Path.GetDirectoryName(dir))
				file = Path.Combine(dir, "src", "Resources", "SystemConfig.txt");
			if (!File.Exists(file))
				return fallback;
			JsonData cfg = JsonMapper.ToObject(File.ReadAllText(file));
			return cfg.ContainsKey(key) ? cfg[key].ToString() : fallback;
		}

		static void Main(string[] args)
		{
			int port = int.Parse(ConfigValue("game_server_port", "8686"));
			string state = Path.Combine(AppContext.BaseDirectory, "state.json");
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port")
					port = int.Parse(args[i + 1]);
				else if (args[i] == "--state")
					state = args[i + 1];
			}
			using (Start(port, state))
			{
				Console.WriteLine("Game server listening on http://127.0.0.1:" + port + "/ (state: " + state + ")");
				Thread.Sleep(Timeout.Infinite);
			}
		}
	}
}
