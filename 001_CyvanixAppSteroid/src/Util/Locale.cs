/*
 * Maps Unity SystemLanguage names to BCP 47 language tags, using a table loaded once from the
 * SystemLanguageToBCP47 text resource. SetUp fills the static dictionary, and GetBCP47 calls it
 * lazily before looking up the test language or the system language.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
    public class Locale : MonoBehaviour
    {
        /// <summary>
        /// Shared by all callers. It is null until SetUp runs and is never reloaded afterwards.
        /// </summary>
        private static Dictionary<string, string> dictionary;

        public static readonly string DefaultLocale = "en-us";

        public static void SetUp()
        {
            if (dictionary != null) {
                return;
            }

            TextAsset asset = Resources.Load("SystemLanguageToBCP47") as TextAsset;
			// Lines are split on CRLF only. Each line holds a language name, a tab, and its tag.
			string[] delimiters = {"\r\n"};
            var areaStrings = asset.text.Split (delimiters, StringSplitOptions.None);
            dictionary = new Dictionary<string, string>();
            for (int i = 0; i < areaStrings.Length; i++) {
                var values = areaStrings [i].Split(new char[] {'\t'});
                try {
                    dictionary.Add(values[0], values[1]);
                }
                catch {
                    // Duplicate names, or lines without a tab such as an empty last line, are
                    // logged and skipped.
                    Debug.LogError("Locale Dictionary Error : " + values[0] + " " + (values.Length > 1 ? values[1] : string.Empty));
                }
            }
        }

        public static string GetBCP47() {
            if (dictionary == null) {
                SetUp();
            }
            try {
                // The test language applies only inside the editor; builds always use the device
                // language.
                if (Application.isEditor && FASConfig.Instance.useTestLanguage) {
                    return dictionary[FASConfig.Instance.testLanguage.ToString()];
                } else {
                    return dictionary[Application.systemLanguage.ToString()];
                }
            } catch {
                // A language missing from the table falls back to en-us.
                Debug.LogError("Locale Error : " + Application.systemLanguage);
                return DefaultLocale;
            }
        }

    }
}
