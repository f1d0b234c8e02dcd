/*
 * Turns ad creative JSON into Creative objects holding a type, optional banner images and optional
 * nested app, video, event and thread data. ParseJson and ParseJsonList deserialize text, reject
 * responses that carry an error key, and pass each object to ParseDictionary. ParseDictionary
 * fills the properties and delegates nested objects to the parsers of App, Video, GameEvent and
 * Thread. Failures are reported through an out Error with a null or false result rather than
 * thrown, and a single bad element in a list empties the whole list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models {
    ///<summary>
    /// 広告情報クラス
    ///</summary>
    public class Creative {
        #region CreativeType
        #region 列挙型
        /// <summary>
        /// Names matched case-insensitively against the type value of a creative; a value outside
        /// this set rejects the creative.
        /// </summary>
        public enum CreativeType{
            Banner,
            Icon,
            Event,
            Thread,
            Video,
        }
        #endregion
        #endregion

        #region プロパティ
        ///<summary>
        /// Id
        ///</summary>
        public string Id { get; protected set; }

        ///<summary>
        /// 広告タイプ
        ///</summary>
        public CreativeType Type { get; protected set; }
        ///<summary>
        /// 広告バナー
        ///</summary>
        public Banner Banner { get; protected set; }
        ///<summary>
        /// AdApp情報
        ///</summary>
        public App App { get; set; }
        public Video Video{ get; set; }
        public GameEvent GameEvent{ get; set; }
        public Thread Thread{ get; set; }
        #endregion

        #region コンストラクタ
        ///<summary>
        /// コンストラクタ
        ///</summary>
        public Creative() { }
        #endregion

        #region パース
        #region Json
        ///<summary>
        /// Jsonからハッシュに変換する
        ///</summary>
        ///<param name="json">変換するJson</param>
        ///<param name="error">エラー</param>
        ///<returns>変換後のハッシュ</returns>
        ///==Exception
        /// InvalidJson : JsonからIDictionaryへの変換(Json.Deserialize)，またはハッシュからCreative.ParseDictionaryへの変換に失敗したとき
        ///==
        public static Creative ParseJson(string json, out Error error){
            Creative creative = null;
            try {
                IDictionary dict = (IDictionary)Json.Deserialize(json);
                // A top-level error key means the server returned an error body, so it is parsed
                // as an Error instead of a creative.
                if( dict["error"] != null ){
                    creative = null;
                    error = Error.ParseJson(json);
                    return null;
                }

                creative = Creative.ParseDictionary(dict, out error);
                // The raw JSON is logged only when the configured log level is Error or more
                // verbose.
                if(error != null) {
                    if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                        Debug.LogError(json);
                    return null;
                } else {
                    return creative;
                }
            } catch(Exception ex) {
                error = new Error(Error.ErrorCode.InvalidJson, ex);
                return null;
            }
        }

        ///<summary>
        /// Jsonからハッシュに変換する
        ///</summary>
        ///<param name="dict">ディクショナリ</param>
        ///<returns>変換後のハッシュ</returns>
        ///==Exception
        /// InvalidJson : JsonからIDictionaryへの変換(Json.Deserialize)，またはハッシュからCreative.ParseDictionaryへの変換に失敗したとき
        ///==
        public static Creative ParseDictionary(IDictionary dict, out Error error){
            // Keys are tested with Contains, so a present key with a null value still reaches its
            // cast or nested parser. For type, that means Enum.Parse throws and the creative is
            // rejected.
            Creative creative = new Creative();
            error = null;
            try {
                if( dict.Contains( "id" ) ){
                    creative.Id = (string)dict[ "id" ];
                }

                if( dict.Contains( "type" ) ){
                    try{
                        // Matching is case-insensitive, so "banner" and "BANNER" both map to
                        // Banner. Any unmatched name returns null with InvalidJson rather than
                        // falling back to a default type.
                        creative.Type = (Creative.CreativeType) Enum.Parse( typeof(CreativeType), (string)dict["type"], true );
                    }catch(Exception ex){
                        error = new Error(Error.ErrorCode.InvalidJson, ex);
                        return null;
                    }
                }

                if( dict.Contains( "banner" ) ){
                    creative.Banner = new Banner();
                    IDictionary bannerDict = (IDictionary)dict["banner"];
                    if( bannerDict.Contains( "images" ) ){
                        IList bannerImageList = (IList)bannerDict["images"];
                        // Each image is converted on its own and appended in payload order. An
                        // unrecognized orientation aborts the entire creative, not only that
                        // image.
                        foreach( IDictionary bannerImage in bannerImageList ){
                            BannerImage convBannerImage = new BannerImage();
                            if( bannerImage.Contains( "orientation" ) ){
                                try{
                                    convBannerImage.Orientation = (BannerImage.OrientationType) Enum.Parse( typeof(BannerImage.OrientationType), (string)bannerImage["orientation"], true);
                                }catch(Exception ex){
                                    Debug.LogException(ex);
                                    error = new Error(Error.ErrorCode.InvalidJson, ex);
                                    return null;
                                }
                            }
                            if( bannerImage.Contains( "url" ) ){
                                convBannerImage.Url = (string)bannerImage["url"];
                            }
                            creative.Banner.Images.Add(convBannerImage);
                        }
                    }
                }
                if (dict.Contains("app")){
                    var appDict = (IDictionary)dict["app"];
                    creative.App = App.ParseAdAppDict(appDict, out error);
                }
                if( dict.Contains( "video" ) ){
                    IDictionary videoDict = (IDictionary)dict["video"];
                    creative.Video = Video.ParseVideoDictionary(videoDict, out error);
                }
                if (dict.Contains("event")){
                    var eventDict = (IDictionary)dict["event"];
                    creative.GameEvent = GameEvent.ParseEventDict(eventDict, out error);
                }
                if(dict.Contains("thread")) {
                    var threadDict = (IDictionary)dict["thread"];
                    creative.Thread = Thread.ParserThreadDictionary(threadDict, out error);
                }
            } catch(Exception ex) {
                // Cast failures anywhere above, such as banner not being an object, are logged as
                // exceptions and reported as InvalidJson.
                Debug.LogException(ex);
                error = new Error(Error.ErrorCode.InvalidJson, ex);
                return null;
            }
            return creative;
        }
        #endregion

        #region CreativeList
        /// <summary>
        /// Accepts only a top-level object with a creatives array. A bare array fails the cast to
        /// IDictionary, and a missing creatives key leaves list null so the loop throws; both cases
        /// end as InvalidJson with false.
        /// </summary>
        public static bool ParseJsonList(string json, out IList<Creative> creatives, out Error error){
            creatives = new List<Creative>();
            try{
                object jsonObj = Json.Deserialize( json );
                IDictionary resourceDict = null;
                IList list = null;

                resourceDict = (IDictionary) jsonObj;
                if(resourceDict.Contains("creatives")){
                    list = (IList) resourceDict["creatives"];
                }

                foreach (IDictionary creativesDict in list ) {
                    // An element with an error key clears the collected creatives and builds the
                    // error from the full response text.
                    if( creativesDict["error"] != null ) {
                        creatives.Clear();
                        error = Error.ParseJson(json);
                        return false;
                    }
                    Creative result = Creative.ParseDictionary( creativesDict, out error );
                    if(error != null) {
                        creatives.Clear();
                        return false;
                    }
                    creatives.Add(result);
                }
                error = null;
                return true;
            } catch(Exception ex ) {
                error = new Error(Error.ErrorCode.InvalidJson, ex);
                return false;
            }
        }
        #endregion
        #endregion
    }

}
