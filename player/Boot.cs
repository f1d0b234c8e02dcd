// The host's part: the stand-in's Resources and data folder, a builder for each scene the game loads
// by name, and the root scene loaded.
using System;
using System.IO;
using Cyvanix.AppSteroid;
using Cyvanix.AppSteroid.Services;
using Player.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
	public static class Boot
	{
		/// <summary>server: the SDK backend's base URL (the AppServer stand-in), certFile: its certificate to trust; null leaves the SDK's hosts.</summary>
		public static void Start(string dataFolder, string server = null, string certFile = null)
		{
			Application.DataFolder = dataFolder;
			if (certFile != null) WWW.TrustCertificate(certFile);
			if (server != null)
			{
				FAS.ProvisioningEndPoint = server.TrimEnd('/') + "/provisioning";
				AdvertisementService.AdEndPointProduction = AdvertisementService.AdEndPointDevelopment = new Uri(server).Authority;
			}
			string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (!Resources.Folders.Contains(resources)) Resources.Folders.Add(resources);
			// What the project's art and sound folders hold, so their untyped loads give blank assets.
			Resources.RegisterPlaceholders("Sound", typeof(AudioClip));
			Resources.RegisterPlaceholders("Fonts", typeof(Font));
			SdkPrefabs.Register();
			SceneManager.Register(HomeMainScene.Name, HomeMainScene.Build);
			SceneManager.Register(SplashScene.Name, SplashScene.Build);
			SceneManager.Register(TitleScene.Name, TitleScene.Build);
			SceneManager.Register(LobbyScene.Name, LobbyScene.Build);
			SceneManager.Register(MainScene.Name, MainScene.Build);
			SceneManager.LoadScene(HomeMainScene.Name);
		}
	}
}
