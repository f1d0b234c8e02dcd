/*
 * Sends custom messages to a channel and pages through the messages the signed-in user created,
 * using the shared FASClient for its session token and re-login. Both calls first check the access
 * token; when it is not valid they ask the user service to log in again, then either rerun
 * themselves with the same arguments or report NotLogIn. Requests carry the accept, session,
 * application id and SDK version headers and run through FAS.Instance.WWWRunner, whose response
 * delegate parses the body and invokes the callback once. Statuses 200 and 201 count as success;
 * any other status becomes an Error built from the status and body.
 */
using System;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using UnityEngine;
using System.Text.RegularExpressions;


namespace Cyvanix.AppSteroid.Services
{
    public class CustomMessageService
    {

        /// <summary>
        /// Supplies the access token and user service for every request; set once by the
        /// constructor.
        /// </summary>
        protected FASClient client;

        public CustomMessageService(FASClient client)
        {
            this.client = client;
        }

        /// <summary>
        /// Page number left out of the query string, so the first page follows the server default.
        /// </summary>
        public static readonly uint DefaultPageNumber = 1;

        ///<summary>
        /// 任意のメッセージを送信する
        ///</summary>
        ///<param name="channelName">購読者にイベントを届けるチャンネル名</param>
        ///<param name="action">サーバー側で処理するアクション名</param>
        ///<param name="channelParams">[省略可能]イベントを購読するチャンネル指定パラメータ</param>
        ///<param name="parameters">[省略可能]サーバー側で処理するパラメータ</param>
        ///<param name="subject">[省略可能]メッセージの件名</param>
        ///<param name="sound"> メッセージを受け取った際に鳴らす効果音</param>
        ///<param name="apnsEnabled">フラグ</param>
        ///<param name="gcmEnabled">フラグ</param> 
        ///<param name="callback">コールバック(CustomMessage, Error)</param>
        ///==Exception
        /// NotLogIn : ログインが完了していないのに使用しようとした場合
        /// InvalidJson : ハッシュからのActionインスタンス作成に失敗した場合
        ///==
        public void SendCustomMessage(string channelName,
            string action,
            string channelParams,
            string parameters,
            string subject,
            string sound,
            bool apnsEnabled,
            bool gcmEnabled,
            System.Action<CustomMessage, Error> callback){
            // パラメータチェック
            if( !string.IsNullOrEmpty(channelName) && !string.IsNullOrEmpty(action) && action.Length > CustomMessage.ActionMaxLength ) {
                // The action length limit is enforced only when channelName is also non-empty. All
                // length checks run before the login check, so oversized input fails without a
                // network call.
                callback( null, new Error( (int)Error.ErrorCode.TextTooLong, "action : "+Error.ErrorCode.TextTooLong ) );
                return;
            }
            if( !string.IsNullOrEmpty(channelParams) && channelParams.Length > CustomMessage.ChannelParamsMaxLength ) {
                callback( null, new Error( (int)Error.ErrorCode.TextTooLong, "channelParams : "+Error.ErrorCode.TextTooLong ) );
                return;
            }
            if( !string.IsNullOrEmpty(parameters) && parameters.Length > CustomMessage.ParamsMaxLength ) {
                callback( null, new Error( (int)Error.ErrorCode.TextTooLong, "parameters : "+Error.ErrorCode.TextTooLong ) );
                return;
            }
            if( !string.IsNullOrEmpty(subject) && subject.Length > CustomMessage.SubjectMaxLength ) {
                callback( null, new Error( (int)Error.ErrorCode.TextTooLong, "subject : "+Error.ErrorCode.TextTooLong ) );
                return;
            }
            if( !string.IsNullOrEmpty(sound) && sound.Length > CustomMessage.SubjectMaxLength ) {
                callback( null, new Error( (int)Error.ErrorCode.TextTooLong, "sound : "+Error.ErrorCode.TextTooLong ) );
                return;
            }
            // After a successful ReLogIn the call reruns every validation and reaches this check
            // again with the refreshed token.
            if( !client.AccessToken.IsValid() ){
                client.UserServece.ReLogIn((loginError) => {
                    if( loginError == null ){
                        SendCustomMessage( channelName, action, channelParams, parameters, subject, sound, apnsEnabled, gcmEnabled, callback);
                    } else {
                        callback( null, new Error( Error.ErrorCode.NotLogIn ) );
                    }
                });
                return;
            }

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add( FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType );
            headers.Add( FAS.HeaderSessionToken, client.AccessToken.Token );
            headers.Add( FAS.HeaderApplicationId, FASConfig.Instance.appId );
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

            // channel_name is added even when empty, while the optional fields below are sent only
            // when they have content.
            WWWForm form = new WWWForm();
            form.AddField( "channel_name", channelName );
            // Action must be non-empty and letters only: "sendGift" passes, while "send_gift" or
            // "gift2" is rejected with error code -1 before any request is made.
            if ( !string.IsNullOrEmpty(action) ) {
                if(Regex.IsMatch(action, "^[a-zA-Z]+$")) {
                    form.AddField( "action", action );
                } else {
                    callback( null, new Error( -1, "Error : SendCustomMessage : The argument of \"action\" is allowed to use only alphabets." ) );
                    return;
                }
            } else {
                callback( null, new Error( -1, "Error : SendCustomMessage : The argument of \"action\" require some parameter." ) );
                return;
            }
            if( !string.IsNullOrEmpty(channelParams) )
                form.AddField( "channelParams", channelParams );
            if( !string.IsNullOrEmpty(parameters) )
                form.AddField( "params", parameters );
            if( !string.IsNullOrEmpty(subject) )
                form.AddField( "subject", subject );
            if( !string.IsNullOrEmpty(sound) )
                form.AddField( "sound", sound );
            // Booleans are sent as lowercase "true" or "false", since bool.ToString gives "True"
            // or "False".
            form.AddField( "apns_enabled", apnsEnabled.ToString().ToLower());
            form.AddField( "gcm_enabled", gcmEnabled.ToString().ToLower() );

            WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/custom_messages",
                                                 headers, Method.POST, form.data );

