using System;
using System.IO;
using System.Text.Json.Nodes;
using AppServer;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.Util;
using Player.Scenes;
using UnityEngine;
using Xunit;

// The engine stand-in's state (objects, scenes, time, PlayerPrefs) is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[CollectionDefinition("Engine")]
public class EngineCollection : ICollectionFixture<AppServerFixture> {}

/// <summary>
/// One AppServer stand-in for the whole run, in-process on a free port, with the game's seed and the boards
/// that tests add (the ranking rules' boards, a board for each ranking test); the SDK pointed at it as the
/// player points it (the ad hosts and YouTube's upload host too), the SDK UI's prefabs registered as the
/// player does, and FAS booted as the game starts it. FAS boots once a process and keeps its signed-up users
/// and tokens in the PlayerPrefs of the data folder it runs in: the SDK's test classes run in this fixture's
/// DataFolder; a game's test class may run in a folder of its own (the SDK stays logged in).
/// </summary>
public class AppServerFixture : IDisposable
{
	public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "prirerex-tests-appserver-" + Guid.NewGuid().ToString("N"));
	public readonly string Url;
	public readonly string Host;
	public readonly string CertFile;
	/// <summary>The skin set cached by the boot's log-in (a later log-out clears the cache).</summary>
	public readonly string BootSkin;
	readonly Action stop;

	public AppServerFixture()
	{
		// Before FAS is first touched: its persistentDataPath (the text cache) is taken once, from the data folder of that moment.
		Application.DataFolder = DataFolder;
		JsonObject seed = JsonNode.Parse(File.ReadAllText(AppServerHost.DefaultSeedFile)).AsObject();
		foreach (string[] b in new[] {
			new[] { "report_board", "best_score", "false" },
			new[] { "lowest_time", "best_score", "true" },
			new[] { "last_play", "recent_score", "false" },
			new[] { "paged_board", "best_score", "false" },
			new[] { "ranking_round", "best_score", "false" },
			new[] { "ranking_resend", "best_score", "false" } })
		{
			seed["leaderboards"].AsArray().Add(new JsonObject { ["id"] = b[0], ["name"] = b[0], ["used_score_type"] = b[1], ["ascend"] = b[2] == "true" });
		}
		string seedFile = DataFolder + "-seed.json";
		File.WriteAllText(seedFile, seed.ToJsonString());
		(Url, CertFile, stop) = AppServerHost.Start(0, seedFile);
		Host = new Uri(Url).Authority;

		WWW.TrustCertificate(CertFile);
		FAS.ProvisioningEndPoint = Url + "/provisioning";
		AdvertisementService.AdEndPointProduction = AdvertisementService.AdEndPointDevelopment = Host;
		VideoService.YoutubeUploadHost = Host;
		SdkPrefabs.Register();

		// Provisioning, sign-up, log-in, then the per-login fetches.
		FAS.Init();
		if (!Engine.Run(40f, () => FASUser.IsLoggedIn() && FAS.OfficialUser != null && FAS.AppPreference != null && !string.IsNullOrEmpty(FAS.AdSessionId)))
		{
			throw new InvalidOperationException("FAS did not boot");
		}
		string skin = null;
		for (int i = 0; i < 40 && string.IsNullOrEmpty(skin); i++)
		{
			bool done = false;
			TextCache.GetString(FASTheme.SkinCacheKey, s => { skin = s; done = true; });
			Engine.Run(30f, () => done);
			if (string.IsNullOrEmpty(skin)) Engine.Run(0.5f);
		}
		BootSkin = skin;
	}

	public void Dispose()
	{
		stop();
	}
}
