using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Player;
using UnityEngine;
using Xunit;
using static TestCalls;

// The game's jobs around its rounds, by the player's own scene builders and commands on data folders the
// tests prepare through the game's DataBase: the results, the hearts, the lobby views, the tutorial, ads and
// analytics, sound, toasts and the debug tools; and the rules they rest on (heart regeneration, level-up
// thresholds). Frames are 1/60 s, run at once; the hearts follow this machine's clock.
[Collection("Engine")]
public class GameMetaTests : IDisposable
{
	/// <summary>
	/// A new GUID per instance, and xUnit builds one instance per test, so one test's saved
	/// progress never reaches the next.
	/// </summary>
	readonly string folder = Path.Combine(Path.GetTempPath(), "prirerex-meta-test-" + Guid.NewGuid().ToString("N"));
	readonly Commands commands = new Commands(false);
	/// <summary>
	/// Every message logged since this test's constructor; all reads and writes take the lock on
	/// the list.
	/// </summary>
	readonly List<string> log = new List<string>();

	/// <summary>
	/// Subscribing here and unsubscribing in Dispose keeps a finished test's handler from filling a
	/// list no one reads.
	/// </summary>
	public GameMetaTests() { Application.logMessageReceived += Logged; }

	public void Dispose() { Application.logMessageReceived -= Logged; }

	void Logged(string text, string trace, LogType type) { lock (log) log.Add(text); }

	/// <summary>
	/// Matches a substring anywhere in the log, so it proves presence only; tests that need order
	/// or counts copy the list under the lock instead.
	/// </summary>
	bool Logged(string text) { lock (log) return log.Any(l => l.Contains(text)); }

	void Do(params string[] lines)
	{
		foreach (string line in lines)
		{
			StringWriter output = new StringWriter();
			// Each line must be accepted, and it must print nothing: any output fails the test
			// with the line and that output in the message.
			Assert.True(commands.Run(line, output), line);
			Assert.True(output.ToString() == "", line + ": " + output);
		}
	}

	/// <summary>Starts the game as a new process would, on this test's data folder prepared by prepare.</summary>
	void Start(Action<DataBase> prepare = null)
	{
		ResetStartState();
		Boot.Start(folder);
		// The prepare step runs only after this reload, so its edits land on the DataBase instance
		// the game will go on using.
		ReloadDataBase();
		if (prepare == null) return;
		prepare(DataBase.Instance);
		// Saving both records puts the prepared values into PlayerPrefs, where SavedPlayer and the
		// game's own loads read them.
		DataBase.Instance.SavePlayerInfo();
		DataBase.Instance.SaveCharInfo();
	}

	void ToLobby() { Do("wait 5", "click LobbyButton", "wait 2"); }

	/// <summary>Runs the game half a second at a time (with a little real time for the SDK's threads) until the screen fits.</summary>
	string WaitFor(Func<string, bool> fits)
	{
		string screen = commands.Show();
		// At most 40 tries of half a second, about 20 s of game time; if the screen never fits,
		// the last one is returned so the caller's assertion shows it.
		for (int i = 0; i < 40 && !fits(screen); i++)
		{
			Thread.Sleep(20);
			Do("wait 0.5");
			screen = commands.Show();
		}
		return screen;
	}

	/// <summary>
	/// The saved heart time is a local DateTime's ToBinary as text; for example,
	/// TimeSpan.FromMinutes(40) writes a time 40 minutes before now.
	/// </summary>
	static string HeartTime(TimeSpan ago) { return (DateTime.Now - ago).ToBinary().ToString(); }

	/// <summary>
	/// Reads the persisted JSON, not the in-memory DataBase, so a value only counts once it has
	/// been saved.
	/// </summary>
	static DataBase.PlayerInfo SavedPlayer() { return Prirerex.JSONUtil.ToObject<DataBase.PlayerInfo>(PlayerPrefs.GetString("PlayerData"), true); }

	/// <summary>Plays a round without taps and answers the dialogs after it as they come; the answers with the screens they were given on.</summary>
	List<KeyValuePair<string, string>> PlayRoundToResult()
	{
		// The 70 seconds without taps let the round's clock run out, so the result dialogs follow.
		Do("click StartButton", "wait 2", "click TutorialSkip", "wait 70");
		return AnswerToResult(commands, Do);
	}

	// ---- 5: results ----

