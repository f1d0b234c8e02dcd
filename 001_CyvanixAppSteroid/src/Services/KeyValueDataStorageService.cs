/*
 * Stores JSON-compatible values under string keys both on the server's /data endpoint and in a
 * local SQLite table kvstore(key, json, sync). Here json is the Cipher-encrypted serialized value
 * and sync marks whether the row matches the server. SetObjectForKey validates the value, writes
 * it locally with sync 0, posts it, and on success rewrites it with sync 1. Synchronize fetches
 * all server data and inserts only keys not yet present locally, GetObjectForKey reads only the
 * local file, and RemoveObjectForKey deletes on the server and then locally. Each network method
 * checks the access token first and, if it is not valid, runs ReLogIn and retries itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Models;
using UnityEngine;
using Cyvanix.AppSteroid.Util;
using System.Text;
using System.Net.Sockets;
using System.IO;

namespace Cyvanix.AppSteroid.Services
{
	public class KeyValueDataStorageService
	{
		protected FASClient client;

		public KeyValueDataStorageService(FASClient client)
		{
			this.client = client;
		}

		/// <summary>
		/// GetType below yields String, Number, Array, Hash or Invalid; it never returns Boolean,
		/// so a bool value is rejected as Invalid.
		/// </summary>
		private enum Type {
			Invalid,
			String,
			Hash,
			Array,
			Boolean,
			Number
		};

		/// <summary>
		/// Each method that opens this file under Application.persistentDataPath closes it again
		/// before returning, so no connection is held between calls.
		/// </summary>
		private static readonly string dbFilename = "FASData.db";

		/**
		 * ローカルDB と Web側の同期.
		 * 同じ値が web側とLocal はローカル存在すればOK。
		 */
		public void Synchronize(Action<Models.Error> callback) {
			// Server data is fetched first; a fetch error is passed straight to the callback and
			// the local file is not touched.
			GetAllKeyValueData((List<KeyValue> keyValueList, Models.Error error) => {
				if (error != null) {
					callback(error);
					return;
				}
				SQLiteDatabase db = new SQLiteDatabase();
				try {
					SQLiteQuery q;
					string dbPath = Path.Combine(UnityEngine.Application.persistentDataPath, dbFilename);
					db.Open(dbPath);
					q = new SQLiteQuery(db, "create table if not exists kvstore(key text, json text, sync integer);");
					q.Step();
					q.Release();
					// Keys already in the local table are skipped even if the server value
					// differs, so local rows win. Only missing keys are inserted, with sync 1
					// because they match the server.
					foreach (KeyValue kv in keyValueList) {
						if (FASConfig.Instance.logLevel <= FAS.LogLevels.Verbose ) {
							Debug.Log (kv.ToString ());
						}
						q = new SQLiteQuery(db,  "select * from kvstore where key ='" + kv.Key.Replace("'","''") + "';");
						if (q.Step()) {
							//同じkey があった場合 スルー
							q.Release ();
						}
						else {
							q.Release ();
							// The value is serialized, encrypted with the app id, and has its
							// quotes doubled so the text fits inside a SQL string literal.
							string json = Cipher.Encrypt (Json.Serialize(kv.Value), FASConfig.Instance.appId).Replace("'","''");
							string sql =  "replace into kvstore values('" + kv.Key.Replace("'","''") + "','" + json + "',1);";
							q = new SQLiteQuery(db, sql);
							q.Step();
							q.Release();
						}
					}
					db.Close();
				} catch {
					// error is the lambda's own parameter, null after a successful fetch, so the
					// callback below receives null unless a database step failed.
					error = new Error(Error.ErrorCode.AccessingLoacalDatabaseFailed,Error.ErrorCode.AccessingLoacalDatabaseFailed.ToString());
					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
						Debug.LogError ("Database error.");
					}
					if (db != null) {
						db.Close();
					}
				}
				callback(error);
				return;
			});
		}
		
		/**
		 * FAS内にある全てのデータを取得
		 */
		public void GetAllKeyValueData (Action<List<KeyValue>,Models.Error> callback) {
			GetAllKeyValueData (null, callback);
		}

		/**
		 * prifix で絞り込んだ FAS内にあるデータを取得
		 */
		public void GetAllKeyValueData (string prefix, Action<List<KeyValue>,Models.Error> callback) {
			// When the token is not valid, ReLogIn runs and, on success, the same call is made
			// again. A failed login yields an empty list with NotLogIn.
			if (client.AccessToken.IsValid () == false) {
				client.UserServece.ReLogIn ((Models.Error loginError) => {
					if (loginError == null) {
						GetAllKeyValueData (prefix, callback);
					} else {
						callback (new List<KeyValue> (), new Error(Error.ErrorCode.NotLogIn));
					}
					return;
				});
				return;
			}
			Error error = null;
			var headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);

			// A null prefix requests all data; otherwise the prefix is appended as given to the
			// query string.
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/data" + (prefix == null ? string.Empty : "?prefix=" + prefix),
				headers,
				Method.GET);
			
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				// Only 200 and 201 count as success. On any other status the callback gets an
				// empty list, not null, and an Error built from the status and body.
				if (response.Status != 200 && response.Status != 201){
					error = new Error(response.Status, response.Text);
					callback (new List<KeyValue> (), error);
				}
				else{
					List <KeyValue> pairs = KeyValue.ParseJsonKeyValueList(response.Text, out error);
					callback(pairs, error);
				}
				return;
			});
		}

		/**
		 * 存在するkey一覧を取得
		 */
		public void GetAllKeys (Action<List<string>,Models.Error> callback) {
			if (client.AccessToken.IsValid () == false) {
				client.UserServece.ReLogIn ((Models.Error loginError) => {
					if (loginError == null) {
						GetAllKeys (callback);
					} else {
						callback (new List<string> (), new Error (Error.ErrorCode.NotLogIn));
					}
					return;
				});
				return;
			}
			Error error = null;
			var headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add(FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/data/keys",
				headers,
				Method.GET);
			
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				if (response.Status != 200 && response.Status != 201){
					error = new Error(response.Status, response.Text);
					callback (new List<string> (), error);
				}
				else{
					List<string> keyList = KeyValue.ParseJsonKeyList (response.Text, out error);
					callback(keyList, error);
				}
				return;
			});
		}

		/**
		 * Key-Valueをセットする
		 */		
		public void SetObjectForKey(object value, string key, Action<List<KeyValue>,Models.Error> callback) {
			//keyValueのバリデーション
			if (GetType (value) == Type.Invalid) {
				// Validation failures hand back a null list, while network and login failures hand
				// back an empty one.
				callback (null, new Error(Error.ErrorCode.InvalidTypeOfKeyValueStore,Error.ErrorCode.InvalidTypeOfKeyValueStore.ToString()));
				return;
			}
			//keyのバリデーション
			if (key.Length > KeyValue.KeyMaxLength) {
				callback (null, new Error(Error.ErrorCode.InvalidParameters,"key : " + Error.ErrorCode.InvalidParameters));
				return;
			}
			// The local row is written with sync 0 before the request, so GetObjectForKey returns
			// the new value even if the upload fails. That row stays at 0 until a later set
			// succeeds.
			Error error = null;
			//set to local DB not synchronized
			SetObjectForKeyLocalDB(key, value, 0, out error);
			//set to web
			SetObjectForKeyWeb(value, key, (List<KeyValue> _list, Models.Error _error) => {
				if (_error == null) {
					//on success set to local DB synchronized
					SetObjectForKeyLocalDB(key, value, 1, out error);
				} 
				// A web error is reported first. Otherwise error holds the result of the sync 1
				// write, which replaced the first write's result.
				callback(_list, _error != null ? _error : error);
			});
		}
		/**
		 * Key-Value Web側
		 */
		private void SetObjectForKeyWeb(object value, string key, Action<List<KeyValue>,Models.Error> callback){
			Error error = null;
			//set to web
			if (Application.internetReachability == NetworkReachability.NotReachable) {
				// Reachability is checked before the token, so an offline device fails at once
				// without attempting ReLogIn.
				callback (null, new Error(Error.ErrorCode.NetworkNotReachable,Error.ErrorCode.NetworkNotReachable.ToString()));
				return;
			}
			if (client.AccessToken.IsValid () == false) {
				client.UserServece.ReLogIn ((Models.Error loginError) => {
					if (loginError == null) {
						SetObjectForKeyWeb (value, key, callback);
					} else {
						callback (new List<KeyValue> (), new Error(Error.ErrorCode.NotLogIn));
					}
					return;
				});
				return;
			}
			var headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);
			headers.Add (FAS.HeaderContentType, "application/json");
			headers.Add (FAS.HeaderApplicationId, FASConfig.Instance.appId);
			headers.Add(FAS.HeaderSDKVersion, FAS.PlatformAndroid + "/" + FAS.Version);
			
			Dictionary <String, object> body = new Dictionary <String, object> ();
			// The body is a one-entry object {key: value}, serialized with the same Json helper
			// used for parsing responses.
			body.Add(key,value);

			string sendText = Json.Serialize(body);
			// byte配列に変換
			byte[] postBytes = Encoding.UTF8.GetBytes(sendText);

			// This counts the UTF-8 bytes of the whole serialized body. {"score":10} is 12 bytes.
			if (postBytes.Length > KeyValue.ValueMaxBytes) {
				// An oversized body is rejected before any request is sent, and the local row
				// written by SetObjectForKey remains at sync 0.
				callback (null, new Error(Error.ErrorCode.InvalidParameters,"value : " + "too large"));
				return;
			}


			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/data",
				headers,
				Method.POST,
				postBytes
			);
			
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				if (response.Status != 200 && response.Status != 201){
					error = new Error(response.Status, response.Text);
					callback (new List<KeyValue> (), error);
				}
				else{
					List<KeyValue> returnData = KeyValue.ParseReturnData(response.Text, out error);
					callback(returnData, error);
				}
				return;				
			});
		}

		//ObjectのTypeを取得
		private Type GetType(object obj) {
			// obj.GetType() here is System.Object's method, not this overload. Only exact int and
			// float count as Number, so a double, long or bool is Invalid. Only ArrayList is an
			// Array, so a List<object> is Invalid. Any type whose full name contains "Dictionary",
			// such as Dictionary<string, object>, is a Hash.
			if (obj.GetType () == typeof(string)) {
				return Type.String;
			} else if (obj.GetType () == typeof(int) || obj.GetType () == typeof(float)) {
				return Type.Number;
			} else if (obj.GetType () == typeof(ArrayList)) {
				return Type.Array;
			} else if (obj.GetType ().ToString ().IndexOf ("Dictionary") >= 0) {
				return Type.Hash;
			} else {
				return Type.Invalid;
			}
		}

		//local DB with local SQLite
		private bool SetObjectForKeyLocalDB(string key, object obj, int sync, out Error error) {
			SQLiteDatabase db = new SQLiteDatabase();
			error = null;
			try {
				SQLiteQuery q;
				string dbPath = Path.Combine(UnityEngine.Application.persistentDataPath, dbFilename);
				db.Open(dbPath);
				string sql = "create table if not exists kvstore(key text, json text, sync integer);";
				q = new SQLiteQuery(db, sql);
				q.Step();
				q.Release();
				// One row a key, so replace overwrites it: a file that already holds a key twice keeps its newest row.
				foreach (string keySql in new string[] { "delete from kvstore where rowid not in (select max(rowid) from kvstore group by key);", "create unique index if not exists kvstore_key on kvstore(key);" }) {
					// The delete must run before the unique index is built, because SQLite will
					// not create a unique index over a column that still holds duplicates. With
					// the index in place, replace into swaps out the existing row for the key
					// instead of adding another.
					q = new SQLiteQuery(db, keySql);
					q.Step();
					q.Release();
				}
				// The value is serialized to JSON and then passed to Cipher.Encrypt with the app
				// id; GetObjectForKeyLocalDB decrypts and deserializes in the reverse order.
				string json = Cipher.Encrypt (Json.Serialize (obj), FASConfig.Instance.appId);

				//replace '試験対応
				json = json.Replace("'","''");
				key = key.Replace("'","''");
				// sync goes in as an integer literal: 0 for a value only stored locally, 1 once it
				// matches the server.
				sql =  "replace into kvstore values('" + key + "','" + json + "'," + sync.ToString() + ");";
				q = new SQLiteQuery(db, sql);
				q.Step();
				q.Release();
				db.Close();
			} catch {
				error = new Error(Error.ErrorCode.AccessingLoacalDatabaseFailed,Error.ErrorCode.AccessingLoacalDatabaseFailed.ToString());
				if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
					Debug.LogError ("Database error.");
				}
				if (db != null) {
					db.Close();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Unlike the writers, this does not create the table, so reading before any write, or
		/// after DeleteLocalDB, fails in the select and lands in the catch. A missing key and a
		/// database failure both report AccessingLoacalDatabaseFailed with a null value.
		/// </summary>
		private object GetObjectForKeyLocalDB(string key, out Error error) {
			SQLiteDatabase db = new SQLiteDatabase();
			//init
			error = null;
			try {
				SQLiteQuery q;
				string dbPath = Path.Combine(UnityEngine.Application.persistentDataPath, dbFilename);
				db.Open(dbPath);
				//replace '試験対応
				key = key.Replace("'","''");
				q = new SQLiteQuery(db,  "select * from kvstore where key ='" + key + "';");
				if (q.Step()) {
					//replace '試験対応
					string json =  q.GetString("json").Replace("''","'");
					string jsonD = Cipher.Decrypt (json, FASConfig.Instance.appId);
					q.Release ();
					db.Close ();
					return Json.Deserialize(jsonD);
				} else {
					q.Release ();
					db.Close ();
					error = new Error(Error.ErrorCode.AccessingLoacalDatabaseFailed,Error.ErrorCode.AccessingLoacalDatabaseFailed.ToString());
					return null;
				}
				
			} catch {
				error = new Error(Error.ErrorCode.AccessingLoacalDatabaseFailed,Error.ErrorCode.AccessingLoacalDatabaseFailed.ToString());
				if (db != null) {
					db.Close();
				}
				return null;
			}
		}

		private bool RemoveObjectForKeyLocalDB(string key, out Error error) {
			SQLiteDatabase db = new SQLiteDatabase();
			//init
			error = null;
			
			try {
				SQLiteQuery q;
				string dbPath = Path.Combine(UnityEngine.Application.persistentDataPath, dbFilename);
				db.Open(dbPath);
				// Deleting a key that has no row is not an error; the method still returns true.
				string sql = "delete from kvstore where key ='" + key.Replace("'","''") + "';";
				q = new SQLiteQuery(db, sql);
				q.Step();
				q.Release();
				db.Close();
			} catch {
				error = new Error(Error.ErrorCode.AccessingLoacalDatabaseFailed,Error.ErrorCode.AccessingLoacalDatabaseFailed.ToString());
				if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
					Debug.LogError ("Database error.");
				}
				if (db != null) {
					db.Close();
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Removes the whole cache file, including rows still at sync 0. The writers recreate the
		/// table on their next call.
		/// </summary>
		public static void DeleteLocalDB() {
			string dbPath = Path.Combine(UnityEngine.Application.persistentDataPath, dbFilename);
			if ( File.Exists(dbPath)) {
				File.Delete(dbPath);
			}
		}
		
		/**
		 * keyを指定して取得 local Only
		 */
		public void GetObjectForKey(string key,  Action<object,Models.Error> callback) {
			// Reads only the local file and calls back synchronously, so values set on the server
			// elsewhere are not seen until Synchronize stores them.
			Error error = null;
			object val = GetObjectForKeyLocalDB (key, out error);
			callback (val, error);
		}


		public List<string> AllKeys () {
			return null;
		}
		
		/**
	 	 * keyを指定して削除します
	 	 */
		public void RemoveObjectForKey(string key,  Action<Models.Error> callback) {
			if (client.AccessToken.IsValid () == false) {
				client.UserServece.ReLogIn ((Models.Error loginError) => {
					if (loginError == null) {
						RemoveObjectForKey (key, callback);
					} else {
						callback (new Error(Error.ErrorCode.NotLogIn));
					}
					return;
				});
				return;
			}
			Error error = null;
			var headers = new Dictionary<string, string>();
			headers.Add(FAS.ReqestHeaderFieldAccept, FAS.HeaderAcceptMediaType);
			headers.Add(FAS.HeaderSessionToken, client.AccessToken.Token);

			WWWForm formData = new WWWForm ();
			// The request is sent as POST with a _method=delete form field rather than as an HTTP
			// DELETE.
			formData.AddField("_method", "delete");

			WWWRequest request = new WWWRequest (FAS.SchemeHttps + "://" + FAS.Host + "/data/key/" + key,
				headers,
				Method.POST,
				formData.data);
			
			FAS.Instance.WWWRunner.DoRequest(request, (WWWRequest response) => {
				// 404 counts as success along with 200, so a key already gone on the server is
				// still removed from the local file. Any other status leaves the local row in
				// place.
				if (response.Status != 200 && response.Status != 404){
					error = new Error(response.Status, response.Text);
					callback (error);
				}
				else{
					RemoveObjectForKeyLocalDB(key, out error);
					callback(error);
				}
				return;				
			});
		}
	}
}
