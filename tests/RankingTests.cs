using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cyvanix.AppSteroid;
using Player;
using UnityEngine;
using Xunit;
using static TestCalls;

// The game's ranking jobs through the AppServer stand-in, by the player booted with the server setting
// (as --server URL --cert FILE): a round's score sent and shown by the lobby's ranking view, and a
// score whose sending failed sent again at the next title→lobby. Game frames are 1/60 s, run at once;
// the network is waited for in real time.
[Collection("Engine")]
public class RankingTests : IDisposable
{
	// The run's server (FAS provisions once a process); each test's lobby reports to a board of its own
	// there, so the board holds that test's scores only.
	readonly AppServerFixture server;
	readonly string folder = Path.Combine(Path.GetTempPath(), "prirerex-ranking-test-" + Guid.NewGuid().ToString("N"));
	readonly Commands commands = new Commands(false);
	readonly List<string> log = new List<string>();

	public RankingTests(AppServerFixture server)
	{
		this.server = server;
		Application.logMessageReceived += Logged;
	}

	public void Dispose()
	{
		Application.logMessageReceived -= Logged;
		// A new process starts at the splash again.
		HomeMainManager.homeState = HomeMainManager.HomeState.NULL;
	}

	void Logged(string text, string trace, LogType type) { lock (log) log.Add(text); }

	bool Logged(string start) { lock (log) return log.Any(l => l.StartsWith(start)); }

	void Do(params string[] lines)
	{
		foreach (string line in lines) Assert.True(commands.Run(line, TextWriter.Null), line);
	}

	/// <summary>
	/// Starts the player pointed at the server, its lobby reporting to the board, with the saved PlayerInfo
	/// changed as given, and goes from the title to the lobby once the SDK has logged in.
	/// </summary>
	void StartToLobby(string board, Action<DataBase.PlayerInfo> saved = null)
	{
		ResetStartState();
		Player.Boot.Start(folder, server.Url, server.CertFile);
		FasOperator.fasManager.leaderboard1ID = board;
		ReloadDataBase();
		if (saved != null) saved(DataBase.Instance._PlayerInfo);
		Assert.True(Engine.Run(40f, () => FAS.Initialized), "no provisioning");
		Assert.True(Engine.Run(40f, () => FASUser.IsLoggedIn()), "FAS did not log in");
		Do("wait 5", "click LobbyButton", "wait 2");
	}

	/// <summary>Opens the lobby's ranking view and waits for its weekly score.</summary>
	string Ranking(int score)
	{
		Do("click RankingButton");
		string expected = "WeekHighScore: \"" + UICommon.GetCommaDelimitedStr(score) + "\"";
		string screen = "";
		Engine.Run(30f, () => (screen = commands.Show()).Contains(expected));
		return screen;
	}

	[Fact]
	public void RoundsScoreIsSentAndShownWithItsRank()
	{
		StartToLobby("ranking_round");
		Do("click StartButton", "wait 2", "click TutorialSkip", "wait 5");
		string screen = commands.Show();
		Do("tap " + PlainBlock(screen, 0), "wait 1.5");
		AnswerToResult(commands, Do);
		Do("click ResultLobby", "wait 3");
		Assert.True(Engine.Run(30f, () => Logged("[Cyvanix] スコア送信:")), "score not sent");

		int score = DataBase.Instance._PlayerInfo.high_score;
		screen = Ranking(score);
		Assert.Contains("WholeRank: \"1\"", screen);
		Assert.Contains("WholeHighScore: \"" + UICommon.GetCommaDelimitedStr(score) + "\"", screen);
		Assert.Contains("WeekRank: \"1\"", screen);
	}

	[Fact]
	public void ScoreThatFailedToSendIsSentAtTheNextLobby()
	{
		// What a round's failed send leaves: the high score saved, its send flags at 0.
		const int score = 98765432;
		StartToLobby("ranking_resend", p => { p.high_score = p.weekly_high_score = score; p.FasSendScore = p.FasSendHiScore = 0; });
		Assert.True(Engine.Run(30f, () => DataBase.Instance._PlayerInfo.FasSendHiScore == 1), "score not sent again");

		string screen = Ranking(score);
		Assert.Contains("WholeRank: \"1\"", screen);
		Assert.Contains("WholeHighScore: \"98,765,432\"", screen);
	}
}
