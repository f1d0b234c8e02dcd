using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Player;
using UnityEngine;
using Xunit;
using static TestCalls;

// A round's jobs, by the player's own scene builders and commands: the rules of a tap and its chains,
// characters and enemies, fever time, the continue and the last bonus, pause and resume; and the rules
// they rest on. A test lays out the board through the game's blocks (Block.SetColorType) to know what a
// tap gives. Frames are 1/60 s, run at once.
[Collection("Engine")]
public class GameRoundTests : IDisposable
{
	// Top row first; R B G P Y the colours, X Rei (CHAR_102), M Mohei (CHAR_121), E the enemy (CHAR_901).
	// No run of three; a tap at (3, 0) drops a run of 3 purples into row 1, and their fall one of 4 blues.
	static readonly string[] chainBoard = { "RYYPRPX", "RBRPPYB", "YBGRYBB", "RRPBBRY", "GPYRRBB", "BPRPBBP", "YBPRPRY", "BRYRYGP" };
	// Mohei at (0, 0) with the enemy beside him; what falls after his bomb makes no run.
	static readonly string[] bombBoard = { "RPBYYRY", "GRBYGYP", "GBRPBGB", "YBGYPPB", "PGRBGPR", "PRPYBGP", "BGYBPPB", "MERGBYP" };
	static readonly Dictionary<char, Block.COLOR_TYPE> colours = new Dictionary<char, Block.COLOR_TYPE> {
		{ 'R', Block.COLOR_TYPE.RED }, { 'B', Block.COLOR_TYPE.BLUE }, { 'G', Block.COLOR_TYPE.GREEN }, { 'P', Block.COLOR_TYPE.PURPLE },
		{ 'Y', Block.COLOR_TYPE.YELLOW }, { 'X', Block.COLOR_TYPE.CHAR_102 }, { 'M', Block.COLOR_TYPE.CHAR_121 }, { 'E', Block.COLOR_TYPE.CHAR_901 } };
	readonly string folder = Path.Combine(Path.GetTempPath(), "prirerex-round-test-" + Guid.NewGuid().ToString("N"));
	readonly Commands commands = new Commands(false);
	readonly List<string> log = new List<string>();

	public GameRoundTests() { Application.logMessageReceived += Logged; }

	public void Dispose()
	{
		Application.logMessageReceived -= Logged;
		Time.timeScale = 1f;
	}

	void Logged(string text, string trace, LogType type) { lock (log) log.Add(text); }

	string LogLine(string pattern) { lock (log) return log.LastOrDefault(l => Regex.IsMatch(l, pattern)); }

	void Do(params string[] lines)
	{
		foreach (string line in lines) Assert.True(commands.Run(line, TextWriter.Null), line);
	}

	static MainControl Control { get { return UnityEngine.Object.FindObjectOfType<MainControl>(); } }
	static TimerControl Timer { get { return UnityEngine.Object.FindObjectOfType<TimerControl>(); } }
	static int Score { get { return Control.score_control.GetTotalScore(); } }

	/// <summary>Starts the game as a new process would, at that player level, and plays to the round's first tap.</summary>
	void StartRound(int level = 1)
	{
		ResetStartState();
		Time.timeScale = 1f;
		Boot.Start(folder);
		ReloadDataBase();
		DataBase.Instance.SetPlayerLevel_Debug(level);
		Do("wait 5", "click LobbyButton", "wait 2", "click StartButton", "wait 2", "click TutorialSkip", "wait 5");
		Assert.Equal(MainControl.STEP.IDLE, Control.step);
	}

	static void SetBoard(string[] rows)
	{
		BlockControl blocks = UnityEngine.Object.FindObjectOfType<BlockControl>();
		for (int y = 0; y < rows.Length; y++)
			for (int x = 0; x < rows[y].Length; x++)
				blocks.blocks[x, rows.Length - 1 - y].SetColorType(colours[rows[y][x]]);
	}

