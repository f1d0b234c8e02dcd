using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Cyvanix.AppSteroid.Util;
using System.Linq;

namespace Cyvanix.AppSteroid.Util
{
	public class ResourceManager : MonoBehaviour {
		
		public delegate void TextureLoadedCallback(Texture2D texture, bool canLoadUrl);

		public static int currentThreadCount = 0;
		
		private static readonly int maxThreadCount = 5;
		private static int textureMaxMemSizeMB = 128;
		private static int textureTotalMemSizeKB = 0;
		
		public static bool IsQuitting = false;
		
		private	Dictionary<string, TextureDetails> textures = new Dictionary<string, TextureDetails>();
		private	Dictionary<string, TextureDetails> resourceTextures = new Dictionary<string, TextureDetails>();
		private	Dictionary<string, TextureDetails> maskedTextures = new Dictionary<string, TextureDetails>();
		
		private List<string> loadingTextureUrls = new List<string>();
		private List<string> loadingMaskedTextureUrls = new List<string>();

		private List<string> shrinkingList = new List<string>();

		private static ResourceManager instance;
		public static ResourceManager Instance
		{
			get
			{
				return Create();
			}
		}

		public static ResourceManager Create()
		{
			if (IsQuitting == true)
			{
				return null;
			}
			if (instance != null)
			{
				return instance;
			}
			GameObject go = new GameObject("ResourceManager");
			instance = go.AddComponent<ResourceManager>();
			
			return instance;
		}

		private void Awake()
		{
			gameObject.hideFlags = HideFlags.HideAndDontSave;
		}

		private void OnEnable()
		{
			MemoryWarningReciever.OnReceiveMemoryWarning += OnReceiveMemoryWarning;
		}
		
		private void OnDisable()
		{
			MemoryWarningReciever.OnReceiveMemoryWarning -= OnReceiveMemoryWarning;
		}
		
		private void OnDestroy() 
		{		
			Release();
		}

		private bool memoryWarningProcessed = false;

		private void OnReceiveMemoryWarning()
		{
			if (memoryWarningProcessed == false)
			{
				ReleaseOldTextures();
			}
			Resources.UnloadUnusedAssets();
			System.GC.Collect();
		}

		/// <summary>
		/// Load Texture2D from path
		/// </summary>
		/// <returns>The texture from resource.</returns>
		/// <param name="path">Path.</param>
		/// <param name="autoRelease">If set to <c>true</c> auto release.</param>
		public Texture2D LoadTextureFromResource(string path, bool autoRelease)
		{
			// ロード済みならすぐに返して終了
			if (resourceTextures.ContainsKey(path))
			{
				TextureDetails textureDetail = resourceTextures[path];
				textureDetail.referenceCount++;
				textureDetail.lastAccessAt = DateTime.Now;
				return textureDetail.texture;
			}
			
			TextureDetails details = new TextureDetails();

			details.texture = (Texture2D)Resources.Load(path, typeof(Texture2D));
			details.autoRelease = autoRelease;
			details.referenceCount++;
			details.lastAccessAt = DateTime.Now;
			details.memSizeKB = CalculateTextureSizeBytes(details.texture) / 1024;
			textureTotalMemSizeKB += details.memSizeKB;
			resourceTextures.Add(path, details);
			return details.texture;
		}

		/// <summary>
		/// Ts the cache or download or memory.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="autoRelease">If set to <c>true</c> auto release.</param>
		/// <param name="callback">Callback.</param>
		public void TextureFromCacheOrDownloadOrMemory(string url, bool autoRelease, Action<Texture2D> callback)
		{
			TextureFromCacheOrDownloadOrMemory(url, autoRelease, (tex, b) => callback(tex));
		}

		/// <summary>
		/// Ts the cache or download or memory.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="autoRelease">If set to <c>true</c> auto release.</param>
		/// <param name="callback">Callback.</param>
		public void TextureFromCacheOrDownloadOrMemory(string url, bool autoRelease, TextureLoadedCallback callback)
		{
			StartCoroutine(LoadTextureCoroutine(url, autoRelease, false, true, callback));
		}

