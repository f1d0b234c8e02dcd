/*
 * Turns a JSON reply about a user agreement into a UserAgreementStatus, or into an Error when the
 * reply has an error value or can't be read. ParseJson deserializes the text, checks for an error,
 * then passes the dictionary to ParseUserAgreementStatusDictionary, which copies the optional
 * status and updated keys onto a new instance. Each method returns null whenever it sets error.
 */
using System;
using System.Collections;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
    public class UserAgreementStatus
    {
        // OPERATIONS
        // ----------
        public static UserAgreementStatus ParseJson(string json, out Error error)
        {
            try
            {
                var dict = (IDictionary)Json.Deserialize(json);
                // A non-null error value marks a failed reply, so the raw text is logged and
                // parsed as the Error.
                if (dict["error"] != null)
                {
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                    {
                        Debug.LogError(json);
                    }
                    error = Error.ParseJson(json);
                    return null;
                }
                return ParseUserAgreementStatusDictionary(dict, out error);
            }
            catch
            {
                // Any exception, including a cast failure when the JSON isn't an object, is
                // reported as InvalidJson without its cause.
                error = new Error(Error.ErrorCode.InvalidJson);
                return null;
            }
        }

        public static UserAgreementStatus ParseUserAgreementStatusDictionary(IDictionary dict, out Error error)
        {
            var data = new UserAgreementStatus();
            error = null;

            try
            {
                // Absent keys keep the defaults: State null and Updated false.
                if (dict.Contains("status"))
                {
                    if (dict["status"] == null)
                    {
                        data.State = null;
                    }
                    else
                    {
                        // Parsing ignores case, so "accepted" gives Accepted; an unknown name
                        // throws and becomes InvalidJson carrying the exception.
                        data.state = (Status)Enum.Parse(typeof(Status),
                                                        (string)dict["status"],
                                                        true);
                    }
                }

                if (dict.Contains("updated"))
                {
                    // Any value that isn't a boxed bool, null included, throws and fails the whole
                    // parse.
                    data.Updated = (bool)dict["updated"];
                }
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }

            return data;
        }


        // STATUS
        // ------
        public enum Status
        {
            Accepted,
            Declined
        };

        private Status? state = null;
        public Status? State
        {
            get { return state; }
            set { state = value; }
        }

        public bool Updated { get; set; }

        public UserAgreementStatus() { }
    }
}
