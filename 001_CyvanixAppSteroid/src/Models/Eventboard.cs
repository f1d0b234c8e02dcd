/*
 * Builds Eventboard objects, each pairing a game event with its leaderboard, from server JSON.
 * ParseJson handles a single object. ParseJsonEventboardList handles either an object with "meta"
 * and "eventboards" keys or a bare array. Both send each element through ParseEventboardDict,
 * which passes the nested objects to the Leaderboard and GameEvent parsers. Failures come back as
 * null or false with an out Error rather than as exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;

using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// 将活动与其排行榜关联起来的类。
    /// </summary>
    public class Eventboard
    {
        /// <summary>
        /// 取得ID
        /// </summary>
        /// <value>ID</value>
        public string Id { get; protected set; }

        /// <summary>
        /// Stays null when the JSON has no "leaderboard" key.
        /// </summary>
        public Leaderboard Leaderboard;

        /// <summary>
        /// Stays null when the JSON has no "event" key.
        /// </summary>
        public GameEvent Event;

        /// <summary>
        /// 解析JSON的静态方法
        /// </summary>
        /// <returns>解析的Eventboard对象</returns>
        /// <param name="json">解析的JSON字符串</param>
        public static Eventboard ParseJson(string json, out Error error)
        {
            Eventboard eventboard = null;

            try
            {
                IDictionary dict = (IDictionary)Json.Deserialize(json);

                // A top-level "error" key marks an error response; Error.ParseJson turns the whole
                // text into the returned error.
                if (dict["error"] != null)
                {
                    eventboard = null;
                    error = Error.ParseJson(json);
                    return null;
                }

                eventboard = ParseEventboardDict(dict, out error);

                //如果解析出错，则直接打印错误日志并返回null
                if (error != null)
                {
                    // Logs the raw JSON only at log level Error or lower before reporting failure.
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                        Debug.LogError(json);
                    return null;
                }

                return eventboard;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }

        public static Eventboard ParseEventboardDict(IDictionary dict, out Error error)
        {
            // A missing key leaves the matching member null. A nested value that is not an object
            // makes its cast throw, and the method then returns null with InvalidJson.
            Eventboard eventboard = new Eventboard();
            try
            {
                if (dict.Contains("id"))
                {
                    eventboard.Id = (string)dict["id"];
                }
                if (dict.Contains("leaderboard"))
                {
                    var board = (IDictionary)dict["leaderboard"];
                    eventboard.Leaderboard = Leaderboard.ParseLeaderboardDictionary(board, out error);
                }
                if (dict.Contains("event"))
                {
                    var e = (IDictionary)dict["event"];
                    eventboard.Event = GameEvent.ParseEventDict(e, out error);
                }
                error = null;
                return eventboard;
            }
            catch (Exception e)
            {               
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            
        }

        /// <summary>
        /// 用于解析JSON字符串为Eventboard对象列表的静态方法
        /// </summary>
        /// <returns><c>true</c>, 成功返回，<c>false</c>报错返回</returns>
        /// <param name="json">解析的JSON字符串</param>
        /// <param name="eventboards">包含解析后的对象的列表</param>
        public static bool ParseJsonEventboardList(string json, out IList<Eventboard> eventboards, out ListMeta meta, out Error error)
        {
            eventboards = new List<Eventboard>();
            try
            {
                object parsedTarget = Json.Deserialize(json);
                IDictionary dict = null;
                IList list = null;
                meta = null;

                Type type = parsedTarget.GetType().GetGenericTypeDefinition();
                // Unlike the direct-message list parser, a bare top-level array is accepted as the
                // element list, with meta left null.
                if (type == typeof(Dictionary<,>))
                {
                    dict = (IDictionary)parsedTarget;

                    if (dict.Contains("meta"))
                    {
                        meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
                    }

                    if (dict.Contains("eventboards"))
                    {
                        list = (IList)dict["eventboards"];
                    }
                }
                else if (type == typeof(List<>))
                {
                    list = (IList)parsedTarget;
                }

                // An object without an "eventboards" key leaves list null, so the foreach throws
                // and the catch reports InvalidJson.
                foreach (IDictionary dictionary in list)
                {
                    // An element that carries "error" discards everything parsed so far. The error
                    // is read from the whole JSON text, not from that element.
                    if (dictionary["error"] != null)
                    {
                        eventboards.Clear();
                        error = Error.ParseJson(json);
                        return false;
                    }

                    Eventboard eventboard = Eventboard.ParseEventboardDict(dictionary, out error);

                    if (error != null)
                    {
                        eventboards.Clear();
                        return false;
                    }

                    eventboards.Add(eventboard);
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
    }
}
