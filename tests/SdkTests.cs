/*
 * Tests SDK parts one at a time, without the game: the leaderboard list and error parsers, the
 * JSON reader they depend on, the local key-value store and the cipher. The constructor runs
 * before each test and points the data folder at one fixed temporary folder, where the store
 * opened by FAS.Init is kept.
 */
using System.Collections.Generic;
using System.IO;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.Util;
using Xunit;

[Collection("Engine")]
public class SdkTests
{
	public SdkTests()
	{
		UnityEngine.Application.DataFolder = Path.Combine(Path.GetTempPath(), "prirerex-tests-sdk");
	}

	[Fact]
	public void LeaderboardListAnswerIsParsedWithItsPagingMeta()
	{
		// Three boards at two per page give two pages with page 2 next; the second board has no
		// used_score_type and must still parse.
		string json = "{\"meta\":{\"total_count\":3,\"total_pages\":2,\"current_page\":1,\"per_page\":2,\"next_page\":2},"
			+ "\"leaderboards\":[{\"id\":\"lb1\",\"name\":\"Score\",\"used_score_type\":\"best_score\",\"ascend\":false},{\"id\":\"lb2\",\"name\":\"Time\",\"ascend\":true}]}";
		IList<Leaderboard> boards;
		ListMeta meta;
		Error error;
		Assert.True(Leaderboard.ParseJsonLeaderboardList(json, out boards, out meta, out error));
		Assert.Null(error);
		Assert.Equal(new[] { "lb1", "lb2" }, new[] { boards[0].Id, boards[1].Id });
		Assert.True(boards[1].Ascend);
		Assert.Equal(3u, meta.TotalCount);
		Assert.Equal(2u, meta.NextPage);

		// A null next_page reads back as a null NextPage, and an empty board list still parses as
		// a success.
		Assert.True(Leaderboard.ParseJsonLeaderboardList("{\"meta\":{\"next_page\":null},\"leaderboards\":[]}", out boards, out meta, out error));
		Assert.Null(meta.NextPage);
	}

	[Fact]
	public void ErrorAnswersOfBothShapesAreParsed()
	{
		// This shape gives the code as a string and the text under message; the next gives a
		// number and the text under detail, and both end up in Code and Detail.
		Error named = Error.ParseJson("{\"error\":\"not_found\",\"code\":\"404\",\"message\":\"Leaderboard not found\"}");
		Assert.Equal(404, named.Code);
		Assert.Equal("Leaderboard not found", named.Detail);
		Error plain = Error.ParseJson("{\"code\":422,\"detail\":\"invalid score\"}");
		Assert.Equal(422, plain.Code);
		Assert.Equal("invalid score", plain.Detail);
		// Text that is not JSON still yields an Error, with Code -1.
		Assert.Equal(-1, Error.ParseJson("not json").Code);
	}

	[Fact]
	public void JsonReaderGivesTheTypesTheParsersCastTo()
	{
		var dict = (Dictionary<string, object>)Json.Deserialize("{\"n\":12,\"f\":1.5,\"b\":true,\"s\":\"a\\u00e9\\\"\",\"z\":null,\"l\":[1,\"x\"]}");
		Assert.IsType<long>(dict["n"]);
		Assert.IsType<double>(dict["f"]);
		Assert.Equal(true, dict["b"]);
		Assert.Equal("aé\"", dict["s"]);
		Assert.Null(dict["z"]);
		Assert.IsType<List<object>>(dict["l"]);
		// Truncated JSON gives null rather than throwing.
		Assert.Null(Json.Deserialize("{\"open\":"));
		Assert.Equal(dict["s"], ((Dictionary<string, object>)Json.Deserialize(Json.Serialize(dict)))["s"]);
	}

	[Fact]
	public void StoredValueIsReadBackFromTheLocalStoreAfterItIsReopened()
	{
		FAS.Init();
		FASStorage.SetObjectForKey(new Dictionary<string, object> { { "stage", 7L }, { "name", "it's" } }, "progress", (list, error) => {});
		KeyValueDataStorageService reopened = new KeyValueDataStorageService(FAS.Instance.Client);
		object value = null;
		// Starts non-null so that the Null assertion shows the callback ran; the assertions
		// straight after each call also expect it to run before the call returns.
		Error readError = new Error();
		reopened.GetObjectForKey("progress", (v, e) => { value = v; readError = e; });
		Assert.Null(readError);
		var stored = (Dictionary<string, object>)value;
		Assert.Equal(7L, stored["stage"]);
		Assert.Equal("it's", stored["name"]);

		reopened.GetObjectForKey("missing", (v, e) => { value = v; readError = e; });
		Assert.Null(value);
		Assert.Equal((int)Error.ErrorCode.AccessingLoacalDatabaseFailed, readError.Code);
	}

	[Fact]
	public void CipherDecryptsWhatItEncrypted()
	{
		string password = "9c6abcde84d9441b28cd94bdc780f02f";
		string secret = Cipher.Encrypt("score=1200", password);
		Assert.NotEqual("score=1200", secret);
		Assert.Equal("score=1200", Cipher.Decrypt(secret, password));
		Assert.Equal("device bound", Cipher.Decrypt(Cipher.Encrypt("device bound")));
	}
}
