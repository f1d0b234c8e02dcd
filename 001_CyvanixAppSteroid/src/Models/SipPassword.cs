/*
 * Holds SIP credentials (user name, domain, password, expiry) parsed from a JSON response and kept
 * encrypted in PlayerPrefs under the "SipPassword" key. ParseJson deserializes the text and hands
 * field extraction to ParseSipPasswordDictionary; only when that succeeds does it keep the raw
 * JSON in jsonText. Save encrypts that text, and Load decrypts it and parses it again. Most
 * failure paths return an empty instance whose PasswordExpires is DateTime.MinValue, which IsValid
 * treats as expired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Cyvanix.AppSteroid.Models
{
	/// <summary>
	/// SIPの認証情報
	/// </summary>
	public class SipPassword
	{
		/// <summary>
		/// Raw JSON that Save writes. It is set only after a successful ParseJson, so saving an
		/// instance built any other way stores an encrypted empty string.
		/// </summary>
		string jsonText = String.Empty;

		public SipPassword()
		{
			Id = 0;
			UserName = String.Empty;
			Domain = String.Empty;
			Password = String.Empty;
			// DateTime.MinValue marks "no usable password": IsValid compares the current time
			// against it and finds it already past.
			PasswordExpires = DateTime.MinValue;
			jsonText = String.Empty;
		}

		/// <summary>
		/// Sipパスワードの識別子
		/// </summary>
		/// <value>The identifier.</value>
		public long Id { get; protected set; }

		/// <summary>
		/// SIPで使用するユーザー名
		/// </summary>
		/// <value>The name of the user.</value>
		public string UserName { get; protected set; }

		/// <summary>
		/// Sipの接続先
		/// </summary>
		/// <value>The domain.</value>
		public string Domain { get; protected set; }

		/// <summary>
		/// パスワード
		/// </summary>
		/// <value>The password.</value>
		public string Password { get; protected set; }

		/// <summary>
		/// パスワードの有効期限
		/// </summary>
		/// <value>The password expires.</value>
		public DateTime PasswordExpires { get; protected set; }

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static SipPassword ParseJson(string json, out Error error)
		{
			SipPassword sipPassword = null;
			try
			{
				IDictionary dict = (IDictionary)Util.Json.Deserialize(json);

				if (String.IsNullOrEmpty(json))
				{
					sipPassword = new SipPassword();
					sipPassword.PasswordExpires = DateTime.MinValue;
					error = null;
					return sipPassword;
				}

                // A response with an "error" entry yields an empty instance together with the
                // parsed Error rather than null, so callers can still call IsValid on the result.
                if (dict["error"] != null)
				{
					sipPassword = new SipPassword();
					sipPassword.PasswordExpires = DateTime.MinValue;

					error = Error.ParseJson(json);
					return sipPassword;
				}

				sipPassword = ParseSipPasswordDictionary(dict, out error);
				if (error != null)
				{
					sipPassword = new SipPassword();
					sipPassword.PasswordExpires = DateTime.MinValue;
					return sipPassword;
				}
				//saveな文字列をインスタンスにいれて残しておく
				sipPassword.jsonText = json;
				return sipPassword;
			}
			catch
			{
				// Any exception, including a failed cast of the deserialized value, returns null
				// here, while the other failure paths return an empty instance.
				error = new Error((int)Error.ErrorCode.InvalidJson, Error.ErrorCode.InvalidJson.ToString());
				return null;
			}
		}


		/// <summary>
		/// Parses the sip password dictionary.
		/// </summary>
		/// <returns>The sip password.</returns>
		/// <param name="dict">Dict.</param>
		/// <param name="error">Error.</param>
		public static SipPassword ParseSipPasswordDictionary(IDictionary dict, out Error error)
		{
			SipPassword sipPassword = new SipPassword();
			error = null;

			try
			{
				if (dict.Contains("id"))
				{
					// Unboxing succeeds only if the stored value is exactly a long; any other
					// numeric type throws, and the catch below returns null with InvalidJson.
					sipPassword.Id = (long)dict["id"];
				}

				if (dict.Contains("username"))
				{
					sipPassword.UserName = (string)dict["username"];
				}

				if (dict.Contains("domain"))
				{
					sipPassword.Domain = (string)dict["domain"];
				}

				if (dict.Contains("password"))
				{
					sipPassword.Password = (string)dict["password"];
				}

				if (dict.Contains("password_expires"))
				{
					// DateTime.Parse uses the current culture; unparseable text throws into the
					// catch, discarding every field read so far.
					sipPassword.PasswordExpires = DateTime.Parse((string)dict["password_expires"]);
				}

			}
			catch
			{
				error = new Error((int)Error.ErrorCode.InvalidJson, Error.ErrorCode.InvalidJson.ToString());
				return null;
			}

			return sipPassword;
		}

		/// <summary>
		/// Load this instance.
		/// </summary>
		public static SipPassword Load()
		{
			// An empty stored entry, or an empty result from decrypting it, leads to a fresh empty
			// instance below.
			string json = Util.Cipher.Decrypt(PlayerPrefs.GetString("SipPassword", String.Empty));

			if (String.IsNullOrEmpty(json))
			{
				return new SipPassword();
			}

			Error error = null;
			try
			{
				// If ParseJson fails by exception it returns null, so the assignment in the error
				// branch throws and the catch below returns a fresh empty instance instead.
				SipPassword sipPassword = ParseJson(json, out error);

				if (error != null)
				{
					sipPassword.PasswordExpires = DateTime.MinValue;
				}

				return sipPassword;
			}
			catch
			{
				return new SipPassword();
			}
		}

		/// <summary>
		/// Save this instance.
		/// </summary>
		public void Save()
		{
			PlayerPrefs.SetString("SipPassword", Util.Cipher.Encrypt(jsonText));
		}

		public void Clear()
		{
			PasswordExpires = DateTime.MinValue;
			// Only the expiry and the stored entry are reset; UserName, Domain and Password stay
			// in memory, but IsValid returns false from now on because the expiry is in the past.
			PlayerPrefs.DeleteKey("SipPassword");
		}


		/// <summary>
		/// Determines whether is valid.
		/// </summary>
		/// <returns><c>true</c> if is valid; otherwise, <c>false</c>.</returns>
		public bool IsValid()
		{
			if (String.IsNullOrEmpty(Password))
			{
				return false;
			}
			try
			{
				// Valid only while the current local time is strictly before PasswordExpires; with
				// an expiry of 12:00, this gives true at 11:59 and false at 12:00.
				return (DateTime.Compare(DateTime.Now, this.PasswordExpires) < 0);
			}
			catch
			{
				return false;
			}
		}
	}
}
