// The Splash scene: the company logo shown while HomeMain does its first setup (ads, sound) and loads Title.
using Lobby;
using UnityEngine;

namespace Player.Scenes
{
	static class SplashScene
	{
		public const string Name = "Splash";

		public static void Build()
		{
			GameObject body;
			UIViewController view = Kit.View("Splash", null, out body, 0.5f);
			Kit.Image("CompanyLogo", body, Kit.Sprite("company_logo"));
			UISprashManager manager = view.gameObject.AddComponent<UISprashManager>();
			manager.splashVC = view;
			manager.splashTime = 2f;
		}
	}
}
