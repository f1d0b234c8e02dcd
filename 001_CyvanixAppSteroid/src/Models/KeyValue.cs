/*
 * Turns JSON responses from a key-value store into KeyValue objects, key lists or error results.
 * Every parser deserializes with Json.Deserialize and casts the result to the shape it expects.
 * Problems are reported through an out Error instead of being thrown, and a null Error means
 * success. ParseJson and ParseJsonKeyValueList pass each object to ParseKeyValueDict to map its
 * fields, while ParseReturnData treats each top-level property as its own pair. On failure
 * ParseJson returns null, and ParseReturnData and ParseJsonKeyList return an empty list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// キーバリューストア内の情報を操作する際のキーやバリューは必ずは単一のデータではなく
    /// KeyValueクラスのインスタンスである。
    /// </summary>
    public class KeyValue
    {
        /// <summary>
        /// Limits of 100 characters per key and 10240 bytes per value; the parsers in this class do
        /// not check either one.
        /// </summary>
        public static readonly int KeyMaxLength = 100;
        public static readonly int ValueMaxBytes = 10240;
        /// <summary>
        /// データを保存できる値の型
        ///
        /// int         - 32ビットの符号付き整数（Int32としてもアクセスできます）
        /// long        - 64ビットの符号付き整数（Int64としてもアクセスできます）
        /// float       - 32ビット浮動小数点（IEEE754）
        /// double      - 64ビット浮動小数点（IEEE754）
        /// string      - 可変長Unicode文字列
        /// JSON object - JSON オブジェクト（C#Dictionary）
        /// JSON array - JSON 配列（C#List）
        /// </summary>
        public string Key { get; protected set; }
        public object Value { get; protected set; }
        /// <summary>
        /// Stays at DateTime.MinValue when the response has no created_at, which is always the case
        /// for entries built by ParseReturnData.
        /// </summary>
        public DateTime CreatedAt { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }
        public static KeyValue ParseJson(string json, out Error error)
        {
            KeyValue keyValue;
            try
            {
                if (FASConfig.Instance.logLevel <= FAS.LogLevels.Verbose) Debug.Log(json);
                // A top-level value that is not an object fails this cast and is reported as
                // InvalidJson by the catch. A null result passes the cast and then fails inside
                // ParseKeyValueDict, which reports the same code.
                IDictionary d = (IDictionary)Json.Deserialize(json);
                // The error from ParseKeyValueDict is passed through unchanged, so a bad date also
                // gives null with InvalidJson.
                keyValue = ParseKeyValueDict(d, out error);
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            return keyValue;
        }

        /// <summary>
        /// リターンデータをパースして、リストにして返す
        /// </summary>
        /// <param name="json"></param>
        /// <param name="error"></param>
        /// <returns></returns>
        public static List<KeyValue> ParseReturnData(string json, out Error error)
        {
            var list = new List<KeyValue>();
            try
            {
                IDictionary d = (IDictionary)Json.Deserialize(json);
                // Each top-level property becomes one entry, so {"a":1,"b":"x"} gives two
                // KeyValues with keys a and b and no timestamps.
                foreach (DictionaryEntry dictionaryEntry in d)
                {
                    var keyValue = new KeyValue();
                    keyValue.Key = (string)dictionaryEntry.Key;
                    keyValue.Value = dictionaryEntry.Value;
                    list.Add(keyValue);
                }
                error = null;
                return list;
            }
            catch (Exception e)
            {
                list.Clear();
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return list;
            }
        }

        public static List<string> ParseJsonKeyList(string json, out Error error)
        {
            List<string> list = new List<string>();
            try
            {
                IList ary = (IList)Json.Deserialize(json);
                // Each element is cast to string, so an array like ["a",1] throws on its second
                // element, and the call returns an empty list with InvalidJson.
                foreach (string key in ary)
                {
                    list.Add(key);
                }
                error = null;
                return list;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                list.Clear();
                return list;
            }
        }

        public static List<KeyValue> ParseJsonKeyValueList(string json, out Error error)
        {
            List<KeyValue> list = new List<KeyValue>();
            try
            {
                IList ary = (IList)Json.Deserialize(json);
                foreach (IDictionary d in ary)
                {
                    // Any element with a non-null error entry makes the whole response be read as
                    // an error, and pairs already collected are dropped.
                    if (d["error"] != null)
                    {
                        list.Clear();
                        error = Error.ParseJson(json);
                        return list;
                    }
                    KeyValue keyValue = ParseKeyValueDict(d, out error);
                    // One malformed element, such as an unreadable date, empties the list, so this
                    // path returns no partial result.
                    if (error != null)
                    {
                        list.Clear();
                        return list;
                    }
                    list.Add(keyValue);
                }
                error = null;
                return list;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return list;
            }
        }

        /// <summary>
        /// Copies the four known fields from one JSON object and ignores any other entries. Fields
        /// missing from the object keep their defaults: null Key and Value, and DateTime.MinValue
        /// dates.
        /// </summary>
        static KeyValue ParseKeyValueDict(IDictionary dict, out Error error)
        {
            KeyValue keyValue = new KeyValue();
            try
            {
                foreach (DictionaryEntry d in dict)
                {
                    if ((string)d.Key == "key")
                    {
                        keyValue.Key = (string)dict["key"];
                    }
                    else if ((string)d.Key == "value")
                    {
                        keyValue.Value = d.Value;
                    }
                    else if ((string)d.Key == "created_at")
                    {
                        // DateTime.Parse uses the current culture, and a string it cannot read
                        // throws, which turns the whole object into a null result with
                        // InvalidJson.
                        keyValue.CreatedAt = DateTime.Parse((string)dict["created_at"]);
                    }
                    else if ((string)d.Key == "updated_at")
                    {
                        keyValue.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
                    }
                }
                error = null;
                return keyValue;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }
    }
}
