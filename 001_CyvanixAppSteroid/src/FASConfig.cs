/*
 * A Unity ScriptableObject asset holding project-wide settings: app credentials, push notification
 * options, allowed screen orientations, video recording, privacy flags, fonts, icon and GUI type.
 * Unity serializes the field values into the asset, and the initializers are the defaults a new
 * asset starts with. Instance loads the asset named by fasSettingAssetName from Resources on first
 * read and caches it in a static field, so later reads share one object. Title prefers a non-empty
 * title from FAS.AppPreference and falls back to appName.
 */
using UnityEngine;
using Cyvanix.AppSteroid.Models;
using System;

namespace Cyvanix.AppSteroid
{
    public class FASConfig : ScriptableObject
    {
        [SerializeField]
        public string appName = string.Empty;
        [SerializeField]
        public string appId = string.Empty;
        [SerializeField]
        public string secretKey = string.Empty;
        [SerializeField]
        public string gcmProjectNumber = string.Empty;
        [SerializeField]
        public string gcmApiKey = string.Empty;
        [SerializeField]
        public string backUpApiKey = string.Empty;
        [SerializeField]
        public bool pushNotification = false;
        [SerializeField]
        public bool reloginOnResume = true;
        [SerializeField]
        public bool registerPushRequestOnStart = false;
        [SerializeField]
        public bool underAndroidApiLevel15 = false;
        [SerializeField]
        public Color androidNotificationSmallIconBackground = new Color(0.5f, 0.5f, 0.5f, 1.0f);
        [SerializeField]
        public bool pushVibration = false;
        [SerializeField]
        public bool videoEnable = true;
        /// <summary>
        /// Starts at AutoRotation with all four direction flags below enabled.
        /// </summary>
        [SerializeField]
        public ScreenOrientation orientation = ScreenOrientation.AutoRotation;
        [SerializeField]
        public bool portrait = true;
        [SerializeField]
        public bool portraitUpsideDown = true;
        [SerializeField]
        public bool landscapeRight = true;
        [SerializeField]
        public bool landscapeLeft = true;
        [SerializeField]
        public string defaultUserName = "username";
        [SerializeField]
        public FAS.LogLevels logLevel;
        [SerializeField]
        public FAS.ProvisioningEnvironment environment;
        [SerializeField]
        public bool isProLicence = false;
        [SerializeField]
        public FAS.ProvisioningEnvironment apnsEnvironment;
        [SerializeField]
        public SystemLanguage systemLanguage = SystemLanguage.English;
        [SerializeField]
        public float unityVersion = 0;
        [SerializeField]
        public bool autoInitializeVideoRecording = true;
        [SerializeField]
        public int appSteroidBuildNumber = 1;
        [SerializeField]
        public bool videoRecordingWithAudio = true;
        [SerializeField]
        public bool autoSignUp = true;
        [SerializeField]
        public string playerSettingsAppVersion = string.Empty;
        [SerializeField]
        public bool onlyFriendCanSendMessages = true;
        [SerializeField]
        public bool onlyFriendCanShowFriendList = true;
        [SerializeField]
        public bool onlyFriendCanShowVideoList = true;
        [SerializeField]
        public bool officialChat = false;

        [SerializeField]
        public Font lightFont;
        [SerializeField]
        public Font regularFont;
        [SerializeField]
        public Font semiboldFont;
        [SerializeField]
        public Font boldFont;
        [SerializeField]
        public Font extraboldFont;
        [SerializeField]
        public Texture2D appIcon;
        [SerializeField]
        public FAS.GuiType guiType;
        [SerializeField]
        public bool useTestLanguage = false;
        [SerializeField]
        public SystemLanguage testLanguage = SystemLanguage.English;
        [SerializeField]
        public bool useBadgeCount=true;

        /// <summary>
        /// Loaded from the FASSettings resource when first read.
        /// </summary>
        public static FASConfig Instance { get { return instance ?? (instance = Resources.Load<FASConfig>(fasSettingAssetName)); } }
        /// <summary>
        /// Stays null until a load succeeds. Resources.Load returns null when no such asset exists,
        /// so the ?? in Instance tries the load again on each later read.
        /// </summary>
        private static FASConfig instance;

        /// <summary>
        /// Instance passes only this bare name to Resources.Load, whose paths are relative to a
        /// Resources folder and leave out the file extension.
        /// </summary>
        public static readonly string fasSettingAssetName    = "FASSettings";
        public static readonly string fasSettingPath         = "Cyvanix/AppSteroid/Resources";
        public static readonly string fasSettingAssetExtension = ".asset";
        public string Title {
            get {
                // The FAS.Instance check comes before FAS.AppPreference is read. Each branch that
                // finds no usable preference title returns appName.
                if (FAS.Instance != null)
                {
                    if (FAS.AppPreference != null) {
                        // An empty or null preference title counts as missing. For example, a
                        // Title of "" returns appName, while "Demo" returns "Demo".
                        return !String.IsNullOrEmpty (FAS.AppPreference.Title) ? FAS.AppPreference.Title : appName;
                    } else {
                        return appName;
                    }
                }
                else
                {
                    return appName;
                }
            }
        }
        
    }
}
