/*
 * Turns JSON text from the API into Stat objects, either one at a time or as a list with paging
 * metadata. ParseJson and ParseJsonStatList deserialize the text and turn a body carrying an
 * "error" entry into an Error parsed from the raw JSON. Otherwise they pass each object dictionary
 * to ParseStatDict, which copies the label, value and type fields. Results come back through out
 * parameters, and a null Error means success.
 */
namespace Cyvanix.AppSteroid.Models
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// Model class. Stat represents &quot;stat&quot; from the API.
  /// </summary>
  public class Stat
  {
    /// <summary>
    /// Name of the stat.
    /// </summary>
    public string Label { get; protected set; }

    /// <summary>
    /// Value of the stat.
    /// </summary>
    public string Value { get; protected set; }

    /// <summary>
    /// Type of the stat.
    /// </summary>
    public Kind Type { get; protected set; }

    /// <summary>
    /// Parsing matches these names while ignoring case, and any type string that fails to parse
    /// becomes Unkonwn.
    /// </summary>
    public enum Kind
    {
      Leaderboard,
      User,
      KeyValue,
      Unkonwn
    }

    /// <summary>
    /// Returns null whenever error is set. Exceptions from deserializing or casting, such as text
    /// that isn't a JSON object, are caught and reported as InvalidJson.
    /// </summary>
    public static Stat ParseJson(string json, out Error error)
    {
      Stat stat = null;

      try
      {
        IDictionary dict = (IDictionary)Util.Json.Deserialize(json);
        // A non-null "error" entry marks an API error body, so the whole raw text is reparsed as
        // an Error rather than as a stat.
        if (dict["error"] != null)
        {
          stat = null;
          error = Error.ParseJson(json);
          return null;
        }

        stat = ParseStatDict(dict, out error);

        if (error != null)
        {
          if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
          {
            UnityEngine.Debug.LogError(json);
          }
          return null;
        }

        return stat;
      }
      catch (Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }
    }

    /// <summary>
    /// A missing key leaves Label or Value null, and leaves Type at its default, Leaderboard. A
    /// label that isn't a string throws into the outer catch and fails the whole stat.
    /// </summary>
    public static Stat ParseStatDict(IDictionary dict, out Error error)
    {
      Stat stat = new Stat();

      try
      {
        if (dict.Contains("label"))
        {
          stat.Label = (string)dict["label"];
        }

        if (dict.Contains("value"))
        {
          // A value that isn't a string is swallowed here and leaves Value null, so it doesn't
          // fail the stat.
          try
          {
            stat.Value = (string)dict["value"];
          }
          catch
          {
          }
        }

        if (dict.Contains("type"))
        {
          try
          {
            // For example "user" parses to Kind.User, while an unknown word such as "badge" throws
            // and falls back to Unkonwn.
            stat.Type = (Kind)Enum.Parse(typeof(Kind), (string)dict["type"], true);
          }
          catch
          {
            stat.Type = Kind.Unkonwn;
          }
        }

        error = null;
      }
      catch (Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }

      return stat;
    }

    /// <summary>
    /// Accepts either an object holding "meta" and "stats" or a bare array of stats. Returns true
    /// with a null error on success.
    /// </summary>
    public static bool ParseJsonStatList(string json, out IList<Stat> stats, out ListMeta meta, out Error error)
    {
      stats = new List<Stat>();

      try
      {
        object obj = Util.Json.Deserialize(json);
        IDictionary dict = null;
        IList rawStats = null;
        meta = null;
        // A non-generic result throws here and lands in the catch. A generic type matching neither
        // shape leaves rawStats null, and the loop then throws and is reported as InvalidJson.
        Type type = obj.GetType().GetGenericTypeDefinition();
        if (type == typeof(Dictionary<,>))
        {
          dict = (IDictionary)obj;
          if (dict.Contains("meta"))
          {
            meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
          }
          if (dict.Contains("stats"))
          {
            rawStats = (IList)dict["stats"];
          }
        }
        else if (type == typeof(List<>))
        {
          rawStats = (IList)obj;
        }

        foreach (IDictionary statDict in rawStats)
        {
          // One errored or malformed entry clears the list and fails the call, so this path never
          // hands back a partial list.
          if (statDict["error"] != null)
          {
            stats.Clear();
            error = Error.ParseJson(json);
            return false;
          }

          Stat stat = ParseStatDict(statDict, out error);
          if (error != null)
          {
            stats.Clear();
            return false;
          }
          stats.Add(stat);
        }
        error = null;
        return true;
      }
      catch (Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        meta = null;
        return false;
      }
    }
  }
}
