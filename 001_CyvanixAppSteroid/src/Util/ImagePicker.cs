/*
 * Static entry point for picking a gallery image, a video or a camera photo, or for saving image
 * bytes, on Android. Each call stores its callback in a static field and starts a coroutine on the
 * given MonoBehaviour. When no ImagePickerAndroid instance exists, the coroutine creates a
 * GameObject to host one and waits one frame. It then forwards the request to that instance.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
    /// <summary>
    /// アプリ内の画像ファイル読込を行う
    /// </summary>
    public class ImagePicker : MonoBehaviour
    {
        static Action<Texture2D> callback;
        static Action<string, Texture2D> movieCallback;
        static GameObject imagePickerObj;
        static MonoBehaviour mono;

        public enum Type
        {
            Gallery,
            Movie,
            Camera,
        }

        /// <summary>
        /// ImagePickerを起動し選択された画像を返す
        /// </summary>
        /// <param name="mono">コルーチンを実行するMonoBehaviour</param>
        /// <param name="type">ギャラリーかムービーかカメラかを選択</param>
        /// <param name="_callback">選択した画像を引数に持つコールバック</param>
        public static void Show(MonoBehaviour mono, Type type, Action<Texture2D> _callback)
        {
            // When a new host object has to be created, the callback is read only after the
            // one-frame wait, so a second call in that frame replaces it for both requests.
            callback = _callback;
            mono.StartCoroutine(ShowCoroutine(type));
        }

        public static void _ShowMoviePicker(MonoBehaviour mono, Action<string, Texture2D> _callback)
        {
            // Wraps the caller's callback so that the video's file path is passed along with the
            // thumbnail. The path is read from the Java class when the thumbnail arrives and stays
            // empty if no instance exists.
            callback = (tex) =>
            {
                string url = string.Empty;
                if (ImagePickerAndroid.Instance != null) url = ImagePickerAndroid.Instance.GetVideoUrl();
                Debug.Log(url);
                _callback(url, tex);
            };
            mono.StartCoroutine(ShowCoroutine(Type.Movie));
        }

        static IEnumerator ShowCoroutine(Type type)
        {
            if (ImagePickerAndroid.Instance == null)
            {
                imagePickerObj = new GameObject("ImagePickerAndroid");
                imagePickerObj.AddComponent<ImagePickerAndroid>();
                yield return 1;
            }
            ImagePickerAndroid.Instance.Show(type, callback);
        }

        public static void DestroyImagePickerObj()
        {
            if (imagePickerObj != null)
            {
                // Removes only a host object that this class created; one created elsewhere is
                // left alone.
                Destroy(imagePickerObj);
            }
        }

        public static void SaveImageData(byte[] bytes, string fileName)
        {
            AndroidJavaClass imagePickerActivityCls = new AndroidJavaClass("com.cyvanix.sdk.unity.ImagePickerActivity");
            // Calls the Java class directly without making sure ImagePickerAndroid exists, unlike
            // the overload below.
            imagePickerActivityCls.CallStatic("SaveImageData", bytes, fileName);
        }

        public static void SaveImageData(MonoBehaviour mono, byte[] bytes, string fileName)
        {
            mono.StartCoroutine(SaveImageDataCoroutine(bytes, fileName));
        }

        static IEnumerator SaveImageDataCoroutine(byte[] bytes, string fileName)
        {
            if (ImagePickerAndroid.Instance == null)
            {
                imagePickerObj = new GameObject("ImagePickerAndroid");
                imagePickerObj.AddComponent<ImagePickerAndroid>();
                yield return 1;
            }
            ImagePickerAndroid.Instance.SaveImageData(bytes, fileName);
        }
    }
}
