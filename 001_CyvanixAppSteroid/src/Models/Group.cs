using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{

	public class Group
	{
		public static readonly int NameMaxLength = 255;
		public static readonly int MemberMaxCount = 100;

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
		
		public bool Subscribed {
			get;
			protected set;
		}

		public string Name {
			get;
			set;
		}

		public uint MembersCount {
			get;
			set;
		}

		private IList<Member> members = new List<Member>();
		public IList<Member> Members {
			get { return members; }
			set { members = value; }
		}
		
		public bool Pair {
			get;
			protected set;
		}
		
		
		public GroupMessage LatestMessage {get;set;}
		public IList<Member> MessageMembers {get; protected set;}
		public string LastReadMessageId {get; set;}
		public bool Hidden {get; protected set;}

		public Group()
		{
		}

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static Group ParseJson( string json, out Error error )
		{
			Group group = null;
			try{
				var dict = (IDictionary)Util.Json.Deserialize( json );
				if(dict.Contains( Const.Param.error )){
					group = null;
					error = Error.ParseJson( json );
					return null;
				}
				group = Group.ParseGroupDictionary( dict, out error);
				if(error != null){
		#if DEBUG
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						Debug.LogError( json );
					}
		#endif
					return null;
				}
				return group;
			} catch(System.Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			}
		}

		public static Group ParseGroupDictionary( IDictionary dict, out Error error )
		{
			var group = new Group();
			try{
				if(dict.Contains( Const.Param.pair )){
					group.Pair = (bool)dict[Const.Param.pair];
				}
				if(dict.Contains( Const.Param.hidden )){
					group.Hidden = (bool)dict[Const.Param.hidden];
				}
				if(dict.Contains( Const.Param.id )){
					group.Id = (string)dict[Const.Param.id];
				}
				if(dict.Contains( Const.Param.created_at )){
					group.CreatedAt = DateTime.Parse( (string)dict[Const.Param.created_at] );
				}
				if(dict.Contains( Const.Param.updated_at )){
					group.UpdatedAt = DateTime.Parse( (string)dict[Const.Param.updated_at] );
				}
				if(dict.Contains( Const.Param.subscribed )){
					group.Subscribed = (bool)dict[Const.Param.subscribed];
				}
				if(dict.Contains( Const.Param.name )){
					group.Name = (string)dict[Const.Param.name];
				}
				if(dict.Contains( Const.Param.members_count )){
					group.MembersCount = (uint)(long)dict[Const.Param.members_count];
				}
				if(dict.Contains( Const.Param.latest_message )){
					group.LatestMessage = GroupMessage.ParseGroupMessageDictionary( (IDictionary)dict[Const.Param.latest_message], out error);
				}
				if (dict.Contains(Const.Param.last_read_message_id)){
					group.LastReadMessageId = (string)dict[Const.Param.last_read_message_id];
				}
				
				
				group.MessageMembers = new List<Member>();
				if(dict.Contains( Const.Param.members )){
					if(dict.Contains(Const.Param.members)){
						var members = (IList)dict[Const.Param.members];
						foreach(IDictionary d in members){
							Member member = Member.ParseMemberDictionary(d, out error);
							if(error == null){
								group.MessageMembers.Add(member);
							}
						}
					}
				}
				error = null;
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
				return null;
			} finally {
				
			}
			return group;
		}

		public static bool ParseJsonGroupList( string json, out IList<Group> groups, out ListMeta meta, out Error error )
		{
			groups = new List<Group>();
			meta = null;
			try{
				var deserializedObject = Util.Json.Deserialize( json );
				IDictionary dict = null;
				IList list = null;
				var baseType = deserializedObject.GetType().GetGenericTypeDefinition();
				if(baseType == typeof(Dictionary<,>)){
					dict = (IDictionary)deserializedObject;
					if(dict.Contains( Const.Param.meta )){
						meta = ListMeta.ParseMetaDictionary( (IDictionary)dict[Const.Param.meta], out error);
					}
					if(dict.Contains( Const.Param.groups )){
						list = (IList)dict[Const.Param.groups];
					}
				}else if(baseType == typeof(List<>)){
					list = (IList)deserializedObject;
				}
				foreach(IDictionary d in list){
					if(d.Contains( Const.Param.error )){
						groups.Clear();
						error = Error.ParseJson( json );
						return false;
					}
					
					var group = Group.ParseGroupDictionary( d, out error);
					if(error != null){
						groups.Clear();
						return false;
					}
					groups.Add( group );
				}
				error = null;
				return true;
			} catch(Exception e){
				error = new Error( Error.ErrorCode.InvalidJson, e );
			} finally {
				
			}
			return false;
		}
		
		public void FetchMembers(System.Action<Error> callback)
		{
			if(Members == null){
				Members = new List<Member>();
			}
			
			GetGroupMemberList(1, callback);
		}
		
		/// <summary>
		/// Gets the group member list.
		/// </summary>
		/// <returns>The group member list.</returns>
		/// <param name="page">Page.</param>
		private void GetGroupMemberList(uint page, System.Action<Error> callback){
			FASGroup.GetGroupMemberList(Id, page, (IList<Member> members, ListMeta meta, Error error) =>{
				if(error == null){
					foreach(Member member in members){
						Addmember(member);
					}
					if(meta.NextPage != null){
						GetGroupMemberList((uint)meta.NextPage, callback);
					}else{
						callback(error);
					}
				}else{
					callback(error);
				}
			});
		}
		
		/// <summary>
		/// Addmember the specified member.
		/// </summary>
		/// <returns>The member.</returns>
		/// <param name="member">Member.</param>
		private void Addmember(Member member)
		{
			var foundFlg = false;
			foreach(Member _member in Members){
				if(member.Id == _member.Id ){
					foundFlg = true;
					break;
				}
			}
			if(foundFlg == false){
				Members.Add(member);
			}
		}
		
	}
}
