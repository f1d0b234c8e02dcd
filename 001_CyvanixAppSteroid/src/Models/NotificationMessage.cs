/*
 * Turns a version 0.2 push-notification payload into a NotificationMessage. The payload carries a
 * "meta" block with action, resource and id, and an "object" block with the content. The resource
 * string decides which model parser turns that object into the typed value stored in Object.
 * ParseJsonV02 parses the raw text and hands the dictionary to ParseNotificationMessageDictV02,
 * which does the work. Failures come back through the out Error with a null result, so callers
 * check both.
 */
using UnityEngine;
using System;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Util;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Services;

namespace Cyvanix.AppSteroid.Models
{
  public class NotificationMessage
  {
    public string Version { get; protected set; }
    public string Resource { get; protected set; }
    public string Action { get; protected set; }
    public string Id { get; protected set; }
    public object Object { get; protected set; }

    public static readonly string ResourceForumComment                 = "forum/comment";
    public static readonly string ResourceForumThreadOfficial          = "forum/thread/official";
    public static readonly string ResourceGroupMessageImage             = "group/message/image";
    public static readonly string ResourceGroupMessageText              = "group/message/text";
    public static readonly string ResourceGroupMessageSticker           = "group/message/sticker";
    public static readonly string ResourceGroupMessageVideo             = "group/message/video";
    public static readonly string ResourceGroupMessageInGame            = "group/message/in_game";
    public static readonly string ResourceDeveloperDirectMessage        = "developer/direct_message";
    public static readonly string ResourceGroupConference               = "group/conference";
    public static readonly string ResourceGroupConferencePaticipant     = "group/conference/participant";
    public static readonly string ResourceUserFriendshipRequest         = "user/friendship/request";
    public static readonly string ResourceMatchMakingMatch              = "match_making/match";
    public static readonly string ResourceMatchMakingContext            = "match_making/context";
    public static readonly string ResourceMatchMakingInvitation         = "match_making/invitation";
    public static readonly string ResourceCustomMessage                 = "custom_message";

    public static readonly string ActionCreated                         = "created";
    public static readonly string ActionUpdated                         = "updated";

    /// <summary>
    /// The raw JSON is written to the Unity log only when the configured log level is Verbose or
    /// lower. Any exception from deserializing or casting becomes an InvalidJson error.
    /// </summary>
    public static NotificationMessage ParseJsonV02(string json, out Error error)
    {
      try{
        if(FASConfig.Instance.logLevel <= FAS.LogLevels.Verbose){
            Debug.Log("ParseJsonV02\n" + json);
        }
        
        NotificationMessage notificationMessage = null;
        
        // A payload whose top level is not a JSON object fails this cast and is reported as
        // InvalidJson by the catch below.
        IDictionary jsonDictionary = (IDictionary)Json.Deserialize(json);
          
          notificationMessage = ParseNotificationMessageDictV02(jsonDictionary, out error);

        return notificationMessage;
      }catch(Exception e){
        error = new Cyvanix.AppSteroid.Models.Error(Cyvanix.AppSteroid.Models.Error.ErrorCode.InvalidJson, e);		
        return null;
      }
    }

    /// <summary>
    /// Builds the message in two steps. It reads meta first, then dispatches the object to a parser
    /// chosen by resource. For example, meta
    /// {"resource":"group/message/text","action":"created","id":"a1"} with a non-null object stores
    /// a GroupMessage in Object. The sub-parser's out error becomes this method's error, and the
    /// message is returned either way.
    /// </summary>
    public static NotificationMessage ParseNotificationMessageDictV02(IDictionary dict, out Error error)
    {
      try
      {
        NotificationMessage notificationMessage = new NotificationMessage();
        error = null;
        // The version is fixed by this parser and is not read from the payload.
        notificationMessage.Version = "0.2";
        notificationMessage.Object = null;

        IDictionary meta;
        if (dict.Contains("meta")){
          meta = (IDictionary)dict["meta"];
          if (meta.Contains("action"))
          {
            notificationMessage.Action = (string)meta["action"];
          }
          if (meta.Contains("resource"))
          {
            notificationMessage.Resource = (string)meta["resource"];
          }
          if (meta.Contains("id"))
          {
            notificationMessage.Id = (string)meta["id"];
          }
        }
        // Resource is the only meta field that is required. A missing or empty resource yields
        // InvalidJson, while a missing action or id just leaves that property null.
        if (string.IsNullOrEmpty(notificationMessage.Resource)){
          error = new Error(Error.ErrorCode.InvalidJson);
          return null;
        }

        IDictionary obj = null;
        // An "object" key holding JSON null is accepted, and the message is returned with Object
        // null and no error. An absent "object" key is treated as malformed.
        if (dict.Contains("object"))
        {
          if(dict["object"] == null)
            return notificationMessage;
          obj = (IDictionary)dict["object"];
        }else{
          error = new Error(Error.ErrorCode.InvalidJson);
          return null;
        }
        
        // Resources are compared by exact, case-sensitive string equality. A resource that matches
        // none of the branches leaves Object null and error null.
        if(notificationMessage.Resource == NotificationMessage.ResourceForumComment){
          notificationMessage.Object = Comment.ParseJsonDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceForumThreadOfficial){
          notificationMessage.Object = Thread.ParserThreadDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceGroupMessageImage){
          // The image, text, sticker, video and in-game resources all share GroupMessage's parser.
          // Only the resource string tells these message kinds apart.
          notificationMessage.Object = GroupMessage.ParseGroupMessageDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceGroupMessageText){
          notificationMessage.Object = GroupMessage.ParseGroupMessageDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceGroupMessageSticker){
          notificationMessage.Object = GroupMessage.ParseGroupMessageDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceGroupMessageVideo){
          notificationMessage.Object = GroupMessage.ParseGroupMessageDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceGroupMessageInGame){
          notificationMessage.Object = GroupMessage.ParseGroupMessageDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceDeveloperDirectMessage){
          notificationMessage.Object = DirectMessage.ParseDirectMessageDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceGroupConference){
          notificationMessage.Object = GroupConference.ParseGroupConferenceDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceGroupConferencePaticipant){
          notificationMessage.Object = GroupConferenceParticipant.ParseGroupConferenceParticipantDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceUserFriendshipRequest){
          // A friendship request notification carries the requesting user, so it is parsed as a
          // User.
          notificationMessage.Object = User.ParseUserDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceMatchMakingMatch){
          notificationMessage.Object = Match.ParseMatchDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceMatchMakingContext){
          notificationMessage.Object = GameContext.ParseGameContextDictionary(obj, out error);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceCustomMessage){
          // A custom message is not parsed further. The raw object dictionary is wrapped together
          // with the id and action from meta.
          notificationMessage.Object = new CustomMessage(notificationMessage.Id, notificationMessage.Action, obj);
        }else if(notificationMessage.Resource == NotificationMessage.ResourceMatchMakingInvitation){
          notificationMessage.Object = MatchMakingInvitation.ParseMatchMakingInvitationDictonary(obj, out error);
        }

        return notificationMessage;
      }
      catch (System.Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }
    }

  }
}
