// Stand-in for the game's server (the Monopoly-city slots backend, a plain in-memory stand-in on 127.0.0.1; not a rebuilt server).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// One request that reached the stand-in: the request name (the part after <c>api/</c>), or the path for content
	/// and Zendesk, and its fields.
	/// </summary>
	public class ReceivedRequest
	{
		public string Name;
		public string Method;
		public Dictionary<string, string> Fields;
	}

	/// <summary>
	/// A ticket made through the Zendesk replacement endpoint.
	/// </summary>
	public class ZendeskTicket
	{
		public int Id;
		public int RequesterId;
		public string Name;
		public string Email;
		public string Subject;
		public string Body;
	}

	/// <summary>
	/// A request the stand-in refuses: answered with <c>"status":"error"</c> and this reason.
	/// </summary>
	public class BadRequestException : Exception
	{
		public BadRequestException(string reason) : base(reason)
		{
		}
	}

	/// <summary>
	/// The game server stand-in: <c>api/&lt;request&gt;</c> answers the runtime config's requests, <c>content/…/&lt;bundle&gt;~&lt;hash&gt;</c>
	/// serves <c>content/&lt;bundle&gt;.json</c> (slot bundles and loose files from <c>content/slots/</c>), the client and slots
	/// manifests built from those files, <c>zendesk/…</c> takes support tickets. Tests start it in-process.
	/// </summary>
	public partial class Server
	{
		public const int DEFAULT_PORT = 8471;
		public const string PORT_VARIABLE = "CYNOVIA_SERVER_PORT";
		public const string SETUP_VARIABLE = "CYNOVIA_SERVER_SETUP";
		public const string CLIENT_MANIFEST = "client_manifest";
		public const string SLOTS_MANIFEST = "slots_manifest";

		private static readonly JsonSerializer Json = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

		private readonly object _lock = new object();
		private readonly List<ReceivedRequest> _received = new List<ReceivedRequest>();
		private readonly List<ZendeskTicket> _tickets = new List<ZendeskTicket>();
		private HttpListener _listener;

		public int Port { get; private set; }
		public string BaseUrl { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

		/// <summary>The folder that holds the bundles (found by walking up from the program to a <c>content</c> folder).</summary>
		public string ContentRoot { get; set; }

		/// <summary>Request name -> reason: the stand-in answers these requests with an error.</summary>
		public Dictionary<string, string> ErrorAnswers { get; } = new Dictionary<string, string>();

		/// <summary>Called on each new player before the login answer (tests tweak new players here).</summary>
		public Action<PlayerState> OnNewPlayer { get; set; }

		/// <summary>The <see cref="PlayerState"/> fields, by their names, that each new player gets before <see cref="OnNewPlayer"/> (a set-up file's <c>Player</c>).</summary>
		public JObject Player { get; set; }

		/// <summary>
		/// The <c>host:port</c> that <c>PlayerModel.syslogServer</c> names (a UDP listener there reads the client's log lines,
		/// e.g. <c>nc -klu 127.0.0.1 5514</c>); empty turns the client's syslog off.
		/// </summary>
		public string SyslogServer { get; set; } = "127.0.0.1:5514";

		/// <summary>The port from the first argument, else the environment variable, else 8471.</summary>
		public static int PortFrom(string[] args)
		{
			int port;
			if (args != null && args.Length > 0 && int.TryParse(args[0], out port))
				return port;
			if (int.TryParse(Environment.GetEnvironmentVariable(PORT_VARIABLE), out port))
				return port;
			return DEFAULT_PORT;
		}

		/// <summary>
		/// Reads the set-up file that the first argument other than a port names, else the environment variable, when there is
		/// one: its members set this server's settings by their names (<c>Player</c> the fields of each new player).
		/// </summary>
		public void SetUp(string[] args)
		{
			string file = args?.FirstOrDefault(a => !int.TryParse(a, out _)) ?? Environment.GetEnvironmentVariable(SETUP_VARIABLE);
			if (string.IsNullOrEmpty(file))
				return;
			lock (_lock)
				JsonConvert.PopulateObject(File.ReadAllText(file), this);
		}

		public void Start(int port = DEFAULT_PORT)
		{
			Port = port;
			if (ContentRoot == null)
				ContentRoot = FindContentRoot();
			_listener = new HttpListener();
			_listener.Prefixes.Add(BaseUrl);
			_listener.Start();
			Task.Run(Listen);
		}

		public void Stop()
		{
			if (_listener == null)
				return;
			_listener.Close();
			_listener = null;
		}

		/// <summary>The requests received so far, oldest first.</summary>
		public ReceivedRequest[] Requests
		{
			get { lock (_lock) return _received.ToArray(); }
		}

		public ZendeskTicket[] Tickets
		{
			get { lock (_lock) return _tickets.ToArray(); }
		}

		/// <summary>Changes a player's state between requests.</summary>
		public void Change(int playerId, Action<PlayerState> change)
		{
			lock (_lock)
				change(FindPlayer(playerId));
		}

		private async Task Listen()
		{
			HttpListener listener = _listener;
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = await listener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				_ = Task.Run(() => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = Uri.UnescapeDataString(request.Url.AbsolutePath).TrimStart('/');
			try
			{
				if (path.StartsWith("api/"))
					Write(context, 200, "application/json", Encoding.UTF8.GetBytes(Api(path.Substring(4), request.HttpMethod, ReadFields(request))));
				else if (path.StartsWith("content/") && request.HttpMethod == "GET")
					ServeContent(context, path);
				else if (path.StartsWith("zendesk/") && request.HttpMethod == "POST")
					Write(context, 201, "application/json", Encoding.UTF8.GetBytes(Zendesk(path, ReadBody(request))));
				else
					Write(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[GameServer] {0}: {1}", path, e);
				Write(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message));
			}
		}

		private static void Write(HttpListenerContext context, int status, string contentType, byte[] body)
		{
			context.Response.StatusCode = status;
			context.Response.ContentType = contentType;
			context.Response.ContentLength64 = body.Length;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		private static string ReadBody(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				return reader.ReadToEnd();
		}

		/// <summary>The fields of a GET query or of a url-encoded POST form.</summary>
		private static Dictionary<string, string> ReadFields(HttpListenerRequest request)
		{
			var fields = new Dictionary<string, string>();
			NameValueCollection query = request.QueryString;
			foreach (string key in query.AllKeys)
				if (key != null)
					fields[key] = query[key];
			if (request.HasEntityBody)
			{
				NameValueCollection form = HttpUtility.ParseQueryString(ReadBody(request));
				foreach (string key in form.AllKeys)
					if (key != null)
						fields[key] = form[key];
			}
			return fields;
		}

		/// <summary>Answers one api request: the models it returns, or an error with its reason.</summary>
		private string Api(string name, string method, Dictionary<string, string> fields)
		{
			var answer = new JObject();
			lock (_lock)
			{
				_received.Add(new ReceivedRequest { Name = name, Method = method, Fields = fields });
				try
				{
					string reason;
					if (ErrorAnswers.TryGetValue(name, out reason))
						throw new BadRequestException(reason);
					List<JObject> models = Dispatch(name, new Fields(fields));
					answer["status"] = "ok";
					answer["serverTimeUTC"] = Now;
					answer["responses"] = new JArray(models);
				}
				catch (BadRequestException e)
				{
					answer = new JObject { ["status"] = "error", ["reason"] = e.Message, ["serverTimeUTC"] = Now };
				}
			}
			return answer.ToString(Formatting.None);
		}

		/// <summary>A model of the answer: <c>{"$type":"CYNOVIA.Models.X, Assembly-CSharp", …fields}</c>.</summary>
		private static JObject Model(string type, object fields)
		{
			JObject model = JObject.FromObject(fields, Json);
			model.AddFirst(new JProperty("$type", type.Contains(",") ? type : "CYNOVIA.Models." + type + ", Assembly-CSharp"));
			return model;
		}

		private static double Now
		{
			get { return Math.Floor((DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds); }
		}

		#region Content

		/// <summary><c>content/&lt;area&gt;/&lt;name&gt;[~hash]</c> gives <c>content/&lt;name&gt;.json</c> (or <c>content/&lt;name&gt;</c>).</summary>
		private void ServeContent(HttpListenerContext context, string path)
		{
			string rest = path.Substring("content/".Length);
			int slash = rest.IndexOf('/');
			string name = slash >= 0 ? rest.Substring(slash + 1) : rest;
			int tilde = name.IndexOf('~');
			if (tilde >= 0)
				name = name.Substring(0, tilde);
			lock (_lock)
				_received.Add(new ReceivedRequest { Name = path, Method = "GET", Fields = new Dictionary<string, string>() });
			string folder = rest.StartsWith("slots/") ? SlotsFolder : ContentRoot;
			byte[] manifest = name == CLIENT_MANIFEST || name == SLOTS_MANIFEST ? Manifest(name) : null;
			string file = ContentFile(folder, name);
			if (manifest == null && file == null)
				Write(context, 404, "text/plain", Encoding.UTF8.GetBytes("no bundle " + name));
			else
				Write(context, 200, "application/octet-stream", manifest ?? File.ReadAllBytes(file));
		}

		private string SlotsFolder
		{
			get { return ContentRoot == null ? null : Path.Combine(ContentRoot, "slots"); }
		}

		private static string ContentFile(string folder, string name)
		{
			if (folder == null || name.Length == 0 || name.Contains(".."))
				return null;
			foreach (string candidate in new[] { name + ".json", name })
			{
				string file = Path.Combine(folder, candidate);
				if (File.Exists(file))
					return file;
			}
			return null;
		}

		private static string Md5(byte[] data)
		{
			using (MD5 md5 = MD5.Create())
				return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", string.Empty).ToLower();
		}

		/// <summary>A manifest's name with the MD5 of its bytes (<c>ManifestBundle</c> checks it).</summary>
		private string ManifestName(string name)
		{
			return name + "~" + Md5(Manifest(name));
		}

		/// <summary>
		/// The client (<c>content/*.json</c>) or slots (<c>content/slots/</c>) manifest in the client's <c>BundlesManifest</c> form
		/// (version 3): the bundle JSON holding the <c>AssetBundleManifest</c> (each bundle's hash is the MD5 of its file),
		/// then the loose files (a slot folder's other files: name -> <c>name~md5</c>), and no sizes or asset map.
		/// </summary>
		private byte[] Manifest(string name)
		{
			string folder = name == SLOTS_MANIFEST ? SlotsFolder : ContentRoot;
			string[] files = folder != null && Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
			Array.Sort(files, StringComparer.Ordinal);
			var bundles = new JArray();
			var loose = new SortedDictionary<string, string>(StringComparer.Ordinal);
			foreach (string file in files)
			{
				string hash = Md5(File.ReadAllBytes(file));
				if (file.EndsWith(".json"))
					bundles.Add(new JObject { ["name"] = Path.GetFileNameWithoutExtension(file), ["hash"] = hash });
				else if (name == SLOTS_MANIFEST)
					loose[Path.GetFileName(file)] = Path.GetFileName(file) + "~" + hash;
			}
			var unityManifest = new JObject { ["name"] = name, ["assets"] = new JArray(new JObject { ["name"] = "AssetBundleManifest", ["type"] = "AssetBundleManifest", ["fields"] = new JObject { ["bundles"] = bundles } }) };
			byte[] manifest = Encoding.UTF8.GetBytes(unityManifest.ToString(Formatting.None));
			using (var stream = new MemoryStream())
			{
				using (var w = new BinaryWriter(stream))
				{
					w.Write(3);
					w.Write(manifest.Length);
					w.Write(manifest);
					w.Write(loose.Count);
					foreach (var pair in loose)
					{
						w.Write(pair.Key);
						w.Write(pair.Value);
					}
					w.Write(0);
					w.Write(0);
				}
				return stream.ToArray();
			}
		}

		private static string FindContentRoot()
		{
			foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
			{
				for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
				{
					string content = Path.Combine(dir.FullName, "content");
					if (Directory.Exists(content))
						return content;
				}
			}
			return null;
		}

		#endregion

		#region Zendesk

		/// <summary>Zendesk's "create request": <c>{"request":{"requester":{"name","email"},"subject","comment":{"body"}}}</c>.</summary>
		private string Zendesk(string path, string body)
		{
			JObject request = null;
			try
			{
				request = JObject.Parse(body)["request"] as JObject;
			}
			catch (JsonException)
			{
			}
			if (request == null)
				throw new InvalidOperationException("Zendesk: no request in " + body);
			lock (_lock)
			{
				var ticket = new ZendeskTicket
				{
					Id = _tickets.Count + 1,
					RequesterId = 5000 + _tickets.Count + 1,
					Name = (string)request.SelectToken("requester.name"),
					Email = (string)request.SelectToken("requester.email"),
					Subject = (string)request["subject"],
					Body = (string)request.SelectToken("comment.body"),
				};
				_tickets.Add(ticket);
				_received.Add(new ReceivedRequest { Name = path, Method = "POST", Fields = new Dictionary<string, string> { { "email", ticket.Email } } });
				return new JObject { ["request"] = new JObject { ["id"] = ticket.Id, ["status"] = "new", ["requester_id"] = ticket.RequesterId } }.ToString(Formatting.None);
			}
		}

		#endregion
	}

	/// <summary>
	/// A request's fields, read with the reason a missing or bad one gives.
	/// </summary>
	public class Fields
	{
		private readonly Dictionary<string, string> _fields;

		public Fields(Dictionary<string, string> fields)
		{
			_fields = fields;
		}

		public string Get(string key)
		{
			string value;
			if (!_fields.TryGetValue(key, out value) || string.IsNullOrEmpty(value))
				throw new BadRequestException("missing field " + key);
			return value;
		}

		/// <summary>The field, or null when it is missing or empty.</summary>
		public string Optional(string key)
		{
			string value;
			return _fields.TryGetValue(key, out value) && !string.IsNullOrEmpty(value) ? value : null;
		}

		public long Long(string key)
		{
			long value;
			if (!long.TryParse(Get(key), out value))
				throw new BadRequestException("bad field " + key);
			return value;
		}

		public string[] List(string key)
		{
			return Get(key).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
		}
	}

	public static class Program
	{
		public static void Main(string[] args)
		{
			var server = new Server();
			server.SetUp(args);
			server.Start(Server.PortFrom(args));
			Console.WriteLine("Game server stand-in on {0} serving {1}", server.BaseUrl, server.ContentRoot ?? "(no content folder)");
			System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
		}
	}
}
