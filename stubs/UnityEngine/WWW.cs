// Stand-in for the Unity engine: WWW, an HTTP (or file://) request that runs in the background.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW
	{
		static readonly HttpClient client = new HttpClient();
		readonly Task task;
		readonly string url;
		byte[] data = new byte[0];
		string mError;

		public WWW(string url) : this(url, null, null) { }

		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			task = url.StartsWith("file://") ? Task.Run(() => ReadFile(url.Substring(7))) : Send(postData, headers);
		}

		void ReadFile(string path)
		{
			path = path.TrimStart('/');
			if (!Path.IsPathRooted(path))
				path = "/" + path;
			try
			{
				data = File.ReadAllBytes(path);
			}
			catch (Exception e)
			{
				mError = e.Message;
			}
		}

		async Task Send(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null)
					req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (KeyValuePair<string, string> h in headers)
						if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && req.Content != null)
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
						else
							req.Headers.TryAddWithoutValidation(h.Key, h.Value);
				using (HttpResponseMessage res = await client.SendAsync(req).ConfigureAwait(false))
				{
					data = await res.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
					if (!res.IsSuccessStatusCode)
						mError = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				mError = e.Message;
			}
		}

		readonly int sentFrame = Time.frames;

		// The clock is simulated, so a frame waits for the reply rather than letting game time outrun it;
		// as in the engine, no reply comes within the frame that sent the request.
		public bool isDone { get { if (Time.frames == sentFrame) return false; task.Wait(30000); return task.IsCompleted; } }
		public string error { get { return isDone ? mError : null; } }
		public byte[] bytes { get { return isDone ? data : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return new Texture2D(); } }
	}
}