	/// <summary>"tap X Y" at the block (x, y) by the screen points the board shows.</summary>
	string Tap(int x, int y)
	{
		string[] lines = commands.Show().Split('\n');
		int board = Array.FindIndex(lines, l => l.StartsWith("board:"));
		string[] xs = lines[board + 1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(3).ToArray();
		string row = lines[board + 2 + (GameSetting.BLOCK_NUM_Y - 1 - y)].Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
		return "tap " + xs[x] + " " + row;
	}

	/// <summary>Runs frame by frame until the round waits for a tap again.</summary>
	void UntilIdle()
	{
		for (int i = 0; i < 600; i++)
		{
			Do("wait 0.0167");
			if (Control.step == MainControl.STEP.IDLE) return;
		}
		Assert.Fail("the round did not come back to IDLE: " + Control.step);
	}

	/// <summary>Row y of the shown board in the letters of the boards above.</summary>
	static string Row(string screen, int y)
	{
		string[] lines = screen.Split('\n');
		int board = Array.FindIndex(lines, l => l.StartsWith("board:"));
		string[] cells = lines[board + 2 + (GameSetting.BLOCK_NUM_Y - 1 - y)].Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).ToArray();
		return string.Concat(cells.Select(c => c == "." ? '.' : colours.First(k => k.Value.ToString() == c).Key));
	}

	static float Fill(string screen, string name)
	{
		Match m = Regex.Match(screen, name + @" fill ([\d.]+)");
		return m.Success ? float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : 1f;
	}

	// ---- 1: a round's rules ----

	[Fact]
	public void ATapDeletesItsBlockAndTheChainsScoreByTheTableTimesTheChainWithTheirTime()
	{
		StartRound();
		SetBoard(chainBoard);
		float before = Timer.GetCurrentTime();
		Do(Tap(3, 0));
		UntilIdle();

		// The tap: one block at BaseScoreTable(1), 1 s; then 3 purples at (900) x 1 and 4 blues at (1600) x 2,
		// each step giving 0.5 s a block and 0.1 s, while the clock stands.
		Assert.Equal(100 + 900 * 1 + 1600 * 2, Score);
		Assert.Equal(before - 1f / 60 - 1f + (3 * 0.5f + 0.1f) + (4 * 0.5f + 0.1f), Timer.GetCurrentTime(), 3);
		string screen = commands.Show();
		Assert.Contains("Deleted: \"削除数 004\"", screen);
		Assert.Contains("MaxDeleted: \"最大削除数 004\"", screen);
		Assert.Contains("Chain: \"連鎖数 002\"", screen);
		Assert.Contains("MaxChain: \"最大連鎖数 002\"", screen);
		Assert.Contains("Blocks: \"マス:48/56", screen);
		// The bottom rows after the falls.
		Assert.Equal(new[] { "BRYRYGP", "YBRRBRY", "BPYBRRP", "GPPRYBY" }, Enumerable.Range(0, 4).Select(y => Row(screen, y)).ToArray());
	}

	// ---- 2: characters and enemies ----

