using System;
using System.IO;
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
		AnswerToResult(commands, Do);
		Do("click ResultLobby", "wait 3", "click RecordButton", "wait 1");
		Assert.Contains("PlayCount: \"1\"", commands.Show());

		DataBase.PlayerInfo saved = Prirerex.JSONUtil.ToObject<DataBase.PlayerInfo>(PlayerPrefs.GetString("PlayerData"), true);
		Assert.Equal(1, saved.play_count);
		Assert.True(saved.high_score > 0);
		Assert.Equal(4, saved.heart_num);
		Assert.Equal(1, saved.tutorial_step);
	}
}
