/*
 * Models a custom message, parses it from service JSON, and exposes the length limits that the
 * sending service checks before making a request. ParseJson handles a single response and turns an
 * error body into an Error. ParseJsonCustomMessageList handles either an object with meta and
 * custom_messages or a bare array. Both delegate each object to ParseCustomMessageDictionary, and
 * failures come back through an out parameter as InvalidJson or server errors, never as
 * exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
    ///<summary>
    /// カスタムメッセージクラス
    ///</summary>
    public class CustomMessage
    {
        #region クラス定数
        ///<summary>
        /// actionの最大文字数
        ///</summary>
        public static readonly int ActionMaxLength = 25;
        /// <summary>
        /// Upper bounds in characters for the optional fields of an outgoing message.
        /// CustomMessageService checks channelParams, parameters and subject against the matching
        /// limits and answers TextTooLong when one is exceeded.
        /// </summary>
        public static readonly int ChannelParamsMaxLength = 255;
        public static readonly int ParamsMaxLength = 1024;
        public static readonly int SubjectMaxLength = 255;
        public static readonly int SoundMaxLength = 255;
        #endregion

        #region プロパティ
        ///<summary>
        /// CustomMessageId
        ///</summary>
        public string Id { get; protected set; }

        ///<summary>
        /// アクション
        ///</summary>
        public string Action { get; protected set; }

        /// <summary>
        /// Holds the deserialized params object itself, so its values are whatever types the JSON
        /// deserializer produced.
        /// </summary>
        public IDictionary Params { get; protected set; }

        ///<summary>
        /// 作成日時
        ///</summary>
        public DateTime CreatedAt { get; protected set; }

        #endregion

        #region コンストラクタ
        ///<summary>
        /// コンストラクタ
        ///</summary>
        public CustomMessage(){}
        /// <summary>
        /// Builds a message directly from its parts; CreatedAt stays DateTime.MinValue because no
        /// timestamp is supplied.
        /// </summary>
        public CustomMessage( string id, string action, IDictionary dictionary ){
            Id = id;
            Action = action;
            Params = dictionary;
        }
        #endregion

        #region レスポンスパース
        #region CustomeMessageクラス
        ///<summary>
        /// Jsonからハッシュに変換する
        ///</summary>
        ///<param name="json">変換するJson</param>
        ///<param name="error">エラー</param>
        ///<returns>変換後のハッシュ</returns>
        ///==Exception
        /// InvalidJson : JsonからIDictionaryへの変換(Json.Deserialize)，またはハッシュからCustomMessage.ParseActionDictionaryへの変換に失敗したとき
        ///==
        public static CustomMessage ParseJson( string json, out Error error )
        {
            CustomMessage customMessage = null;
            try{
                IDictionary dict = (IDictionary) Json.Deserialize( json );
                // A top-level error key marks a server error body, which is logged at Error level
                // or more verbose and then turned into an Error.
                if( dict["error"] != null ) {
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
						UnityEngine.Debug.LogError("CustomMessage : "+json);
                    error = Error.ParseJson( json );
                    return null;
                }
                // ParseCustomMessageDictionary sets error itself, so a null result here always
                // comes with a non-null error.
                customMessage = ParseCustomMessageDictionary( dict, out error );
            }catch(Exception ex){
                error = new Error( Error.ErrorCode.InvalidJson, ex );
                return null;
            }
            return customMessage;
        }
        ///<summary>
        /// Jsonからハッシュに変換する
        ///</summary>
        ///<param name="dict">ディクショナリ</param>
        ///<returns>変換後のハッシュ</returns>
        ///==Exception
        /// InvalidJson : ハッシュの変換に失敗したとき
        ///==
        public static CustomMessage ParseCustomMessageDictionary( IDictionary dict, out Error error ){
            CustomMessage customMessage = new CustomMessage();
            // Written through Debug.Log on every call, whatever log level is configured.
            UnityEngine.Debug.Log("ParseCustomMessageDictionary");
            try{
                // Missing keys leave Id, Action and Params null. A malformed created_at throws in
                // DateTime.Parse and rejects the whole message.
                if( dict.Contains( "id" ) ){
                    customMessage.Id = (string) dict["id"];
                }
                if( dict.Contains( "action" ) ){
                    customMessage.Action = (string) dict["action"];
                }
                if( dict.Contains( "params" ) ){
                    customMessage.Params = (IDictionary) dict ["params"];
                }
                if( dict.Contains( "created_at" ) ){
                    customMessage.CreatedAt = DateTime.Parse( (string) dict["created_at"] );
                }
                error = null;
            } catch( Exception ex ) {
                error = new Error( Error.ErrorCode.InvalidJson, ex );
                return null;
            }
            return customMessage;
        }
        #endregion

        #region CustomeMessageリスト
        ///<summary>
        /// Json文字列からハッシュのリストに変換する
        ///</summary>
        ///<param name="json">変換するJson</param>
        ///<param name="customMessages">CustomMessageリスト</param>
        ///<param name="meta">Meta</param>
        ///<param name="error">エラー</param>
        ///<returns>変換後のハッシュのリスト</returns>
        ///==Exception
        /// InvalidJson : Json.DeserializeでのJsonからハッシュの変換に失敗したとき
        ///==
        public static bool ParseJsonCustomMessageList( string json, out IList<CustomMessage> customMessages, out ListMeta meta, out Error error ){
            customMessages = new List<CustomMessage>();
            meta = null;
            try{
                object jsonObj = Json.Deserialize( json );
                IDictionary dict = null;
                IList list = null;
                
                // A non-generic deserialized value makes GetGenericTypeDefinition throw. An object
                // without custom_messages leaves list null, so the loop throws. Both cases end in
                // the catch as InvalidJson.
                Type jsonType = jsonObj.GetType().GetGenericTypeDefinition();
                if(jsonType == typeof(Dictionary<,>)) {
                    dict = (IDictionary) jsonObj;
                    if(dict.Contains("meta")) {
                        meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
                    }
                    if(dict.Contains("custom_messages")) {
                        list = (IList) dict["custom_messages"];
                    }
                } else if(jsonType == typeof(List<>)) {
                    list = (IList) jsonObj;
                }
                foreach (IDictionary customMessageDict in list ) {
                    // One element with an error key discards all collected messages and parses the
                    // error from the full response.
                    if( customMessageDict["error"] != null ) {
                        customMessages.Clear();
                        error = Error.ParseJson( json );
                        return false;
                    }
                    CustomMessage result = CustomMessage.ParseCustomMessageDictionary( customMessageDict, out error );
                    if(error != null) {
                        customMessages.Clear();
                        return false;
                    }
                    customMessages.Add(result);
                }
                error = null;
                return true;
            } catch( Exception ex ) {
                error = new Error( Error.ErrorCode.InvalidJson, ex );
                return false;
            }
        }
        #endregion
        #endregion
    }
}
