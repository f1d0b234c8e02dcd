/*
 * Maps forum comment JSON from the service onto Comment objects and reports failures through an
 * out Error instead of throwing. ParseJson and ParseJsonCommentList deserialize text with
 * Json.Deserialize and hand each object to ParseJsonDictionary. That method copies known keys,
 * converts timestamps and counters, and delegates nested video, user and app objects to their own
 * parsers. Any exception during parsing becomes an InvalidJson error with a null result, and list
 * parsing discards everything already parsed when one element fails. CreateTimeSpan and
 * UpdateTimeSpan then measure age against the local clock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models {
    ///<summary>
    /// コメントクラス
    ///</summary>
    public class Comment {
        #region クラス定数
        ///<summary>
        /// テキスト最大数
        ///</summary>
        public static readonly int TextMaxLength = 1000;
        #endregion

        #region プロパティ
        ///<summary>
        /// Id
        ///</summary>
        public string Id {
            get;
            set;
        }
        ///<summary>
        /// テキスト
        ///</summary>
        public string Text {
            get;
            set;
        }
        ///<summary>
        /// コメント作成時ののサムネイル画像URL
        ///</summary>
        public string ImageUrl{ get; protected set; }
        ///<summary>
        /// コメント作成時のサムネイル画像 Thumnail URL
        ///</summary>
        public string ImageThumbnailUrl{ get; protected set; }
        ///<summary>
        /// ビデオ
        ///</summary>
        public Video Video {
            get;
            set;
        }
        ///<summary>
        /// 作成日時
        ///</summary>
        public DateTime CreatedAt {
            get;
            set;
        }
        ///<summary>
        /// 更新日時
        ///</summary>
        public DateTime UpdateAt {
            get;
            set;
        }
        ///<summary>
        /// いいね
        ///</summary>
        public bool Like {
            get;
            set;
        }
        ///<summary>
        /// いいね数
        ///</summary>
        public uint LikeCount {
            get;
            set;
        }
        ///<summary>
        /// threadId
        ///</summary>
        public string ThreadId { get; protected set; }
        ///<summary>
        /// ユーザ
        ///</summary>
        public User User {
            get;
            set;
        }

        /// <summary>
        /// Server state of an attached video; parsing matches names case-insensitively and falls
        /// back to NA for any value it cannot map.
        /// </summary>
        public enum VideoStatus{
            NA,
            Ready,
            Removed,
        }
        public VideoStatus VideoState { get; protected set; }
        /// <summary>
        /// Stays null unless the payload carries a non-null order value.
        /// </summary>
        public uint? Order{ get; set; }
        public App App{ get; set; }
        #endregion

        #region コンストラクタ
        ///<summary>
        /// コンストラクタ
        ///</summary>
        public Comment() { }
        #endregion

        #region

        /// <summary>
        /// Every key except video_status is read with the non-generic indexer and checked against
        /// null, so a missing key and an explicit JSON null both leave the property at its default.
        /// </summary>
        public static Comment ParseJsonDictionary(IDictionary dict, out Error error)
        {
            Comment comment;

            try {
                error = null;
                comment = new Comment();
                IDictionary userDict;
                IDictionary videoDict;
                IDictionary appDict;
                if (dict[ "id" ] != null) {
                    comment.Id = (string)dict[ "id" ];
                }
                if (dict[ "text" ] != null)
                {
                    comment.Text = (string)dict[ "text" ];
                }
                if (dict[ "created_at" ] != null)
                {
                    // DateTime.Parse throws on a malformed timestamp, which drops the whole
                    // comment into the InvalidJson branch below.
                    comment.CreatedAt = DateTime.Parse((string)dict[ "created_at" ]);
                }
                if (dict[ "updated_at" ] != null)
                {
                    comment.UpdateAt = DateTime.Parse((string)dict[ "updated_at" ]);
                }
                if (dict[ "thread_id" ] != null)
                {
                    comment.ThreadId = (string)dict[ "thread_id" ];
                }
                if (dict[ "likes_count" ] != null)
                {
                    // The unbox requires the deserializer to have produced an Int64, so a
                    // fractional number fails the cast and with it the comment. The narrowing to
                    // uint is unchecked, so a count of -1 becomes 4294967295.
                    comment.LikeCount = (uint)((Int64)dict[ "likes_count" ]);
                }
                if(dict["order"] != null)
                {
                    comment.Order = (uint)((Int64)dict["order"]);
                }
                if( dict[ "like" ] != null )
                {
                    comment.Like = (bool)dict[ "like" ];
                }
                if( dict[ "image_url" ] != null ){
                    comment.ImageUrl = dict[ "image_url" ].ToString();
                }
                if( dict[ "image_thumbnail_url" ] != null ){
                    comment.ImageThumbnailUrl = dict[ "image_thumbnail_url" ].ToString();
                }
                if (dict["video"] != null)
                {
                    videoDict = (IDictionary)dict[ "video" ];
                    comment.Video = Video.ParseVideoDictionary(videoDict, out error);
                }
                // Unlike the other keys this uses Contains. A present but null value makes
                // Enum.Parse throw, which the inner catch maps to NA, so the video status alone
                // never fails a comment.
                if (dict.Contains("video_status")){
                    try{
                        comment.VideoState = (VideoStatus)Enum.Parse( typeof(VideoStatus), (string)dict["video_status"], true );

                    }catch{
                        comment.VideoState = VideoStatus.NA;
                    }
                }
                if (dict["user"] != null)
                {
                    userDict = (IDictionary)dict[ "user" ];
                    comment.User = User.ParseUserDictionary(userDict, out error);
                }
                if( dict["app"] != null){
                    appDict = (IDictionary)dict["app"];
                    comment.App = App.ParseAdAppDict(appDict, out error);
                }
                return comment;
            }
            catch (Exception ex)
            {
                // Any cast or parse failure above ends here: callers receive null and an
                // InvalidJson error wrapping the exception.
                error = new Error(Error.ErrorCode.InvalidJson, ex);
                return null;
            }
        }

        /// <summary>
        /// Parses one comment from raw JSON text. When the dictionary parser reports an error, the
        /// raw text is logged at Error level or more verbose and null is returned.
        /// </summary>
        public static Comment ParseJson(string json, out Error error)
        {
            try {
                var dict = (IDictionary)Json.Deserialize(json);
                error = null;
                Comment info = ParseJsonDictionary(dict, out error);

                if (error != null) {
                    if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                        Debug.LogError(json);
                    return null;
                } else {
                    return info;
                }
            } catch(Exception ex) {
                error = new Error(Error.ErrorCode.InvalidJson, ex);
                return null;
            }
        }

        /// <summary>
        /// Accepts either an object holding optional meta and comments keys or a bare array of
        /// comments. The out list is created first and cleared on every failure path, so callers
        /// get an empty list rather than null.
        /// </summary>
        public static bool ParseJsonCommentList(string json, out IList<Comment> comments, out ListMeta meta, out Error error){
            comments = new List<Comment>();

            try{
                var deserializeObj = Json.Deserialize(json);
                IDictionary dict = null;
                IList list = null;
                meta = null;

                // GetGenericTypeDefinition throws for a non-generic result such as a string or a
                // number, and the outer catch reports that as InvalidJson.
                var jsonType = deserializeObj.GetType().GetGenericTypeDefinition();
                if (jsonType == typeof(Dictionary<,>)) {
                    dict = (IDictionary)deserializeObj;
                    if (dict.Contains("meta"))
                    {
                        meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
                    }
                    if (dict.Contains("comments"))
                    {
                        list = (IList)dict["comments"];
                    }

                }else if (jsonType == typeof(List<>)){
                    list = (IList)deserializeObj;
                }

                error = null;
                // If the payload had no comments array, list is still null here and the loop
                // throws into the catch, yielding InvalidJson.
                foreach( IDictionary comment in list )
                {
                    // An element carrying an error key aborts the whole list and builds the error
                    // from the full response text, not from that element.
                    if(comment["error"] != null) {
                        comments.Clear();
                        error = Error.ParseJson(json);
                        return false;
                    }
                    Comment info = ParseJsonDictionary(comment, out error);
                    if (error != null) {
                        comments.Clear();
                        if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                            Debug.LogError(json);
                        return false;
                    }
                    comments.Add(info);
                }

                return true;
            } catch (Exception ex) {
                comments.Clear();
                error = new Error(Error.ErrorCode.InvalidJson, ex);
                meta = null;
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Elapsed time since creation, measured against local DateTime.Now; a comment created at
        /// 10:00 and read at 10:05 gives five minutes. An unset CreatedAt stays DateTime.MinValue,
        /// which gives a very large span.
        /// </summary>
        public TimeSpan CreateTimeSpan()
        {
            return DateTime.Now.Subtract(CreatedAt);
        }

        /// <summary>
        /// Same measurement against UpdateAt, which ParseJsonDictionary fills from updated_at.
        /// </summary>
        public TimeSpan UpdateTimeSpan()
        {
            return DateTime.Now.Subtract(UpdateAt);
        }
    }

}
