/*
 * Links Unity to Java push-notification classes on Android. Call SetIdAndApiKey before Init, which
 * creates the Java class and passes it the ids and this object's name. After that,
 * RegisterForRemoteNotification asks the Java side to register, and the Java side reports back
 * through OnRegistered, OnError, OnRecoverableError and OnMessage. Callers poll TokenIsReady,
 * HasMessage and HasError and clear them with MessageProcessed and ErrorProcessed. Failed
 * registrations are retried with coroutines, and most calls do nothing off Android.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyvanix.AppSteroid;


public class RemoteNotificationAndroid : MonoBehaviour
{
	protected AndroidJavaClass gcm;
	/// <summary>
	/// These are static so they can be set before any instance exists. Init and
	/// RegisterForRemoteNotification both do nothing while either one is empty.
	/// </summary>
	protected static string gcmProjectId;
	protected static string gcmApiKey;

	public bool TokenIsReady { get; protected set; }
	public bool HasMessage { get; protected set; }
	public bool HasError { get; protected set; }
	public string Error { get; protected set; }

	public List<string> Messages { get; protected set; }

	public static void SetIdAndApiKey(string gcmProjectId , string gcmApiKey)
	{
		RemoteNotificationAndroid.gcmProjectId = gcmProjectId;
		RemoteNotificationAndroid.gcmApiKey = gcmApiKey;
	}

	public void Init()
	{
		// Messages is created before the platform check, so OnMessage and MessageProcessed also
		// have a list on other platforms.
		this.Messages = new List<string>();
		if(Application.platform != RuntimePlatform.Android) {
			return;
		}

		if(string.IsNullOrEmpty(RemoteNotificationAndroid.gcmProjectId) || string.IsNullOrEmpty(RemoteNotificationAndroid.gcmApiKey))
		{
			return;
		}

		// GCMの初期化
		// javaのクラスからメソッド呼び出し
		this.gcm = new AndroidJavaClass("com.cyvanix.sdk.unity.Gcm");
		// static変数にセット
		this.gcm.SetStatic<string>("sendID", gcmProjectId);
		this.gcm.SetStatic<string>("apiKey", gcmApiKey);
		// 自分のゲームオブジェクト名をセット(カスタムJavaクラスから利用する)
		this.gcm.SetStatic<string>("gameObjectName", this.gameObject.name);
	}

	// Use this for initialization
	void Start () {
		if(Application.platform != RuntimePlatform.Android) {
			return;
		}

		// Packs the configured color into signed ARGB bytes. For example, opaque red
		// (r=1,g=0,b=0,a=1) gives 0xFFFF0000, which is -65536 as an int.
		int color = (((int)(0xff * FASConfig.Instance.androidNotificationSmallIconBackground.a)) << 24)
								+ (((int)(0xff * FASConfig.Instance.androidNotificationSmallIconBackground.r)) << 16)
								+ (((int)(0xff * FASConfig.Instance.androidNotificationSmallIconBackground.g)) << 8)
								+ ((int)(0xff * FASConfig.Instance.androidNotificationSmallIconBackground.b));

		AndroidJavaClass onesignal = new AndroidJavaClass("com.cyvanix.sdk.unity.GCMIntentService");
		onesignal.SetStatic<int>("iconBgColor", color);
	}

	/// <summary>
	/// RemoteNotificationの登録設定をします
	/// </summary>
	public void RegisterForRemoteNotification()
	{
		if(Application.platform != RuntimePlatform.Android) {
			return;
		}

		if(string.IsNullOrEmpty(RemoteNotificationAndroid.gcmProjectId) || string.IsNullOrEmpty(RemoteNotificationAndroid.gcmApiKey))
		{
			return;
		}

		// When offline, the request waits 30 seconds and runs this method again rather than
		// failing at once.
		if(Application.internetReachability == NetworkReachability.NotReachable){
			//ネットワークが使えない場合は失敗するので、少し待ってリトライ
			StartCoroutine(this.RegisterForRemoteNotificationRetry());
		}else{
			//ネットワークの疎通を確認している場合は、登録
			// GCMに接続して deviceId を取得する
			this.gcm.CallStatic("registerInBackground");
		}
	}

	/// <summary>
	/// This version always waits 30 seconds. The overload below takes its delay from OnError.
	/// </summary>
	private IEnumerator RegisterForRemoteNotificationRetry() {
		yield return new WaitForSeconds(30);
		this.RegisterForRemoteNotification();
	}

	/// <summary>
	/// RemoteNotification接続で取得したIDを返します
	/// </summary>
	/// <returns>デバイス固有のRegistrationID</returns>
	public string GetRegistrationId ()
	{
		return this.registrationId;
	}
	private string registrationId = string.Empty;

	/// <summary>
	/// This counts down in OnError to limit short-delay retries before a token is obtained.
	/// </summary>
	private int retry = 3;

	/// <summary>
	///  GCM への登録結果を受けて呼ばれるメソッド
	/// </summary>
	/// <param name="registrationId"></param>
	public void OnRegistered(string registrationId)
	{
		this.registrationId = registrationId;
		// 取得した regid をネイティブ側で利用できるように Java のグローバル変数に格納する
		this.gcm.SetStatic<string>("registrationID", registrationId);

		TokenIsReady = true;
	}


	/// <summary>
	/// RemoteNotificationの登録を解除しました
	/// RemoteNotificationを次回起動まで利用できません
	/// </summary>
	/// <param name="unregistrationId">デバイスから削除に使用したID</param>
	public void OnUnregistered( string unregistrationId ){
	}


	/// <summary>
	/// Callback for delivery of a remote OnError event.
	/// </summary>
	/// <param name="error"></param>
	public void OnError(string error)
	{
		this.HasError = true;
		this.Error = error;
		if(FASConfig.Instance.logLevel <= FAS.LogLevels.Error) {
			Debug.LogError(error);
		}

		//token取得失敗時の場合は、登録し直し
		if(!TokenIsReady && --this.retry > 0)
		{
			StartCoroutine(this.RegisterForRemoteNotificationRetry(5));
		}else{
			//リトライ回数を達成した場合は、3回リカバリ
			this.retry = 3;
			StartCoroutine(this.RegisterForRemoteNotificationRetry(60));
		}
	}

	private IEnumerator RegisterForRemoteNotificationRetry(float delay) {
		yield return new WaitForSeconds(delay);
		this.RegisterForRemoteNotification();
	}

	/// <summary>
	/// callback for delivery of a remote OnMessage event.
	/// </summary>
	/// <param name="message"></param>
	public void OnMessage(string message)
	{

		this.HasMessage = true;
		this.Messages.Add(message);
	}


	/// <summary>
	/// Callback for delivery of a recovarable error message.
	/// </summary>
	/// <param name="error"></param>
	public void OnRecoverableError(string error)
	{
		this.HasError = true;
		this.Error = error;
		// If the device does not dretain a valid mobile device ID, go ahead and register again
		if(!TokenIsReady)
		{
			// This registers again at once, with no delay and without touching the retry counter.
			RegisterForRemoteNotification();
		}
	}

	/// <summary>
	/// サーバからのメッセージに対する処理を終えた際に呼び出す処理
	/// OnMessageで追加した処理を配列から削除したい場合は、処理後に本メソッドを呼び出す
	/// </summary>
	public void MessageProcessed()
	{
		this.HasMessage = false;
		// Besides clearing the list, this also cancels every shown notification on Android.
		this.Messages.Clear();

		//バー通知を削除
		if(Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass javaClass = new AndroidJavaClass("com.cyvanix.sdk.unity.GCMIntentService");
			javaClass.CallStatic("notificationCancelAll");
		}
	}

	/// <summary>
	/// バーからの起動かを返します。
	/// </summary>
	/// <returns>バーからの起動時はバーとして送信したSID、それ以外はnull。</returns>
	public static string GetTappedNotificationId()
	{
		if(Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass javaClass = new AndroidJavaClass("com.cyvanix.sdk.unity.GCMIntentService");
			// This is static and needs no Init, so it can be checked at startup. It returns null
			// off Android.
			return javaClass.CallStatic<string>("getNotificationId");
		}
		return null;
	}

	/// <summary>
	/// バーからの起動かを返します。
	/// </summary>
	/// <returns>Android Pushの起動時はRemoteNotificationのJsonデータ、それ以外はnull。</returns>
	public static string GetTappedJson()
	{
		if(Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass javaClass = new AndroidJavaClass("com.cyvanix.sdk.unity.GCMIntentService");
			return javaClass.CallStatic<string>("getTappedJson");
		}
		return null;
	}

	/// <summary>
	/// サーバから接続エラーのメッセージがあった際に呼び出す処理
	/// </summary>
	public void ErrorProcessed()
	{
		this.HasError = false;
		this.Error = string.Empty;
	}

	/// <summary>
	/// Awake this instance.
	/// シーンを跨いでも削除されないようにします
	/// /// </summary>
	void Awake () {
		// This keeps the object alive across scene loads so the Java callbacks still have a
		// target.
		DontDestroyOnLoad (this.gameObject);
	}

	void OnApplicationPause (bool pause) {
		//アプリケーションがポーズ状態の場合
		//リスナーからデータが発生しても、処理を行わない
		if(Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass javaClass = new AndroidJavaClass("com.cyvanix.sdk.unity.GCMIntentService");
			// The pause flag is passed to the Java class so it can hold back events while the app
			// is paused.
			javaClass.SetStatic<bool>("pause", pause);
		}
	}

	void OnDestroy () {
		if(Application.platform == RuntimePlatform.Android) {
			AndroidJavaClass javaClass = new AndroidJavaClass("com.cyvanix.sdk.unity.GCMIntentService");
			javaClass.CallStatic("unregisterLocalBroadcastManager");
		}
	}
}