	[Fact]
	public void CharactersAppearByTheTablesAndATappedOneRunsItsCutInAndSkillOnTheEnemy()
	{
		StartRound();
		// At level 1 the round starts with Ichirouta and the first of the sortie table, Rei.
		BlockControl blocks = UnityEngine.Object.FindObjectOfType<BlockControl>();
		List<Block.COLOR_TYPE> charas = blocks.blocks.Cast<Block>().Where(b => b != null && b.isAllCharacterBlock()).Select(b => b.GetColorType()).OrderBy(c => c).ToList();
		Assert.Equal(new[] { Block.COLOR_TYPE.CHAR_101, Block.COLOR_TYPE.CHAR_102 }, charas);

		SetBoard(bombBoard);
		Do(Tap(1, 0), "wait 1");
		Assert.Equal(0, Score);
		Assert.Equal(Block.COLOR_TYPE.CHAR_901, blocks.blocks[1, 0].GetColorType());

		Do(Tap(0, 0), "wait 0.5");
		Assert.Contains("Cutin_121_01_mohei <", commands.Show());
		UntilIdle();
		Assert.DoesNotContain("Cutin_121_01_mohei <", commands.Show());
		// Mohei's score by his level and the voice drawn, the enemy's by the player level, and his bomb's
		// three blocks (the enemy among them) as one chain.
		int chara = int.Parse(Regex.Match(LogLine("キャラマススコア level:1"), @"result_add_score:(\d+)").Groups[1].Value);
		Assert.NotNull(LogLine("AddEnemyScore enemyType:0 add_score:1000 "));
		Assert.Equal(chara + 1000 + 900, Score);
		Assert.DoesNotContain(blocks.blocks.Cast<Block>(), b => b != null && b.isAllCharacterBlock());
	}

	// ---- 3: fever time ----

	[Fact]
	public void TheFullGaugeBringsTheFeverCutInItsTimeAndDoubledScore()
	{
		StartRound();
		string screen = commands.Show();
		float gauge = Fill(screen, "FiverGauge");
		Assert.True(gauge > 0f && gauge < 0.3f, screen);
		Do("wait 25");
		Assert.Contains("FiverTimeCountDown <", commands.Show());
		float time = Timer.GetCurrentTime();
		for (int i = 0; i < 600 && Control.step != MainControl.STEP.FIVER_TIME_CUTIN; i++) { time = Timer.GetCurrentTime(); Do("wait 0.0167"); }
		screen = commands.Show();
		Assert.Contains("FiverTime <FiverTime>", screen);
		Assert.Contains("TimeAdd(Clone) = 5", screen);
		Assert.NotNull(LogLine("BGM再生:bgm03"));
		Assert.Equal(time - 1f / 60 + GameSetting.ADD_FIVER_TIME + 0.1f, Timer.GetCurrentTime(), 3);
		// The clock stands while the cut-in plays; at its end the round goes on.
		Do("wait 1");
		Assert.Equal(time - 1f / 60 + GameSetting.ADD_FIVER_TIME + 0.1f, Timer.GetCurrentTime(), 3);
		UntilIdle();
		Assert.DoesNotContain("FiverTime <FiverTime>", commands.Show());

		// In fever every score is doubled, and chains give no time.
		SetBoard(chainBoard);
		int score = Score;
		time = Timer.GetCurrentTime();
		Do(Tap(3, 0));
		UntilIdle();
		Assert.Equal(score + 2 * (100 + 900 * 1 + 1600 * 2), Score);
		Assert.Equal(time - 1f / 60 - 1f, Timer.GetCurrentTime(), 3);
	}

	// ---- 4: continue, last bonus, game over ----

	[Fact]
	public void AtTimeOverTheContinueAdAddsTimeThenTheLastBonusFiresTheCharactersAndTheRoundEnds()
	{
		StartRound();
		SetBoard(chainBoard);
		Do(Tap(3, 0));
		UntilIdle();
		// The clock run down before the fever gauge is full.
		Timer.SetCurrentTime(1f);
		Do("wait 4");
		string screen = commands.Show();
		Assert.Contains("ContinueOk [button]", screen);
		// The gauge holds while the round is over.
		float gauge = Fill(screen, "FiverGauge");
		Do("wait 3");
		Assert.Equal(gauge, Fill(commands.Show(), "FiverGauge"));

		Do("click ContinueOk", "wait 1.5");
		Assert.NotNull(LogLine(@"\[UnityAds stand-in\] Show"));
		Assert.Equal(MainControl.STEP.CONTINUE_START_COUNTDOWN, Control.step);
		Assert.Equal(GameSetting.CONTINUE_ADD_TIME + 0.9f, Timer.GetCurrentTime(), 3);
		Do("wait 2.5");
		Assert.Equal(MainControl.STEP.IDLE, Control.step);
		Assert.True(Fill(commands.Show(), "FiverGauge") > gauge);

		// The second time over offers no continue: the last bonus fires Rei by himself, then the game ends.
		Do("wait 14");
		Assert.DoesNotContain("ContinueOk [button]", commands.Show());
		Assert.NotNull(LogLine("ラストボーナスモード突入"));
		Do("wait 10");
		Assert.NotNull(LogLine("strFrom:Cutin_102_01_rei"));
		Assert.Contains("HighScoreOk [button]", commands.Show());
		Assert.True(Score > 100 + 900 + 3200);
	}

