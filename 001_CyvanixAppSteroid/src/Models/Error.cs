/*
 * Carries a failure as a numeric code plus detail text, optionally with a server error type, a
 * parameter map, a network status or a caught exception. Errors are built from an ErrorCode raised
 * in client code, from a WebClientResponse whose body is parsed, or from raw server JSON read by
 * ParseJson, which accepts two body shapes. ParseJson has a side effect: a code equal to
 * NotAuthorized logs the user out and starts a new login. ToString renders the code and detail,
 * followed by either the params as JSON or the exception's stack frames.
 */
using System;
using System.Net;
using System.Diagnostics;
using System.Collections;

using UnityEngine;

using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// 错误处理
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Client-side codes start at 1 and count up by one, so NotLogIn is 2 and InvalidJson is 4.
        /// Values from 100 upward match codes in server responses, and 1001 stands apart for cache
        /// misses.
        /// </summary>
        public enum ErrorCode : int
        {
            Unknown = -1,

            NotInitialized = 1,
            NotLogIn,
            NotSignUp,
            InvalidJson,
            UnableToRegisterNotification,
            NetworkNotReachable,
            InvalidTypeOfKeyValueStore,
            AccessingLoacalDatabaseFailed,
            AndroidNotificationRegisterTokenIsNotReady,
            InitializingGroupConferenceFailed,
            CreatingVoiceChatEngineFailed,
            InvalidParameters,
            WWWTimeOut,
            TextTooLong,
            TooManyGroupMember,
            ProvisioningSettingIsInvalid,
            OtherSignUpProcessIsRunning,
            OtherLoginProcessIsRunning,
            GoogleLoginFailed,
            YoutubeUploadingFailed,
            GetSkinFailed,
            AdSessionIdError,

            #region from server response
            /// <summary>
            /// 认证错误
            /// </summary>
            NotAuthorized = 100,


            CannotCancelMatch = 202,

            Banned = 204,
            /// <summary>
            /// パラメーターが正しくないか、Facebook認証と連携に失敗しました
            /// </summary>
            LoginFailedInvalidParameter = 301,

            /// <summary>
            /// 未通过认证
            /// </summary>
            Unauthorized = 401,

            /// <summary>
            ///  已使用的用户名
            /// </summary>
            NameHasAlreadyBeenTaken = 402,

            NotFound = 404,
            #endregion

            #region WebClient、WWWRunner向けのChache
            CacheNotExists = 1001,
            #endregion
        }

        /// <summary>
        /// Filled in only by the WebClientResponse constructor; the other constructors leave it at
        /// its default.
        /// </summary>
        public WebExceptionStatus Status;

        /// <summary>
        /// Read only by ToString to print stack frames; when it is set, ToString leaves out Params.
        /// </summary>
        private Exception exception;
		
        /// <summary>
        /// 构造错误代码
        /// </summary>
        public Error()
        {

        }

        /// <summary>
        /// With an empty body, the network status becomes both code and detail: Code is the numeric
        /// WebExceptionStatus and Detail is its name. With a body, the fields come from
        /// Error.ParseJson, which can also set off the NotAuthorized re-login.
        /// </summary>
        public Error(WebClientResponse response)
        {
            if (string.IsNullOrEmpty(response.Text))
            {
                this.Status = response.Status;
                this.Code = (int)response.Status;
                this.Detail = response.Status.ToString();
            }
            else
            {
                this.Status = response.Status;
                Error error = Error.ParseJson(response.Text);
                this.Code = error.Code;
                this.Detail = error.Detail;
                // Detail text that mentions UnknownHostException is reported as
                // NetworkNotReachable, replacing the parsed code.
                if (this.Detail != null && this.Detail.Contains("UnknownHostException"))
                {
                    this.Code = (int)Error.ErrorCode.NetworkNotReachable;
                }
                this.ErrorType = error.ErrorType;
                this.Params = error.Params;
                this.exception = error.exception;
            }
        }

        public Error(int code, string detail)
        {
            this.Code = code;
            this.Detail = detail;
        }

        public Error(Error.ErrorCode code)
        {
            this.Code = (int)code;
            this.Detail = code.ToString();
        }

        public Error(Error.ErrorCode code, Exception exception)
        {
            this.Code = (int)code;
            this.Detail = code.ToString();
            this.exception = exception;
        }

        public Error(Error.ErrorCode code, string detail)
        {
            this.Code = (int)code;
            this.Detail = detail;
        }

        /// <summary>
        /// 取得错误代码
        /// </summary>
        /// <value>错误代码</value>
        public int Code { get; protected set; }

        /// <summary>
        /// 取得描述信息
        /// </summary>
        /// <value>描述信息</value>
        public string Detail { get; protected set; }

        public IDictionary Params { get; protected set; }

        public string ErrorType { get; protected set; }

        /// <summary>
        /// 解析json为Error
        /// </summary>
        /// <returns>解析的Error</returns>
        /// <param name="json">解析的Json</param>
        public static Error ParseJson(string json)
        {
            Error error = new Error();
            // Null or empty input yields Code -1, which is Unknown, with Detail holding that same
            // input.
            if (string.IsNullOrEmpty(json))
            {
                error.Code = -1;
                error.Detail = json;
                return error;
            }

            try
            {
                IDictionary dict = (IDictionary)Json.Deserialize(json);

                // Two body shapes are accepted. With an "error" key, the code arrives as a string,
                // so {"error":"x","code":"402"} gives Code 402. Without it, the code is expected
                // as a JSON number delivered as a long, hence the cast through long.
                if (dict.Contains("error"))
                {
                    error.ErrorType = (string)dict["error"];
                    if (dict.Contains("code"))
                    {
                        error.Code = System.Int32.Parse((string)dict["code"]);
                    }
                    if (dict.Contains("message"))
                    {
                        error.Detail = (string)dict["message"];
                    }
                    if (dict.Contains("params"))
                    {
                        error.Params = (IDictionary)dict["params"];
                    }
                }
                else
                {
                    if (dict.Contains("code"))
                    {
                        error.Code = (int)((long)dict["code"]);
                    }
                    if (dict.Contains("detail"))
                    {
                        error.Detail = (string)dict["detail"];
                    }
                }

                // Code 100 clears the session and starts a relogin whose result is ignored. This
                // happens on every parse, whatever the caller later does with the returned Error.
                if (error.Code == (int)ErrorCode.NotAuthorized)
                {
                    FASUser.LogOut();
                    FASUser.RelogIn((e) => {});
                }
                return error;
            }
            catch (Exception e)
            {
				// Any failure, such as a non-object body or a code string that is not numeric, is
				// logged and becomes Code -1 with the raw text as Detail. Fields set before the
				// failure, such as ErrorType, stay set.
				UnityEngine.Debug.LogException(e);
                error.Code = -1;
                error.Detail = json;
				UnityEngine.Debug.LogError ("Error Parse Json : " + json);
                return error;
            }
        }

        /// <summary>
        /// Overwrites code and detail only; Params, ErrorType, Status and any stored exception are
        /// kept.
        /// </summary>
        public void SetError(int code, string detail)
        {
            this.Code = code;
            this.Detail = detail;
        }

        /// <summary>
        /// Without an exception, the output is one line ending in a newline, for example "Code : 4
        /// Detail : InvalidJson\n". With one, that line is followed by one line per stack frame
        /// giving file, method and line number.
        /// </summary>
        public override string ToString()
        {
            if (this.exception == null)
            {
                if (Params != null)
                {
                    return "Code : " + Code + " Detail : " + Detail + " Prams : " + Json.Serialize(Params) + "\n";
                }
                else
                {
                    return "Code : " + this.Code + " Detail : " + this.Detail + "\n";
                }
            }

            string r = string.Empty;

            r += "Code : " + this.Code + " Detail : " + Detail + "\n";
            StackTrace st = new StackTrace(this.exception, true);
            StackFrame[] frames = st.GetFrames();
            foreach (StackFrame frame in frames)
            {
                r += frame.GetFileName() + " " + frame.GetMethod() + " " + frame.GetFileLineNumber() + "\n";
            }
            return r;
        }
    }
}
