using System;
using System.Collections;
using System.Collections.Generic;

namespace Cyvanix.AppSteroid.Models
{
	/// <summary>
	/// SNS連携情報
	/// </summary>
	public class SnsAccount
	{
		/// <summary>
		/// The uid max length.
		/// </summary>
		public static readonly int UidMaxLength = 255;

		/// <summary>
		/// Initializes a new instance of the <see cref="SnsAccount"/> class.
		/// </summary>
		public SnsAccount()
		{

		}

		/// <summary>
		/// SNS連携情報のid
		/// </summary>
		/// <value>The identifier.</value>
		public string Id { get; set; }

		/// <summary>
		/// SNSの名前
		/// </summary>
		/// <value>The provider.</value>
		public string Provider { get; set; }

		/// <summary>
		/// ユーザのSNS上でのユニークID
		/// </summary>
		/// <value>The uid.</value>
		public string Uid { get; set; }

		/// <summary>
		/// SNS連携情報の作成日時
		/// </summary>
		/// <value>The created at.</value>
		public string CreatedAt { get; set; }

		/// <summary>
		/// SNS連携情報の更新日時
		/// </summary>
		/// <value>The updated at.</value>
		public string UpdatedAt { get; set; }

		/// <summary>
		/// Parses the json.
		/// </summary>
		/// <returns>The json.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static SnsAccount ParseJson(string json, out Error error)
		{
			try
			{
				IDictionary dict = (IDictionary)Util.Json.Deserialize(json);

                // A server error object becomes the returned Error, with no account.
                if (dict["error"] != null)
				{
					error = Error.ParseJson(json);
					return null;
				}

				SnsAccount snsAccount = new SnsAccount();

				// Unlike Score, every field is read without a Contains check. Missing keys read as
				// null rather than throwing, and a non-string value fails its cast and becomes
				// InvalidJson.
				snsAccount.Id = (string)dict["id"];
				snsAccount.Provider = (string)dict["provider"];
				snsAccount.Uid = (string)dict["uid"];
				snsAccount.CreatedAt = (string)dict["created_at"];
				snsAccount.UpdatedAt = (string)dict["updated_at"];

				error = null;
				return snsAccount;
			}
			catch (Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}

		/// <summary>
		/// Parses the json sns account list.
		/// </summary>
		/// <returns>The json sns account list.</returns>
		/// <param name="json">Json.</param>
		/// <param name="error">Error.</param>
		public static List<SnsAccount> ParseJsonSnsAccountList(string json, out Error error)
		{
			List<SnsAccount> snsAccountList = new List<SnsAccount>();

			try
			{
				// A top-level JSON array is expected. An object fails this cast and returns a null
				// list with InvalidJson.
				IList dict = (IList)Util.Json.Deserialize(json);

				foreach (IDictionary item in dict)
				{
                    // An error entry returns an empty list, not null, so callers must check error
                    // rather than the list.
                    if (item["error"] != null)
					{
						// The error is parsed from the whole reply text, not just this entry.
						error = Error.ParseJson(json);
						snsAccountList.Clear();
						return snsAccountList;
					}

					SnsAccount snsAccount = new SnsAccount();

					snsAccount.Id = (string)item["id"];
					snsAccount.Provider = (string)item["provider"];
					snsAccount.Uid = (string)item["uid"];
					snsAccount.CreatedAt = (string)item["created_at"];
					snsAccount.UpdatedAt = (string)item["updated_at"];

					snsAccountList.Add(snsAccount);

				}

				error = null;
				return snsAccountList;
			}
			catch (Exception e)
			{
				error = new Error(Error.ErrorCode.InvalidJson, e);
				return null;
			}
		}
	}
}
