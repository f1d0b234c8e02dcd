/*
 * Spawns a copy of a named effect template, sets the number shown by the numeric ones, and routes
 * the copy's animation-end callback to endEffect. The copy is flagged for destruction through
 * AnimEventEnd and placed under objParent at unit local scale.
 */
using UnityEngine;
using System;

public class CutinEffectControl : MonoBehaviour {
	
	public GameObject objEffect_GameStart;
	public GameObject objEffect_LastBonus;
	public GameObject objEffect_FiverTime;
	public GameObject objEffect_ChainUpdate;
	public GameObject objEffect_ScoreUpdate;
	public GameObject objEffect_GameEnd;
	public GameObject objEffect_ChainIngame;
	public GameObject objEffect_TimeAdd;
	
	public Action<string> endEffect;

	public GameObject objParent;

	/// <summary>
	/// value is only used by ChainUpdate, ChainIngame and TimeAdd; the other names ignore it.
	/// </summary>
	public void PlayEffect(string strName, int value = -1)
	{
		GameObject obj = null;
		if(strName == "GameStart") {
			obj = objEffect_GameStart;
		} else if(strName == "LastBonus") {
			obj = objEffect_LastBonus;
		} else if(strName == "FiverTime") {
			obj = objEffect_FiverTime;
		} else if(strName == "ChainUpdate") {
			obj = objEffect_ChainUpdate;
			// The number is written to the template's DigitControl before Instantiate copies it.
			objEffect_ChainUpdate.GetComponent<DigitControl>().SetValue(value);
		} else if(strName == "ScoreUpdate") {
			obj = objEffect_ScoreUpdate;
		} else if(strName == "GameEnd") {
			obj = objEffect_GameEnd;
		} else if(strName == "ChainIngame") {
			obj = objEffect_ChainIngame;
			objEffect_ChainIngame.GetComponent<DigitControl>().SetValue(value);
		} else if(strName == "TimeAdd") {
			obj = objEffect_TimeAdd;
			objEffect_TimeAdd.GetComponent<DigitControl>().SetValue(value);		
		}

		// Unknown names leave obj null, so nothing is spawned.
		if(obj != null) {
			GameObject getObj = Instantiate (obj);
			// The callback passes on whatever tag AnimEventEnd reports, and does nothing if
			// endEffect is unset.
			getObj.GetComponentInChildren<AnimEventEnd> ().funcAnimEventEndRecv = (string strFrom) => {
				if (endEffect != null) {
					endEffect(strFrom);
				}
			};
			getObj.GetComponentInChildren<AnimEventEnd> ().objParent = getObj;
			getObj.GetComponentInChildren<AnimEventEnd> ().bDestroy = true;

			if(objParent != null) {
				// Assigning transform.parent keeps the world transform, so the next line resets
				// localScale to take on the parent's scale.
				getObj.transform.parent = objParent.transform;
			}
			getObj.transform.localScale = new Vector3(1, 1, 1);
		}
	}
}
