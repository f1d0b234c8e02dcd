using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using Xunit;
using static TestCalls;

// The player's path through the game, by the player's own scene builders and commands: splash, title,
// lobby, the tutorial, a round with taps, the dialogs after the time runs out, the result, back to the
// lobby, and the PlayerData saved. Frames are 1/60 s, run at once.
[Collection("Engine")]
public class PlayerTests
{
	static readonly string[] plainColours = { "RED", "BLUE", "GREEN", "PURPLE", "YELLOW" };
	static readonly string[] dialogAnswers = { "ContinueCancel", "HighScoreOk", "MaxChainOk", "LevelUpOk", "CharaGetOk", "CharaLevelUpOk", "VoiceGetOk" };
	readonly Commands commands = new Commands(false);

	void Do(params string[] lines)
	{
		foreach (string line in lines) Assert.True(commands.Run(line, TextWriter.Null), line);
	}

	[Fact]
	public void ARoundFromTheTitleToTheResultIsPlayedAndSaved()
	{
		ResetStartState();
		Boot.Start(Path.Combine(Path.GetTempPath(), "prirerex-player-test-" + Guid.NewGuid().ToString("N")));
		ReloadDataBase();

		Do("wait 1");
		Assert.Contains("CompanyLogo", commands.Show());
		Do("wait 4");
		Assert.Contains("LobbyButton [button]", commands.Show());
		Do("click LobbyButton", "wait 2");
		string lobby = commands.Show();
		Assert.Contains("Level = 1", lobby);
		Assert.Contains("Exp fill 0.00", lobby);
		Assert.Contains("Hearts = ♥♥♥♥♥", lobby);
		Do("click StartButton", "wait 2");
		Assert.Contains("Hearts = ♥♥♥♥♡", commands.Show());
		Do("click TutorialSkip", "wait 5");

		string screen = commands.Show();
		Assert.Contains("step IDLE", screen);
		for (int i = 0; i < 6; i++)
		{
			Do("tap " + PlainBlock(commands.Show(), i), "wait 1.5");
		}
		screen = commands.Show();
		Assert.True(int.Parse(Regex.Match(screen, @"board: score (\d+)").Groups[1].Value) > 0, screen);
		Assert.DoesNotContain("Deleted: \"削除数 000\"", screen);

		// The time runs out; the dialogs that follow are answered until the result.
		for (int i = 0; i < 300 && !screen.Contains("ResultLobby [button]"); i++)
		{
			Do("wait 1");
			screen = commands.Show();
			string answer = dialogAnswers.FirstOrDefault(a => screen.Contains(a + " [button]"));
			if (answer != null) Do("click " + answer);
		}
		Assert.Contains("ResultLobby [button]", screen);
		Do("click ResultLobby", "wait 3", "click RecordButton", "wait 1");
		Assert.Contains("PlayCount: \"1\"", commands.Show());

		DataBase.PlayerInfo saved = Prirerex.JSONUtil.ToObject<DataBase.PlayerInfo>(PlayerPrefs.GetString("PlayerData"), true);
		Assert.Equal(1, saved.play_count);
		Assert.True(saved.high_score > 0);
		Assert.Equal(4, saved.heart_num);
		Assert.Equal(1, saved.tutorial_step);
	}

	/// <summary>The screen point ("X Y") of the n-th block of a plain colour on the shown board.</summary>
	static string PlainBlock(string screen, int n)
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
