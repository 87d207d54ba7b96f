// Stands in for the game's server (not in the tree): an HTTP server on 127.0.0.1 that answers every Network.CMD from one
// account per user name, kept as JSON and saved to a file per account.
//
// API for the host program and the tests:
//   var server = new GameServer.Server(resourcesRoot, dataFolder);  // resourcesRoot: the folder holding MySource_*.txt;
//                                                                    // dataFolder null: GAME_SERVER_DATA, else "GameServerData" beside the program
//   string url = server.Start(port);                                 // port 0 = a free port; returns "http://127.0.0.1:<port>/"
//   server.Stop();
//   server.Notice = "...";                                           // the notice text (GET <url>notice/notice.txt)
//
// The game reads the address from GAME_SERVER_URL (Network.GetServerUrl). The commands are answered in Chief.cs, Village.cs,
// Trade.cs and Quests.cs (a method per command, named as it), with the result codes of Code.cs.
//
// Protocol: POST <url><CMD name> with the command's fields as a JSON object. Once the client holds a session (a session_key
// field), the URL carries ?session_key=<key> and the body and the reply are RJ256-encrypted (base64) with that session's
// encrypt_key and the IV "0"x32, as Crypt does. The reply is {"result": n, "output": {...}}.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace GameServer
{
	public class Server
	{
		public string Notice = "[FFFF00]Welcome to the Jurassic village![-]";
		internal readonly Tables T;
		readonly string m_Folder;
		readonly Dictionary<string, JsonObject> m_Accounts = new Dictionary<string, JsonObject>();
		readonly Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>();
		HttpListener m_Listener;

		public Server(string resourcesRoot, string dataFolder = null)
		{
			T = new Tables(resourcesRoot);
			m_Folder = dataFolder ?? Environment.GetEnvironmentVariable("GAME_SERVER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "GameServerData");
			Directory.CreateDirectory(m_Folder);
			foreach (string file in Directory.GetFiles(m_Folder, "*.json"))
			{
				JsonObject a = JsonNode.Parse(File.ReadAllText(file)).AsObject();
				m_Accounts[(string)a["username"]] = a;
			}
		}

		public string Start(int port = 0)
		{
			if (port == 0)
			{
				var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			string url = "http://127.0.0.1:" + port + "/";
			m_Listener = new HttpListener();
			m_Listener.Prefixes.Add(url);
			m_Listener.Start();
			HttpListener listener = m_Listener;
			new Thread(() => Loop(listener)) { IsBackground = true, Name = "GameServer" }.Start();
			return url;
		}

		public void Stop()
		{
			m_Listener?.Close();
			m_Listener = null;
		}

		void Loop(HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext ctx;
				try { ctx = listener.GetContext(); } catch (Exception) { return; }
				byte[] bytes = Encoding.UTF8.GetBytes(Handle(ctx.Request));
				try
				{
					ctx.Response.ContentType = "text/plain; charset=utf-8";
					ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
					ctx.Response.Close();
				}
				catch (Exception) { }
			}
		}

		string Handle(HttpListenerRequest req)
		{
			string cmd = req.Url.AbsolutePath.Trim('/');
			if (cmd == "notice/notice.txt")
				return Notice;
			string sessionKey = req.QueryString["session_key"];
			Session session = null;
			if (sessionKey != null && !m_Sessions.TryGetValue(sessionKey, out session))
				return Reply(Code.SESSION, new JsonObject(), null);
			Call call = null;
			int result;
			try
			{
				string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
				if (session != null)
					body = Cipher.Decrypt(body, session.EncryptKey);
				call = new Call(this, session, cmd, JsonNode.Parse(body).AsObject());
				result = call.Room(call.Run());
				foreach (JsonObject a in call.Touched)
					Save(a);
			}
			catch (Exception e)
			{
				Console.WriteLine("GameServer " + cmd + ": " + e);
				result = Code.REQUEST;
			}
			return Reply(result, result == Code.OK ? call.Out : new JsonObject(), session?.EncryptKey);
		}

		static string Reply(int result, JsonObject output, string key)
		{
			string text = new JsonObject { ["result"] = result, ["output"] = output }.ToJsonString();
			return key == null ? text : Cipher.Encrypt(text, key);
		}

		internal JsonObject Account(string user)
		{
			m_Accounts.TryGetValue(user, out JsonObject a);
			return a;
		}

		internal IEnumerable<JsonObject> Accounts()
		{
			return m_Accounts.Values;
		}

		internal void AddAccount(JsonObject a)
		{
			m_Accounts[(string)a["username"]] = a;
		}

		internal Session OpenSession(string user)
		{
			var s = new Session { User = user, Key = Guid.NewGuid().ToString("N"), EncryptKey = Guid.NewGuid().ToString("N") };
			m_Sessions[s.Key] = s;
			return s;
		}

		internal void Save(JsonObject a)
		{
			string file = Path.Combine(m_Folder, Uri.EscapeDataString((string)a["username"]) + ".json");
			File.WriteAllText(file, a.ToJsonString());
		}
	}

	// a login: its key and its cipher key
	class Session
	{
		public string User, Key, EncryptKey;
	}
}
