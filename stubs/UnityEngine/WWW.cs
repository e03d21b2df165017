// Stand-in for the Unity engine (not the engine itself): WWW posts a WWWForm over real HTTP.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWWForm
	{
		internal List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}

	/// <summary>An HTTP POST of the form, form-urlencoded; error is null when it went well.</summary>
	public class WWW
	{
		static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		readonly Task task;
		string text, failure;

		public WWW(string url, WWWForm form) {
			task = Post(url, form);
		}

		async Task Post(string url, WWWForm form) {
			try {
				HttpResponseMessage reply = await client.PostAsync(url, new FormUrlEncodedContent(form.fields)).ConfigureAwait(false);
				text = await reply.Content.ReadAsStringAsync().ConfigureAwait(false);
				if(!reply.IsSuccessStatusCode) failure = (int)reply.StatusCode + " " + reply.ReasonPhrase;
			} catch(Exception e) {
				text = "";
				failure = e.Message;
			}
		}

		public bool isDone { get { return task.IsCompleted; } }
		public float progress { get { return isDone ? 1 : 0; } }
		public string data { get { return isDone ? text : ""; } }
		public string error { get { return isDone ? failure : null; } }
	}
}
