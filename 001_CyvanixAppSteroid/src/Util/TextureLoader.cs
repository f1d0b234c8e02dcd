/*
 * Loads textures by URL in a Unity scene, trying an in-memory dictionary first, then the on-disk
 * ImageCache, then the network. It can also produce copies whose alpha channel comes from a mask
 * texture. LoadTextureFromCacheOrDownload runs a coroutine on this component, and
 * loadingTextureUrls makes concurrent requests for the same URL wait for the first load instead of
 * fetching it twice. Masked results are cached separately by URL. The loader owns every cached
 * texture: ReleaseTexture and OnDestroy destroy them, so callers must not keep using a texture
 * after it is released.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Util
{
    public class TextureLoader : MonoBehaviour
    {
        /// <summary>
        /// Unmasked textures keyed by the requested URL.
        /// </summary>
        private Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        /// <summary>
        /// URLs whose load is in progress; other requests for them wait.
        /// </summary>
        private List<string> loadingTextureUrls = new List<string>();
        private Dictionary<string, Texture2D> maskedTextures = new Dictionary<string, Texture2D>();

        public static TextureLoader Create()
        {
            GameObject gameObj = new GameObject("TextureLoader");
            // The loader lives on its own GameObject; Release destroys that object and, through
            // OnDestroy, all cached textures.
            return gameObj.AddComponent<TextureLoader>();
        }

        /// <summary>
        /// Loads the texture from cache or download.
        /// </summary>
        /// <param name="url">URL.</param>
        /// <param name="callback">Callback.</param>
        public void LoadTextureFromCacheOrDownload(string url, Action<Texture2D> callback)
        {
            if (gameObject != null)
            {
                StartCoroutine(LoadTextureCoroutine(url, callback));
            }
        }
        
        private IEnumerator LoadTextureCoroutine(string url, Action<Texture2D> callback)
        {
            // Waits a frame at a time while another coroutine loads the same URL, then normally
            // finds that result in textures.
            while (loadingTextureUrls.Contains(url))
            {
                yield return 1;
            }
            
            if (textures.ContainsKey(url))//配列に存在している場合
            {
                Texture2D tex = textures[url];
                // Unity's overloaded == treats a destroyed texture as null, so a destroyed entry
                // falls through to a reload.
                if (tex != null)
                {
                    callback(tex);
                    yield break;
                }
            }
            
            // Marked before the first yield so that any later request for this URL waits.
            loadingTextureUrls.Add(url);

            string _url = url;

            string fileName = FASUtility.UrlToHash(_url);
            bool isDownload = false;
            if (ImageCache.IsExist(fileName))
            {
                _url = "file://" + ImageCache.GetFullPath(fileName);
            }
            else
            {
                isDownload = true;
            }

            WWW imageLoader = new WWW(_url);
            yield return imageLoader;
            
            if (string.IsNullOrEmpty(imageLoader.error))//エラーなしの場合
            {
                // The 4x4 size is only a placeholder; LoadImageIntoTexture resizes the texture to
                // the image's dimensions.
                Texture2D tex = new Texture2D(4, 4);
                imageLoader.LoadImageIntoTexture(tex);
                // キャッシュに保存
                if (isDownload)
                {
                    // Only images fetched from the network are written back to the disk cache.
                    ImageCache.Save(fileName, imageLoader.bytes);
                }
                // Overwrites any existing key, such as a destroyed entry that was reloaded.
                textures[url] = tex;
                callback(tex);
            }
            else
            {
                //エラーの場合
                callback(null);
            }
            imageLoader.Dispose();
            // Removing the mark releases any waiting requests whether or not the load succeeded;
            // after a failure they find no texture and load the URL again themselves.
            loadingTextureUrls.Remove(url);
        }

        public void LoadMaskedTextureFromCacheOrDownload(string url, Texture2D mask, Action<Texture2D> callback)
        {
            if (maskedTextures == null)
            {
                return;
            }

            // An empty URL returns without calling the callback.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            if (maskedTextures.ContainsKey(url))
            {
                Texture2D tex = maskedTextures[url];
                if (tex != null)
                {
                    callback(tex);
                }
                return;
            }

            LoadTextureFromCacheOrDownload(url, (Texture2D userIcon)=>{
                if (userIcon == null)
                {
                    callback(userIcon);
                    return;
                }
                Texture2D tex = null;
                // Checked again because another masked request for the same URL may have finished
                // while this one was loading. Dictionary.Add would throw on the duplicate key.
                if (maskedTextures.ContainsKey(url))
                {
                    tex = maskedTextures[url];
                    if (tex != null)
                    {
                        callback(tex);
                    }
                    return;
                }
                // Null when the sizes differ; the null is passed on but not cached, so a later
                // call tries again.
                tex = LoadIntoTextureAlpha(userIcon, mask);
                if (tex != null)
                {
                    maskedTextures.Add(url, tex);
                }
                callback(tex);
            });
        }
        
        /// <summary>
        /// Builds a new texture with the original's RGB and the mask's alpha, which requires both
        /// textures to be readable and the same size. For example, an original pixel
        /// (200,100,50,255) under a mask alpha of 0 becomes (200,100,50,0).
        /// </summary>
        public static Texture2D LoadIntoTextureAlpha(Texture2D original, Texture2D mask)
        {
            if (original.width != mask.width || original.height != mask.height)
            {
                return null;
            }
            Texture2D newTexture = new Texture2D(original.width, original.height);

            Color32[] originalColor32s = original.GetPixels32();
            Color32[] maskColor32s = mask.GetPixels32();
            Color32[] newColor32s = new Color32[originalColor32s.Length];
            for (int i=0; i<originalColor32s.Length; i++)
            {
                newColor32s[i].r = originalColor32s[i].r;
                newColor32s[i].g = originalColor32s[i].g;
                newColor32s[i].b = originalColor32s[i].b;
                newColor32s[i].a = maskColor32s[i].a;
            }
            newTexture.SetPixels32(newColor32s);
            newTexture.Apply();

            return newTexture;
        }

        /// <summary>
        /// Rewrites only the alpha of the original in place. A size mismatch returns silently and
        /// leaves the texture unchanged.
        /// </summary>
        public static void LoadIntoTextureAlpha(ref Texture2D original, Texture2D mask)
        {
            if (original.width != mask.width || original.height != mask.height)
            {
                return;
            }
            Color32[] originalColor32s = original.GetPixels32();
            Color32[] maskColor32s = mask.GetPixels32();
            for (int i = 0; i < originalColor32s.Length; i++)
            {
                originalColor32s[i].a = maskColor32s[i].a;
            }
            original.SetPixels32(originalColor32s);
            original.Apply();
        }

        /// <summary>
        /// Destroys both the plain and the masked texture cached for the URL, so a later request
        /// loads it again.
        /// </summary>
        public void ReleaseTexture(string url)
        {
            if(textures.ContainsKey(url))
            {
                Destroy(textures[url]);
                textures.Remove(url);
            }
            if (maskedTextures.ContainsKey(url))
            {
                Destroy(maskedTextures[url]);
                maskedTextures.Remove(url);
            }
        }

        /// <summary>
        /// Runs when the GameObject is destroyed, for example through Release, and destroys every
        /// texture this loader cached.
        /// </summary>
        void OnDestroy()
        {
            foreach (string key in textures.Keys)
            {
                Destroy(textures[key]);
            }
            foreach (string key in maskedTextures.Keys)
            {
                Destroy(maskedTextures[key]);
            }
        }

        public void Release()
        {
            Destroy(gameObject);
        }
    }


}
