/*
 * Connects Unity to a Java image picker activity on Android and turns its results into Texture2D
 * objects. One instance is kept alive across scenes. ImagePicker creates it and calls Show, which
 * stores the callback and opens the gallery, the video gallery or the camera. Status strings
 * passed to OnImagePicked then start a coroutine that waits about half a second and has Java build
 * a bitmap. The coroutine reads the bitmap's pixels as ints and copies them into a texture for the
 * callback. The Java class holds the bitmap between these calls, and a completed load ends with
 * ReleaseBitmap.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Threading;

namespace Cyvanix.AppSteroid.Util
{
    public class ImagePickerAndroid : MonoBehaviour
    {
        /// <summary>
        /// Requested width and height for video thumbnails. The conversion loop also assumes that
        /// the returned pixels fill exactly this 512x512 grid.
        /// </summary>
        private static readonly int thumbnailSize = 512;
        public static ImagePickerAndroid Instance { get; protected set; }

        private AndroidJavaClass imagePickerActivityCls;
        private AndroidJavaObject imagePickerActivity;
        private bool initialized;
        private Action<Texture2D> callback;
        private bool imageLoading;

        private byte[] bitmapBytes;

        void Awake()
        {
            // A second instance destroys its own GameObject, so Instance keeps pointing at the
            // first one.
            if (Instance != null)
            {
                Destroy(this.gameObject);
                return;
            }
            Instance = this;
            DontDestroyOnLoad(this.gameObject);

            // Show, GetVideoUrl and SaveImageData use this class handle, so they only work after
            // Awake has run.
            imagePickerActivityCls = new AndroidJavaClass("com.cyvanix.sdk.unity.ImagePickerActivity");
            imagePickerActivityCls.SetStatic("gameObjectName", this.gameObject.name);
        }

        void OnCreate(string message)
        {

        }

        public void Show(ImagePicker.Type type, Action<Texture2D> callback)
        {
            this.callback = callback;

            if (type == ImagePicker.Type.Gallery)
            {
                imagePickerActivityCls.CallStatic("ShowGallery");
            }
            else if (type == ImagePicker.Type.Movie)
            {
                imagePickerActivityCls.CallStatic("ShowVideoGallery");
            }
            else if (type == ImagePicker.Type.Camera)
            {
                imagePickerActivityCls.CallStatic("ShowCamera");
            }
        }

        public string GetVideoUrl()
        {
            return imagePickerActivityCls.GetStatic<string>("videoFilePath");
        }

        public void OnImagePicked(string message)
        {
            // Any other message is ignored. PermissionDenied only shows a dialog whose handler
            // does nothing, so the callback is not called.
            if (message == "Picked")
            {
                StartCoroutine(ImageLoadCoroutine());
            }
            else if (message == "VideoPicked")
            {
                StartCoroutine(VideoThumbnailLoadCoroutine(GetVideoUrl(), callback));
            }
            else if (message == "PermissionDenied")
            {
                DialogManager.Instance.ShowSubmitDialog(FASText.Get("NeedPermissionToDocuments"), b =>
                {

                });
            }
        }
        /// <summary>
        /// 動画のサムネイルを生成
        /// </summary>
        /// <param name="path">/mnt/n1files/xxx/xxx.mp4</param>
        /// <param name="callback"></param>
        public static void GetVideoThumbnail(string path, Action<Texture2D> callback)
        {
            // Static, so thumbnails can be made without an instance; the coroutine runs on the
            // client's MonoBehaviour and creates its own Java class handle.
            FAS.Instance.Client.GetMono().StartCoroutine(VideoThumbnailLoadCoroutine(path, callback));
        }

        static IEnumerator VideoThumbnailLoadCoroutine(string path, Action<Texture2D> callback)
        {
            // A background thread clears the flag after 500 ms while the coroutine yields every
            // frame, which gives a delay that does not block the main thread.
            bool wait = true;
            new Thread(() =>
            {
                Thread.Sleep(500);
                wait = false;
            }).Start();
            while (wait) yield return 1;

            AndroidJavaClass imagePickerActivityCls = new AndroidJavaClass("com.cyvanix.sdk.unity.ImagePickerActivity");
            imagePickerActivityCls.CallStatic("CreateVideoThumbnail", path, thumbnailSize, thumbnailSize);

            int[] pixels = imagePickerActivityCls.CallStatic<int[]>("GetPixels");

            if (pixels == null) yield break;

            Texture2D tex = new Texture2D(thumbnailSize, thumbnailSize);
            Color32[] colors = new Color32[thumbnailSize * thumbnailSize];
            int i = 0;
            for (int y = thumbnailSize - 1; y >= 0; y--)
            {
                for (int x = 0; x < thumbnailSize; x++)
                {
                    colors[i] = new Color32();
                    // Alpha is set to 255, so any transparency in the source is dropped.
                    colors[i].a = ((byte)(255)); //a
                    colors[i].r = ((byte)((255 & (pixels[x + (y * thumbnailSize)] >> 16)))); //r
                    colors[i].g = ((byte)((255 & (pixels[x + (y * thumbnailSize)] >> 8)))); //g
                    colors[i].b = ((byte)((255 & (pixels[x + (y * thumbnailSize)])))); //b
                    i++;
                }
            }
            tex.SetPixels32(colors);
            tex.Apply();
            if (callback != null) callback(tex);

            imagePickerActivityCls.CallStatic("ReleaseBitmap");
        }

        IEnumerator ImageLoadCoroutine()
        {
            bool wait = true;
            new Thread(() =>
            {
                Thread.Sleep(500);
                wait = false;
            }).Start();
            while (wait) yield return 1;
            imagePickerActivityCls.CallStatic("CreateBitmap");
            int width = imagePickerActivityCls.CallStatic<int>("GetWidth");
            int height = imagePickerActivityCls.CallStatic<int>("GetHeight");
            int[] pixels = imagePickerActivityCls.CallStatic<int[]>("GetPixels");
            if (pixels == null) yield break;
            Texture2D tex = new Texture2D(width, height);
            Color32[] colors = new Color32[width * height];
            int i = 0;
            // Rows are copied last-first, so for a 2x2 image colors receives source pixels 2, 3,
            // 0, 1 in that order.
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    colors[i] = new Color32();
                    colors[i].a = ((byte)(255)); //a
                    // For example, a pixel of 0x00336699 gives r 51, g 102 and b 153, with alpha
                    // 255.
                    colors[i].r = ((byte)((255 & (pixels[x + (y * width)] >> 16)))); //r
                    colors[i].g = ((byte)((255 & (pixels[x + (y * width)] >> 8)))); //g
                    colors[i].b = ((byte)((255 & (pixels[x + (y * width)])))); //b
                    i++;
                }
            }
            tex.SetPixels32(colors);
            tex.Apply();
            callback(tex);
            
            imagePickerActivityCls.CallStatic("ReleaseBitmap");
        }

        public void SaveImageData(byte[] bytes, string fileName)
        {
            imagePickerActivityCls.CallStatic("SaveImageData", bytes, fileName);
        }
    }
}