	[Fact]
	public void ResultsShowRecordsLevelUpUnlockAndVoiceInTheCodesOrderAndAreSaved()
	{
		// Both start 50 short of level 2, which the rules test below puts at 300 exp, so any
		// round's exp raises the player a level.
		Start(db => { db._PlayerInfo.exp = 250; db.GetCharInfo((int)Block.COLOR_TYPE.CHAR_102).exp = 250; });
		ToLobby();
		List<KeyValuePair<string, string>> answered = PlayRoundToResult();
		// The continue offer at time over is answered too, but it is not one of the records, so it
		// is left out of the order.
		string[] order = answered.Select(a => a.Key).Where(a => a != "ContinueCancel").ToArray();
		Assert.Equal(new[] { "HighScoreOk", "MaxChainOk", "LevelUpOk", "CharaGetOk", "CharaLevelUpOk", "VoiceGetOk", "Result" }, order);
		// A key answered more than once keeps its last screen.
		Dictionary<string, string> screens = answered.GroupBy(a => a.Key).ToDictionary(g => g.Key, g => g.Last().Value);

		// The shown score carries thousands separators: "12,345" becomes 12345.
		int score = int.Parse(Regex.Match(screens["HighScoreOk"], @"Score = ([\d,]+)").Groups[1].Value.Replace(",", ""));
		Assert.True(score > 0);
		int maxChain = int.Parse(Regex.Match(screens["MaxChainOk"], @"MaxChain = (\d+)").Groups[1].Value);
		Assert.Contains("PlayerLevel = 2", screens["LevelUpOk"]);
		Assert.True(Logged("[AppsFlyer stand-in] trackRichEvent af_level_achieved {af_level=2, af_score=" + score + "}"));
		Assert.Contains("Message: \"有貴姫 を手に入れた！\"", screens["CharaGetOk"]);
		Assert.Contains("Chara <yuki>", screens["CharaGetOk"]);
		Assert.Contains("Chara <rei>", screens["CharaLevelUpOk"]);
		Assert.Contains("CharaLevel = 2", screens["CharaLevelUpOk"]);
		int voice = int.Parse(Regex.Match(screens["VoiceGetOk"], @"VoiceNo: ""\S+ No\.(\d+)""").Groups[1].Value);
		Assert.InRange(voice, 1, 15);

		string result = screens["Result"];
		int gotExp = int.Parse(Regex.Match(result, @"GotExp: ""(\d+)""").Groups[1].Value);
		// Integer division: a score of 23456 gives 100 + 2 = 102 exp.
		Assert.Equal(100 + score / 10000, gotExp);
		Assert.Contains("HighScore: \"" + score.ToString("N0") + "\"", result);
		Assert.Contains("Level = 2", result);
		Assert.Contains("Hearts = ♥♥♥♥♥", result);

		DataBase.PlayerInfo saved = SavedPlayer();
		Assert.Equal(2, saved.player_level);
		Assert.Equal(250 + gotExp, saved.exp);
		Assert.Equal(score, saved.high_score);
		Assert.Equal(maxChain, saved.max_rensa_count);
		List<DataBase.CharInfo> chars = Prirerex.JSONUtil.ToObject<List<DataBase.CharInfo>>(PlayerPrefs.GetString("CharData"), true);
		Assert.Equal(2, chars.First(c => c.char_type == (int)Block.COLOR_TYPE.CHAR_102).char_level);
		// Voice numbers run from 1 to 15 and the list from 0 to 14, hence voice - 1.
		Assert.Contains(chars, c => c.voice_get_list[voice - 1] == 1);

		Do("click ResultLobby", "wait 3");
		string lobby = commands.Show();
		Assert.Contains("Level = 2", lobby);
		Assert.Contains("Yuki <yuki>", lobby);
	}

	// ---- 6: hearts ----

	[Fact]
	public void HeartsRegenerateInTheLobbyAcrossTheSavedTimeAndAsTimeGoesOn()
	{
		// 45 minutes less 6 seconds ago: two hearts at once, the third 6 seconds later.
		DateTime third = DateTime.Now.AddSeconds(6);
		Start(db => { db._PlayerInfo.heart_num = 1; db._PlayerInfo.heart_datetime = HeartTime(TimeSpan.FromMinutes(45) - TimeSpan.FromSeconds(6)); });
		ToLobby();
		string lobby = commands.Show();
		Assert.Contains("Hearts = ♥♥♥♡♡", lobby);
		Assert.Matches(@"NextHeartIn: ""[1-6]秒""", lobby);
		// The hearts follow the machine's clock, not the frames, so real time has to pass; the
		// half second of margin covers the rounding of the shown seconds.
		Thread.Sleep(third.AddSeconds(0.5) - DateTime.Now);
		// A little over a second of frames lets the lobby's timer notice the new heart and save
		// it.
		Do("wait 1.1");
		Assert.Contains("Hearts = ♥♥♥♥♡", commands.Show());
		Assert.Equal(4, SavedPlayer().heart_num);
	}

