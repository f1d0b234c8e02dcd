// The host's part: the stand-in's Resources and data folder, a builder for each scene the game loads
// by name, and the root scene loaded.
using System;
using System.IO;
using Player.Scenes;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
	public static class Boot
	{
		public static void Start(string dataFolder)
		{
			Application.DataFolder = dataFolder;
			string resources = Path.Combine(AppContext.BaseDirectory, "Resources");
			if (!Resources.Folders.Contains(resources)) Resources.Folders.Add(resources);
			// What the project's art and sound folders hold, so their untyped loads give blank assets.
			Resources.RegisterPlaceholders("Sound", typeof(AudioClip));
			Resources.RegisterPlaceholders("Fonts", typeof(Font));
			SceneManager.Register(HomeMainScene.Name, HomeMainScene.Build);
			SceneManager.Register(SplashScene.Name, SplashScene.Build);
			SceneManager.Register(TitleScene.Name, TitleScene.Build);
			SceneManager.Register(LobbyScene.Name, LobbyScene.Build);
			SceneManager.Register(MainScene.Name, MainScene.Build);
			SceneManager.LoadScene(HomeMainScene.Name);
		}
	}
}
