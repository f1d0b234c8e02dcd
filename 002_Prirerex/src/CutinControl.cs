/*
 * Shows a character cut-in by name and reports when it ends. Init must run first: it points each
 * cut-in's AnimEventEnd callback at AnimationEventEndRecv. PlayCutin stores the name in strFrom
 * and activates the matching object. When that animation reports "endcutin", the object is hidden
 * and endCutin is called with the same name. With GameSetting.USE_CUTIN off, nothing is shown, and
 * a coroutine calls endCutin after 0.1 s. The class also toggles the swirl effect object and
 * offers a cached scene lookup.
 */
using UnityEngine;
using System;
using System.Collections;

public class CutinControl : MonoBehaviour {

	public MainControl main_control;

	public GameObject objCutin_101;
	public GameObject objCutin_102;
	public GameObject objCutin_103;
	public GameObject objCutin_104;
	public GameObject objCutin_105;
	public GameObject objCutin_106;

	public GameObject objCutin_121;
	public GameObject objCutin_122;
	public GameObject objCutin_123;

	/// <summary>
	/// Name of the cut-in in progress. Only one is tracked, so a second PlayCutin before the first
	/// ends overwrites it, and the end handler then acts on the newer name.
	/// </summary>
	private string strFrom = string.Empty;

	/// <summary>
	/// Called with the cut-in name once it finishes, on both the animated and the disabled path.
	/// </summary>
	public Action<string> endCutin;

	public GameObject objUzumaki;

	//=============================================
	// インスタンス
	//=============================================
	protected static CutinControl instance = null;

	/// <summary>
	/// Stores the controller and wires all nine cut-in objects to the same end handler; each object
	/// must carry an AnimEventEnd component.
	/// </summary>
	public void Init(MainControl _control)
	{
		main_control = _control;

		objCutin_101.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
		objCutin_102.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
		objCutin_103.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
		objCutin_104.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
		objCutin_105.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
		objCutin_106.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;

		objCutin_121.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
		objCutin_122.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
		objCutin_123.GetComponent<AnimEventEnd> ().funcAnimEventEndRecv = this.AnimationEventEndRecv;
	}

	IEnumerator DebugCutinAnimationEnd()
	{
		// Short delay, so the caller still receives endCutin after PlayCutin returns rather than
		// during it.
		yield return new WaitForSeconds (0.1f);

		if (endCutin != null) {
			endCutin (strFrom);
		}
	}

	public void PlayCutin(string _strFrom)
	{
		strFrom = _strFrom;
		if (GameSetting.USE_CUTIN == false) {
			// The coroutine is started by its method name string, so renaming
			// DebugCutinAnimationEnd breaks this call.
			StartCoroutine ("DebugCutinAnimationEnd");
			return;
		}

		// A name matching none of these activates nothing, so no end event arrives for it.
		if(strFrom == "Cutin_101_01_ichirouta") {
			objCutin_101.SetActive(true);
		}
		if(strFrom == "Cutin_102_01_rei") {
			objCutin_102.SetActive(true);
		}
		if(strFrom == "Cutin_103_01_yuki") {
			objCutin_103.SetActive(true);
		}
		if(strFrom == "Cutin_104_01_riyo") {
			objCutin_104.SetActive(true);
		} else if (strFrom == "Cutin_105_01_kazaha") {
			objCutin_105.SetActive(true);
		} else if (strFrom == "Cutin_106_01_saki") {
			objCutin_106.SetActive(true);
		}
		if(strFrom == "Cutin_121_01_mohei") {
			objCutin_121.SetActive(true);
		}
		if(strFrom == "Cutin_122_01_nobusige") {
			objCutin_122.SetActive(true);
		}
		if(strFrom == "Cutin_123_01_kurenai") {
			objCutin_123.SetActive(true);
		}
	}

	private void AnimationEventEndRecv(string strTag)
	{
		Debug.Log ("アニメーションイベント受信:" + strTag);
		
		// Tags other than "endcutin" are only logged.
		if (strTag == "endcutin") {
			if(strFrom == "Cutin_101_01_ichirouta") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_101.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			} else if(strFrom == "Cutin_102_01_rei" || strFrom == "Cutin_103_01_yuki") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_102.SetActive(false);
				objCutin_103.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			} else if(strFrom == "Cutin_104_01_riyo") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_104.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			} else if (strFrom == "Cutin_105_01_kazaha") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_105.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			} else if (strFrom == "Cutin_106_01_saki") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_106.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			} else if(strFrom == "Cutin_121_01_mohei") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_121.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			} else if(strFrom == "Cutin_122_01_nobusige") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_122.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			} else if(strFrom == "Cutin_123_01_kurenai") {
				Debug.Log ("strFrom:" + strFrom);
				objCutin_123.SetActive(false);
				if (endCutin != null) {
					endCutin(strFrom);
				}
			}
		}
	}

	public void PlayEffect(string strEffectName)
	{
		// "Uzumaki" is the only effect name recognized; any other name does nothing.
		if(strEffectName == "Uzumaki") {
			objUzumaki.SetActive(true);
		}
	}

	public void StopEffect(string strEffectName)
	{
		if(strEffectName == "Uzumaki") {
			objUzumaki.SetActive(false);
		}
	}

	/// <summary>
	/// インスタンス取得
	/// </summary>
	public static CutinControl get()
	{
		// 実体がない場合はシーン中から（スクリプトアタッチオブジェクトを）探す
		if(instance == null) {
			// Same lazy lookup of "mainObject" as the other controllers; it returns null when the
			// object is absent.
			GameObject obj = GameObject.Find("mainObject");

			if(obj != null)
				instance = obj.GetComponent<CutinControl>();
			else
				Debug.LogError("Can't find game object \"CutinControl\".");
		}
		return instance;
	}
}
