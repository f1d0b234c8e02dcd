/*
 * Tests that run the Prirerex framework's asset containers, path mapping, request queue, state and
 * task trees, frame timers and coroutines, sound channels, and debug GUI through Engine.Run and
 * Engine.Step. Each test gets a fresh temporary folder, which also holds the engine's data folder;
 * Dispose clears AssetResource's static setup and deletes the folder, so no test sees another's
 * files or containers. Init and Load set up AssetResource and wait on its callbacks before the
 * test reads results. MakeBundles and Zip write the bundles and their table, Request and Answer
 * pair a queued form post with a local server's reply, and Hook types log each transition hook by
 * node name so a test can compare the order of the hooks as one string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Prirerex;
using Prirerex.Asset;
using Prirerex.Test;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The in-house framework (002_Prirerex/src/Prirerex) run as its callers would: on the stand-in's frame loop,
// with files, zip bundles and local HTTP listeners (127.0.0.1 only) that each test makes for itself.
[Collection("Engine")]
public class FrameworkTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for every test, so every test gets its own folder.
	/// </summary>
	readonly string dir = Path.Combine(Path.GetTempPath(), "prirerex-framework-" + Guid.NewGuid().ToString("N"));

	public FrameworkTests()
	{
		Directory.CreateDirectory(dir);
		// Everything the engine writes under DataFolder lands inside dir and goes when Dispose
		// deletes it.
		Application.DataFolder = Path.Combine(dir, "data");
	}

	public void Dispose()
	{
		// AssetResource is static, so it is cleared here before the folder it may point at is
		// removed.
		AssetResource.Clear();
		Directory.Delete(dir, true);
	}

	// ---- asset containers ----

	[Fact]
	public void HttpFileMappingLoadsTextFromAFolderAndFromALocalServer()
	{
		Directory.CreateDirectory(dir + "/HttpFile/chara");
		// The file starts with a BOM, and the asserts expect "hello" without it.
		File.WriteAllBytes(dir + "/HttpFile/chara/hello.txt", Bom("hello"));
		File.WriteAllBytes(dir + "/HttpFile/chara/face.png", new byte[] { 1 });

		// The asset path has no extension, but it resolves to hello.txt beside face.png.
		Assert.Equal("hello", LoadHttpFileString("file://" + dir + "/HttpFile/", "/Archive/chara/hello"));

		// The server hands out the same folder by path, as HttpFileList lists the folder the URL's path names.
		List<string> served = new List<string>();
		// Requesting server.Url followed by dir without its leading slash makes the request's
		// absolute path the file's path on disk, so the handler can read it directly.
		using (LocalServer server = new LocalServer(c => { served.Add(c.Request.Url.AbsolutePath); return File.ReadAllBytes(c.Request.Url.AbsolutePath); }))
			Assert.Equal("hello", LoadHttpFileString(server.Url + dir.TrimStart('/') + "/HttpFile/", "/Archive/chara/hello"));
		// Exactly one request reaches the server, for hello.txt, and nothing is fetched for
		// face.png.
		Assert.Equal(new[] { dir + "/HttpFile/chara/hello.txt" }, served);
	}

	[Fact]
	public void AssetBundleMappingLoadsABundleAfterItsDependencyAndItsScene()
	{
		MakeBundles();
		// ${Platform} becomes Android here, matching the folder MakeBundles writes, and caching is
		// off so bundles are read straight from the files.
		Init(new AssetResourceSetting.MappingParam { mapping = "AssetBundle", assetBundleDirectoryURL = "file://" + dir + "/AssetBundle/${Platform}", assetBundleUseCaching = false });
		ContainerLoader loader = (ContainerLoader)AssetResource.containerLoader;
		List<string> started = new List<string>();
		Action<string> onStart = started.Add;
		loader.onLoadStart += onStart;
		AssetHolder holder = Load("/Archive/chara/");
		loader.onLoadStart -= onStart;

		// The table makes chara depend on common, so common's load starts first.
		Assert.Equal(new[] { "/AssetBundle/common/", "/AssetBundle/chara/" }, started);
		Assert.Equal("hi", holder.GetString("/Archive/chara/hello"));
		Assert.Equal(new byte[] { 9, 8, 7 }, holder.GetBytes("/Archive/chara/data"));
		// The dependency's asset can be read through the holder even though only chara was asked
		// for.
		Assert.Equal("shared", holder.LoadObject<TextAsset>("/Archive/common/shared").text);

		bool built = false;
		SceneManager.Register("FrameworkStage", () => built = true);
		AsyncOperation op = holder.LoadSceneAsync("/Archive/chara/FrameworkStage", true);
		Engine.Run(2, () => op.isDone);
		Assert.True(built);
		// The scene registry is static, so the scene is unloaded before the next test.
		SceneManager.UnloadSceneAsync("FrameworkStage");
	}

	[Fact]
	public void BundleCachingDownloadsWhatIsMissingAndTheBundlesThenLoadFromTheCache()
	{
		MakeBundles();
		Init(new AssetResourceSetting.MappingParam { mapping = "AssetBundle", assetBundleDirectoryURL = "file://" + dir + "/AssetBundle/${Platform}", assetBundleUseCaching = true });
		AssetBundleCaching caching = AssetResource.MakeAssetBundleCaching();
		// Trace: both bundles are missing from the cache at first (2), and none are after the
		// download (0).
		Assert.Equal(2, Collect(caching));
		AssetBundleCaching.DownloadStatus? status = null;
		caching.StartDownload(s => status = s);
		Engine.Run(5, () => status.HasValue);
		Assert.Equal(AssetBundleCaching.DownloadStatus.Success, status);
		Assert.Equal(1f, caching.progress);
		Assert.Equal(0, Collect(caching));

		// With the zip files gone, the load below can only come from the cache.
		File.Delete(dir + "/AssetBundle/Android/chara.zip");
		File.Delete(dir + "/AssetBundle/Android/common.zip");
		Assert.Equal("hi", Load("/Archive/chara/").LoadObject<TextAsset>("/Archive/chara/hello").text);
	}

	[Fact]
	public void ArchivePathsMapToTheRootTheSettingNames()
	{
		AssetPathMapping mapping = new AssetPathMapping();
		// The mapping name is matched in lower case here; its mapping path is the /HttpFile/ root.
		mapping.AddMapping("/Archive/", AssetResourceSetting.MakeFromMappingParam(new AssetResourceSetting.MappingParam { mapping = "httpfile" }).mappingPath);
		mapping.AddMapping("/Archive/", "/Resources/");
		// The second mapping for /Archive/ leaves the first one in force; paths outside /Archive/
		// pass through unchanged.
		Assert.Equal("/HttpFile/chara/hello", mapping.Convert("/Archive/chara/hello"));
		Assert.Equal("/Other/x", mapping.Convert("/Other/x"));
		Assert.Equal("/c", AssetPathUtil.Normalization("/a/b/../../c"));

		// Giving only a bundle URL selects the AssetBundle mapping; ${Platform} is replaced and
		// the trailing slash dropped.
		AssetResourceSetting setting = AssetResourceSetting.MakeFromMappingParam(new AssetResourceSetting.MappingParam { assetBundleDirectoryURL = "http://h/${Platform}/" });
		Assert.Equal(MappingType.AssetBundle, setting.mappingType);
		Assert.Equal("http://h/Android", setting.assetBundleDirectoryURL);
	}

	[Fact]
	public void Utf8BomIsStrippedAndOtherTextKept()
	{
		Assert.Equal("abc", Prirerex.Util.RemoveUTF8BOM(Encoding.UTF8.GetString(Bom("abc"))));
		// Only a leading BOM is stripped; one at the end stays, and a lone BOM leaves an empty
		// string.
		Assert.Equal("abc\uFEFF", Prirerex.Util.RemoveUTF8BOM("abc\uFEFF"));
		Assert.Equal(string.Empty, Prirerex.Util.RemoveUTF8BOM("\uFEFF"));
	}

	// ---- the request queue ----

	[Fact]
	public void RequestsArePostedInTurnAndATimedOutOneIsRetried()
	{
		// The server thread reads delay with Volatile.Read, so the test changes it with
		// Volatile.Write while the server runs.
		int delay = 0;
		List<string> bodies = new List<string>();
		using (LocalServer server = new LocalServer(c => Answer(c, bodies, ref delay)))
		{
			RequestBuffer buffer = new RequestBuffer();
			List<string> answers = new List<string>();
			RequestGroup group = new RequestGroup(buffer);
			bool groupDone = false;
			// The two posts are answered in the order they were pushed, and the group's callback
			// fires once the group's requests are done.
			group.Push(Request(server.Url, "ゆき & rei", answers));
			group.Push(Request(server.Url, "mika", answers));
			group.WaitRequestEmpty(() => groupDone = true);
			Engine.Run(5, () => groupDone);
			Assert.Equal(new[] { "こんにちは ゆき & rei", "こんにちは mika" }, answers);
			// The form body is UTF-8, percent-encoded: the space as %20 and '&' as %26, so the
			// name survives the post whole.
			Assert.Equal("name=%E3%82%86%E3%81%8D%20%26%20rei", bodies[0]);

			// A 300 connection timeout against the server's 1500 ms sleep makes "slow" time out.
			buffer.requestHttp.connectionTimeout = 300;
			Volatile.Write(ref delay, 1500);
			buffer.Push(Request(server.Url, "slow", answers));
			buffer.Push(Request(server.Url, "next", answers));
			Engine.Run(5, () => buffer.isPause);
			Assert.Equal(RequestHttpErrorType.Timeout, buffer.requestHttp.errorType);
			// The paused queue still holds both the timed-out request and the one behind it.
			Assert.Equal(2, buffer.requestCount);

			Volatile.Write(ref delay, 0);
			// Retry resends the same request, now answered at once, and then lets "next" go, so
			// answers keep push order.
			buffer.Retry();
			Engine.Run(5, () => answers.Count == 4);
			Assert.Equal(new[] { "こんにちは slow", "こんにちは next" }, answers.Skip(2));
			Assert.False(buffer.isPause);
		}
	}

	[Fact]
	public void QueuePausesOnAConnectionErrorAndRetryAbortLetsTheNextGo()
	{
		int delay = 0;
		using (LocalServer server = new LocalServer(c => Answer(c, new List<string>(), ref delay)))
		{
			RequestBuffer buffer = new RequestBuffer();
			List<string> answers = new List<string>();
			List<bool> removed = new List<bool>();
			buffer.onRequestRemoved += (r, ok) => removed.Add(ok);
			// FreePort's port was closed right after being found, so nothing listens there and the
			// connection fails.
			buffer.Push(Request("http://127.0.0.1:" + FreePort() + "/", "lost", answers));
			buffer.Push(Request(server.Url, "after", answers));
			Engine.Run(5, () => buffer.isPause);
			Assert.Equal(RequestHttpErrorType.Connection, buffer.requestHttp.errorType);
			// 0.3 s of frames show the pause holds: "after" is not sent while the failed request
			// heads the queue.
			Engine.Run(0.3f);
			Assert.Equal(2, buffer.requestCount);
			Assert.Empty(answers);

			// RetryAbort drops the failed request, reported as removed with false, and "after"
			// then runs and is removed with true.
			buffer.RetryAbort();
			Engine.Run(5, () => answers.Count == 1);
			Assert.Equal(new[] { "こんにちは after" }, answers);
			Assert.Equal(new[] { false, true }, removed);
		}
	}

	// ---- state machine and task tree ----

	[Fact]
	public void SwitchesCallTheHooksInTheirOrder()
	{
		List<string> log = new List<string>();
		StateRootNode root = new StateRootNode();
		HookState title = new HookState("Title", log), game = new HookState("Game", log), play = new HookState("Play", log), pause = new HookState("Pause", log);
		root.AddChildNode(title);
		root.AddChildNode(game);
		game.AddChildNode(play);
		game.AddChildNode(pause);
		root.onTransition += (begin, info) => log.Add(begin ? "begin" : "end");
		// Trace: selecting Play from no state activates Game and then Play, calls Switched parent
		// first, then Enter on Play alone, all inside one begin/end pair.
		play.SetCurrent();
		Assert.Equal("begin Active:Game Active:Play Switched:Game Switched:Play Enter:Play end", string.Join(" ", log));

		log.Clear();
		// The log shows the nested switch to Title starting only after Pause's switch has logged
		// its end.
		pause.onEnter = () => title.SetCurrent();	// held until this switch ends
		pause.SetCurrent();
		// Leaving Pause for Title deactivates Pause before Game, child before parent, and exits
		// them in the same order.
		Assert.Equal("begin Leave:Play Deactive:Play Active:Pause Exit:Play Switched:Pause Enter:Pause end "
			+ "begin Leave:Pause Deactive:Pause Deactive:Game Active:Title Exit:Pause Exit:Game Switched:Title Enter:Title end", string.Join(" ", log));
		Assert.Same(title, root.currentState);
	}

	[Fact]
	public void TaskSwitchesRunTheStagesOfTheNodesTheyActivateAndDeactivate()
	{
		List<string> log = new List<string>();
		TaskRootNode troot = new TaskRootNode();
		HookTask a = new HookTask("A", log), a1 = new HookTask("A1", log), b = new HookTask("B", log);
		troot.AddChildNode(a);
		a.AddChildNode(a1);
		troot.AddChildNode(b);
		a1.SetCurrent();
		// On the way in each stage runs on the parent, then the child, before the next stage
		// starts; on the way out the child goes first.
		Assert.Equal("Active:A Active:A1 Ready:A Ready:A1 Opening:A Opening:A1 Switched:A Switched:A1 Enter:A1", string.Join(" ", log));
		log.Clear();
		b.SetCurrent();
		Assert.Equal("Leave:A1 Closing:A1 Closing:A LeaveStage:A1 LeaveStage:A Deactive:A1 Deactive:A Active:B Ready:B Opening:B Exit:A1 Exit:A Switched:B Enter:B", string.Join(" ", log));
		Assert.True(a.closingEnd && a.leaveEnd && a1.closingEnd && a1.leaveEnd && b.readyEnd && b.openingEnd);
		Assert.False(a.readyEnd || a.openingEnd || b.closingEnd || b.leaveEnd);	// cleared when the switch began
		log.Clear();
		troot.SetCurrent();
		// Switching to the root leaves B with no current task, so there is no Switched or Enter.
		Assert.Equal("Leave:B Closing:B LeaveStage:B Deactive:B Exit:B", string.Join(" ", log));
		Assert.False(b.readyEnd || b.openingEnd);
	}

	// ---- frame coroutines and timers ----

	[Fact]
	public void TimersFireAfterTheirFramesOrSecondsAndStopWhenCleared()
	{
		Engine.Step(0.1f);
		List<string> log = new List<string>();
		int frame0 = Time.frameCount;
		WaitTimerFrame frames = new WaitTimerFrame(), others = new WaitTimerFrame();
		// Two timers share one frames object, and others is a separate object that Clear does not
		// touch.
		frames.Start(3, n => log.Add("3 frames at +" + (Time.frameCount - frame0)));
		frames.Start(5, n => log.Add("cleared"));
		others.Start(5, n => log.Add("others' 5 frames at +" + (Time.frameCount - frame0)));
		Steps(4, 1f / 60);
		// Clear comes at +4, after the 3-frame timer fired and before the 5-frame one would.
		frames.Clear();
		Steps(3, 1f / 60);
		Assert.Equal(new[] { "3 frames at +3", "others' 5 frames at +5" }, log);

		log.Clear();
		WaitTimerSecond seconds = new WaitTimerSecond();
		seconds.Start(0.5f, n => log.Add("0.5 s"));
		// Start returns a handle, and Stop with it cancels only the 0.3 s timer.
		seconds.Stop(seconds.Start(0.3f, n => log.Add("stopped")));
		Steps(4, 0.1f);
		Assert.Empty(log);
		// Trace: four steps make 0.4 s with nothing fired; eight steps make 0.8 s, past 0.5 s, and
		// the timer fires once.
		Steps(4, 0.1f);
		Assert.Equal(new[] { "0.5 s" }, log);

		log.Clear();
		FrameCoroutine coroutines = new FrameCoroutine();
		System.Collections.IEnumerator stopped = Count("b", log);
		coroutines.Start(Count("a", log));
		coroutines.Start(stopped);
		Steps(2, 1f / 60);
		coroutines.Stop(stopped);
		Steps(2, 1f / 60);
		// Trace: two frames log two entries each for a and b; after b is stopped, two more frames
		// log only a2 and a3.
		Assert.Equal("a0 b0 a1 b1 a2 a3", string.Join(" ", log));
		coroutines.Clear();
		Steps(2, 1f / 60);
		// After Clear nothing more is logged, and the object reports no running coroutines.
		Assert.Equal(6, log.Count);
		Assert.False(coroutines.isWork);
	}

	// ---- sound channels ----

	[Fact]
	public void NextBGMFadesTheOldBGMOutThenPlaysTheNew()
	{
		// Ten-second clips (44100 samples a second), long enough to play through every step below.
		AudioClip first = AudioClip.Create("FrameworkBgmA", 44100 * 10, 1, 44100, false);
		AudioClip second = AudioClip.Create("FrameworkBgmB", 44100 * 10, 1, 44100, false);
		SoundUtil.StopBGM();
		SoundUtil.bgmVolume = 0.8f;
		SoundPlayer player = GameObject.Find("SoundPlayer").GetComponent<SoundPlayer>();
		SoundUtil.NextBGM(first);
		Steps(7, 0.1f);
		Assert.True(player.IsPlayingAudioClipBGM(first, true));

		// For the next 0.5 s the old BGM keeps playing while the BGM volume falls without rising.
		SoundUtil.NextBGM(second);
		List<float> volumes = new List<float>();
		for (int i = 0; i < 5; i++)
		{
			Engine.Step(0.1f);
			Assert.True(player.IsPlayingAudioClipBGM(first, true));
			volumes.Add(SoundUtil.bgmVolume);
		}
		Assert.Equal(volumes.OrderByDescending(v => v), volumes);
		Assert.True(volumes.Last() < 0.3f);
		Steps(2, 0.1f);
		Assert.False(player.IsPlayingAudioClipBGM(first, true));
		Assert.True(player.IsPlayingAudioClipBGM(second, true));
		// Once the new BGM plays, the volume is back at the 0.8 set before the fade.
		Assert.Equal(0.8f, SoundUtil.bgmVolume);

		SoundUtil.seVolume = 0.5f;
		// PlaySE returns a handle that IsPlaying checks.
		int se = SoundUtil.PlaySE(AudioClip.Create("FrameworkSe", 44100, 1, 44100, false));
		Assert.True(player.IsPlaying(se));
		SoundUtil.StopSEAll();
		SoundUtil.StopBGM();
		Assert.False(player.IsPlaying(se));
		Assert.False(player.IsPlayingAnyBGM());
	}

	// ---- debug GUI and hierarchy walk ----

	[Fact]
	public void FpsDisplayAveragesTheFrameRateAndPreorderWalksTheHierarchy()
	{
		// Engine state is static and shared by tests, so the time scale is put back to 1 before
		// the rate is measured.
		Time.timeScale = 1f;
		GameObject debug = new GameObject("FrameworkDebug");
		DebugGUIFPS fps = debug.AddComponent<DebugGUIFPS>();
		debug.AddComponent<DebugGUILabel>().text = "label";
		debug.AddComponent<DebugGUIButton>().AddButton("reset", () => {});
		// Trace: 150 steps of 1/60 s make 2.5 s at 60 frames a second, so the average must lie
		// between 59 and 61.
		Steps(150, 1f / 60);
		Assert.InRange(fps.updatePerTimeSecond, 59f, 61f);
		UnityEngine.Object.DestroyImmediate(debug);

		GameObject root = new GameObject("FrameworkRoot");
		foreach (string path in new[] { "A", "A/A1", "B", "B/B1", "C", "C/C1", "C/C2" })
		{
			GameObject go = new GameObject(path.Split('/').Last());
			// Each child's parent is looked up by name under root, so parents are listed before
			// their children.
			go.transform.SetParent(path.Contains('/') ? root.transform.Find(path.Split('/')[0]) : root.transform, false);
		}
		List<string> seen = new List<string>();
		// Trace: A and A1 are visited; B answers NoPush, so B1 is skipped; C and C1 follow, and
		// C1's Break stops the walk before C2.
		new GameObjectEnumrate().Preorder(root, false, o =>
		{
			seen.Add(o.name);
			return o.name == "B" ? GameObjectEnumrate.Status.NoPush : o.name == "C1" ? GameObjectEnumrate.Status.Break : GameObjectEnumrate.Status.Push;
		});
		Assert.Equal("A A1 B C C1", string.Join(" ", seen));
		UnityEngine.Object.DestroyImmediate(root);
	}

	// ---- helpers ----

	class HookState : StateNode
	{
		readonly string name;
		readonly List<string> log;
		public Action onEnter;
		public HookState(string name, List<string> log) { this.name = name; this.log = log; }
		public override void OnActive(StateTransitionInfo info) { log.Add("Active:" + name); }
		public override void OnSwitched(StateTransitionInfo info) { log.Add("Switched:" + name); }
		public override void OnDeactive(StateTransitionInfo info) { log.Add("Deactive:" + name); }
		public override void OnExit(StateTransitionInfo info) { log.Add("Exit:" + name); }
		public override void OnLeaveCurrent(StateTransitionInfo info) { log.Add("Leave:" + name); }
		/// <summary>
		/// onEnter is cleared before it runs, so the switch it starts does not run it a second
		/// time.
		/// </summary>
		public override void OnEnterCurrent(StateTransitionInfo info)
		{
			log.Add("Enter:" + name);
			Action a = onEnter;
			onEnter = null;
			if (a != null) a();
		}
	}

	class HookTask : TaskNode
	{
		readonly string name;
		readonly List<string> log;
		public HookTask(string name, List<string> log) { this.name = name; this.log = log; }
		public override void OnActive(TaskTransitionInfo info) { log.Add("Active:" + name); }
		public override void OnSwitched(TaskTransitionInfo info) { log.Add("Switched:" + name); }
		public override void OnDeactive(TaskTransitionInfo info) { log.Add("Deactive:" + name); }
		public override void OnExit(TaskTransitionInfo info) { log.Add("Exit:" + name); }
		public override void OnLeaveCurrent(TaskTransitionInfo info) { log.Add("Leave:" + name); }
		public override void OnEnterCurrent(TaskTransitionInfo info) { log.Add("Enter:" + name); }
		/// <summary>
		/// Each stage asserts that its end flag is still unset, so a stage that runs twice in one
		/// switch fails the test; the base call comes last.
		/// </summary>
		public override void OnReady(TaskTransitionInfo info) { Assert.False(readyEnd); log.Add("Ready:" + name); base.OnReady(info); }
		public override void OnOpening(TaskTransitionInfo info) { Assert.False(openingEnd); log.Add("Opening:" + name); base.OnOpening(info); }
		public override void OnClosing(TaskTransitionInfo info) { Assert.False(closingEnd); log.Add("Closing:" + name); base.OnClosing(info); }
		public override void OnLeave(TaskTransitionInfo info) { Assert.False(leaveEnd); log.Add("LeaveStage:" + name); base.OnLeave(info); }
	}

	/// <summary>
	/// Yields ten times and adds one entry each time it is resumed, so the log shows how often a
	/// coroutine ran.
	/// </summary>
	static System.Collections.IEnumerator Count(string name, List<string> log)
	{
		for (int i = 0; i < 10; i++)
		{
			log.Add(name + i);
			yield return 0;
		}
	}

	static void Steps(int count, float seconds)
	{
		for (int i = 0; i < count; i++) Engine.Step(seconds);
	}

	static byte[] Bom(string text)
	{
		// EF BB BF is the UTF-8 byte order mark, put in front of the text's bytes.
		return new byte[] { 0xEF, 0xBB, 0xBF }.Concat(Encoding.UTF8.GetBytes(text)).ToArray();
	}

	static void Init(AssetResourceSetting.MappingParam param)
	{
		// Cleared first so a setting from an earlier call does not stay in force.
		AssetResource.Clear();
		bool? ready = null;
		AssetResource.Initialize(AssetResourceSetting.MakeFromMappingParam(param), ok => ready = ok);
		Engine.Run(5, () => ready.HasValue);
		// Fails if the callback reported failure or did not come within 5 seconds of frames.
		Assert.True(ready);
	}

	static AssetHolder Load(string path)
	{
		AssetHolder holder = AssetResource.MakeAssetHolder();
		holder.AddLoadAsset(path);
		bool done = false;
		holder.StartLoadAsset(() => done = true);
		Engine.Run(10, () => done);
		// The path goes into the failure message when the load does not finish within 10 seconds.
		Assert.True(done, path);
		return holder;
	}

	static string LoadHttpFileString(string url, string path)
	{
		Init(new AssetResourceSetting.MappingParam { mapping = "HttpFile", httpFileDirectoryURL = url });
		return Load(path).GetString(path);
	}

	static int Collect(AssetBundleCaching caching)
	{
		bool collected = false;
		caching.CollectDownloadList(() => collected = true);
		Engine.Run(5, () => collected);
		// Fails when the list is not collected within 5 seconds; otherwise the number of bundles
		// still to download is returned.
		Assert.True(collected);
		return caching.downloadListCount;
	}

	// Two zip bundles, chara depending on common, and their table (saved with a BOM, as the table tool may write it).
	void MakeBundles()
	{
		// The folder is named Android to match what ${Platform} becomes in the bundle URL.
		string folder = dir + "/AssetBundle/Android";
		Directory.CreateDirectory(folder);
		byte[] common = Zip(("assets/bundles/common/shared.txt", Encoding.UTF8.GetBytes("shared")));
		byte[] chara = Zip(("assets/bundles/chara/hello.txt", Encoding.UTF8.GetBytes("hi")), ("assets/bundles/chara/data.bytes", new byte[] { 9, 8, 7 }));
		File.WriteAllBytes(folder + "/common.zip", common);
		File.WriteAllBytes(folder + "/chara.zip", chara);
		// chara lists common's assetPath as its dependency, and each size is its zip's real
		// length.
		File.WriteAllBytes(folder + "/AssetBundleTable.txt", Bom("{\"buildDate\":\"2016-04-01\",\"maximumAvailableDiskSpace\":104857600,\"assetNameBasePath\":\"assets/bundles\",\"table\":["
			+ "{\"fileName\":\"common.zip\",\"version\":\"0a1b\",\"crc\":0,\"assetPath\":\"/AssetBundle/common/\",\"size\":" + common.Length + ",\"dependencies\":[]},"
			+ "{\"fileName\":\"chara.zip\",\"version\":\"0c2d\",\"crc\":0,\"assetPath\":\"/AssetBundle/chara/\",\"size\":" + chara.Length + ",\"dependencies\":[\"/AssetBundle/common/\"]}]}"));
	}

	static byte[] Zip(params (string name, byte[] data)[] entries)
	{
		MemoryStream ms = new MemoryStream();
		// leaveOpen keeps the stream usable after the archive is disposed, which writes the
		// archive's end, so ToArray must come after the using.
		using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
			foreach (var e in entries)
				using (Stream s = zip.CreateEntry(e.name).Open())
					s.Write(e.data, 0, e.data.Length);
		return ms.ToArray();
	}

	static TestRequest Request(string url, string name, List<string> answers)
	{
		TestRequest request = new TestRequest();
		request.url = url;
		request["name"] = name;
		// Each answer is added to the shared list as it arrives, so the list shows the order of
		// the answers.
		request.endAction = answers.Add;
		return request;
	}

	// Answers a form post with "こんにちは <name>" in UTF-8, after the delay.
	static byte[] Answer(HttpListenerContext c, List<string> bodies, ref int delay)
	{
		string body = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
		// Requests are answered on pool threads, so the list is locked.
		lock (bodies) bodies.Add(body);
		Thread.Sleep(Volatile.Read(ref delay));
		return Encoding.UTF8.GetBytes("こんにちは " + Uri.UnescapeDataString(body.Substring(body.IndexOf('=') + 1)));
	}

	static int FreePort()
	{
		// Port 0 lets the system pick a free port, which is released at once so the caller can
		// bind it or use it as a closed port.
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	// An HTTP listener on 127.0.0.1 and a free port; each request is answered on its own thread.
	sealed class LocalServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		public readonly string Url;

		public LocalServer(Func<HttpListenerContext, byte[]> handler)
		{
			Url = "http://127.0.0.1:" + FreePort() + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			// A background thread, so a listener left running does not keep the test process
			// alive.
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext c;
					// GetContext throws once Dispose stops the listener, which ends the loop.
					try { c = listener.GetContext(); } catch (Exception) { return; }
					ThreadPool.QueueUserWorkItem(_ =>
					{
						try
						{
							// If the handler or the write throws, the response is aborted, so the
							// client sees a broken connection.
							byte[] data = handler(c);
							c.Response.OutputStream.Write(data, 0, data.Length);
							c.Response.Close();
						}
						catch (Exception) { try { c.Response.Abort(); } catch (Exception) {} }
					});
				}
			}) { IsBackground = true }.Start();
		}

		/// <summary>
		/// Stopping the listener makes the pending GetContext throw, which ends the accept thread.
		/// </summary>
		public void Dispose() { listener.Stop(); listener.Close(); }
	}
}