	[Fact]
	public void WithoutHeartsTheNoLifeDialogsOfferTheAdThatAddsOne()
	{
		// A base only one minute back means no heart comes back during the test.
		Start(db => { db._PlayerInfo.heart_num = 0; db._PlayerInfo.heart_datetime = HeartTime(TimeSpan.FromMinutes(1)); });
		ToLobby();
		Do("click StartButton", "wait 1");
		Assert.Contains("NoLifeMovie [button]", commands.Show());
		// An ad the player skips adds no heart and leaves the dialog open.
		Do("click NoLifeMovie");
		UnityEngine.Object.DestroyImmediate(GameObject.Find("UnityAdsStandInPlayer"));
		UnityEngine.Object.FindObjectOfType<AdUnityAdsManager>().uAdsOptions.resultCallback(UnityEngine.Advertisements.ShowResult.Skipped);
		Do("wait 2");
		Assert.Contains("NoLifeMovie [button]", commands.Show());
		Assert.Contains("Hearts = ♡♡♡♡♡", commands.Show());
		// This time the ad plays to its end, which adds the heart.
		Do("click NoLifeMovie", "wait 2");
		Assert.True(Logged("[UnityAds stand-in] Show"));
		Assert.Contains("Hearts = ♥♡♡♡♡", commands.Show());

		// The heart goes on a round; after it, a retry without hearts offers the ad again.
		List<KeyValuePair<string, string>> answered = PlayRoundToResult();
		Assert.DoesNotContain(answered, a => a.Key == "LevelUpOk");
		// The player starts at no exp here, so one round reaches no level-up and fires no level
		// event.
		Assert.False(Logged("af_level_achieved"));
		// The round spent the only heart.
		Assert.Contains("Hearts = ♡♡♡♡♡", answered.Last().Value);
		Do("click ResultRetry", "wait 1");
		Assert.Contains("NoLifeOk [button]", commands.Show());
		Do("click NoLifeOk", "wait 4");
		string lobby = commands.Show();
		Assert.Contains("StartButton [button]", lobby);
		Assert.Contains("Hearts = ♥♡♡♡♡", lobby);
		Assert.Equal(1, SavedPlayer().heart_num);
	}

	// ---- 7: lobby views ----

	[Fact]
	public void LobbyViewsShowTheSavedProgressAndTheOptionsSaveAndApplyVolumes()
	{
		Start(db =>
		{
			db._PlayerInfo.player_level = 5;
			db._PlayerInfo.exp = 1400;
			db._PlayerInfo.high_score = 12345;
			db._PlayerInfo.max_rensa_count = 7;
			db._PlayerInfo.play_count = 3;
			DataBase.CharInfo rei = db.GetCharInfo((int)Block.COLOR_TYPE.CHAR_102);
			rei.char_level = 4;
			rei.voice_get_list[0] = rei.voice_get_list[14] = 1;
		});
		ToLobby();
		string lobby = commands.Show();
		Assert.Contains("Level = 5", lobby);
		Assert.Contains("Exp fill 0.21", lobby);	// (1400 - 1320) / 380
		Assert.Contains("Riyo <riyo>", lobby);
		Assert.DoesNotContain("Kazaha", lobby);

		Do("click CharacterButton", "wait 1");
		string characters = commands.Show();
		Assert.Contains("NextGetLevel: \"10\"", characters);	// Mohei, the lowest level above 5
		Assert.Contains("LevelsToNext: \"5\"", characters);
		Assert.Matches(@"Rei\s+Got\s+Level: ""4""\s+Voices: ""ボイス\(2/15\)""", characters);
		Assert.Matches(@"Mohei\s+Locked <locked>", characters);

		Do("click CharacterBack", "wait 1", "click RecordButton", "wait 1");
		string record = commands.Show();
		Assert.Contains("HighScore: \"12,345\"", record);
		Assert.Contains("MaxChain: \"7\"", record);
		Assert.Contains("PlayCount: \"3\"", record);

		Do("click RecordBack", "wait 1", "click OptionButton", "wait 1", "slide BGMVolume 0.3", "slide SEVolume 0.5", "slide VoiceVolume 0.7", "click OptionClose");
		Assert.True(Logged("[AudioSource stand-in] play audiostock_71401 at volume 0.50"));	// the close sound
		DataBase.PlayerInfo saved = SavedPlayer();
		Assert.Equal(new[] { 0.3f, 0.5f, 0.7f }, new[] { saved.bgm_volume, saved.se_volume, saved.voice_volume });
	}

