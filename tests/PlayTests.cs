using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestCalls;

/// <summary>
/// The SDK's play jobs against the AppServer stand-in, booted as the player boots it: match making
/// and invitations, events, play stats, key-value storage, stickers, notifications and the event hub.
/// </summary>
[Collection("Engine")]
public class PlayTests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so this constructor runs before every test. The
	/// data folder has to be set before BootSdk, which waits until the SDK is initialized and
	/// logged in.
	/// </summary>
	public PlayTests(AppServerFixture server)
	{
		Application.DataFolder = server.DataFolder;
		BootSdk();
	}

	/// <summary>
	/// Runs one SDK call through TestCalls.Call, fails the test if the callback brought an error,
	/// and otherwise returns the result.
	/// </summary>
	static T Ok<T>(Action<Action<T, Error>> start)
	{
		var (result, error) = Call(start);
		Assert.Null(error);
		return result;
	}

	/// <summary>
	/// Adapts a paged callback of (list, meta, error) to the two-argument form Ok expects by
	/// dropping the ListMeta. Callers get only the list, and any error still fails the test.
	/// </summary>
	static IList<T> Page<T>(Action<Action<IList<T>, ListMeta, Error>> start)
	{
		return Ok<IList<T>>(cb => start((l, m, e) => cb(l, e)));
	}

	/// <summary>Plays the push service: hands the session user's pushes to the SDK's receiver, as the push plugin does.</summary>
	static List<string> DeliverPushes(int times = 1)
	{
		// Because no body is passed, this is a GET. The session token header makes the server
		// answer with the current user's pushes, so the right user must be logged in before
		// calling.
		WWW www = new WWW("https://" + FAS.Host + "/notification/pushes", null, new Dictionary<string, string> { { FAS.HeaderSessionToken, FAS.Instance.Client.AccessToken.Token } });
		Assert.True(Engine.Run(30f, () => www.isDone), "no pushes");
		// The reply is a JSON array of strings, and each string is one push payload in the form
		// the receiver's OnMessage takes.
		List<string> pushes = ((List<object>)Json.Deserialize(www.text)).Cast<string>().ToList();
		foreach (string push in pushes)
		{
			// Each payload is sent times times in a row, which lets a test check duplicate
			// handling. The returned list still holds each payload once.
			for (int i = 0; i < times; i++) GameObject.Find("GcmReciever").SendMessage("OnMessage", push);
		}
		return pushes;
	}

	/// <summary>Asks again every half second of frames until the check holds.</summary>
	static bool Eventually(Func<bool> check)
	{
		// With 30 tries half a second apart, this gives up after about 15 seconds. It returns
		// false instead of asserting, so the caller writes the failure message.
		for (int i = 0; i < 30; i++)
		{
			if (check()) return true;
			Engine.Run(0.5f);
		}
		return false;
	}

	static GameObject WaitFor(string name)
	{
		// The object is looked up again after the wait, because the wait's condition does not
		// return the object.
		Assert.True(Engine.Run(30f, () => GameObject.Find(name) != null), name + " not shown");
		return GameObject.Find(name);
	}

	static void Press(string name)
	{
		WaitFor(name).GetComponent<Button>().onClick.Invoke();
		// One frame is stepped after the click, so whatever the handler sets up, such as a new
		// view or a scene load, exists before the next lookup.
		Engine.Step();
	}

	static string Segment()
	{
		// Eight hex characters from a new GUID give each test its own match making segment.
		// Requests left on the shared server by other tests then cannot be matched with this
		// one's.
		return "seg" + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	[Fact]
	public void TwoUsersAreMatchedAndPassTheGameContextByTurns()
	{
		// The timeout is raised to the maximum so the host's lone request is not cancelled while
		// the guest is still being switched in.
		FASMatchMaking.SetMatchMakingTimeOutSeconds(float.MaxValue);
		string segment = Segment();
		User host = SignUpAndLogIn("Host");
		User guest = SignUpAndLogIn("Guest");
		LogInAs(host);
		// Two and two players are asked for, so the match stays Waiting until exactly one more
		// user joins the same segment.
		MatchMakingRequest hosting = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(2, 2, null, null, segment, cb));
		Assert.Equal(Match.Statuses.Waiting, hosting.Match.Status);
		Assert.Equal(hosting.Id, Ok<MatchMakingRequest>(cb => FASMatchMaking.GetMatchMakingRequest(cb)).Id);

		LogInAs(guest);
		MatchMakingRequest joining = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(2, 2, null, null, segment, cb));
		string matchId = hosting.Match.Id;
		Assert.Equal(matchId, joining.Match.Id);
		// The guest's request fills the match, so its answer already shows the match Complete and
		// the request Matched.
		Assert.Equal(Match.Statuses.Complete, joining.Match.Status);
		Assert.Equal(MatchMakingRequest.Statuses.Matched, joining.Status);

		LogInAs(host);
		Match listed = Ok<IList<Match>>(cb => FASMatchMaking.GetMatchList(cb)).Single(m => m.Id == matchId);
		// The players are listed in the order they joined: the host first, then the guest.
		Assert.Equal(new[] { host.Id, guest.Id }, listed.Players.Select(p => p.User.Id).ToArray());
		Assert.All(listed.Players, p => Assert.Equal(Cyvanix.AppSteroid.Models.Player.Status.Matched, p.State));
		// The host writes the first context and names the guest as the next player, so the update
		// count starts at 1.
		GameContext first = Ok<GameContext>(cb => FASMatchMaking.UpdateGameContext(matchId, "{\"board\":[1,2],\"turn\":1}", guest.Id, cb));
		Assert.Equal(1u, first.UpdatedCount);

		LogInAs(guest);
		GameContext received = Ok<GameContext>(cb => FASMatchMaking.GetGameContext(matchId, cb));
		Assert.Equal("{\"board\":[1,2],\"turn\":1}", received.Value);
		Assert.Equal(host.Id, received.UpdatedBy.Id);
		Assert.Equal(guest.Id, received.NextPlayer.Id);
		// The guest passes the count it read (1) with its update, and the server then reports 2 to
		// the host.
		Ok<GameContext>(cb => FASMatchMaking.UpdateGameContext(matchId, "{\"board\":[1,2,3],\"turn\":2}", host.Id, received.UpdatedCount, cb));

		LogInAs(host);
		GameContext back = Ok<GameContext>(cb => FASMatchMaking.GetGameContext(matchId, cb));
		Assert.Equal("{\"board\":[1,2,3],\"turn\":2}", back.Value);
		Assert.Equal(host.Id, back.NextPlayer.Id);
		Assert.Equal(2u, back.UpdatedCount);
		// After disposal, a fresh GetMatch must also report Disposed, which shows the state was
		// stored and not only echoed in the reply.
		Assert.Equal(Match.Statuses.Disposed, Ok<Match>(cb => FASMatchMaking.DisposeMatch(matchId, cb)).Status);
		Assert.Equal(Match.Statuses.Disposed, Ok<Match>(cb => FASMatchMaking.GetMatch(matchId, cb)).Status);
	}

	[Fact]
	public void PushedInvitationIsAcceptedThroughTheObserversDialogAndView()
	{
		FASMatchMaking.SetMatchMakingTimeOutSeconds(float.MaxValue);
		// The registered builder creates a marker object, so loading this scene after acceptance
		// can be seen as that object existing.
		SceneManager.Register("PlayAfterInvitation", () => new GameObject("PlayAfterInvitationMarker"));
		User guest = SignUpAndLogIn("Guest");
		User host = SignUpAndLogIn("Host");
		// Invited users are passed here instead of a player count. The match starts as Inviting,
		// with one Invited invitation for the guest.
		MatchMakingRequest hosting = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(new[] { guest.Id }, "Beat my chain & 3+ combos", cb));
		Assert.Equal(Match.Statuses.Inviting, hosting.Match.Status);
		Assert.Equal(MatchMakingInvitation.Statuses.Invited, hosting.Invitations.Single().Status);

		LogInAs(guest);
		// Ask makes the SDK show a confirmation dialog when the invitation push arrives. The scene
		// name set next is loaded once the invitation is accepted.
		FASMatchMaking.SetIncomingMatchMakingInvitationBehavior(FASMatchMaking.IncomingMatchMakingInvitationBehavior.Ask);
		FASMatchMaking.SetReturnSceneNameAfterIncomingMatchMakingAccepted("PlayAfterInvitation");
		Assert.Single(DeliverPushes());
		Assert.Contains(hosting.User.Name, WaitFor("DialogMessage").GetComponent<Text>().text);
		Press("DialogPositiveButton");
		// The invitation view joins the inviter's name and the message with " : ". The message has
		// an ampersand and a plus in it, and they must come through unchanged.
		Assert.Equal(hosting.User.Name + " : Beat my chain & 3+ combos", WaitFor("InvitationMessage").GetComponent<Text>().text);
		// Answering the dialog's positive button has already completed the match on the server,
		// before the view's own accept button is pressed.
		Match accepted = Ok<Match>(cb => FASMatchMaking.GetMatch(hosting.Match.Id, cb));
		Assert.Equal(Match.Statuses.Complete, accepted.Status);
		Assert.Equal(new[] { host.Id, guest.Id }, accepted.Players.Select(p => p.User.Id).ToArray());
		Press("InvitationAcceptButton");
		// Pressing accept closes the invitation GUI and loads the registered return scene, which
		// the marker object shows.
		Assert.Null(GameObject.Find("FASMatchMakingInvitationGUI"));
		Assert.NotNull(GameObject.Find("PlayAfterInvitationMarker"));
		SceneManager.UnloadSceneAsync("PlayAfterInvitation");

		LogInAs(host);
		Match completed = null;
		Action<Match> onCompleted = m => completed = m;
		// The host's pushes include the match's completion, which must raise this event. The
		// handler is removed in finally so it does not outlive the test.
		FASEvent.OnMatchMakingMatchCompleted += onCompleted;
		try
		{
			DeliverPushes();
			Assert.True(Engine.Run(10f, () => completed != null), "no completion event");
		}
		finally
		{
			FASEvent.OnMatchMakingMatchCompleted -= onCompleted;
		}
		Assert.Equal(hosting.Match.Id, completed.Id);
		// Handling the completion also sets the SDK's current match to the completed one.
		Assert.Equal(hosting.Match.Id, FASMatchMaking.currentMatch.Id);
	}

	[Fact]
	public void DeclineFromTheDialogDisposesTheMatchAndTheInviterCancelsAnInvitation()
	{
		FASMatchMaking.SetMatchMakingTimeOutSeconds(float.MaxValue);
		User guest = SignUpAndLogIn("Guest");
		User host = SignUpAndLogIn("Host");
		MatchMakingRequest declined = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(new[] { guest.Id }, "Rematch?", cb));
		LogInAs(guest);
		FASMatchMaking.SetIncomingMatchMakingInvitationBehavior(FASMatchMaking.IncomingMatchMakingInvitationBehavior.Ask);
		Assert.Single(DeliverPushes());
		Press("DialogNegativeButton");
		// The decline reaches the server asynchronously, so the match is polled until it shows
		// Disposed.
		Assert.True(Eventually(() => Ok<Match>(cb => FASMatchMaking.GetMatch(declined.Match.Id, cb)).Status == Match.Statuses.Disposed), "the match was not disposed");

		LogInAs(host);
		// Two to three players with one invited user and no segment. The host cancels the
		// invitation before the guest answers it.
		MatchMakingRequest cancelled = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(2, 3, new[] { guest.Id }, "Later", null, cb));
		// The single-argument form of Call returns just the Error, which is null on success.
		Assert.Null(Call<Error>(cb => FASMatchMaking.CancelMatchMakingInvitation(cancelled.Invitations.Single().Id, cb)));
		Assert.Equal(Cyvanix.AppSteroid.Models.Player.Status.Cancelled, Ok<Match>(cb => FASMatchMaking.GetMatch(cancelled.Match.Id, cb)).Players.Single(p => p.User.Id == guest.Id).State);
	}

	[Fact]
	public void MatchStillOpenAtTheTimeoutIsCompletedOrElseItsRequestCancelled()
	{
		User host = SignUpAndLogIn("Host");
		User guest = SignUpAndLogIn("Guest");
		LogInAs(host);
		try
		{
			// Alone: the match cannot complete, so the request is cancelled and the empty match disposed.
			FASMatchMaking.SetMatchMakingTimeOutSeconds(1f);
			// With a 1 second timeout and no one to join, the lone request is cancelled and its
			// empty match disposed.
			MatchMakingRequest alone = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(2, 2, null, null, Segment(), cb));
			Assert.True(Eventually(() => Ok<Match>(cb => FASMatchMaking.GetMatch(alone.Match.Id, cb)).Status == Match.Statuses.Disposed), "not cancelled");
			// Once the request is cancelled, the user has no request left, so the lookup answers
			// 404 in the error part of the tuple.
			Assert.Equal(404, Call<MatchMakingRequest>(cb => FASMatchMaking.GetMatchMakingRequest(cb)).Item2.Code);

			// Two of at most three: the match completes with them.
			FASMatchMaking.SetMatchMakingTimeOutSeconds(4f);
			// At least two and at most three players. After the guest joins, the match is still
			// Waiting, because a third player could still come.
			MatchMakingRequest open = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(2, 3, null, null, Segment(), cb));
			LogInAs(guest);
			Assert.Equal(Match.Statuses.Waiting, Ok<MatchMakingRequest>(cb => FASMatchMaking.JoinMatch(open.Match.Id, cb)).Match.Status);
			// When the 4 second timeout passes with two players, which meets the minimum, the
			// match completes with them.
			Assert.True(Eventually(() => Ok<Match>(cb => FASMatchMaking.GetMatch(open.Match.Id, cb)).Status == Match.Statuses.Complete), "not completed");
		}
		finally
		{
			// The timeout is set back to the maximum even on failure, because the setting is
			// process-wide.
			FASMatchMaking.SetMatchMakingTimeOutSeconds(float.MaxValue);
		}
	}

	[Fact]
	public void EventboardRankingHoldsAScoreReportedDuringTheEvent()
	{
		User me = SignUpAndLogIn("Eventer");
		// The server's seeded events are used here: one ongoing event, spring_cup, and one past
		// event, first_cup.
		GameEvent cup = Page<GameEvent>(cb => FASLeaderboard.GetEventList(GameEvent.Status.Ongoing, cb)).Single();
		Assert.Equal("spring_cup", cup.Id);
		Assert.Equal("Spring Cup", Ok<GameEvent>(cb => FASLeaderboard.GetEvent(cup.Id, cb)).Name);
		Assert.Equal(new[] { "first_cup" }, Page<GameEvent>(cb => FASLeaderboard.GetEventList(GameEvent.Status.Past, cb)).Select(e => e.Id).ToArray());
		Eventboard board = Page<Eventboard>(cb => FASLeaderboard.GetEventboardList(cup.Id, cb)).Single();
		Assert.Equal("prirerex_score", board.Leaderboard.Id);
		Assert.Equal(cup.Id, board.Event.Id);
		// The list of all eventboards covers both events, in the order the server returns them.
		Assert.Equal(new[] { "spring_cup_score", "first_cup_score" }, Page<Eventboard>(cb => FASLeaderboard.GetAllEventboardList(cb)).Select(b => b.Id).ToArray());
		Assert.Equal("prirerex_score", Ok<Eventboard>(cb => FASLeaderboard.GetEventboard(board.Id, cb)).Leaderboard.Id);

		// The score is reported to the plain leaderboard and must also appear on the eventboard of
		// the ongoing event, which is tied to that leaderboard.
		Score reported = Ok<Score>(cb => FASLeaderboard.ReportScore("prirerex_score", 987654, cb));
		IList<Score> ranking = Page<Score>(cb => FASLeaderboard.GetEventboardRanking(board.Id, cb));
		Assert.Equal(987654, ranking.Single(s => s.Id == reported.Id).Value);
		Rank rank = Ok<Rank>(cb => FASLeaderboard.GetEventboardUserRank(board.Id, me.Id, cb));
		Assert.Equal(reported.Id, rank.Score.Id);
		// The user's rank is the 1-based position of the score in the ranking. For example, a
		// score at index 0 has rank 1.
		Assert.Equal(ranking.IndexOf(ranking.Single(s => s.Id == reported.Id)) + 1, rank.Ranking);
		// The past event's eventboard holds no score reported now.
		Assert.DoesNotContain(Page<Score>(cb => FASLeaderboard.GetEventboardRanking("first_cup_score", cb)), s => s.Id == reported.Id);
	}

	[Fact]
	public void AccountStatsHoldTheUsedScoreAndTheStoredValues()
	{
		User me = SignUpAndLogIn("Stats");
		// Two reports, of 500 and then 300. The stat checked below still shows 500, so the later,
		// lower score does not replace it.
		Ok<Score>(cb => FASLeaderboard.ReportScore("prirerex_score", 500, cb));
		Ok<Score>(cb => FASLeaderboard.ReportScore("prirerex_score", 300, cb));
		Ok<List<KeyValue>>(cb => FASStorage.SetObjectForKey("gold", "medal", cb));

		IList<Stat> mine = Page<Stat>(cb => FASPlayStats.GetAccountStat(cb));
		Assert.Contains(mine, s => s.Type == Stat.Kind.Leaderboard && s.Label == "Score" && s.Value == "500");
		Assert.Contains(mine, s => s.Type == Stat.Kind.KeyValue && s.Label == "medal" && s.Value == "gold");
		// Only the label of the user stat is checked, because its value depends on how often the
		// app has launched.
		Assert.Contains(mine, s => s.Type == Stat.Kind.User && s.Label == "launch_count");
		SignUpAndLogIn("Viewer");
		// A different user reads the first user's stats and must see the same labels and values,
		// in the same order.
		IList<Stat> theirs = Page<Stat>(cb => FASPlayStats.GetStatList(new[] { me.Id }, cb));
		Assert.Equal(mine.Select(s => s.Label + "=" + s.Value), theirs.Select(s => s.Label + "=" + s.Value));
	}

	[Fact]
	public void StoredValueComesBackFromTheServerWhenTheLocalStoreIsLost()
	{
		SignUpAndLogIn("Saver");
		// A 150-character note makes the stored value longer than a short string.
		string note = new string('*', 150);
		var save = new Dictionary<string, object> { { "stage", 12 }, { "note", note } };
		List<KeyValue> sent = Ok<List<KeyValue>>(cb => FASStorage.SetObjectForKey(save, "save_slot1", cb));
		Assert.Equal("save_slot1", sent.Single().Key);
		Ok<List<KeyValue>>(cb => FASStorage.SetObjectForKey("gold", "medal", cb));
		// The keys come back in this order: medal, then save_slot1.
		Assert.Equal(new[] { "medal", "save_slot1" }, Ok<List<string>>(cb => FASStorage.GetAllKeys(cb)).ToArray());
		// The argument is a key prefix, so only save_slot1 matches.
		KeyValue saved = Ok<List<KeyValue>>(cb => FASStorage.GetAllKeyValueData("save_", cb)).Single();
		// Whole numbers come back as long after the JSON round trip, so 12 is read back as 12L.
		Assert.Equal(12L, ((IDictionary)saved.Value)["stage"]);

		// A new install: the local store is gone until it is synchronized with the server.
		KeyValueDataStorageService.DeleteLocalDB();
		// Once the local database is deleted, reads fail locally instead of going to the server.
		Assert.Equal((int)Error.ErrorCode.AccessingLoacalDatabaseFailed, Call<object>(cb => FASStorage.GetObjectForKey("save_slot1", cb)).Item2.Code);
		// Synchronize fills the local store from the server, and after that the same read succeeds
		// with the full dictionary.
		Assert.Null(Call<Error>(cb => FASStorage.Synchronize(cb)));
		var restored = (IDictionary)Ok<object>(cb => FASStorage.GetObjectForKey("save_slot1", cb));
		Assert.Equal(12L, restored["stage"]);
		Assert.Equal(note, restored["note"]);

		Assert.Null(Call<Error>(cb => FASStorage.RemoveObjectForKey("save_slot1", cb)));
		Assert.Equal(new[] { "medal" }, Ok<List<string>>(cb => FASStorage.GetAllKeys(cb)).ToArray());
		// After removal, reading the key gives an error, not a null value.
		Assert.NotNull(Call<object>(cb => FASStorage.GetObjectForKey("save_slot1", cb)).Item2);
	}

	[Fact]
	public void UpdatedValueIsReadBackAlsoFromAFileThatHoldsTheKeyTwice()
	{
		SignUpAndLogIn("Updater");
		Ok<List<KeyValue>>(cb => FASStorage.SetObjectForKey(7, "v_level", cb));
		Ok<List<KeyValue>>(cb => FASStorage.SetObjectForKey(8, "v_level", cb));
		Assert.Equal(8L, Ok<object>(cb => FASStorage.GetObjectForKey("v_level", cb)));

		// A file written before keys were unique: the key's row twice, the older first.
		SQLiteDatabase db = new SQLiteDatabase();
		// The SDK's local store is the SQLite file FASData.db in the persistent data path.
		db.Open(System.IO.Path.Combine(Application.persistentDataPath, "FASData.db"));
		// Dropping the index kvstore_key allows duplicate key rows, and the insert copies the
		// existing v_level row once.
		foreach (string sql in new[] { "drop index kvstore_key;", "insert into kvstore select * from kvstore where key = 'v_level';" })
		{
			SQLiteQuery q = new SQLiteQuery(db, sql);
			q.Step();
			q.Release();
		}
		db.Close();
		// Writing after the duplication must still update the key, and the read must return the
		// new 9 rather than an older copy.
		Ok<List<KeyValue>>(cb => FASStorage.SetObjectForKey(9, "v_level", cb));
		Assert.Equal(9L, Ok<object>(cb => FASStorage.GetObjectForKey("v_level", cb)));
	}

	[Fact]
	public void ValueOfATypeTheStoreDoesNotTakeIsRefusedAndNotStored()
	{
		SignUpAndLogIn("Refused");
		List<Error> answers = new List<Error>();
		// The callback is recorded rather than waited on through Ok, so the test can check it
		// answers exactly once and with an error.
		FASStorage.SetObjectForKey(7L, "plays", (list, e) => answers.Add(e));
		// Two seconds of frames are run to give the callback time to arrive.
		Engine.Run(2f);
		Assert.Equal((int)Error.ErrorCode.InvalidTypeOfKeyValueStore, answers.Single().Code);
		// The refused value must leave no key behind, both in the key list and in the local
		// database read.
		Assert.Empty(Ok<List<string>>(cb => FASStorage.GetAllKeys(cb)));
		Assert.Equal((int)Error.ErrorCode.AccessingLoacalDatabaseFailed, Call<object>(cb => FASStorage.GetObjectForKey("plays", cb)).Item2.Code);
	}

	[Fact]
	public void StickerSetsAreListedWithTheirStickers()
	{
		// The call is made with 1 and is expected to give exactly one sticker set, the seeded one.
		StickerSet set = Page<StickerSet>(cb => FASSticker.GetStickerSetList(1, cb)).Single();
		Assert.Equal("Prirerex Friends", set.Name);
		Assert.Equal(new[] { "101", "102" }, set.Stickers.Select(s => s.Id).ToArray());
		// Fetching the set by its id must give the same sticker names, in the same order, as the
		// listed set.
		Assert.Equal(set.Stickers.Select(s => s.Name), Ok<StickerSet>(cb => FASSticker.GetStickerSet(set.Id, cb)).Stickers.Select(s => s.Name));
		Sticker sticker = Ok<Sticker>(cb => FASSticker.GetSticker("102", cb));
		Assert.Equal("Rei waves", sticker.Name);
		Assert.Equal(set.Id, sticker.StickerSetId);
	}

	[Fact]
	public void PushedMessageRaisesTheHubsEventOnceAndIsFetchedById()
	{
		// The editor holds no push token: registering is refused at once, unregistering finds no token.
		Assert.Equal((int)Error.ErrorCode.Unknown, Call<Error>(cb => FASNotification.RegisterRemoteNotification(cb)).Code);
		// With no token stored, unregistering reports UnableToRegisterNotification, while
		// registering failed with Unknown.
		Assert.Equal((int)Error.ErrorCode.UnableToRegisterNotification, Call<Error>(cb => FASNotification.UnregisterRemoteNotification(cb)).Code);

		User guest = SignUpAndLogIn("Guest");
		SignUpAndLogIn("Host");
		MatchMakingRequest hosting = Ok<MatchMakingRequest>(cb => FASMatchMaking.CreateMatchMakingRequest(new[] { guest.Id }, "Quiet invite", cb));
		LogInAs(guest);
		// DoNothing shows no dialog, but the hub's invitation event must still be raised.
		FASMatchMaking.SetIncomingMatchMakingInvitationBehavior(FASMatchMaking.IncomingMatchMakingInvitationBehavior.DoNothing);
		List<MatchMakingInvitation> raised = new List<MatchMakingInvitation>();
		Action<MatchMakingInvitation> onInvitation = raised.Add;
		FASEvent.OnMatchMakingInvitationCreated += onInvitation;
		List<string> pushes;
		try
		{
			// The same message twice in one batch is processed once.
			pushes = DeliverPushes(2);
			// Each payload was sent twice. The extra second of frames lets any late second
			// handling happen before the event count is checked.
			Engine.Run(1f);
		}
		finally
		{
			FASEvent.OnMatchMakingInvitationCreated -= onInvitation;
		}
		Assert.Equal(hosting.Invitations.Single().Id, raised.Single().Id);
		Assert.Equal("Quiet invite", raised.Single().InvitationMessage);

		// The push payload is JSON, and its meta object carries the id of the notification
		// message.
		string id = (string)((IDictionary)((IDictionary)Json.Deserialize(pushes.Single()))["meta"])["id"];
		// Fetching the message by that id gives the invitation as a typed object, so it can be
		// compared with the one the host created.
		NotificationMessage message = Ok<NotificationMessage>(cb => FAS.Instance.Client.NotificationService.GetNotificationMessageV02(id, cb));
		Assert.Equal(NotificationMessage.ResourceMatchMakingInvitation, message.Resource);
		Assert.Equal(hosting.Invitations.Single().Id, ((MatchMakingInvitation)message.Object).Id);
	}
}
