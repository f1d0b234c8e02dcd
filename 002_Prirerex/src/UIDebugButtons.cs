/*
 * Debug button handlers: they change the heart count through HartAddTimer and refresh the
 * UIHartView on the object named Hart, clear all PlayerPrefs, and show or hide ads through
 * AdOperator.
 */
using UnityEngine;
using Lobby;

public class UIDebugButtons : MonoBehaviour {
	
	// 減ハート
	public void SubHart(){
		// Changes only the stored count; unlike SetSubHart it leaves the heart display as it is.
		HartAddTimer.SubHart(1);
	}

	// データリセット
	public void DataReset(){
		PlayerPrefs.DeleteAll();
		Debug.Log("PlayerPrefsをリセットしました");
	}

	// 増ハート
	public void SetAddHart(){
		HartAddTimer.AddHart(1);
		// The refresh is skipped when no object named Hart exists or it has no UIHartView, but the
		// count change still stands.
		if(GameObject.Find("Hart") != null){
			var uiHartView = GameObject.Find("Hart").GetComponent<UIHartView>();
			if(uiHartView != null){
				uiHartView.ChangeHartView(HartAddTimer.hartCount,true);
			}
		}
	}

	// 減ハート
	public void SetSubHart(){
		HartAddTimer.SubHart(1);
		if(GameObject.Find("Hart") != null){
			var uiHartView = GameObject.Find("Hart").GetComponent<UIHartView>();
			if(uiHartView != null){
				uiHartView.ChangeHartView(HartAddTimer.hartCount,true);
			}
		}
	}

	// 最大値ハート
	public void SetMaxHart(){
		HartAddTimer.MaxHart();
		if(GameObject.Find("Hart") != null){
			var uiHartView = GameObject.Find("Hart").GetComponent<UIHartView>();
			if(uiHartView != null){
				uiHartView.ChangeHartView(HartAddTimer.hartCount,false);
			}
		}
	}

	// バナー広告表示
	public void ShowBanner(){
		AdOperator.ShowBanner();
	}

	// バナー広告非表示
	public void HideBanner(){
		AdOperator.HideBanner();
	}

	// UnityAds広告表示
	public void ShowUnityAds(){
		AdOperator.ShowUnityAds();
	}

}
