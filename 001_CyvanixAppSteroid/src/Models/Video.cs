/*
 * Holds one video's metadata and builds it from text decoded by Json.Deserialize. ParseJson and
 * ParseJsonVideoList decode a whole response, check for a server error object, and hand each video
 * dictionary to ParseVideoDictionary. That method copies only the keys that are present and passes
 * nested user and app objects to the User and App parsers. Each parser reports failure through an
 * out Error and a null or false result instead of throwing: any caught exception, including a bad
 * cast or an unparsable date, becomes an InvalidJson error. Seven of the properties have protected
 * setters, so outside code can fill those only through these parsers.
 */
using Cyvanix.AppSteroid.Util;
using System;
using System.Collections;
using System.Collections.Generic;
namespace Cyvanix.AppSteroid.Models
{
	/// <summary>
	/// 動画モデルクラス
	/// </summary>
	public class Video
	{
		/// <summary>
		/// パラメータなしコンストラクタ
		/// </summary>
		public Video ()
		{
		}
		/// <summary>
		/// 動画ID
		/// </summary>
		/// <value>string</value>
		public string Id { get; protected set; }
		/// <summary>
		/// 動画タイトル
		/// </summary>
		/// <value>string</value>
		public string Title { get; protected set; }
		/// <summary>
		/// 動画のバイトサイズ
		/// </summary>
		/// <value>バイトサイズ(バイト)</value>
		public long ByteSize { get; protected set; }
		/// <summary>
		/// 動画URL
		/// </summary>
		/// <value>string</value>
		public string VideoUrl { get; set; }
		/// <summary>
		/// リソースページのURL
		/// </summary>
		/// <value>string</value>
		public string WebUrl { get; protected set; }
		/// <summary>
		/// 動画サムネイル画像のURL
		/// </summary>
		/// <value>string</value>
		public string ThumbnailUrl { get; protected set; }
		/// <summary>
		/// 作成日時
		/// </summary>
		/// <value>DateTime</value>
		public DateTime CreatedAt { get; protected set; }
		/// <summary>
		/// この動画を作成したユーザー情報
		/// </summary>
		/// <value>Userクラス</value>
		public User User { get; set; }
		/// <summary>
		/// 動画の長さ
		/// </summary>
		/// <value>動画の長さ</value>
		public uint Duration { get; protected set; }
		/// <summary>
		/// 再生回数
		/// </summary>
		/// <value>再生回数</value>
		public uint PlaybackCount { get; set; }
		/// <summary>
		/// 「いいね」状態
		/// </summary>
		/// <value>true:「いいね」状態</value>
		public bool Like { get; set; }
		/// <summary>
		/// 「いいね」を受けた数
		/// </summary>
		/// <value>「いいね」を受けた数</value>
		public uint LikeCount { get; set; }
		/// <summary>
		/// App情報
		/// </summary>
		/// <value>Appクラスのオブジェクト</value>
		public App App { get; set; }

