// Stand-in for the Unity engine: WWW and WWWForm, real HTTP through System.Net.Http. The request runs on
// a task; the frame loop waits for it at the start of the next frame, so isDone turns true then
// (repeatable runs).
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value)); }
	}

	public sealed class WWW
	{
		static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(60) };
		readonly Task task;
		byte[] result = new byte[0];
		string err;

		public WWW(string url) : this(url, null) { }
		public WWW(string url, WWWForm form)
		{
			task = Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage r = form == null ? await client.GetAsync(url)
						: await client.PostAsync(url, new FormUrlEncodedContent(form.fields));
					result = await r.Content.ReadAsByteArrayAsync();
					if (!r.IsSuccessStatusCode) err = (int)r.StatusCode + " " + r.ReasonPhrase;
				}
				catch (Exception e) { err = e.GetBaseException().Message; result = new byte[0]; }
			});
			Engine.pendingWWW.Add(this);
		}

		public bool isDone { get; private set; }
		public string error { get { return isDone ? err : null; } }
		public byte[] bytes { get { return isDone ? result : new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D textureNonReadable { get { return new Texture2D(1, 1); } }
		public float progress { get { return isDone ? 1 : 0; } }
		public float uploadProgress { get { return isDone ? 1 : 0; } }

		internal static void WaitAll(List<WWW> pending)
		{
			foreach (WWW w in pending.ToArray())
			{
				if (!w.task.Wait(TimeSpan.FromSeconds(60))) continue;
				w.isDone = true;
				pending.Remove(w);
			}
		}
	}
}
