/*
 * Parses the list of deleted forum resources the service returns, where each entry gives a
 * resource type string, its id and the deletion time. ParseJsonDeletedResourceList expects an
 * object with optional meta and resources keys and passes every entry to
 * ParseDeletedResourceDictionary. A failing entry, or an error key in any entry, empties the list
 * and returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models {
    ///<summary>
    /// 削除されたCommentクラス．
    ///</summary>
    public class DeletedResource {

        #region クラス定数
        /// <summary>
        /// Known values of Type; compare a parsed Type against these to tell a deleted thread from
        /// a deleted comment.
        /// </summary>
        public static readonly string ResourceForumThread = "forum/thread";
        public static readonly string ResourceForumComment = "forum/comment";
        #endregion

        #region プロパティ
        ///<summary>
        /// リソースタイプ
        ///</summary>
        public string Type { get; protected set; }
        ///<summary>
        /// リソースID
        ///</summary>
        public string Id { get; protected set; }
        ///<summary>
        /// 削除時間
        ///</summary>
        public DateTime DeletedAt { get; protected set; }
        #endregion

        #region コンストラクタ
        ///<summary>
        /// コンストラクタ
        ///</summary>
        public DeletedResource() { }
        #endregion

        #region パース
        #region DeletedResource Json
        ///<summary>
        /// Jsonからハッシュのリストに変換する
        ///</summary>
        ///<param name="json">変換するJson</param>
        ///<param name="deletedResources">削除リソースリスト</param>
        ///<param name="meta">Meta</param>
        ///<param name="error">エラー</param>
        ///<returns>変換後のハッシュのリスト</returns>
        ///==Exception
        /// InvalidJson : Json.DeserializeでのJsonからハッシュの変換に失敗したとき
        ///==
        public static bool ParseJsonDeletedResourceList( string json, out IList<DeletedResource> deletedResources, out ListMeta meta, out Error error ) {
            // The list and meta are set before the try, so every return path leaves them assigned;
            // on failure the list is empty and meta is null.
            deletedResources = new List<DeletedResource>();
            IList list = null;
            meta = null;
            try {
                // The cast requires a top-level object; a bare array throws here and is reported
                // as InvalidJson.
                IDictionary dict = (IDictionary)Json.Deserialize( json );
                if( dict.Contains( "meta" ) ) {
                    meta = ListMeta.ParseMetaDictionary( (IDictionary)dict[ "meta" ], out error );
                }
                if( dict.Contains( "resources" ) ) {
                    list = (IList)dict[ "resources" ];
                }

                // Without a resources key, list stays null and this loop throws into the catch, so
                // such a response counts as invalid.
                foreach( IDictionary deletedResourcesDict in list ) {
                    if( deletedResourcesDict[ "error" ] != null ) {
                        deletedResources.Clear();
                        error = Error.ParseJson( json );
                        return false;
                    }
                    DeletedResource result = ParseDeletedResourceDictionary( deletedResourcesDict, out error );
                    if( error != null ) {
                        deletedResources.Clear();
                        return false;
                    }
                    deletedResources.Add( result );
                }
                error = null;
                return true;
            } catch( Exception ex ) {
                error = new Error( Error.ErrorCode.InvalidJson, ex );
                meta = null;
                return false;
            }
        }

        ///<summary>
        /// Jsonからハッシュに変換する
        ///</summary>
        ///<param name="dictionary">ディクショナリ</param>
        ///<returns>変換後のハッシュ</returns>
        ///==Exception
        /// InvalidJson : ハッシュの変換に失敗したとき
        ///==
        public static DeletedResource ParseDeletedResourceDictionary( IDictionary dictionary, out Error error ) {
            // Absent keys leave Type and Id null and DeletedAt at DateTime.MinValue; only a failed
            // cast or timestamp parse produces an error.
            DeletedResource deletedResource = new DeletedResource();
            error = null;
            try {
                if( dictionary.Contains( "resource_type" ) ) {
                    deletedResource.Type = (string)dictionary[ "resource_type" ];
                }
                if( dictionary.Contains( "resource_id" ) ) {
                    deletedResource.Id = (string)dictionary[ "resource_id" ];
                }
                if( dictionary.Contains( "deleted_at" ) ) {
                    deletedResource.DeletedAt = DateTime.Parse( (string)dictionary[ "deleted_at" ] );
                }
            } catch( Exception ex ) {
                error = new Error( Error.ErrorCode.InvalidJson, ex );
                return null;
            }
            return deletedResource;
        }

        #endregion
        #endregion
    }
}