		/// <summary>
		/// Ts the cache or download or memory.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="autoRelease">If set to <c>true</c> auto release.</param>
		/// <param name="mipmap">If set to <c>true</c> mipmap.</param>
		/// <param name="readable">If set to <c>true</c> readable.</param>
		/// <param name="callback">Callback.</param>
		public void TextureFromCacheOrDownloadOrMemory(string url, bool autoRelease, bool mipmap, bool readable, Action<Texture2D> callback)
		{
			TextureFromCacheOrDownloadOrMemory(url, autoRelease, mipmap, readable, (tex, b) => callback(tex));
		}
		
		/// <summary>
		/// Ts the cache or download or memory.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="autoRelease">If set to <c>true</c> auto release.</param>
		/// <param name="mipmap">If set to <c>true</c> mipmap.</param>
		/// <param name="readable">If set to <c>true</c> readable.</param>
		/// <param name="callback">Callback.</param>
		public void TextureFromCacheOrDownloadOrMemory(string url, bool autoRelease, bool mipmap, bool readable, TextureLoadedCallback callback)
		{
			StartCoroutine(LoadTextureCoroutine(url, autoRelease, mipmap, readable, callback));
		}

		/// <summary>
		/// Ts the cache or download or memory.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="autoRelease">If set to <c>true</c> auto release.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="mipmap">If set to <c>true</c> mipmap.</param>
		/// <param name="readable">If set to <c>true</c> readable.</param>
		/// <param name="callback">Callback.</param>
		public void TextureFromCacheOrDownloadOrMemory(string url, bool autoRelease, int width, int height, bool mipmap, bool readable, Action<Texture2D> callback)
		{
			TextureFromCacheOrDownloadOrMemory(url, autoRelease, width, height, mipmap, readable, (tex, b) => callback(tex));
		}
		
		/// <summary>
		/// Ts the cache or download or memory.
		/// </summary>
		/// <param name="url">URL.</param>
		/// <param name="autoRelease">If set to <c>true</c> auto release.</param>
		/// <param name="width">Width.</param>
		/// <param name="height">Height.</param>
		/// <param name="mipmap">If set to <c>true</c> mipmap.</param>
		/// <param name="readable">If set to <c>true</c> readable.</param>
		/// <param name="callback">Callback.</param>
		public void TextureFromCacheOrDownloadOrMemory(string url, bool autoRelease, int width, int height, bool mipmap, bool readable, TextureLoadedCallback callback)
		{
			if (Application.platform != RuntimePlatform.Android)
			{
				StartCoroutine(LoadTextureCoroutine(url, autoRelease, mipmap, readable, callback));
			}
			else
			{
				StartCoroutine(LoadShrinkedTexture(url, autoRelease, width, height, mipmap, readable, callback));
			}
		}

		public static string CachePathFromUrl(string url)
		{
			return ImageCache.CreateCachePath(FASUtility.UrlToHash(url));
		}

