/*
 * Registers itself with AdOperator on Start and plays a Unity Ads video using the shared show
 * options.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class AdUnityAdsManager : MonoBehaviour {
	
	public ShowOptions	uAdsOptions = new ShowOptions();

	void Start ()
	{
		//マネージャ登録
		AdOperator.SetUAdsManager(this);

		AdOperator.CheckUAdsEnabled();
	}

	public void ShowUnityAds()
	{
		Debug.Log("[unityAds] 動画広告表示");
		Advertisement.Show(null, uAdsOptions);
	}
}
