// The SDK UI's prefabs that the SDK loads from Resources by name, written as code as a prefab file would
// give them: AUIVideoSharingGUI (the video sharing GUI FASPlayVideo opens: the share screen and the
// uploaded screen) and AUILinkButton (HyperText's link button). Blank art; a button's click calls its
// target's method by name, as a prefab's persistent listener does.
using Cyvanix.AppSteroid.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Player.Scenes
{
	public static class SdkPrefabs
	{
		public static void Register()
		{
			Resources.Register("AUIVideoSharingGUI", Engine.BuildPrefab(VideoSharingGui));
			Resources.Register("AUILinkButton", Engine.BuildPrefab(() => Kit.Button("AUILinkButton", null, null).gameObject));
		}

		static GameObject VideoSharingGui()
		{
			GameObject root = Kit.Obj("AUIVideoSharingGUI", null);
			GameObject share = Kit.Obj("ShareVideo", root);
			GameObject uploaded = Kit.Obj("UploadedVideo", root, false);

			CyvanixGUIUploadedVideo uploadedVideo = uploaded.AddComponent<CyvanixGUIUploadedVideo>();
			uploadedVideo.videoThumbnailImage = Kit.Obj("UploadedThumbnail", uploaded).AddComponent<RawImage>();
			uploadedVideo.videoUrlText = Kit.Text("UploadedVideoUrl", uploaded);
			Click(Kit.Button("UploadedCloseButton", uploaded, null, "Close"), uploadedVideo, "OnClickClose");

			CyvanixGUIShareVideo shareVideo = share.AddComponent<CyvanixGUIShareVideo>();
			shareVideo.rectTransform = (RectTransform)share.transform;
			shareVideo.canvasGroup = share.AddComponent<CanvasGroup>();
			shareVideo.videoThumbnailImage = Kit.Obj("Thumbnail", share).AddComponent<RawImage>();
			shareVideo.toneDownUpper = Kit.Obj("ToneDownUpper", share);
			shareVideo.toneDownBottom = Kit.Obj("ToneDownBottom", share);
			shareVideo.commentInputField = Kit.Obj("Comment", share).AddComponent<InputField>();
			shareVideo.progressBar = Kit.Gauge("Progress", share);
			shareVideo.buttonClose = Kit.Button("CloseButton", share, null, "Close");
			Click(shareVideo.buttonClose, shareVideo, "Close");
			Click(Kit.Button("ShareButton", share, null, "Share"), shareVideo, "OnClickShare");
			shareVideo.guiVideoUploaded = uploadedVideo;

			root.AddComponent<CyvanixGUIVideoSharing>().guiShareVideo = shareVideo;
			return root;
		}

		static void Click(Button button, Component target, string method)
		{
			PersistentClick click = button.gameObject.AddComponent<PersistentClick>();
			click.target = target;
			click.method = method;
		}
	}

	/// <summary>A prefab's persistent click listener: the button calls the method on its target (the clone's, once instantiated).</summary>
	public class PersistentClick : MonoBehaviour
	{
		public Component target;
		public string method;

		void Awake()
		{
			GetComponent<Button>().onClick.AddListener(() => target.SendMessage(method));
		}
	}
}
