/*
 * Parses the user agreement response, its text and update time, from JSON. ParseJson rejects error
 * payloads and delegates to ParseUserAgreementDictionary. An exception in ParseJson is reported as
 * an Error built from code 4 and the InvalidJson name without the exception itself, while the
 * dictionary parser wraps the exception.
 */
using System;
using System.Collections;

namespace Cyvanix.AppSteroid.Models
{
    /// <summary>
    /// User agreement model class
    /// </summary>
    [Serializable]
    public class UserAgreement
    {
        public UserAgreement() { }

        public string Text { get; protected set; }
        public DateTime UpdatedAt { get; protected set; }

        /// <summary>
        /// Parses the json.
        /// </summary>
        /// <returns>The json.</returns>
        /// <param name="json">Json.</param>
        /// <param name="error">error</param>
        public static UserAgreement ParseJson(string json, out Error error)
        {
            UserAgreement userAgreement = null;
            try
            {
                // The cast assumes a JSON object at the top level; anything else lands in the
                // catch below.
                IDictionary dict = (IDictionary)Util.Json.Deserialize(json);//レスポンスのJsonの解析

                // Only a present, non-null "error" value is treated as a server error response.
                if (dict["error"] != null)
                {
                    userAgreement = null;
                    error = Error.ParseJson(json);
                    return null;
                }
                userAgreement = UserAgreement.ParseUserAgreementDictionary(dict, out error);
                if (error != null)
                {
                    // The raw response is logged only at the Error log level or below.
                    if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error)
                    {
                        UnityEngine.Debug.LogError(json);
                    }
                    return null;
                }
                return userAgreement;
            }
            catch
            {
                // The caught exception is discarded; only the code and name reach the caller.
                error = new Error(4, Error.ErrorCode.InvalidJson.ToString());
                return null;
            }
        }
        
        /// <summary>
        /// Parses the user agreement dictionary.
        /// </summary>
        /// <returns>The user agreement dictionary.</returns>
        /// <param name="dict">Dict.</param>
        public static UserAgreement ParseUserAgreementDictionary(IDictionary dict, out Error error)
        {
            UserAgreement userAgreement = new UserAgreement();
            // Set before the try so that a successful parse returns a null error.
            error = null;
            try
            {
                if (dict.Contains("text"))
                {
                    userAgreement.Text = (string)dict["text"];
                }
                if (dict.Contains("updated_at"))
                {
                    // A malformed date throws, and the agreement becomes null with InvalidJson.
                    userAgreement.UpdatedAt = DateTime.Parse((string)dict["updated_at"]);
                }
            }
            catch (Exception e)
            {
                error = new Error(Error.ErrorCode.InvalidJson, e);
                return null;
            }
            return userAgreement;
        }

    }
}