            CustomMessage customMessage = null;
            Error error = null;
            // The delegate runs when the request completes, so the callback is asynchronous. On
            // failure it receives a null message and the Error; otherwise it receives the parsed
            // message or a parse error.
            FAS.Instance.WWWRunner.DoRequest( request, delegate( WWWRequest response ) {
                if(response.Status != 200 && response.Status != 201) {
                    error = new Error( response.Status, response.Text );
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
                    	Debug.LogError(error.ToString());
					}
                } else {
                    customMessage = CustomMessage.ParseJson( response.Text, out error );
                }

                callback( customMessage, error );
            } );
        }

        ///<summary>
        /// 自分が作成したメッセージの一覧をページ単位で取得する
        ///</summary>
        ///<param name="page">ページネーションの指定</param>
        ///<param name="startTime">指定時刻以降にしたメッセージを 20 件取得する .未指定時は DateTime.MinValue を使用すること</param>
        ///<param name="callback">コールバック(リストIAction, Meta, Error)</param>
        ///==Exception
        /// NotLogIn : ログインが完了していないのに使用しようとした場合
        /// InvalidJson : Json.Deserialize, はたは，ハッシュの変換に失敗したとき
        ///==
        public void GetCustomMessageList( uint? page, DateTime startTime, Action<IList<CustomMessage>, ListMeta, Error> callback){
            if( !client.AccessToken.IsValid() ){
                client.UserServece.ReLogIn((loginError) => {
                    if( loginError == null ){
                        GetCustomMessageList( page, startTime, callback );
                    } else {
                        callback( null, null, new Error( Error.ErrorCode.NotLogIn ) );
                    }
                });
                return;
            }

            var headers = new Dictionary<string, string>();
            headers.Add( FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType );
            headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
            headers.Add( FAS.HeaderApplicationId, FASConfig.Instance.appId );
            headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version );

            // Builds a query such as "?&page=3&created_at=..." from the optional filters. Page 1
            // is not sent, and when nothing is added the lone "?" is dropped so the URL has no
            // query.
            string param = "?";
            if(page != DefaultPageNumber || page == null) {
                param += "&page=" + page.ToString();
            }
            if(startTime.CompareTo(DateTime.MinValue) != 0) {
                // The round-trip "O" format yields an ISO 8601 timestamp with fractional seconds,
                // which is escaped because it contains colons and possibly a plus sign.
                param += "&created_at=" + Uri.EscapeDataString(startTime.ToString("O"));
            }
            if(param.Length == 1){
                param = string.Empty;
            }
            WWWRequest request = new WWWRequest( FAS.SchemeHttps + "://" + FAS.Host + "/custom_messages" + param,
                                                 headers, Method.GET );

            Error error = null;
            FAS.Instance.WWWRunner.DoRequest( request, delegate( WWWRequest response ) {
                if( response.Status != 200 && response.Status != 201) {
                    error = new Error( response.Status, response.Text );
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
                    	Debug.LogError(error.ToString());
					}
                    // Failures pass an empty list instead of null, so callers can iterate the
                    // result without a null check.
                    callback( new List<CustomMessage>(), null, error );
                } else {
                    IList<CustomMessage> customMessages;
                    ListMeta meta;
                    // The bool result is ignored: the error out value alone tells the callback
                    // whether parsing succeeded, and the list is empty when it did not.
                    CustomMessage.ParseJsonCustomMessageList( response.Text, out customMessages, out meta, out error );
                    callback( customMessages, meta, error );
                }
            } );
        }
    }

}
