// Stand-in for the app's ticket and node server: a small HTTP server on localhost that computes every
// answer from its data folder (vouchers.json, nodes.json, images/) and what it is sent:
//   GET  vouchers?since=T   the vouchers changed since T (Authorization header required)
//   POST activate           records activateddt/todt on the voucher; answers a node named OK
//   POST navaction          the node whose tags hold every posted key and value, then its children
//   POST node/<id>          the node, then its children; values posted for its search boxes filter them by name
//   GET  images/<file>      the image file
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Server;

public class NodeServer
{
	readonly string dataDir;
	readonly HttpListener listener = new HttpListener();

	public NodeServer(string dataDir, int port)
	{
		this.dataDir = dataDir;
		listener.Prefixes.Add($"http://localhost:{port}/");
	}

	public static void Main(string[] args)
	{
		new NodeServer(args[0], int.Parse(args[1])).Start();
		Console.WriteLine("server listening on port " + args[1]);
		Thread.Sleep(Timeout.Infinite);
	}

	public void Start()
	{
		listener.Start();
		Task.Run(async () =>
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		});
	}

	public void Stop() => listener.Close();

	string PathOf(string name) => Path.Combine(dataDir, name);
	JsonArray Load(string name) => JsonNode.Parse(File.ReadAllText(PathOf(name))).AsArray();
	static string Field(JsonNode node, string name) => node[name]?.GetValue<string>();

	void Handle(HttpListenerContext context)
	{
		var request = context.Request;
		string path = request.Url.AbsolutePath.Trim('/');
		string posted = new StreamReader(request.InputStream).ReadToEnd();
		JsonObject form = posted == "" ? new JsonObject() : JsonNode.Parse(posted).AsObject();
		int status = 200;
		byte[] body;
		lock (this)
		{
			if (path.StartsWith("images/") && File.Exists(PathOf(path)))
				body = File.ReadAllBytes(PathOf(path));
			else if (path == "vouchers" && request.Headers["Authorization"] == null)
				(status, body) = (401, Encoding.UTF8.GetBytes("[]"));
			else
			{
				JsonArray answer = path == "vouchers" ? Vouchers(DateTime.Parse(request.QueryString["since"], null, System.Globalization.DateTimeStyles.RoundtripKind))
					: path == "activate" ? Activate(form)
					: path == "navaction" ? NavAction(form)
					: path.StartsWith("node/") ? Part(path.Substring(5), form) : null;
				if (answer == null) status = 404;
				body = Encoding.UTF8.GetBytes(answer?.ToJsonString() ?? "[]");
			}
		}
		context.Response.StatusCode = status;
		context.Response.OutputStream.Write(body);
		context.Response.Close();
	}

	// A voucher's Modified field dates its last change; without one, the file's last write does.
	JsonArray Vouchers(DateTime since)
	{
		DateTime fileChanged = File.GetLastWriteTimeUtc(PathOf("vouchers.json"));
		return new JsonArray(Load("vouchers.json").Where(v => (Field(v, "Modified") == null ? fileChanged : DateTime.Parse(Field(v, "Modified")).ToUniversalTime()) >= since.ToUniversalTime())
			.Select(v => v.DeepClone()).ToArray());
	}

	JsonArray Activate(JsonObject form)
	{
		JsonArray vouchers = Load("vouchers.json");
		JsonNode voucher = vouchers.FirstOrDefault(v => Field(v, "ID") == Field(form, "ticketid"));
		if (voucher == null) return new JsonArray(new JsonObject { ["ID"] = "UnknownTicket", ["Name"] = "UnknownTicket" });
		voucher["Activated"] = Field(form, "activateddt");
		voucher["Expiry"] = Field(form, "todt");
		voucher["Modified"] = DateTime.UtcNow.ToString("o");
		File.WriteAllText(PathOf("vouchers.json"), vouchers.ToJsonString(new System.Text.Json.JsonSerializerOptions { WriteIndented = true }));
		return new JsonArray(new JsonObject { ["ID"] = "OK", ["Name"] = "OK" });
	}

	JsonArray NavAction(JsonObject form)
	{
		JsonArray nodes = Load("nodes.json");
		JsonNode node = nodes.FirstOrDefault(n => form.All(f => n["Tags"]?[f.Key]?.GetValue<string>() == f.Value.GetValue<string>()));
		return node == null ? new JsonArray() : WithChildren(nodes, node, n => true);
	}

	JsonArray Part(string id, JsonObject form)
	{
		JsonArray nodes = Load("nodes.json");
		JsonNode node = nodes.FirstOrDefault(n => Field(n, "ID") == id);
		if (node == null) return null;
		// Values posted for the node's search boxes (children that post back to this part) filter the other children by name.
		var searches = form.Where(f => Field(form, f.Key) != "" && nodes.Any(n => Field(n, "ParentID") == id && Field(n, "ID") == f.Key
			&& n["Tags"]?["Style.Cell.PostbackUri"]?.GetValue<string>() == "node/" + id)).ToList();
		return WithChildren(nodes, node, child => searches.Count == 0
			|| (searches.All(s => s.Key != Field(child, "ID")) && searches.Any(s => Field(child, "Name").Contains(Field(form, s.Key), StringComparison.OrdinalIgnoreCase))));
	}

	static JsonArray WithChildren(JsonArray nodes, JsonNode node, Func<JsonNode, bool> keep)
		=> new JsonArray(nodes.Where(n => n == node || (Field(n, "ParentID") == Field(node, "ID") && keep(n))).OrderBy(n => n != node).Select(n => n.DeepClone()).ToArray());
}
