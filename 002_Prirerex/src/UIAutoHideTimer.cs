/*
 * Deactivates its GameObject hideTime seconds after each enable, measured in scaled Time.time.
 */
using UnityEngine;

public class UIAutoHideTimer : MonoBehaviour {

	[Header("非表示時間")]
	public float hideTime = 2f;
	private float _targetTime;
	
	void OnEnable(){
		_targetTime = Time.time + hideTime;
	}
	
	void Update(){
		if(_targetTime < Time.time){
			gameObject.SetActive(false);
		}
	}

}