		IEnumerator LoadShrinkedTexture(string url, bool autoRelease, int width, int height, bool mipmap, bool readable, TextureLoadedCallback callback)
		{
			string filename = Path.GetFileNameWithoutExtension(FASUtility.UrlToHash(url)) + "_r_" + width.ToString() + "x" + height.ToString() + Path.GetExtension(url);
			string filePath = ImageCache.CreateCachePath(filename);

			while (loadingTextureUrls.Contains(filePath))
			{
				yield return 1;
			}

			if (textures.ContainsKey(filePath))
			{
				TextureDetails textureDetail = textures[filePath];
				textureDetail.referenceCount++;
				textureDetail.lastAccessAt = DateTime.Now;
				callback(textureDetail.texture, true);
				yield break;
			}

			// Enqueue
			loadingTextureUrls.Add(filePath);

			while (currentThreadCount > maxThreadCount)
			{
				yield return 1;
			}

			currentThreadCount++;

			if (File.Exists(filePath) == true)
			{
				// 縮小処理済みのファイルがキャッシュにあったらそれを返す
				byte[] data = null;
				bool loaded = true;
				new System.Threading.Thread(() => 
				{
					data = File.ReadAllBytes(filePath);
					loaded = false;
				}).Start();
				
				while(loaded)
				{
					yield return 1;
				}

				Texture2D texture = new Texture2D(4, 4);
				texture.Apply(mipmap, !readable);

				if (texture.LoadImage(data) == false)
				{
					Debug.LogError("texture.LoadImage Error");
					File.Delete(filePath);
					StartCoroutine(LoadShrinkedTexture(url, autoRelease, width, height, mipmap, readable, callback));
					currentThreadCount--;
					loadingTextureUrls.Remove(filePath);
					yield return new WaitForSeconds(0.5f);
					yield break;
				}
				
				SetTextureDetails(texture, filePath, autoRelease);
				callback(texture, true);
				currentThreadCount--;
				loadingTextureUrls.Remove(filePath);
			}
			else
			{
				// まだ縮小してないから、縮小してキャッシュに保存して、返す
				// じゃなきゃファイルにないからダウンロードする
				if (ImageCache.IsExist(FASUtility.UrlToHash(url)) == false)
				{
					// 縮小してなくて、オリジナルもキャッシュにない時は、ダウンロードする
					WWW www = new WWW(url);
					
					yield return www;
					
					if (string.IsNullOrEmpty(www.error))
					{
						bool saveLoaded = true;
						bool saveError = false;
						string saveFilePath = ImageCache.CreateCachePath(FASUtility.UrlToHash(url));

						new System.Threading.Thread(() =>
						{
							try
							{
								File.WriteAllBytes(saveFilePath, www.bytes);
							}
							catch
							{
								saveError = true;
								Debug.LogError("Chache saving error:" + saveFilePath);
							}
							saveLoaded = false;
						}).Start();
						
						while (saveLoaded)
						{
							yield return 1;
						}
						
						if (saveError)
						{
							currentThreadCount--;
							callback(null, true);
							loadingTextureUrls.Remove(filePath);
							yield break;
						}
					}
					else
					{
						currentThreadCount--;
						loadingTextureUrls.Remove(filePath);

						Debug.LogError("###### www.error : " + www.error);

						if (www.error.IndexOf("An SSL error") >= 0)
						{
							callback(null, false);
							yield break;
						}
						else
						{
							callback(null, true);
							yield break;
						}
					}
				}

				// ダウンロードかキャッシュ保存が終わったから、縮小しに行くよ。
				
				bool isDownload = true;
				string url3 = ImageCache.CreateCachePath(FASUtility.UrlToHash(url));

				// Android version
				#if !UNITY_EDITOR
				if(Application.platform == RuntimePlatform.Android){
					
					AndroidJavaClass impClass = new AndroidJavaClass("com.cyvanix.sdk.unity.ImageHelper");
					impClass.CallStatic("shrinkImage", url3, filePath, gameObject.name, width, height );
					impClass.Dispose();
					shrinkingList.Add(filePath);
					while (shrinkingList.Contains(filePath)) 
					{
						yield return 1;
					}
					isDownload = false;
				}
				#endif

				while (isDownload)
				{
					yield return 1;
				}
	
				// 縮小が終わったファイルを、メモリにロードする
				
				bool readError = true;

				while(readError)
				{
					FileStream fileStream = null;
	
					try
					{	
						fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
						readError = false;
					}
					catch
					{	
						Debug.LogError("File in use... exception.");	
					}
					finally
					{
						if (fileStream != null)
						{
							fileStream.Close();
						}
					}
					
					yield return 1;
				}

				
				// メインスレッドの動作をブロックしないかたちでファイルの読み出し
				byte[] data = null;
				bool loaded = true;
				new System.Threading.Thread(() => 
				{
					data = File.ReadAllBytes(filePath);
					loaded = false;
				
				}).Start();
				
				while(loaded)
				{
					yield return 1;
				}


				Texture2D texture = new Texture2D(4, 4);
				texture.Apply(mipmap, readable);

				if (texture.LoadImage(data) == false)
				{
					Debug.LogError("texture.LoadImage Error");
					File.Delete(filePath);
					currentThreadCount--;
					loadingTextureUrls.Remove(filePath);
					yield return new WaitForSeconds(0.5f);
					StartCoroutine(LoadShrinkedTexture(url, autoRelease, width, height, mipmap, readable, callback));
					yield break;
				}
				
				SetTextureDetails(texture, filePath, autoRelease);
				callback(texture, true);
				
				loadingTextureUrls.Remove(filePath);
				currentThreadCount--;
			}
			yield break;
		}