	// ---- 9: tutorial ----

	[Fact]
	public void TheTutorialTurnsItsPagesToTheLastAndRecordsTheEnd()
	{
		Start();
		ToLobby();
		Do("click StartButton", "wait 2", "click TutorialNext", "wait 0.5", "click TutorialNext", "wait 0.5");
		string tutorial = commands.Show();
		Assert.Contains("NowPage: \"3\"", tutorial);
		Assert.Contains("TotalPages: \"24\"", tutorial);
		Assert.Contains("Page <tutorial2>", tutorial);
		// Pages 3 to 23 take 21 more clicks, which land on page 24.
		for (int i = 3; i < 24; i++) Do("click TutorialNext", "wait 0.5");
		Assert.Contains("NowPage: \"24\"", commands.Show());
		// A click on the last page ends the tutorial and the round starts.
		Do("click TutorialNext", "wait 5");
		Assert.True(Logged("[AppsFlyer stand-in] trackRichEvent af_tutorial_completion {skip=False, page=24}"));
		Assert.Contains("board: score 0", commands.Show());
		Assert.Equal(1, SavedPlayer().tutorial_step);
	}

	// ---- 10: ads and analytics ----

	[Fact]
	public void AdsAndAnalyticsGoThroughTheirStandInsAsTheScenesChange()
	{
		Start();
		// Five seconds before the lobby, so the SDK and ad set-up lines have been logged.
		Do("wait 5");
		Assert.True(Logged("[AppsFlyer stand-in] setAppsFlyerKey"));
		Assert.True(Logged("[i-mobile stand-in] registerInline test-banner1"));
		Assert.True(Logged("[i-mobile stand-in] registerFullScreen test-fullscreen"));
		Do("click LobbyButton", "wait 2");
		Assert.True(Logged("[i-mobile stand-in] show full-screen ad test-textpopup"));
		Assert.True(Logged("[i-mobile stand-in] show Banner test-banner1 at Center Top"));
		Assert.True(Logged("[i-mobile stand-in] show Banner test-banner2 at Center Bottom"));
		Do("click RankingButton", "wait 1", "click LeaderboardButton", "wait 1");
		// The view ids run on through the process.
		lock (log) Assert.Equal(2, log.Count(l => Regex.IsMatch(l, @"^\[i-mobile stand-in\] hide view \d+$")));
	}

	// ---- 11: sound ----

	[Fact]
	public void SoundPlaysThroughTheSoundPlayerAtTheSavedVolumes()
	{
		Start(db => { db._PlayerInfo.bgm_volume = 0.25f; db._PlayerInfo.se_volume = 0.5f; db._PlayerInfo.voice_volume = 0.75f; });
		Do("wait 5", "click LobbyButton");
		string[] lines;
		// A snapshot under the lock, so the searches below see one fixed list.
		lock (log) lines = log.ToArray();
		// Each of SoundManager's lines follows the line of the source that plays it (the BGM after its fade).
		Func<string, string> played = key => lines.Take(Array.FindIndex(lines, l => l.StartsWith(key))).Last(l => l.StartsWith("[AudioSource"));
		Assert.Equal("[AudioSource stand-in] play 01 at volume 0.75", played("VOICE再生:v_company/"));
		Assert.Equal("[AudioSource stand-in] play audiostock_75280 at volume 0.50", played("SE再生:se107"));
		int bgm = Array.FindIndex(lines, l => l.StartsWith("BGM再生:bgm01"));
		// The BGM's source line may come anywhere after its manager line, so only that span is
		// searched.
		Assert.Contains("[AudioSource stand-in] play audiostock_2806 at volume 0.25, looping", lines.Skip(bgm));
	}

	// ---- 12: toasts and debug tools ----