	// ---- 8: pause and resume ----

	[Fact]
	public void PauseStopsTheRoundItsDialogSetsAndSavesTheVolumesAndResumeGoesOn()
	{
		StartRound();
		SetBoard(chainBoard);
		// The application sent to the background and back opens the pause dialog. (Sent to the round
		// alone: the SDK's resume would log in again, and save its token in this test's data folder.)
		GameObject round = GameObject.Find("mainObject");
		round.SendMessage("OnApplicationPause", true);
		round.SendMessage("OnApplicationPause", false);
		float time = Timer.GetCurrentTime();
		Do("wait 2", Tap(3, 0), "wait 2");
		Assert.Contains("PauseClose [button]", commands.Show());
		Assert.Equal(time, Timer.GetCurrentTime());
		Assert.Equal(MainControl.STEP.IDLE, Control.step);
		Assert.Equal(0, Score);

		GameObject.Find("BGMVolume").GetComponent<UnityEngine.UI.Slider>().value = 0.25f;
		Assert.Equal(0.25f, SoundManager.instance.GetBGMVolume());
		Do("click PauseClose", "wait 1");
		Assert.Equal(0.25f, Prirerex.JSONUtil.ToObject<DataBase.PlayerInfo>(PlayerPrefs.GetString("PlayerData"), true).bgm_volume);
		Assert.DoesNotContain("PauseClose [button]", commands.Show());
		Assert.True(Timer.GetCurrentTime() < time);

		Do(Tap(3, 0));
		UntilIdle();
		Assert.Equal(100 + 900 * 1 + 1600 * 2, Score);
		Do("click PauseButton", "wait 1");
		Assert.Contains("PauseClose [button]", commands.Show());
		time = Timer.GetCurrentTime();
		Do("wait 1", "click PauseClose", "wait 0.5");
		Assert.True(Timer.GetCurrentTime() < time);
	}

	// ---- the rules under them ----

	[Fact]
	public void NumbersKeepTheirPlacesAndTheirZeroDigitsAndTheColourLookupStopsAtTheColours()
	{
		StartRound();
		TimerControl timer = Timer;
		timer.drawZero = false;
		timer.SetTimeDisplay(105f);
		Assert.Equal(new[] { "5", "0", "1" }, timer.uiImageScoreDigits.Select(d => d.sprite.name).ToArray());
		timer.SetTimeDisplay(20f);
		Assert.Equal(new[] { "0", "2" }, new[] { timer.uiImageScoreDigits[0].sprite.name, timer.uiImageScoreDigits[1].sprite.name });
		PlayerControl player = UnityEngine.Object.FindObjectOfType<PlayerControl>();
		player.drawZero = false;
		player.SetPlayerLevel(111);
		player.SetPlayerLevel(102);
		Assert.Equal(new[] { "2", "0", "1" }, player.uiImageScoreDigits.Select(d => d.sprite.name).ToArray());

		BlockControl blocks = UnityEngine.Object.FindObjectOfType<BlockControl>();
		Assert.Equal(Block.COLOR_TYPE.YELLOW, blocks.getNthEnableColor(4));
		Assert.Equal(Block.COLOR_TYPE.NONE, blocks.getNthEnableColor(5));
	}
}
