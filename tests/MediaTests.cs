/*
 * Drives the SDK's media, advertising and app calls against a local server fixture. The video
 * tests cover upload, listing, likes, download, the YouTube share and deletion, then recording and
 * the share screen. Other tests cover banner and creative reports, app, thread and event lookups,
 * the user agreement, page views, the theme, localised text, a hyperlink label, an icon tween, and
 * the editor branches of device helpers. Callback APIs become returned tuples through Call, and
 * most server-backed tests call BootSdk first. The tests share static state, such as the data
 * folder, the ad session and the system language, so a test that changes one puts it back
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.UI;
using Cyvanix.AppSteroid.Util;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestCalls;

[Collection("Engine")]
public class MediaTests
{
	/// <summary>
	/// The app id that the server's seeded records belong to. An upload's App.Id and the GetApp and
	/// list lookups are compared against it.
	/// </summary>
	const string AppId = "9c1e7a52d04b4f3e8a6b2d1c0f7e5a43";
	readonly AppServerFixture server;

	public MediaTests(AppServerFixture server)
	{
		this.server = server;
		// Files the SDK saves land in the fixture's data folder, not in the game tests' folders.
		Application.DataFolder = server.DataFolder;
	}

	/// <summary>
	/// Call gives back a list, its paging meta and an error. This asserts the error is null and
	/// returns the other two, which callers read as Item1 and Item2.
	/// </summary>
	static (IList<T>, ListMeta) List<T>(Action<Action<IList<T>, ListMeta, Error>> start)
	{
		var (list, meta, error) = Call(start);
		Assert.Null(error);
		return (list, meta);
	}

	/// <summary>A GET on the stand-in, as a check of what it received.</summary>
	string Fetch(string path)
	{
		// Engine.Run returns whether the condition held within 15 seconds. A request that never
		// finishes therefore fails the test instead of hanging it.
		WWW www = new WWW(server.Url + path);
		Assert.True(Engine.Run(15f, () => www.isDone));
		Assert.Null(www.error);
		return www.text;
	}

	static string Unique(string prefix)
	{
		// Eight GUID characters make each title unique, so a search by title finds only the record
		// made in this run, even though the server keeps earlier records.
		return prefix + " " + Guid.NewGuid().ToString("N").Substring(0, 8);
	}

	[Fact]
	public void VideoIsUploadedListedLikedCountedDownloadedAndDeleted()
	{
		BootSdk();
		// The 300 bytes count up and wrap through the byte cast, so byte 256 is 0 again. The
		// download check below compares every one of them.
		byte[] clip = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
		string file = Path.Combine(Application.temporaryCachePath, "clip.mp4");
		File.WriteAllBytes(file, clip);
		string title = Unique("Chain of ten");
		List<float> progress = new List<float>();

		// The 4×4 texture is the thumbnail. The progress fractions are collected so the test can
		// require at least one report during the upload.
		var (video, error) = Call<Video>(cb => FASVideo.UploadVideo(file, new Texture2D(4, 4), title, cb, progress.Add));
		Assert.Null(error);
		Assert.NotEmpty(progress);
		Assert.Equal(title, video.Title);
		Assert.Equal(clip.Length, video.ByteSize);
		Assert.Equal(FAS.CurrentUser.Id, video.User.Id);
		Assert.Equal(AppId, video.App.Id);
		var (found, meta) = List<Video>(cb => FASVideo.GetVideoList(title, cb));
		Assert.Equal(video.Id, found.Single().Id);
		Assert.Equal(1u, meta.TotalCount);
		// Page 2 of a search that matches one video must be empty.
		Assert.Empty(List<Video>(cb => FASVideo.GetVideoList(2, title, cb)).Item1);
		Assert.Contains(List<Video>(cb => FASVideo.GetVideoList(cb)).Item1, v => v.Id == video.Id);

		Assert.True(Call<Video>(cb => FASVideo.LikeVideo(video.Id, cb)).Item1.Like);
		// After a like and then an unlike, the count is back to 0 on this fresh video.
		Video unliked = Call<Video>(cb => FASVideo.UnlikeVideo(video.Id, cb)).Item1;
		Assert.False(unliked.Like);
		Assert.Equal(0u, unliked.LikeCount);
		// A new video starts at zero plays, so one increment answers 1.
		Assert.Equal(1u, Call<Video>(cb => FASVideo.IncrementVideoPlaybackCount(video.Id, cb)).Item1.PlaybackCount);

		bool copied = false;
		FASVideo.DownloadAndCopyToAlbum(video.VideoUrl, () => copied = true, p => {});
		Assert.True(Engine.Run(15f, () => copied));
		// The download lands as tmp.mp4 in persistentDataPath, and its bytes must equal the
		// uploaded clip.
		Assert.Equal(clip, File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "tmp.mp4")));
		bool answered = false;
		FASVideo.DownloadAndCopyToAlbum(server.Url + "/no/such/video.mp4", () => answered = true, p => {});
		// A missing file on the server must still call the completion callback, or a caller
		// waiting on it would wait forever.
		Assert.True(Engine.Run(15f, () => answered), "a failed download is answered too");
		// The lambda drops the video argument and passes the tapped button with a null error, to
		// fit Call's shape.
		Assert.Equal(MoviePlayer.TappedButton.Close, Call<MoviePlayer.TappedButton>(cb => FASVideo.Play(video, (v, b) => cb(b, null))).Item1);

		// The YouTube share: the Google sign-in answers the waiting object with a token, or with "failure".
		SocialNetworkingService youtube = new GameObject("YoutubeShare").AddComponent<SocialNetworkingService>();
		youtube.videoPath = file;
		youtube.title = title;
		youtube.description = "my best chain";
		youtube.uploadProgress = p => {};
		// Sending a token to OnLoginGTMCompleted starts the upload with the fields set above, and
		// the callback answers Done.
		Assert.Equal(SocialNetworkingService.Result.Done, Call<SocialNetworkingService.Result>(cb => { youtube.shareYoutubeCallback = cb; youtube.SendMessage("OnLoginGTMCompleted", "oauth-token"); }));
		// The server's record of the upload must carry the title in its JSON body.
		Assert.Contains("\"title\":\"" + title + "\"", Fetch("/upload/youtube/v3/videos"));
		// The reply "failure" in place of a token makes the share answer Error.
		Assert.Equal(SocialNetworkingService.Result.Error, Call<SocialNetworkingService.Result>(cb => { youtube.shareYoutubeCallback = cb; youtube.SendMessage("OnLoginGTMCompleted", "failure"); }));
		UnityEngine.Object.Destroy(youtube.gameObject);

		// The cut-off sits one minute back, so a small gap between the test's clock and the
		// server's cannot leave the deletion out.
		DateTime before = DateTime.UtcNow.AddMinutes(-1);
		Assert.Null(Call<Error>(cb => FASVideo.DeleteVideo(video.Id, cb)));
		Assert.DoesNotContain(List<Video>(cb => FASVideo.GetCurrentUserVideoList(cb)).Item1, v => v.Id == video.Id);
		// The arguments are page 1, type "video", and deletions since the cut-off.
		var (deleted, deletedMeta) = List<DeletedResource>(cb => FASUtility.GetDeletedResources(1, "video", before, cb));
		Assert.Contains(deleted, r => r.Id == video.Id && r.Type == "video");
		// A local time carries a "+" in its offset.
		Assert.Empty(List<DeletedResource>(cb => FASUtility.GetDeletedResources(1, "video", DateTime.Now.AddMinutes(1), cb)).Item1);
	}

	[Fact]
	public void RecordedVideoGoesThroughTheShareScreenThenTheGivenSceneComesBack()
	{
		BootSdk();
		// A scene builder that only makes a marker object. Its appearance later shows that the
		// share screen went back to the named scene.
		SceneManager.Register("MediaReturn", () => new GameObject("MediaReturned"));
		Assert.True(FASPlayVideo.InitializeRecording());
		Assert.True(FASPlayVideo.StartRecording());
		Engine.Run(0.2f);
		FASPlayVideo.StopRecording();
		string recorded = FASPlayVideo.GetLatestRecordedVideoPath();
		Assert.True(File.Exists(recorded));

		bool ended = false;
		// The share screen is asked to return to MediaReturn and to call back when it ends.
		Assert.True(FASPlayVideo.ShowLatestVideoSharingGUI("MediaReturn", () => ended = true));
		// The comment field is filled from the app preference's share text once that preference
		// has loaded, so the test waits for it.
		Assert.True(Engine.Run(5f, () => GameObject.Find("Comment").GetComponent<InputField>().text == FAS.AppPreference.VideoShareText));
		string title = Unique("My chain");
		GameObject.Find("Comment").GetComponent<InputField>().text = title;
		GameObject.Find("ShareButton").GetComponent<Button>().onClick.Invoke();
		// In the editor the uploaded screen comes at once, and nothing is uploaded.
		Engine.Run(1f);
		Assert.Equal(string.Empty, GameObject.Find("UploadedVideoUrl").GetComponent<Text>().text);
		Assert.DoesNotContain(List<Video>(cb => FASVideo.GetCurrentUserVideoList(cb)).Item1, v => v.Title == title);
		// Closing the uploaded screen ends the flow. Afterwards the callback has run, the return
		// scene is up, the share screen is gone and the recorded file is deleted.
		GameObject.Find("UploadedCloseButton").GetComponent<Button>().onClick.Invoke();
		Engine.Step();
		Assert.True(ended);
		Assert.NotNull(GameObject.Find("MediaReturned"));
		Assert.Null(GameObject.Find("ShareVideo"));
		Assert.False(File.Exists(recorded));
		// Unloading the scene keeps its marker object out of later tests.
		SceneManager.UnloadSceneAsync("MediaReturn");
	}

	[Fact]
	public void RecordingStopsByItselfAtTheSetLengthWhichIsCappedAtThirtySeconds()
	{
		string completed = null;
		FASPlayVideo.SetMaxRecordingSecondsLength(0.5f);
		// The first start succeeds, and a second start while recording answers false.
		Assert.True(FASPlayVideo.StartRecording(false, path => completed = path));
		Assert.False(FASPlayVideo.StartRecording());
		// With a 0.5 s limit, recording ends on its own. The completion callback then gets the
		// same path that GetLatestRecordedVideoPath reports.
		Assert.True(Engine.Run(5f, () => completed != null));
		Assert.False(FASPlayVideo.IsRecording());
		Assert.Equal(completed, FASPlayVideo.GetLatestRecordedVideoPath());
		FASPlayVideo.SetMaxRecordingSecondsLength(45f);
		// A length of 45 s is capped at 30 s.
		Assert.Equal(30f, FASPlayVideo.GetMaxRecordingSecondsLength());
	}

	[Fact]
	public void BannerCellShowsASeededCreativeAndItsReportsReachTheServer()
	{
		BootSdk();
		GameObject prefab = Engine.BuildPrefab(() => {
			GameObject go = new GameObject("AUIBannerCell", typeof(RectTransform));
			AUIBannerCell prefabCell = go.AddComponent<AUIBannerCell>();
			prefabCell.image = go.AddComponent<RawImage>();
			prefabCell.bannerImage = go.AddComponent<AUIRawImageTextureSetter>();
			// The template cell points at its own object as prfbBannerCell, and Instantiate copies
			// the template.
			prefabCell.prfbBannerCell = go;
			return go;
		});
		AUIBannerCell cell = UnityEngine.Object.Instantiate(prefab).GetComponent<AUIBannerCell>();
		// The cell shows itself as soon as its initialisation finishes.
		cell.OnInitialized += cell.Show;
		try
		{
			Assert.True(Engine.Run(20f, () => cell.mode == AUIBannerCell.Mode.Showing), "no banner shown");
			// The creative's id, its 640×100 image and the reports below all come from the
			// server's seeded banner.
			Assert.Equal("cr_banner_1", cell.Creative.Id);
			Texture image = cell.GetComponent<RawImage>().texture;
			Assert.Equal(new[] { 640, 100 }, new[] { image.width, image.height });
			cell.OnClick();
			string reports = null;
			// The server's report list is polled until the click's "converted" entry appears. The
			// last list read is the failure message.
			Assert.True(Engine.Run(15f, () => (reports = Fetch("/creatives/cr_banner_1/reports")).Contains("\"converted\"")), reports);
			// Showing the banner must have sent a "listed" report too, with the current ad session
			// id.
			Assert.Contains("\"listed\"", reports);
			Assert.Contains("\"session_id\":\"" + FAS.AdSessionId + "\"", reports);
		}
		finally
		{
			// Every banner cell in the scene is destroyed, not only this one, and a step lets the
			// deferred destroys happen before the next test.
			foreach (AUIBannerCell c in UnityEngine.Object.FindObjectsOfType<AUIBannerCell>()) UnityEngine.Object.Destroy(c.gameObject);
			Engine.Step();
		}
	}

	[Fact]
	public void AdvertisementGivesCreativesByTypeReportsAndItsPromotions()
	{
		BootSdk();
		var (session, sessionError) = Call<string>(cb => FASAdvertisement.GenerateSession(true, cb));
		Assert.Null(sessionError);
		Assert.False(string.IsNullOrEmpty(session));

		// The creative type picks what each creative carries: a video, an event or a thread.
		var (videos, videoError) = Call<IList<Creative>>(cb => FASAdvertisement.GetCreatives(Creative.CreativeType.Video, cb));
		Creative promoted = videos.Single();
		Assert.Equal("Block Garden trailer", promoted.Video.Title);
		Assert.Equal("https://apps.example/block-garden", promoted.App.StoreUrl);
		Assert.Equal("Garden Festival", Call<IList<Creative>>(cb => FASAdvertisement.GetCreatives(Creative.CreativeType.Event, 1, cb)).Item1.Single().GameEvent.Name);
		Assert.Equal("Block Garden tips", Call<IList<Creative>>(cb => FASAdvertisement.GetCreatives(Creative.CreativeType.Thread, cb)).Item1.Single().Thread.Title);
		Assert.Null(Call<Error>(cb => FASAdvertisement.SendVideoPlayback(promoted.Id, cb)));
		Assert.Null(Call<Error>(cb => FASAdvertisement.SendAppDetailShown(promoted.Id, cb)));
		// The reports path names cr_video_1, so this relies on the single video creative having
		// that id.
		string reports = Fetch("/creatives/cr_video_1/reports");
		Assert.Contains("\"played\"", reports);
		Assert.Contains("\"app_detail\"", reports);

#pragma warning disable 0618
		var (apps, appsMeta) = List<App>(cb => FASAdvertisement.GetAppList(2, cb));
		Assert.Equal(new[] { "Prirerex", "Block Garden" }, apps.Select(a => a.Title).ToArray());
		Assert.Equal(2u, appsMeta.TotalCount);
		Assert.Equal(2, List<Thread>(cb => FASAdvertisement.GetThreadList(5, cb)).Item1.Count);
		Assert.Contains(List<Video>(cb => FASAdvertisement.GetVideoList(50, cb)).Item1, v => v.Title == "Block Garden trailer");
		Assert.Equal("Block Garden", List<GameEvent>(cb => FASAdvertisement.GetEventList(5, cb)).Item1.Single(e => e.Name == "Garden Festival").App.Title);
#pragma warning restore 0618
	}

	[Fact]
	public void AdReportsNeedTheAdSessionAndAKnownCreative()
	{
		BootSdk();
		string session = FAS.AdSessionId;
		// With the ad session id empty, both a report and a creative query must fail with
		// AdSessionIdError before anything else is checked.
		FAS.AdSessionId = string.Empty;
		try
		{
			Assert.Equal((int)Error.ErrorCode.AdSessionIdError, Call<Error>(cb => FASAdvertisement.SendListed("cr_banner_1", cb)).Code);
			Assert.Equal((int)Error.ErrorCode.AdSessionIdError, Call<IList<Creative>>(cb => FASAdvertisement.GetCreatives(Creative.CreativeType.Banner, cb)).Item2.Code);
		}
		finally
		{
			FAS.AdSessionId = session;
		}
		// These checks run after the session is restored, so their errors come from the creative
		// id and not from the session.
		Assert.NotNull(Call<Error>(cb => FASAdvertisement.SendConverted("no_such_creative", cb)));
		Assert.Equal((int)Error.ErrorCode.InvalidParameters, Call<Error>(cb => FASAdvertisement.SendListed(string.Empty, cb)).Code);
	}

	[Fact]
	public void AppGivesItsThreadsVideosAndEvents()
	{
		BootSdk();
		var (app, error) = Call<App>(cb => FASApps.GetApp(AppId, cb));
		Assert.Null(error);
		Assert.Equal("Prirerex", app.Title);
		Assert.Equal("Game", app.GameGenres.Single().ParentGenre.Name);
		Assert.Equal("Cyvanix Games", app.GameDeveloper.Name);
		Assert.Equal("https://apps.example/prirerex/android", app.GooglePlayUrl);
		// This app has a Google Play URL but no StoreUrl.
		Assert.Null(app.StoreUrl);
		Assert.Equal("Watch my Prirerex play!", app.VideoShareText);

		Thread thread = List<Thread>(cb => FASApps.GetThreadList(1, null, AppId, cb)).Item1.Single();
		Assert.Equal("Share your best chains", thread.Title);
		Assert.Equal(AppId, thread.App.Id);
		Assert.Equal("Block Garden trailer", List<Video>(cb => FASApps.GetVideoList("block_garden", 1, 10, "TRAILER", cb)).Item1.Single().Title);
		var (events, meta) = List<GameEvent>(cb => FASApps.GetEventList(1, 10, AppId, cb));
		Assert.Equal("Prirerex Weekly Cup", events.Single().Name);
		// The meta echoes the 10 per page that was asked for.
		Assert.Equal(10u, meta.PerPage);
		// An unknown app id comes back as an error with HTTP-style code 404.
		Assert.Equal(404, Call<App>(cb => FASApps.GetApp("no_such_app", cb)).Item2.Code);
	}

	[Fact]
	public void UserAgreementIsAcceptedAndPageViewsAndDeveloperAppsAreAnswered()
	{
		BootSdk();
		var (agreement, error) = Call<UserAgreement>(cb => FASUtility.GetUserAgreement(cb));
		Assert.Null(error);
		Assert.Equal("By playing Prirerex you agree to these terms.", agreement.Text);
		// Declining first means the accept below is a real change, so Updated is true.
		Assert.Equal(UserAgreementStatus.Status.Declined, Call<UserAgreementStatus>(cb => FASUtility.DeclineUserAgreement(cb)).Item1.State);
		var (accepted, acceptError) = Call<UserAgreementStatus>(cb => FASUtility.AcceptUserAgreement(cb));
		Assert.Equal(UserAgreementStatus.Status.Accepted, accepted.State);
		Assert.True(accepted.Updated);
		// Accepting also updates the state held in the client's access token.
		Assert.Equal(UserAgreementStatus.Status.Accepted, FAS.Instance.Client.AccessToken.UserAgreementState.State);
		// Accepting an agreement that is already accepted reports no update.
		Assert.False(Call<UserAgreementStatus>(cb => FASUtility.AcceptUserAgreement(cb)).Item1.Updated);

		Assert.Null(Call<Error>(cb => FASUtility.SendPageView("/lobby", "pr_event_1", DateTime.Now, cb)));
		List<Error> pageViewAnswers = new List<Error>();
		FASUtility.SendPageView(string.Empty, null, DateTime.Now, pageViewAnswers.Add);
		// The wait runs until a second answer arrives or 2 s pass. Single then shows the empty
		// path got exactly one answer, an InvalidParameters error.
		Engine.Run(2f, () => pageViewAnswers.Count > 1);
		Assert.Equal((int)Error.ErrorCode.InvalidParameters, pageViewAnswers.Single().Code);
		var (apps, meta) = List<App>(cb => FASUtility.GetDeveloperAppList(1, cb));
		Assert.Equal(new[] { "Prirerex", "Block Garden" }, apps.Select(a => a.Title).ToArray());
	}

	[Fact]
	public void ThemeSetUpAppliesTheCachedSkin()
	{
		BootSdk();
		// GetSkin fetches the skin, and SetUp applies it, calling back once it has.
		Assert.Null(Call<Error>(cb => FASUtility.GetSkin(cb)));
		bool applied = false;
		FASTheme.SetUp(() => applied = true);
		Assert.True(Engine.Run(10f, () => applied));
		Color color;
		Assert.True(FASTheme.Get(FASTheme.ThemeKey.HeaderBg, out color));
		Assert.Equal("#2b2b3a", FASUtility.ColorToHex(color));
		Assert.Equal("Default", FASTheme.currentSkinName);
		// A key the skin does not define reads as false.
		Assert.False(FASTheme.Get(FASTheme.ThemeKey.ProfileText, out color));
	}

	[Fact]
	public void TextIsLocalisedForTheSystemLanguageAndAMissingKeyGivesTheKey()
	{
		// The private static table, reached by reflection. Setting it to null makes the next
		// FASText.Get load it again.
		FieldInfo loaded = typeof(FASText).GetField("dictionary", BindingFlags.NonPublic | BindingFlags.Static);
		SystemLanguage language = Application.systemLanguage;
		try
		{
			// The table loads once a process, for the language of that moment: each language is a new start.
			Application.systemLanguage = SystemLanguage.English;
			loaded.SetValue(null, null);
			Assert.Equal("Uploading...", FASText.Get("Uploading"));
			Application.systemLanguage = SystemLanguage.Japanese;
			loaded.SetValue(null, null);
			Assert.Equal("アップロード中...", FASText.Get("Uploading"));
			// A key missing from the table comes back as the key itself.
			Assert.Equal("NoSuchText", FASText.Get("NoSuchText"));
		}
		finally
		{
			Application.systemLanguage = language;
			// Clearing the table again makes the next caller load it for the restored language.
			loaded.SetValue(null, null);
		}
	}

	[Fact]
	public void HyperTextMakesALinkButtonThatPassesItsPhrase()
	{
		GameObject label = new GameObject("Terms", typeof(RectTransform));
		Text text = label.AddComponent<Text>();
		text.text = "Read the terms first.";
		HyperText hyper = label.AddComponent<HyperText>();
		string tapped = null;
		// The phrase "terms" becomes a link drawn in blue, and tapping it passes the phrase to the
		// callback.
		hyper.SetLink(text, "terms", Color.blue, phrase => tapped = phrase);

		// The label's mesh as Unity builds it: a quad (two triangles) a character, 10 wide and 20 high.
		List<UIVertex> glyphs = new List<UIVertex>();
		for (int i = 0; i < text.text.Length; i++)
		{
			foreach (Vector2 corner in new[] { new Vector2(0, 20), new Vector2(8, 20), new Vector2(8, 0), new Vector2(8, 0), new Vector2(0, 0), new Vector2(0, 20) })
			{
				glyphs.Add(new UIVertex { position = new Vector3(i * 10 + corner.x, corner.y, 0), color = Color.white });
			}
		}
		VertexHelper mesh = new VertexHelper();
		mesh.AddUIVertexTriangleStream(glyphs);
		hyper.ModifyMesh(mesh);
		Engine.Step();

		Button link = label.GetComponentInChildren<Button>();
		RectTransform area = link.GetComponent<RectTransform>();
		// "terms" starts at character 9, so its glyphs span x 90 to 138 and y 0 to 20. Widened by
		// 10 on every side, that gives x 80 to 148 and y −10 to 30: a 68×40 area placed by its
		// top-left corner at (80, 30).
		Assert.Equal(new Vector2(80, 30), area.anchoredPosition);
		Assert.Equal(new Vector2(68, 40), area.sizeDelta);
		mesh.GetUIVertexStream(glyphs);
		// Six vertices per character, so vertex 9×6 is the first of the "t" of "terms", now blue.
		// Vertex 8×6 belongs to the space before it, which stays white.
		Assert.Equal((Color32)Color.blue, glyphs[9 * 6].color);
		Assert.Equal((Color32)Color.white, glyphs[8 * 6].color);
		link.onClick.Invoke();
		Assert.Equal("terms", tapped);
		UnityEngine.Object.Destroy(label);
	}

	[Fact]
	public void GroupConferenceUserIconWidensAndShrinksThroughFasTween()
	{
		GameObject slot = new GameObject("IconSlot", typeof(RectTransform));
		LayoutElement layout = slot.AddComponent<LayoutElement>();
		layout.preferredWidth = 80;
		GameObject iconObject = new GameObject("Icon", typeof(RectTransform));
		iconObject.transform.SetParent(slot.transform, false);
		iconObject.AddComponent<RawImage>();
		AUIGroupConferenceUserIcon icon = iconObject.AddComponent<AUIGroupConferenceUserIcon>();
		icon.textName = new GameObject("Name", typeof(RectTransform)).AddComponent<Text>();
		Assert.False(slot.activeSelf);
		// Adding the icon hides its parent slot and sets the slot's preferred width to 0.
		Assert.Equal(0, layout.preferredWidth);

		// Joining shows the slot and tweens its width back up to 80 over 0.2 s. Leaving tweens it
		// to 0 and then hides the slot.
		icon.Joined(0.2f);
		Assert.True(slot.activeSelf);
		Assert.True(Engine.Run(3f, () => layout.preferredWidth == 80));
		Assert.Equal(AUIGroupConferenceUserIcon.Status.Joined, icon.state);
		icon.Left(0.1f);
		Assert.True(Engine.Run(3f, () => !slot.activeSelf));
		Assert.Equal(0, layout.preferredWidth);
		Assert.Equal(AUIGroupConferenceUserIcon.Status.Left, icon.state);
		UnityEngine.Object.Destroy(slot);
		// The name label was made as a separate root object, so it is destroyed on its own.
		UnityEngine.Object.Destroy(icon.textName.gameObject);
	}

	[Fact]
	public void DeviceOnlyHelpersRunTheirEditorBranches()
	{
		string file = Path.Combine(Application.temporaryCachePath, "device.log");
		Clipboard.SetText("copied");
		Email.Send("Hello", "A message", "someone@example.com", "Mailer");
		Sensor.Init();
		Sensor.Release();
		Assert.Null(GameObject.Find("CyvanixAppSteroidSensor"));
		Assert.Equal(string.Empty, LogManager.GetLog());
		LogManager.Clear();
		LogManager.SaveLog(file);
		// In the editor the log stays empty and SaveLog writes no file.
		Assert.False(File.Exists(file));

		RemoteNotificationAndroid notification = new GameObject("RemoteNotification").AddComponent<RemoteNotificationAndroid>();
		notification.Init();
		notification.RegisterForRemoteNotification();
		Engine.Step();
		Assert.Empty(notification.Messages);
		Assert.Null(RemoteNotificationAndroid.GetTappedNotificationId());
		UnityEngine.Object.Destroy(notification.gameObject);

		SocialNetworkingService.Result? shared = null;
		SocialNetworkingService.ShareWithChooser("Playing Prirerex!", "https://apps.example/prirerex");
		SocialNetworkingService.ShareTwitter("Playing Prirerex!", r => shared = r);
		// In the editor the Twitter share never answers, while the YouTube share answers Done at
		// once.
		Assert.Null(shared);
		SocialNetworkingService.ShareYoutube(file, "title", "description", r => shared = r, p => {});
		Assert.Equal(SocialNetworkingService.Result.Done, shared);
		Assert.True(SocialNetworkingService.IsYouTubeInstalled() && SocialNetworkingService.CanUploadToYoutube());

		string shrunk = null;
		FASVideoShrink.ChangeVideoResolution(file, 320, 240, path => shrunk = path);
		// In the editor the shrink hands back the same path, so nothing is resized.
		Assert.Equal(file, shrunk);
		Assert.Equal(FASPlayVideo.RecordingCapabiliy.Unknown, FASPlayVideo.GetRecordingCapabiliy());

		ScreenOrientation orientation = Screen.orientation;
		DeviceRotationControll.Set(new DeviceRotationSetting(ScreenOrientation.LandscapeLeft, false, false, true, true));
		Assert.Equal(ScreenOrientation.LandscapeLeft, Screen.orientation);
		Assert.False(Screen.autorotateToPortrait);
		// The saved orientation is set back so later tests keep their screen.
		DeviceRotationControll.Set(new DeviceRotationSetting(orientation, true, false, false, false));
	}
}