	[Fact]
	public void ToastsComeAndGoAndTheDebugToolsChangeHeartsAndShowTheLog()
	{
		Start();
		ToLobby();
		// With the SDK's server out of reach (whatever server an earlier test left) the ranking cannot load:
		// a toast says so, then goes.
		string host = Cyvanix.AppSteroid.FAS.Host;
		// Nothing listens on port 1, so the ranking request fails at once; the finally puts the
		// host back for the later tests that share the fixture.
		Cyvanix.AppSteroid.FAS.Host = "127.0.0.1:1";
		try
		{
			Do("click RankingButton");
			// The first wait runs until the toast appears, the second until it has gone again.
			Assert.Contains("QuickMessageText: \"ランキング取得エラー / ネットワーク接続をご確認ください\"", WaitFor(s => s.Contains("QuickMessageText")));
			Assert.DoesNotContain("QuickMessageText", WaitFor(s => !s.Contains("QuickMessageText")));
		}
		finally { Cyvanix.AppSteroid.FAS.Host = host; }

		// From the full five hearts, two subtractions leave three.
		Do("click RankingBack", "wait 1", "click DebugSubHeart", "wait 1", "click DebugSubHeart", "wait 1");
		Assert.Contains("Hearts = ♥♥♥♡♡", commands.Show());
		Do("click DebugAddHeart", "wait 1");
		Assert.Contains("Hearts = ♥♥♥♥♡", commands.Show());
		Do("click DebugMaxHeart", "wait 1");
		Assert.Contains("Hearts = ♥♥♥♥♥", commands.Show());
		Do("click LogButton");
		Assert.Matches(@"LogText: "".*ハート加算 : \+1 現在 : 4 \[Log\]", commands.Show());
		Do("click LogButton");
		Assert.DoesNotContain("LogText", commands.Show());
	}

	// ---- rules ----

	[Fact]
	public void HeartsComeBackOnePerFifteenMinutesFromTheSavedTimeUpToFive()
	{
		Start(db => { db._PlayerInfo.heart_num = 1; db._PlayerInfo.heart_datetime = HeartTime(TimeSpan.FromMinutes(40)); });
		// Forty minutes at fifteen a heart gives floor(40 / 15) = 2 hearts, so 1 becomes 3.
		Assert.Equal(2, HartAddTimer.CheckAddCount());
		Assert.Equal(3, HartAddTimer.hartCount);
		// The base moves on by the two intervals: the ten minutes past them count towards the next heart.
		Assert.InRange((DateTime.Now - DataBase.Instance.GetHeartRecordTime()).TotalMinutes, 9.9, 10.1);
		// The next heart is about five minutes off, so the text shows 4:xx or 5:00.
		Assert.Matches(@"^[45]:\d\d$", HartAddTimer.GetAddTimeDiff());

		DataBase.Instance._PlayerInfo.heart_num = 4;
		// A hundred minutes would give six hearts, but from 4 only one fits under the cap of five.
		DataBase.Instance._PlayerInfo.heart_datetime = HeartTime(TimeSpan.FromMinutes(100));
		Assert.Equal(1, HartAddTimer.CheckAddCount());
		Assert.Equal(5, SavedPlayer().heart_num);
		// At five hearts there is no countdown, so the text is empty.
		Assert.Equal("", HartAddTimer.GetAddTimeDiff());
	}

	[Fact]
	public void PlayerLevelsFollowTheExpTableAndTheFirstCharacterKeepsStep()
	{
		Start();
		DataBase db = DataBase.Instance;
		// 299 exp keeps level 1; one more makes 300 and level 2; 319 more makes 619, still level
		// 2; one more makes 620 and level 3.
		db.AddPlayerExp(299);
		Assert.Equal(1, db.GetPlayerLevel());
		db.AddPlayerExp(1);
		Assert.Equal(2, db.GetPlayerLevel());
		db.AddPlayerExp(319);
		Assert.Equal(2, db.GetPlayerLevel());
		db.AddPlayerExp(1);
		Assert.Equal(3, db.GetPlayerLevel());
		// A million exp stops at level 100, and CHAR_101's level follows the player's up to the
		// same 100.
		db.AddPlayerExp(1000000);
		Assert.Equal(100, db.GetPlayerLevel());
		Assert.Equal(100, db.GetCharaLevel((int)Block.COLOR_TYPE.CHAR_101));
	}
}
