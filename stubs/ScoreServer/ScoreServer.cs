// Stand-in for the game's score server (the servlet behind ServerConnection): HTTP on 127.0.0.1 at
// the port it is given. createScoreRow stores a row and answers its id; updateScoreRow stores the
// row's scores and answers its rank among the finished rows, lower score first.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public class ScoreServer : IDisposable
{
	class Row
	{
		public string carId, charId, quality;
		public bool finished;
		public float subscore1, subscore2, score;
		public int racePosition;
	}

	readonly HttpListener listener = new HttpListener();
	readonly List<Row> rows = new List<Row>();

	/// <summary>Each request's form and the reply, as "status text".</summary>
	public event Action<string, string> Answered;
	public string Url { get; private set; }

	/// <summary>Listens on the port, or on a free one when it is 0.</summary>
	public ScoreServer(int port) {
		if(port == 0) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		Url = "http://127.0.0.1:" + port + "/";
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve() {
		while(listener.IsListening) {
			HttpListenerContext context;
			try { context = listener.GetContext(); } catch(Exception) { return; }
			string body = new StreamReader(context.Request.InputStream).ReadToEnd();
			Dictionary<string, string> form = new Dictionary<string, string>();
			foreach(string pair in body.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				string[] kv = pair.Split('=', 2);
				form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
			}
			int status = 200;
			string reply;
			lock(rows) reply = Answer(form, ref status);
			if(Answered != null) Answered(body, status + " " + reply);
			byte[] bytes = System.Text.Encoding.UTF8.GetBytes(reply);
			context.Response.StatusCode = status;
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}
	}

	string Answer(Dictionary<string, string> form, ref int status) {
		string action;
		form.TryGetValue("action", out action);
		try {
			if(action == "createScoreRow") {
				rows.Add(new Row { carId = form["carId"], charId = form["charId"], quality = form["quality"] });
				return rows.Count.ToString(CultureInfo.InvariantCulture);
			}
			if(action == "updateScoreRow") {
				int id = int.Parse(form["scoreId"], CultureInfo.InvariantCulture);
				if(id < 1 || id > rows.Count) {
					status = 404;
					return "unknown row";
				}
				Row row = rows[id - 1];
				row.subscore1 = float.Parse(form["subscore1"], CultureInfo.InvariantCulture);
				row.subscore2 = float.Parse(form["subscore2"], CultureInfo.InvariantCulture);
				row.score = float.Parse(form["score"], CultureInfo.InvariantCulture);
				row.racePosition = int.Parse(form["racePosition"], CultureInfo.InvariantCulture);
				row.finished = true;
				return (1 + rows.FindAll(r => r.finished && r.score < row.score).Count).ToString(CultureInfo.InvariantCulture);
			}
		} catch(Exception e) when (e is KeyNotFoundException || e is FormatException) {
			status = 400;
			return "bad request";
		}
		status = 400;
		return "unknown action";
	}

	public void Dispose() { listener.Close(); }
}
