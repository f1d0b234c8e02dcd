using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{

	public class GroupMessage
	{

		public enum VideoStatuses{
			NA,
			Ready,
			Removed
		}

		public enum ContentType{
			Text,
			Image,
			Video,
			In_Game,
			Sticker,
			YouTube = 100,
			ImageLink = 101,
		}
		public static readonly int TextMaxLength = 1000;
		
		public GroupMessage () {}
		public GroupMessage (User user, string text, DateTime createdAt, ContentType type){
			this.User = user;
			this.Text = text;
			CreatedAt = UpdatedAt = createdAt;
			Type = type;
		}
		
		public string Id {
			get;
			protected set;
		}
		
		public DateTime CreatedAt {
			get;
			protected set;
		}

		public DateTime UpdatedAt {
			get;
			protected set;
		}
		public string GroupId {
			get;
			protected set;
		}
		

		public ContentType Type {
			get;
			set;
		}
		
		public string Text {
			get;
			protected set;
		}

		public string ImageUrl {
			get;
			protected set;
		}

		public string ImageThumbnailUrl {
			get;
			protected set;
		}

		public Video Video {
			get;
			set;
		}

		public User User {
			get;
			protected set;
		}

		public VideoStatuses VideoStatus {
			get;
			protected set;
		}
		
		public Sticker Sticker {get; set;}

		public string YoutubeId {get; set;}
		
		public string ImageLinkUrl {get; set;}
		
		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static GroupMessage ParseJson( string json, out Error error )
		{
			GroupMessage groupMessage = null;
			try{
				var dict = (IDictionary)Util.Json.Deserialize( json );
				if(dict[Const.Param.error] != null){
					groupMessage = null;
					error = Error.ParseJson( json );
					return null;
				}
				groupMessage = ParseGroupMessageDictionary( dict, out error);
				if(error != null){
		#if DEBUG
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						Debug.LogError( json );
					}
		#endif
					return null;
				}
				return groupMessage;
			} catch(System.Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			}
		}

		/// <summary>
		/// Parses the group message dictionary.
		/// </summary>
		/// <returns>The group message dictionary.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static GroupMessage ParseGroupMessageDictionary( IDictionary dict, out Error error )
		{
			var groupMessage = new GroupMessage();
			error = null;
			try{
				if(dict.Contains( Const.Param.id )){
					groupMessage.Id = (string)dict[Const.Param.id];
				}
				if(dict.Contains( Const.Param.created_at )){
					groupMessage.CreatedAt = DateTime.Parse( (string)dict[Const.Param.created_at] );
				}
				if(dict.Contains( Const.Param.updated_at )){
					groupMessage.UpdatedAt = DateTime.Parse( (string)dict[Const.Param.updated_at] );
				}
				if(dict.Contains( Const.Param.group_id )){
					groupMessage.GroupId = (string)dict[Const.Param.group_id];
				}

				try{
					if(dict.Contains( Const.Param.type )){
						groupMessage.Type = (ContentType)Enum.Parse(typeof(ContentType), (string)dict[Const.Param.type], true);
					}
				}catch{
					groupMessage.Type = ContentType.Text;
				}
				if(dict.Contains( Const.Param.text )){
					groupMessage.Text = (string)dict[Const.Param.text];
				}
				if(dict.Contains( Const.Param.image_url )){
					groupMessage.ImageUrl = (string)dict[Const.Param.image_url];
				}
				if(dict.Contains(Const.Param.image_thumbnail_url)){
					groupMessage.ImageThumbnailUrl = (string)dict[Const.Param.image_thumbnail_url];
				}
				if(dict[Const.Param.video] != null ){
					var videoDict = (IDictionary)dict[Const.Param.video];
					groupMessage.Video = Video.ParseVideoDictionary( videoDict, out error );
				}
				if(dict[Const.Param.sticker] != null ){
					var stickerDict = (IDictionary)dict[Const.Param.sticker];
					groupMessage.Sticker = Sticker.ParseStickerDict( stickerDict, out error );
				}
				if(dict.Contains( Const.Param.video_status )){
					try{
						groupMessage.VideoStatus = (VideoStatuses)Enum.Parse( typeof(VideoStatuses), (string)dict[Const.Param.video_status], true );
					}catch{
						groupMessage.VideoStatus = VideoStatuses.NA;
					}
				}
				if(dict.Contains( Const.Param.user )){
					var m = (IDictionary)dict[Const.Param.user];
					groupMessage.User = User.ParseUserDictionary( m, out error );
				}
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			} finally {
				
			}
			return groupMessage;
		}

		/// <summary>
		/// Parses the json GroupMessage list.
		/// </summary>
		/// <returns><c>true</c>, if json GroupMessage list was parsed, <c>false</c> otherwise.</returns>
		/// <param name="json">Json.</param>
		/// <param name="groupMessages">GroupMessages.</param>
		/// <param name="meta">Meta.</param>
		/// <param name="error">Error.</param>
		public static bool ParseJsonGroupMessageList( string json, out IList<GroupMessage> groupMessages, out ListMeta meta, out Error error )
		{
			groupMessages = new List<GroupMessage>();
			try{
				var deserializedObject = Util.Json.Deserialize( json );
				IDictionary dict = null;
				IList list = null;
				meta = null;
				if(deserializedObject.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>)){
					dict = (IDictionary)deserializedObject;
					if(dict.Contains( Const.Param.meta )){
						meta = ListMeta.ParseMetaDictionary( (IDictionary)dict[Const.Param.meta], out error);
					}
					if(dict.Contains( Const.Param.messages )){
						list = (IList)dict[Const.Param.messages];
					}
				}else if(deserializedObject.GetType().GetGenericTypeDefinition() == typeof(List<>)){
					list = (IList)deserializedObject;
				}
				foreach(IDictionary d in list){
					if(d[Const.Param.error] != null){
						groupMessages.Clear();
						error = Error.ParseJson( json );
						return false;
					}
					
					var groupMessage = GroupMessage.ParseGroupMessageDictionary( d, out error);
					if(error != null){
						groupMessages.Clear();
		#if DEBUG
						if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
							Debug.LogError( json );
						}
		#endif
						return false;
					}
					groupMessages.Add( groupMessage );
				}
				error = null;
				return true;
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				meta = null;
			} finally {
				
			}
			return false;
		}
	}
}