		/// <summary>
		/// 動画json文字列を解析して動画モデルクラスを返します。
		/// </summary>
		/// <param name="json">動画jsom文字列</param>
		/// <param name="error">解析時に発生したエラー</param>
		/// <returns>動画モデルクラス</returns>
		public static Video ParseJson(string json,out Error error)
		{
			Video video = null;
			try{
				IDictionary dictionary = (IDictionary)Json.Deserialize(json);
				
				// A top-level "error" key means the server answered with an error body, so the
				// whole text is reparsed as an Error and no Video is built.
				if (dictionary.Contains ("error")) {
					video = null;
					error = Error.ParseJson (json);
					return null;
				}

				// ParseVideoDictionary assigns error on every path, so the check below sees its
				// result.
				video = ParseVideoDictionary(dictionary,out error);
				
				if(error != null){
					// The raw JSON is logged only when the configured logLevel is at or below
					// LogLevels.Error.
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						UnityEngine.Debug.LogError(json);
					}
					return null;
				}
				return video;
				
			}catch(Exception e){
				// Catches failures from Deserialize and the cast, such as malformed text or a
				// top-level JSON array, so callers get an InvalidJson error instead of an
				// exception.
				error = new Error(Error.ErrorCode.InvalidJson,e);
				return null;
			}
		}
		/// <summary>
		/// 動画連想配列を解析して動画モデルクラスを返します。
		/// </summary>
		/// <param name="dict">動画連想配列</param>
		/// <param name="error">解析時に発生したエラー</param>
		/// <returns>動画モデルクラス</returns>
		public static Video ParseVideoDictionary(IDictionary dict ,out Error error)
		{
			// A missing key leaves its property at the default: null, 0, false or
			// DateTime.MinValue.
			Video video = new Video();
			try{
				if(dict.Contains("id")) video.Id = (string)dict["id"];
				if(dict.Contains("title")) video.Title = (string)dict["title"];
				// JSON integers are expected boxed as long; a value boxed as another type, such as
				// double, throws InvalidCastException, which the catch reports as InvalidJson.
				if(dict.Contains("bytesize")) video.ByteSize= (long)dict["bytesize"];
				if(dict.Contains("video_url")) video.VideoUrl = (string)dict["video_url"];
				// This runs after video_url, so when both keys are present url wins.
				if(dict.Contains("url")) video.VideoUrl = (string)dict["url"];
				if(dict.Contains("thumbnail_url")) video.ThumbnailUrl = (string)dict["thumbnail_url"];
				// DateTime.Parse uses the current culture and throws FormatException on unparsable
				// text, which is caught below.
				if(dict.Contains("created_at")) video.CreatedAt = DateTime.Parse((string)dict["created_at"]);
				// The uint cast is unchecked, so an out-of-range long wraps; for example, -1
				// becomes 4294967295.
				if(dict.Contains("duration")) video.Duration = (uint)(long)dict["duration"];
				if(dict.Contains("playback_count")) video.PlaybackCount = (uint)(long)dict["playback_count"];
				if(dict.Contains("likes_count")) video.LikeCount = (uint)(long)dict["likes_count"];
				if(dict.Contains("like")) video.Like = (bool)dict["like"];
				if(dict.Contains("web_url")) video.WebUrl = (string)dict["web_url"];
				// Nested user and app dictionaries go to their own parsers, which also write to
				// error.
				if(dict.Contains("user")) {
					IDictionary userDictionary = (IDictionary) dict["user"];
					video.User = User.ParseUserDictionary(userDictionary,out error);
				}
				if (dict.Contains ("app")) {
					IDictionary userAppDictionary = (IDictionary) dict ["app"];
					video.App = App.ParseAdAppDict(userAppDictionary, out error);
				}
				// Reached only when nothing threw, and it leaves error null for the successful
				// return.
				error = null;
				
			}catch(Exception e){
				error = new Error(Error.ErrorCode.InvalidJson,e);
				return null;
			}
			return video;
		}
		/// <summary>
		/// 動画jsom文字列を解析して動画リストを返します。
		/// </summary>
		/// <param name="json">動画Json文字列</param>
		/// <param name="videos">動画リスト</param>
		/// <param name="meta">[out]メタ情報</param>
		/// <param name="error">[out] 解析時に発生したエラー</param>
		/// <returns>true:成功 false:失敗</returns>
		public static bool ParseJsonVideoList(string json, out IList<Video> videos, out ListMeta meta, out Error error)
		{
			// The list is created before the try so the out parameter is non-null on every return,
			// and it is cleared on each failure so callers never receive a partial list.
			videos = new List<Video>();
			try{
				IDictionary dictionary = (IDictionary)Json.Deserialize(json);
				// 価値メタ情報変換
				IList videoList = null;
				meta = null;
				// meta stays null when the response has no meta object.
				if (dictionary.Contains ("meta")) {
					meta = ListMeta.ParseMetaDictionary((IDictionary) dictionary ["meta"], out error);
				}
				if (dictionary.Contains ("videos")) {
					videoList = (IList)dictionary ["videos"];
				}
				// Each element is cast to IDictionary; an element that is not an object throws and
				// is reported as InvalidJson.
				foreach(IDictionary videoDictionary in videoList)
				{
					// An element carrying an error value aborts the whole list, and the full
					// response text is reparsed as the Error.
					if(videoDictionary["error"] != null)
					{
						videos.Clear();
						error = Error.ParseJson(json);
						return false;
					}
					Video video = ParseVideoDictionary(videoDictionary,out error);
					if(error != null){
						videos.Clear();
						if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
							UnityEngine.Debug.LogError(json);
						}
						return false;
					}
					videos.Add(video);
				}
				error = null;
				return true;
				
			}catch(Exception e){
				// meta is reset here because the exception may come either before or after it was
				// parsed.
				meta = null;
				error = new Error(Error.ErrorCode.InvalidJson,e);
				return false;
			}
		}
	}
}
