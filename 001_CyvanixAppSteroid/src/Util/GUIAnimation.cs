/*
 * Bolds a GUIStyle for a set time by running a coroutine on a caller-supplied MonoBehaviour; the
 * coroutine sets the style back to Normal afterwards.
 */
using System.Collections;
using UnityEngine;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Util
{
    public class GUIAnimation
    {
        public GUIAnimation() { }

        /// <summary>
        ///  テキストボタンを太文字にする
        /// </summary>
        /// <param name="duration">太文字になる時間</param>
        /// <param name="guiStyle">GUIStyle</param>
        /// <param name="mono">MonoBehaviour</param>
        public static void TextButtonBold(float duration, GUIStyle guiStyle, MonoBehaviour mono)
        {
            // The style object itself is changed, so every control drawn with it turns bold. If
            // mono is disabled or destroyed first, the coroutine stops and the style stays bold.
            mono.StartCoroutine(TextButtonBold(duration, guiStyle));
        }

        static IEnumerator TextButtonBold(float duration, GUIStyle guiStyle)
        {
            guiStyle.fontStyle = FontStyle.Bold;
            yield return new WaitForSeconds(duration);
            guiStyle.fontStyle = FontStyle.Normal;
        }

        public static void ButtonIconHit(Texture2D TextureL, Texture2D TextureH) { }
    }
}
