/*
 * Turns JSON text returned by the service into StickerSet objects, either one at a time or as a
 * list. ParseJson and ParseJsonStickerSetList deserialize the text with Util.Json and check it for
 * an error payload. They then hand each object dictionary to ParseStickerSetDict, which copies the
 * known keys and passes each entry of "stickers" to Sticker.ParseStickerDict. Failures are
 * reported through the out Error parameter rather than thrown: a caught exception becomes an
 * InvalidJson error and the method returns null or false.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Cyvanix.AppSteroid.Models;

namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// Sticker set model class
    /// </summary>
    public class StickerSet
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StickerSet()
        {
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>The identifier.</value>
        public string Id { get; protected set; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        /// <value>The URL.</value>
        public string Url { get; protected set; }
        
        /// <summary>
        /// Gets the created at.
        /// </summary>
        /// <value>The created at.</value>
        public DateTime CreatedAt { get; protected set; }

        /// <summary>
        /// Gets the updated at.
        /// </summary>
        /// <value>The updated at.</value>
        public DateTime UpdatedAt { get; protected set; }

        /// <summary>
        /// Gets or sets the stickers.
        /// </summary>
        /// <value>The stickers.</value>
        public List<Sticker> Stickers { get; set; }

        /// <summary>
        /// Parses the json.
        /// </summary>
        /// <returns>The json.</returns>
        /// <param name="json">Json.</param>
        public static StickerSet ParseJson(string json, out Error error)
        {
            StickerSet ret = null;
            try
            {
                // The cast assumes the top level is a JSON object; an array or other value makes
                // it throw, and the catch below reports InvalidJson.
                IDictionary dict = (IDictionary)Util.Json.Deserialize(json);//レスポンスのJsonの解析

                // The non-generic IDictionary indexer returns null for a missing key, so only a
                // present, non-null "error" value counts as a server error. Error.ParseJson then
                // re-reads the whole text rather than this dictionary.
                if (dict["error"] != null)
                {
                    ret = null;
                    error = Error.ParseJson(json);
                    return null;
                }
                ret = StickerSet.ParseStickerSetDict(dict, out error);
                if (error != null)
                {
                    // The raw response is logged only when the configured log level is at or below
                    // Error.
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                    {
                        UnityEngine.Debug.LogError(json);
                    }
                    return null;
                }
                return ret;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
        }
        /// <summary>
        /// Parses the Sticker set dictionary.
        /// </summary>
        /// <returns>The get sticker set.</returns>
        /// <param name="dict">Dict.</param>
        /// <param name="error">error</param>
        public static StickerSet ParseStickerSetDict(IDictionary dict, out Error error)
        {
            // Keys that are absent leave their defaults: null strings and DateTime.MinValue for
            // the dates. A value of the wrong type makes its cast throw, which the catch turns
            // into InvalidJson with a null result.
            StickerSet stickerSet = new StickerSet();
            try
            {
                if (dict.Contains("id"))
                {
                    stickerSet.Id = (string)dict["id"];
                }
                if (dict.Contains("name"))
                {
                    stickerSet.Name = (string)dict["name"];
                }
                if (dict.Contains("url"))
                {
                    stickerSet.Url = (string)dict["url"];
                }
                if (dict.Contains("created_at"))
                {
                    // DateTime.Parse throws on a malformed date string, so one bad timestamp fails
                    // the whole set.
                    stickerSet.CreatedAt = DateTime.Parse((string)dict["created_at"]);
                }
                if (dict.Contains("updated_at"))
                {
                    stickerSet.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
                }
                // Stickers is always a non-null list on success, even when the response has no
                // "stickers" key.
                stickerSet.Stickers = new List<Sticker>();
                if (dict.Contains("stickers"))
                {
                    IList stickerList = (IList)dict["stickers"];
                    foreach (IDictionary stickerDic in stickerList)
                    {
                        // The first sticker that reports an error empties the list and ends the
                        // loop, so the set never holds only some of its stickers.
                        Sticker sticker = Sticker.ParseStickerDict(stickerDic, out error);
                        if (error != null)
                        {
                            stickerSet.Stickers.Clear();
                            break;
                        }
                        stickerSet.Stickers.Add(sticker);
                    }
                }
                // Reached whenever nothing threw, including after the sticker loop stopped early.
                error = null;
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            return stickerSet;
        }

        /// <summary>
        /// Parses the sticker set json list.
        /// </summary>
        /// <returns><c>true</c>, if sticker set json list was parsed, <c>false</c> otherwise.</returns>
        /// <param name="json">Json.</param>
        /// <param name="stickerSets">StickerSet list.</param>
        public static bool ParseJsonStickerSetList(
			string json,
			out IList<StickerSet> stickerSets,
			out ListMeta meta,
			out Error error)
		{
			// Created before the try so the out list is assigned on every path, including the
			// catch.
			stickerSets = new List<StickerSet>();
			try
			{
				var res = Util.Json.Deserialize(json);
				IDictionary dict = null;
				IList list = null;
				meta = null;

				// Tells a wrapped object carrying "meta" and "sticker_sets" apart from a bare
				// array; only Dictionary<,> and List<> results are handled. A non-generic result
				// makes GetGenericTypeDefinition throw, which ends in the catch as InvalidJson.
				Type type = res.GetType().GetGenericTypeDefinition();

				if (type == typeof(Dictionary<,>)) //戻り値がMeta付きの場合
				{
					dict = (IDictionary)res;
					if (dict.Contains("meta"))
					{
						// This writes into the same error variable that the entry loop and the
						// success path later overwrite. Whether the call succeeds is therefore
						// decided by the sticker set entries.
						meta = ListMeta.ParseMetaDictionary((IDictionary)dict["meta"], out error);
					}

                    if (dict.Contains("sticker_sets"))
					{
						list = (IList)dict["sticker_sets"];
					}
				}
				else if (type == typeof(List<>)) //戻り値がMeta無しの場合
				{
					list = (IList)res;
				}

                // If no list was found, enumerating null throws and the call is reported as
                // InvalidJson.
                foreach (IDictionary stickerSetDict in list)
				{
					// Any entry carrying an error discards every set parsed so far. The error is
					// then built from the whole response text.
					if (stickerSetDict["error"] != null)
					{
						stickerSets.Clear();
						error = Error.ParseJson(json);
						return false;
					}
                    StickerSet stickerSet = ParseStickerSetDict(stickerSetDict, out error);

					if (error != null)
					{
						// The list is all-or-nothing: one bad entry empties it and the method
						// returns false.
						stickerSets.Clear();
						return false;
					}
					stickerSets.Add(stickerSet);
				}
				error = null;
				return true;
			}
			catch (Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				// Resets meta, which may already have been parsed before the exception.
				meta = null;
				return false;
			}
		}

    }
}