		public void OnAndroidShrinkDone(string filePath)
		{
			if (shrinkingList.Contains(filePath))
			{
				shrinkingList.Remove(filePath);
			}
		}

		public void DownloadTextureToCache(string url, Action<bool> callback)
		{
			StartCoroutine(DownloadTextureToCacheCoroutine(url, callback));
		}

		private IEnumerator DownloadTextureToCacheCoroutine(string url, Action<bool> callback)
		{
			string fileName = FASUtility.UrlToHash(url);
			if (ImageCache.IsExist(fileName))
			{
				callback(true);
				yield break;
			}
			
			WWW www = new WWW(url);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				ImageCache.Save(fileName, www.bytes);
				callback(true);
			}
			else
			{
				callback(false);
			}
		}
		
		private IEnumerator LoadTextureCoroutine(string url, bool autoRelease, bool mipmap, bool readable, TextureLoadedCallback callback)
		{
			while (loadingTextureUrls.Contains(url))
			{
				yield return 1;
			}

			// ロード済みならすぐに返して終了
			if (textures.ContainsKey(url))
			{
				TextureDetails textureDetail = textures[url];
				textureDetail.referenceCount++;
				textureDetail.lastAccessAt = DateTime.Now;
				callback(textureDetail.texture, true);
				yield break;
			}
			
			// Enqueue
			loadingTextureUrls.Add(url);
						
			// 縮小してなくて、オリジナルファイルがキャッシュにある時は、それを使う
			string url2 = url;
			string filename = FASUtility.UrlToHash(url2);
			
			bool isDownload = false;
			if (ImageCache.IsExist(filename))
			{							
				// キャッシュにあったら、それをロードする
				url2 = "file://" + ImageCache.GetFullPath(filename);
				Texture2D texture = new Texture2D(4, 4);
				texture.Apply(mipmap, !readable);

				// !!!スレッドを使ってロードをオフロード
				string loadPath = ImageCache.GetFullPath(filename);
				byte[] data = null;
				bool loaded = false;
				new System.Threading.Thread(() => 
				{
					data = File.ReadAllBytes(loadPath);
					loaded = true;
				}).Start();
				
				while(!loaded)
				{
					yield return 1;
				}

				texture.LoadImage(data);
				
				SetTextureDetails(texture, url, autoRelease);
				callback(texture, true);
				loadingTextureUrls.Remove(url);
			}
			else
			{
				// その上でCacheもダウンロードもなかった場合は、ダウンロードして保存しとく
				isDownload = true;
				WWW www = new WWW(url2);
				yield return www;
				if (string.IsNullOrEmpty(www.error))
				{
					Texture2D texture = new Texture2D(4, 4);
					texture.Apply(mipmap, !readable);
					www.LoadImageIntoTexture(texture);
					
					if (isDownload == true)
					{
						ImageCache.Save(filename, www.bytes);
					}
					
					SetTextureDetails(texture, url2, autoRelease);
					callback(texture, true);
				}
				else
				{
					if (www.error.IndexOf("An SSL error") >= 0)
					{
						callback(null, false);
					}
					else
					{
						// 画像ダウンロード時にエラーが発生した時に、一切コールバックが呼ばれなくなってえらい目にあってたので追加
						callback(null, true);
					}
				}

				www.Dispose();
				loadingTextureUrls.Remove(url);
			}
		}
		
