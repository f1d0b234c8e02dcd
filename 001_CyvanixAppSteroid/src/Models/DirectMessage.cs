/*
 * Turns JSON from the direct-message endpoints into DirectMessage objects, either one at a time or
 * as a page of them with list metadata. Both entry points deserialize the text and treat an
 * "error" key as a server error, which Error.ParseJson reads. Otherwise each message object goes
 * to ParseDirectMessageDictionary, which copies the known fields. Failures are reported through an
 * out Error, and the methods return null or false instead of throwing.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// 模型类：私信
    /// </summary>
    public class DirectMessage
    {
        /// <summary>
        /// ID
        /// </summary>
        public string Id { get; protected set; }
        /// <summary>
        /// 标题
        /// </summary>
        public string Subject { get; protected set; }
        /// <summary>
        /// 文本
        /// </summary>
        public string Text { get; protected set; }


        /// <summary>
        /// 返回该私信是否未读
        /// </summary>
        public bool Unread { get; set; }

        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime CreatedAt { get; protected set; }

        /// <summary>
        /// 解析JSON的静态方法
        /// </summary>
        /// <returns>解析的DirectMessage对象</returns>
        /// <param name="json">解析的JSON字符串</param>
        public static DirectMessage ParseJson(string json, out Error error)
        {
            DirectMessage directMessage = null;

            try
            {
                IDictionary dict = (IDictionary)Json.Deserialize(json);

                // Indexing through IDictionary returns null for a missing key, so any object
                // without "error" moves on to field parsing. A top-level value that is not an
                // object fails the cast above and ends in the catch as InvalidJson.
                if (dict["error"] != null)
                {
                    directMessage = null;
                    error = Error.ParseJson(json);
                    return null;
                }

                directMessage = ParseDirectMessageDictionary(dict, out error);

                //如果解析出错，则直接打印错误日志并返回null
                if (error != null)
                {
                    // The raw JSON is logged only when the configured log level is Error or lower.
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                        Debug.LogError(json);
                    return null;
                }

                return directMessage;
            }
            catch
            {
                error = new Error(Error.ErrorCode.InvalidJson);
                return null;
            }
        }

        public static bool ParseJsonDirectMessageList(string json, out IList<DirectMessage> directMessages, out ListMeta meta, out Error error)
        {
            // The list is created before the try, so the out value is an empty list rather than
            // null even when parsing fails.
            directMessages = new List<DirectMessage>();
            try
            {
                object parsedTarget = Json.Deserialize(json);
                IDictionary dict = null;
                IList list = null;
                meta = null;

                // A non-generic top-level value makes GetGenericTypeDefinition throw, and an
                // object without "messages" leaves list null so the foreach throws. Both routes
                // end in the catch as InvalidJson with meta reset to null.
                Type type = parsedTarget.GetType().GetGenericTypeDefinition();

                if (type == typeof(Dictionary<,>))
                {
                    dict = (IDictionary)parsedTarget;

                    if (dict.Contains("meta"))
                    {
                        meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
                    }

                    if (dict.Contains("messages"))
                    {
                        list = (IList)dict["messages"];
                    }
                }

                // Parsing stops at the first bad element. An element with an "error" key, or one
                // whose fields fail to convert, clears everything gathered so far, so the caller
                // never gets a partial page.
                foreach (IDictionary dictionary in list)
                {
                    if (dictionary["error"] != null)
                    {
                        directMessages.Clear();
                        error = Error.ParseJson(json);
                        return false;
                    }

                    DirectMessage directMessage = ParseDirectMessageDictionary(dictionary, out error);

                    if (error != null)
                    {
                        directMessages.Clear();
                        return false;
                    }

                    directMessages.Add(directMessage);
                }

                error = null;
                return true;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                meta = null;
                return false;
            }
        }

        public static DirectMessage ParseDirectMessageDictionary(IDictionary dict, out Error error)
        {
            // Each field is copied only when its key is present, so absent keys leave the
            // defaults: null strings, Unread false and CreatedAt at DateTime.MinValue. A value of
            // the wrong type, such as "unread": "yes", makes a cast throw, and the whole message
            // is dropped with InvalidJson.
            DirectMessage directMessage = new DirectMessage();
            error = null;

            try
            {
                if (dict.Contains("id"))
                {
                    directMessage.Id = (string)dict["id"];
                }
                if (dict.Contains("subject"))
                {
                    directMessage.Subject = (string)dict["subject"];
                }
                if (dict.Contains("created_at"))
                {
                    // DateTime.Parse follows the current culture, and a string it cannot read
                    // throws and is reported as InvalidJson.
                    directMessage.CreatedAt = System.DateTime.Parse((string)dict["created_at"]);
                }
                if (dict.Contains("text"))
                {
                    directMessage.Text = (string)dict["text"];
                }

                if (dict.Contains("unread"))
                {
                    directMessage.Unread = (bool)dict["unread"];
                }
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }

            return directMessage;
        }
    }
}
