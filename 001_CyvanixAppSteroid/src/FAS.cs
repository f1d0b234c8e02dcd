/*
 * Bootstraps the SDK as a hidden, scene-persistent singleton component and runs its background
 * startup work. Init checks the config, creates the object and resets local caches when the SDK
 * version, app id or environment has changed. Unity then calls Awake, which builds the WWW runner
 * and client, and later Start, which fetches provisioning. Only a successful provisioning sets
 * Host and Initialized, then signs up or logs in, then fetches the skin. Other coroutines poll
 * each frame for login or Initialized and retry failed requests after fixed delays, while launch
 * counts and play time build up locally and are sent as stats on start and on resume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Cyvanix.AppSteroid.Services;
using Cyvanix.AppSteroid.Models;
using Cyvanix.AppSteroid.Util;

namespace Cyvanix.AppSteroid
{
	public class FAS : MonoBehaviour 
	{
		public enum GuiType
		{
			Version1,
			Legacy
		};

		public enum LogLevels
		{
			Verbose = 0,
			Warning,
			Error,
			None
		};

		public enum ProvisioningEnvironment
		{
			Production = 0,
			Development = 1
		};

		// 対応するUnityのバージョン
		public enum BuildUnityVersion
		{
			UNITY_4 = 0,
			UNITY_5 = 1
		};
		public static readonly string Version = "1.2.3";
		public static readonly float VersionNum = 1.2f;
		public static readonly string SchemeHttps = "https";
		public static string Host = string.Empty;
		public static string VideoUploadHost = string.Empty;
		public static readonly string ReqestHeaderFieldAccept = "Accept";
		public static readonly string HeaderAcceptMediaType = "application/vnd.cyvanix-v1+json";
		public static readonly string HeaderApplicationId = "X-Cyvanix-Application-Id";
		public static readonly string HeaderApplicationVersion = "X-Cyvanix-Application-Version";
		public static readonly string HeaderDeviceTrackableId = "X-Cyvanix-Device-Trackable-Id";
		public static readonly string HeaderDeviceId = "X-Cyvanix-Device-Id";
		public static readonly string HeaderDevicePlatform = "X-Cyvanix-Device-Platform";
		public static readonly string HeaderDeviceSystemVersion = "X-Cyvanix-Device-System-Version";
		public static readonly string HeaderDeviceModel = "X-Cyvanix-Device-Model-Name";
		public static readonly string HeaderDeviceLocale = "X-Cyvanix-Device-Locale";
		public static readonly string HeaderSessionToken = "X-Cyvanix-Session-Token";
		public static readonly string HeaderSignature = "X-Cyvanix-Signature";
		public static readonly string HeaderSDKVersion = "X-Cyvanix-SDK-Version";
		public static readonly string HeaderSessionId = "X-Cyvanix-Session-Id";
		public static readonly string HeaderContentType = "Content-Type";
		public static readonly string PlatformIOS = "Unity-iOS";
		public static readonly string PlatformAndroid = "Unity-Android";

		public static readonly uint DefaultPageNumber = 1;

		public static string ProvisioningEndPoint = "https://provisioning.appsdk.example/";

		public static FAS Instance
		{
			get { return instance; }
		}
		public static AppPreference AppPreference = new AppPreference();
		public static User OfficialUser;
		private static FAS instance = null;

		public WWWRunner WWWRunner{ get; protected set; }

		protected FASClient client;
		public FASClient Client
		{
			get { return client; }
		}

		public static User CurrentUser
		{
			// Both accessors go through the static instance, so Init must have run first; before
			// that instance is null and they throw.
			set { instance.client.User = value; }
			get
			{
				return instance.Client.User;
			}
		}

		protected User currentUser;
		public static Error initializeError = null;
		/// <summary>
		/// Set only when provisioning succeeds; Init's early return and the coroutines that wait on
		/// it depend on this, not on the instance being created.
		/// </summary>
		public static bool Initialized{ get; protected set; }
					
		public string locale = Locale.DefaultLocale;

		public float GetProvisioningRetryInterval = 5.0f; 
		/// <summary>
		/// Time.time at the last successful stats report; reported play time is measured from here.
		/// </summary>
		private float launchBaseTime = 0;
		/// <summary>
		/// Launches counted locally since the last successful report, added to the server's count
		/// when sending.
		/// </summary>
		private uint launchCount = 0;
		/// <summary>
		/// Seconds carried over from the previous run through PlayerPrefs, added once to the next
		/// report.
		/// </summary>
		private float unrepotedLaunchTime;

		public bool environmentChanged;

		/// <summary>
		/// Callbacks queued with their text and run on the main thread by Update; the lock guards
		/// adds against the drain. The callback is the key, so queuing the same delegate twice
		/// before a drain makes Add throw.
		/// </summary>
		private Dictionary<Action<string>, string> callbackText = new Dictionary<Action<string>, string>();
		private object lockCallbackText = new object();
		private bool getAppPreferenceRunning = false;

        public string Uuid
        {
            get
            {
                return FASConfig.Instance.appId;
            }
        }

		public static string AdSessionId = string.Empty;

		public static string persistentDataPath = Application.persistentDataPath;
        
		/// <summary>
		/// Returns at once after provisioning has succeeded. Returns without creating an instance
		/// if either the app id or the secret key is empty.
		/// </summary>
		public static void Init()
		{
			if (Initialized)
			{
				return;
			}
			// Runs before the key check, so a version change clears the text cache even when the
			// SDK then does not start.
			ValidateVersion ();

			if (string.IsNullOrEmpty(FASConfig.Instance.appId) || string.IsNullOrEmpty(FASConfig.Instance.secretKey))
			{
				return;
			}

			// An unset (zero) orientation becomes auto-rotation with all four directions allowed.
			if(FASConfig.Instance.orientation == 0){
				FASConfig.Instance.orientation = ScreenOrientation.AutoRotation;
				FASConfig.Instance.portrait = FASConfig.Instance.portraitUpsideDown = FASConfig.Instance.landscapeLeft = FASConfig.Instance.landscapeRight = true;
			}

			// FONT
            if (FASConfig.Instance.lightFont == null)
            {
                // Each font slot left empty in the config falls back to the bundled resource of
                // the matching weight.
                FASConfig.Instance.lightFont = (Font)Resources.Load("Fonts/Koruri-Light");
            }
            if (FASConfig.Instance.regularFont == null)
            {
                FASConfig.Instance.regularFont = (Font)Resources.Load("Fonts/Koruri-Regular");
            }
            if (FASConfig.Instance.semiboldFont == null)
            {
                FASConfig.Instance.semiboldFont = (Font)Resources.Load("Fonts/Koruri-Semibold");
            }
            if (FASConfig.Instance.boldFont == null)
            {
                FASConfig.Instance.boldFont = (Font)Resources.Load("Fonts/Koruri-Bold");
            }
            if (FASConfig.Instance.extraboldFont == null)
            {
                FASConfig.Instance.extraboldFont = (Font)Resources.Load("Fonts/Koruri-Extrabold");
            }

			if(!string.IsNullOrEmpty(FASConfig.Instance.gcmProjectNumber) && !string.IsNullOrEmpty(FASConfig.Instance.gcmApiKey)){
				RemoteNotificationAndroid.SetIdAndApiKey(FASConfig.Instance.gcmProjectNumber,FASConfig.Instance.gcmApiKey);
			}

			// Must come before the steps below, which use Instance; AddComponent runs Awake right
			// away, while Start runs on a later frame.
			Initialize ();

			// The stored marker is the app id encrypted with itself. If it no longer decrypts to
			// the current app id, the saved sign-up users and local key-value database are deleted
			// before the marker is rewritten.
			var uuid = PlayerPrefs.GetString ("AppSteroidUUID", string.Empty);
			if (! string.IsNullOrEmpty(uuid)) {
				if (Cipher.Decrypt (uuid, FASConfig.Instance.appId) != FASConfig.Instance.appId) {
					UserService.DeleteSignUpUserList ();
					KeyValueDataStorageService.DeleteLocalDB ();
					PlayerPrefs.SetString ("AppSteroidUUID", Cipher.Encrypt (FASConfig.Instance.appId, FASConfig.Instance.appId));
				}
			} else {
				PlayerPrefs.SetString ("AppSteroidUUID", Cipher.Encrypt (FASConfig.Instance.appId, FASConfig.Instance.appId));
			}

			// A first run with no stored environment only flags a change. Switching to a different
			// environment also drops the sign-up users, the access token and its expiry, and the
			// cached text.
			var environment = PlayerPrefs.GetString ("FASEnvironment", string.Empty);
			if (string.IsNullOrEmpty (environment)) {
				Instance.environmentChanged = true;
				PlayerPrefs.SetString ("FASEnvironment", FASConfig.Instance.environment.ToString ());
			} else if (environment != FASConfig.Instance.environment.ToString ()) {
				Instance.environmentChanged = true;
				UserService.DeleteSignUpUserList ();
				PlayerPrefs.DeleteKey ("AccessToken");
				PlayerPrefs.DeleteKey ("ExpiresAt");
				TextCache.Clear ();
				PlayerPrefs.SetString ("FASEnvironment", FASConfig.Instance.environment.ToString ());
			} 

			if (FASConfig.Instance.videoEnable && FASConfig.Instance.autoInitializeVideoRecording) {
				FASPlayVideo.InitializeRecording (FASConfig.Instance.videoRecordingWithAudio);
			}
		}

		private static void ValidateVersion()
		{
			// A first run has an empty stored version, so it also clears the cache.
			if(PlayerPrefs.GetString("FASVersion",string.Empty) != Version)
			{
				TextCache.Clear();
				PlayerPrefs.SetString("FASVersion", Version);
			}
		}

		// 対応するUnityのバージョンを取得
		public static BuildUnityVersion BuildFor()
		{
			// Fixed value; nothing is checked at runtime.
			return BuildUnityVersion.UNITY_5;
		}

		void Awake()
		{
			// Keeps the SDK object across scene loads and hides it from the hierarchy and from
			// scene saving.
			DontDestroyOnLoad(this);
			gameObject.hideFlags = HideFlags.HideAndDontSave;
			WWWRunner = new WWWRunner(this);
			client = new FASClient(this);
			new GameObject("MemoryWarningReciever").AddComponent<MemoryWarningReciever>();
			locale = Locale.GetBCP47 ();
			// When the locale differs from the one stored last time, including on a first run, the
			// access token and cache are cleared and the new locale is stored.
			if (locale != PlayerPrefs.GetString ("FASLocale", string.Empty)) {
				UserService.ClearAccessTokenAndCache ();
				PlayerPrefs.SetString ("FASLocale", locale);
			}
		}

		private static void Initialize()
		{
			// Prevents a second GameObject; Awake, triggered by AddComponent, does the real setup.
			if(Instance != null)
			{
				return;
			}
			GameObject go = new GameObject("FAS");
			instance = go.AddComponent<FAS>();
			
		}

		void Start () {
			GetProvisioning ();
			unrepotedLaunchTime = PlayerPrefs.GetFloat ("unrepotedLaunchTime", 0.0f);
			// Push registration and launch counting happen only on Android and iOS players; the
			// other fetches start on every platform.
			if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer) {
				if (FASConfig.Instance.registerPushRequestOnStart) {
					StartCoroutine (PushRegisterCoroutine (0.0f));
				}

				// Counts this launch; the stats coroutine waits for login and then one second
				// before sending.
				launchCount++;
				StartCoroutine (SendPlayerStats (1.0f));
			}

			StartCoroutine (GetOfficialUserCoroutine(0.0f));
			StartCoroutine (GetAppPreference(0.0f));
			StartCoroutine (GetAdSessionId(0.0f));
		}

		IEnumerator GetAppPreference(float waitTime){
			// Polls each frame until provisioning has succeeded.
			while(!Initialized){
				yield return 1;
			}

			if(waitTime>0.0f){
				yield return new WaitForSeconds (waitTime);
			}
			GetAppPreference ();
		}

		void GetAppPreference(){
			if(getAppPreferenceRunning){
				return;
			}
			FASUtility.GetAppPreference (FASConfig.Instance.appId, (AppPreference appPreference, Error error)=>{
				// Retries on any failure; the stored preference is kept until a fetch succeeds.
				if(error != null){
					StartCoroutine(GetAppPreference(3f));
				}else{
					getAppPreferenceRunning = false;
					AppPreference = appPreference;
					FASConfig.Instance.defaultUserName = appPreference.DefaultUserName;
				}
			});
		}

		IEnumerator GetAdSessionId(float waitTime){
			if(waitTime>0.0f){
				yield return new WaitForSeconds(waitTime);
			}

			// Retries every five seconds with no limit; AdSessionId stays empty until a call
			// succeeds.
			FASAdvertisement.GenerateSession ((string id, Error error) => {
				if(error == null){
					AdSessionId = id;
				}else{
					StartCoroutine(GetAdSessionId(5.0f));
				}
            });
		}

		/// <summary>
		/// Started only after a successful log in; retries every five seconds on error and logs
		/// only at Verbose level.
		/// </summary>
		IEnumerator GetSkinCoroutine(float waitTime){
			yield return new WaitForSeconds (waitTime);
			FASUtility.GetSkin ((Error error)=>{
				if(error != null){
					if(FASConfig.Instance.logLevel == FAS.LogLevels.Verbose){
						Debug.LogError ("GetSkin Error : "+error.ToString ());
					}
					StartCoroutine(GetSkinCoroutine(5.0f));
				}
			});
		}

		IEnumerator PushRegisterCoroutine(float waitTime){
			if(waitTime > 0) yield return new WaitForSeconds(waitTime);
			// yield return 1 waits one frame, so this checks login state every frame.
			while(!FASUser.IsLoggedIn()){
				yield return 1;
			}
			FASNotification.RegisterRemoteNotification (delegate(Error e) {
				if(e != null){
					// LogLevels run from Verbose to None, so <= Error logs at every level except
					// None.
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						Debug.LogError ("RegisterRemoteNotification : "+e.ToString ());
					}
					StartCoroutine (PushRegisterCoroutine (10.0f));
				}else{
					Debug.Log ("RegisterRemoteNotification : Done");
				}
			});
		}

		IEnumerator GetOfficialUserCoroutine(float waitTime){
			if(waitTime>0.0f){
				yield return new WaitForSeconds(waitTime);
			}
			while(!FASUser.IsLoggedIn()){
				yield return 1;
			}
			FASUser.GetOfficialUser ((User user, Error error)=> {
				if(error != null){
					if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error){
						Debug.LogError ("GetOfficialUser Error : "+error.ToString ());
					}
					StartCoroutine(GetOfficialUserCoroutine(5.0f));
				}else{
					// OfficialUser stays null until this succeeds.
					OfficialUser = user;
				}
			});
		}


		/// <summary>
		/// Paired with OnDisable so the handler is attached once per enable and removed from the
		/// static event when the component is disabled.
		/// </summary>
		void OnEnable()
		{
			FASEvent.OnTapDirectMessageCreated += OnTapDirectMessageCreated;
		}

		void OnDisable()
		{
			FASEvent.OnTapDirectMessageCreated -= OnTapDirectMessageCreated;
		}


		IEnumerator RetryGetProvisioning()
		{
			// Retries without limit at the public interval, five seconds by default;
			// initializeError keeps the latest failure.
			yield return new WaitForSeconds (GetProvisioningRetryInterval);
			GetProvisioning ();
		}

		void GetProvisioning()
		{
			FASUtility.GetProvisioning (FASConfig.Instance.appId, FASConfig.Instance.environment, delegate(string apiHost, string sipHost, string videoUploadHost, Error error) {
				if(error != null)
				{
					FAS.initializeError = error;
					if (FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
						Debug.LogError ("Error GetProvisioning : " + error.ToString ());
					}
					StartCoroutine (RetryGetProvisioning ());
				}
				else
				{
					Host = apiHost;
					VideoUploadHost = videoUploadHost;
					// Set before the login flow starts, which releases the coroutines waiting on
					// it.
					FAS.Initialized = true;

					// When the API host differs from the one saved last time, the user is logged
					// out before the new host is saved.
					string latestApiHost = FASUtility.LoadLatestApiHost ();
					if (latestApiHost != apiHost) {
						FASUser.LogOut ();
						FASUtility.SaveLatestApiHost (apiHost);
					}
					List<User> users = FASUser.LoadSignedUpUsers ();
					// Existing sign-up users go straight to log in; otherwise sign up runs first
					// and logs in on success.
					if (users.Count > 0) {
						StartCoroutine (LogIn (0.0f));
					}
					else {
						StartCoroutine (SignUp (0.0f));
					}
				}
			});
		}

		IEnumerator SignUp(float retryInterval)
		{
			yield return new WaitForSeconds (retryInterval);
			FASUser.SignUp (delegate(User user, Error e) {
				if(e != null){
					// Sign-up and log-in both retry every three seconds without limit.
					StartCoroutine (SignUp(3.0f));
				}else{
					if(FASConfig.Instance.logLevel == FAS.LogLevels.Verbose){
						Debug.Log("Sign up done.");
					}
					StartCoroutine (LogIn(0.0f));
				}
			});
		}

		IEnumerator LogIn(float retryInterval)
		{
			yield return new WaitForSeconds (retryInterval);
			FASUser.RelogIn (delegate(Error e) {
				if(e != null){
					StartCoroutine (LogIn (3.0f));
				}else{
					if(FASConfig.Instance.logLevel == FAS.LogLevels.Verbose){
						Debug.Log("AppSteroid Log in : Success!");
					}
					// Skin loading starts only once log in has succeeded.
					StartCoroutine(GetSkinCoroutine(0.0f));
				}
			});
		}

		IEnumerator SendPlayerStats(float waitTime)
		{
			while (!FASUser.IsLoggedIn()) {
				yield return 1;
			}
			if (waitTime > 0.0f) {
				yield return new WaitForSeconds (waitTime);
			}
			yield return 1;
			SendPlayerStats ();
		}

		void SendPlayerStats()
		{
			FASUser.GetAccount ((User user, Error error) => {
				if(error != null)
				{
					Debug.LogError("SendPlayerStats GetAccount : " + error.ToString());
				}
				else
				{
					// Example: Time.time 120, launchBaseTime 0 and 30 carried-over seconds give
					// 150. The uint cast below drops the fraction, and this clamp keeps a negative
					// value from reaching that cast.
					float launch_time = Time.time - launchBaseTime + unrepotedLaunchTime;
					if(launch_time <0 ) launch_time = 0;
					// Sends totals, not deltas: a server count of 10 with 2 local launches sends
					// 12. Only a successful send resets the base time, counter and carried
					// seconds, so a failed send keeps them for the next attempt.
					FASUser.SendStats (user.LaunchCount + launchCount, user.LaunchTime + (uint)launch_time, (User _user, Error _error) => {
						if(_error == null){
							launchBaseTime = Time.time;
							launchCount = 0;
							unrepotedLaunchTime = 0.0f;
							PlayerPrefs.SetFloat("unrepotedLaunchTime",0.0f);
						}
						else
						{
							Debug.LogError("SendStats Error : " + _error.ToString());
						}
					});
				}
			});
		}

		void OnDestroy(){
			// Saves the seconds since the last successful report so the next run can add them to
			// its first report.
			PlayerPrefs.SetFloat ("unrepotedLaunchTime", Time.time - launchBaseTime);
		}

		void OnApplicationPause(bool paused)
		{
			// Ignores a pause callback before the first frame, so resume work does not run during
			// startup.
			if(Time.frameCount == 0)
			{
				return;
			}

			if(!paused)
			{
				ResumeProcess();
			}
		}

		void ResumeProcess()
		{
			// Optional re-login whose result is ignored.
			if(FASConfig.Instance.reloginOnResume)
			{
				FASUser.RelogIn(e => {});
			}

			// Each resume counts as a launch and sends stats right away, without waiting for
			// login.
			launchCount++;
			SendPlayerStats();	
			GetAppPreference ();
		}

		static string shownDirecetMessageId = string.Empty;
		private void OnTapDirectMessageCreated(DirectMessage dm)
		{
			// No dialog is shown while the SDK's own GUI scene is active.
			if(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == FASGui.CyvanixGUISceneName)
			{
				return;
			}

			// Only the last shown id is remembered, so the same message is shown once when it
			// arrives several times in a row.
			if(shownDirecetMessageId == dm.Id)
			{
				return;
			}
			shownDirecetMessageId = dm.Id;

			// On iOS the message is fetched by id before it is shown; on Android the event's own
			// subject and text are used. Other platforms show nothing.
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				var id = dm.Id;
				FASDirectMessage.GetDirectMessage (id, (DirectMessage _dm, Error _error) => {
					if (_error == null) {
						DialogManager.Instance.SetLabel ("OK", "OK", "OK");
						DialogManager.Instance.ShowSubmitDialog (_dm.Subject, _dm.Text, del => {});
					}
				});
			}
			else if(Application.platform == RuntimePlatform.Android)
			{
				DialogManager.Instance.SetLabel("OK", "OK", "OK");
				DialogManager.Instance.ShowSubmitDialog(dm.Subject, dm.Text, del => {});
			}
		}


		public void SetCallbackStringDictionary(Action<string> callback, string text){
			lock (lockCallbackText) {
				callbackText.Add (callback, text);
			}
		}

		void Update(){
			// Runs the queued callbacks on the main thread while holding the lock, then empties
			// the queue. A callback must not queue another, because that would change the
			// dictionary during enumeration and throw.
			if (callbackText.Count > 0) {
				lock (lockCallbackText) {
					foreach(var text in callbackText){
						text.Key (text.Value);
					}
					callbackText.Clear ();
				}
			}
		}
	}
}
