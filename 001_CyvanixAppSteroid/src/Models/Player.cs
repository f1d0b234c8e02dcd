/*
 * Models a match-making participant as a User plus a Status. Raw JSON is parsed by ParseJson,
 * which checks for a server "error" entry and then relies on ParsePlayerDictionary.
 */
using UnityEngine;
using System;
using Cyvanix.AppSteroid;
using System.Collections;
using Cyvanix.AppSteroid.Util;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{
  public class Player 
  {
    public enum Status
    {
      None,
      Matching,
      Matched,
      Invited,
      Accepted,
      Cancelled,
      Declined
    }

    public Player()
    {
      this.User = new User();
    }

    public Player(User user)
    {
      this.State = Status.None;
      this.User = user;
    }

    public User User { get; protected set; }
    public Status State;

    public static Player ParseJson(string json, out Error error)
    {
      Player Player = null;

      try
      {
				IDictionary dict = (IDictionary)Json.Deserialize(json);
        if (dict["error"] != null){
          Player = null;
          error = Error.ParseJson(json);
          return null;
        }else{
          Player = ParsePlayerDictionary(dict, out error);
          if(error != null){
            if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
              Debug.LogError(json);
            }
            return null;
          }
        }
        return Player;
      }catch(System.Exception e){
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }

    }

    public static Player ParsePlayerDictionary(IDictionary dict, out Error error)
    {
      Player player = new Player();

      try
      {
        if(dict.Contains("status"))
        {
          try
          {
            // The status is parsed case-insensitively. For example, "matched" gives Matched, while
            // an unrecognised value such as "waiting" is caught below and falls back to None
            // without failing the parse.
            player.State = (Player.Status)Enum.Parse(typeof(Player.Status), (string)dict["status"], true);
          }
          catch
          {
            player.State = Player.Status.None;
          }
        }

        if(dict.Contains("user"))
        {
          // A failed user parse discards the whole player. A missing "user" key keeps the empty
          // User made by the constructor.
          player.User = User.ParseUserDictionary((IDictionary)dict["user"], out error);
          if (error != null)
          {
            return null;
          }
        }
        error = null;
      }
      catch (System.Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }

      return player;
    }

    
  }

}
