using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{

	public class Member
	{

		public string Id { get; protected set; }

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static Member ParseJson( string json, out Error error )
		{
			try{
				var dict = (IDictionary)Util.Json.Deserialize( json );
				if(dict[Const.Param.error] != null){
					error = Error.ParseJson( json );
					return null;
				}
				return ParseMemberDictionary( dict, out error);
			} catch(System.Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			}
		}

		/// <summary>
		/// Parses the member dictionary.
		/// </summary>
		/// <returns>The member dictionary.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static Member ParseMemberDictionary( IDictionary dict, out Error error )
		{
			var member = new Member();
			try{
				member.Id = (string)dict[Const.Param.id];
				error = null;
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			}
			return member;
		}

		/// <summary>
		/// Parses the json member list.
		/// </summary>
		/// <returns><c>true</c>, if json member list was parsed, <c>false</c> otherwise.</returns>
		/// <param name="json">Json.</param>
		/// <param name="members">Members.</param>
		/// <param name="meta">Meta.</param>
		/// <param name="error">Error.</param>
		public static bool ParseJsonMemberList( string json, out IList<Member> members, out ListMeta meta, out Error error )
		{
			members = new List<Member>();
			meta = null;
			try{
				var deserializedObject = Util.Json.Deserialize( json );
				IList list = null;
				if(deserializedObject.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>)){
					var dict = (IDictionary)deserializedObject;
					if(dict.Contains( Const.Param.meta )){
						meta = ListMeta.ParseMetaDictionary( (IDictionary)dict[Const.Param.meta], out error);
					}
					if(dict.Contains( Const.Param.members )){
						list = (IList)dict[Const.Param.members];
					}
				}else if(deserializedObject.GetType().GetGenericTypeDefinition() == typeof(List<>)){
					list = (IList)deserializedObject;
				}
				foreach(IDictionary d in list){
					if(d[Const.Param.error] != null){
						members.Clear();
						error = Error.ParseJson( json );
						return false;
					}
					var member = ParseMemberDictionary( d, out error);
					if(error != null){
						members.Clear();
						return false;
					}
					members.Add( member );
				}
				error = null;
				return true;
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				meta = null;
			}
			return false;
		}
	}
}
