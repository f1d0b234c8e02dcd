 /*
  * Builds Sticker objects from API JSON, for a single sticker or for a list with paging metadata.
  * ParseJson and ParseJsonStickerList deserialize the text and turn a body with an "error" entry
  * into an Error parsed from the raw JSON. Every other object dictionary goes to ParseStickerDict,
  * which copies the id, name, url and sticker_set_id strings. Failure is signalled by a non-null
  * Error out value, together with a null result or a false return.
  */
 namespace Cyvanix.AppSteroid.Models
{
  using System;
  using System.Collections;
  using System.Collections.Generic;

  /// <summary>
  /// Model class. Sticker represents &quot;sticker&quot; from the API.
  /// </summary>
  public class Sticker
  {
    /// <summary>
    /// Sticker&#x306e;&#x6587;&#x5b57;&#x5217;ID.
    /// </summary>
    public string Id { get; protected set; }

    /// <summary>
    /// Sticker&#x540d;.
    /// </summary>
    public string Name { get; protected set; }

    /// <summary>
    /// Sticker&#x753b;&#x50cf;&#x306e;URL.
    /// </summary>
    public string Url { get; protected set; }

    /// <summary>
    /// Sticker&#x30bb;&#x30c3;&#x30c8;&#x306ekey.
    /// </summary>
    public string StickerSetId { get; protected set; }


    /// <summary>
    /// Returns the parsed sticker, or null with error set. When ParseStickerDict fails, the raw
    /// JSON is also logged if the configured log level allows error logging.
    /// </summary>
    public static Sticker ParseJson(string json, out Error error)
    {
      Sticker sticker = null;

      try
      {
        IDictionary dict = (IDictionary)Util.Json.Deserialize(json);
        // Checked before any field is read, so that an API error body becomes that error instead
        // of an empty Sticker.
        if (dict["error"] != null)
        {
          sticker = null;
          error = Error.ParseJson(json);
          return null;
        }

        sticker = ParseStickerDict(dict, out error);

        if (error != null)
        {
          if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
          {
            UnityEngine.Debug.LogError(json);
          }
          return null;
        }

        return sticker;
      }
      catch (Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }
    }

    /// <summary>
    /// Each key is optional and leaves its property null when absent. A non-string in any of the
    /// four fields throws into the catch, so the whole sticker fails with InvalidJson and null is
    /// returned.
    /// </summary>
    public static Sticker ParseStickerDict(IDictionary dict, out Error error)
    {
      Sticker sticker = new Sticker();

      try
      {
        if (dict.Contains("id"))
        {
          sticker.Id= (string)dict["id"];
        }

        if (dict.Contains("name"))
        {
          sticker.Name= (string)dict["name"];
        }

        if (dict.Contains("url"))
        {
          sticker.Url = (string)dict["url"];
        }

        if (dict.Contains("sticker_set_id"))
        {
          sticker.StickerSetId = (string)dict["sticker_set_id"];
        }

        error = null;
      }
      catch (Exception e)
      {
        error = new Error(Error.ErrorCode.InvalidJson, e);
        return null;
      }

      return sticker;
    }

    /// <summary>
    /// The out list is created first and never reassigned, so it is non-null even when the call
    /// fails. The text may be an object with "meta" and "stickers" keys or a bare array.
    /// </summary>
    public static bool ParseJsonStickerList(string json, out IList<Sticker> stickers, out ListMeta meta, out Error error)
    {
      stickers = new List<Sticker>();
      try
      {
        object obj = Util.Json.Deserialize(json);
        IDictionary dict = null;
        IList rawStickers = null;
        meta = null;

        // Only the Dictionary<,> and List<> shapes are recognised. A non-generic result throws
        // from GetGenericTypeDefinition and is reported as InvalidJson by the catch.
        Type type = obj.GetType().GetGenericTypeDefinition();
        if (type == typeof(Dictionary<,>))
        {
          dict = (IDictionary)obj;
          if (dict.Contains("meta"))
          {
            // meta stays null when the object has no "meta" key, and also in the bare-array shape.
            meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
          }
          if (dict.Contains("stickers"))
          {
            rawStickers = (IList)dict["stickers"];
          }
        }
        else if (type == typeof(List<>))
        {
          rawStickers = (IList)obj;
        }

        foreach (IDictionary stickerDict in rawStickers)
        {
          // An entry carrying "error" empties the list and fails the call with the Error parsed
          // from the whole response, not just from that entry.
          if (stickerDict["error"] != null)
          {
            stickers.Clear();
            error = Error.ParseJson(json);
            return false;
          }

          // A sticker whose fields fail to cast also empties the list and returns false with that
          // InvalidJson error.
          Sticker sticker = ParseStickerDict(stickerDict, out error);
          if (error != null)
          {
            stickers.Clear();
            return false;
          }
          stickers.Add(sticker);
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
