/*
 * Drives the i-mobile plugin for two banners, a text popup and a full-screen ad. The component
 * registers with AdOperator in Awake, and AdOperator then calls IMSetup. IMSetup picks the
 * platform's IDs, then registers and starts all four spots once per run. Banner views are created
 * on the first show and afterwards are only toggled visible or hidden through view IDs kept in
 * static fields. The private callbacks only log, naming the spot through GetAdType and, on
 * failure, the error label through GetIMErrorType.
 */
using UnityEngine;
using System;

public class AdiMobileManager : MonoBehaviour {

	[Header("テストモードフラグ")]
	public bool		iMobileTestMode = true;

	[Header("各種メッセージ受信用オブジェクト名")]
	public string	objObserverName;
	
	[Header("Android 各種ID設定")]
	public string	and_IMobPID;
	public string	and_IMobMID;
	public string	and_IMobBanner1SID;
	public string	and_IMobBanner2SID;
	public string	and_IMobTextPopupSID;
	public string	and_IMobFullscreenInstSID;
	
	[Header("iOS 各種ID設定")]
	public string	iOS_IMobPID;
	public string	iOS_IMobMID;
	public string	iOS_IMobBanner1SID;
	public string	iOS_IMobBanner2SID;
	public string	iOS_IMobTextPopupSID;
	public string	iOS_IMobFullscreenInstSID;
	
	private string	_IMobPID;
	private string	_IMobMID;
	private string	_IMobBanner1SID;
	private string	_IMobBanner2SID;
	private string	_IMobTextPopupSID;
	private string	_IMobFullscreenInstSID;
	
	/* バナー調整用　*/
	[SerializeField]
	[Header("バナーサイズ調整 基準比率")]
	private Vector2 bannerFitBaseRatio = new Vector2(3, 4);

	private	bool	_bannerFit = true;

	/// <summary>
	/// Static, so the spots are registered once per run and the flag is shared by every instance.
	/// </summary>
	public static	bool	imSetup;

	/// <summary>
	/// View IDs returned by the plugin. IMSetup sets them to -1, which means the banner has not
	/// been created yet.
	/// </summary>
	public static	int		banner1ViewID;
	public static	int		banner2ViewID;

	void Awake ()
	{
		//マネージャ登録
		AdOperator.SetIMManager(this);
	}
	
	/// <summary>
	/// i-mobileセットアップ
	/// </summary>
	public void IMSetup ()
	{
		// The fit flag, test mode and spot IDs are refreshed on every call, even when the spots
		// are already registered. The show methods and GetAdType read these instance fields.
		_bannerFit = CheckBannerFit();
		IMobileSdkAdsUnityPlugin.setTestMode(iMobileTestMode);
		
		// The iOS IDs are copied on iOS; the Android IDs are copied on every other platform.
		bool isIOS = Application.platform == RuntimePlatform.IPhonePlayer;
		_IMobPID					= isIOS ? iOS_IMobPID : and_IMobPID;
		_IMobMID					= isIOS ? iOS_IMobMID : and_IMobMID;
		_IMobBanner1SID				= isIOS ? iOS_IMobBanner1SID : and_IMobBanner1SID;
		_IMobBanner2SID				= isIOS ? iOS_IMobBanner2SID : and_IMobBanner2SID;
		_IMobTextPopupSID			= isIOS ? iOS_IMobTextPopupSID : and_IMobTextPopupSID;
		_IMobFullscreenInstSID		= isIOS ? iOS_IMobFullscreenInstSID : and_IMobFullscreenInstSID;

		if (imSetup == false) {
			Debug.Log("[i-mobile] 準備開始");
			
			//バナーディレクター状態初期化
			banner1ViewID = -1;
			banner2ViewID = -1;

			//メッセージ受信用オブジェクトの登録
			IMobileSdkAdsUnityPlugin.addObserver(objObserverName);
			
			// インライン広告 inlineAdSpotId1click
			IMobileSdkAdsUnityPlugin.registerInline(_IMobPID, _IMobMID, _IMobBanner1SID );
			IMobileSdkAdsUnityPlugin.start(_IMobBanner1SID);
			
			// インライン広告 inlineAdSpotId2
			IMobileSdkAdsUnityPlugin.registerInline(_IMobPID, _IMobMID, _IMobBanner2SID );
			IMobileSdkAdsUnityPlugin.start(_IMobBanner2SID);
			
			// フルスクリーン広告 fullScreenAdSpotId-Text
			IMobileSdkAdsUnityPlugin.registerFullScreen(_IMobPID, _IMobMID, _IMobTextPopupSID);
			IMobileSdkAdsUnityPlugin.start(_IMobTextPopupSID);
			
			// フルスクリーン広告 fullScreenAdSpotId-FullScreen
			IMobileSdkAdsUnityPlugin.registerFullScreen(_IMobPID, _IMobMID, _IMobFullscreenInstSID);
			IMobileSdkAdsUnityPlugin.start(_IMobFullscreenInstSID);
			
			imSetup = true;
			
			Debug.Log("[i-mobile] 準備終了");
		}
		else {
			Debug.Log("[i-mobile] すでに初期化済み");
		}
	}
	
