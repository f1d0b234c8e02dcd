/*
 * Holds paging data for list responses, read by ParseMetaDictionary from a JSON dictionary that
 * has already been deserialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid.Models
{
    public class ListMeta
    {
        public ListMeta ()
        {
        }

        public uint TotalCount { get; set; }
        public uint TotalPages { get; protected set; }
        public uint CurrentPage { get; protected set; }
        public uint PerPage { get; protected set; }
        public uint? NextPage { get; protected set; }

        /// <summary>
        /// Every key is optional, and an absent key leaves the default: 0, or null for NextPage.
        /// Values must be boxed Int64; any other type throws, and the catch returns null with an
        /// InvalidJson error. The narrowing to uint is unchecked, so a value of -1 becomes
        /// 4294967295.
        /// </summary>
        public static ListMeta ParseMetaDictionary(IDictionary dict, out Error error)
        {
            var meta = new ListMeta();

            try {
                if (dict.Contains("total_count")) {
                    meta.TotalCount = (uint)(Int64)dict["total_count"];
                }
                if (dict.Contains("total_pages")) {
                    meta.TotalPages = (uint)(Int64)dict["total_pages"];
                }
                if (dict.Contains("current_page")) {
                    meta.CurrentPage = (uint)(Int64)dict["current_page"];
                }
                if (dict.Contains("per_page")) {
                    meta.PerPage = (uint)(Int64)dict["per_page"];
                }
                if (dict.Contains("next_page")) {
                    // A next_page that is present but null means there is no next page.
                    if (dict["next_page"] == null) {
                        meta.NextPage = null;
                    } else {
                        meta.NextPage = (uint)(Int64)dict["next_page"];
                    }
                }
                error = null;
            } catch (Exception e) {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            return meta;
        }
    }
}
