/*
 * Models a match and builds it from JSON returned by the server. ParseJson reads a single match.
 * ParseJsonMatchList reads a list given either as a top-level array or under a matches key. Both
 * hand each object to ParseMatchDictionary, which uses the Player and Group parsers for the nested
 * lists. Every parser reports failure through its out Error together with a null or false result,
 * and any thrown exception becomes an InvalidJson error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
    public class Match
    {
        /// <summary>
        /// Raw JSON text the match was parsed from. Only ParseJson sets it, so matches parsed from
        /// a dictionary or a list leave it null.
        /// </summary>
        public string json;

        private string id = string.Empty;

        /// <summary>
        /// Status strings are matched case-insensitively against these names, so "waiting" maps to
        /// Waiting; anything unrecognized becomes None.
        /// </summary>
        public enum Statuses
        {
            None = 0,
            Waiting = 1,
            Inviting = 2,
            Complete = 3,
            Disposed = 4
        };
        public Statuses Status { get; protected set; }
        public string Segment { get; protected set; }
        public DateTime CreatedAt { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }
        public List<Player> Players { get; protected set; }
        public List<Group> Groups { get; protected set; }
        public int CurrentMinPlayers { get; protected set; }
        public int CurrentMaxPlayers { get; protected set; }

        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public static Match ParseJson(string json, out Error error)
        {
            Match match = null;
            try {
                var dict = (IDictionary)Util.Json.Deserialize(json);
                // A non-null error entry marks a server error, which is parsed into Error instead
                // of a match.
                if (dict["error"] != null) {
                    match = null;
                    error = Error.ParseJson(json);
                    return null;
                }
                match = ParseMatchDictionary(dict, out error);
                if (error != null) {
                    // The raw JSON is logged only when the configured log level is Warning or
                    // lower.
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Warning) {
                        Debug.LogError(json);
                    }
                    return null;
                }
                if (match != null) {
                    match.json = json;
                }
            } catch (Exception e) {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            return match;
        }

        public static Match ParseMatchDictionary(IDictionary dict, out Error error)
        {
            // A null dictionary yields null with no error, so callers must check the result as
            // well as the error.
            if (dict == null) {
                error = null;
                return null;
            }
            var match = new Match();
            try {
                error = null;
                if (dict.Contains("id")) {
                    match.Id = (string)dict["id"];
                }
                if (dict.Contains("status")) {
                    try {
                        match.Status = (Statuses)Enum.Parse (typeof(Statuses), (string)dict["status"], true);
                    } catch {
                        match.Status = Statuses.None;
                    }
                }
                if (dict.Contains("created_at")) {
                    // DateTime.Parse throws on an unreadable date, which ends in the outer catch
                    // as InvalidJson.
                    match.CreatedAt = DateTime.Parse((string)dict["created_at"]);
                }
                if (dict.Contains("updated_at")) {
                    match.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
                }
                if (dict.Contains("segment")) {
                    match.Segment = (string)dict["segment"];
                }
                if (dict.Contains("current_min_players")) {
                    match.CurrentMinPlayers = (int)(Int64)dict["current_min_players"];
                }
                if (dict.Contains("current_max_players")) {
                    match.CurrentMaxPlayers = (int)(Int64)dict["current_max_players"];
                }
                // Players and Groups are always non-null after a successful parse, and empty when
                // their keys are absent.
                match.Players = new List<Player>();
                if (dict.Contains("players")) {
                    var list = (IList)dict["players"];
                    foreach (IDictionary v in list) {
                        error = null;
                        var p = Player.ParsePlayerDictionary(v, out error);
                        // The first bad player clears the list and stops the loop. error stays
                        // set, so groups are skipped and the caller sees the failure, even though
                        // a match object is still returned.
                        if (error != null) {
                            match.Players.Clear();
                            break;
                        }
                        match.Players.Add(p);
                    }
                }
                match.Groups = new List<Group>();
                // Runs only when every player parsed cleanly.
                if (error == null && dict.Contains("groups")) {
                    var list = (IList)dict["groups"];
                    foreach (IDictionary v in list) {
                        error = null;
                        var g = Group.ParseGroupDictionary(v, out error);
                        if (error != null) {
                            match.Groups.Clear();
                            break;
                        }
                        match.Groups.Add(g);
                    }
                }
            } catch (Exception e) {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            return match;
        }

        public static bool ParseJsonMatchList(string json, out IList<Match> matches, out Error error)
        {
            matches = new List<Match>();
            try {
                var jsonObject = Util.Json.Deserialize(json);
                IDictionary dict = null;
                IList list = null;
                // Compares generic type definitions so that a Dictionary<,> and a List<> are told
                // apart. A non-generic result throws and is caught.
                var type = jsonObject.GetType().GetGenericTypeDefinition();
                if (type == typeof(Dictionary<,>)) {
                    dict = (IDictionary)jsonObject;
                    if (dict.Contains("matches")) {
                        list = (IList)dict["matches"];
                    }
                } else if (type == typeof(List<>)) {
                    list = (IList)jsonObject;
                }
                // If the object had no matches key, list is null and the loop throws; the catch
                // turns that into InvalidJson.
                foreach (IDictionary v in list) {
                    // Any element with an error key discards every match collected so far and
                    // parses the whole JSON as an error.
                    if (v.Contains("error")) {
                        matches.Clear();
                        error = Error.ParseJson(json);
                        return false;
                    }
                    var match = ParseMatchDictionary(v, out error);
                    if (error != null) {
                        matches.Clear();
                        if (FASConfig.Instance.logLevel <= FAS.LogLevels.Warning) {
                            Debug.LogError(json);
                        }
                        return false;
                    }
                    matches.Add(match);
                }
                error = null;
                return true;
            } catch (Exception e) {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return false;
            }
        }

        // デバッグ用
        public string LogInfo()
        {
            // Reads player names and group ids, so it needs the non-null lists that a successful
            // ParseMatchDictionary leaves.
            string str = string.Empty;
            str += "Match\n";
            str += "Id : " + Id + "\n";
            str += "Status : " + Status + "\n";
            str += "Segment : " + Segment + "\n";
            foreach (var player in Players) {
                str += "Player : " + player.User.Name + "\n";
            }
            foreach (var group in Groups) {
                str += "Group : " + group.Id + "\n";
            }
            return str;
        }
    }
}
