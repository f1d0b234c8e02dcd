using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{

	public class GroupConference
	{

		public string GroupId { get; protected set; }

		public string UserId { get; protected set; }

		public DateTime CreatedAt { get; protected set; }

		public GroupConference()
		{
		}

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static GroupConference ParseJson( string json, out Error error )
		{
			GroupConference GroupConference = null;
			try{
				var dict = (IDictionary)Util.Json.Deserialize( json );
				if(dict[Const.Param.error] != null){
					GroupConference = null;
					error = Error.ParseJson( json );
					return null;
				}
				GroupConference = ParseGroupConferenceDictionary( dict, out error);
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
		/// Parses the GroupConference dictionary.
		/// </summary>
		/// <returns>The GroupConference dictionary.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static GroupConference ParseGroupConferenceDictionary( IDictionary dict, out Error error )
		{
			var GroupConference = new GroupConference();
			try{
				if(dict.Contains( Const.Param.group_id )){
					GroupConference.GroupId = (string)dict[Const.Param.group_id];
				}
				if(dict.Contains( Const.Param.user_id )){
					GroupConference.UserId = (string)dict[Const.Param.user_id];
				}
				if(dict.Contains( Const.Param.created_at )){
					GroupConference.CreatedAt = DateTime.Parse( (string)dict[Const.Param.created_at] );
				}
				error = null;
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			} finally {
				
			}
			return GroupConference;
		}
		
	}
}
