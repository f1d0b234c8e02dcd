/*
 * Stores string key/value pairs in a SQLite database file under FAS.persistentDataPath, doing
 * every write, read and delete on a new background thread. All three operations take lockDataBase,
 * so they run one at a time, in the order their threads win the lock rather than the order of the
 * calls. Reads hand their result to FAS.Instance.SetCallbackStringDictionary instead of invoking
 * the callback directly. Keys and values are URL-escaped before they are stored and unescaped when
 * read.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Cyvanix.AppSteroid.Util
{
    /// <summary>
    /// Text caching interface
    /// </summary>
    public  class TextCache
    {
        public static bool dbProcessing = false;

        private static readonly string textDatabaseFileName = "FASTextCacheDB.db";
        /// <summary>
        /// Public and static, so code outside this class can take the same lock.
        /// </summary>
        public static object lockDataBase = new object();

        /// <summary>
        /// Sets the string.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        public static void SetString(string key, string value)
        {
            // Returns at once; the write happens later, so a GetString started right after may run
            // first and miss it.
            new Thread(()=>{
                lock (lockDataBase)
                {
                    SQLiteDatabase db = new SQLiteDatabase();
                    try
                    {
                        var path = Path.Combine(FAS.persistentDataPath, textDatabaseFileName);
                        db.Open(path);
                        // The table is created lazily by the first write; a read before then fails
                        // and yields an empty string.
                        var query = "create table if not exists TextCache(keyString text primary key, valueString text);";
                        SQLiteQuery q = new SQLiteQuery(db, query);
                        q.Step();
                        q.Release();
                        // The key is URL-escaped first and its single quotes doubled second, to
                        // fit inside the quoted SQL literal. GetString applies the same two steps
                        // so that lookups match stored rows.
                        key = WWW.EscapeURL(key);
                        key = key.Replace("'", "''");
                        value = WWW.EscapeURL(value);
                        value = value.Replace("'", "''");
                        // keyString is the primary key, so REPLACE overwrites an existing value
                        // for the same key.
                        query = "REPLACE INTO TextCache (keyString, valueString) VALUES('" + key + "','" + value + "');";
                        q = new SQLiteQuery(db, query);
                        q.Step();
                        q.Release();
                        db.Close();
                    }
                    catch (Exception ex)
                    {
                        if (db != null)
                        {
                            db.Close();
                        }
                        Debug.LogException(ex);
                    }
                    // The sleep happens while the lock is still held, so each operation blocks the
                    // others for at least 100 ms.
                    Thread.Sleep(100);
                }
            }).Start();
        }
        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="callback">Callback receiving the string.</param>
        public static void GetString(string key, System.Action<string> callback)
        {
            new Thread(()=>{
                lock(lockDataBase)
                {
                    var path = Path.Combine(FAS.persistentDataPath, textDatabaseFileName);
                    // A missing database file yields an empty string; leaving the lock block on
                    // return releases the lock.
                    if (File.Exists(path) == false)
                    {
                        FAS.Instance.SetCallbackStringDictionary(callback, string.Empty);
                        return;
                    }
                    SQLiteDatabase db = new SQLiteDatabase();
                    try
                    {
                        db.Open(path);
                        key = WWW.EscapeURL(key);
                        key = key.Replace("'", "''");
                        SQLiteQuery q = new SQLiteQuery(db, "select * from TextCache where keyString = '" + key + "';");
                        q.Step();
                        var text = q.GetString("valueString");
                        q.Release();
                        db.Close();
                        // UnEscapeURL reverses the escaping applied by SetString.
                        FAS.Instance.SetCallbackStringDictionary(callback, WWW.UnEscapeURL(text));
                    }
                    catch
                    {
                        if (db != null)
                        {
                            db.Close();
                        }
                        // Any failure, including opening the database or running the query, is
                        // reported to the callback as an empty string.
                        FAS.Instance.SetCallbackStringDictionary(callback, string.Empty);
                    }
                    Thread.Sleep(100);
                }
            }).Start();
        }

        /// <summary>
        /// The delete delegate is built on the first Clear and reused; each call still starts its
        /// own thread.
        /// </summary>
        private static ThreadStart pg;
        public static void Clear()
        {
            if (pg == null)
            {
                pg = ()=>
                {
                    lock (lockDataBase)
                    {
                        var path = Path.Combine(FAS.persistentDataPath, textDatabaseFileName);
                        if (File.Exists(path))
                        {
                            // Deleting the file also removes the table, which the next SetString
                            // recreates.
                            File.Delete(path);
                        }
                        Thread.Sleep(100);
                    }
                };
            }
            new Thread(pg).Start();
        }
    }
}
