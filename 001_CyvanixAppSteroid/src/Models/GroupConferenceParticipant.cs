using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{

	public class GroupConferenceParticipant
	{

		public string Id { get; protected set; }

		public string Name { get; protected set; }

		public string GroupId { get; protected set; }

		public DateTime CreatedAt { get; protected set; }

		public GroupConferenceParticipant()
		{
		}

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static GroupConferenceParticipant ParseJson( string json, out Error error )
		{
			GroupConferenceParticipant GroupConference = null;
			try{
				var dict = (IDictionary)Util.Json.Deserialize( json );
				if(dict[Const.Param.error] != null){
					GroupConference = null;
					error = Error.ParseJson( json );
					return null;
				}
				GroupConference = ParseGroupConferenceParticipantDictionary( dict, out error);
				if(error != null){
		#if DEBUG
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						Debug.LogError( json );
					}
		#endif
					return null;
				}
				return GroupConference;
			} catch(System.Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			}
		}

		/// <summary>
		/// Parses the group conference participant dictionary.
		/// </summary>
		/// <returns>The group conference participant dictionary.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static GroupConferenceParticipant ParseGroupConferenceParticipantDictionary( IDictionary dict, out Error error )
		{
			var gpc = new GroupConferenceParticipant();
			try{
				gpc.Id = (string)dict[Const.Param.id];
				if(dict.Contains( Const.Param.name )){
					gpc.Name = ((string)dict[Const.Param.name]).Replace("\n", string.Empty);
				}
				gpc.GroupId = (string)dict[Const.Param.group_id];
				gpc.CreatedAt = DateTime.Parse( (string)dict[Const.Param.created_at] );
				error = null;
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			} finally {
				
			}
			return gpc;
		}

		/// <summary>
		/// Parses the json GroupConference list.
		/// </summary>
		/// <returns><c>true</c>, if json GroupConference list was parsed, <c>false</c> otherwise.</returns>
		/// <param name="json">Json.</param>
		/// <param name="participants">Participants.</param>
		/// <param name="meta">Meta.</param>
		/// <param name="error">Error.</param>
		public static bool ParseJsonGroupConferenceParticipantList( string json, out IList<GroupConferenceParticipant> participants, out ListMeta meta, out Error error )
		{
			participants = new List<GroupConferenceParticipant>();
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
					if(dict.Contains( Const.Param.participants )){
						list = (IList)dict[Const.Param.participants];
					}
				}else if(deserializedObject.GetType().GetGenericTypeDefinition() == typeof(List<>)){
					list = (IList)deserializedObject;
				}
				foreach(IDictionary d in list){
					if(d[Const.Param.error] != null){
						participants.Clear();
						error = Error.ParseJson( json );
						return false;
					}
					
					var gpc = GroupConferenceParticipant.ParseGroupConferenceParticipantDictionary( d, out error);
					if(error != null){
						participants.Clear();
		#if DEBUG
						if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
							Debug.LogError( json );
						}
		#endif
						return false;
					}
					participants.Add( gpc );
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