		private void SetTextureDetails(Texture2D texture, string url, bool autoRelease)
		{
			TextureDetails details = new TextureDetails();
			details.texture = texture;
			details.autoRelease = autoRelease;
			details.referenceCount++;
			details.lastAccessAt = DateTime.Now;
			details.memSizeKB = CalculateTextureSizeBytes(details.texture) / 1024;
			textureTotalMemSizeKB += details.memSizeKB;
			textures.Add(url, details);
		}

		private IEnumerator LoadMaskedTextureCoroutine(string url, bool autoRelease, Texture2D mask, Action<Texture2D> callback)
		{
			if (string.IsNullOrEmpty(url))
			{
				callback(null);
				yield break;
			}

			while (loadingMaskedTextureUrls.Contains(url))
			{
				yield return 1;
			}
			
			// ロード済みならすぐに返して終了
			if (maskedTextures.ContainsKey(url))
			{
				TextureDetails textureDetail = maskedTextures[url];
				textureDetail.referenceCount++;
				textureDetail.lastAccessAt = DateTime.Now;
				callback(textureDetail.texture);
				yield break;
			}
			
			// Enqueue
			loadingMaskedTextureUrls.Add(url);
						
			TextureFromCacheOrDownloadOrMemory(url, autoRelease, false, true, (tex, canLoadUrl) =>
			{
				loadingMaskedTextureUrls.Remove(url);

				if (tex == null)
				{
					callback(null);
					return;
				}
				
				Texture2D newTex = LoadIntoTextureAlpha(tex, mask);
				
				if (newTex != null)
				{
					if ((textureTotalMemSizeKB / 1024) > textureMaxMemSizeMB)
					{
						ReleaseOldMaskedTextures();
					}
					
					TextureDetails details = new TextureDetails();
					details.texture = newTex;
					details.autoRelease = autoRelease;
					details.referenceCount++;
					details.lastAccessAt = DateTime.Now;
					details.memSizeKB = CalculateTextureSizeBytes(details.texture) / 1024;
					textureTotalMemSizeKB += details.memSizeKB;
					maskedTextures.Add(url, details);
					
					callback(newTex);
				}
			});
		}
		
		public static Texture2D LoadIntoTextureAlpha(Texture2D original, Texture2D mask)
		{
			if (original.width != mask.width || original.height != mask.height)
			{
				return null;
			}
			
			Texture2D result = new Texture2D(original.width, original.height);
			
			Color32[] origPixels = original.GetPixels32();
			Color32[] mskPixels = mask.GetPixels32();
			Color32[] newPixels = new Color32[origPixels.Length];
			
			for (int i = 0; i < origPixels.Length; i++)
			{
				newPixels[i].r = origPixels[i].r;
				newPixels[i].g = origPixels[i].g;
				newPixels[i].b = origPixels[i].b;
				newPixels[i].a = mskPixels[i].a;
			}
			
			result.SetPixels32(newPixels);
			
			result.Apply();
			
			return result;
		}
		
		private int CalculateTextureSizeBytes(Texture tTexture)
		{
			if (tTexture == null)
			{
				return 0;
			}
			
			int tWidth = tTexture.width;
			int tHeight = tTexture.height;
			if (tTexture is Texture2D)
			{
				Texture2D tTex2d = tTexture as Texture2D;
				int bitsPerPixel = 32;
				int mipMapCount = tTex2d.mipmapCount;
				int mipLevel = 1;
				int tSize = 0;
				while (mipLevel <= mipMapCount)
				{
					tSize += tWidth * tHeight * bitsPerPixel / 8;
					tWidth = tWidth / 2;
					tHeight = tHeight / 2;
					mipLevel++;
				}
				return tSize;
			}
			if (tTexture is Cubemap)
			{
				int bitsPerPixel = 32;
				return tWidth * tHeight * 6 * bitsPerPixel / 8;
			}
			return 0;
		}
		
