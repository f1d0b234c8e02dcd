/*
 * Loads a colour theme (skin) as JSON from a text cache and keeps it in a static map from ThemeKey
 * to Color, which UI code reads through Get. SetUp starts a coroutine on the client's
 * MonoBehaviour. The coroutine waits, empties or creates the map, then polls the cache once per
 * second until it gets a non-empty string, and passes that string to ParseJson. ParseJson fills
 * the map module by module, converting hex strings with FASUtility.HexToColor, and then invokes
 * the callback. If anything throws, it logs the exception and calls SetUp again with a 3-second
 * delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.AppSteroid
{
	// -------------------------------------------------------------------------
	/// <summary>FAS 拡張.</summary>
	/// <remarks>Unity用AppSteroidクライアント.</remarks>
	public class FASTheme
	{
		#region enum

		/// <summary>
		/// FASキー
		/// </summary>
		public enum ThemeKey
		{
			/// <summary>
			/// ヘッダー
			/// </summary>
			HeaderBg		= 0,	// ヘッダー背景
			HeaderIcon		= 1,	// ヘッダーアイコン
			HeaderText		= 2,	// ヘッダーテキスト
			HeaderKey		= 3,	// ヘッダーキー
			HeaderLine		= 4,	// ヘッダーライン
			/// <summary>
			/// タブ
			/// </summary>
			TabBg			= 100,	// タブ背景
			/// <summary>
			/// Each group of keys starts at a multiple of 100 (header 0, tab 100, body 200 and so
			/// on), so integer division by 100 gives the group index; for example, TabBadge 104 /
			/// 100 = 1.
			/// </summary>
			TabText			= 101,	// タブテキスト
			TabKey			= 102,	// タブキー
			TabLine			= 103,	// タブライン
			TabBadge		= 104,	// タブバッジ
			/// <summary>
			/// ボディ
			/// </summary>
			BodyBg				= 200,	// ボディ背景
			BodyButtonGroupBg	= 201,	// トグルボタン背景
			BodyText			= 202,	// テキスト
			BodyTextLight		= 203,	// テキスト（薄）
			BodyLine			= 204,	// ライン
			BodyKey				= 205,	// キー
			BodyFriend			= 206,	// フレンドテキスト
			BodyLoadingImage	= 207,	// ローディング画像
			BodyFriendInput		= 208,	// フレンド申請ボタン
			BodyFavorite		= 209,	// お気に入りボタン
			/// <summary>
			/// 該当箇所無し表示領域
			/// </summary>
			EmptyAreaText			= 300,	// テキスト
			EmptyAreaDotLine		= 301,	// 外周の点線
			/// <summary>
			/// リストアイコン常時表示
			/// </summary>
			ListDummyIconBg			= 400,	// 背景
			ListDummyIconLine		= 401,	// ライン
			/// <summary>
			/// 入力ツールバー
			/// </summary>
			FootInputToolBg			= 500,	// 背景
			FootInputToolKey		= 501,	// ボタンキー
			FootInputLine			= 502,	// ライン
			FootInputToolOff		= 503,	// スイッチオフ時の枠線
			FootInputToolText		= 504,	// テキスト
			/// <summary>
			/// 受信メッセージ
			/// </summary>
			CustomerMessageBg		= 600,	// 背景
			CustomerMessageBgBar	= 601,	// ボーダー
			CustomerMessageText			= 602,	// テキスト
			CustomerMessageTextLight	= 603,	// テキスト（薄）
			/// <summary>
			/// 順位アイコン
			/// </summary>
			RankingIconText			= 700,	// テキスト
			/// <summary>
			/// 分割コントロール
			/// </summary>
			SegmentedControlBg					= 800,	// 背景
			SegmentedControlHighLightedText		= 801,	// テキスト(選択中)
			SegmentedControlKey					= 802,	// カーソル
			/// <summary>
			/// インプット
			/// </summary>
			InputBg				= 900,	// インプット背景
			InputText			= 901,	// インプットテキスト
			InputPlaceholder	= 902,	// プレースホルダー
			/// <summary>
			/// プロフィールスコア
			/// </summary>
			ProfileText			= 1000,	// スコアテキスト
			/// <summary>
			/// n/a
			/// </summary>
			None				= -1

		}
		#endregion

		#region constant

		/// <summary>
		/// The cache key that SetUpCoroutine passes to TextCache.GetString to fetch the skin JSON.
		/// </summary>
		public static readonly string SkinCacheKey = "FasSkin";
		#endregion


		#region member
		/// <summary>
		/// スキンリスト.
		/// </summary>
		static Dictionary<ThemeKey, Color> dictionary;

		/// <summary>
		/// Set from the root "id" and "name" only when those entries exist, and never cleared, so a
		/// later JSON without them leaves the previous values in place.
		/// </summary>
		public static string  currentSkinId;
		public static string  currentSkinName;

		#endregion


		#region method
		/// <summary>
		/// Returns at once; the callback arrives later. The coroutine runs on FAS.Instance.Client's
		/// MonoBehaviour, so the client must already exist. Each call starts its own coroutine,
		/// including the retries that ParseJson schedules with waitTime 3.
		/// </summary>
		public static void SetUp (System.Action callback, float waitTime = 0f)
		{
			FAS.Instance.Client.GetMono().StartCoroutine(SetUpCoroutine(callback,waitTime));
		}

		private static IEnumerator SetUpCoroutine (System.Action callback, float waitTime = 0f)
		{
			// Callers leave the default 0 for an immediate load; retries pass 3 so that failing
			// loads do not loop every frame.
			yield return new WaitForSeconds(waitTime);
			// The map is reused and emptied before loading, so Get returns false for every key
			// until the new JSON has been parsed.
			if (dictionary != null) {
				dictionary.Clear ();
			} else {
				dictionary = new Dictionary<ThemeKey, Color> ();
			}

			string json = string.Empty;
			while(true){
				bool loading = true;
				// GetString reports through a callback, and the loading flag turns that into
				// something the coroutine can wait on. If the callback fires synchronously, the
				// inner loop below never yields.
				Cyvanix.AppSteroid.Util.TextCache.GetString(SkinCacheKey, (_json) => {
					json = _json;
					loading = false;
				});
				while(loading){
					 // Yielding a plain object makes Unity resume the coroutine on the next frame.
					 yield return 1;
				 }
				// A null or empty result means no skin is cached yet. The loop waits one second
				// and asks again, with no limit on attempts.
				if(!string.IsNullOrEmpty(json)){
					break;
				}
				yield return new WaitForSeconds(1);
			}
			ParseJson(json,callback);
		}

		private static void ParseJson (string json, System.Action callback)
		{
			dictionary.Clear();
			// Any exception in this block lands in the catch and triggers a retry. That includes a
			// root that is null or not a dictionary, an item that is not a string, a bad hex
			// value, or a duplicate key passed to Add.
			try {
				// root
				IDictionary root = (IDictionary)Cyvanix.AppSteroid.Util.Json.Deserialize(json);
				// When the cached JSON carries an "error" entry, the skin is requested through
				// FASUtility.GetSkin, and SetUp is rerun 3 seconds after that request answers,
				// whether or not it failed. Parsing of the current JSON still continues below.
				if (root ["error"] != null) {
					FASUtility.GetSkin(error =>{
						if(error != null && FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
							Debug.LogError("FASTheme GetSkin : "+ error.ToString());
						}
						SetUp(callback,3f);
					});
				}

				// id
				if(root.Contains("id")){
					currentSkinId = (string) root["id"];
				}
				// name
				if(root.Contains("name")){
					currentSkinName = (string) root["name"];
				}

				// modules
				IList modules = null;
				if (root.Contains ("modules")) {
					modules = (IList)root ["modules"];

					// Every element of "modules" is cast to IDictionary, so a non-object element
					// throws and sends control to the catch.
					foreach (IDictionary module in modules) {
						if (module.Contains ("name")) {
							string moduleName = (string)module ["name"];
							IDictionary items = null;
							if (module.Contains ("items")) {
								items = (IDictionary)module ["items"];
							}
							if (items == null) {
								continue;
							}

							// Module names are compared exactly and case-sensitively, and unknown
							// names are skipped. An item missing from a known module leaves its
							// key absent, so Get returns white and false for it.
							if(moduleName == "Header"){

								if (items.Contains ("background_color")) {
									dictionary.Add(ThemeKey.HeaderBg, FASUtility.HexToColor((string)items ["background_color"]));
								}
								if (items.Contains ("icon_color")) {
									dictionary.Add(ThemeKey.HeaderIcon, FASUtility.HexToColor((string)items ["icon_color"]));
								}
								if (items.Contains ("key_color")) {
									dictionary.Add(ThemeKey.HeaderKey, FASUtility.HexToColor((string)items ["key_color"]));
								}
								if (items.Contains ("line_color")) {
									dictionary.Add(ThemeKey.HeaderLine, FASUtility.HexToColor((string)items ["line_color"]));
								}
								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.HeaderText, FASUtility.HexToColor((string)items ["text_color"]));
								}

							}else if(moduleName == "Tab"){

								if (items.Contains ("background_color")) {
									dictionary.Add(ThemeKey.TabBg, FASUtility.HexToColor((string)items ["background_color"]));
								}
								if (items.Contains ("badge_color")) {
									dictionary.Add(ThemeKey.TabBadge, FASUtility.HexToColor((string)items ["badge_color"]));
								}
								if (items.Contains ("key_color")) {
									dictionary.Add(ThemeKey.TabKey, FASUtility.HexToColor((string)items ["key_color"]));
								}
								if (items.Contains ("line_color")) {
									dictionary.Add(ThemeKey.TabLine, FASUtility.HexToColor((string)items ["line_color"]));
								}
								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.TabText, FASUtility.HexToColor((string)items ["text_color"]));
								}

							}else if(moduleName == "Body"){

								if (items.Contains ("background_color")) {
									dictionary.Add(ThemeKey.BodyBg, FASUtility.HexToColor((string)items ["background_color"]));
								}
								if (items.Contains ("button_group_background_color")) {
									dictionary.Add(ThemeKey.BodyButtonGroupBg, FASUtility.HexToColor((string)items ["button_group_background_color"]));
								}
								if (items.Contains ("favorite_color")) {
									dictionary.Add(ThemeKey.BodyFavorite, FASUtility.HexToColor((string)items ["favorite_color"]));
								}
								if (items.Contains ("friend_color")) {
									dictionary.Add(ThemeKey.BodyFriend, FASUtility.HexToColor((string)items ["friend_color"]));
								}
								if (items.Contains ("friend_input_color")) {
									dictionary.Add(ThemeKey.BodyFriendInput, FASUtility.HexToColor((string)items ["friend_input_color"]));
								}
								if (items.Contains ("key_color")) {
									dictionary.Add(ThemeKey.BodyKey, FASUtility.HexToColor((string)items ["key_color"]));
								}
								if (items.Contains ("line_color")) {
									dictionary.Add(ThemeKey.BodyLine, FASUtility.HexToColor((string)items ["line_color"]));
								}
								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.BodyText, FASUtility.HexToColor((string)items ["text_color"]));
								}
								if (items.Contains ("text_light_color")) {
									dictionary.Add(ThemeKey.BodyTextLight, FASUtility.HexToColor((string)items ["text_light_color"]));
								}

							}else if(moduleName == "Empty Area"){

								if (items.Contains ("dot_line_color")) {
									dictionary.Add(ThemeKey.EmptyAreaDotLine, FASUtility.HexToColor((string)items ["dot_line_color"]));
								}
								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.EmptyAreaText, FASUtility.HexToColor((string)items ["text_color"]));
								}

							}else if(moduleName == "List Dummy Icon"){

								if (items.Contains ("icon_background_color")) {
									dictionary.Add(ThemeKey.ListDummyIconBg, FASUtility.HexToColor((string)items ["icon_background_color"]));
								}
								if (items.Contains ("icon_line_color")) {
									dictionary.Add(ThemeKey.ListDummyIconLine, FASUtility.HexToColor((string)items ["icon_line_color"]));
								}

							}else if(moduleName == "Foot Input Tool"){

								if (items.Contains ("background_color")) {
									dictionary.Add(ThemeKey.FootInputToolBg, FASUtility.HexToColor((string)items ["background_color"]));
								}
								if (items.Contains ("key_color")) {
									dictionary.Add(ThemeKey.FootInputToolKey, FASUtility.HexToColor((string)items ["key_color"]));
								}
								if (items.Contains ("line_color")) {
									dictionary.Add(ThemeKey.FootInputLine, FASUtility.HexToColor((string)items ["line_color"]));
								}
								if (items.Contains ("off_color")) {
									dictionary.Add(ThemeKey.FootInputToolOff, FASUtility.HexToColor((string)items ["off_color"]));
								}
								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.FootInputToolText, FASUtility.HexToColor((string)items ["text_color"]));
								}

							} else if (moduleName == "Direct Message" || moduleName == "Customer Message") {

								// "Direct Message" and "Customer Message" fill the same four keys.
								// If both modules appear with the same item, the second Add
								// throws, the parse is abandoned, and SetUp retries.
								if (items.Contains ("background_color")) {
									dictionary.Add(ThemeKey.CustomerMessageBg, FASUtility.HexToColor((string)items ["background_color"]));
								}
								if (items.Contains ("border_color")) {
									dictionary.Add(ThemeKey.CustomerMessageBgBar, FASUtility.HexToColor((string)items ["border_color"]));
								}
								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.CustomerMessageText, FASUtility.HexToColor((string)items ["text_color"]));
								}
								if (items.Contains ("text_light_color")) {
									dictionary.Add(ThemeKey.CustomerMessageTextLight, FASUtility.HexToColor((string)items ["text_light_color"]));
								}
							}
							else if(moduleName == "Ranking Icon"){

								// This is the one module whose Add is guarded by ContainsKey. A
								// repeated "Ranking Icon" module keeps the first text colour
								// instead of throwing.
								if (items.Contains ("text_color") && !dictionary.ContainsKey(ThemeKey.RankingIconText)) {
									dictionary.Add(ThemeKey.RankingIconText, FASUtility.HexToColor((string)items ["text_color"]));
								}

							}else if(moduleName == "Segmented Control"){

								if (items.Contains ("background_color")) {
									dictionary.Add(ThemeKey.SegmentedControlBg, FASUtility.HexToColor((string)items ["background_color"]));
								}
								if (items.Contains ("highlighted_text_color")) {
									dictionary.Add(ThemeKey.SegmentedControlHighLightedText, FASUtility.HexToColor((string)items ["highlighted_text_color"]));
								}
								if (items.Contains ("key_color")) {
									dictionary.Add(ThemeKey.SegmentedControlKey, FASUtility.HexToColor((string)items ["key_color"]));
								}
							}else if(moduleName == "Input"){

								if (items.Contains ("background_color")) {
									dictionary.Add(ThemeKey.InputBg, FASUtility.HexToColor((string)items ["background_color"]));
								}
								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.InputText, FASUtility.HexToColor((string)items ["text_color"]));
								}
								if (items.Contains ("placeholder_color")) {
									dictionary.Add(ThemeKey.InputPlaceholder, FASUtility.HexToColor((string)items ["placeholder_color"]));
								}

							}else if(moduleName == "Profile"){

								if (items.Contains ("text_color")) {
									dictionary.Add(ThemeKey.ProfileText, FASUtility.HexToColor((string)items ["text_color"]));
								}

							}
						}
					}
				}
				// The callback is reached only after the loop finishes without throwing. When the
				// JSON had an "error" entry, it runs here and can run again once the retried SetUp
				// parses the refreshed skin.
				callback();
			} catch (Exception e) {
				// Keys added before the exception stay in the map, so Get returns them until the
				// next ParseJson clears it. A JSON that always fails retries every 3 seconds (plus
				// the one-second cache polling) without end, and the callback is not called.
				Debug.LogException(e);
				SetUp(callback,3f);
			}
		}

		/// <summary>
		/// Reports whether a colour is known, using white as the fallback. It returns false for
		/// None, before the first SetUp coroutine has created the map, and for keys the JSON did
		/// not provide. For example, after a Tab module without "badge_color",
		/// Get(ThemeKey.TabBadge, out c) gives c = white and returns false.
		/// </summary>
		public static bool Get(ThemeKey key, out Color color) {
			if(dictionary == null || key == ThemeKey.None){
				color = Color.white;	
				return false;
			}
			// ContainsKey followed by the indexer looks the key up twice, but it never throws,
			// because a key found by ContainsKey can be read.
			if(dictionary.ContainsKey(key)){
				color = dictionary[key];
				return true;
			}
			else{
				color = Color.white;
				return false;
			}
		}
		#endregion
	}
}
