/*
 * Turns string keys into localized UI text read from a tab-separated table in Resources. The first
 * Get call picks the language, splitting Chinese by locale into Traditional or Simplified, and
 * SetUp fills one key-to-text dictionary from that language's column. A missing key comes back as
 * the key itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.AppSteroid {
	#pragma warning disable 0414			// warning "never used"
	public class FASText {

		public enum FontStyle {
			Light,
			Regular,
			Semibold,
			Bold,
			Extrabold
		}

		/// <summary>
		/// Null until SetUp runs; once built it is never rebuilt, so the first language chosen
		/// stays for the rest of the process.
		/// </summary>
		private static Dictionary<string, string> dictionary;

		/// <summary>
		/// Raises the application initialization event.
		/// </summary>
		public static void SetUp (SystemLanguage systemLanguage, string stringSystemLanguage = "") {
			if (dictionary != null) {
				return;
			}

			TextAsset csvFile = Resources.Load ("AppSteroidLanguages") as TextAsset;
			dictionary = new Dictionary<string, string>();
			string[] separator = new string[]{ "\r\n" };
			string[] lines = csvFile.text.Split (separator, StringSplitOptions.None);
			int langueageIndex = 1;
			string[] array = lines[0].Split(new char[]{'\t'});
			string language = !string.IsNullOrEmpty (stringSystemLanguage) ? stringSystemLanguage : systemLanguage.ToString ();
			for(int i = 1; i < array.Length; i++){
				// A header cell matches when it starts with the language name: with headers Key,
				// English and Japanese and the language Japanese, column 2 is used; if no header
				// matches, column 1 is kept.
				if(array[i].IndexOf(language) == 0){
					langueageIndex = i;
					break;
				}
			}
			for (int i = 1; i < lines.Length; i++) {
				string[] line = lines [i].Split (new char[]{ '\t' });
				// A duplicate key, or a row too short for the chosen column such as an empty last
				// line, throws here; that row is logged and skipped.
				try{
					dictionary.Add(line [0], line [langueageIndex]);
				}
				catch{
					Debug.LogError("FASText Dictionary Error : "+line [0]+" "+(langueageIndex < line.Length ? line [langueageIndex] : ""));
				}
			}
		}

		/// <summary>
		/// Get the language-specific text using the specified key.
		/// </summary>
		/// <param name="key">Key.</param>
		public static string Get (string key) {
			if (FASConfig.Instance.useTestLanguage && Application.isEditor) {
				if (dictionary == null) {
					if (FASConfig.Instance.testLanguage == SystemLanguage.Chinese) {
						string locale = FASUtility.GetLocale ().ToUpper ();
						// The locale is upper-cased first, so zh_TW or zh-Hant-TW selects
						// Traditional; any other Chinese locale gets Simplified.
						if (locale == "ZH_TW" || locale.Contains("ZH-HANT")) {
							SetUp (FASConfig.Instance.testLanguage, "Chinese (Traditional)");
						}
						else {
							SetUp (FASConfig.Instance.testLanguage, "Chinese (Simplified)");
						}
					} else {
						SetUp (FASConfig.Instance.testLanguage, string.Empty);
					}
				}
			}
			else {
				if (dictionary == null) {
					if (Application.systemLanguage == SystemLanguage.Chinese) {
						string locale = FASUtility.GetLocale ().ToUpper ();
						if (locale == "ZH_TW" || locale.Contains("ZH-HANT")) {
							SetUp (Application.systemLanguage, "Chinese (Traditional)");
						}
						else {
							SetUp (Application.systemLanguage, "Chinese (Simplified)");
						}
					} else {
						SetUp (Application.systemLanguage, string.Empty);
					}
				}
			}
			string value = "";
			try{
				value = dictionary [key];
			}
			catch{
				Debug.LogError("FASText Error : "+key);
				value = key;
			}
			return value;
		}
	}
}