		private void ReleaseOldTextures()
		{
			List< KeyValuePair<string, TextureDetails> > sortedTextures = new List<KeyValuePair<string, TextureDetails>>(textures);
			
			// sort from old to new
			sortedTextures.Sort((KeyValuePair<string, TextureDetails> a, KeyValuePair<string, TextureDetails> b) =>
			{
				return (int)(DateTime.Compare(a.Value.lastAccessAt, b.Value.lastAccessAt));
			});
			
			// 一回の処理で、すべての古いやつを破棄すると、一気に画像消しちゃうから100個までに制限する
			for (int i=0; i<Mathf.Min(sortedTextures.Count, 100); ++i)
			{
				try
				{
					if (FASConfig.Instance.logLevel == FAS.LogLevels.Verbose)
					{
						Debug.Log("##### ReleaseOldTextures : " + sortedTextures[i].Key + " " + sortedTextures[i].Value.lastAccessAt);
					}
					if (textures.Count == 0)
					{
						break;
					}
					
					TextureDetails details = textures[sortedTextures[i].Key];
					textureTotalMemSizeKB -= sortedTextures[i].Value.memSizeKB;
					Destroy(details.texture);
					details.texture = null;
				}
				catch
				{
					// エラーが出ても無視
				}
			}
			
			var releasedTextures = textures.Where(pair => pair.Value.texture == null).Select(pair => pair.Key).ToList();
			foreach (var key in releasedTextures)
			{
				textures.Remove(key);
			}

			// 変なところでループしてて、一瞬で過去こうが増えて落としすぎてたので、ループしない措置
			memoryWarningProcessed = true;
			Invoke("DownMemoryWarnigFlg", 2);
		}
		private void DownMemoryWarnigFlg()
		{
			memoryWarningProcessed = false;
		}
		
		private void ReleaseOldMaskedTextures()
		{
			List< KeyValuePair<string, TextureDetails> > sortedTextures = new List<KeyValuePair<string, TextureDetails>>(maskedTextures);
			
			// sort from new to old
			sortedTextures.Sort((KeyValuePair<string, TextureDetails> a, KeyValuePair<string, TextureDetails> b) =>
			{
				return (int)(DateTime.Compare(b.Value.lastAccessAt, a.Value.lastAccessAt));
			});
			
			int i = 0;
			while (((textureTotalMemSizeKB / 1024) > textureMaxMemSizeMB) && i < sortedTextures.Count)
			{
				KeyValuePair<string, TextureDetails> pair = sortedTextures[i];

				// autoReleaseフラグがたってないやつはどうして抜ける様にする

				if (pair.Value.autoRelease)
				{
					if (FASConfig.Instance.logLevel == FAS.LogLevels.Verbose)
					{
						Debug.Log("ReleaseOldMaskedTextures : " + sortedTextures[i].Value);
					}
					{
						KeyValuePair<string, TextureDetails> kv = sortedTextures[i];
						
						Destroy(kv.Value.texture);

						textureTotalMemSizeKB -= sortedTextures[i].Value.memSizeKB;
						maskedTextures.Remove(sortedTextures[i].Key);
					}

				}

				++i;

			}
		}
		
		public static void SetTextureMaximumMemSizeMB(int size)
		{
			textureMaxMemSizeMB = size;
		}
		
		public void ReleaseTexture(string url)
		{
			if (string.IsNullOrEmpty(url))
			{
				return;
			}
			
			if (textures.ContainsKey(url))
			{
				TextureDetails details = textures[url];
				details.referenceCount--;
				if (details.referenceCount < 1)
				{

					Destroy(details.texture);

					textureTotalMemSizeKB -= details.memSizeKB;
					textures.Remove(url);

				}
			}

			if (maskedTextures.ContainsKey(url))
			{
				TextureDetails details = maskedTextures[url];

				details.referenceCount--;
				if (details.referenceCount < 1)
				{
					Destroy(details.texture);

					textureTotalMemSizeKB -= details.memSizeKB;
					maskedTextures.Remove(url);
				}
			}
		}
		
		public void Release()
		{
			foreach (var x in textures)
			{
				Destroy(x.Value.texture);
			}
			textures.Clear();
			loadingTextureUrls.Clear();
			textureTotalMemSizeKB = 0;
		}

		private void OnApplicationQuit()
		{
			IsQuitting = true;
		}
	}	
}
