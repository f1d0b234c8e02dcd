/*
 * Holds a session access token and its expiry time, builds it from a JSON server response, and
 * stores it encrypted in PlayerPrefs under the keys AccessToken and ExpiresAt. ParseJson fills a
 * new instance from the response. Save writes both fields through Cipher, and Load reads them back
 * in a coroutine that waits for both decrypt callbacks before passing the instance to the caller.
 * IsValid checks that a token is present and not yet expired. Clear wipes the fields and the
 * stored keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Util;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
	public class AccessToken
	{
		private string token = string.Empty;
		public DateTime expiresAt = DateTime.MinValue;
		
		public AccessToken()
		{
		}
		
		public string Token {
			get { return token; }
			set { token = value; }
		}
		
		public DateTime ExpiresAt {
			get { return expiresAt; }
			protected set { expiresAt = value; }
		}
		
		public UserAgreementStatus UserAgreementState {
			get;
			set;
		}
		
		public static AccessToken ParseJson (string json, out Error error)
		{
			AccessToken accessToken = new AccessToken ();
			try {
				IDictionary result = (IDictionary)Json.Deserialize (json);
				// A response with an error key yields null plus the parsed Error instead of a
				// token.
				if (result [ "error" ] != null) {
					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
						Debug.LogError (json);
					}
					error = Error.ParseJson (json);
					return null;
				}
				error = null;
				if (result.Contains ("token")) {
					accessToken.Token = (string)result [ "token" ];
				}
				if (result.Contains ("expires_at")) {
					accessToken.ExpiresAt = DateTime.Parse ((string)result [ "expires_at" ]);
				}
				if (result.Contains ("user_agreement")) {
					IDictionary userAgreementStatusDict = (IDictionary)result [ "user_agreement" ];
					// This call can replace the null error set above with its own result.
					accessToken.UserAgreementState =
						UserAgreementStatus.ParseUserAgreementStatusDictionary (userAgreementStatusDict, out error);
				}
			} catch (Exception e) {
				if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
					Debug.LogError ("Failed to parse access token response: " + e.Message);
				}
				error = new Error (Error.ErrorCode.InvalidJson, e);
				// A parse failure still returns the partly filled instance, so callers must check
				// error rather than null.
				return accessToken;
			}
			return accessToken;
		}
		
		public void Clear ()
		{
			Token = null;
			ExpiresAt = DateTime.MinValue;
			PlayerPrefs.DeleteKey ("AccessToken");
			PlayerPrefs.DeleteKey ("ExpiresAt");
		}
		
		public bool IsValid ()
		{
			if (string.IsNullOrEmpty (Token)) {
				return false;
			}
			bool valid;
			try {
				// With the default MinValue expiry this comparison is false, so an unset expiry
				// reads as expired.
				valid = DateTime.Compare (DateTime.Now, ExpiresAt) < 0;
			} catch {
				valid = false;
			}
			return valid;
		}

		public static void Load (Action<AccessToken> callback)
		{
			FAS.Instance.Client.GetMono ().StartCoroutine (
				LoadAccessTokenCoroutine (callback)
			);
		}
		
		private static IEnumerator LoadAccessTokenCoroutine (Action<AccessToken> callback)
		{
			AccessToken accessToken = new AccessToken ();
			accessToken.ExpiresAt = DateTime.MinValue;
			
			bool tokenIsReady = false;
			Cipher.DecryptByThread (PlayerPrefs.GetString ("AccessToken", string.Empty), delegate (string token) {
				accessToken.Token = token;
				tokenIsReady = true;
			});
			bool expIsReady = false;
			bool clear = false;
			Cipher.DecryptByThread (PlayerPrefs.GetString ("ExpiresAt", string.Empty), delegate (string strExpiresAt) {
				try {
					// A missing key decrypts to empty and maps to MinValue, while unparsable text
					// sets clear so the stored keys get deleted once both callbacks finish.
					if (strExpiresAt == string.Empty) {
						accessToken.ExpiresAt = DateTime.MinValue;
					} else {
						accessToken.ExpiresAt = DateTime.Parse (strExpiresAt);
					}
				} catch {
					clear = true;
				}
				expIsReady = true;
			});
			// Polls once per frame until both decrypt callbacks have set their flags.
			while (!tokenIsReady || !expIsReady) {
				yield return 1;
			}
			if (clear) {
				accessToken.Clear ();
			}
			callback.Invoke (accessToken);
		}

		public void Save ()
		{
			PlayerPrefs.SetString ("AccessToken", Cipher.Encrypt (Token));
			// Stored as ToString text, which Load reads back with DateTime.Parse.
			PlayerPrefs.SetString ("ExpiresAt", Cipher.Encrypt (ExpiresAt.ToString ()));
		}
	}
}
