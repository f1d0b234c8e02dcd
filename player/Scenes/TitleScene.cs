// The Title scene: the title view with the button to the lobby.
using Lobby;
using UnityEngine;

namespace Player.Scenes
{
	static class TitleScene
	{
		public const string Name = "Title";

		public static void Build()
		{
			GameObject body;
			UIViewController view = Kit.View("Title", null, out body, 0.5f);
			// The manager is added before the buttons because their click handlers are its
			// GoToLobby and OpenTwitter methods.
			UITitleManager manager = view.gameObject.AddComponent<UITitleManager>();
			manager.titleVC = view;
			// The scene's AudioListener sits on the view's own object and reaches the manager's
			// sceneAL through Kit.Set, by name.
			Kit.Set(manager, "sceneAL", view.gameObject.AddComponent<AudioListener>());
			Kit.Image("TitleLogo", body, Kit.Sprite("title_logo"));
			Kit.Button("LobbyButton", body, manager.GoToLobby);
			Kit.Button("TwitterButton", body, manager.OpenTwitter);
			Kit.EventSystem();
		}
	}
}
