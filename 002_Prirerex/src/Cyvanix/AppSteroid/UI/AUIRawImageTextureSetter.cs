using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Cyvanix.AppSteroid.UI
{
    /// <summary>
    /// Loads an image by URL into the RawImage beside it. delayCount frames pass before the
    /// download starts (grid cells stagger their loads with it); with fade the image fades in once
    /// loaded. The callback gets this setter, whose GetTexture() is null when the download failed.
    /// A new Set replaces a load still running; the texture it made is destroyed with it.
    /// </summary>
    [RequireComponent(typeof(RawImage))]
    public class AUIRawImageTextureSetter : MonoBehaviour
    {
        private static readonly float FadeDuration = 0.3f;

        public bool fade = true;
        public int delayCount;

        private RawImage rawImage;
        private Texture2D texture;

        void Awake()
        {
            rawImage = GetComponent<RawImage>();
        }

        public Texture2D GetTexture()
        {
            return texture;
        }

        public void Set(string url)
        {
            Set(url, (setter) => { });
        }

        public void Set(string url, Action<AUIRawImageTextureSetter> callback)
        {
            StopAllCoroutines();
            StartCoroutine(Load(url, callback));
        }

        private IEnumerator Load(string url, Action<AUIRawImageTextureSetter> callback)
        {
            for (int i = 0; i < delayCount; i++)
            {
                yield return null;
            }
            WWW imageLoader = new WWW(url);
            yield return imageLoader;

            ReleaseTexture();
            if (string.IsNullOrEmpty(imageLoader.error))
            {
                texture = new Texture2D(4, 4);
                imageLoader.LoadImageIntoTexture(texture);
                rawImage.texture = texture;
                if (fade)
                {
                    rawImage.CrossFadeAlpha(0, 0, true);
                    rawImage.CrossFadeAlpha(1, FadeDuration, true);
                }
            }
            imageLoader.Dispose();
            callback(this);
        }

        private void ReleaseTexture()
        {
            if (texture != null)
            {
                Destroy(texture);
                texture = null;
            }
        }

        void OnDestroy()
        {
            ReleaseTexture();
        }
    }
}
