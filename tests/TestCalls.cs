using System;
using System.Collections.Generic;
using System.Linq;
using Player;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using UnityEngine;
using Xunit;

/// <summary>
/// Helpers the test classes share (they take them by `using static TestCalls;`): the SDK's calls run until they
/// answer, its users signed up and logged in, and the game's start state reset as a new process has it.
/// </summary>
static class TestCalls
{
	/// <summary>Runs frames in real time until the callback answers; gives what it was called with.</summary>
	public static T Call<T>(Action<Action<T>> start)
	{
		bool done = false;
		T result = default(T);
		start(r => { result = r; done = true; });
		Assert.True(Engine.Run(30f, () => done), "no answer in time");
		return result;
	}

	public static (T, Error) Call<T>(Action<Action<T, Error>> start)
	{
		return Call<(T, Error)>(cb => start((r, e) => cb((r, e))));
	}

	public static (IList<T>, ListMeta, Error) Call<T>(Action<Action<IList<T>, ListMeta, Error>> start)
	{
		return Call<(IList<T>, ListMeta, Error)>(cb => start((l, m, e) => cb((l, m, e))));
	}

	/// <summary>FAS.Init as the game calls it (FAS boots once a process: the run's fixture booted it), until it is provisioned and logged in.</summary>
	public static void BootSdk()
	{
		FAS.Init();
		Assert.True(Engine.Run(40f, () => FAS.Initialized && FASUser.IsLoggedIn() && FAS.OfficialUser != null && !string.IsNullOrEmpty(FAS.AdSessionId)), "FAS did not boot");
	}

	/// <summary>A new user (the name and a unique tail) signed up and logged in, as a second device's player would be.</summary>
	public static User SignUpAndLogIn(string name)
	{
		var (user, error) = Call<User>(cb => FASUser.SignUp(name + Guid.NewGuid().ToString("N").Substring(0, 6), cb));
		Assert.Null(error);
		Assert.Null(Call<Error>(cb => FASUser.RelogIn(cb)));
		return FASUser.LoadSignedUpUsers().Last(u => u.Id == user.Id);
	}

	public static void LogInAs(User saved)
	{
		FASUser.LogOut();
		Assert.Null(Call<Error>(cb => FASUser.LogIn(saved.Id, saved.Token, cb)));
		Assert.Equal(saved.Id, FAS.CurrentUser.Id);
	}

	/// <summary>What a new process starts without: a scene to start from, the ads set up.</summary>
	public static void ResetStartState()
	{
		HomeMainManager.homeState = HomeMainManager.HomeState.NULL;
		AdiMobileManager.imSetup = AdOperator.iMobSetup = false;
	}

	/// <summary>DataBase loads once a process: other tests may have loaded it from another folder.</summary>
	public static void ReloadDataBase()
	{
		DataBase.Instance.LoadPlayerInfo();
		DataBase.Instance.LoadCharInfo();
	}

	static readonly string[] plainColours = { "RED", "BLUE", "GREEN", "PURPLE", "YELLOW" };
	// The dialogs after a round in the code's order, by the button that answers each.
	static readonly string[] resultAnswers = { "ContinueCancel", "HighScoreOk", "MaxChainOk", "LevelUpOk", "CharaGetOk", "CharaLevelUpOk", "VoiceGetOk" };

	/// <summary>Runs the game a second at a time (by run) and answers the dialogs after a round as they come, until the result; the answers with the screens they were given on, the result's last.</summary>
	public static List<KeyValuePair<string, string>> AnswerToResult(Commands commands, Action<string[]> run)
	{
		List<KeyValuePair<string, string>> answered = new List<KeyValuePair<string, string>>();
		string screen = commands.Show();
		for (int i = 0; i < 300 && !screen.Contains("ResultLobby [button]"); i++)
		{
			run(new[] { "wait 1" });
			screen = commands.Show();
			string answer = resultAnswers.FirstOrDefault(a => screen.Contains(" " + a + " [button]"));
			if (answer == null) continue;
			answered.Add(new KeyValuePair<string, string>(answer, screen));
			run(new[] { "click " + answer });
		}
		Assert.Contains("ResultLobby [button]", screen);
		answered.Add(new KeyValuePair<string, string>("Result", screen));
		return answered;
	}

	/// <summary>The screen point ("X Y") of the n-th block of a plain colour on the shown board.</summary>
	public static string PlainBlock(string screen, int n)
	{
		string[] lines = screen.Split('\n');
		int board = Array.FindIndex(lines, l => l.StartsWith("board:"));
		string[] xs = lines[board + 1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(3).ToArray();
		List<string> points = new List<string>();
		for (int row = board + 2; row < lines.Length && lines[row].Trim() != ""; row++)
		{
			string[] cells = lines[row].Split(' ', StringSplitOptions.RemoveEmptyEntries);
			for (int x = 1; x < cells.Length; x++)
				if (plainColours.Contains(cells[x])) points.Add(xs[x - 1] + " " + cells[0]);
		}
		return points[(n * 7) % points.Count];
	}
}
