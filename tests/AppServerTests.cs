/*
 * xUnit tests that drive the SDK's user and leaderboard calls against the app server shared
 * through the Engine collection's fixture, so they never run alongside the framework tests. Each
 * test boots the SDK with BootSdk, turns a callback call into returned values with Call, and
 * asserts on the results, the error and any list meta. Report, Ranking and UserRank wrap the
 * leaderboard calls most tests repeat and fail the test on any error, while the error test calls
 * Call itself. Users and scores pile up on the one server across tests, so each test uses boards
 * of its own and fresh names where a name matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.Util;
using UnityEngine;
using Xunit;
using static TestCalls;

[Collection("Engine")]
public class AppServerTests
{
	/// <summary>
	/// Other test classes in the collection point Application.DataFolder at folders of their own,
	/// so each test here points it back at the fixture's folder before touching the SDK.
	/// </summary>
	public AppServerTests(AppServerFixture server)
	{
		Application.DataFolder = server.DataFolder;
		// Copied into a static field on each construction; the value comes from the fixture's
		// single boot.
		bootSkin = server.BootSkin;
	}

	/// <summary>The skin set cached by the boot's log-in (a later log-out clears the cache).</summary>
	static string bootSkin;

	static Score Report(string board, int value)
	{
		// The callback's score and error come back as a tuple, and a non-null error fails the
		// calling test at once.
		var (score, error) = Call<Score>(cb => FASLeaderboard.ReportScore(board, value, cb));
		Assert.Null(error);
		return score;
	}

	static IList<Score> Ranking(string board, FASLeaderboard.Period period)
	{
		// The list meta is dropped here; UserScoresComeInPagesWithTheirMeta reads it through Call
		// directly.
		var (scores, meta, error) = Call<Score>(cb => FASLeaderboard.GetRanking(board, period, cb));
		Assert.Null(error);
		return scores;
	}

	static Rank UserRank(string board, string userId, FASLeaderboard.Period period)
	{
		var (rank, error) = Call<Rank>(cb => FASLeaderboard.GetUserRank(board, userId, period, cb));
		Assert.Null(error);
		return rank;
	}

	[Fact]
	public void BootSignsUpAndFetchesWhatALoginNeeds()
	{
		BootSdk();
		Assert.Contains(FASUser.LoadSignedUpUsers(), u => u.Id == FAS.CurrentUser.Id && u.Token == FAS.CurrentUser.Token);
		Assert.True(FAS.OfficialUser.Official);
		Assert.Equal("Prirerex Official", FAS.OfficialUser.Name);
		Assert.Equal("Prirerex", FAS.AppPreference.Title);
		Assert.Equal("Player", FASConfig.Instance.defaultUserName);
		Assert.Contains("\"modules\"", bootSkin);
	}

	[Fact]
	public void SavedUserLogsInAgainAfterLogOut()
	{
		BootSdk();
		User saved = FASUser.LoadSignedUpUsers().Last();
		FASUser.LogOut();
		Assert.False(FASUser.IsLoggedIn());

		// RelogIn's callback carries only an error, so null here means the saved user was logged
		// in again.
		Assert.Null(Call<Error>(cb => FASUser.RelogIn(cb)));
		Assert.True(FASUser.IsLoggedIn());
		var (account, error) = Call<User>(cb => FASUser.GetAccount(cb));
		Assert.Null(error);
		Assert.Equal(saved.Id, account.Id);
		Assert.Equal(saved.Token, FAS.CurrentUser.Token);
	}

	[Fact]
	public void PatchedAccountIsFoundThroughTheUserLookups()
	{
		BootSdk();
		// Six hex digits make the name unique per run; the 9-character prefix searched below is
		// "Patched" plus its first two digits.
		string name = "Patched" + Guid.NewGuid().ToString("N").Substring(0, 6);
		var (patched, error) = Call<User>(cb => FASUser.PatchAccount(name, "likes puzzles", null, cb));
		Assert.Null(error);
		Assert.Equal(name, patched.Name);
		string id = FAS.CurrentUser.Id;

		var (account, accountError) = Call<User>(cb => FASUser.GetAccount(cb));
		Assert.Equal("likes puzzles", account.Description);
		var (looked, lookError) = Call<User>(cb => FASUser.GetUser(id, cb));
		Assert.Equal(name, looked.Name);
		var (byPrefix, meta, listError) = Call<User>(cb => FASUser.GetUserList(name.Substring(0, 9), null, cb));
		Assert.Null(listError);
		Assert.Equal(new[] { id }, byPrefix.Select(u => u.Id).ToArray());
		// Only this user matches the prefix, so the total count is 1.
		Assert.Equal(1u, meta.TotalCount);

		string uid = "tw-" + name;
		var (sns, snsError) = Call<SnsAccount>(cb => FASUser.SetSnsAccount(uid, "twitter", cb));
		Assert.Null(snsError);
		// The SNS lookup's callback takes only a list and an error, so they are packed with a null
		// meta into one tuple to fit Call's three-part result.
		var (bySns, snsMeta, snsListError) = Call<(IList<User>, ListMeta, Error)>(cb => FASUser.GetUserList(uid, "twitter", (l, e) => cb((l, null, e))));
		Assert.Equal(new[] { id }, bySns.Select(u => u.Id).ToArray());
	}

	[Fact]
	public void ReportedScoreIsReadBackThroughTheRankingAndTheUserRank()
	{
		BootSdk();
		string me = FAS.CurrentUser.Id;
		// report_board keeps each user's best score, higher first, and is used by no other test,
		// so this score is the only one on it.
		Score reported = Report("report_board", 1200);
		Assert.Equal(me, reported.User.Id);

		var (read, readError) = Call<Score>(cb => FASLeaderboard.GetScore("report_board", reported.Id, cb));
		Assert.Equal(1200, read.Value);
		IList<Score> daily = Ranking("report_board", FASLeaderboard.Period.Daily);
		Assert.Equal(reported.Id, daily.Single().Id);
		Assert.Equal(me, daily.Single().User.Id);
		Rank rank = UserRank("report_board", me, FASLeaderboard.Period.Weekly);
		Assert.Equal(1, rank.Ranking);
		Assert.Equal(1200, rank.Score.Value);

		Assert.Null(Call<Error>(cb => FASLeaderboard.DeleteScore("report_board", reported.Id, cb)));
		// Once the score is deleted, the user has no rank on the board, so UserRank gives null.
		Assert.Null(UserRank("report_board", me, FASLeaderboard.Period.Whole));
	}

	[Fact]
	public void RankingOrdersTwoUsersByTheBoardsRule()
	{
		BootSdk();
		User first = FASUser.LoadSignedUpUsers().First(u => u.Id == FAS.CurrentUser.Id);
		// Trace: on the ascending best-score board the first user keeps 30 and the rival keeps 40,
		// so the first user ranks 1. On the descending recent-score board the first user's last
		// score is 10 and the rival's is 50, so the rival ranks 1.
		Report("lowest_time", 50);
		Report("lowest_time", 30);
		Report("last_play", 100);
		Report("last_play", 10);

		User second = SignUpAndLogIn("Rival");
		Report("lowest_time", 40);
		Report("last_play", 50);

		// Best score, ascending: each user's lowest, the lowest first.
		IList<Score> lowest = Ranking("lowest_time", FASLeaderboard.Period.Whole);
		Assert.Equal(new[] { first.Id, second.Id }, lowest.Select(s => s.User.Id).ToArray());
		Assert.Equal(new[] { 30, 40 }, lowest.Select(s => s.Value).ToArray());
		// Recent score, descending: each user's last, the highest first.
		IList<Score> last = Ranking("last_play", FASLeaderboard.Period.Whole);
		Assert.Equal(new[] { second.Id, first.Id }, last.Select(s => s.User.Id).ToArray());
		Assert.Equal(new[] { 50, 10 }, last.Select(s => s.Value).ToArray());

		// SignUpAndLogIn left the rival logged in; switching back shows that ranks can be read for
		// another user as well as for oneself.
		LogInAs(first);
		Assert.Equal(2, UserRank("lowest_time", second.Id, FASLeaderboard.Period.Daily).Ranking);
		Assert.Equal(2, UserRank("last_play", first.Id, FASLeaderboard.Period.Daily).Ranking);
	}

	[Fact]
	public void ErrorAnswersBecomeTheCallbacksError()
	{
		BootSdk();
		// The official user's name is already taken, so the patch fails with that code and gives
		// no user.
		var (user, nameError) = Call<User>(cb => FASUser.PatchAccount(FAS.OfficialUser.Name, null, null, cb));
		Assert.Null(user);
		Assert.Equal((int)Error.ErrorCode.NameHasAlreadyBeenTaken, nameError.Code);
	}

	[Fact]
	public void UserScoresComeInPagesWithTheirMeta()
	{
		BootSdk();
		string me = FAS.CurrentUser.Id;
		int answered = 0;
		Error failed = null;
		// All 21 reports go out without waiting; each answer counts up, and failed keeps the first
		// error seen.
		for (int i = 1; i <= 21; i++)
		{
			FASLeaderboard.ReportScore("paged_board", i * 10, (s, e) => { failed = failed ?? e; answered++; });
		}
		// Frames run for up to 30 seconds until every report is answered.
		Assert.True(Engine.Run(30f, () => answered == 21), "reports not answered");
		Assert.Null(failed);

		var (page1, meta1, error1) = Call<Score>(cb => FASLeaderboard.GetUserScores("paged_board", me, Leaderboard.UsedScoreTypes.BestScore, 1, cb));
		Assert.Null(error1);
		// Trace: scores 10 to 210 make 21, and with 20 per page the first page holds 20, best
		// first (210), and names page 2 as next.
		Assert.Equal(20, page1.Count);
		Assert.Equal(210, page1[0].Value);
		Assert.Equal(21u, meta1.TotalCount);
		Assert.Equal(2u, meta1.TotalPages);
		Assert.Equal(2u, meta1.NextPage);
		var (page2, meta2, error2) = Call<Score>(cb => FASLeaderboard.GetUserScores("paged_board", me, Leaderboard.UsedScoreTypes.BestScore, 2, cb));
		Assert.Equal(new[] { 10 }, page2.Select(s => s.Value).ToArray());
		// The second page is the last one, holding the lowest score, so it names no next page.
		Assert.Null(meta2.NextPage);
	}
}