	/// <summary>
	/// 画面解像度から画面比率に合わせたフィット判定を行う。
	/// </summary>
	/// <returns>フィット判定結果</returns>
	private bool CheckBannerFit()
	{	
		// Example: 1080x1920 gives 0.5625, not above 0.75, so banners fit; 2048x1536 gives about
		// 1.33, so they do not. A ratio exactly equal to the base also fits.
		float ratio = (float)Screen.width / (float)Screen.height;
		float baseRatio = bannerFitBaseRatio.x / bannerFitBaseRatio.y;

		if (ratio <= baseRatio)
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// 上部・下部バナー両方を表示する
	/// </summary>
	public void ShowIMBanner ()
	{
		if (banner1ViewID < 0)
		{
			// The first call creates the top banner and stores its view ID; later calls only make
			// it visible again.
			banner1ViewID = IMobileSdkAdsUnityPlugin.show(_IMobBanner1SID, IMobileSdkAdsUnityPlugin.AdType.Banner, IMobileSdkAdsUnityPlugin.AdAlignPosition.Center, IMobileSdkAdsUnityPlugin.AdValignPosition.Top, _bannerFit);
		}
		else
		{
			IMobileSdkAdsUnityPlugin.setVisibility(banner1ViewID, true);
		}
		
		if (banner2ViewID < 0)
		{
			banner2ViewID = IMobileSdkAdsUnityPlugin.show(_IMobBanner2SID, IMobileSdkAdsUnityPlugin.AdType.Banner, IMobileSdkAdsUnityPlugin.AdAlignPosition.Center, IMobileSdkAdsUnityPlugin.AdValignPosition.Bottom, _bannerFit);
		}
		else
		{
			IMobileSdkAdsUnityPlugin.setVisibility(banner2ViewID, true);
		}
    }
	
	/// <summary>
	/// 上部・下部バナー両方を非表示にする
	/// </summary>
	public void HideIMBanner ()
	{
		// Only a stored ID above zero is hidden, so nothing happens before the first ShowIMBanner.
		if (banner1ViewID > 0)
		{
			IMobileSdkAdsUnityPlugin.setVisibility(banner1ViewID, false);
		}
		
		if (banner2ViewID > 0)
		{
			IMobileSdkAdsUnityPlugin.setVisibility(banner2ViewID, false);
		}
	}
	
	/// <summary>
	/// テキストポップアップ表示
	/// </summary>
	public void ShowIMTextPopup ()
	{
		IMobileSdkAdsUnityPlugin.show(_IMobTextPopupSID);
	}
	
	/// <summary>
	/// フルスクリーン／インステ表示
	/// </summary>
	public void ShowIMFullscreenInst ()
	{
		IMobileSdkAdsUnityPlugin.show(_IMobFullscreenInstSID);
	}
	
	#region Call back Method
	/// <summary>
	/// 表示準備完了
	/// </summary>
	/// <param name="_sID"></param>
	private void imobileSdkAdsSpotDidReady(string _sID)
	{
		Debug.Log("[i-mobile] 表示準備完了:" + GetAdType(_sID));
	}
	
	/// <summary>
	/// 表示
	/// </summary>
	/// <param name="_sID"></param>
	private void imobileSdkAdsSpotDidShow(string _sID)
	{
		Debug.Log("[i-mobile] 表示:" + GetAdType(_sID));
	}
	
	/// <summary>
	/// 広告クリック
	/// </summary>
	/// <param name="_sID"></param>
	private void imobileSdkAdsSpotDidClick(string _sID)
	{
		Debug.Log("[i-mobile] 広告クリック:" + GetAdType(_sID));
	}
	
	/// <summary>
	/// クローズ
	/// </summary>
	/// <param name="_sID"></param>
	private void imobileSdkAdsSpotDidClose(string _sID)
	{
		Debug.Log("[i-mobile] 広告クローズ:" + GetAdType(_sID));
	}
	
	/// <summary>
	/// 取得失敗
	/// </summary>
	/// <param name="_sIdAndFailReason"></param>
	private void imobileSdkAdsSpotDidFail(string _sIdAndFailReason)
	{
		// sIdとエラー番号の","区切り文字列で渡される
		string sId = _sIdAndFailReason.Split(',')[0];
		string reason = _sIdAndFailReason.Split(',')[1];
		Debug.LogWarning("[i-mobile] 広告取得失敗:" + GetAdType(sId) + ":" + GetIMErrorType(reason));
	}
	#endregion
	
	//------------
	// for Debug
	//------------
	private string GetAdType(string _imSID)
	{
		// Compares against the IDs chosen in IMSetup; an ID that matches none of the four returns
		// the unknown label.
		if (_imSID == _IMobBanner1SID)
		{
			return "バナー1";
		}
		if (_imSID == _IMobBanner2SID)
		{
			return "バナー2";
		}
		if (_imSID == _IMobTextPopupSID)
		{
			return "テキストポップアップ";
		}
		if (_imSID == _IMobFullscreenInstSID)
		{
			return "フルスクリーン/インステ";
		}
		return "不明";
	}
	
	private string GetIMErrorType(string _errorNum)
	{
		// The error text is parsed as an integer, and codes outside the nine listed return the
		// no-match label.
		switch (Int32.Parse(_errorNum))
		{
		case 0x01:
			return "権限エラー";
		case 0x02:
			return "データ不備";
		case 0x03:
			return "ネットワーク未接続";
		case 0x04:
			return "ネットワークエラー";
		case 0x05:
			return "不明なエラー";
		case 0x06:
			return "広告取得中";
		case 0x07:
			return "広告切れ";
		case 0x08:
			return "広告表示タイムアウト";
		case 0x09:
			return "パーミッションエラー";
		default:
			return "エラータイプ該当なし";
		}
	}
}
