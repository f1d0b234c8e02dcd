// Unity engine stand-in: WWW and WWWForm doing real HTTP(S) (file:// reads a file). Certificates are
// checked as usual; a self-signed one is trusted only when its file is named by the host
// (WWW.TrustCertificate or the UNITY_TRUSTED_CERT variable), as a device with it installed would:
// for WWW and for the class library's web requests (the SDK's WebClient) alike.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction, IDisposable
	{
		static readonly List<X509Certificate2> trusted = new List<X509Certificate2>();
		static HttpClient client;

		volatile bool done;
		byte[] data = new byte[0];
		string errorText;
		Dictionary<string, string> headers = new Dictionary<string, string>();
		Texture2D textureValue;

		/// <summary>Trusts a certificate file (not a Unity member: the host names the server it installed).</summary>
		public static void TrustCertificate(string certificateFile)
		{
			lock (trusted) trusted.Add(X509CertificateLoader.LoadCertificateFromFile(certificateFile));
			System.Net.ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, errors) => IsTrusted(cert, errors);
		}

		static bool IsTrusted(X509Certificate cert, SslPolicyErrors errors)
		{
			if (errors == SslPolicyErrors.None) return true;
			lock (trusted) return cert != null && trusted.Any(t => t.GetCertHashString() == cert.GetCertHashString());
		}

		static HttpClient Client
		{
			get
			{
				if (client != null) return client;
				string env = Environment.GetEnvironmentVariable("UNITY_TRUSTED_CERT");
				if (!string.IsNullOrEmpty(env) && File.Exists(env)) TrustCertificate(env);
				HttpClientHandler handler = new HttpClientHandler();
				handler.ServerCertificateCustomValidationCallback = (msg, cert, chain, errors) => IsTrusted(cert, errors);
				return client = new HttpClient(handler) { Timeout = TimeSpan.FromSeconds(100) };
			}
		}

		public WWW(string url) : this(url, null, new Dictionary<string, string>()) {}
		public WWW(string url, WWWForm form) : this(url, form.data, form.headers) {}
		public WWW(string url, byte[] postData) : this(url, postData, new Dictionary<string, string>()) {}
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			Start(url, postData, headers ?? new Dictionary<string, string>());
		}

		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public override bool keepWaiting { get { return !done; } }
		/// <summary>
		/// The stub's progress jumps from 0 straight to 1 when the request ends, while Unity's WWW
		/// reports fractional progress during the download.
		/// </summary>
		public float progress { get { return done ? 1f : 0f; } }
		public float uploadProgress { get { return done ? 1f : 0f; } }
		public string error { get { return done ? errorText : null; } }
		public byte[] bytes { get { return done ? data : new byte[0]; } }
		public int bytesDownloaded { get { return bytes.Length; } }
		public string text { get { return done ? Encoding.UTF8.GetString(data) : string.Empty; } }
		public Dictionary<string, string> responseHeaders { get { return done ? headers : new Dictionary<string, string>(); } }
		public Texture2D texture
		{
			get
			{
				if (textureValue == null) { textureValue = new Texture2D(2, 2); textureValue.LoadImage(bytes); }
				return textureValue;
			}
		}
		AssetBundle bundle;
		public AssetBundle assetBundle { get { return done && errorText == null ? bundle ?? (bundle = AssetBundle.LoadFromMemory(data)) : null; } }
		public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }
		public void Dispose() {}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }

		/// <summary>
		/// The version is ignored, so this overload always downloads and never stores anything in
		/// Caching, unlike Unity, which caches by version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return LoadFromCacheOrDownload(url, hash, 0); }
		public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc) { return new WWW(url, hash); }

		// LoadFromCacheOrDownload: from Caching when it holds this URL's version, else downloaded; a bundle that
		// loads is kept in Caching before the request counts as done (the crc is not checked).
		WWW(string url, Hash128 hash)
		{
			this.url = url;
			byte[] cached = Caching.Load(url, hash);
			if (cached != null) { data = cached; done = true; return; }
			WWW download = new WWW(url);
			Task.Run(() =>
			{
				System.Threading.SpinWait.SpinUntil(() => download.done);
				data = download.data;
				errorText = download.errorText;
				headers = download.headers;
				if (errorText == null && AssetBundle.LoadFromMemory(data) != null) Caching.Store(url, hash, data);
				done = true;
			});
		}

		void Start(string target, byte[] postData, Dictionary<string, string> requestHeaders)
		{
			if (target.StartsWith("file://"))
			{
				Task.Run(() =>
				{
					try { data = File.ReadAllBytes("/" + Uri.UnescapeDataString(target.Substring("file://".Length).Split('?')[0]).TrimStart('/')); }
					catch (Exception e) { errorText = e.Message; }
					done = true;
				});
				return;
			}
			Task.Run(async () =>
			{
				try
				{
					HttpRequestMessage req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, target);
					if (postData != null)
					{
						req.Content = new ByteArrayContent(postData);
						string ct;
						if (!requestHeaders.TryGetValue("Content-Type", out ct)) ct = "application/x-www-form-urlencoded";
						req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
					}
					foreach (KeyValuePair<string, string> h in requestHeaders)
						if (h.Key != "Content-Type" && !req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
					using (HttpResponseMessage res = await Client.SendAsync(req))
					{
						data = await res.Content.ReadAsByteArrayAsync();
						Dictionary<string, string> got = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
						got["STATUS"] = "HTTP/1.1 " + (int)res.StatusCode + " " + res.ReasonPhrase;
						foreach (var h in res.Headers.Concat(res.Content.Headers)) got[h.Key.ToUpperInvariant()] = string.Join(", ", h.Value);
						headers = got;
						if (!res.IsSuccessStatusCode) errorText = (int)res.StatusCode + " " + res.ReasonPhrase;
					}
				}
				catch (Exception e) { errorText = e.InnerException != null ? e.InnerException.Message : e.Message; }
				done = true;
			});
		}
	}

	public sealed class WWWForm
	{
		readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
		readonly List<Tuple<string, byte[], string, string>> files = new List<Tuple<string, byte[], string, string>>();
		readonly string boundary = "----UnityFormBoundary" + Guid.NewGuid().ToString("N");

		public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public void AddBinaryData(string fieldName, byte[] contents) { AddBinaryData(fieldName, contents, "file.dat", null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName) { AddBinaryData(fieldName, contents, fileName, null); }
		public void AddBinaryData(string fieldName, byte[] contents, string fileName, string mimeType)
		{
			files.Add(Tuple.Create(fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers
		{
			get
			{
				return new Dictionary<string, string> { { "Content-Type", files.Count == 0 ? "application/x-www-form-urlencoded" : "multipart/form-data; boundary=\"" + boundary + "\"" } };
			}
		}

		public byte[] data
		{
			get
			{
				if (files.Count == 0)
					return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
				MemoryStream ms = new MemoryStream();
				Action<string> write = s => { byte[] b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
				foreach (KeyValuePair<string, string> f in fields)
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Key + "\"\r\nContent-Type: text/plain; charset=\"utf-8\"\r\n\r\n" + f.Value + "\r\n");
				foreach (Tuple<string, byte[], string, string> f in files)
				{
					write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Item1 + "\"; filename=\"" + f.Item3 + "\"\r\nContent-Type: " + f.Item4 + "\r\n\r\n");
					ms.Write(f.Item2, 0, f.Item2.Length);
					write("\r\n");
				}
				write("--" + boundary + "--\r\n");
				return ms.ToArray();
			}
		}
	}
}
